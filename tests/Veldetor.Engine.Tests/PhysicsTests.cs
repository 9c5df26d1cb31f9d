using System.Linq;
using DigitalRune.Geometry.Meshes;
using DigitalRune.Geometry.Shapes;
using DigitalRune.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Veldetor.Engine.Tests
{
    /// <summary>Job 14: physics bodies of static meshes, dynamic actors falling and landing, debug drawing.</summary>
    [Collection("Engine")]
    public class PhysicsTests
    {
        private readonly EngineFixture m_Fixture;

        public PhysicsTests(EngineFixture fixture)
        {
            m_Fixture = fixture;
        }

        /// <summary>A mesh actor whose mesh also gives its collision component the body.</summary>
        internal static T Actor<T>(World world, string mesh, Vector3 location) where T : StaticMeshActor, new()
        {
            T actor = new T();
            actor.StaticMeshComponent.StaticMeshName = new Name(mesh);
            actor.StaticMeshCollisionComponent.StaticMeshName = new Name(mesh);
            actor.SetLocation(location);
            world.AddActor(actor);
            return actor;
        }

        /// <summary>Whether a pixel within two of where p is drawn has the colour (lines are one pixel wide).</summary>
        private static bool ColourNear(Color[] pixels, Vector3 p, Color color)
        {
            float fPixel = -p.Z / 290f;
            for (int dy = -2; dy <= 2; dy++)
                for (int dx = -2; dx <= 2; dx++)
                    if (TestScene.At(pixels, new Vector3(p.X + dx * fPixel, p.Y + dy * fPixel, p.Z)) == color) return true;
            return false;
        }

        /// <summary>
        /// A dynamic box dropped onto a floor whose top is at y = -2 comes to rest on it and is
        /// drawn there: a static mesh slab with a box collision model, one with no shapes (the
        /// mesh's triangles collide), or the ground plane.
        /// </summary>
        [Theory]
        [InlineData("box")]
        [InlineData("triangles")]
        [InlineData("plane")]
        public void DroppedDynamicActorRestsOnTheFloor(string floor)
        {
            TestScene.Show(m_Fixture, true, world =>
            {
                if (floor == "plane") world.PhysicWorld.AddGroundPlane(Vector3.Up, -2);
                else Actor<StaticMeshActor>(world, TestContent.StaticMesh("l14_floor_" + floor, 4f, null, floor == "box" ? TestContent.Box(4f) : new TestContent.Shape[0]), new Vector3(0, -6, -20));
                string mesh = TestContent.StaticMesh("l14_drop", 0.5f, TestScene.Lambert("l14_red", Vector3.UnitX), TestContent.Box(0.5f));
                DynamicSMActor actor = Actor<DynamicSMActor>(world, mesh, new Vector3(0, 3, -20));
                Color[] pixels = TestScene.Frame(m_Fixture, 60);
                Assert.InRange(actor.Location.Y, -1.55f, -1.45f);
                TestScene.Near(new Color(192, 0, 0), TestScene.At(pixels, new Vector3(0, -1.5f, -19.5f)));
            });
        }

        /// <summary>Game code moving a dynamic actor moves its body, which falls on from there.</summary>
        [Fact]
        public void MovedDynamicActorTakesItsBodyAlong()
        {
            TestScene.Show(m_Fixture, false, world =>
            {
                DynamicSMActor actor = Actor<DynamicSMActor>(world, TestContent.StaticMesh("l14_box2", 1f), new Vector3(0, 0, -20));
                TestScene.Frame(m_Fixture, 10);
                actor.SetLocation(new Vector3(5, 0, -20));
                TestScene.Frame(m_Fixture, 1);
                Assert.Equal(new Vector3(5, 0, -20), actor.Location);
                TestScene.Frame(m_Fixture, 1);
                Assert.Equal(5f, actor.Location.X);
                Assert.InRange(actor.Location.Y, -1f, -0.01f);
            });
        }

        /// <summary>
        /// The body of a mesh: its collision shapes (one: moved by its location; several: a
        /// composite), or for a static body without shapes the mesh's own triangles. Dynamic
        /// without shapes: no geometry. Checked by the body's triangles in world space (mesh: a
        /// box of half size 1).
        /// </summary>
        [Theory]
        [InlineData("boxsphere", true, -1f, 4f, -1)]
        [InlineData("none", false, -1f, 1f, 12)]
        [InlineData("onebox", false, 1f, 5f, 12)]
        [InlineData("none", true, 0f, 0f, 0)]
        public void MeshBodyTakesTheCollisionModel(string collision, bool bDynamic, float fMinY, float fMaxY, int iTriangles)
        {
            TestScene.Show(m_Fixture, false, world =>
            {
                TestContent.Shape[] shapes = collision == "boxsphere" ? TestContent.BoxAndSphere(1f)
                    : collision == "onebox" ? new[] { new TestContent.Shape("CollisionBox", "Width", "2", "Height", "4", "Length", "2", "Location", "{X:0 Y:3 Z:0}") }
                    : new TestContent.Shape[0];
                string mesh = TestContent.StaticMesh("l14_" + collision, 1f, null, shapes);
                if (bDynamic) Actor<DynamicSMActor>(world, mesh, new Vector3(0, 0, -10));
                else Actor<StaticMeshActor>(world, mesh, new Vector3(0, 0, -10));
                TestScene.Frame(m_Fixture, 1);

                RigidBody body = world.PhysicWorld.Simulation.RigidBodies.Single();
                Assert.Equal(bDynamic ? MotionType.Dynamic : MotionType.Static, body.MotionType);
                TriangleMesh triangles = body.Shape.GetMesh(0.01f, 3);
                if (iTriangles >= 0) Assert.Equal(iTriangles, triangles.NumberOfTriangles);
                if (iTriangles == 0) return;
                BoundingBox bounds = BoundingBox.CreateFromPoints(triangles.Vertices.Select(v => Vector3.Transform(v.ToXna(), body.Pose.ToXna())));
                Assert.Equal(fMinY, bounds.Min.Y, 3);
                Assert.Equal(fMaxY, bounds.Max.Y, 3);
                Assert.Equal(-10f, (bounds.Min.Z + bounds.Max.Z) / 2, 3);
            });
        }

        /// <summary>A static mesh part of more than 32768 vertices: the body's triangle is the one its indices name.</summary>
        [Fact]
        public void TriangleMeshBodyReadsVertexIndicesAbove32767()
        {
            TestScene.Show(m_Fixture, false, world =>
            {
                GraphicsDevice device = m_Fixture.Game.GraphicsDevice;
                Vector3[] vertices = new Vector3[32772];
                vertices[32769] = new Vector3(0, 5, 0); vertices[32770] = new Vector3(1, 5, 0); vertices[32771] = new Vector3(0, 5, 1);
                StaticMesh mesh = new StaticMesh();
                StaticMeshPart part = new StaticMeshPart(mesh) { TriangleCount = 1, VertexCount = vertices.Length };
                part.VertexBuffer = new VertexBuffer(device, VertexPosition.VertexDeclaration, vertices.Length, BufferUsage.None);
                part.VertexBuffer.SetData(vertices);
                part.Indices = new IndexBuffer(device, IndexElementSize.SixteenBits, 3, BufferUsage.None);
                part.Indices.SetData(new ushort[] { 32769, 32770, 32771 });
                mesh.ModelParts.Add(part);
                world.PhysicWorld.CreateKinameticMeshObject(mesh, false, null);

                Triangle triangle = world.PhysicWorld.Simulation.RigidBodies.Single().Shape.GetMesh(0.01f, 3).GetTriangle(0);
                Assert.Equal(new[] { 5f, 5f, 5f }, new[] { triangle.Vertex0.Y, triangle.Vertex1.Y, triangle.Vertex2.Y });
                mesh.Dispose();
            });
        }

        /// <summary>DrawDebug outlines each body where it is: a box object and a ground plane facing the camera.</summary>
        [Fact]
        public void DrawDebugOutlinesTheBodies()
        {
            TestScene.Show(m_Fixture, false, world =>
            {
                PhysicsMeshObject box = world.PhysicWorld.CreateBoxObject(new Vector3(2, 2, 2), false, null);
                box.SetWorldMatrix(Matrix.CreateTranslation(3, 0, -10));
                world.PhysicWorld.AddGroundPlane(Vector3.UnitZ, -30);
                world.PhysicWorld.DrawDebug(world.GetDebugDrawer());
                Color[] pixels = TestScene.Frame(m_Fixture, 1);
                Assert.True(ColourNear(pixels, new Vector3(3, 1, -9), Color.Cyan));
                Assert.True(ColourNear(pixels, new Vector3(0, 0, -30), Color.Cyan));
                Assert.False(ColourNear(pixels, new Vector3(-3, 1, -9), Color.Cyan));
                box.Dispose();
                Assert.Single(world.PhysicWorld.Simulation.RigidBodies);
            });
        }
    }
}
