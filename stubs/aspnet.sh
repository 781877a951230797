#!/bin/bash
# Stand-in for an ASP.NET install: lays out in DIR a Mono registry (DIR/registry)
# with HKLM\SOFTWARE\Microsoft\ASP.NET and its version subkey, and the install
# folder DIR/aspnet holding CONFIG/machine.config.
# Usage: stubs/aspnet.sh DIR
set -e
[ -n "$1" ] || { echo "usage: $0 DIR" >&2; exit 2; }
mkdir -p "$1"
dir=$(cd "$1" && pwd)
key="$dir/registry/LocalMachine/software/microsoft/asp.net"
mkdir -p "$key/1.1.4322.0" "$dir/aspnet/CONFIG"
value() { echo "<values><value name=\"$1\" type=\"string\">$2</value></values>" > "$3/values.xml"; }
value RootVer 1.1.4322.0 "$key"
value Path "$dir/aspnet" "$key/1.1.4322.0"
cp "$(dirname "$0")/machine.config" "$dir/aspnet/CONFIG/machine.config"
