#!/usr/bin/env bash
# Builds the Windows CE device stand-ins into stubs/bin: libcoredll.so (Mono finds it next to
# XFControls.dll) and libole32.so (found through LD_LIBRARY_PATH). Links by soname, so no -dev
# packages are needed; libgdiplus and cairo come with mono-complete.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here/../bin}
mkdir -p "$out"
flags="-O2 -Wall -shared -fPIC -Wl,-z,defs -L/usr/lib -L/usr/lib/$(gcc -print-multiarch)"
libs="-l:libgdiplus.so.0 -l:libcairo.so.2 -lpthread -lm"
for lib in coredll ole32; do
  if [ ! -f "$out/lib$lib.so" ] || [ -n "$(find "$here" -newer "$out/lib$lib.so" -name '*.[ch]')" ]; then
    gcc $flags -Wl,-soname,lib$lib.so -o "$out/lib$lib.so" "$here/$lib.c" $libs
  fi
done
