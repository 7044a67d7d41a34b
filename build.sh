#!/usr/bin/env bash
# Builds every project of the tree (see README).
set -e
cd "$(dirname "$0")"
dotnet build PatchInstaller.slnx -c Debug -nologo -v q "$@"
