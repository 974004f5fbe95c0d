#!/usr/bin/env bash
# Rebuilds held-out.txt: builds every file not held out on purpose (held-out-repeats.txt),
# holds out the files that have errors, and repeats until the build is green.
# Prints how many files are in and out. Run from anywhere: bash src/hold-out.sh
set -u
cd "$(dirname "$0")"
tmp=$(mktemp)
: > "$tmp"
dotnet restore PCSWMM.csproj -v q >/dev/null || exit 1
for round in $(seq 1 60); do
  out=$(dotnet build PCSWMM.csproj --no-restore -v q -clp:NoSummary -p:HeldOutFile="$tmp" 2>&1)
  if ! grep -q ': error ' <<<"$out"; then break; fi
  new=$(grep -oE '^[^(]*\.cs\([0-9]+,[0-9]+\): error' <<<"$out" | sed -E 's/\([0-9]+,[0-9]+\): error$//' \
        | sed "s#^$PWD/##" | grep -v '^/' | sort -u)
  if [ -z "$new" ]; then echo "errors outside src files:"; grep ': error ' <<<"$out" | sort -u | head; rm -f "$tmp"; exit 1; fi
  printf '%s\n' "$new" >> "$tmp"
  echo "round $round: $(wc -l <<<"$new") more held out"
done
sort -u "$tmp" > held-out.txt; rm -f "$tmp"
total=$(find . -name '*.cs' -not -path './obj/*' -not -path './bin/*' | wc -l)
rep=$(grep -c '^[^#]' held-out-repeats.txt)
out=$(wc -l < held-out.txt)
echo "files: $total; in the build: $((total - out - rep)); held out: $out (do not compile yet), $rep (repeats)"
