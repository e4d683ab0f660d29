#!/usr/bin/env bash
# Makes a throwaway CA and server certificates for the stand-ins, and trusts the CA only in a
# private Mono store under DIR/home (use HOME=DIR/home or XDG_CONFIG_HOME=DIR/home/.config).
#   stubs/certs.sh DIR   ->  DIR/ca.pem, DIR/<name>.pem + DIR/<name>.key for
#                            localhost, chat.facebook.com and wrong.example.com
set -eu
dir=$1
mkdir -p "$dir/home/.config"
cd "$dir"
[ -f ca.pem ] && exit 0
openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=SyveNix stand-in CA" \
  -keyout ca.key -out ca.pem 2>/dev/null
for name in localhost chat.facebook.com wrong.example.com; do
  openssl req -newkey rsa:2048 -nodes -subj "/CN=$name" -keyout "$name.key" -out "$name.csr" 2>/dev/null
  printf 'subjectAltName=DNS:%s\nbasicConstraints=CA:FALSE\n' "$name" > "$name.ext"
  openssl x509 -req -in "$name.csr" -CA ca.pem -CAkey ca.key -CAcreateserial -days 30 \
    -extfile "$name.ext" -out "$name.pem" 2>/dev/null
done
openssl x509 -in ca.pem -outform der -out ca.cer
export HOME=$dir/home XDG_CONFIG_HOME=$dir/home/.config
cert-sync --quiet --user ca.pem >/dev/null
certmgr -add -c Trust ca.cer >/dev/null
