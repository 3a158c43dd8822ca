#!/bin/sh
# Castle Siege 2.0.0: stand-in game started by the launcher.
echo "Castle Siege 2.0.0 running with: $*"
sleep "${GAME_SECONDS:-5}"
