/*
 * Keeps a renderable component's display settings (hidden, scale, lighting mask, owner view,
 * lightmap and per-index material overrides) and mirrors each change to its render proxy as
 * SRenderCommand messages queued on the engine. Each setter stores a value only when it differs,
 * raises a matching dirty flag and calls UpdateProxy, which sends and clears flags only while
 * m_RenderProxyId is not -1. Without a proxy the flags stay set, so once an id exists the next
 * UpdateProxy, such as the one in CreateRenderProxy, flushes every change made meanwhile. The
 * lightmap texture is taken from the engine by name and released on replacement or Dispose.
 */
using System.Collections.Generic;
using System.Runtime;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DigitalRune.Physics;
using DigitalRune.Geometry;
using DigitalRune.Physics.Specialized;

using Veldetor.Engine;

namespace Veldetor.Gameplay
{
    using Engine = Veldetor.Engine.Engine;

    public class PrimitiveComponent : ActorComponent
    {
        protected bool m_bHidden;
        protected float m_fScale;
        protected int m_iLightingMask;
        protected int m_OwnerViewId;

        // Keep track what did change when and inform the proxy.
        protected bool m_bHiddenDirty, m_bLightmapDirty, m_bScaleDirty, m_bLightingMaskDirty, m_bOwnerViewDirty, m_bOverridenMaterialsDirty;


        // NOTE: Make sure to release/reference tex&mesh
        protected TextureResource m_LightmapTexture;
        /// <summary>
        /// Keyed by material index; assigning an index again replaces its material, and every entry
        /// is resent whenever the overrides are flushed as a batch.
        /// </summary>
        protected Dictionary<int /* MaterialIndex*/, Material /* new override*/> m_OverridenMaterials;


        public bool Hidden
        {
            get { return m_bHidden; }
            set 
            {
                // Equal values are ignored, so a no-op set raises no flag and queues no command.
                if (m_bHidden != value)
                {
                    m_bHidden = value;
                    m_bHiddenDirty = true;

                    UpdateProxy();
                }
            }
        }

        public float Scale
        {
            get { return m_fScale; }
            set 
            { 
                if (m_fScale != value)
                {
                    m_fScale = value;
                    m_bScaleDirty = true;

                    UpdateProxy();
                }
            }
        }

        public Name Lightmap
        {
            get 
            {
                if (m_LightmapTexture != null)
                {
                    return m_LightmapTexture.ResourceName;
                }

                // With no lightmap an empty Name is returned, and the setter compares against
                // that.
                return new Name();
            }

            set
            {
                // Compares with the current texture's name through the getter, so setting the same
                // name does not release and refetch the texture.
                if (Lightmap != value)
                {
                    SetLightmapTexture(value);
                }
            }
        }

        public int LightingMask
        {
            get { return m_iLightingMask; }
            set 
            { 
                if (m_iLightingMask != value)
                {
                    m_iLightingMask = value;
                    m_bLightingMaskDirty = true;

                    UpdateProxy();
                }
            }
        }

        /// <summary>
        /// If an owner view is set, this mesh will only render in that view all other views will simply skip it.
        /// </summary>
        public int OwnerViewId
        {
            get { return m_OwnerViewId; }
            set 
            { 
                if (m_OwnerViewId != value)
                {
                    m_OwnerViewId = value;
                    m_bOwnerViewDirty = true;

                    UpdateProxy();
                }
            }
        }

        public PrimitiveComponent()
        {
            m_fScale = 1.0f;
            m_iLightingMask = 1;
            // The dirty flags start false, so UpdateProxy sends none of these defaults; only
            // values later changed through the setters are queued.
            m_OwnerViewId = -1; // Visible in all views

            m_OverridenMaterials = new Dictionary<int, Material>();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_LightmapTexture != null)
                {
                    // Returns the texture fetched in SetLightmapTexture; nulling it keeps a
                    // repeated Dispose from releasing it twice.
                    Engine.Instance.ReleaseTexture(m_LightmapTexture);
                    m_LightmapTexture = null;
                }
            }

