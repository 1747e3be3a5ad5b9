#!/usr/bin/env bash
# Makes the files the stand-in update server serves from the text sources beside this script:
# Dorlavio.sif (the sample image file, a zip as SifFile opens it), u.def (the sample user profile,
# a zip encrypted with the password placeholder exactly as it stands in MainForm.cs),
# imageVersion.xml and Manual.pdf. Usage: make-served-files.sh OUTDIR
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
out="$(mkdir -p "$1" && cd "$1" && pwd)"
work="$(mktemp -d)"
trap 'rm -rf "$work"' EXIT

cp -r "$here/image/." "$work/"
(cd "$here/DeviceConfigs" && zip -q -r "$work/DeviceConfigs.zip" .)
for plugin in "$here"/plugins/bin/*.dll; do
    [ -e "$plugin" ] && cp "$plugin" "$work/"
done
rm -f "$out/Dorlavio.sif" "$out/u.def"
(cd "$work" && zip -q -r "$out/Dorlavio.sif" .)
(cd "$here/profile" && zip -q -P '<user-profile-archive-password>' "$out/u.def" userProfileContent.xml)
cp "$here/imageVersion.xml" "$here/Manual.pdf" "$out/"
