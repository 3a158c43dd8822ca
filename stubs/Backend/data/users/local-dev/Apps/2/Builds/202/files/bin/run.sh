#!/bin/sh
# Block Puzzle 1.1.0-staging: stand-in game started by the launcher.
echo "Block Puzzle 1.1.0-staging running with: $*"
exec sleep "${GAME_SECONDS:-5}"
