// Stand-in for the physics library's composite shape, which is not available here; it collides as
// the Jitter2 shapes of its children.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RigidBodyShape = Jitter2.Collision.Shapes.RigidBodyShape;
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

        /// <summary>
        /// The Jitter2 shapes of all children, each placed by its pose.
        /// </summary>
        internal override void AddJitterShapes( List<RigidBodyShape> shapes, Matrix transform )
        {
            foreach( GeometricObject child in m_Children )
            {
                child.AddJitterShapes( shapes, transform );
            }
        }
    }
}
