#!/bin/bash
# The name of the user logged in at the console.
stat -f%Su /dev/console
