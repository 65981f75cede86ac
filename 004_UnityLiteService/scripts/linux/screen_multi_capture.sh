#!/bin/bash
# Captures the whole X screen, all displays together, into the service's screenshot.png
# (Classes.Screenshots.Screenshot.ScreenshotPath).
export DISPLAY=${DISPLAY:-:0}
dir=/usr/share/TELVEFEN/Unity/Unity_Service/screenshots
mkdir -p "$dir"
import -window root "$dir/screenshot.png"
