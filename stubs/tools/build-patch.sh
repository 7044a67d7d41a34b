#!/bin/bash
# Stand-in for the patch build tool: builds a patch file the way
# src/SetupGen/PatchInstaller/torneTecPatch/PatchArchive.cs reads it:
#   <name>.exe = PatchInstaller.exe + separator "\r\n!torneTecPatchArchive7zSfx!\r\n"
#                (Constants.PatchArchiveSelfExtractingArchivePrefix) + stubs/SelfExtractor exe with a zip payload.
# Payload (archive root): MergedPatchInstaller.exe (= PatchInstaller.exe) and its .config, everything in
# PAYLOAD_DIR (PatchDescription.xml, the .msp files, and where given readme.txt, programs.txt, CustomInstall.bat,
# GRSetups/Win10/*.msi), and the program's run-time files: its DLLs, the msi.dll stand-in libmsi-standin.so with the
# dllmap config beside torneTec.SetupGen.Helpers.dll, and the automation stand-in WindowsInstallerAutomation.dll.
# The payload carries them because the program copies the archive's top-level files to the product's uninstaller
# folder and runs MergedPatchInstaller.exe from there. OUT_DIR gets the patch file with the same run-time files
# beside it, and the msiexec stand-in (msiexec.exe is started from the working folder, Environment.SystemDirectory
# being "" under Mono), so the patch is started from OUT_DIR.
#
# usage: build-patch.sh PAYLOAD_DIR OUT_DIR [NAME]      (NAME defaults to Patch; writes OUT_DIR/NAME.exe)
# BIN (default <repo>/build/bin) is the build output root holding PatchInstaller/, SelfExtractor/, msiexec/ (its build
# also makes libmsi-standin.so there) and WindowsInstallerAutomation/.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
repo="$(cd "$here/../.." && pwd)"
BIN="${BIN:-$repo/build/bin}"
payload="$(cd "$1" && pwd)"
mkdir -p "$2"
out="$(cd "$2" && pwd)"
name="${3:-Patch}"
prog="$BIN/PatchInstaller"
for f in "$prog/PatchInstaller.exe" "$BIN/SelfExtractor/SelfExtractor.exe" "$BIN/msiexec/libmsi-standin.so" \
         "$BIN/WindowsInstallerAutomation/WindowsInstallerAutomation.dll" "$BIN/msiexec/msiexec.exe" "$payload/PatchDescription.xml"; do
  [ -f "$f" ] || { echo "build-patch.sh: missing $f" >&2; exit 1; }
done

# the program's run-time files
runtime() {
  local dest="$1"
  find "$prog" -maxdepth 1 -type f \( -name '*.dll' -o -name '*.dll.config' \) -exec cp {} "$dest/" \;
  cp "$BIN/msiexec/libmsi-standin.so" "$BIN/WindowsInstallerAutomation/WindowsInstallerAutomation.dll" "$dest/"
  [ -f "$dest/torneTec.SetupGen.Helpers.dll.config" ] || cp "$repo/stubs/msi/msi.dll.config" "$dest/torneTec.SetupGen.Helpers.dll.config"
}

stage="$(mktemp -d)"
trap 'rm -rf "$stage"' EXIT
mkdir "$stage/root"
cp -r "$payload/." "$stage/root/"
cp "$prog/PatchInstaller.exe" "$stage/root/MergedPatchInstaller.exe"
[ -f "$prog/PatchInstaller.exe.config" ] && cp "$prog/PatchInstaller.exe.config" "$stage/root/MergedPatchInstaller.exe.config"
runtime "$stage/root"
(cd "$stage/root" && zip -q -r -X "$stage/payload.zip" .)

{
  cat "$prog/PatchInstaller.exe"
  printf '\r\n!torneTecPatchArchive7zSfx!\r\n'
  cat "$BIN/SelfExtractor/SelfExtractor.exe" "$stage/payload.zip"
} > "$out/$name.exe"
[ -f "$prog/PatchInstaller.exe.config" ] && cp "$prog/PatchInstaller.exe.config" "$out/$name.exe.config"
runtime "$out"
cp "$BIN/msiexec/msiexec.exe" "$BIN/msiexec/msiexec.exe.config" "$out/"
echo "$out/$name.exe"
