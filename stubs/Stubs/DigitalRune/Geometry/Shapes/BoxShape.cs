// Stand-in for the physics library's box shape, which is not available here; it collides as a
// Jitter2 box.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RigidBodyShape = Jitter2.Collision.Shapes.RigidBodyShape;
using DigitalRune.Geometry.Meshes;
using DigitalRune.Mathematics.Algebra;

namespace DigitalRune.Geometry.Shapes
{
    /// <summary>
    /// A box centered at the origin, given by its full widths along X, Y and Z.
    /// </summary>
    public class BoxShape : Shape
    {
        // Corner i has X positive if bit 0 is set, Y if bit 1, Z if bit 2. Two triangles per face,
        // counter-clockwise seen from outside.
        private static readonly int[] s_Indices =
        {
            1, 3, 7,  1, 7, 5,   // +X
            0, 4, 6,  0, 6, 2,   // -X
            2, 6, 7,  2, 7, 3,   // +Y
            0, 1, 5,  0, 5, 4,   // -Y
            4, 5, 7,  4, 7, 6,   // +Z
            0, 2, 3,  0, 3, 1    // -Z
        };

        protected Vector3F m_Widths;

        public BoxShape( Vector3F widths )
        {
            m_Widths = widths;
        }

        public BoxShape( float fWidthX, float fWidthY, float fWidthZ )
            : this( new Vector3F( fWidthX, fWidthY, fWidthZ ) )
        {
        }

        /// <summary>
        /// 8 corners at plus and minus half the widths, 12 triangles.
        /// </summary>
        public override TriangleMesh GetMesh( float fRelativeDistanceThreshold, int iIterationLimit )
        {
            TriangleMesh mesh = new TriangleMesh();
            Vector3F half = m_Widths * 0.5f;

            for( int i = 0; i < 8; i++ )
            {
                mesh.Vertices.Add( new Vector3F( ( i & 1 ) != 0 ? half.X : -half.X,
                                                 ( i & 2 ) != 0 ? half.Y : -half.Y,
                                                 ( i & 4 ) != 0 ? half.Z : -half.Z ) );
            }
            mesh.Indices.AddRange( s_Indices );

            return mesh;
        }

        /// <summary>
        /// A Jitter2 box of the same widths. A box with a width of zero has no volume; it adds
        /// nothing and collides with nothing.
        /// </summary>
        internal override void AddJitterShapes( List<RigidBodyShape> shapes, Matrix transform )
        {
            if( m_Widths.X > 0 && m_Widths.Y > 0 && m_Widths.Z > 0 )
                shapes.Add( Transformed( new Jitter2.Collision.Shapes.BoxShape( m_Widths.ToJitter() ), transform ) );
        }
    }
}
