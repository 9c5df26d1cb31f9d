using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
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

            /// <summary>
            /// Writes v (of declared type) the way ReadObject and MonoGame's ReflectiveReader,
            /// ListReader and DictionaryReader read it: value types raw, the rest behind a type id
            /// (0 for null). Classes are written member by member, base class first.
            /// </summary>
            public void Value(Type type, object v)
            {
                if (type != typeof(object) && !type.IsInterface) Need(ReaderOf(type));
                if (!type.IsValueType)
                {
                    if (v == null) { Write7BitEncodedInt(0); return; }
                    type = v.GetType();
                    Id(ReaderOf(type));
                }
                switch (v)
                {
                    case bool b: Write(b); break;
                    case int i: Write(i); break;
                    case float f: Write(f); break;
                    case string s: Write(s); break;
                    case TimeSpan t: Write(t.Ticks); break;
                    case Vector2 v2: Write(v2.X); Write(v2.Y); break;
                    case Vector3 v3: Write(v3); break;
                    case Matrix m: Write(m); break;
                    case System.Collections.IDictionary d:
                        Write(d.Count);
                        foreach (System.Collections.DictionaryEntry e in d)
                        {
                            Value(type.GetGenericArguments()[0], e.Key);
                            Value(type.GetGenericArguments()[1], e.Value);
                        }
                        break;
                    case System.Collections.IList l:
                        Write(l.Count);
                        foreach (object e in l) Value(type.GetGenericArguments()[0], e);
                        break;
                    default:
                        List<Type> chain = new List<Type>();
                        for (Type t = type; t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                        foreach (Type t in chain)
                        {
                            Need(ReaderOf(t));
                            foreach (MemberInfo member in Members(t))
                            {
                                if (member is PropertyInfo p) Value(p.PropertyType, p.GetValue(v));
                                else Value(((FieldInfo)member).FieldType, ((FieldInfo)member).GetValue(v));
                            }
                        }
                        break;
                }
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

        /// <summary>The reader MonoGame uses for a type: its own for XNA/system types, else reflective.</summary>
        public static string ReaderOf(Type type)
        {
            if (type.IsGenericType) return Mg(type.Name.Substring(0, type.Name.IndexOf('`')) + "Reader", type.GetGenericArguments());
            return type.Namespace.StartsWith("Veldetor") ? Mg("ReflectiveReader", type) : Mg(type.Name + "Reader");
        }

        /// <summary>
        /// The members of t (declared there) MonoGame's ReflectiveReader reads, in its order:
        /// properties, then fields; public ones or those marked [ContentSerializer], not
        /// [ContentSerializerIgnore]; get-only value or string properties are skipped.
        /// </summary>
        private static IEnumerable<MemberInfo> Members(Type t)
        {
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (PropertyInfo p in t.GetProperties(flags))
            {
                MethodInfo get = p.GetGetMethod(true);
                if (get == null || get != get.GetBaseDefinition() || p.GetIndexParameters().Length > 0 || p.IsDefined(typeof(ContentSerializerIgnoreAttribute))) continue;
                bool serialized = p.IsDefined(typeof(ContentSerializerAttribute));
                if (!serialized && (!get.IsPublic || (!p.CanWrite && (p.PropertyType.IsValueType || p.PropertyType == typeof(string))))) continue;
                yield return p;
            }
            foreach (FieldInfo f in t.GetFields(flags))
            {
                if (f.IsDefined(typeof(ContentSerializerIgnoreAttribute))) continue;
                if (f.IsDefined(typeof(ContentSerializerAttribute)) || (f.IsPublic && !f.IsInitOnly)) yield return f;
            }
        }

        /// <summary>
        /// Any object MonoGame reads with its own or the reflective readers: a Material subclass
        /// (e.g. new MaterialLambert { DiffuseColor = ... }), SkinningData, a Dictionary of clips.
        /// The object is only written, so its finalizer (a material's releases) is suppressed.
        /// </summary>
        public static string Object(string name, object obj)
        {
            GC.SuppressFinalize(obj);
            Xnb w = new Xnb();
            w.Value(typeof(object), obj);
            return w.Save(name);
        }

        /// <summary>An animation set: clips by name (Content.Load&lt;Dictionary&lt;string, AnimationClip&gt;&gt;).</summary>
        public static string AnimationSet(string name, Dictionary<string, AnimationClip> clips)
        {
            return Object(name, clips);
        }

        /// <summary>
        /// A skinned Model (MonoGame ModelReader layout) with one mesh part: a box of half size h,
        /// every vertex bound to skinBone. parents[i] is bone i's parent (-1 for the root, which
        /// must be bone 0), bindPose[i] its transform relative to the parent. The part's tag is the
        /// material name (null: engine default); the model's tag is the SkinningData.
        /// </summary>
        public static string SkinnedModel(string name, int[] parents, Matrix[] bindPose, int skinBone, float h = 1f, string material = null)
        {
            Xnb w = new Xnb();
            w.Id(Mg("ModelReader"));
            w.Write((uint)parents.Length);
            for (int i = 0; i < parents.Length; i++) { w.Obj("Bone" + i); w.Write(bindPose[i]); }
            for (int i = 0; i < parents.Length; i++)
            {
                w.Write((byte)(parents[i] + 1));
                List<int> children = Enumerable.Range(0, parents.Length).Where(c => parents[c] == i).ToList();
                w.Write((uint)children.Count);
                foreach (int c in children) w.Write((byte)(c + 1));
            }
            w.Write(1);
            w.Obj("Mesh");
            w.Write((byte)1);
            w.Write(Vector3.Zero); w.Write(h * (float)Math.Sqrt(3));
            w.Write7BitEncodedInt(0);
            w.Write(1);
            w.Write(0); w.Write(24); w.Write(0); w.Write(12);
            w.Obj(material);
            w.Write7BitEncodedInt(1); w.Write7BitEncodedInt(2); w.Write7BitEncodedInt(0);
            w.Write((byte)1);
            Matrix[] absolute = new Matrix[parents.Length];
            Matrix[] inverse = new Matrix[parents.Length];
            for (int i = 0; i < parents.Length; i++)
            {
                absolute[i] = parents[i] < 0 ? bindPose[i] : bindPose[i] * absolute[parents[i]];
                inverse[i] = Matrix.Invert(absolute[i]);
            }
            w.Value(typeof(object), new SkinningData(bindPose.ToList(), inverse.ToList(), parents.ToList()));
            WriteBoxBuffers(w, h, true, skinBone);
            return w.Save(name, 2);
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
            return new[] { Box(h)[0], new Shape("CollisionSphere", "Radius", s, "Location", "{X:0 Y:" + s + " Z:0}") };
        }

        /// <summary>A collision model of one box, the size of a mesh of half size h.</summary>
        public static Shape[] Box(float h)
        {
            string s = (2 * h).ToString(System.Globalization.CultureInfo.InvariantCulture);
            return new[] { new Shape("CollisionBox", "Width", s, "Height", s, "Length", s, "Location", "{X:0 Y:0 Z:0}") };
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
        /// The box is moved by offset.
        /// </summary>
        private static void WriteBoxBuffers(Xnb w, float h, bool bSkinned, int bone, Vector3 offset = default(Vector3))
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
                    w.Write(corners[i] * h + offset); w.Write(n); w.Write(uv[i].X); w.Write(uv[i].Y);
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
        /// bCollisionFile is false, "&lt;name&gt;_collision" is written too (default: a box and a sphere).
        /// </summary>
        public static string StaticMesh(string name, float h = 1f, string material = null, Shape[] collision = null, bool bCollisionFile = true)
        {
            string asset = StaticMeshParts(name, (Vector3.Zero, h, material));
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
            return Scene(name, 0, actors);
        }

        /// <summary>A binary scene with the export status it starts with (0: good, else it is read as empty).</summary>
        public static string Scene(string name, int status, params SceneActor[] actors)
        {
            Xnb w = new Xnb();
            w.Id(Of(typeof(SceneContentReader)));
            w.Write(status);
            w.Write(actors.Length);
            foreach (SceneActor actor in actors)
            {
                w.Write(actor.Class);
                w.Write(actor.Properties.Length / 2);
                foreach (string s in actor.Properties) w.Write(s);
            }
            return w.Save(name);
        }

        /// <summary>A 1x1 texture of one colour (Texture2DReader).</summary>
        public static string Texture(string name, Color color)
        {
            Xnb w = new Xnb();
            w.Id(Mg("Texture2DReader"));
            w.Write((int)SurfaceFormat.Color); w.Write(1u); w.Write(1u); w.Write(1u);
            w.Write(4u); w.Write(color.R); w.Write(color.G); w.Write(color.B); w.Write(color.A);
            return w.Save(name);
        }

        /// <summary>
        /// A static mesh (StaticMesh.ReadData layout) with one box part per (offset, half size,
        /// material name or null); no collision shapes of its own and no _collision file.
        /// </summary>
        public static string StaticMeshParts(string name, params (Vector3 Offset, float H, string Material)[] parts)
        {
            BoundingBox bounds = BoundingBox.CreateFromPoints(parts.SelectMany(p => new[] { p.Offset - Vector3.One * p.H, p.Offset + Vector3.One * p.H }));
            BoundingSphere sphere = BoundingSphere.CreateFromBoundingBox(bounds);
            Xnb w = new Xnb();
            w.Id(Of(typeof(StaticMeshReader)));
            w.Write(0);
            w.Write(bounds.Max - sphere.Center);
            w.Write(sphere.Center);
            w.Id(Mg("SingleReader"));
            w.Write(sphere.Radius);
            w.Write(bounds.Min);
            w.Write(bounds.Max);
            w.Write(parts.Length);
            foreach (var part in parts)
            {
                w.Write("Box"); w.Write(12); w.Write(24); w.Write(part.Material ?? "");
                WriteBoxBuffers(w, part.H, false, 0, part.Offset);
            }
            w.Write(0);
            return w.Save(name);
        }
    }
}
