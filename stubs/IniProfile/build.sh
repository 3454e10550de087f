#!/usr/bin/env bash
# Builds the kernel32 private-profile stand-in (libkernel32ini.so) next to this script.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o libkernel32ini.so iniprofile.c
