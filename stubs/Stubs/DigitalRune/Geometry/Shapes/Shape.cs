// Stand-in for the physics library's shape base class, which is not available here. Shapes only
// give triangles for debug drawing; nothing collides.
using DigitalRune.Geometry.Meshes;

namespace DigitalRune.Geometry.Shapes
{
    /// <summary>
    /// The geometry of a collision object in its local space.
    /// </summary>
    public abstract class Shape
    {
        /// <summary>
        /// Returns a new mesh of the shape's surface in local space; the caller may change it.
        /// Each stand-in shape has a fixed tessellation, so the accuracy arguments are not used.
        /// </summary>
        public abstract TriangleMesh GetMesh( float fRelativeDistanceThreshold, int iIterationLimit );
    }
}