            base.Dispose(disposing);
        }

        public override void CreateRenderProxy()
        {
            // Needs to be overriden in derived classes for custom proxy creation.

            UpdateProxy();
        }

        public void SetMaterialOverride(int materialIndex, Material material)
        {
            // Stored even when sent directly, so any later batch flush still includes this
            // override.
            m_OverridenMaterials[materialIndex] = material;

            // With a proxy the override goes out at once as a single command; without one the
            // whole dictionary is sent by UpdateProxy after a proxy id is set.
            if (m_RenderProxyId != -1)
            {
                SRenderCommand rc = new SRenderCommand();

                rc.CommandType = ERenderCommand.SetMaterialOverride;
                rc.Id = m_RenderProxyId;
                rc.MaterialIndex = materialIndex;
                rc.Material = material;

                Engine.Instance.AddRenderCommand(rc);
            }
            else
            {
                m_bOverridenMaterialsDirty = true;
            }
        }

        private void SetLightmapTexture(Name lightmapName)
        {
            // The previous texture is released first, so the component holds at most one lightmap
            // at a time.
            if (m_LightmapTexture != null)
            {
                Engine.Instance.ReleaseTexture(m_LightmapTexture);
                m_LightmapTexture = null;
            }

            m_LightmapTexture = Engine.Instance.GetTexture(lightmapName);



            // The flag is raised even while no proxy exists, so the lightmap is sent once one
            // does.
            m_bLightmapDirty = true;
            UpdateProxy();
        }

        private void UpdateProxy()
        {
            if (m_RenderProxyId != -1)
            {
                // Commands are queued in a fixed order: lightmap, hidden, scale, lighting mask,
                // owner view, then material overrides, each flag cleared as its command is queued.
                if (m_bLightmapDirty)
                {
                    // Add RenderCommand to set new lightmap for the proxy!
                    m_bLightmapDirty = false;

                    SRenderCommand rc = new SRenderCommand();

                    rc.CommandType = ERenderCommand.SetPrimitiveLightmap;
                    rc.Id = m_RenderProxyId;
                    // No texture is sent as -1; otherwise the texture's name Id is sent in place
                    // of the texture.
                    rc.ResourceName = (m_LightmapTexture == null ? -1 : m_LightmapTexture.ResourceName.Id);

                    Engine.Instance.AddRenderCommand(rc);
                }

                if (m_bHiddenDirty)
                {
                    m_bHiddenDirty = false;

                    SRenderCommand rc = new SRenderCommand();

                    rc.CommandType = ERenderCommand.SetHidden;
                    rc.Id = m_RenderProxyId;
                    rc.Hidden = m_bHidden;

                    Engine.Instance.AddRenderCommand(rc);
                }

                if (m_bScaleDirty)
                {
                    m_bScaleDirty = false;

                    SRenderCommand rc = new SRenderCommand();

                    rc.CommandType = ERenderCommand.SetScale;
                    rc.Id = m_RenderProxyId;
                    rc.Scale = m_fScale;

                    Engine.Instance.AddRenderCommand(rc);
                }

                if (m_bLightingMaskDirty)
                {
                    m_bLightingMaskDirty = false;

                    SRenderCommand rc = new SRenderCommand();

                    rc.CommandType = ERenderCommand.SetPrimitiveLightingMask;
                    rc.Id = m_RenderProxyId;
                    rc.Mask = m_iLightingMask;

                    Engine.Instance.AddRenderCommand(rc);
                }

                if (m_bOwnerViewDirty)
                {
                    m_bOwnerViewDirty = false;

                    SRenderCommand rc = new SRenderCommand();

                    rc.CommandType = ERenderCommand.SetPrimitiveOwnerView;
                    rc.Id = m_RenderProxyId;
                    rc.ViewId = m_OwnerViewId;

                    Engine.Instance.AddRenderCommand(rc);
                }


                if (m_bOverridenMaterialsDirty)
                {
                    // Send all the overridden materials to the proxy!

                    m_bOverridenMaterialsDirty = false;

                    // One command per entry, each with its index and material; entries set to a
                    // null material are sent too.
                    foreach (var matOverridePair in m_OverridenMaterials)
                    {
                        SRenderCommand rc = new SRenderCommand();

                        rc.CommandType = ERenderCommand.SetMaterialOverride;
                        rc.Id = m_RenderProxyId;
                        rc.MaterialIndex = matOverridePair.Key;
                        rc.Material = matOverridePair.Value;

                        Engine.Instance.AddRenderCommand(rc);
                    }
                }
            }
            
        }

    } // endclass PrimitiveComponent

} // endns Veldetor.Gameplay
