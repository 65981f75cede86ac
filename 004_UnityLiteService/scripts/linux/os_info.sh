#!/bin/bash
# The OS description, one KEY=VALUE a line (OS reads PRETTY_NAME and VERSION_ID).
cat /etc/os-release
