# The installed programs of this Linux unit, one a line: the package and its version.
dpkg-query -W -f '${binary:Package} ${Version}\n'
