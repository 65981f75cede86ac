#!/bin/bash
# Reboots the unit (sys_reboot).
shutdown -r now
