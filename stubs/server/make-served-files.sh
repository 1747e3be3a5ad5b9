#!/usr/bin/env bash
# Makes the files the stand-in update server serves from the text sources beside this script:
# Dorlavio.sif (the sample image file, a zip as SifFile opens it), u.def (the sample user profile,
# a zip encrypted with the password placeholder exactly as it stands in MainForm.cs),
# imageVersion.xml, Manual.pdf and setup.zip (a newer program's installer). Usage: make-served-files.sh OUTDIR
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
out="$(mkdir -p "$1" && cd "$1" && pwd)"
work="$(mktemp -d)"
trap 'rm -rf "$work"' EXIT

cp -r "$here/image/." "$work/"
(cd "$here/DeviceConfigs" && zip -q -r "$work/DeviceConfigs.zip" .)
# The plug-in stand-ins (stubs/plugins), once built, ship inside the image file.
for plugin in "$here/../plugins/DeviceControl/bin/Debug/net48/DeviceControl.dll" \
              "$here/../plugins/DownloadManager/bin/Debug/net48/Download Manager.dll"; do
    if [ -e "$plugin" ]; then cp "$plugin" "$work/"; fi
done
rm -f "$out/Dorlavio.sif" "$out/u.def" "$out/setup.zip"
(cd "$work" && zip -q -r "$out/Dorlavio.sif" .)
(cd "$here/profile" && zip -q -P '<user-profile-archive-password>' "$out/u.def" userProfileContent.xml)
(cd "$here/setup" && zip -q "$out/setup.zip" SLI.msi)
cp "$here/imageVersion.xml" "$here/Manual.pdf" "$out/"
