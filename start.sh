#!/usr/bin/env bash
# Builds the wizard and starts it (see README.md).
set -eu
cd "$(dirname "$0")"
dotnet build src/ClientDeployment.csproj -v q -nologo
MONO_IOMAP=all mono src/bin/Debug/net48/ClientDeployment.exe
