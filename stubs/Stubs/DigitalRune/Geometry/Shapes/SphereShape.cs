// Stand-in for the physics library's sphere shape, which is not available here; it collides as a
// Jitter2 sphere.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RigidBodyShape = Jitter2.Collision.Shapes.RigidBodyShape;
using DigitalRune.Geometry.Meshes;
using DigitalRune.Mathematics.Algebra;

namespace DigitalRune.Geometry.Shapes
{
    /// <summary>
    /// A sphere centered at the origin.
    /// </summary>
    public class SphereShape : Shape
    {
        // Coarse tessellation: rings from pole to pole and segments around the Y axis.
        private const int c_iRings = 6;
        private const int c_iSegments = 12;

        protected float m_fRadius;

        public SphereShape( float fRadius )
        {
            m_fRadius = fRadius;
        }

        /// <summary>
        /// A latitude/longitude tessellation; the pole caps are single triangles per segment.
        /// </summary>
        public override TriangleMesh GetMesh( float fRelativeDistanceThreshold, int iIterationLimit )
        {
            TriangleMesh mesh = new TriangleMesh();

            for( int iRing = 0; iRing < c_iRings; iRing++ )
            {
                for( int iSegment = 0; iSegment < c_iSegments; iSegment++ )
                {
                    Vector3F v00 = PointAt( iRing, iSegment );
                    Vector3F v10 = PointAt( iRing + 1, iSegment );
                    Vector3F v11 = PointAt( iRing + 1, iSegment + 1 );
                    Vector3F v01 = PointAt( iRing, iSegment + 1 );

                    // At the top pole v00 and v01 coincide, at the bottom v10 and v11.
                    if( iRing != c_iRings - 1 )
                        mesh.AddTriangle( v00, v10, v11 );
                    if( iRing != 0 )
                        mesh.AddTriangle( v00, v11, v01 );
                }
            }

            return mesh;
        }

        /// <summary>
        /// A Jitter2 sphere of the same radius; a radius of zero adds nothing.
        /// </summary>
        internal override void AddJitterShapes( List<RigidBodyShape> shapes, Matrix transform )
        {
            if( m_fRadius > 0 )
                shapes.Add( Transformed( new Jitter2.Collision.Shapes.SphereShape( m_fRadius ), transform ) );
        }

        private Vector3F PointAt( int iRing, int iSegment )
        {
            double theta = Math.PI * iRing / c_iRings;
            double phi = 2 * Math.PI * iSegment / c_iSegments;
            return new Vector3F( (float)( Math.Sin( theta ) * Math.Cos( phi ) ),
                                 (float)Math.Cos( theta ),
                                 (float)( Math.Sin( theta ) * -Math.Sin( phi ) ) ) * m_fRadius;
        }
    }
}
