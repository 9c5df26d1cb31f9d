/*
 * Builds the collision shape of a rigid body for a mesh-based object. SetBox uses a plain box.
 * SetStaticMesh builds an exact triangle mesh from the render geometry when the object is static
 * and its model has no authored collision shapes; otherwise it builds a sphere and box compound
 * from the model's collision shapes. Both create the body and add it to the simulation on first
 * use, and SetStaticMesh with a null model removes it again.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DigitalRune.Geometry;
using DigitalRune.Geometry.Meshes;
using DigitalRune.Geometry.Shapes;
using DigitalRune.Mathematics;
using DigitalRune.Mathematics.Algebra;
using DigitalRune.Physics;
using DigitalRune.Physics.Materials;


namespace Veldetor.Engine
{
    public class PhysicsMeshObject : PhysicsObject
    {
        protected bool m_bTriangleMeshCollision;
        public PhysicsMeshObject(Simulation simulation, bool bDynamic, ActorComponent theOwner)
            : base(simulation, bDynamic, theOwner)
        {
        }


        /// <summary>
        /// Replaces any previous shape. The stored world pose is not pushed here but on the next
        /// SetWorldMatrix.
        /// </summary>
        public void SetBox( Vector3 boxSize )
        {
            m_bTriangleMeshCollision = false;

            if (m_Body == null)
            {
                m_Body = new RigidBody();
                m_Simulation.RigidBodies.Add(m_Body);
            }

            m_Body.Shape = new BoxShape(Vector3F.FromXna(boxSize));
            m_Body.MotionType = m_bDynamic ? MotionType.Dynamic : MotionType.Static;
        }


        /// <summary>
        /// The body is created and added on first use, then its shape is rebuilt, and the stored
        /// world pose is applied to it at the end.
        /// </summary>
        public void SetStaticMesh(StaticMesh collisionModel)
        {
            m_bTriangleMeshCollision = false;

            if (collisionModel != null)
            {
                if (m_Body == null)
                {
                    m_Body = new RigidBody();
                    m_Simulation.RigidBodies.Add(m_Body);
                }

                // Setup triangle mesh collision.
                if ( !m_bDynamic && collisionModel.CollisionModel.CollisionShapes.Count == 0 )
                {
                    SetupTriangleMeshCollision(collisionModel);
                }

                // Use simple collision shapes: sphere, box.
                else
                {
                    // Also taken by dynamic objects whose model has no collision shapes; those end
                    // up with an empty CompositeShape.
                    SetupCollisionModel(collisionModel);
                }

                UpdateObjectLocationRotation();
            }
            else
            {
                // With no model, any existing body leaves the simulation and is forgotten.
                if (m_Body != null)
                {
                    m_Simulation.RigidBodies.Remove(m_Body);
                    m_Body = null;
                }
            }
        }

        /// <summary>
        /// Turns each mesh part into its own triangle mesh and always produces a static body.
        /// </summary>
        private void SetupTriangleMeshCollision(StaticMesh collisionModel)
        {
            m_bTriangleMeshCollision = true;

            // Setup collision data.
            List<Vector3> vertices = new List<Vector3>();
            List<StaticMeshPart> meshParts = collisionModel.ModelParts;
            List<TriangleMesh> triangleMeshes = new List<TriangleMesh>();

            foreach (StaticMeshPart meshPart in meshParts)
            {
                Vector3[] meshVertices = new Vector3[meshPart.VertexCount];
                // Reads at offset 0 with the vertex stride, taking the first three floats of every
                // vertex. These are positions only when position is the first vertex element.
                meshPart.VertexBuffer.GetData(0, meshVertices, 0, meshPart.VertexCount, meshPart.VertexBuffer.VertexDeclaration.VertexStride);
                vertices.AddRange(meshVertices);

                // Only 16-bit indices can be read into the ushort array below.
                if (meshPart.Indices.IndexElementSize != IndexElementSize.SixteenBits)
                    throw new Exception(string.Format("Model uses 32-bit indices, which are not supported."));

                // Read unsigned, so vertex indices above 32767 stay positive.
                ushort[] meshIndices = new ushort[meshPart.TriangleCount * 3];
                // Indices are read from the start of the part's index buffer and used as given,
                // relative to this part's own vertex list.
                meshPart.Indices.GetData(0, meshIndices, 0, meshPart.TriangleCount * 3);

                TriangleMesh triangleMesh = new TriangleMesh();

                foreach (Vector3 v in meshVertices)
                    triangleMesh.Vertices.Add(Vector3F.FromXna(v));

                foreach (ushort index in meshIndices)
                    triangleMesh.Indices.Add(index);

                triangleMesh.ReverseWindingOrder();

                triangleMeshes.Add(triangleMesh);
            }

            // One part becomes a single TriangleMeshShape. Several, or none, become a
            // CompositeShape with one child per part; three parts give three children.
            if (triangleMeshes.Count == 1)
            {
                TriangleMeshShape shape = new TriangleMeshShape(triangleMeshes[0]);
                m_Body.Shape = shape;
            }
            else
            {
                CompositeShape shape = new CompositeShape();

                foreach (TriangleMesh triangleMesh in triangleMeshes)
                {
                    GeometricObject go = new GeometricObject(new TriangleMeshShape(triangleMesh));
                    shape.Children.Add(go);
                }

                m_Body.Shape = shape;
            }

            m_Body.MotionType = MotionType.Static;
        }
        
        /// <summary>
        /// A single shape is wrapped in a TransformedShape so its local location and rotation still
        /// apply; if its type is unsupported, the body's shape is left unchanged. With several
        /// shapes, unsupported ones are skipped: a sphere, a box and one other type give two
        /// children.
        /// </summary>
        private void SetupCollisionModel(StaticMesh staticMesh)
        {
            List<CollisionShape> shapes = staticMesh.CollisionModel.CollisionShapes;

            if (shapes.Count == 1)
            {
                CollisionShape pShape = shapes[0];
                Shape physicsShape = CreatePhysicsShapeFromCollisionShape(pShape);
                if (physicsShape != null)
                {
                    GeometricObject go = new GeometricObject(physicsShape);
                    go.Pose = new Pose(Vector3F.FromXna(pShape.Location), QuaternionF.FromXna(pShape.Rotation));

                    TransformedShape shape = new TransformedShape(go);
                    m_Body.Shape = shape;
                }
            }
            else
            {
                CompositeShape shape = new CompositeShape();
                foreach (CollisionShape pShape in shapes)
                {
                    Shape physicsShape = CreatePhysicsShapeFromCollisionShape(pShape);
                    if (physicsShape != null)
                    {
                        GeometricObject go = new GeometricObject(physicsShape);
                        go.Pose = new Pose(Vector3F.FromXna(pShape.Location), QuaternionF.FromXna(pShape.Rotation));

                        shape.Children.Add(go);
                    }
                }
                m_Body.Shape = shape;
            }

            m_Body.MotionType = m_bDynamic ? MotionType.Dynamic : MotionType.Static;
        }

        /// <summary>
        /// Maps a sphere radius to a sphere, and a box's width, height and length to its X, Y and Z
        /// sizes; any other type returns null.
        /// </summary>
        private Shape CreatePhysicsShapeFromCollisionShape(CollisionShape collisionShape)
        {
            Shape pShape = null;

            if (collisionShape is CollisionSphere)
            {
                CollisionSphere sphere = (CollisionSphere)collisionShape;
                pShape = new SphereShape(sphere.Radius);
            }
            else if (collisionShape is CollisionBox)
            {
                CollisionBox box = (CollisionBox)collisionShape;
                pShape = new BoxShape(new Vector3F(box.Width, box.Height, box.Length));
            }
            
            return pShape;
        }
    }
}
