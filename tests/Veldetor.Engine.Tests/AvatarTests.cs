/*
 * Tests avatars on the render side. Each test adds an AvatarActor to a world shown by
 * TestScene.Show and runs frames so its commands arrive. It then reads the AvatarProxy's private
 * fields by reflection. The tests cover copying the description, the single light handed to the
 * renderer, and copying poses into the world's avatar buffer.
 */
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Veldetor.Engine.Tests
{
    /// <summary>
    /// Job 13: avatars. The avatar renderer draws nothing here, so the tests read what reaches the
    /// proxy, its renderer and the world proxy's avatar buffer.
    /// </summary>
    [Collection("Engine")]
    public class AvatarTests
    {
        private readonly EngineFixture m_Fixture;

        public AvatarTests(EngineFixture fixture)
        {
            m_Fixture = fixture;
        }

        /// <summary>
        /// Reads a private instance field by name. GetField returns null for an unknown name, so a
        /// misspelt name ends in NullReferenceException.
        /// </summary>
        private static T Field<T>(object obj, string name)
        {
            return (T)obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj);
        }

        /// <summary>
        /// The actor stands 10 units in front of the camera. Three frames let its create and
        /// description commands reach the proxy.
        /// </summary>
        private AvatarActor Avatar(World world)
        {
            AvatarActor actor = new AvatarActor();
            actor.AvatarComponent.SetPresetAnimation(AvatarAnimationPreset.Stand0);
            actor.SetLocation(new Vector3(0, 0, -10));
            world.AddActor(actor);
            TestScene.Frame(m_Fixture, 3);
            return actor;
        }

        private AvatarProxy Proxy(World world, AvatarActor actor)
        {
            // The proxy is found in the world proxy with the same Id as the world, under the
            // render proxy Id of the avatar component.
            return (AvatarProxy)m_Fixture.Engine.GetWorldProxy(world.Id).GetRenderProxy(TestScene.ProxyId(actor.AvatarComponent));
        }

        [Fact]
        public void AvatarActorReachesItsProxy()
        {
            TestScene.Show(m_Fixture, true, world =>
            {
                AvatarActor actor = Avatar(world);
                AvatarProxy proxy = Proxy(world, actor);
                Assert.Equal(actor.AvatarComponent.Description.Description, Field<AvatarDescription>(proxy, "m_AvatarDescription").Description);
                AvatarRenderer renderer = Field<AvatarRenderer>(proxy, "m_AvatarRenderer");
                Assert.Equal(Vector3.One, renderer.LightColor);
                Assert.Equal(-Vector3.UnitZ, renderer.LightDirection);
            });
        }

        /// <summary>
        /// The renderer takes one light: the lights' colours and directions averaged, weighted by
        /// their fade (a point light at half its range weighs half); no light gives black.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AvatarLightIsTheWeightedAverageOfItsLights(bool bLights)
        {
            TestScene.Show(m_Fixture, false, world =>
            {
                if (bLights)
                {
                    DirectionalLightActor red = new DirectionalLightActor();
                    red.DirectionalLightComponent.Color = Color.Red;
                    world.AddActor(red);
                    PointLightActor green = new PointLightActor();
                    green.PointLightComponent.Color = new Color(0, 255, 0);
                    green.PointLightComponent.Radius = 8;
                    green.SetLocation(new Vector3(0, 4, -10));
                    world.AddActor(green);
                }
                AvatarRenderer renderer = Field<AvatarRenderer>(Proxy(world, Avatar(world)), "m_AvatarRenderer");
                // Worked example: the red directional light weighs 1. The green light is 4 from
                // the avatar with radius 8, so it weighs 1 - 4/8 = 0.5. Colour is (1*(1,0,0) +
                // 0.5*(0,1,0)) / 1.5 = (2/3, 1/3, 0). Direction is (1*(0,0,-1) + 0.5*(0,-1,0)) /
                // 1.5 = (0, -1/3, -2/3).
                Assert.Equal(bLights ? new Vector3(2f / 3, 1f / 3, 0) : Vector3.Zero, renderer.LightColor);
                Assert.Equal(bLights ? new Vector3(0, -1f / 3, -2f / 3) : Vector3.Zero, renderer.LightDirection);
            });
        }

        /// <summary>
        /// A new description reaches the proxy; an invalid one is replaced by a random valid one.
        /// The world copies poses it is given.
        /// </summary>
        [Fact]
        public void AvatarDescriptionsAndPosesReachTheBuffers()
        {
            TestScene.Show(m_Fixture, false, world =>
            {
                AvatarActor actor = Avatar(world);
                // Random description bytes, compared byte for byte once they reach the proxy.
                byte[] bytes = AvatarDescription.CreateRandom().Description;
                actor.AvatarComponent.SetAvatarDescription(new AvatarDescription(bytes));
                TestScene.Frame(m_Fixture);
                Assert.Equal(bytes, Field<AvatarDescription>(Proxy(world, actor), "m_AvatarDescription").Description);

                // Ten zero bytes make an invalid description. The component must replace it with a
                // valid one, and the proxy must get that replacement, not the zeros.
                actor.AvatarComponent.SetAvatarDescription(new AvatarDescription(new byte[10]));
                TestScene.Frame(m_Fixture);
                Assert.True(actor.AvatarComponent.Description.IsValid);
                Assert.Equal(actor.AvatarComponent.Description.Description, Field<AvatarDescription>(Proxy(world, actor), "m_AvatarDescription").Description);

                // Id 99 is only a buffer key with no actor behind it. Changing pose[0] after the
                // call must leave the stored transforms as they were.
                Matrix[] pose = Enumerable.Repeat(Matrix.CreateTranslation(1, 2, 3), AvatarRenderer.BoneCount).ToArray();
                world.SetAvatarPose(99, new AvatarExpression(), pose);
                pose[0] = Matrix.Identity;
                Assert.Equal(Matrix.CreateTranslation(1, 2, 3), world.AvatarBuffer[99].BoneTransforms[0]);
            });
        }
    }
}
