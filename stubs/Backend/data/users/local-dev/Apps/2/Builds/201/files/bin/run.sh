#!/bin/sh
# Block Puzzle 1.0.0: stand-in game started by the launcher.
echo "Block Puzzle 1.0.0 running with: $*"
exec sleep "${GAME_SECONDS:-5}"
