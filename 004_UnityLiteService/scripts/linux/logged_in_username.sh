#!/bin/bash
# The name of the first user logged in to this machine; nothing when nobody is.
who | awk 'NR==1{print $1}'
