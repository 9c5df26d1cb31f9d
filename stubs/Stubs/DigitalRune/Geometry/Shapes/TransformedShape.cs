// Stand-in for the physics library's transformed shape, which is not available here; it collides as
// its child's Jitter2 shapes placed by the child's pose.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RigidBodyShape = Jitter2.Collision.Shapes.RigidBodyShape;
using DigitalRune.Geometry.Meshes;

namespace DigitalRune.Geometry.Shapes
{
    /// <summary>
    /// One child shape moved and rotated by the child's pose.
    /// </summary>
    public class TransformedShape : Shape
    {
        protected GeometricObject m_Child;

        public TransformedShape( GeometricObject child )
        {
            m_Child = child;
        }

        /// <summary>
        /// The child's triangles with its pose applied.
        /// </summary>
        public override TriangleMesh GetMesh( float fRelativeDistanceThreshold, int iIterationLimit )
        {
            return m_Child.GetMesh( fRelativeDistanceThreshold, iIterationLimit );
        }

        /// <summary>
        /// The child's Jitter2 shapes placed by its pose.
        /// </summary>
        internal override void AddJitterShapes( List<RigidBodyShape> shapes, Matrix transform )
        {
            m_Child.AddJitterShapes( shapes, transform );
        }
    }
}
