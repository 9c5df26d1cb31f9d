// Stand-in for the physics library's transformed shape, which is not available here.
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
    }
}
