#!/usr/bin/env bash
# Builds every part (the native stand-ins under stubs/ included) and runs all tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
make -s -C stubs
dotnet build MelroRia.sln -v q -nologo
rm -rf tests/run && mkdir -p tests/run/registry
export MONO_REGISTRY_PATH="$root/tests/run/registry" MONO_IOMAP=all
# General loads a config DLL in an AppDomain of its own: it finds General in the tests folder
export MONO_PATH="$root/tests/bin/Debug/net48"
export LD_PRELOAD="$root/stubs/out/libkernel32.so" LD_LIBRARY_PATH="$root/stubs/out"
xvfb-run -a dotnet test tests/MelroRia.Tests.csproj --no-build -nologo "$@"
