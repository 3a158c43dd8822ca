#!/bin/sh
# Star Hopper 1.1.0: stand-in game started by the launcher.
echo "Star Hopper 1.1.0 running with: $*"
# Cloud saves: each run appends a line to saves/progress.txt beside bin/.
mkdir -p "$(dirname "$0")/../saves" && date -u +"played %FT%TZ" >> "$(dirname "$0")/../saves/progress.txt"
exec sleep "${GAME_SECONDS:-5}"
