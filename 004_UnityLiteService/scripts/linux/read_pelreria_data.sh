#!/bin/bash
# Prints the Pelreria power distribution board's self tests and readings, one "label: value" a line,
# as the PDB utility reads them from the board on /dev/ttyUSB0.
exec /usr/sbin/pdbpowerutil /dev/ttyUSB0 RD 0
