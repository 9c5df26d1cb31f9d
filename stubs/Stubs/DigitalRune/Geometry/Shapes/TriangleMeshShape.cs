// Stand-in for the physics library's triangle mesh shape, which is not available here.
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
    }
}
