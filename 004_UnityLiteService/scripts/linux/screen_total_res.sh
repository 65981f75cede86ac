#!/bin/bash
# The size of the whole X screen, all displays together, as WIDTHxHEIGHT.
export DISPLAY=${DISPLAY:-:0}
xdpyinfo | awk '/dimensions:/ {print $2}'
