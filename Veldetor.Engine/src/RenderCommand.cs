/*
 * Turns one queued SRenderCommand into a change on the render-side proxies. World commands go
 * through Engine.Instance, view commands go to a helper, and every other command looks up a render
 * or light proxy in the world proxy passed in. Create commands build the proxy, give it its world
 * matrix and add it under the command's Id. Later Set and Destroy commands find it again by that
 * same Id, so a proxy's create command must run before any command that names it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    /// <summary>
    /// Applies one render command to the render side. Proxy commands act on the current world
    /// proxy, which the engine passes in; a SetCurrentWorld command changes it through
    /// Engine.SetCurrentWorldProxy, and the engine reads it again for every command, so the
    /// commands after it act on the new proxy. World and view commands find their proxy by Id.
    /// </summary>
    public static class RenderCommand
    {
        /// <summary>
        /// The command's Id means something different for each case: a world for the world
        /// commands, a view for the view commands, and a render or light proxy inside current for
        /// all the rest. Cases not listed in the switch are ignored.
        /// </summary>
        public static void Execute( WorldProxy current, SRenderCommand command )
        {
            switch (command.CommandType)
            {
                case ERenderCommand.SetCurrentWorld:
                    // Only later commands see the new proxy; this call's own current parameter
                    // still refers to the old one.
                    Engine.Instance.SetCurrentWorldProxy( command.Id );
                    break;

                case ERenderCommand.ClearWorld:
                    // The world is looked up by Id, so this can clear a world other than current.
                    Engine.Instance.GetWorldProxy( command.Id ).Clear( );
                    break;

                // View commands: a view removed since the command was added has no proxy anymore.
                case ERenderCommand.SetViewProjectionMatrix:
                case ERenderCommand.SetViewViewMatrix:
                case ERenderCommand.SetViewWorld:
                case ERenderCommand.SetViewBounds:
                    // GetViewProxy may return null for a view that has been removed; the helper
                    // checks for that before touching the proxy.
                    ExecuteViewCommand( Engine.Instance.GetViewProxy( command.Id ), command );
                    break;

                case ERenderCommand.SetWorldAmbientLight:
                    Engine.Instance.GetWorldProxy( command.Id ).AmbientLight = command.Color;
                    break;

                case ERenderCommand.SetWorldFog:
                    {
                        // Colour and range come from one command, so the fog on this proxy changes
                        // all at once.
                        WorldProxy worldProxy = Engine.Instance.GetWorldProxy( command.Id );
                        worldProxy.FogColor = command.Color;
                        worldProxy.FogRange = command.Range;
                    }
                    break;

                case ERenderCommand.SetHidden:
                    // GetRenderProxy looks up the Id in current only, so a primitive created in
                    // another world is not found here.
                    current.GetRenderProxy( command.Id ).Hidden = command.Hidden;
                    break;

                case ERenderCommand.SetScale:
                    current.GetRenderProxy( command.Id ).Scale = command.Scale;
                    break;

                case ERenderCommand.UpdateWorldMatrix:
                    current.GetRenderProxy( command.Id ).WorldMatrix = command.WorldMatrix;
                    break;

                case ERenderCommand.UpdateLightWorldMatrix:
                    // Light proxies are kept apart from render proxies, so light commands must use
                    // GetLightProxy with the Id that AddLightProxy stored.
                    current.GetLightProxy( command.Id ).WorldMatrix = command.WorldMatrix;
                    break;

                case ERenderCommand.SetPrimitiveLightmap:
                    // ResourceName -1 gives an invalid Name, which clears the lightmap.
                    current.GetRenderProxy( command.Id ).SetLightmap( new Name( command.ResourceName ) );
                    break;

                case ERenderCommand.SetPrimitiveLightingMask:
                    current.GetRenderProxy( command.Id ).LightingMask = command.Mask;
                    break;

                case ERenderCommand.SetLightLightingMask:
                    current.GetLightProxy( command.Id ).LightingMask = command.Mask;
                    break;

                case ERenderCommand.SetPrimitiveOwnerView:
                    current.GetRenderProxy( command.Id ).OwnerViewId = command.ViewId;
                    break;

                case ERenderCommand.DestroyProxy:
                    current.DestroyRenderProxy( command.Id );
                    break;

                case ERenderCommand.DestroyLightProxy:
                    current.DestroyLightProxy( command.Id );
                    break;

                // Static Mesh
                case ERenderCommand.CreateStaticMeshProxy:
                    {
                        // The world matrix is set before AddRenderProxy, so the proxy is already
                        // in place when current first holds it.
                        StaticMeshProxy proxy = new StaticMeshProxy( command.Id, current, new Name( command.ResourceName ) );
                        proxy.WorldMatrix = command.WorldMatrix;
                        current.AddRenderProxy( proxy );
                    }
                    break;

                case ERenderCommand.SetStaticMeshMesh:
                    ((StaticMeshProxy)current.GetRenderProxy( command.Id )).SetStaticMesh( new Name( command.ResourceName ) );
                    break;

                // Light
                case ERenderCommand.SetLightData:
                    {
                        // One SetLightData command replaces all four light settings together,
                        // whatever the light's type.
                        LightProxy light = current.GetLightProxy( command.Id );
                        light.Enabled = command.Enabled;
                        light.Radius = command.Radius;
                        light.Multiplier = command.Multiplier;
                        light.StaticLighting = command.StaticLighting;
                    }
                    break;

                case ERenderCommand.CreateDirectionalLightProxy:
                    {
                        // This is the same pattern as a mesh create, but it is added with
                        // AddLightProxy, so GetLightProxy and DestroyLightProxy can find it by Id.
                        DirectionalLightProxy light = new DirectionalLightProxy( command.Id, current );
                        light.WorldMatrix = command.WorldMatrix;
                        current.AddLightProxy( light );
                    }
                    break;

                case ERenderCommand.SetDirectionalLightColor:
                    ((DirectionalLightProxy)current.GetLightProxy( command.Id )).Color = command.Color;
                    break;

                case ERenderCommand.CreatePointLightProxy:
                    {
                        PointLightProxy light = new PointLightProxy( command.Id, current );
                        light.WorldMatrix = command.WorldMatrix;
                        current.AddLightProxy( light );
                    }
                    break;

                case ERenderCommand.SetPointLightColor:
                    ((PointLightProxy)current.GetLightProxy( command.Id )).Color = command.Color;
                    break;

                // Avatar
                case ERenderCommand.CreateAvatarProxy:
                    {
                        AvatarProxy proxy = new AvatarProxy( command.Id, current );
                        proxy.WorldMatrix = command.WorldMatrix;
                        current.AddRenderProxy( proxy );
                    }
                    break;

                case ERenderCommand.SetAvatarDescription:
                    {
                        // The description was stored by World.SetAvatarDescription in the game
                        // world's buffer. Multithreaded, that buffer has been handed to the proxy
                        // by the time the command runs; single-threaded, the command runs at once,
                        // before that swap, from inside the update of the current world.
                        Dictionary<int, AvatarBufferData> buffer = Engine.Instance.RenderMultithread ? current.AvatarBuffer : Engine.Instance.CurrentWorld.AvatarBuffer;
                        ((AvatarProxy)current.GetRenderProxy( command.Id )).SetAvatarDescription( buffer[command.Id].AvatarDescription );
                    }
                    break;

                case ERenderCommand.SetAvatarRagdollActive:
                    ((AvatarProxy)current.GetRenderProxy( command.Id )).RagdollActive = command.RagdollActive;
                    break;

                // Skeletal Mesh
                case ERenderCommand.CreateSkeletalMeshProxy:
                    {
                        // The skeletal mesh name is given at construction, like the static mesh;
                        // SetSkeletalMeshMesh can replace it later.
                        SkeletalMeshProxy proxy = new SkeletalMeshProxy( command.Id, current, new Name( command.ResourceName ) );
                        proxy.WorldMatrix = command.WorldMatrix;
                        current.AddRenderProxy( proxy );
                    }
                    break;

                case ERenderCommand.SetSkeletalMeshMesh:
                    ((SkeletalMeshProxy)current.GetRenderProxy( command.Id )).SetSkeletalMesh( new Name( command.ResourceName ) );
                    break;

                case ERenderCommand.SetMaterialOverride:
                    // No cast is needed here, because any render proxy can take a material
                    // override for one material index.
                    current.GetRenderProxy( command.Id ).SetMaterialOverride( command.MaterialIndex, command.Material );
                    break;
            }
        }

        /// <summary>
        /// Reached only for the four view command types. When the view proxy is null, the command
        /// is dropped without any effect.
        /// </summary>
        private static void ExecuteViewCommand( ViewProxy viewProxy, SRenderCommand command )
        {
            if (viewProxy != null)
            {
                switch (command.CommandType)
                {
                    case ERenderCommand.SetViewProjectionMatrix:
                        viewProxy.ProjectionMatrix = command.ProjectionMatrix;
                        break;

                    case ERenderCommand.SetViewViewMatrix:
                        viewProxy.ViewMatrix = command.ViewMatrix;
                        break;

                    case ERenderCommand.SetViewWorld:
                        // WorldId -1: the view shows no world.
                        viewProxy.WorldProxy = (command.WorldId != -1 ? Engine.Instance.GetWorldProxy( command.WorldId ) : null);
                        break;

                    case ERenderCommand.SetViewBounds:
                        // The viewport is rebuilt from the command's bounds rectangle, replacing
                        // the whole previous viewport.
                        viewProxy.Viewport = new Viewport( command.ViewBounds );
                        break;
                }
            }
        }
    }
}
