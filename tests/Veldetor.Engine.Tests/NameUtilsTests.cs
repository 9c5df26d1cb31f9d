/*
 * Unit tests for Name interning and the Utils helpers; none of them need the engine fixture. They
 * cover text parsing of vectors, quaternions, colours and matrices, and setting nested properties
 * by dotted path from strings. They also cover type lookup by name, building rotations with LookAt
 * and Euler angles, and point-to-segment distances.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    public class NameUtilsTests
    {
        private class Inner { public float Value { get; set; } public Vector3 Where { get; set; } }
        /// <summary>
        /// Child starts as a new Inner, so a dotted path such as "Child.Value" has an object to
        /// descend into.
        /// </summary>
        private class Outer { public Inner Child { get; set; } = new Inner(); public Name Tag { get; set; } public Quaternion Turn { get; set; } public Color Tint { get; set; } }

        [Fact]
        public void NamesInternCaseAndSlashInsensitively()
        {
            // A backslash against a slash, and upper against lower case, both produce the same Id.
            Name a = new Name("Textures\\Noise_T9");
            Name b = new Name("textures/noise_t9");
            Assert.Equal(a.Id, b.Id);
            Assert.True(a == b && a.Equals(b));
            // The stored string is the lowered, forward-slash form, whichever spelling was
            // interned first.
            Assert.Equal("textures/noise_t9", b.GetNameString());
            Assert.NotEqual(a.Id, new Name("textures/noise_t9b").Id);
            // Equals with a plain string is false even when the text matches; only another Name
            // compares equal.
            Assert.False(a.Equals("textures/noise_t9"));
            // The empty string is not interned: it gets Id -1, IsValid is false, and ToString
            // gives "".
            Name empty = new Name("");
            Assert.Equal(-1, empty.Id);
            Assert.False(empty.IsValid);
            Assert.Equal("", empty.ToString());
        }

        [Fact]
        public void ParsesTheExportedLayouts()
        {
            // Two vector layouts are accepted: a comma list in parentheses, and the "{X: Y: Z:}"
            // form.
            Assert.Equal(new Vector3(1.5f, -2f, 3f), Utils.ParseVector3("(1.5,-2,3)"));
            Assert.Equal(new Vector3(1.5f, -2f, 300f), Utils.ParseVector3("{X:1.5 Y:-2 Z:300}"));
            Assert.Equal(new Quaternion(0.5f, -0.5f, 0.25f, 1f), Utils.ParseQuaternion("{X:0.5 Y:-0.5 Z:0.25 W:1}"));
            // Quaternions are also accepted as a space-separated list with a leading space.
            Assert.Equal(new Quaternion(0.5f, -0.5f, 0.25f, 1f), Utils.ParseQuaternion("( 0.5 -0.5 0.25 1)"));
            // With only three components, the alpha channel comes out as 255.
            Assert.Equal(new Color(10, 20, 30, 255), Utils.ParseColor("( 10 20 30)"));
            Matrix m = new Matrix(1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, -13.5f, 14, 15, 16);
            // The matrix text follows the XNA Matrix.ToString layout, one braced row per line of
            // the matrix.
            string xna = "{ {M11:1 M12:2 M13:3 M14:4} {M21:5 M22:6 M23:7 M24:8} {M31:9 M32:10 M33:11 M34:12} {M41:-13.5 M42:14 M43:15 M44:16} }";
            Assert.Equal(m, Utils.ParseMatrix(xna));
        }

        [Fact]
        public void ProcessObjectPropertyFollowsDotsConvertsAndIgnoresUnknownNames()
        {
            Outer o = new Outer();
            Utils.ProcessObjectProperty(o, "Child.Value", "2.5");
            Utils.ProcessObjectProperty(o, "Child.Where", "(1,2,3)");
            // The Name property converts through Name, so the stored tag equals new
            // Name("some/tag_t9").
            Utils.ProcessObjectProperty(o, "Tag", "Some\\Tag_T9");
            Utils.ProcessObjectProperty(o, "Turn", "{X:0 Y:0 Z:0 W:1}");
            Utils.ProcessObjectProperty(o, "Tint", "( 10 20 30)");
            // A missing property name, whether on its own or as the first segment of a path, is
            // ignored without throwing and leaves the other properties as set.
            Utils.ProcessObjectProperty(o, "Missing", "1");
            Utils.ProcessObjectProperty(o, "Missing.Value", "1");
            Assert.Equal(2.5f, o.Child.Value);
            Assert.Equal(new Vector3(1, 2, 3), o.Child.Where);
            Assert.Equal(new Name("some/tag_t9").Id, o.Tag.Id);
            Assert.Equal(Quaternion.Identity, o.Turn);
            Assert.Equal(new Color(10, 20, 30), o.Tint);
            // An assembly-qualified name resolves, a bare system type name resolves, and an
            // unknown name gives null.
            Assert.Equal(typeof(Vector3), Utils.GetTypeFromString("Microsoft.Xna.Framework.Vector3, MonoGame.Framework"));
            Assert.Equal(typeof(float), Utils.GetTypeFromString("System.Single"));
            Assert.Null(Utils.GetTypeFromString("No.Such.Type"));
        }

        [Theory]
        [InlineData(1, 0, 0)]
        public void LookAtPointsForwardAtTheTarget(float x, float y, float z)
        {
            Vector3 from = new Vector3(5, 1, -2);
            Vector3 dir = Vector3.Normalize(new Vector3(x, y, z));
            // The target lies 7 units along dir, and the resulting forward axis must equal the
            // normalised direction.
            Quaternion q = Utils.LookAt(from, from + dir * 7);
            Utils.GetAxes(q, out Vector3 forward, out Vector3 right, out Vector3 up);
            Assert.True(Vector3.Distance(dir, forward) < 1e-4f, forward.ToString());
            // A right axis with zero Y component means the rotation adds no roll.
            Assert.True(Math.Abs(right.Y) < 1e-4f);
        }

        [Theory]
        [InlineData(0.3f, 0.2f, 0.1f)]
        [InlineData(1.0f, 1.5707f, 0f)]
        public void EulerAnglesRebuildTheRotation(float yaw, float pitch, float roll)
        {
            Quaternion q = Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll);
            Utils.GetEulerAngles(q, out float y, out float p, out float r);
            Quaternion back = Quaternion.CreateFromYawPitchRoll(y, p, r);
            Assert.True(Math.Abs(Quaternion.Dot(q, back)) > 0.9999f, $"{y} {p} {r}");
        }

        [Fact]
        public void SegmentDistancesClampToTheEnds()
        {
            Vector3 a = Vector3.Zero, b = new Vector3(2, 0, 0);
            // The segment runs from (0,0,0) to (2,0,0). (1,1,0) projects inside it, giving a
            // squared distance of 1. (-1,1,0) clamps to a, giving 1 + 1 = 2. (3,2,0) clamps to b,
            // giving 1 + 4 = 5.
            Assert.Equal(1f, Utils.SqDistPointSegment(a, b, new Vector3(1, 1, 0)), 5);
            Assert.Equal(2f, Utils.SqDistPointSegment(a, b, new Vector3(-1, 1, 0)), 5);
            Assert.Equal(5f, Utils.SqDistPointSegment(a, b, new Vector3(3, 2, 0)), 5);
            // ClosestPtPointSegment takes the point first, unlike SqDistPointSegment. Here x = 0.5
            // on a segment of length 2 gives t = 0.25.
            Utils.ClosestPtPointSegment(new Vector3(0.5f, 3, 0), a, b, out float t, out Vector3 d);
            Assert.Equal(0.25f, t, 5);
            Assert.Equal(new Vector3(0.5f, 0, 0), d);
            // Points beyond either end clamp t to 1 or 0, and the returned point to b or a.
            Utils.ClosestPtPointSegment(new Vector3(9, 3, 0), a, b, out t, out d);
            Assert.Equal(1f, t);
            Assert.Equal(b, d);
            Utils.ClosestPtPointSegment(new Vector3(-9, 3, 0), a, b, out t, out d);
            Assert.Equal(0f, t);
            Assert.Equal(a, d);
        }
    }
}
