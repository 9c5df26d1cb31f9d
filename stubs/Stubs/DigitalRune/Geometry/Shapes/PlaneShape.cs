// Stand-in for the physics library's plane shape, which is not available here. Jitter2 has no
// plane: it collides as a static Jitter2 box below the plane, as wide as the patch drawn of it.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RigidBodyShape = Jitter2.Collision.Shapes.RigidBodyShape;
using DigitalRune.Geometry.Meshes;
using DigitalRune.Mathematics.Algebra;

namespace DigitalRune.Geometry.Shapes
{
    /// <summary>
    /// The infinite plane of the points x with dot(Normal, x) = DistanceFromOrigin.
    /// </summary>
    public class PlaneShape : Shape
    {
        // Side length of the square patch GetMesh draws of the infinite plane, and of the cube that
        // collides in its place.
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

            // Two directions in the plane.
            Vector3 tangent = Tangent( normal ) * ( c_fPatchSize * 0.5f );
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

        /// <summary>
        /// A Jitter2 cube of the patch's side length, its top face on the plane under the patch.
        /// </summary>
        internal override void AddJitterShapes( List<RigidBodyShape> shapes, Matrix transform )
        {
            Vector3 normal = m_Normal.ToXna();
            Vector3 center = normal * ( m_fDistanceFromOrigin - c_fPatchSize * 0.5f );
            // The cube's Y axis along the normal.
            Matrix cube = Matrix.CreateWorld( center, Tangent( normal ), normal );
            shapes.Add( Transformed( new Jitter2.Collision.Shapes.BoxShape( c_fPatchSize ), cube * transform ) );
        }

        /// <summary>
        /// A unit direction in the plane, built from the axis least parallel to the normal.
        /// </summary>
        private static Vector3 Tangent( Vector3 normal )
        {
            Vector3 axis = Math.Abs( normal.Y ) < 0.9f ? Vector3.Up : Vector3.Right;
            return Vector3.Normalize( Vector3.Cross( axis, normal ) );
        }
    }
}
