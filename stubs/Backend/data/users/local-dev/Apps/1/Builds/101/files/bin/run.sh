#!/bin/sh
# Star Hopper 1.0.0: stand-in game started by the launcher.
echo "Star Hopper 1.0.0 running with: $*"
sleep "${GAME_SECONDS:-5}"
