/*
 * Wraps one physics simulation that is set up at construction with a cap of one step per update,
 * velocity limits, multithreaded collision detection, strong downward gravity and damping. Callers
 * advance it through Update and add bodies through the factory methods, which bind each new
 * physics object to this simulation and an owning component, or through AddGroundPlane for a
 * static plane. DrawDebug draws every rigid body's collision shape as cyan wireframe triangles in
 * world space.
 */
using System;
using DigitalRune.Physics;
using DigitalRune.Geometry;
using DigitalRune.Geometry.Shapes;
using DigitalRune.Physics.ForceEffects;
using DigitalRune.Mathematics.Algebra;


using XnaVector3 = Microsoft.Xna.Framework.Vector3;
using XnaMatrix = Microsoft.Xna.Framework.Matrix;
using XnaColor = Microsoft.Xna.Framework.Color;
using Microsoft.Xna.Framework.GamerServices;

namespace Veldetor.Engine
{
    public class PhysicWorld
    {
        #region Properties
        protected DigitalRune.Physics.Simulation m_Simulation;

        public DigitalRune.Physics.Simulation Simulation { get { return m_Simulation; } }
        #endregion

        #region Constructor
        public PhysicWorld()
        {
            m_Simulation = new DigitalRune.Physics.Simulation();
            // Caps the simulation at one internal step per Update call, so a long frame does not
            // trigger several catch-up steps.
            m_Simulation.Settings.Timing.MaxNumberOfSteps = 1;
            m_Simulation.Settings.Motion.MaxLinearVelocity = 1000;
            m_Simulation.Settings.Motion.MaxAngularVelocity = 250;

            m_Simulation.CollisionDomain.EnableMultithreading = true;

            Gravity gravity = new Gravity();
            // Vector3F.Down scaled by 150 gives an acceleration of (0, -150, 0).
            gravity.Acceleration = Vector3F.Down * 150.0f;
            m_Simulation.ForceEffects.Add( gravity );
            m_Simulation.ForceEffects.Add( new Damping() );
        }
        #endregion

        #region Functions
        public void CleanUp()
        {

        }

        public void MakeCurrent()
        {

        }

        /// <summary>
        /// Exceptions thrown by the simulation step are caught and discarded, so Update itself does
        /// not throw because of them.
        /// </summary>
        public void Update( float fDeltaTime )
        {
            try
            {
                m_Simulation.Update( fDeltaTime );
            }
            catch( Exception )
            {
            }
        }

        public void SpawnPrimitive( XnaVector3 location, XnaVector3 velocity )
        {

        }

        /// <summary>
        /// The returned object belongs to this simulation, and bDynamic and the owner go straight
        /// to its constructor before the box size is applied.
        /// </summary>
        public PhysicsMeshObject CreateBoxObject( XnaVector3 boxSize, bool bDynamic, ActorComponent theOwner )
        {
            PhysicsMeshObject mesh = new PhysicsMeshObject( m_Simulation, bDynamic, theOwner );
            mesh.SetBox( boxSize );

            return mesh;
        }

        public PhysicsMeshObject CreateKinameticMeshObject( StaticMesh staticMesh, bool bDynamic, ActorComponent theOwner )
        {
            PhysicsMeshObject mesh = new PhysicsMeshObject( m_Simulation, bDynamic, theOwner );

            mesh.SetStaticMesh( staticMesh );

            return mesh;
        }

        public PhysicsAvatarRagdoll CreateAvatarRagdoll( AvatarDescription description, ActorComponent theOwner )
        {
            return new PhysicsAvatarRagdoll( m_Simulation, description, theOwner );
        }

        /// <summary>
        /// n and d go to PlaneShape as its normal and its distance from the origin. The body is
        /// static, so the simulation never moves it.
        /// </summary>
        public void AddGroundPlane( XnaVector3 n, float d )
        {
            RigidBody plane = new RigidBody( new PlaneShape( Vector3F.FromXna( n ), d ) )
                              {
                                  Name = "GroundPlane",
                                  Pose = Pose.Identity,
                                  MotionType = MotionType.Static
                              };

            m_Simulation.RigidBodies.Add( plane );
        }

        public void DrawDebug( DebugDrawer DebugDrawer )
        {
            foreach ( RigidBody body in m_Simulation.RigidBodies )
            {
                // Get world matrix of rigid body.
                XnaMatrix world = body.Pose.ToMatrix44F().ToXna();

                // We want to visualize the collision shape.
                // We can try to access the TriangleMesh, this works for TriangleMeshShapes
                // and also for all primitive shapes.
                DigitalRune.Geometry.Meshes.TriangleMesh mesh = body.Shape.GetMesh( 0.01f, 3 );
                // Pose holds only position and orientation, so a body's scale has to be baked into
                // the mesh before the world transform is applied.
                if ( body.Scale != Vector3F.One )
                {
                    // Scale the mesh's vertices.
                    mesh.Transform( Matrix44F.CreateScale(body.Scale ) );
                }


                // Each triangle is moved into world space and drawn as its three edges, so an edge
                // shared by two triangles is drawn twice.
                for ( int i = 0; i < mesh.NumberOfTriangles; i++ )
                {
                    DigitalRune.Geometry.Shapes.Triangle triangle = mesh.GetTriangle( i );
                    XnaVector3 v0 = XnaVector3.Transform( triangle.Vertex0.ToXna(), world );
                    XnaVector3 v1 = XnaVector3.Transform( triangle.Vertex1.ToXna(), world );
                    XnaVector3 v2 = XnaVector3.Transform( triangle.Vertex2.ToXna(), world );
                    DebugDrawer.DrawDebugLine( v0, v1, XnaColor.Cyan );
                    DebugDrawer.DrawDebugLine( v0, v2, XnaColor.Cyan );
                    DebugDrawer.DrawDebugLine( v1, v2, XnaColor.Cyan );
                }
            }
        }
        #endregion
    }
}
