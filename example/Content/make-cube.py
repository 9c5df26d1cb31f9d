#!/usr/bin/env python3
# Writes Content/cube.xnb beside this script: a unit cube (side 1, centred on the origin) in the
# layout StaticMesh.ReadData reads, for StaticMeshReader. One part, no material name (the engine's
# default Lambert material), position/normal/texcoord vertices, no collision shapes.
import os, struct

def uleb(n):
    out = b""
    while True:
        b = n & 0x7F
        n >>= 7
        out += bytes([b | (0x80 if n else 0)])
        if not n:
            return out

def string(s):
    data = s.encode("utf-8")
    return uleb(len(data)) + data

READERS = ["Veldetor.Engine.StaticMeshReader, Veldetor.Engine",
           "Microsoft.Xna.Framework.Content.SingleReader",
           "Microsoft.Xna.Framework.Content.VertexBufferReader",
           "Microsoft.Xna.Framework.Content.VertexDeclarationReader",
           "Microsoft.Xna.Framework.Content.IndexBufferReader"]

# Faces as (normal, right, up); vertices go clockwise seen from outside (front faces in XNA).
FACES = [((0, 0, 1), (1, 0, 0), (0, 1, 0)), ((0, 0, -1), (-1, 0, 0), (0, 1, 0)),
         ((1, 0, 0), (0, 0, -1), (0, 1, 0)), ((-1, 0, 0), (0, 0, 1), (0, 1, 0)),
         ((0, 1, 0), (1, 0, 0), (0, 0, -1)), ((0, -1, 0), (1, 0, 0), (0, 0, 1))]
vertices, indices = b"", []
for i, (n, r, u) in enumerate(FACES):
    for su, sv in ((-1, 1), (1, 1), (1, -1), (-1, -1)):
        p = [0.5 * (n[k] + su * r[k] + sv * u[k]) for k in range(3)]
        vertices += struct.pack("<8f", *p, *n, (su + 1) / 2, (1 - sv) / 2)
    indices += [4 * i + k for k in (0, 1, 2, 0, 2, 3)]

mesh = struct.pack("<i", 0)                                   # data size (skipped by the reader)
mesh += struct.pack("<3f", 0.5, 0.5, 0.5)                     # mesh bounds
mesh += struct.pack("<3f", 0, 0, 0) + uleb(2) + struct.pack("<f", 0.8661)  # bounding sphere
mesh += struct.pack("<6f", -0.5, -0.5, -0.5, 0.5, 0.5, 0.5)   # bounding box
mesh += struct.pack("<i", 1)                                  # parts
mesh += string("Cube") + struct.pack("<ii", len(indices) // 3, 24) + string("")
mesh += uleb(3) + struct.pack("<II", 32, 3)                   # vertex buffer, declaration
for offset, fmt, usage in ((0, 2, 0), (12, 2, 3), (24, 1, 2)):  # Vector3 Position, Vector3 Normal, Vector2 TexCoord
    mesh += struct.pack("<IiiI", offset, fmt, usage, 0)
mesh += struct.pack("<I", 24) + vertices
mesh += uleb(5) + struct.pack("<?i", True, 2 * len(indices)) + struct.pack("<%dH" % len(indices), *indices)
mesh += struct.pack("<i", 0)                                  # collision shapes

body = uleb(len(READERS)) + b"".join(string(r) + struct.pack("<i", 0) for r in READERS)
body += uleb(0) + uleb(1) + mesh
xnb = b"XNBd" + bytes([5, 0]) + struct.pack("<I", 10 + len(body)) + body
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "cube.xnb"), "wb") as f:
    f.write(xnb)
