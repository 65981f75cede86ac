#!/bin/bash
# The OS description, one "Key: value" a line (OS reads ProductName, ProductVersion and BuildVersion).
sw_vers
