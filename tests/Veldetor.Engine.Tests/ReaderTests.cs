/*
 * Tests loading scenes and collision models two ways: compiled through the engine's content
 * manager, and from XML files written to the temp directory. For scenes it covers repeated
 * property keys, a scene built with an extra argument that loads empty, and meta properties that
 * are removed. For collision models it covers element names in any case, and compiled shapes
 * stored as typed name-value entries.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    [Collection("Engine")]
    public class ReaderTests
    {
        private readonly EngineFixture m_Fixture;
        public ReaderTests(EngineFixture fixture) { m_Fixture = fixture; }

        private static string WriteFile(string name, string text)
        {
            // The fixed prefix keeps these temp files apart by name, and WriteAllText replaces any
            // earlier file with the same path.
            string path = Path.Combine(Path.GetTempPath(), "veldetor_t9_" + name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void CompiledSceneLoadsThroughTheContentManager()
        {
            // "Name" is given twice, and the loaded scene keeps the later value, L2.
            string ok = TestContent.Scene("readers_scene",
                new TestContent.SceneActor("PointLightActor", "Name", "L1", "Location", "(1,2,3)", "Name", "L2"),
                new TestContent.SceneActor("Veldetor.Gameplay.TriggerActor"));
            // The scene built with that extra argument loads with no actors rather than throwing.
            string bad = TestContent.Scene("readers_badscene", 1, new TestContent.SceneActor("PointLightActor"));

            m_Fixture.Run(() =>
            {
                SceneContent scene = m_Fixture.Engine.Content.Load<SceneContent>(ok);
                Assert.Equal(2, scene.Actors.Count);
                Assert.Equal("PointLightActor", scene.Actors[0].ActorClassName);
                Assert.Equal("L2", scene.Actors[0].ActorProperties["Name"]);
                Assert.Equal("(1,2,3)", scene.Actors[0].ActorProperties["Location"]);
                Assert.Equal("Veldetor.Gameplay.TriggerActor", scene.Actors[1].ActorClassName);
                Assert.Empty(scene.Actors[1].ActorProperties);

                Assert.Empty(m_Fixture.Engine.Content.Load<SceneContent>(bad).Actors);
            });
        }

        [Fact]
        public void XmlSceneKeepsAttributesAndDropsMetaProperties()
        {
            string path = WriteFile("scene.xml",
                "<VeldetorScene>\n" +
                "  <StaticMeshActor Name=\"Rock\" Location=\"(1,2,3)\" Properties=\"ActorClass=StaticMeshActor&#13;&#10;Mesh=rock&#10;ExportAsClass=X&#10;Scale=2&#10;\"/>\n" +
                "  <PointLightActor Name=\"Lamp\"/>\n" +
                "</VeldetorScene>");
            SceneContent scene = new SceneContent();
            // The stale entry is discarded: reading replaces the list instead of appending to it,
            // so only the two XML actors remain.
            scene.Actors.Add(new SceneContent.TSceneActor("Stale"));

            Assert.True(scene.ReadSceneFromXml(path));

            Assert.Equal(2, scene.Actors.Count);
            Assert.Equal("StaticMeshActor", scene.Actors[0].ActorClassName);
            Assert.Equal("Rock", scene.Actors[0].ActorProperties["Name"]);
            Assert.Equal("(1,2,3)", scene.Actors[0].ActorProperties["Location"]);
            Assert.Equal("Mesh=rock\nScale=2", scene.Actors[0].ActorProperties["Properties"]);
            Assert.Equal("Lamp", scene.Actors[1].ActorProperties["Name"]);
        }

        [Fact]
        public void CollisionModelReadsXmlAndCompiledShapes()
        {
            string path = WriteFile("collision.xml",
                "<VeldetorCollisionModel>\n" +
                "  <collisionbox Width=\"2\" Height=\"3\" Length=\"4\" Location=\"(1,2,3)\"/>\n" +
                "  <CollisionCapsule Radius=\"0.5\" Length=\"6\" Rotation=\"{X:0 Y:1 Z:0 W:0}\"/>\n" +
                "</VeldetorCollisionModel>");
            CollisionModel xml = new CollisionModel();
            Assert.True(xml.ReadFromXml(path));
            CollisionBox box = Assert.IsType<CollisionBox>(xml.CollisionShapes[0]);
            Assert.Equal(new Vector3(2, 3, 4), new Vector3(box.Width, box.Height, box.Length));
            Assert.Equal(new Vector3(1, 2, 3), box.Location);
            CollisionCapsule capsule = Assert.IsType<CollisionCapsule>(xml.CollisionShapes[1]);
            Assert.Equal(0.5f, capsule.Radius);
            Assert.Equal(new Quaternion(0, 1, 0, 0), capsule.Rotation);

            // The compiled layout is the reader id, then the shape count, then for each shape its
            // type name, its property count and one (name, type name, value text) triple per
            // property.
            TestContent.Xnb w = new TestContent.Xnb();
            w.Id(TestContent.Of(typeof(CollisionModelReader)));
            w.Write(2);
            w.Write("Veldetor.Engine.CollisionSphere");
            w.Write(4);
            w.Write("Radius"); w.Write("System.Single"); w.Write("1.5");
            // A second Radius entry tagged System.Int32 does not replace 1.5, and the Unknown
            // entry is ignored.
            w.Write("Radius"); w.Write("System.Int32"); w.Write("9");
            w.Write("Unknown"); w.Write("System.Single"); w.Write("7");
            // The type string names a different assembly from the one used in NameUtilsTests, yet
            // Location is still read as a Vector3.
            w.Write("Location"); w.Write("Microsoft.Xna.Framework.Vector3, Microsoft.Xna.Framework"); w.Write("{X:4 Y:5 Z:6}");
            w.Write("Veldetor.Engine.CollisionBox");
            w.Write(1);
            w.Write("Height"); w.Write("System.Single"); w.Write("8");
            string asset = w.Save("readers_collision");
            m_Fixture.Run(() =>
            {
                CollisionModel model = m_Fixture.Engine.Content.Load<CollisionModel>(asset);
                Assert.Equal(2, model.CollisionShapes.Count);
                CollisionSphere sphere = Assert.IsType<CollisionSphere>(model.CollisionShapes[0]);
                Assert.Equal(1.5f, sphere.Radius);
                Assert.Equal(new Vector3(4, 5, 6), sphere.Location);
                Assert.Equal(8f, Assert.IsType<CollisionBox>(model.CollisionShapes[1]).Height);
            });
        }
    }
}
