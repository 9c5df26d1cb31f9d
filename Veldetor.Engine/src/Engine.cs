/*
 * Runs the engine's frame loop and keeps shared, reference-counted graphics resources. Game-side
 * World and View objects are paired with render-side WorldProxy and ViewProxy objects that share
 * the same proxy id. Each frame, Tick calls StartFrame, which stores the delta times, swaps the
 * render command buffer and trades debug drawers and skeletal/avatar buffers between each pair.
 * GameUpdate then runs, either on a separate game thread or inline. Meanwhile the calling thread
 * executes queued render commands and draws the proxies. Synchronize must follow every Tick: it
 * waits for the game thread, draws UI, runs world post-load work and drops views marked for
 * deletion. Resource Get/Release calls are keyed by Name.Id and serialized on the engine object's
 * lock.
 */
namespace Veldetor.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    /// <summary>
    /// Process-wide engine: the constructor publishes itself through Instance, so the last Engine
    /// constructed is the one every static lookup sees.
    /// </summary>
    public class Engine
    {
        /// <summary>
        /// Null until the first constructor runs; a later constructor replaces it.
        /// </summary>
        protected static Engine m_Instance;
        /// <summary>
        /// Assemblies searched in order by GetActorType: the engine's own assembly first, then the
        /// one whose code called the constructor. It may list the same assembly twice.
        /// </summary>
        protected List<Assembly> m_Assemblies;

        protected GraphicsDevice m_Device;
        protected ContentManager m_ContentMgr;
        protected SpriteFont m_DefaultFont;
        /// <summary>
        /// Cached matrices: setters store the input and mark the derived products dirty, and the
        /// getters recompute a product only on the first read after a change.
        /// </summary>
        protected Matrix m_WorldMatrix;
        protected Matrix m_ViewMatrix;
        protected Matrix m_ProjectionMatrix;
        protected Matrix m_InverseViewMatrix;
        protected Matrix m_ViewProjectionMatrix;
        protected Matrix m_WorldViewProjectionMatrix;
        protected bool m_bInverseViewMatrixDirty;
        protected bool m_bViewProjectionMatrixDirty;
        protected bool m_bWorldViewProjectionMatrixDirty;

        /// <summary>
        /// Pre-incremented by GetRenderProxyId, so ids start at 1. The counter is shared by worlds
        /// and views, so a world id never equals a view id.
        /// </summary>
        protected int m_LastRenderProxyId = 0;
        protected World m_CurrentWorld;
        /// <summary>
        /// Written by StartFrame on the calling thread before it signals the game thread, then read
        /// by GameThreadRun for that frame's GameUpdate.
        /// </summary>
        protected volatile float m_fDeltaTime;
        protected volatile float m_fRealDeltaTime;
        /// <summary>
        /// True from the start of Tick until Synchronize has waited for the game thread.
        /// </summary>
        protected bool m_bInAsyncTick;

        /// <summary>
        /// When true, AddRenderCommand drops commands in both threading modes: they are neither
        /// buffered nor executed.
        /// </summary>
        protected bool m_bDisableRenderCommandBuffer = false;
        /// <summary>
        /// StartFrame swaps this before waking the game thread. ProcessRenderCommands can then
        /// drain the commands added by the previous GameUpdate while the new update adds to it.
        /// </summary>
        protected RenderCommandBuffer m_RenderCommandBuffer;
        /// <summary>
        /// Target passed to RenderCommand.Execute. StartFrame resets it to null each frame;
        /// GameUpdate queues a SetCurrentWorld command carrying each world's id ahead of that
        /// world's update.
        /// </summary>
        protected WorldProxy m_CurrentWorldProxy;

        protected SpriteBatch m_SpriteBatch;

        /// <summary>
        /// Refreshed once per MainThreadUpdate and passed by reference to every local player.
        /// </summary>
        public KeyboardState KeyboardState;

        /// <summary>
        /// Octree settings, defaulting to enabled, 1.5 and 2. Changing any of them re-runs
        /// SetOctreeEnabled with the current flag, which pushes it to every world proxy.
        /// </summary>
        protected bool m_bOctreeEnabled;
        protected float m_fOctreeLooseness;
        protected int m_iOctreeDepth;

        protected List<LocalPlayer> m_LocalPlayers;

        protected UIManager m_UIManager;

        /// <summary>
        /// Per-type counter used by GetActorId.
        /// </summary>
        protected Dictionary<Type, int> m_ActorIds;

        protected BloomComponent m_BloomComponent;

        public static Engine Instance
        {
            // Null until an Engine has been constructed.
            get { return m_Instance; }
        }

        public GraphicsDevice Device
        {
            get { return m_Device; }
        }

        public ContentManager Content
        {
            get { return m_ContentMgr; }
        }

        public Color ClearColor
        {
            // Used by Render's clear each frame; the constructor sets it to black.
            get;
            set;
        }

        public Matrix WorldMatrix
        {
            get { return m_WorldMatrix; }
            set
            {
                m_WorldMatrix = value;
                // Only the world-view-projection product depends on the world matrix, so the
                // inverse view and view-projection caches stay valid.
                m_bWorldViewProjectionMatrixDirty = true;
            }
        }

        public Matrix ViewMatrix
        {
            get { return m_ViewMatrix; }
            set
            {
                m_ViewMatrix = value;
                // The view matrix feeds all three derived matrices, so all three are invalidated.
                m_bInverseViewMatrixDirty = true;
                m_bViewProjectionMatrixDirty = true;
                m_bWorldViewProjectionMatrixDirty = true;
            }
        }

        public Matrix InverseViewMatrix
        {
            get
            {
                if (m_bInverseViewMatrixDirty)
                {
                    // Recomputed only on the first read after ViewMatrix changes; later reads
                    // return the stored inverse.
                    m_InverseViewMatrix = Matrix.Invert(m_ViewMatrix);
                    m_bInverseViewMatrixDirty = false;
                }

                return m_InverseViewMatrix;
            }
        }

        public Matrix ProjectionMatrix
        {
            get { return m_ProjectionMatrix; }
            set
            {
                // The inverse view does not use the projection, so its flag is left alone.
                m_ProjectionMatrix = value;
                m_bViewProjectionMatrixDirty = true;
                m_bWorldViewProjectionMatrixDirty = true;
            }
        }

        public Matrix ViewProjectionMatrix
        {
            get
            {
                if (m_bViewProjectionMatrixDirty)
                {
                    // XNA uses row vectors, so View times Projection maps world space to clip
                    // space in that order.
                    Matrix.Multiply(ref m_ViewMatrix, ref m_ProjectionMatrix,
                                    out m_ViewProjectionMatrix);
                    m_bViewProjectionMatrixDirty = false;
                }

                return m_ViewProjectionMatrix;
            }
        }

        public Matrix WorldViewProjectionMatrix
        {
            get
            {
                if (m_bWorldViewProjectionMatrixDirty)
                {
                    // Computed as (World × View) × Projection, reusing the output field for the
                    // intermediate product; the cached ViewProjectionMatrix is not used here.
                    Matrix.Multiply(ref m_WorldMatrix, ref m_ViewMatrix,
                                    out m_WorldViewProjectionMatrix);
                    Matrix.Multiply(ref m_WorldViewProjectionMatrix, ref m_ProjectionMatrix,
                                    out m_WorldViewProjectionMatrix);
                    m_bWorldViewProjectionMatrixDirty = false;
                }

                return m_WorldViewProjectionMatrix;
            }
        }

        public World CurrentWorld
        {
            get { return m_CurrentWorld; }
        }

        public float DeltaTime
        {
            // Same value that GameUpdate receives for the current frame; it is replaced at the
            // next StartFrame.
            get { return m_fDeltaTime; }
        }

        /// <summary>
        /// True when GameUpdate runs on the game thread; otherwise render commands run as soon as
        /// they are added.
        /// </summary>
        internal bool RenderMultithread
        {
            get { return m_bRenderMultithread; }
        }

        public bool OctreeEnabled
        {
            get { return m_bOctreeEnabled; }
            // Goes through SetOctreeEnabled so existing world proxies are updated, not just the
            // field.
            set { SetOctreeEnabled( value ); }
        }

        public float OctreeLooseness
        {
            get { return m_fOctreeLooseness; }
            set
            {
                m_fOctreeLooseness = value;
                SetOctreeEnabled( OctreeEnabled );
            }
        }

        public int OctreeDepth
        {
            get { return m_iOctreeDepth; }
            set
            {
                m_iOctreeDepth = value;
                SetOctreeEnabled( OctreeEnabled );
            }
        }

        public List<LocalPlayer> LocalPlayers
        {
            get { return m_LocalPlayers; }
        }

        public UIManager UIManager
        {
            get { return m_UIManager; }
        }

        public SpriteFont DefaultFont
        {
            get { return m_DefaultFont; }
        }

        public DefaultUnlitShader DefaultUnlitShader
        {
            get
            {
                // Created and initialized on first access, then reused for the engine's lifetime;
                // the lookups below follow the same pattern.
                if (m_DefaultUnlitShader == null)
                {
                    m_DefaultUnlitShader = new DefaultUnlitShader( );
                    m_DefaultUnlitShader.InitShader( );
                }

                return m_DefaultUnlitShader;
            }
        }

        public DefaultLambertShader DefaultLambertShader
        {
            get
            {
                if (m_DefaultLambertShader == null)
                {
                    m_DefaultLambertShader = new DefaultLambertShader( );
                    m_DefaultLambertShader.InitShader( );
                }

                return m_DefaultLambertShader;
            }
        }

        public CubeMapLambertShader CubeMapLambertShader
        {
            get 
            {
                if (m_CubeMapLambertShader == null)
                {
                    m_CubeMapLambertShader = new CubeMapLambertShader();
                    m_CubeMapLambertShader.InitShader();
                }

                return m_CubeMapLambertShader; 
            }
        }

        public MaterialDefault DefaultMaterial
        {
            get
            {
                if (m_DefaultMaterial == null)
                {
                    m_DefaultMaterial = new MaterialDefault( );
                    m_DefaultMaterial.Init( );
                }

                return m_DefaultMaterial;
            }
        }

        public Texture DefaultDiffuseTexture
        {
            get
            {
                if (m_DefaultDiffuseTexture == null)
                {
                    // Loaded through the content manager on first access and kept in the field
                    // afterwards.
                    m_DefaultDiffuseTexture = Content.Load<Texture>( "Engine/Textures/DefaultDiffuse" );
                }

                return m_DefaultDiffuseTexture;
            }
        }

        public Texture2D WhiteTexture
        {
            get
            {
                if (m_WhiteTexture == null)
                {
                    m_WhiteTexture = Content.Load<Texture2D>( "Engine/Textures/White" );
                }

                return m_WhiteTexture;
            }
        }

        public TextureResource WhiteTextureResource
        {
            get 
            {
                if (m_WhiteTextureResource == null)
                {
                    // Built directly around WhiteTexture. It is not registered in
                    // m_TextureResources and has no resource name set here.
                    m_WhiteTextureResource = new TextureResource( WhiteTexture );
                }
                return m_WhiteTextureResource; 
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Game">game providing the graphics device and components</param>
        /// <param name="content">content manager to load resources from</param>
        /// <param name="bRenderMultithread">if true create separate game thread</param>
        public Engine( Game Game, ContentManager content, bool bRenderMultithread )
        {
            DigitalRune.Licensing.AddSerialNumber("YOUR-DIGITALRUNE-SERIAL-NUMBER");

            // GetCallingAssembly yields the assembly whose code invoked this constructor, so
            // GetActorType can also find actor types defined by the game.
            m_Assemblies = new List<Assembly>();
            m_Assemblies.Add(Assembly.GetExecutingAssembly());
            m_Assemblies.Add(Assembly.GetCallingAssembly());

            // Published before resources load, so code reached from the loads below can already
            // see Instance.
            m_Instance = this;
            m_Device = Game.GraphicsDevice;
            m_ContentMgr = content;
            m_bRenderMultithread = bRenderMultithread;

            // Loaded eagerly; a missing font asset makes the content manager throw and the
            // constructor fail.
            m_DefaultFont = m_ContentMgr.Load<SpriteFont>( "Engine/Fonts/Default" );

            // Captured once here; Synchronize restores it before drawing the loading screen to the
            // back buffer.
            DefaultViewport = m_Device.Viewport;

            // State that is set per draw calls
            m_OpaqueDepthState = new DepthStencilState( );
            // Opaque geometry both tests and writes depth.
            m_OpaqueDepthState.DepthBufferEnable = true;
            m_OpaqueDepthState.DepthBufferWriteEnable = true;

            // Alpha-blended geometry tests depth but does not write it, so a transparent surface
            // does not block what is drawn behind it later.
            m_AlphaBlendDepthState = new DepthStencilState( );
            m_AlphaBlendDepthState.DepthBufferEnable = true;
            m_AlphaBlendDepthState.DepthBufferWriteEnable = false;

            // Initialize matrices
            m_WorldMatrix = Matrix.Identity;
            // Identity matrices with every dirty flag set, so the first read of each derived
            // matrix computes it.
            m_ViewMatrix = Matrix.Identity;
            m_ProjectionMatrix = Matrix.Identity;
            m_bInverseViewMatrixDirty = true;
            m_bViewProjectionMatrixDirty = true;
            m_bWorldViewProjectionMatrixDirty = true;

            ClearColor = Color.Black;

            m_ActorIds = new Dictionary<Type, int>();

            // create render command buffer
            m_RenderCommandBuffer = new RenderCommandBuffer( );

            // create containers for proxy world and views
            m_Worlds = new List<World>( );
            // Worlds whose load GameUpdate flagged this frame; Synchronize calls PostLoad on them
            // and clears the list.
            m_PostLoad = new List<World>();
            m_Views = new List<View>( );
            m_WorldProxies = new Dictionary<int, WorldProxy>( );
            m_ViewProxies = new Dictionary<int, ViewProxy>( );

            // The events exist only in multithreaded mode; Shutdown checks them for null before
            // closing.
            if (m_bRenderMultithread)
            {
                // Both auto-reset and initially unsignaled: each Set releases one WaitOne and then
                // resets.
                m_GameThreadStart = new AutoResetEvent( false );
                m_GameThreadEnd = new AutoResetEvent( false );
            }

            // Containers for created resources
            m_TextureResources = new Dictionary<int, TextureResource>( );
            // Material cache keyed by Name.Id, plus the lists Render ticks and the clones made by
            // GetMaterialInstance.
            m_MaterialResources = new Dictionary<int, Material>( );
            m_TickableMaterials = new List<Material>( );
            m_MaterialInstances = new List<Material>( );
            m_StaticMeshResources = new Dictionary<int, StaticMesh>( );
            m_SkeletalMeshResources = new Dictionary<int, SkeletalMesh>( );

            m_AnimSetResources = new Dictionary<int, AnimationSet>();

            // Defaults also reported by the octree properties; no world proxy exists yet to
            // receive them.
            m_bOctreeEnabled = true;
            m_fOctreeLooseness = 1.5f;
            m_iOctreeDepth = 2;

            m_LocalPlayers = new List<LocalPlayer>( );

            m_UIManager = new UIManager( );

            // create bloom post process compoment
            m_BloomComponent = new BloomComponent(Game);
            // Starts with the first preset; SetBloomSettings can replace it later.
            m_BloomComponent.Settings = BloomSettings.PresetSettings[0];
            Game.Components.Add(m_BloomComponent);
            m_BloomComponent.Initialize();
        }

        /// <summary>
        /// Wakes the game thread with the quit flag set and waits until it has ended, then closes
        /// both events. A second call does nothing.
        /// </summary>
        public void Shutdown( )
        {
            if (m_GameThread != null)
            {
                // The flag is set before the start event, so the woken game thread sees it and
                // leaves its loop instead of running another update.
                m_bQuitGameThread = true;
                m_GameThreadStart.Set( );
                // Blocks until GameThreadRun returns; clearing the field makes a later Tick start
                // a fresh thread.
                m_GameThread.Join( );
                m_GameThread = null;
            }

            if (m_GameThreadEnd != null)
            {
                m_GameThreadEnd.Close( );
            }
            if (m_GameThreadStart != null)
            {
                m_GameThreadStart.Close( );
            }
        }

        public TextureResource GetTexture( Name resourceName )
        {
            TextureResource tex = null;

            // One lock on the engine serializes every cache Get and Release.
            lock (this)
            {
                if (m_TextureResources.TryGetValue( resourceName.Id, out tex ))
                {
                    // Cache hit: the caller shares the existing wrapper and takes one more
                    // reference.
                    tex.AddRef( );
                }
                else
                {
                    string resource = resourceName.GetNameString( );
                    try
                    {
                        // The content manager returns its own cached instance for an asset name it
                        // has already loaded.
                        Texture texture = Content.Load<Texture>( resource );
                        if (texture != null)
                        {
                            tex = new TextureResource( texture );
                            tex.SetResourceName( resourceName );

                            // Cached only after a successful load.
                            m_TextureResources.Add( resourceName.Id, tex );
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed load is logged and returns null. Nothing is cached, so the next
                        // request tries the load again.
                        Console.WriteLine( "ERROR: Failed loading texture: " + resource );
                    }
                }
            }

            return tex;
        }

        public Material GetMaterial( Name resourceName )
        {
            Material material = null;

            lock (this)
            {
                if (m_MaterialResources.TryGetValue( resourceName.Id, out material ))
                {
                    // Same counting as GetTexture: a hit adds a reference, and the first load
                    // caches the shared instance.
                    material.AddRef( );
                }
                else
                {
                    string resource = resourceName.GetNameString( );
                    // There is no catch here, so a load failure propagates to the caller; the lock
                    // is released as the exception leaves the lock block.
                    material = Content.Load<Material>( resource );
                    if (material != null)
                    {
                        material.SetResourceName( resourceName );
                        // Init runs only on the first load, not on cache hits.
                        material.Init( );

                        m_MaterialResources.Add( resourceName.Id, material );

                        if (material.IsTickable)
                        {
                            // Tickable materials are registered so Render ticks them every frame.
                            m_TickableMaterials.Add( material );
                        }
                    }
                }
            }

            return material;
        }

        public Material GetMaterialInstance( Material parent )
        {
            Material material = null;

            lock (this)
            {
                // Each call returns a new clone that is not reference-counted and not in
                // m_MaterialResources; it is freed with ReleaseMaterialInstance.
                material = parent.Clone( );
                if (material != null)
                {
                    m_MaterialInstances.Add( material );

                    if (material.IsTickable)
                    {
                        // A tickable clone is ticked separately from its parent.
                        m_TickableMaterials.Add( material );
                    }
                }
            }

            return material;
        }

        public StaticMesh GetStaticMesh( Name resourceName )
        {
            StaticMesh mesh = null;

            lock (this)
            {
                if (m_StaticMeshResources.TryGetValue( resourceName.Id, out mesh ))
                {
                    mesh.AddRef( );
                }
                else
                {
                    string resource = resourceName.GetNameString();
                    mesh = Content.Load<StaticMesh>(resource);
                    // The mesh is cached under its id before the collision lookup, so a missing
                    // collision asset does not stop the mesh from being used.
                    mesh.SetResourceName(resourceName);

                    m_StaticMeshResources.Add(resourceName.Id, mesh);

                    try
                    {
                        // The collision asset name is the mesh name plus "_collision", e.g.
                        // "Meshes/Rock" becomes "Meshes/Rock_collision". If that load throws, the
                        // mesh keeps no collision model.
                        CollisionModel collisionModel = Content.Load<CollisionModel>(resource + "_collision");
                        if (collisionModel != null)
                        {
                            mesh.SetCollisionModel(collisionModel);
                        }
                    }
                    catch (Exception e)
                    {

                    }

                }
            }

            return mesh;
        }

        public SkeletalMesh GetSkeletalMesh( Name resourceName )
        {
            SkeletalMesh mesh = null;

            lock (this)
            {
                if (m_SkeletalMeshResources.TryGetValue( resourceName.Id, out mesh ))
                {
                    mesh.AddRef( );
                }
                else
                {
                    string resource = resourceName.GetNameString( );
                    // Skeletal meshes are wrapped around a loaded Model; the wrapper is what gets
                    // cached and counted.
                    Model model = Content.Load<Model>( resource );
                    if (model != null)
                    {
                        mesh = new SkeletalMesh( model );
                        mesh.SetResourceName( resourceName );

                        m_SkeletalMeshResources.Add( resourceName.Id, mesh );
                    }
                }
            }

            return mesh;
        }

        public AnimationSet GetAnimationSet(Name resourceName)
        {
            AnimationSet animSet = null;

            lock (this)
            {
                if (m_AnimSetResources.TryGetValue(resourceName.Id, out animSet))
                {
                    animSet.AddRef();
                }
                else
                {
                    string resource = resourceName.GetNameString();
                    // The asset is a dictionary of clips keyed by name, wrapped in one
                    // AnimationSet per resource name.
                    Dictionary<string, AnimationClip> animations = Content.Load<Dictionary<string, AnimationClip>>(resource);
                    if (animations != null)
                    {
                        animSet = new AnimationSet( animations );
                        animSet.SetResourceName(resourceName);

                        m_AnimSetResources.Add(resourceName.Id, animSet);
                    }
                }
            }

            return animSet;
        }

        public void ReleaseTexture( TextureResource texture )
        {
            TextureResource tex = null;

            lock (this)
            {
                // Looked up by the object's resource id, so releasing an object whose id is not
                // cached does nothing.
                if (m_TextureResources.TryGetValue( texture.ResourceName.Id, out tex ))
                {
                    int refCount = tex.ReleaseRef( );
                    // At zero or below, the entry is removed before disposal, so a later
                    // GetTexture loads a new instance.
                    if (refCount <= 0)
                    {
                        m_TextureResources.Remove( tex.ResourceName.Id );
                        tex.Dispose( );
                    }
                }
            }
        }

        public void ReleaseMaterial( Material material )
        {
            Material mat = null;

            lock (this)
            {
                if (m_MaterialResources.TryGetValue( material.ResourceName.Id, out mat ))
                {
                    int refCount = mat.ReleaseRef( );
                    if (refCount <= 0)
                    {
                        // Removed from the tick list before disposal so Render never ticks a
                        // disposed material. Clones made from it stay registered.
                        m_TickableMaterials.Remove( mat );
                        m_MaterialResources.Remove( mat.ResourceName.Id );
                        mat.Dispose( );
                        // The content manager would hand the disposed material back on the next Get.
                        Content.UnloadAsset( mat.ResourceName.GetNameString( ) );
                    }
                }
            }
        }

        public void ReleaseMaterialInstance(Material instance)
        {
            lock (this)
            {
                // Instances are not counted: one call removes the clone from both lists and
                // disposes it at once. It is disposed even if neither list held it.
                m_TickableMaterials.Remove(instance);
                m_MaterialInstances.Remove(instance);
                instance.Dispose();
            }
        }

        public void ReleaseStaticMesh( StaticMesh mesh )
        {
            StaticMesh findMesh = null;

            lock (this)
            {
                if (m_StaticMeshResources.TryGetValue( mesh.ResourceName.Id, out findMesh ))
                {
                    int refCount = findMesh.ReleaseRef( );
                    if (refCount <= 0)
                    {
                        m_StaticMeshResources.Remove( mesh.ResourceName.Id );
                        findMesh.Dispose( );
                        // The content manager would hand the emptied mesh back on the next Get.
                        Content.UnloadAsset( mesh.ResourceName.GetNameString( ) );
                        // The collision asset is unloaded under the same derived name
                        // GetStaticMesh used to load it.
                        Content.UnloadAsset( mesh.ResourceName.GetNameString( ) + "_collision" );
                    }
                }
            }
        }

        public void ReleaseSkeletalMesh( SkeletalMesh mesh )
        {
            SkeletalMesh findMesh = null;

            lock (this)
            {
                if (m_SkeletalMeshResources.TryGetValue( mesh.ResourceName.Id, out findMesh ))
                {
                    int refCount = findMesh.ReleaseRef( );
                    if (refCount <= 0)
                    {
                        m_SkeletalMeshResources.Remove( mesh.ResourceName.Id );
                        findMesh.Dispose( );
                        // Dispose cleared the model's material tags, so the next Get loads it anew.
                        Content.UnloadAsset( mesh.ResourceName.GetNameString( ) );
                    }
                }
            }
        }

        public void ReleaseAnimationSet(AnimationSet set)
        {
            AnimationSet findSet = null;

            lock (this)
            {
                if (m_AnimSetResources.TryGetValue(set.ResourceName.Id, out findSet))
                {
                    int refCount = findSet.ReleaseRef();
                    if (refCount <= 0)
                    {
                        // Like ReleaseTexture, the entry is removed from the cache and disposed,
                        // with no content manager unload.
                        m_AnimSetResources.Remove(findSet.ResourceName.Id);
                        findSet.Dispose();
                    }
                }
            }
        }

        public World CreateWorld( )
        {
            // One id links the World to its WorldProxy; StartFrame and GameUpdate find the proxy
            // with world.Id.
            int id = GetRenderProxyId( );

            // The new world is registered with no lock taken.
            World world = new World( id );
            m_Worlds.Add( world );

            WorldProxy worldProxy = new WorldProxy( id );
            m_WorldProxies.Add( id, worldProxy );

            return world;
        }

        public View CreateView( Rectangle bounds )
        {
            // The view and its proxy share the id and start with the same bounds.
            int id = GetRenderProxyId( );

            View view = new View( id, bounds );
            m_Views.Add( view );

            ViewProxy viewProxy = new ViewProxy( id, bounds );
            m_ViewProxies.Add( id, viewProxy );

            return view;
        }

        public void MainThreadUpdate( float fDeltaTime )
        {
            bool bDoUpdates = true;
            if (bDoUpdates)
            {
                // Input is polled on the calling thread; each local player reads its own gamepad
                // by PlayerIndex and gets the shared keyboard state.
                KeyboardState = Keyboard.GetState( );
                foreach(LocalPlayer player in LocalPlayers)
                {
                    GamePadState gamePadState = GamePad.GetState( player.PlayerIndex );
                    player.UpdatePlayerInput( fDeltaTime, ref KeyboardState, ref gamePadState );
                }
            }
        }

        public void Tick( float fDeltaTime, float fRealDeltaTime )
        {
            m_bInAsyncTick = true;

            // In multithreaded mode StartFrame signals the game thread, so GameUpdate runs while
            // this thread drains commands and renders.
            StartFrame( fDeltaTime, fRealDeltaTime );

            if (m_bRenderMultithread)
            {
                if (m_GameThread == null)
                {
                    // On the first Tick the start event is set before the thread exists. An
                    // auto-reset event stays signaled until waited on, so that thread still runs
                    // the first update.
                    StartGameThread();
                }

                ProcessRenderCommands( );
                Render( );
            }
            else
            {
                // Single-threaded: the update runs inline. AddRenderCommand executes commands at
                // once in this mode, so the buffer drained next holds nothing added through it.
                GameUpdate( fDeltaTime, fRealDeltaTime );

                ProcessRenderCommands( );
                Render( );
            }
        }

        public int GetRenderProxyId( )
        {
            // Pre-increment: the first id is 1, then 2, 3 and so on.
            return ++m_LastRenderProxyId;
        }

        public void Synchronize( )
        {
            if (m_bRenderMultithread)
            {
                if (m_bIsLoading)
                {
                    // ensure we are rendeing to back buffer
                    Device.SetRenderTarget(null);
                    // Drawing the loading screen needs the back buffer and the full-device
                    // viewport, whatever target the last view left set.
                    Device.Viewport = DefaultViewport;

                    // start rendering loading screen
                    m_UIManager.StartLoading();

                    // wait for game thread while we render loading screen and present back buffer
                    while (!WaitForGameThread(500))
                    {
                        // Each timed-out 500 ms wait draws and presents one more loading frame, so
                        // the screen keeps updating during a long load.
                        m_UIManager.RenderLoadingScreen();
                        Device.Present();
                    }

                    // After the load, RenderUI keeps drawing the loading screen for 5 more
                    // Synchronize calls before ending it.
                    m_iPostLoadRenderLoadingScreenTicks = 5;
                }
                else
                {
                    // wait for game thread to be done
                    WaitForGameThread(Timeout.Infinite);
                }
            }

            m_bInAsyncTick = false;

            RenderUI();

            // do post load operations
            foreach(World world in m_PostLoad)
            {
                // Runs on this thread after the game thread has finished its update, so PostLoad
                // never overlaps GameUpdate.
                world.PostLoad();
            }
            m_PostLoad.Clear();

            // delete views that are pending
            for (int i = 0; i < m_Views.Count; )
            {
                // The index advances only when nothing was removed. For example, [A pending, B
                // pending, C] removes A, then B (now at 0), and keeps C.
                if (m_Views[i].PendingDelete)
                {
                    m_ViewProxies.Remove(m_Views[i].Id);
                    m_Views.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }

            // Cleared after the loading branch has been taken; GameUpdate sets it again if another
            // world asks to load.
            m_bIsLoading = false;
        }

        /// <summary>
        /// Waits up to iTimeout ms (Timeout.Infinite: without end) for the game thread to end its
        /// frame. Meanwhile it runs the device work the game thread queued for this thread:
        /// MonoGame creates GPU resources on the thread that owns the device, where XNA let the
        /// game thread create them, so the game thread's loads wait for this.
        /// </summary>
        private bool WaitForGameThread(int iTimeout)
        {
            // Polls the end event in 1 ms waits and runs the queued device work between waits. A
            // successful WaitOne also resets the auto-reset event.
            int iStart = Environment.TickCount;
            while (!m_GameThreadEnd.WaitOne(1))
            {
                m_RunDeviceThreadWork();
                // With a 500 ms timeout starting at tick 1000, the call returns false once
                // TickCount reaches 1500. Integer subtraction keeps the elapsed time correct
                // across a TickCount wrap.
                if (iTimeout != Timeout.Infinite && Environment.TickCount - iStart >= iTimeout)
                {
                    return false;
                }
            }
            return true;
        }

        public void AddRenderCommand( SRenderCommand command )
        {
            if (m_bDisableRenderCommandBuffer == false)
            {
                if (m_bRenderMultithread)
                {
                    // Multithreaded: buffered now and executed by ProcessRenderCommands on a later
                    // Tick.
                    m_RenderCommandBuffer.AddCommand( command );
                }
                else
                {
                    // Single-threaded: executed immediately against whichever world proxy is
                    // current.
                    RenderCommand.Execute( m_CurrentWorldProxy, command );
                }
            }
        }

        public void SetRenderCommandBufferEnabled( bool bEnabled )
        {
            m_bDisableRenderCommandBuffer = !bEnabled;
        }

        public ViewProxy GetViewProxy( int id )
        {
            // Unknown ids return null, while GetWorldProxy and SetCurrentWorldProxy throw
            // KeyNotFoundException for an id that is not registered.
            ViewProxy viewProxy = null;

            if (m_ViewProxies.ContainsKey( id ) == true)
            {
                viewProxy = m_ViewProxies[id];
            }

            return viewProxy;
        }

        public WorldProxy GetWorldProxy( int id )
        {
            return m_WorldProxies[id];
        }

        public void SetCurrentWorldProxy( int id )
        {
            m_CurrentWorldProxy = m_WorldProxies[id];
        }

        public void ShowDebugMenu( Type DebugMenuClass )
        {
            m_UIManager.OpenScreen( DebugMenuClass );
        }

        /// <summary>
        /// Ids count per type starting at 1: the first Foo gets 1 and the second gets 2, while a
        /// different type starts again at 1. No lock is taken.
        /// </summary>
        public int GetActorId( Type ActorType )
        {
            int id = 0;

            if (m_ActorIds.ContainsKey( ActorType ) == true)
            {
                id = m_ActorIds[ActorType] + 1;
            }
            else
            {
                id = 1;
            }

            m_ActorIds[ActorType] = id;

            return id;
        }

        public Type GetActorType( string actorClass )
        {
            // Linear scan over every type of every module; the first case-insensitive FullName
            // match wins, searching the engine's own assembly first.
            foreach (Assembly assembly in m_Assemblies)
            {
                Module[] modules = assembly.GetModules();
                foreach (Module module in modules)
                {
                    Type[] types = module.GetTypes();
                    foreach (Type type in types)
                    {
                        // FullName includes the namespace, and nested types appear as Outer+Inner,
                        // so actorClass must be given in that form.
                        if (String.Compare(type.FullName, actorClass, StringComparison.InvariantCultureIgnoreCase) == 0)
                            return type;
                    }
                }
            }

            // No match in any listed assembly yields null.
            return null;
        }

        public void SetBloomEnabled( bool bEnabled )
        {
            // Toggles the component's Visible flag; Render still calls BeginDraw whenever the
            // component exists.
            m_BloomComponent.Visible = bEnabled;
        }

        public void SetBloomSettings( BloomSettings settings )
        {
            m_BloomComponent.Settings = settings;
        }

        // Private

        private void StartFrame( float fDeltaTime, float fRealDeltaTime )
        {
            // Stored before the start event is set, so the game thread reads this frame's values.
            m_fDeltaTime = fDeltaTime;
            m_fRealDeltaTime = fRealDeltaTime;

            m_CurrentWorldProxy = null;
            
            // Swapped while the game thread is idle, before it is woken at the end of this method.
            m_RenderCommandBuffer.SwapBuffers( );

            foreach (View view in m_Views)
            {
                ViewProxy viewProxy = m_ViewProxies[view.Id];

                // The proxy's drawer from the last render is flushed and handed back to the view
                // to fill. The view's filled drawer goes to the proxy to draw.
                DebugDrawer debugDrawer = viewProxy.DebugDrawer;
                if (debugDrawer != null)
                {
                    debugDrawer.Flush( );
                }

                viewProxy.DebugDrawer = view.DebugDrawer;
                view.DebugDrawer = debugDrawer;
            }

            foreach (World world in m_Worlds)
            {
                WorldProxy worldProxy = m_WorldProxies[world.Id];

                DebugDrawer debugDrawer = worldProxy.DebugDrawer;
                // World proxies trade their debug drawer, avatar buffer and skeletal-mesh buffer
                // with the world in the same way, then AllBuffersSwapped is called on the proxy.
                Dictionary<int, AvatarBufferData> avatarBuffer = worldProxy.AvatarBuffer;
                Dictionary<int, SkeletalMeshBufferData> skeletalMeshBuffer = worldProxy.SkeletalMeshBuffer;
                if (debugDrawer != null)
                {
                    debugDrawer.Flush( );
                }

                worldProxy.DebugDrawer = world.DebugDrawer;
                worldProxy.SetAvatarBuffer( world.AvatarBuffer );
                worldProxy.SetSkeletalMeshBuffer( world.SkeletalMeshBuffer );
                worldProxy.AllBuffersSwapped( );

                world.DebugDrawer = debugDrawer;
                world.SetAvatarBuffer( avatarBuffer );
                world.SetSkeletalMeshBuffer( skeletalMeshBuffer );
            }

            if (m_bRenderMultithread)
            {
                // Set last, so the game thread only starts after every buffer has been exchanged.
                m_GameThreadStart.Set( );
            }
        }

        private void SubmitGame( )
        {
            // Makes the game thread's writes from GameUpdate visible before the end event releases
            // Synchronize.
            Thread.MemoryBarrier( );

            // we're done
            m_GameThreadEnd.Set( );
        }

        private void GameUpdate( float fDeltaTime, float fRealDeltaTime )
        {
            foreach (World world in m_Worlds)
            {
                // Also exposed through CurrentWorld while that world updates.
                m_CurrentWorld = world;
                
                if (world.LoadResquested)
                {
                    // set is loading flag
                    m_bIsLoading = true;

                    // close down any world screens
                    m_UIManager.CloseWorldcreens(world);

                    // load world
                    m_PostLoad.Add(world);
                }

                // Queued before the world updates, so the commands this world's update adds are
                // executed against its proxy.
                SRenderCommand command = new SRenderCommand();
                command.CommandType = ERenderCommand.SetCurrentWorld;
                command.Id = world.Id;
                AddRenderCommand(command);

                m_CurrentWorld.Update(fDeltaTime);
                // UI is updated per world with the real delta time, not the game delta.
                m_UIManager.Update(m_CurrentWorld, fRealDeltaTime);
            }

            foreach (View view in m_Views)
            {              
                // Views update after every world has updated. A view whose world asked to load is
                // told so that it can react.
                view.UpdateTransform( );
                
                // relay load request
                if (view.World != null && view.World.LoadResquested)
                {
                    view.OnWorldLoadRequested();
                }
            }
        }

        private void ProcessRenderCommands( )
        {
            // Executes commands in the order they were added, then empties the list.
            List<SRenderCommand> renderCommands = m_RenderCommandBuffer.RenderCommands;

            foreach (SRenderCommand command in renderCommands)
            {
                RenderCommand.Execute( m_CurrentWorldProxy, command );
            }

            m_RenderCommandBuffer.ClearRenderCommands( );
        }

        private void Render( )
        {
            foreach (Material material in m_TickableMaterials)
            {
                // Materials tick with the game delta time StartFrame stored.
                material.Tick( m_fDeltaTime );
            }

            foreach (WorldProxy worldProxy in m_WorldProxies.Values)
            {
                worldProxy.Update( );
            }

            if (m_BloomComponent != null)
            {
                // Called before the clear, so the clear and the view rendering that follows apply
                // to whatever target BeginDraw sets.
                m_BloomComponent.BeginDraw();
            }

            // Clears color to ClearColor, depth to 1.0 (the far plane) and stencil to 0.
            m_Device.Clear( ClearOptions.Target | ClearOptions.DepthBuffer, ClearColor, 1.0f, 0  );

            foreach (ViewProxy view in m_ViewProxies.Values)
            {
                view.Render( );
            }

            foreach (WorldProxy worldProxy in m_WorldProxies.Values)
            {
                if (worldProxy.DebugDrawer != null)
                {
                    // Each world's debug drawer is flushed once, after every view has rendered.
                    worldProxy.DebugDrawer.Flush( );
                }
            }
        }

        internal void SetOpaqueRenderState( )
        {
            // Sets rasterizer, depth and blend state together; XNA's CullCounterClockwise removes
            // triangles wound counter-clockwise on screen.
            m_Device.RasterizerState = RasterizerState.CullCounterClockwise;
            m_Device.DepthStencilState = m_OpaqueDepthState;
            m_Device.BlendState = BlendState.Opaque;
        }

        internal void SetAlphaBlendRenderState( )
        {
            // Leaves the rasterizer state as the previous call set it.
            m_Device.DepthStencilState = m_AlphaBlendDepthState;
            m_Device.BlendState = BlendState.AlphaBlend;
        }

        private void RenderUI( )
        {
            // m_Views is passed by reference.
            m_UIManager.Render( ref m_Views );

            if (m_iPostLoadRenderLoadingScreenTicks > 0)
            {
                m_UIManager.RenderLoadingScreen();
                // Counts down from the 5 set in Synchronize: the fifth call draws the last loading
                // frame and then calls EndLoading.
                --m_iPostLoadRenderLoadingScreenTicks;
                if (m_iPostLoadRenderLoadingScreenTicks <= 0)
                {
                    m_UIManager.EndLoading();
                }
            }
        }

        /// <summary>
        /// Body of the game thread. Each pass waits for StartFrame to signal, runs one GameUpdate
        /// with the delta times StartFrame stored, then signals Synchronize through SubmitGame. The
        /// loop ends only when Shutdown sets the quit flag and the start event; an update still
        /// running when Shutdown is called finishes first.
        /// </summary>
        private void GameThreadRun( )
        {
            Thread thread = Thread.CurrentThread;
            thread.SetProcessorAffinity( 5 );

            while (true)
            {
                m_GameThreadStart.WaitOne( );

                // Checked right after waking, so the wake from Shutdown ends the loop without
                // running another update.
                if (m_bQuitGameThread)
                    break;

                // Pairs with the barrier in SubmitGame, so this thread sees what StartFrame wrote
                // before signaling.
                Thread.MemoryBarrier( );

                GameUpdate( m_fDeltaTime, m_fRealDeltaTime );

                SubmitGame( );
            }
        }

        private void StartGameThread( )
        {
            ThreadStart threadStart = new ThreadStart( GameThreadRun );
            // Created as a foreground thread, so the process keeps running until Shutdown ends it.
            m_GameThread = new Thread( threadStart );
            m_GameThread.Start( );
        }

        private void SetOctreeEnabled( bool bEnabled )
        {
            m_bOctreeEnabled = bEnabled;
            // Pushes only the enabled flag to each existing world proxy.
            foreach (WorldProxy worldProxy in m_WorldProxies.Values)
            {
                worldProxy.SetOctreeEnabled( m_bOctreeEnabled );
            }
        }

        private void DestroyPendingDeleteViews( )
        {

        }

        private void DrawStats( )
        {

        }

        private void DrawStatText( int x, int y, string text, Color color )
        {
            // The text is drawn twice: in black one pixel down and right, then in the given color
            // on top, giving a drop shadow. m_SpriteBatch must be between Begin and End.
            m_SpriteBatch.DrawString( DefaultFont, text, new Vector2( x + 1, y + 1 ), Color.Black );
            m_SpriteBatch.DrawString( DefaultFont, text, new Vector2( x, y ), color );
        }

        /// <summary>
        /// Countdown of loading-screen frames still to draw after a load; zero means none.
        /// </summary>
        protected int m_iPostLoadRenderLoadingScreenTicks;
        protected DepthStencilState m_OpaqueDepthState;
        protected DepthStencilState m_AlphaBlendDepthState;
        /// <summary>
        /// Fixed at construction; it chooses between the game-thread path and the inline path in
        /// Tick, Synchronize and AddRenderCommand.
        /// </summary>
        protected bool m_bRenderMultithread;
        /// <summary>
        /// Set by GameUpdate when a world asks to load and read by Synchronize on the calling
        /// thread, hence volatile.
        /// </summary>
        protected volatile bool m_bIsLoading;
        /// <summary>
        /// Start is set by StartFrame and Shutdown; end is set by SubmitGame after each update.
        /// Both exist only in multithreaded mode.
        /// </summary>
        protected AutoResetEvent m_GameThreadStart;
        protected AutoResetEvent m_GameThreadEnd;
        /// <summary>MonoGame's internal Threading.Run: runs the work queued for the device's thread.</summary>
        private static readonly Action m_RunDeviceThreadWork = (Action)Delegate.CreateDelegate(typeof(Action),
            typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.NonPublic));
        /// <summary>
        /// Null until the first multithreaded Tick and after Shutdown. If the framework assembly
        /// lacks the internal type or method resolved above, the static initializer throws and
        /// Engine cannot be used.
        /// </summary>
        protected Thread m_GameThread;
        /// <summary>
        /// Read by the game thread after it wakes, so it is volatile.
        /// </summary>
        protected volatile bool m_bQuitGameThread;

        protected List<World> m_Worlds;
        /// <summary>
        /// Filled by GameUpdate and drained by Synchronize each frame.
        /// </summary>
        protected List<World> m_PostLoad;

        protected List<View> m_Views;

        /// <summary>
        /// Keyed by the same proxy ids as the World objects in m_Worlds.
        /// </summary>
        protected Dictionary<int, WorldProxy> m_WorldProxies;

        /// <summary>
        /// Keyed by view id; Synchronize removes a view's entry when the view is pending deletion.
        /// </summary>
        protected Dictionary<int, ViewProxy> m_ViewProxies;

        protected DefaultUnlitShader m_DefaultUnlitShader;
        protected DefaultLambertShader m_DefaultLambertShader;
        protected CubeMapLambertShader m_CubeMapLambertShader;
        protected MaterialDefault m_DefaultMaterial;
        protected Texture m_DefaultDiffuseTexture;
        protected Texture2D m_WhiteTexture;
        protected TextureResource m_WhiteTextureResource;

        /// <summary>
        /// Caches keyed by Name.Id; each entry carries its own reference count through AddRef and
        /// ReleaseRef.
        /// </summary>
        protected Dictionary<int, TextureResource> m_TextureResources;
        protected Dictionary<int, Material> m_MaterialResources;
        protected List<Material> m_TickableMaterials;
        /// <summary>
        /// Clones from GetMaterialInstance, kept apart from the shared cache because they are not
        /// counted.
        /// </summary>
        protected List<Material> m_MaterialInstances;

        protected Dictionary<int, StaticMesh> m_StaticMeshResources;
        protected Dictionary<int, SkeletalMesh> m_SkeletalMeshResources;

        protected Dictionary<int, AnimationSet> m_AnimSetResources;

        /// <summary>
        /// The device viewport captured by the constructor.
        /// </summary>
        public Viewport DefaultViewport;
    }
}
