#!/usr/bin/env bash
# Rebuilds the engine content .xnb files in Veldetor.Engine/Content (they are committed, so a
# checkout builds without this): the font and textures with mgcb (Content.mgcb; the repository's
# tool manifest pins dotnet-mgcb 3.8.6; the font needs DejaVu Sans from Debian's fonts-dejavu-core),
# the effects with the stand-in packer stubs/EffectPacker (each .glfx beside its .xnb).
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
CONTENT="$ROOT/Veldetor.Engine/Content"

cd "$ROOT"
dotnet tool restore
(cd "$CONTENT" && dotnet mgcb /@:Content.mgcb)

dotnet build "$ROOT/stubs/EffectPacker/EffectPacker.csproj" -c Release -nologo -v q
PACKER="$ROOT/stubs/EffectPacker/bin/Release/net10.0/EffectPacker.dll"
ARGS=()
for fx in "$CONTENT"/Engine/Effects/*.glfx; do
	ARGS+=("$fx" "${fx%.glfx}.xnb")
done
dotnet "$PACKER" "${ARGS[@]}"
