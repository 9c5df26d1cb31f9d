// Stand-in for the physics library's composite shape, which is not available here.
using System.Collections.Generic;
using DigitalRune.Geometry.Meshes;

namespace DigitalRune.Geometry.Shapes
{
    /// <summary>
    /// A shape made of child objects, each placed by its own pose.
    /// </summary>
    public class CompositeShape : Shape
    {
        protected List<GeometricObject> m_Children = new List<GeometricObject>();

        public List<GeometricObject> Children
        {
            get { return m_Children; }
        }

        /// <summary>
        /// The triangles of all children, each with its pose applied. Empty without children.
        /// </summary>
        public override TriangleMesh GetMesh( float fRelativeDistanceThreshold, int iIterationLimit )
        {
            TriangleMesh mesh = new TriangleMesh();
            foreach( GeometricObject child in m_Children )
            {
                mesh.Add( child.GetMesh( fRelativeDistanceThreshold, iIterationLimit ) );
            }
            return mesh;
        }
    }
}
