/*
 * Holds one reference to a static mesh resource and mirrors it to the render proxy. Setting
 * StaticMeshName releases the old mesh, clears material overrides, fetches the new mesh by name
 * and, when a proxy exists, queues a command to swap it. CreateRenderProxy sends the current mesh
 * with the create command, and Dispose releases the mesh.
 */
using System.Runtime;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Veldetor.Engine;

namespace Veldetor.Gameplay
{
    using Engine = Veldetor.Engine.Engine;

    /// <summary>
    /// Primitive component drawn with one static mesh resource.
    /// </summary>
    public class StaticMeshComponent : PrimitiveComponent
    {
        protected StaticMesh m_StaticMesh;



        public Name StaticMeshName
        {
            get 
            {
                if (m_StaticMesh != null)
                {
                    return m_StaticMesh.ResourceName;
                }

                // An empty name stands for no mesh loaded.
                return new Name(); 
            }

            set 
            { 
                // Setting the current name again does nothing, so the mesh is not released and
                // fetched again.
                if (StaticMeshName != value)
                {
                    SetStaticMesh(value);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_StaticMesh != null)
                {
                    Engine.Instance.ReleaseStaticMesh(m_StaticMesh);
                    m_StaticMesh = null;
                }
            }

            base.Dispose(disposing);
        }

        protected void SetStaticMesh(Name meshName)
        {
            // Clear any material overrides thats on this component!
            m_OverridenMaterials.Clear();

            if (m_StaticMesh != null)
            {
                // Releasing before fetching keeps at most one mesh reference per component.
                Engine.Instance.ReleaseStaticMesh(m_StaticMesh);
                m_StaticMesh = null;
            }

            m_StaticMesh = Engine.Instance.GetStaticMesh(meshName);

            // Without a proxy nothing is queued; CreateRenderProxy sends the current mesh later.
            if (m_RenderProxyId != -1)
            {
                SRenderCommand rc = new SRenderCommand();

                rc.CommandType = ERenderCommand.SetStaticMeshMesh;
                rc.Id = m_RenderProxyId;
                // -1 tells the proxy there is no mesh, as when the fetch returned null.
                rc.ResourceName = (m_StaticMesh == null ? -1 : m_StaticMesh.ResourceName.Id);

                Engine.Instance.AddRenderCommand(rc);
            }
        }

        /// <summary>
        /// The create command is queued before base.CreateRenderProxy, so the pending property
        /// commands reach a proxy that already exists.
        /// </summary>
        public override void CreateRenderProxy()
        {
            // The id is assigned first, so the base UpdateProxy call sees a live proxy and flushes
            // its dirty flags.
            m_RenderProxyId = Engine.Instance.GetRenderProxyId();

            SRenderCommand rc = new SRenderCommand();

            rc.CommandType = ERenderCommand.CreateStaticMeshProxy;
            rc.Id = m_RenderProxyId;
            rc.WorldMatrix = WorldMatrix;
            rc.ResourceName = (m_StaticMesh == null ? -1 : m_StaticMesh.ResourceName.Id);

            Engine.Instance.AddRenderCommand(rc);


            base.CreateRenderProxy();
        }

    } // endclass StaticMeshComponent
} // endns Veldetor.Gameplay
