#!/bin/sh
# Builds the stand-in client library beside this script (a shared object named as the Windows DLL).
cd "$(dirname "$0")" && gcc -shared -fPIC -O2 -o MS_ServerClientLib.dll MS_ServerClientLib.c
