/*
 * Rendering tests for SkeletalMeshActor. Clip builds one-second clips that key bone 1's X
 * position. Actor places the skinned box at z = -10 and registers animation sets. DrawnAt samples
 * the pixel where the box face projects for a given X. The tests follow where the box appears to
 * check playback, looping, name matching, set precedence and renaming. They also check the bone
 * lines drawn by RenderSkeleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    /// <summary>
    /// Job 12: a two-bone skinned box (every vertex on bone 1, both bones at the origin in the
    /// bind pose) animated by clips that move bone 1 along X.
    /// </summary>
    [Collection("Engine")]
    public class SkeletalMeshTests
    {
        private readonly EngineFixture m_Fixture;

        public SkeletalMeshTests(EngineFixture fixture)
        {
            m_Fixture = fixture;
        }

        /// <summary>A clip of one second putting bone 1 at each (time, x) in turn.</summary>
        public static AnimationClip Clip(params float[] timeAndX)
        {
            List<Keyframe> keyframes = new List<Keyframe>();
            // Values are read in (time, x) pairs. An odd-length array throws
            // IndexOutOfRangeException on its last time value.
            for (int i = 0; i < timeAndX.Length; i += 2)
                keyframes.Add(new Keyframe(1, TimeSpan.FromSeconds(timeAndX[i]), Matrix.CreateTranslation(timeAndX[i + 1], 0, 0)));
            return new AnimationClip(TimeSpan.FromSeconds(1), keyframes);
        }

        /// <summary>The skinned box with the given material, at (0, 0, -10), playing animation.</summary>
        public static SkeletalMeshActor Actor(World world, string material, string animation, params string[] sets)
        {
            SkeletalMeshActor actor = new SkeletalMeshActor();
            // Parent indices {-1, 0} make bone 0 the root and bone 1 its child, both with identity
            // bind transforms. The model name includes the material so each material gets its own
            // model.
            actor.SkeletalMeshComponent.SkeletalMeshName = new Name(TestContent.SkinnedModel("l12_skin_" + material, new[] { -1, 0 }, new[] { Matrix.Identity, Matrix.Identity }, 1, 1f, material));
            foreach (string set in sets) actor.SkeletalMeshComponent.AddAnimationSet(new Name(set));
            actor.AnimationName = animation;
            actor.SetLocation(new Vector3(0, 0, -10));
            world.AddActor(actor);
            return actor;
        }

        /// <summary>Whether the box's face is drawn around x.</summary>
        private static bool DrawnAt(Color[] pixels, float x)
        {
            // Any colour other than black counts as drawn.
            return TestScene.At(pixels, new Vector3(x, 0, -9)) != Color.Black;
        }

        [Fact]
        public void SkeletalMeshActorPlaysItsAnimation()
        {
            TestScene.Show(m_Fixture, true, world =>
            {
                // The Swing clip puts bone 1 at x = -2 at 0 s and at x = 2 at 0.5 s.
                string set = TestContent.AnimationSet("l12_swing", new Dictionary<string, AnimationClip> { { "Swing", Clip(0, -2, 0.5f, 2) } });
                Actor(world, TestScene.Lambert("l12_red", Vector3.UnitX), "Swing", set);
                Color[] pixels = TestScene.Frame(m_Fixture);
                TestScene.Near(new Color(191, 0, 0), TestScene.At(pixels, new Vector3(-2, 0, -9)));
                Assert.False(DrawnAt(pixels, 2));
                // Thirty frames later, the box has moved to its x = 2 key and left x = -2.
                pixels = TestScene.Frame(m_Fixture, 30);
                TestScene.Near(new Color(191, 0, 0), TestScene.At(pixels, new Vector3(2, 0, -9)));
                Assert.False(DrawnAt(pixels, -2));
            });
        }

        /// <summary>
        /// No name: bind pose (also with sets added); names ignore case and the newest set wins;
        /// the clip loops over its duration; an unknown name goes back to the bind pose.
        /// </summary>
        [Fact]
        public void AnimationNameSelectsLoopsAndClears()
        {
            TestScene.Show(m_Fixture, true, world =>
            {
                string older = TestContent.AnimationSet("l12_older", new Dictionary<string, AnimationClip> { { "Left", Clip(0, -2) }, { "Swing", Clip(0, -2, 0.5f, 2) } });
                string newer = TestContent.AnimationSet("l12_newer", new Dictionary<string, AnimationClip> { { "Left", Clip(0, 3) } });
                SkeletalMeshActor actor = Actor(world, TestScene.Lambert("l12_red", Vector3.UnitX), null, older, newer);
                // With no animation name, the box stays in the bind pose at x = 0, even with sets
                // added.
                Assert.True(DrawnAt(TestScene.Frame(m_Fixture), 0));
                // "left" matches "Left", and the newer set's Left (x = 3) wins over the older
                // set's (x = -2).
                actor.AnimationName = "left";
                Assert.True(DrawnAt(TestScene.Frame(m_Fixture), 3));
                actor.AnimationName = "Swing";
                Assert.True(DrawnAt(TestScene.Frame(m_Fixture), -2));
                // Swing comes from the older set because the newer one has none. It reaches 2
                // after 40 frames, and 30 frames later it is back at -2 as the clip loops over its
                // one second.
                Assert.True(DrawnAt(TestScene.Frame(m_Fixture, 40), 2));
                Assert.True(DrawnAt(TestScene.Frame(m_Fixture, 30), -2));
                // An unknown name returns the box to the bind pose at x = 0.
                actor.AnimationName = "Nothing";
                Color[] pixels = TestScene.Frame(m_Fixture);
                Assert.True(DrawnAt(pixels, 0));
                Assert.False(DrawnAt(pixels, -2));

                AnimationSet renamed = new AnimationSet(new Dictionary<string, AnimationClip> { { "Left", Clip(0, -2) }, { "Swing", Clip(0, 2) } });
                // Renaming matches names regardless of case. Renaming to "swing" fails because
                // "Swing" already exists under that comparison, and the renamed clip is found as
                // "wave".
                Assert.True(renamed.RenameAnimation("left", "Wave"));
                Assert.False(renamed.RenameAnimation("Wave", "swing"));
                Assert.NotNull(renamed.GetAnimation("wave"));
            });
        }
    
        /// <summary>RenderSkeleton draws the animated bones: a white line from bone 1 to its parent.</summary>
        [Fact]
        public void RenderSkeletonDrawsTheAnimatedBones()
        {
            TestScene.Show(m_Fixture, false, world =>
            {
                // A single key holds bone 1 at (-2, -2, 0), so with the actor at z = -10, the bone
                // line runs from (-2, -2, -10) to (0, 0, -10), through (-1, -1, -10).
                AnimationClip diagonal = new AnimationClip(TimeSpan.FromSeconds(1), new List<Keyframe> { new Keyframe(1, TimeSpan.Zero, Matrix.CreateTranslation(-2, -2, 0)) });
                SkeletalMeshActor actor = Actor(world, TestScene.Lambert("l12_red", Vector3.UnitX), "Diagonal", TestContent.AnimationSet("l12_diagonal", new Dictionary<string, AnimationClip> { { "Diagonal", diagonal } }));
                // The mesh is hidden so only the debug lines can light pixels.
                actor.SkeletalMeshComponent.Hidden = true;
                // The first frame poses the animator. The skeleton lines are then queued from
                // those world transforms and rendered by the next frame.
                TestScene.Frame(m_Fixture);
                actor.SkeletalMeshComponent.GetSkeletalMesh().RenderSkeleton(actor.SkeletalMeshComponent.Animator.GetWorldTransforms(), world.GetDebugDrawer());
                Color[] pixels = TestScene.Frame(m_Fixture, 1);
                // Three samples about ±0.035 around (-1, -1, -10) allow for the thin line falling
                // one pixel off. Mirrored at x = 1, nothing should be drawn.
                Assert.Contains(Color.White, new[] { -1, 0, 1 }.Select(d => TestScene.At(pixels, new Vector3(-1 + d * 0.035f, -1, -10))));
                Assert.Equal(Color.Black, TestScene.At(pixels, new Vector3(1, -1, -10)));
            });
        }
    }
}
