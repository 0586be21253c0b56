#!/usr/bin/env bash
# Builds the wizard and its stand-ins, lays out a stand-in Windows machine in machine/, serves the
# stand-in ERP site on 127.0.0.1:8765 while the wizard runs, and starts the wizard (see README.md).
set -eu
cd "$(dirname "$0")"
dotnet build ClientDeployment.slnx -v q -nologo
machine=$PWD/machine
framework=$machine/Microsoft.NET/Framework/v2.0.50727
mkdir -p "$framework" "$machine/registry" "$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/internet settings/zonemap"
cp stubs/caspol/bin/Debug/net48/caspol.exe "$framework/"
rm -rf "$machine/erpweb"
cp -r stubs/erpweb "$machine/erpweb"
mkdir "$machine/erpweb/Tools"
cp stubs/dotnetfx/bin/Debug/net48/dotnetfx.exe "$machine/erpweb/Tools/dotnetfx2.0.exe"
cp stubs/mdac/bin/Debug/net48/mdac.exe "$machine/erpweb/Tools/mdac.exe"
python3 -m http.server 8765 --bind 127.0.0.1 --directory "$machine/erpweb" >/dev/null 2>&1 &
server=$!
trap 'kill $server' EXIT
echo "Stand-in ERP site: type http://127.0.0.1:8765/ (or $machine/erpweb) in step 1."
cd "$machine"
MONO_IOMAP=all MONO_REGISTRY_PATH=$machine/registry mono ../src/bin/Debug/net48/ClientDeployment.exe
