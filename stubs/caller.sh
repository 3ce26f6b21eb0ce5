#!/usr/bin/env bash
# Stand-in for the VPN client that starts PelvoVo: it opens a zero-filled result file on a
# file descriptor, starts PelvoVo.exe under Mono with the given arguments plus
# --receiver=<that descriptor>, then prints the exit status and the decrypted answer.
# Usage: stubs/caller.sh [--exe=path/to/PelvoVo.exe] --object=... [options]
set -u
exe="$(dirname "$0")/../src/bin/Debug/net48/PelvoVo.exe"
if [[ "${1:-}" == --exe=* ]]; then exe="${1#--exe=}"; shift; fi
fd=9
result=$(mktemp)
trap 'rm -f "$result"' EXIT
head -c 65536 /dev/zero > "$result"
mono "$exe" "$@" "--receiver=$fd" 9<>"$result"
status=$?
echo "exit status: $status"
answer=$(tr -d '\0' < "$result")
if [ -n "$answer" ]; then
    key=$(printf '%s' "$fd" | openssl md5 -r | cut -d' ' -f1)
    iv=$(printf '%s' "$answer" | base64 -d | head -c 16 | od -An -tx1 | tr -d ' \n')
    echo "answer:"
    printf '%s' "$answer" | base64 -d | tail -c +17 | openssl enc -d -aes-128-cbc -K "$key" -iv "$iv"
    echo
fi
exit $status
