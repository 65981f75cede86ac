#!/bin/bash
# Prints every display, one a line, as WIDTHxHEIGHT+X+Y.
osascript -l JavaScript -e 'ObjC.import("AppKit");
$.NSScreen.screens.js.map(s => { const f = s.frame;
  return f.size.width + "x" + f.size.height + "+" + f.origin.x + "+" + f.origin.y; }).join("\n")'
