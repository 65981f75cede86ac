#!/bin/bash
# Captures the screens into the service's screenshot.png (Classes.Screenshots.Screenshot.ScreenshotPath).
dir=/usr/share/TELVEFEN/Unity/Unity_Service/screenshots
mkdir -p "$dir"
screencapture -x "$dir/screenshot.png"
