// Stand-in for the physics library's shape base class, which is not available here. Shapes give
// triangles for debug drawing and hand their geometry on to Jitter2 shapes, which the stand-in
// Simulation's Jitter2 world collides.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RigidBodyShape = Jitter2.Collision.Shapes.RigidBodyShape;
using Jitter2.LinearMath;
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

        /// <summary>
        /// Adds the Jitter2 shapes of this shape, placed in the body's space by transform (the
        /// body's scale, then the poses of the shapes this one is a child of).
        /// </summary>
        internal abstract void AddJitterShapes( List<RigidBodyShape> shapes, Matrix transform );

        /// <summary>
        /// The Jitter2 shape placed by transform; the shape itself for the identity.
        /// </summary>
        protected static RigidBodyShape Transformed( RigidBodyShape shape, Matrix transform )
        {
            if( transform == Matrix.Identity )
                return shape;

            // XNA transforms row vectors, Jitter2 column vectors: the linear part is transposed.
            JMatrix linear = new JMatrix( transform.M11, transform.M21, transform.M31,
                                          transform.M12, transform.M22, transform.M32,
                                          transform.M13, transform.M23, transform.M33 );
            JVector translation = new JVector( transform.M41, transform.M42, transform.M43 );
            return new Jitter2.Collision.Shapes.TransformedShape( shape, translation, linear );
        }
    }
}
