#!/bin/sh
echo "run.sh $*"
cat data.txt
echo "to stderr" >&2
exit ${1:-0}
