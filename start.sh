#!/usr/bin/env bash
# Starts SyveNix as a user would, against the stand-ins on this machine: builds it, makes a
# throwaway CA trusted only in a temporary HOME, starts the Facebook and chat stand-ins, points
# the program at them and runs it on a WVGA (480x800) screen under xvfb-run, where
# matchbox-window-manager, when installed, shows each form full-screen as the device does.
#   ./start.sh [--display]     --display: show it on the current $DISPLAY instead
# Sign in as sam@example.com with the password "secret" (stubs/facebook_data.json).
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
work=$(mktemp -d)
dotnet build "$root/SyveNix/SyveNix.csproj" -nologo -v q
bash "$root/stubs/certs.sh" "$work"

port_of() {
  for _ in $(seq 50); do
    grep -q '^PORT ' "$1" 2>/dev/null && { sed -n 's/^PORT //p' "$1" | head -1; return; }
    sleep 0.1
  done
  echo "stand-in did not start, see $1" >&2; exit 1
}
python3 -u "$root/stubs/facebook_server.py" --port 0 --cert "$work/localhost.pem" --key "$work/localhost.key" > "$work/facebook.log" 2>&1 &
servers=$!
python3 -u "$root/stubs/chat_server.py" --port 0 --token sam-token > "$work/chat.log" 2>&1 &
servers="$servers $!"
trap 'kill $servers 2>/dev/null' EXIT

export HOME=$work/home
export SYVENIX_DOMAIN=stub@localhost:$(port_of "$work/facebook.log")/fb
export SYVENIX_CHAT_HOST=127.0.0.1 SYVENIX_CHAT_PORT=$(port_of "$work/chat.log")
export LD_LIBRARY_PATH=$root/stubs/bin MONO_IOMAP=all
cd "$root/SyveNix/bin/Debug/net48"
if [ "${1:-}" = "--display" ]; then
  mono SyveNix.exe
else
  xvfb-run -a -s "-screen 0 480x800x24" bash -c \
    'command -v matchbox-window-manager >/dev/null && matchbox-window-manager -use_titlebar no & exec mono SyveNix.exe'
fi
