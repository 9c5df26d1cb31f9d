// Stand-in for the physics library's geometric object, which is not available here: a shape placed
// by a pose, for debug drawing and for the Jitter2 shapes it collides as.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RigidBodyShape = Jitter2.Collision.Shapes.RigidBodyShape;
using DigitalRune.Geometry.Shapes;

namespace DigitalRune.Geometry
{
    /// <summary>
    /// A shape with a pose, used as a child of composite and transformed shapes.
    /// </summary>
    public class GeometricObject
    {
        public Shape Shape { get; set; }

        public Pose Pose { get; set; }

        public GeometricObject( Shape shape )
        {
            Shape = shape;
            Pose = Pose.Identity;
        }

        /// <summary>
        /// The shape's triangles with this object's pose applied.
        /// </summary>
        internal Meshes.TriangleMesh GetMesh( float fRelativeDistanceThreshold, int iIterationLimit )
        {
            Meshes.TriangleMesh mesh = Shape.GetMesh( fRelativeDistanceThreshold, iIterationLimit );
            mesh.Transform( Pose.ToMatrix44F() );
            return mesh;
        }

        /// <summary>
        /// The shape's Jitter2 shapes with this object's pose applied before transform.
        /// </summary>
        internal void AddJitterShapes( List<RigidBodyShape> shapes, Matrix transform )
        {
            Shape.AddJitterShapes( shapes, Pose.ToXna() * transform );
        }
    }
}
