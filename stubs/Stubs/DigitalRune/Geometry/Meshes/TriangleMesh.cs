// Stand-in for the physics library's indexed triangle mesh, which is not available here.
using System.Collections.Generic;
using DigitalRune.Geometry.Shapes;
using DigitalRune.Mathematics.Algebra;

namespace DigitalRune.Geometry.Meshes
{
    /// <summary>
    /// Triangles given by a vertex list and three indices per triangle.
    /// </summary>
    public class TriangleMesh
    {
        protected List<Vector3F> m_Vertices = new List<Vector3F>();
        protected List<int> m_Indices = new List<int>();

        public List<Vector3F> Vertices
        {
            get { return m_Vertices; }
        }

        public List<int> Indices
        {
            get { return m_Indices; }
        }

        public int NumberOfTriangles
        {
            get { return m_Indices.Count / 3; }
        }

        public Triangle GetTriangle( int iIndex )
        {
            return new Triangle( m_Vertices[m_Indices[iIndex * 3]],
                                 m_Vertices[m_Indices[iIndex * 3 + 1]],
                                 m_Vertices[m_Indices[iIndex * 3 + 2]] );
        }

        /// <summary>
        /// Swaps the last two indices of every triangle, so front and back faces change places.
        /// </summary>
        public void ReverseWindingOrder()
        {
            for( int i = 0; i + 2 < m_Indices.Count; i += 3 )
            {
                int iSwap = m_Indices[i + 1];
                m_Indices[i + 1] = m_Indices[i + 2];
                m_Indices[i + 2] = iSwap;
            }
        }

        /// <summary>
        /// Transforms every vertex in place.
        /// </summary>
        public void Transform( Matrix44F matrix )
        {
            for( int i = 0; i < m_Vertices.Count; i++ )
            {
                m_Vertices[i] = matrix.TransformPosition( m_Vertices[i] );
            }
        }

        /// <summary>
        /// Appends the triangles of another mesh.
        /// </summary>
        internal void Add( TriangleMesh mesh )
        {
            int iOffset = m_Vertices.Count;
            m_Vertices.AddRange( mesh.m_Vertices );
            foreach( int index in mesh.m_Indices )
            {
                m_Indices.Add( iOffset + index );
            }
        }

        /// <summary>
        /// Appends one triangle given by its corners.
        /// </summary>
        internal void AddTriangle( Vector3F v0, Vector3F v1, Vector3F v2 )
        {
            m_Indices.Add( m_Vertices.Count );
            m_Indices.Add( m_Vertices.Count + 1 );
            m_Indices.Add( m_Vertices.Count + 2 );
            m_Vertices.Add( v0 );
            m_Vertices.Add( v1 );
            m_Vertices.Add( v2 );
        }
    }
}
