#!/bin/bash
# Stand-in for a Windows Installer patch package (.msp): a real installer storage (msitools' msibuild) whose summary
# information carries what the msi.dll stand-in reads, as in a real patch: Revision number = the patch code,
# Template = the target product codes separated by ';'.
# usage: make-msp.sh OUT.msp PATCHCODE TARGET_PRODUCTCODE[;TARGET_PRODUCTCODE...] [TITLE]
set -euo pipefail
rm -f "$1"
msibuild "$1" -s "${4:-Patch}" "torneTec" "$3" "$2"
