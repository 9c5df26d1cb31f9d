// Stand-in for the physics library's plane shape, which is not available here.
using System;
using Microsoft.Xna.Framework;
using DigitalRune.Geometry.Meshes;
using DigitalRune.Mathematics.Algebra;

namespace DigitalRune.Geometry.Shapes
{
    /// <summary>
    /// The infinite plane of the points x with dot(Normal, x) = DistanceFromOrigin.
    /// </summary>
    public class PlaneShape : Shape
    {
        // Side length of the square patch GetMesh draws of the infinite plane.
        private const float c_fPatchSize = 1000.0f;

        protected Vector3F m_Normal;
        protected float m_fDistanceFromOrigin;

        /// <summary>
        /// The normal is normalized.
        /// </summary>
        public PlaneShape( Vector3F normal, float fDistanceFromOrigin )
        {
            m_Normal = Vector3F.FromXna( Vector3.Normalize( normal.ToXna() ) );
            m_fDistanceFromOrigin = fDistanceFromOrigin;
        }

        /// <summary>
        /// A square patch of two triangles around the plane point closest to the origin.
        /// </summary>
        public override TriangleMesh GetMesh( float fRelativeDistanceThreshold, int iIterationLimit )
        {
            Vector3 normal = m_Normal.ToXna();
            Vector3 center = normal * m_fDistanceFromOrigin;

            // Two directions in the plane, built from the axis least parallel to the normal.
            Vector3 axis = Math.Abs( normal.Y ) < 0.9f ? Vector3.Up : Vector3.Right;
            Vector3 tangent = Vector3.Normalize( Vector3.Cross( axis, normal ) ) * ( c_fPatchSize * 0.5f );
            Vector3 bitangent = Vector3.Cross( normal, tangent );

            Vector3F v0 = Vector3F.FromXna( center - tangent - bitangent );
            Vector3F v1 = Vector3F.FromXna( center + tangent - bitangent );
            Vector3F v2 = Vector3F.FromXna( center + tangent + bitangent );
            Vector3F v3 = Vector3F.FromXna( center - tangent + bitangent );

            TriangleMesh mesh = new TriangleMesh();
            mesh.AddTriangle( v0, v1, v2 );
            mesh.AddTriangle( v0, v2, v3 );
            return mesh;
        }
    }
}
