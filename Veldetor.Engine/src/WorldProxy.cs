using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Veldetor.Engine
{
    /// <summary>
    /// Owns the render-side scene: render and light proxies keyed by id, an optional loose octree
    /// for culling, and the per-frame alpha blend list. Solid proxies draw first, then alpha blend
    /// ones in the order they were gathered.
    /// </summary>
    public class WorldProxy
    {
        public Color FogColor;
        /// <summary>
        /// Passed to the shaders unchanged through GlobalLightCache each frame.
        /// </summary>
        public Vector2 FogRange;


        /// <summary>
        /// Id this proxy is identified with.
        /// </summary>
        protected int m_proxyId;

        /// <summary>
        /// Keyed by proxy id; adding a duplicate id throws, and lookups by an unknown id throw.
        /// </summary>
        protected Dictionary<int /* Proxy Id*/, RenderProxy> m_RenderProxies;

        protected Dictionary<int /* Proxy Id*/, LightProxy> m_LightProxies;

        /// <summary>
        /// Alpha blend proxies, stored in a separate list since they need to be rendered in the right order.
        /// The list must by cleared after every frame.
        /// </summary>
        protected List<RenderProxy> m_AlphaBlendRenderProxies;

        /// <summary>
        /// Temporary buffer to store the renderproxies that need to be destroyed after they have been destroyed.
        /// </summary>
        protected List<RenderProxy> m_DestroyedRenderProxies;

        /// <summary>
        /// Temporary buffer to store the lightproxies that need to be destroyed after they have been destroyed.
        /// </summary>
        protected List<LightProxy> m_DestroyedLightProxies;

        /// <summary>
        /// To speed up the draw calls.
        /// </summary>
        protected LooseOctree<RenderProxy> m_Octree;

        protected float m_fOctreeWorldSize;

        protected int m_iVisibleProxies;

        protected int m_iFrustumCheckProxies;


        protected DebugDrawer m_DebugDrawer;

        /// <summary>
        /// Replaced wholesale by SetAvatarBuffer; may be null until the first set and after Clear.
        /// </summary>
        protected Dictionary<int /* Avatar Proxy Id*/, AvatarBufferData> m_AvatarBuffer;

        protected Dictionary<int /* Skeletal Mesh Proxy Id*/, SkeletalMeshBufferData> m_SkeletalMeshBuffer;




        /// <summary>
        /// Gets the id/index this proxy is identified with.
        /// </summary>
        public int Id
        {
            get { return m_proxyId; }
        }

        public Color AmbientLight { get; set; }

        public int VisibleProxies { get { return m_iVisibleProxies; } }

        public int FrustumCheckProxies { get { return m_iFrustumCheckProxies; } }

        public int TotalProxies { get { return m_RenderProxies.Count; } }

        public int LightProxies { get { return m_LightProxies.Count; } }

        public DebugDrawer DebugDrawer 
        { 
            get { return m_DebugDrawer; }
            set { m_DebugDrawer = value; }
        }

        public Dictionary<int, AvatarBufferData> AvatarBuffer { get { return m_AvatarBuffer; } }
        
        public Dictionary<int, SkeletalMeshBufferData> SkeletalMeshBuffer { get { return m_SkeletalMeshBuffer; } }





        /// <summary>
        /// Clear builds all containers, so it must run before any other member is used.
        /// </summary>
        public WorldProxy(int proxyId)
        {
            m_proxyId = proxyId;
            // The octree is created with this size, so it has to be set before Clear runs.
            m_fOctreeWorldSize = 1024.0f;

            Clear();
        }

        public void AddRenderProxy(RenderProxy proxy)
        {
            // Throws on a duplicate id before the octree is touched, so a failed add leaves the
            // octree unchanged.
            m_RenderProxies.Add(proxy.Id, proxy);

            // Add same to the correct place in the octree.
            if (m_Octree != null)
            {
                // The sphere must be current before insertion, or the proxy lands in the wrong
                // octree node.
                proxy.UpdateBoundingSphere();

                proxy.Octree = m_Octree.Add(proxy, proxy.BoundingSphere.Center, proxy.BoundingSphere.Radius);
            }
        }

        public void AddLightProxy(LightProxy proxy)
        {
            m_LightProxies.Add(proxy.Id, proxy);
        }

        /// <summary>
        /// The proxy is parked in the destroyed list instead of being disposed at once; it is
        /// disposed after the next buffer swap. It is not removed from the octree here, so the
        /// octree can still return it until then.
        /// </summary>
        public void DestroyRenderProxy(int id)
        {
            // Throws KeyNotFoundException for an unknown id.
            m_DestroyedRenderProxies.Add(m_RenderProxies[id]);
            m_RenderProxies[id].DestroyBuffer();

            m_RenderProxies.Remove(id);
        }

        public void DestroyLightProxy(int id)
        {
            m_DestroyedLightProxies.Add(m_LightProxies[id]);
            m_LightProxies[id].DestroyBuffer();

            m_LightProxies.Remove(id);
        }

        public RenderProxy GetRenderProxy(int id)
        {
            return m_RenderProxies[id];
        }

        public LightProxy GetLightProxy(int id)
        {
            return m_LightProxies[id];
        }

        /// <summary>
        /// Refreshes every bounding sphere once per frame and moves proxies whose sphere changed to
        /// their new octree node.
        /// </summary>
        public void Update()
        {
            // Update each proxies bounding sphere if needed.
            if (m_Octree != null)
            {
                foreach (var proxy in m_RenderProxies.Values)
                {
                    // UpdateBoundingSphere returns true only when the sphere changed, so unchanged
                    // proxies keep their node.
                    if (proxy.UpdateBoundingSphere())
                    {
                        // Bounding sphere is being modified, must update its octree node.

                        if (proxy.Octree != null)
                            proxy.Octree.Remove(proxy);

                        // The old node is removed first so the proxy is never stored twice in the
                        // tree.
                        proxy.Octree = m_Octree.Add(proxy, proxy.BoundingSphere.Center, proxy.BoundingSphere.Radius);
                    }
                }
            }
            else
            {
                foreach (var proxy in m_RenderProxies.Values)
                {
                    proxy.UpdateBoundingSphere();
                }
            }
        }

        /// <summary>
        /// Only switches render targets for lights that cast dynamic shadows; the look-at matrix is
        /// computed and its result discarded.
        /// </summary>
        public void RenderShadowMaps(ViewProxy view)
        {
            RenderTarget2D OldRenderTarget;

            foreach (var light in m_LightProxies.Values)
            {
                if (light.Enabled && light.CastDynamicShadows)
                {
                    // Assumes a render target is bound at index 0, so it can be restored
                    // afterwards.
                    OldRenderTarget = (RenderTarget2D)Engine.Instance.Device.GetRenderTargets()[0].RenderTarget;

                    Engine.Instance.Device.SetRenderTarget(light.ShadowMap);


                    Matrix.CreateLookAt(Vector3.Zero, -light.WorldMatrix.Forward, Vector3.Up);


                    Engine.Instance.Device.SetRenderTarget(OldRenderTarget);
                }
            }
        }  

        /// <summary>
        /// Draws the visible proxies for one view: solid ones at once, alpha blend ones after all
        /// solid geometry. The visible and checked counters are reset here and count both passes.
        /// </summary>
        public void RenderProxies(ViewProxy view, BoundingFrustum cameraFrustum)
        {
           
            IEnumerable<RenderProxy> list = null;


            // Use octree to find all objects in the camera frustum.
            m_iVisibleProxies = 0;
            m_iFrustumCheckProxies = 0;

            if (m_Octree != null)
            {
                // A new result list is allocated on every call.
                List<RenderProxy> results = new List<RenderProxy>();
                m_Octree.QueryObjectsWithinFrustum(ref cameraFrustum, ref results);
                list = results;
            }
            else
            {
                // Without an octree every proxy is tested against the frustum.
                list = m_RenderProxies.Values;
            }

            //
            // Global lighting params which will be passed to the shaders.
            //
            GlobalLightCache.AmbientLight = AmbientLight;
            GlobalLightCache.FogColor = FogColor;
            GlobalLightCache.FogRange = FogRange;

            Engine.Instance.SetOpaqueRenderState();

            var it = list.GetEnumerator();
            while (it.MoveNext())
            {
                var proxy = it.Current;
                if (!proxy.Hidden)
                {
                    // An OwnerViewId of -1 means the proxy is drawn in every view.
                    if (proxy.OwnerViewId == -1 || proxy.OwnerViewId == view.Id)
                    {
                        // Alpha blend geometry needs to be rendered sorted, so we accumulate it in a list and render later.
                        if (proxy.IsAlphaBlend())
                        {
                            if (m_AlphaBlendRenderProxies == null)
                                m_AlphaBlendRenderProxies = new List<RenderProxy>();

                            m_AlphaBlendRenderProxies.Add(proxy);
                        }
                        else
                        {
                            // Frustum test using transformed bounding sphere.
                            BoundingSphere proxyBSphere = new BoundingSphere(proxy.BoundingSphere.Center, proxy.BoundingSphere.Radius);
                            // The bounding sphere is local, so it is moved into world space before
                            // the frustum test and light selection.
                            proxyBSphere.Transform(proxy.WorldMatrix);

                            m_iFrustumCheckProxies++;

                            if (cameraFrustum.Intersects(proxyBSphere))
                            {
                                RenderProxy(proxy, proxyBSphere, view);
                                m_iVisibleProxies++;
                            }
                        }
                    }
                }
            }

            // Render the Alpha Blend Geometry
            if (m_AlphaBlendRenderProxies != null && m_AlphaBlendRenderProxies.Count > 0)
            {
                // Switches the render state once for the whole alpha pass, after all solid proxies
                // are drawn.
                Engine.Instance.SetAlphaBlendRenderState();

                var alphaProxyIt = m_AlphaBlendRenderProxies.GetEnumerator();
                while (alphaProxyIt.MoveNext())
                {
                    var proxy = alphaProxyIt.Current;

                    // Frustum test using transformed bounding sphere.
                    BoundingSphere proxyBSphere = new BoundingSphere(proxy.BoundingSphere.Center, proxy.BoundingSphere.Radius);
                    proxyBSphere.Transform(proxy.WorldMatrix);

                    m_iFrustumCheckProxies++;

                    if (cameraFrustum.Intersects(proxyBSphere))
                    {
                        RenderProxy(proxy, proxyBSphere, view);
                        m_iVisibleProxies++;
                    }
                }

                if (m_AlphaBlendRenderProxies != null)
                {
                    // Never allow capacity to shrink so we avoid unnecessary array allocations.
                    m_AlphaBlendRenderProxies.Capacity = Math.Max(m_AlphaBlendRenderProxies.Count, m_AlphaBlendRenderProxies.Capacity);
                    // Clearing keeps the list from drawing its proxies again next frame.
                    m_AlphaBlendRenderProxies.Clear();
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="proxy"></param>
        /// <param name="proxyBSphere"></param>
        /// <param name="view"></param>
        private void RenderProxy(RenderProxy proxy, BoundingSphere proxyBSphere, ViewProxy view)
        {
            // Light this proxy also if neccessary, based on the light params set in Global Light Cache.

            if (proxy.IsIluminated())
            {
                // Each illuminated proxy starts with an empty light set, so lights from the
                // previous proxy do not carry over.
                GlobalLightCache.Reset();

                // Compute all the lights for the proxy.
                ComputeLightsForProxy(proxy, proxyBSphere);
            }

            // Render the proxy.
            proxy.Render();
        }

        /// <summary>
        /// Enabling always builds a new octree and reinserts every proxy; disabling drops the tree
        /// but leaves each proxy's Octree reference set.
        /// </summary>
        public void SetOctreeEnabled(bool bEnabled)
        {
            if (bEnabled)
            {
                // Need to create an octree.
                m_Octree = new LooseOctree<RenderProxy>(m_fOctreeWorldSize, Engine.Instance.OctreeLooseness, Engine.Instance.OctreeDepth);



                // Add all existing proxies to the created octree.
                foreach (var proxy in m_RenderProxies.Values)
                {
                    proxy.UpdateBoundingSphere();

                    proxy.Octree = m_Octree.Add(proxy, proxy.BoundingSphere.Center, proxy.BoundingSphere.Radius);
                }
            }
            else
            {
                // Kill octree.
                if (m_Octree != null)
                    m_Octree = null;
            }
        }

        public DebugDrawer GetDebugDrawer()
        {
            if (m_DebugDrawer == null)
                m_DebugDrawer = new DebugDrawer();

            return m_DebugDrawer;
        }

        public void SetAvatarBuffer(Dictionary<int /*ProxyId*/, AvatarBufferData> newAvatarBuffer)
        {
            m_AvatarBuffer = newAvatarBuffer;
        }

        public AvatarBufferData GetAvatarData(int id)
        {
            // Returns null when no buffer is set or the id has no data in it.
            return (m_AvatarBuffer != null && m_AvatarBuffer.TryGetValue(id, out AvatarBufferData data) ? data : null);
        }

        public void DestroyAvatarData(int id)
        {
            if (m_AvatarBuffer != null && m_AvatarBuffer.ContainsKey(id))
                m_AvatarBuffer.Remove(id);
        }

        /// <summary>
        /// Same deferred disposal as AllBuffersSwapped, run once the skeletal mesh buffer has been
        /// swapped in.
        /// </summary>
        public void SetSkeletalMeshBuffer(Dictionary<int /*ProxyId*/, SkeletalMeshBufferData> newBuffer)
        {
            m_SkeletalMeshBuffer = newBuffer;


            // Destroy all destroyable proxies after the buffers have been swapped.
            foreach (var proxy in m_DestroyedRenderProxies)
            {
                proxy.DestroyBuffer();
                proxy.Dispose();
            }

            m_DestroyedRenderProxies.Clear();

            foreach (var proxy in m_DestroyedLightProxies)
            {
                proxy.DestroyBuffer();
                proxy.Dispose();
            }

            m_DestroyedLightProxies.Clear();
        }

        public SkeletalMeshBufferData GetSkeletalMeshData(int id)
        {
            return (m_SkeletalMeshBuffer != null && m_SkeletalMeshBuffer.TryGetValue(id, out SkeletalMeshBufferData data) ? data : null);
        }

        public void DestroySkeletalMeshData(int id)
        {
            if (m_SkeletalMeshBuffer != null && m_SkeletalMeshBuffer.ContainsKey(id))
                m_SkeletalMeshBuffer.Remove(id);
        }

        /// <summary>
        /// Proxies destroyed since the last swap are disposed only now, once no buffer still uses
        /// them.
        /// </summary>
        public void AllBuffersSwapped()
        {
            // Destroy all destroyable proxies after the buffers have been swapped.
            foreach (var proxy in m_DestroyedRenderProxies)
            {
                proxy.DestroyBuffer();
                proxy.Dispose();
            }

            m_DestroyedRenderProxies.Clear();

            foreach (var proxy in m_DestroyedLightProxies)
            {
                proxy.DestroyBuffer();
                proxy.Dispose();
            }

            m_DestroyedLightProxies.Clear();
        }

        


        /// <summary>
        /// Disposes all proxies (a reload sends no DestroyProxy for them) and rebuilds the
        /// containers. The octree is rebuilt only when the engine enables it; otherwise any
        /// existing tree is kept.
        /// </summary>
        internal void Clear()
        {
            if (m_RenderProxies != null)
            {
                m_DestroyedRenderProxies.AddRange(m_RenderProxies.Values);
                m_DestroyedLightProxies.AddRange(m_LightProxies.Values);
                AllBuffersSwapped();
            }

            // Create the lists used to store the proxies created in this world proxy.
            m_RenderProxies = new Dictionary<int, RenderProxy>();
            m_LightProxies = new Dictionary<int, LightProxy>();
            m_DestroyedRenderProxies = new List<RenderProxy>();
            m_DestroyedLightProxies = new List<LightProxy>();


            // Recreate the octree.
            if (Engine.Instance.OctreeEnabled)
            {
                m_Octree = new LooseOctree<RenderProxy>(m_fOctreeWorldSize, Engine.Instance.OctreeLooseness, Engine.Instance.OctreeDepth);
            }



            // Clear the avatar and skeletal mesh buffers.
            if (m_AvatarBuffer != null)
            {
                m_AvatarBuffer.Clear();
                m_AvatarBuffer = null;
            }

            if (m_SkeletalMeshBuffer != null)
            {
                m_SkeletalMeshBuffer.Clear();
                m_SkeletalMeshBuffer = null;
            }
        }

        /// <summary>
        /// Adds each enabled light whose mask overlaps the proxy's mask and whose range reaches the
        /// proxy. A radius of 0 means unlimited range. Distances are compared squared; for example,
        /// radii 2 and 3 give a threshold of 25.
        /// </summary>
        private void ComputeLightsForProxy(RenderProxy proxy, BoundingSphere proxyBSphere)
        {
            float fDist, fDistThreshold;
            bool bStaticLighting;

            foreach (var light in m_LightProxies.Values)
            {
                if (light.Enabled && ((light.LightingMask & proxy.LightingMask) != 0))
                {
                    // Compute distance to light.
                    fDist = Vector3.DistanceSquared(proxyBSphere.Center, light.WorldMatrix.Translation);
                    fDistThreshold = proxyBSphere.Radius + light.Radius;

                    if (light.Radius == 0.0f || fDist < fDistThreshold*fDistThreshold)
                    {
                        // Is light used only for static lighting?
                        bStaticLighting = light.StaticLighting && proxy.Lightmap != null;


                        // Distinguish between types of lights.

                        // DIRECTIONAL LIGHT
                        if (light is DirectionalLightProxy)
                        {
                            GlobalLightCache.AddDirectionalLight((DirectionalLightProxy)light, bStaticLighting);
                        }
                        // POINT LIGHT
                        else if (light is PointLightProxy)
                        {
                            GlobalLightCache.AddPointLight((PointLightProxy)light, bStaticLighting);
                        }

                    }
                }
            }
        }
    } // endclass WorldProxy

} // endns Veldetor.Engine
