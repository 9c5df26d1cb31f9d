/*
 * Checks that InitRagdoll and EndRagdoll toggle the ragdoll flag on both an AvatarComponent and
 * its AvatarProxy after a frame runs. It also covers a call made before the avatar is in a world,
 * an avatar with no animation, and destroying an avatar while it is limp. TestFrame.Run advances
 * the engine so that component changes reach the proxy world.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Veldetor.Engine.Tests
{
    [Collection("Engine")]
    public class RagdollTests
    {
        private readonly EngineFixture m_Fixture;
        public RagdollTests(EngineFixture fixture) { m_Fixture = fixture; }

        [Fact]
        public void RagdollStartsAndEndsOnTheComponentAndItsRenderProxy()
        {
            m_Fixture.Run(() =>
            {
                World world = m_Fixture.Engine.CreateWorld();
                AvatarActor avatar = new AvatarActor();
                avatar.AvatarComponent.SetPresetAnimation(AvatarAnimationPreset.Stand0);
                // Called before the avatar is added to a world, InitRagdoll leaves the ragdoll
                // inactive.
                avatar.InitRagdoll(Vector3.Up);
                Assert.False(avatar.AvatarComponent.IsRagdollActive);

                world.AddActor(avatar);
                TestFrame.Run(m_Fixture);
                WorldProxy proxyWorld = m_Fixture.Engine.GetWorldProxy(world.Id);
                // Single asserts that the world holds exactly one avatar, and its key is also the
                // id used to look up the proxy.
                int id = world.AvatarBuffer.Keys.Single();
                AvatarProxy proxy = Assert.IsType<AvatarProxy>(proxyWorld.GetRenderProxy(id));
                Assert.False(proxy.RagdollActive);

                // Once the avatar is in the world, a frame later both the component and the proxy
                // report an active ragdoll, and the proxy world holds bone transforms for it.
                avatar.InitRagdoll(new Vector3(0, 5, 0));
                TestFrame.Run(m_Fixture);
                Assert.True(avatar.AvatarComponent.IsRagdollActive);
                Assert.True(proxy.RagdollActive);
                Assert.NotNull(proxyWorld.GetAvatarData(id).BoneTransforms);

                avatar.EndRagdoll();
                TestFrame.Run(m_Fixture);
                Assert.False(avatar.AvatarComponent.IsRagdollActive);
                Assert.False(proxy.RagdollActive);

                // One with no animation goes limp as it stands.
                AvatarActor still = new AvatarActor();
                world.AddActor(still);
                TestFrame.Run(m_Fixture);
                still.InitRagdoll(Vector3.Zero);
                TestFrame.Run(m_Fixture);
                Assert.True(still.AvatarComponent.IsRagdollActive);
                still.Destroy();

                // Destroying an avatar right after starting its ragdoll still clears the flag.
                // With both avatars destroyed, no proxies remain.
                avatar.InitRagdoll(Vector3.Zero);
                avatar.Destroy();
                TestFrame.Run(m_Fixture);
                Assert.False(avatar.AvatarComponent.IsRagdollActive);
                Assert.Equal(0, proxyWorld.TotalProxies);
            });
        }
    }
}
