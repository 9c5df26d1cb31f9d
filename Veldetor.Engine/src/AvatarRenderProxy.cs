/*
 * Draws one avatar on the render side. AvatarProxy owns an AvatarRenderer built from its own copy
 * of the description, and each frame it reads the expression and bone transforms that the world
 * proxy buffers for its Id as AvatarBufferData. Render draws only once those bones have arrived,
 * lit by a fade-weighted blend of the global light cache. UpdateBoundingSphere centers on the
 * world position, or on the head bone on every call while RagdollActive is set, and sizes the
 * sphere from the avatar height.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Veldetor.Engine
{
    /// <summary>
    /// Buffered data to display avatar renderer
    /// </summary>
    public class AvatarBufferData
    {
        public AvatarDescription AvatarDescription;
        public AvatarExpression  AvatarExpression;
        /// <summary>
        /// Render and UpdateBoundingSphere read only the expression and bones from this data, and
        /// they treat a null BoneTransforms as no pose having arrived yet.
        /// </summary>
        public Matrix[]          BoneTransforms;
    }


    public class AvatarProxy : RenderProxy
    {
        /// <summary>
        /// Is this avatar physically driven ?
        /// </summary>
        public bool RagdollActive;

        // Model renderer for this avatar
        protected AvatarRenderer m_AvatarRenderer;

        // The description for this avatar
        protected AvatarDescription m_AvatarDescription;

        
        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarProxy( int id, WorldProxy theWorld )
            : base( id, theWorld) 
        {
            // Starts animation-driven; the public flag is changed from outside this class.
            RagdollActive = false;
        }

        public override void Dispose()
        {
            // The renderer is disposed before the base dispose runs.
            if (m_AvatarRenderer != null)
            {
                m_AvatarRenderer.Dispose();
                m_AvatarRenderer = null;
            }
            
            base.Dispose();
        }
        

        /// <summary>
        /// Updates the model renderer instance using the submitted avatar description
        /// </summary>
        /// <param name="description"> avatar description </param>
        public void SetAvatarDescription( AvatarDescription description )
        {
            // Any previous renderer is disposed first, so each proxy holds at most one.
            if (m_AvatarRenderer != null)
            {
                m_AvatarRenderer.Dispose();
                m_AvatarRenderer = null;
            }         

            // Builds its own AvatarDescription from the raw description bytes instead of keeping
            // the caller's instance.
            m_AvatarDescription = new AvatarDescription( description.Description );

            m_AvatarRenderer = new AvatarRenderer( m_AvatarDescription );

            // A new description can change the height, so the next UpdateBoundingSphere call
            // recomputes the sphere.
            m_bBoundsDirty = true;
        }


        /// <summary>
        /// Draw this avatar
        /// </summary>
        public override void Render()
        {
            // nothing to draw without an avatar renderer
            if (m_AvatarRenderer != null)
            {
                // The data is looked up by Id on every frame, and nothing is drawn until it exists
                // with bone transforms.
                AvatarBufferData Data = m_WorldProxy.GetAvatarData( Id );

                // avatar is set wait for animation data
                if (Data != null && Data.BoneTransforms != null)
                {
                    SetupAvatarLight();

                    // setup avatar matrices
                    m_AvatarRenderer.View = Engine.Instance.ViewMatrix;
                    m_AvatarRenderer.Projection = Engine.Instance.ProjectionMatrix;
                    // Scale is applied before the world matrix, so the avatar scales about its own
                    // local origin.
                    m_AvatarRenderer.World = Matrix.CreateScale(m_fScale) * WorldMatrix;

                    // draw avatar
                    m_AvatarRenderer.Draw( Data.BoneTransforms, Data.AvatarExpression );
                }
            }
        }


        public override bool UpdateBoundingSphere()
        {
            if (m_AvatarDescription != null)
            {
                // physically driven avatars are always considered dirty
                if (m_bBoundsDirty || RagdollActive)
                {
                    // The default center is the proxy's world position, which is used when the
                    // avatar is not ragdoll-driven or the head cannot be computed yet.
                    Vector3 location = m_WorldMatrix.Translation;

                    if (RagdollActive)
                    {
                        AvatarBufferData Data = m_WorldProxy.GetAvatarData(Id);
                        
                        // The head position needs the buffered bones and a renderer in the Ready
                        // state, because BindPose is read from the renderer.
                        if (Data != null && Data.BoneTransforms != null && m_AvatarRenderer != null && m_AvatarRenderer.State == AvatarRendererState.Ready )
                        {
                            // tricks  to compute absolute world transform for the head:
                            Matrix worldMat = Matrix.CreateScale(m_fScale) * m_WorldMatrix;
                            // Bone 0's transform times its bind pose, placed in scaled world
                            // space, gives the root; bone 1 is composed onto that root, and its
                            // translation becomes the center, so a ragdoll that moves away from
                            // the proxy origin keeps the sphere on its body.
                            Matrix firstBoneMatrix = Matrix.Multiply(
                                Matrix.Multiply( Data.BoneTransforms[0], m_AvatarRenderer.BindPose[0] ), worldMat );
                            Matrix headMat = Matrix.Multiply(
                                Matrix.Multiply( Data.BoneTransforms[1], m_AvatarRenderer.BindPose[1] ), firstBoneMatrix );
                            location = headMat.Translation;
                        }
                    }

                    // update sphere
                    m_BoundingSphere.Center = location;
                    // The radius is the avatar height times the scale; for example, a height of
                    // 1.8 at scale 2 gives 3.6.
                    m_BoundingSphere.Radius = m_AvatarDescription.Height * m_fScale;

                    m_bBoundsDirty = false;
                    // Returning true tells the caller the sphere was recomputed, and false means
                    // it was left as it was.
                    return true;
                }
            }

            return false;
        }


        public override void DestroyBuffer()
        {
            // Releases the buffered avatar data kept for this Id.
            m_WorldProxy.DestroyAvatarData( Id );
        }


        private void SetupAvatarLight()
        {
            Vector3 diffuse = Vector3.Zero, direction = Vector3.Zero;
            // With no lights in the cache, both diffuse and direction stay zero.
            if ( GlobalLightCache.LightCount > 0 )
            {
                float lightAcc = 0.0f;
                Vector3 location = WorldMatrix.Translation;

                Int32 index;
                Vector4 lightData;
                float lightRange, lightFade;
                Vector3 dirAccum;
                for ( index = 0; index < GlobalLightCache.LightCount; ++index )
                {
                    lightData = GlobalLightCache.LightData[index];
                    lightRange = lightData.Y;
                    // Each light's weight falls linearly with distance: range 10 at distance 4
                    // gives 0.6, and distance 10 or more gives 0. A range of zero or less gives
                    // full weight at any distance.
                    lightFade = lightRange <= 0.0f ? 1.0f
                    : MathHelper.Clamp( 1 - ( Vector3.Distance( location, GlobalLightCache.LightPosition[index] ) / lightRange ), 0.0f, 1.0f );
                    diffuse += GlobalLightCache.LightDiffuse[index] * lightFade;

                    // A non-positive X in the light data marks a directional light, which adds its
                    // own direction; every other light adds the unit vector pointing from the
                    // light toward the avatar.
                    if ( lightData.X <= 0.0f )
                    {
                        //directional light
                        direction += GlobalLightCache.LightDirection[index] * lightFade;
                    }
                    else
                    {
                        //point or spot light
                        dirAccum = location - GlobalLightCache.LightPosition[index];
                        dirAccum.Normalize();
                        direction += dirAccum * lightFade;
                    }
                    lightAcc += lightFade;
                }
                // Dividing by the summed weights turns both sums into weighted averages, so
                // weights of 0.6 and 0.2 give (0.6·d1 + 0.2·d2)/0.8. When every weight is zero the
                // division is skipped and both values stay zero.
                if ( lightAcc > 0.0f )
                {
                    diffuse /= lightAcc;
                    direction /= lightAcc;
                }
            }

            // Written on every Render call, just before Draw.
            m_AvatarRenderer.LightColor = diffuse;
            m_AvatarRenderer.LightDirection = direction;
        }
    }
}
