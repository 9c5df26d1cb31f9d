// Stand-in for the physics library's triangle mesh shape, which is not available here; it collides
// as Jitter2 triangles (on static bodies: a triangle has no mass).
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RigidBodyShape = Jitter2.Collision.Shapes.RigidBodyShape;
using Jitter2.LinearMath;
using DigitalRune.Geometry.Meshes;

namespace DigitalRune.Geometry.Shapes
{
    /// <summary>
    /// A shape made of the triangles of a mesh.
    /// </summary>
    public class TriangleMeshShape : Shape
    {
        protected TriangleMesh m_Mesh;

        public TriangleMeshShape( TriangleMesh mesh )
        {
            m_Mesh = mesh;
        }

        /// <summary>
        /// A copy of the mesh, so a caller transforming it leaves the shape unchanged.
        /// </summary>
        public override TriangleMesh GetMesh( float fRelativeDistanceThreshold, int iIterationLimit )
        {
            TriangleMesh mesh = new TriangleMesh();
            mesh.Add( m_Mesh );
            return mesh;
        }

        /// <summary>
        /// One Jitter2 triangle per triangle, its corners placed by transform; degenerate
        /// triangles are left out.
        /// </summary>
        internal override void AddJitterShapes( List<RigidBodyShape> shapes, Matrix transform )
        {
            JVector[] vertices = new JVector[m_Mesh.Vertices.Count];
            for( int i = 0; i < vertices.Length; i++ )
            {
                Vector3 vertex = Vector3.Transform( m_Mesh.Vertices[i].ToXna(), transform );
                vertices[i] = new JVector( vertex.X, vertex.Y, vertex.Z );
            }

            Jitter2.Collision.Shapes.TriangleMesh mesh = new Jitter2.Collision.Shapes.TriangleMesh( vertices, m_Mesh.Indices.ToArray(), true );
            shapes.AddRange( Jitter2.Collision.Shapes.TriangleShape.CreateAllShapes( mesh ) );
        }
    }
}
