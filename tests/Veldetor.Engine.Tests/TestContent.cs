using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine.Tests
{
    /// <summary>
    /// Writes test content at run time as .xnb files (DesktopGL, XNB 5, uncompressed) under
    /// &lt;content root&gt;/testdata and returns the asset name to load. The folder is lower case
    /// because the engine's Name lower-cases resource names. ContentManager caches by asset name,
    /// so each test should use its own names.
    /// </summary>
    public static class TestContent
    {
        public const string Folder = "testdata";

        /// <summary>One .xnb file: the type readers its objects name, then the objects.</summary>
        public sealed class Xnb : BinaryWriter
        {
            private readonly List<string> m_Readers = new List<string>();

            public Xnb() : base(new MemoryStream()) { }

            /// <summary>Lists a reader in the header (readers that others look up by type).</summary>
            public int Need(string reader)
            {
                int index = m_Readers.IndexOf(reader);
                if (index < 0) { m_Readers.Add(reader); index = m_Readers.Count - 1; }
                return index;
            }

            /// <summary>Writes the type id that selects a reader for the object that follows.</summary>
            public void Id(string reader) { Write7BitEncodedInt(Need(reader) + 1); }

            public void Write(Vector3 v) { Write(v.X); Write(v.Y); Write(v.Z); }

            public void Write(Matrix m) { for (int i = 0; i < 16; i++) Write(m[i]); }

            /// <summary>A string read with ReadObject&lt;string&gt; (null as type id 0).</summary>
            public void Obj(string s)
            {
                if (s == null) Write7BitEncodedInt(0);
                else { Id(Mg("StringReader")); Write(s); }
            }

            public string Save(string name, int sharedResources = 0)
            {
                string asset = Folder + "/" + name.ToLowerInvariant();
                string path = Path.Combine(Root, asset + ".xnb");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                byte[] body = ((MemoryStream)BaseStream).ToArray();
                MemoryStream head = new MemoryStream();
                using (BinaryWriter w = new BinaryWriter(head))
                {
                    w.Write7BitEncodedInt(m_Readers.Count);
                    foreach (string reader in m_Readers) { w.Write(reader); w.Write(0); }
                    w.Write7BitEncodedInt(sharedResources);
                }
                byte[] header = head.ToArray();
                using (BinaryWriter file = new BinaryWriter(File.Create(path)))
                {
                    file.Write(new byte[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', 5, 0 });
                    file.Write(10 + header.Length + body.Length);
                    file.Write(header);
                    file.Write(body);
                }
                return asset;
            }
        }

        public static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Content"); } }

        /// <summary>A MonoGame reader by name, generic over args.</summary>
        public static string Mg(string reader, params Type[] args)
        {
            string name = "Microsoft.Xna.Framework.Content." + reader;
            return args.Length == 0 ? name : name + "`" + args.Length + "[" + string.Join(",", args.Select(t => "[" + Of(t) + "]")) + "]";
        }

        public static string Of(Type type) { return type.FullName + ", " + type.Assembly.GetName().Name; }

        /// <summary>A collision shape: engine class name (e.g. "CollisionBox") and (property, value) pairs.</summary>
        public struct Shape
        {
            public string Class;
            public string[] Properties;
            public Shape(string cls, params string[] properties) { Class = cls; Properties = properties; }
        }

        /// <summary>The box and sphere a mesh of half size h gets as its _collision model.</summary>
        public static Shape[] BoxAndSphere(float h)
        {
            string s = (2 * h).ToString(System.Globalization.CultureInfo.InvariantCulture);
            return new[]
            {
                new Shape("CollisionBox", "Width", s, "Height", s, "Length", s, "Location", "{X:0 Y:0 Z:0}"),
                new Shape("CollisionSphere", "Radius", s, "Location", "{X:0 Y:" + s + " Z:0}"),
            };
        }

        private static void WriteCollision(Xnb w, Shape[] shapes)
        {
            w.Write(shapes.Length);
            foreach (Shape shape in shapes)
            {
                Type type = typeof(CollisionShape).Assembly.GetType("Veldetor.Engine." + shape.Class);
                w.Write(type.FullName);
                w.Write(shape.Properties.Length / 2);
                for (int i = 0; i < shape.Properties.Length; i += 2)
                {
                    w.Write(shape.Properties[i]);
                    w.Write(type.GetProperty(shape.Properties[i]).PropertyType.FullName);
                    w.Write(shape.Properties[i + 1]);
                }
            }
        }

        /// <summary>
        /// A box of half size h around the origin: 24 vertices (Position, Normal, TextureCoordinate 0
        /// and 1), 12 triangles clockwise from outside. With bSkinned the vertices carry
        /// BlendIndices (all bone) and BlendWeight (1, 0, 0, 0) instead of TextureCoordinate 1.
        /// </summary>
        private static void WriteBoxBuffers(Xnb w, float h, bool bSkinned, int bone)
        {
            VertexElement[] elements = bSkinned
                ? new VertexDeclaration(new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                    new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                    new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                    new VertexElement(32, VertexElementFormat.Byte4, VertexElementUsage.BlendIndices, 0),
                    new VertexElement(36, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0)).GetVertexElements()
                : new VertexDeclaration(new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                    new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                    new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                    new VertexElement(32, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1)).GetVertexElements();
            w.Id(Mg("VertexBufferReader"));
            w.Need(Mg("VertexDeclarationReader"));
            w.Write(bSkinned ? 52 : 40);
            w.Write(elements.Length);
            foreach (VertexElement e in elements)
            {
                w.Write(e.Offset); w.Write((int)e.VertexElementFormat); w.Write((int)e.VertexElementUsage); w.Write(e.UsageIndex);
            }
            w.Write(24u);
            Vector3[] axes = { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitZ };
            Vector2[] uv = { new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0) };
            foreach (Vector3 n in axes)
            {
                Vector3 u = new Vector3(n.Y, n.Z, n.X);
                Vector3 v = Vector3.Cross(n, u);
                Vector3[] corners = { n - u - v, n + u - v, n + u + v, n - u + v };
                for (int i = 0; i < 4; i++)
                {
                    w.Write(corners[i] * h); w.Write(n); w.Write(uv[i].X); w.Write(uv[i].Y);
                    if (bSkinned) { w.Write(new byte[] { (byte)bone, 0, 0, 0 }); w.Write(1f); w.Write(0f); w.Write(0f); w.Write(0f); }
                    else { w.Write(uv[i].X); w.Write(uv[i].Y); }
                }
            }
            w.Id(Mg("IndexBufferReader"));
            w.Write(true);
            w.Write(36 * 2);
            for (short f = 0; f < 6; f++)
            {
                foreach (short i in new short[] { 0, 2, 1, 0, 3, 2 }) w.Write((short)(f * 4 + i));
            }
        }

        /// <summary>
        /// A static mesh (StaticMesh.ReadData layout): one box part of half size h using the named
        /// material (null: the engine default), and no collision shapes of its own. Unless
        /// collision is null, "&lt;name&gt;_collision" is written too (default: a box and a sphere).
        /// </summary>
        public static string StaticMesh(string name, float h = 1f, string material = null, Shape[] collision = null, bool bCollisionFile = true)
        {
            Xnb w = new Xnb();
            w.Id(Of(typeof(StaticMeshReader)));
            w.Write(0);
            w.Write(Vector3.One * h);
            w.Write(Vector3.Zero);
            w.Id(Mg("SingleReader"));
            w.Write(h * (float)Math.Sqrt(3));
            w.Write(-Vector3.One * h);
            w.Write(Vector3.One * h);
            w.Write(1);
            w.Write("Box");
            w.Write(12);
            w.Write(24);
            w.Write(material ?? "");
            WriteBoxBuffers(w, h, false, 0);
            w.Write(0);
            string asset = w.Save(name);
            if (bCollisionFile)
            {
                CollisionModel(name + "_collision", collision ?? BoxAndSphere(h));
            }
            return asset;
        }

        /// <summary>A CollisionModel file (CollisionModelReader).</summary>
        public static string CollisionModel(string name, params Shape[] shapes)
        {
            Xnb w = new Xnb();
            w.Id(Of(typeof(CollisionModelReader)));
            WriteCollision(w, shapes);
            return w.Save(name);
        }

        /// <summary>A scene actor: class name and (property, value) pairs.</summary>
        public struct SceneActor
        {
            public string Class;
            public string[] Properties;
            public SceneActor(string cls, params string[] properties) { Class = cls; Properties = properties; }
        }

        /// <summary>A binary scene (SceneContent.ReadSceneFromBinary layout).</summary>
        public static string Scene(string name, params SceneActor[] actors)
        {
            Xnb w = new Xnb();
            w.Id(Of(typeof(SceneContentReader)));
            w.Write(0);
            w.Write(actors.Length);
            foreach (SceneActor actor in actors)
            {
                w.Write(actor.Class);
                w.Write(actor.Properties.Length / 2);
                foreach (string s in actor.Properties) w.Write(s);
            }
            return w.Save(name);
        }
    }
}
