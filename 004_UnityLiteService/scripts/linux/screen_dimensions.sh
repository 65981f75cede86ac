#!/bin/bash
# Prints every monitor of every X screen of the display, one a line, as WIDTHxHEIGHT+X+Y.
export DISPLAY=${DISPLAY:-:0}
s=0
while monitors=$(xrandr --screen $s --listmonitors 2>/dev/null); do
  echo "$monitors" | awk 'NR > 1 {print $3}' | sed 's|/[0-9]*||g'
  s=$((s + 1))
done
