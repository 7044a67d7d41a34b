#!/bin/bash
# Stand-in for a product's or global resource setup's Windows Installer package: writes a real .msi (msitools'
# msibuild) holding a Property table with ProductCode, ProductVersion, ProductName and any further NAME=VALUE rows,
# the rows the patch installer and the stand-ins read (msiinfo export PACKAGE Property shows them).
# usage: make-msi.sh OUT.msi PRODUCTCODE VERSION NAME [PROPERTY=VALUE ...]
set -euo pipefail
out="$1"; code="$2"; version="$3"; pname="$4"; shift 4
tmp="$(mktemp -d)"
trap 'rm -rf "$tmp"' EXIT
{
  printf 'Property\tValue\ns72\tl0\nProperty\tProperty\n'
  printf 'ProductCode\t%s\nProductVersion\t%s\nProductName\t%s\nManufacturer\ttorneTec\n' "$code" "$version" "$pname"
  for kv in "$@"; do printf '%s\t%s\n' "${kv%%=*}" "${kv#*=}"; done
} > "$tmp/Property.idt"
rm -f "$out"
msibuild "$out" -i "$tmp/Property.idt"
msibuild "$out" -s "$pname" "torneTec" "x64;1033" "{$(cat /proc/sys/kernel/random/uuid | tr a-z A-Z)}"
