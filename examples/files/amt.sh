#!/bin/sh
echo "amt.sh $* user=%AMTUSER% timeout=%TIMEOUT%"
exit ${2:-0}
