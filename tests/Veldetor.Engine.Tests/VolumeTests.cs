/*
 * Drives trigger and blocking volumes in a world over whole frames. A recording trigger logs touch
 * and untouch events for other actors as a walker moves through a rotated box; a blocking volume
 * holds up a falling dynamic box until blocking is switched off, and destroying it leaves one
 * rigid body in the simulation.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Veldetor.Gameplay;
using Xunit;

namespace Veldetor.Engine.Tests
{
    [Collection("Engine")]
    public class VolumeTests
    {
        private readonly EngineFixture m_Fixture;
        public VolumeTests(EngineFixture fixture) { m_Fixture = fixture; }

        private class RecordingTrigger : TriggerActor
        {
            public List<string> Events = new List<string>();
            /// <summary>
            /// The trigger itself is skipped so only other actors appear in the log.
            /// </summary>
            public override void Touch(Actor a) { if (a != this) Events.Add("touch " + a.Name); }
            public override void Untouch(Actor a) { if (a != this) Events.Add("untouch " + a.Name); }
        }

        [Fact]
        public void TriggerTouchesOnceOnEntryAndUntouchesOnExit()
        {
            m_Fixture.Run(() =>
            {
                World world = m_Fixture.Engine.CreateWorld();
                RecordingTrigger trigger = new RecordingTrigger();
                trigger.BoxVolumeComponent.SideLengths = new Vector3(4, 4, 4);
                trigger.SetLocation(new Vector3(10, 0, 0));
                // Turned 45 degrees about Up, the box's corners point along X and Z, which decides
                // whether the walker positions below fall inside.
                trigger.SetRotation(Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.PiOver4));
                Actor walker = new Actor();
                walker.SetLocation(new Vector3(0, 0, 0));
                // The walker at the origin comes first: the trigger's box must be placed before it is checked.
                world.AddActor(walker);
                world.AddActor(trigger);
                TestFrame.Run(m_Fixture);
                Assert.Empty(trigger.Events);

                string name = walker.Name.ToString();
                // Offsets from the centre: (1, 0, 0) is inside, giving the touch; (2.6, 0, 0) is
                // about (1.84, 0, 1.84) in the box's turned axes, still inside, so nothing is
                // logged; (1.6, 0, 1.6) becomes about 2.26 along one axis, past the half side of
                // 2, so the walker untouches.
                walker.SetLocation(new Vector3(11, 0, 0));
                TestFrame.Run(m_Fixture);
                walker.SetLocation(new Vector3(12.6f, 0, 0));
                TestFrame.Run(m_Fixture);
                walker.SetLocation(new Vector3(11.6f, 0, 1.6f));
                TestFrame.Run(m_Fixture);
                Assert.Equal(new[] { "touch " + name, "untouch " + name }, trigger.Events);

                // Moving back inside logs a third event; destroying the walker there adds no
                // untouch, so the count stays 3.
                walker.SetLocation(new Vector3(10, 1, 0));
                TestFrame.Run(m_Fixture);
                walker.Destroy();
                TestFrame.Run(m_Fixture);
                Assert.Equal(3, trigger.Events.Count);
            });
        }

        /// <summary>
        /// A blocking volume (top at y = 8, its corner under the box) stops a dynamic box dropped
        /// onto it; unblocked, it lets the box fall on. Destroyed, it leaves only the box's body.
        /// </summary>
        [Fact]
        public void BlockingVolumeStopsADroppedActorUntilUnblocked()
        {
            m_Fixture.Run(() =>
            {
                World world = m_Fixture.Engine.CreateWorld();
                BlockingVolumeActor wall = new BlockingVolumeActor();
                wall.BoxVolumeComponent.SideLengths = new Vector3(2, 4, 6);
                // The volume spans x 4 to 6, y 4 to 8 and z 4 to 10; the box drops from above its
                // corner at x 5.8, z 9.8.
                wall.SetLocation(new Vector3(5, 6, 7));
                world.AddActor(wall);
                string mesh = TestContent.StaticMesh("l16_box", 0.5f, null, TestContent.Box(0.5f));
                DynamicSMActor box = PhysicsTests.Actor<DynamicSMActor>(world, mesh, new Vector3(5.8f, 12, 9.8f));

                TestFrame.Run(m_Fixture, 60);
                // The box is expected to rest just above the volume's top at 8.
                Assert.InRange(box.Location.Y, 8.45f, 8.55f);

                wall.BoxVolumeComponent.SetBlocking(false);
                TestFrame.Run(m_Fixture, 20);
                // Below 4 means it fell past the volume's bottom.
                Assert.True(box.Location.Y < 4, "fell to " + box.Location.Y);
                wall.Destroy();
                TestFrame.Run(m_Fixture);
                // Only the box's body remains once the wall is gone.
                Assert.Single(world.PhysicWorld.Simulation.RigidBodies);
            });
        }
    }
}
