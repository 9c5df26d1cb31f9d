/*
 * Checks actors in two ways. One test draws a mesh actor and reads pixel brightness along row 120
 * to find where it appears after moves, a component offset and a rotation. The other test draws
 * nothing: it parses scene properties, walks through states and checks world lookups. Both tests
 * run through the shared fixture in the Engine collection.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    /// <summary>Job 4: actors and components.</summary>
    [Collection("Engine")]
    public class ActorTests
    {
        private readonly EngineFixture m_Fixture;

        public ActorTests(EngineFixture fixture) { m_Fixture = fixture; }

        /// <summary>
        /// Records each state change in Log, so the test can check the order and arguments of the
        /// EndState and BeginState calls. Speed gives ParseProperties a class property to fill.
        /// </summary>
        public class StateActor : Actor
        {
            public List<string> Log = new List<string>();
            public float Speed { get; set; }
            public override void BeginState(int prevState) { Log.Add("begin " + prevState); }
            public override void EndState(int nextState) { Log.Add("end " + nextState); }
        }

        /// <summary>
        /// Brightness at column x of row 120 of the last drawn frame.
        /// </summary>
        private static int Lum(TestGame game, int x) { return TestFrame.Lum(TestFrame.Pixels(game), x, 120); }

        /// <summary>
        /// Moving and rotating an actor, and offsetting its component, move what is drawn: the
        /// component's offset turns with the actor.
        /// </summary>
        [Fact]
        public void MovedActorIsDrawnWhereItStands()
        {
            TestFrame.WithEngine(m_Fixture, false, (engine, game) =>
            {
                TestFrame.LitView(engine, out World world);
                StaticMeshActor actor = TestFrame.Mesh(world, TestContent.StaticMesh("movebox"), new Vector3(-3, 0, -10));
                // Two frames, so the actor's creation commands reach the render side before the
                // pixels are read.
                TestFrame.Run(engine, game, 2);
                Assert.True(Lum(game, 80) > 600);
                Assert.Equal(0, Lum(game, 240));

                // Moving the box from x -3 to x 3 moves the lit area from column 80 to column 240.
                actor.SetLocation(new Vector3(3, 0, -10));
                TestFrame.Run(engine, game);
                Assert.Equal(0, Lum(game, 80));
                Assert.True(Lum(game, 240) > 600);

                actor.SetLocation(new Vector3(0, 0, -10));
                // The actor is at the centre and the component is offset by -3, so the box shows
                // at column 80 again, just as if the actor stood at -3.
                actor.StaticMeshComponent.SetLocation(new Vector3(-3, 0, 0));
                TestFrame.Run(engine, game);
                Assert.True(Lum(game, 80) > 600);
                Assert.Equal(0, Lum(game, 160));

                // Turned a quarter about Y, the offset (-3, 0, 0) points at the camera: (0, 0, -7).
                actor.SetRotation(Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.PiOver2));
                TestFrame.Run(engine, game);
                // The box now sits straight ahead and nearer the camera, so column 160 is lit and
                // column 40 stays dark.
                Assert.Equal(0, Lum(game, 40));
                Assert.True(Lum(game, 160) > 600);
            });
        }

        /// <summary>
        /// Properties parse into location, rotation and class properties; states end before the
        /// next begins (the first has no end); the world adds an actor once and finds actors.
        /// </summary>
        [Fact]
        public void PropertiesStatesAndWorldLookups()
        {
            m_Fixture.Run(() =>
            {
                World world = m_Fixture.Engine.CreateWorld();
                StateActor actor = new StateActor { ExportName = "Mover" };
                // Property lines are split on both \r\n and \n. An unknown name such as
                // NoSuchProperty must not stop Speed and Tag from being set.
                actor.ParseProperties(new Dictionary<string, string>
                {
                    { "Location", "{X:1 Y:2 Z:3}" },
                    { "Rotation", "{X:0 Y:0.7071068 Z:0 W:0.7071068}" },
                    { "Properties", "Speed=2.5\r\nTag=fast\nNoSuchProperty=1" },
                }, world);
                Assert.Equal(new Vector3(1, 2, 3), actor.Location);
                Assert.Equal(new Vector3(1, 2, 3), actor.WorldMatrix.Translation);
                // 0.7071068 for both Y and W is a quarter turn about Y, which turns Forward onto
                // Left.
                Assert.True(Vector3.Distance(Vector3.Left, actor.WorldMatrix.Forward) < 1e-5f);
                Assert.Equal(2.5f, actor.Speed);
                Assert.Equal("fast", actor.Tag);

                // The first GotoState comes from state -1 and logs only "begin -1". Repeating
                // state 1 logs nothing. Going to 2 logs "end 2" and then "begin 1": EndState
                // receives the next state and BeginState the previous one.
                actor.GotoState(1);
                actor.GotoState(1);
                actor.GotoState(2);
                Assert.Equal(new[] { "begin -1", "end 2", "begin 1" }, actor.Log);
                Assert.Equal(2, actor.State);

                PlayerStart start = new PlayerStart();
                world.AddActor(actor);
                // The second AddActor of the same actor must not add it twice; Actors holds 2
                // after Update.
                world.AddActor(actor);
                world.AddActor(start);
                // The player start is found right after AddActor, before any Update.
                Assert.Same(start, world.FindPlayerStart());
                world.Update(TestFrame.Dt);
                Assert.Equal(2, world.Actors.Count);
                Assert.Same(world, actor.World);
                // The lookup ignores case: "MOVER" finds the actor exported as "Mover".
                Assert.Same(actor, world.FindActorByExportName("MOVER"));
                Assert.Null(world.FindActorByExportName("nobody"));
                Assert.Same(start, world.FindPlayerStart());
            });
        }
    }
}
