/*
 * Owns the actors of a loaded map and steps them every frame. Map loads and actor additions are
 * deferred: RequestLoad and AddActor only record the request, and Update applies them at its start
 * by clearing and rebuilding the world from scene content and then adding queued actors. Update
 * then sends changed ambient light and fog to the renderer as commands tagged with the world id.
 * It ticks GameInfo and the actors, steps physics, syncs rigid bodies, checks dirty actors against
 * volumes, animates skeletal meshes, and finally removes and disposes actors flagged DeleteMe.
 * Avatar and skeletal mesh pose buffers, keyed by id, are kept alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;


namespace Veldetor.Engine
{
    /// <summary>
    /// Describes the game world and actors contained in the map.
    /// </summary>
    public class World
    {
        #region Members

		/// <summary>
		/// Sent with every render command for this world; -1 makes the light and fog updates send
		/// nothing.
		/// </summary>
		protected int m_proxyId;

        /// <summary>
        /// Set by RequestLoad and cleared only by PostLoad. While it is set, every Update calls
        /// ProcessLoad, GameInfo is not ticked, and further RequestLoad calls are refused.
        /// </summary>
        protected bool m_bLoadRequested;
        protected string m_RequestedMap;
        protected Type m_RequestedGameInfo;

        protected Color m_AmbientLight;
        /// <summary>
        /// Dirty flags: the setters raise them only on a real change, so Update sends at most one
        /// command per frame for each.
        /// </summary>
        protected bool m_bAmbientLightUpdated;

        protected Color m_FogColor;
        protected Vector2 m_FogRange;
        protected bool m_bFogUpdated;

        protected List<Actor> m_WorldActors;
        /// <summary>
        /// Actors queued by AddActor; they move into m_WorldActors at the start of the next Update.
        /// </summary>
        protected List<Actor> m_PendingAddActors;

        /// <summary>
        /// Filled by AddActorToDirtyList and emptied each Update after the transform and volume
        /// passes; entries are not deduplicated, so a repeated actor is processed again.
        /// </summary>
        protected List<Actor> m_ActorDirtyList;
        protected List<VolumeComponent> m_VolumeList;

        protected List<SkeletalMeshComponent> m_SkeletalMeshesList;
        /// <summary>
        /// Per-frame scratch list of rigid body actors, collected in the actor loop and cleared
        /// after syncing.
        /// </summary>
        protected List<Actor> m_RigidBodyActors;

        protected PhysicWorld m_PhysicWorld;
        protected DebugDrawer m_DebugDrawer;
        protected GameInfo m_GameInfo;

        /// <summary>
        /// Null until first set; each buffer is either replaced whole by its Set...Buffer method or
        /// filled entry by entry by the Set... methods.
        /// </summary>
        protected Dictionary<int, AvatarBufferData> m_AvatarBuffer;
        protected Dictionary<int, SkeletalMeshBufferData> m_SkeletalMeshBuffer;

        /// <summary>
        /// Called from PostLoad once the requested map is in place.
        /// </summary>
        protected OnWorldLoadedDelegate m_WorldLoadedDelegate;
        
        #endregion

        #region Properties

        /// <summary>
        /// Gets the unique id assigned to the world
        /// </summary>
        public int Id
        {
            get { return m_proxyId; }
        }

        /// <summary>
        /// Gets/Sets the ambiant light color.
        /// </summary>
        public Color AmbientLight
        {
            get { return m_AmbientLight; }
            set
            {
                // Example: assigning the same color again leaves the flag alone, so no render
                // command is sent.
                if (value != m_AmbientLight)
                {
                    m_AmbientLight = value;
                    m_bAmbientLightUpdated = true;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the scene fog color
        /// </summary>
        public Color FogColor
        {
            get { return m_FogColor; }
            set
            {
                if (value != m_FogColor)
                {
                    m_FogColor = value;
                    m_bFogUpdated = true;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the scene fog range,
        /// X is the minimum distance where fog begins.
        /// Y is the maximum distance where objects are fully hidden.
        /// Color is interpolated between those values.
        /// </summary>
        public Vector2 FogRange
        {
            get { return m_FogRange; }
            set
            {
                if (value != m_FogRange)
                {
                    m_FogRange = value;
                    m_bFogUpdated = true;
                }
            }
        }

        /// <summary>
        /// Gets world actors list.
        /// </summary>
        public List<Actor> Actors
        {
            // The live list; actors added through AddActor appear here only after the next Update.
            get { return m_WorldActors; }
        }

        /// <summary>
        /// Gets the world associated Physic Scene.
        /// </summary>
        public PhysicWorld PhysicWorld
        {
            get { return m_PhysicWorld; }
        }

        /// <summary>
        /// Gets/Sets Debug Drawer
        /// Set null to disable.
        /// </summary>
        public DebugDrawer DebugDrawer
        {
            get { return m_DebugDrawer; }
            set { m_DebugDrawer = value; }
        }

        /// <summary>
        /// Gets the world path.
        /// </summary>
        public string WorldPath
        {
            get;
            set;
        }

        /// <summary>
        /// GameInfo associated with the world.
        /// </summary>
        public GameInfo GameInfo
        {
            get { return m_GameInfo; }
        }

        /// <summary>
        /// Returns true if RequestLoad was last called,
        /// It's safe to make any change, The world will be loaded on next Update.
        /// </summary>
        public bool LoadResquested
        {
            get { return m_bLoadRequested; }
        }

        public Dictionary<int, AvatarBufferData> AvatarBuffer
        {
            get { return m_AvatarBuffer; }
        }

        public Dictionary<int, SkeletalMeshBufferData> SkeletalMeshBuffer
        {
            get { return m_SkeletalMeshBuffer; }
        }

        #endregion

        #region Methods.

        /// <summary>
        /// Create World object.
        /// </summary>
        /// <param name="proxyId">Unique id</param>
        public World(int proxyId)
        {
            // The physics world exists from construction; Clear replaces it on each load.
            m_proxyId = proxyId;
            m_WorldActors = new List<Actor>();
            m_PendingAddActors = new List<Actor>();
            m_ActorDirtyList = new List<Actor>();
            m_VolumeList = new List<VolumeComponent>();
            m_SkeletalMeshesList = new List<SkeletalMeshComponent>();
            m_RigidBodyActors = new List<Actor>();
            m_PhysicWorld = new PhysicWorld();
        }

        /// <summary>
        /// Request to load another map, On next Update
        /// LoadWorldDelegate will be called after map loading is complete, then it can be restored to null
        /// to not loop on level loading.
        /// </summary>
        /// <param name="requestedMap"></param>
        /// <param name="GameInfoClass"></param>
        /// <returns>Returns true if request has been accepted, false if load request is already in progress.</returns>
        public bool RequestLoad(string requestedMap, Type GameInfoClass, OnWorldLoadedDelegate WorldLoadedDelegate)
        {
            // Only one request is held at a time; until PostLoad clears the flag, later calls
            // return false and keep the earlier map, GameInfo type and delegate.
            if (!m_bLoadRequested)
            {
                m_bLoadRequested = true;
                m_RequestedMap = requestedMap;
                m_RequestedGameInfo = GameInfoClass;
                m_WorldLoadedDelegate = WorldLoadedDelegate;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Ask to add an actor to the world, Actor will be added in next update call.
        /// </summary>
        /// <param name="actor"></param>
        public void AddActor(Actor actor)
        {
            if (actor != null)
            {
                // Null is ignored, and so is an actor already live or already queued, so adding it
                // twice does not duplicate it.
                if (m_WorldActors.IndexOf(actor) == -1 && m_PendingAddActors.IndexOf(actor) == -1)
                {
                    m_PendingAddActors.Add(actor);
                }
            }
        }

        /// <summary>
        /// Update the world each frame
        /// </summary>
        /// <param name="fDeltaTime">Time in seconds beetween 2 update calls.</param>
        public void Update(float fDeltaTime)
        {
            if (m_bLoadRequested)
            {
                // The load runs before the pending pass, so actors created by the load join the
                // world in this same Update.
                ProcessLoad();
            }
                                    
            // Deletions are collected and applied after the loop, because removing from
            // m_WorldActors during its foreach would throw.
            List<Actor> ActorToDelete = new List<Actor>();

            // The indexed loop re-reads Count on each pass, so an actor queued by AddActor during
            // another actor's AddedToWorld is also added this frame.
            for (int i = 0; i < m_PendingAddActors.Count; i++)
            {
                if (m_PendingAddActors[i] != null)
                {
                    AddpendingActor(m_PendingAddActors[i]);
                }
            }

            m_PendingAddActors.Clear();

            // Update scene lights.
            if (m_bAmbientLightUpdated)
            {
                AmbientLightUpdated();
                m_bAmbientLightUpdated = false;
            }

            // Update scene fog properties.
            if (m_bFogUpdated)
            {
                FogUpdated();
                m_bFogUpdated = false;
            }

            // Made current before any GameInfo or actor code runs this frame.
            m_PhysicWorld.MakeCurrent();

            // Update GameInfo
            if (m_GameInfo != null && m_bLoadRequested == false)
                m_GameInfo.Update(fDeltaTime);

            // Update all non static actors
            foreach (Actor actor in m_WorldActors)
            {
                // Static actors skip Update but are still checked for DeleteMe and rigid body
                // syncing.
                if (!actor.IsStatic)
                {
                    actor.Update(fDeltaTime);
                }

                // An actor marked for deletion is not synced to physics in its last frame.
                if (actor.DeleteMe)
                {
                    ActorToDelete.Add(actor);
                }
                else if (actor.RigidBodyPhysics)
                {
                    m_RigidBodyActors.Add(actor);
                }
            }

            // Update Physic
            m_PhysicWorld.Update(fDeltaTime);

            // Update rigid body actors.
            foreach (Actor actor in m_RigidBodyActors)
            {
                // Runs after the physics step, so actors take the new simulated state.
                actor.SyncActorToRigidBody();
            }

            m_RigidBodyActors.Capacity = Math.Max(m_RigidBodyActors.Capacity, m_RigidBodyActors.Count);
            // Clear keeps the allocated capacity, so the list is reused next frame without growing
            // again.
            m_RigidBodyActors.Clear();

            // Notify all actors that have moved before any volume check: volumes place their box here.
            foreach (Actor actor in m_ActorDirtyList)
            {
                // Two passes: every moved actor updates its transform before any volume test, so
                // no test sees a volume or actor still at its old placement.
                actor.UpdateTransform();
            }
            foreach (Actor actor in m_ActorDirtyList)
            {
                // Check if actor has entered or left a world volume.
                foreach (VolumeComponent volume in m_VolumeList)
                {
                    // Each dirty actor is tested against every volume, so the cost grows with
                    // dirty actors times volumes.
                    volume.CheckActorLocation(actor);
                }
            }
            // Entries added after this point are handled in the next Update.
            m_ActorDirtyList.Clear();

            // Update all skeletal meshes.
            foreach (SkeletalMeshComponent mesh in m_SkeletalMeshesList)
            {
                mesh.UpdateAnimation(fDeltaTime);
            }

            // Remove actors that we specified.
            foreach (Actor actor in ActorToDelete)
            {
                // Volumes are told first, so they can drop the actor while it is still valid.
                foreach (VolumeComponent volume in m_VolumeList)
                {
                    volume.NotifyActorRemovedFromWorld(actor);
                }

                m_WorldActors.Remove(actor);
                actor.RemovedFromWorld();
                // The order is removal from the list, then RemovedFromWorld, then Dispose, so the
                // actor is out of Actors before its own teardown.
                actor.Dispose();
            }
        }

        /// <summary>
        /// Tell the world that an actor has moved.
        /// Method is only called by physic, No need to call it when setting a location.
        /// </summary>
        /// <param name="actor"></param>
        public void AddActorToDirtyList(Actor actor)
        {
            // No duplicate check; each entry gets its own transform update and volume pass.
            m_ActorDirtyList.Add(actor);
        }

        /// <summary>
        /// Gets the debug drawer, creating it if needed.
        /// </summary>
        public DebugDrawer GetDebugDrawer()
        {
            // Created on first use; setting the DebugDrawer property to null disables it until
            // this is called again.
            if (m_DebugDrawer == null)
            {
                m_DebugDrawer = new DebugDrawer();
            }
            return m_DebugDrawer;
        }

        /// <summary>
        /// Set new avatar buffer for the whole game. (called by network thread when we recieve the data)
        /// </summary>
        /// <param name="newAvatarBuffer">New Avatar buffer, Should be a different instance from current.</param>
        public void SetAvatarBuffer(Dictionary<int, AvatarBufferData> newAvatarBuffer)
        {
            // Only the reference is swapped; code still holding the old dictionary keeps reading
            // it.
            m_AvatarBuffer = newAvatarBuffer;
        }

        /// <summary>
        /// Apply a new avatar description and reset the corresponding avatar expression.
        /// Used when changing an avatar description.
        /// </summary>
        /// <param name="id">Avatar unique Id.</param>
        /// <param name="description">Avatar description.</param>
        public void SetAvatarDescription(int id, Microsoft.Xna.Framework.GamerServices.AvatarDescription description)
        {
            // The buffer is created on first write, so these setters work before any
            // SetAvatarBuffer call.
            if (m_AvatarBuffer == null)
            {
                m_AvatarBuffer = new Dictionary<int, AvatarBufferData>();
            }

            AvatarBufferData avatarData = null;

            // Get or create: an unknown id gets a fresh entry stored under that id.
            if (!m_AvatarBuffer.ContainsKey(id))
            {
                avatarData = new AvatarBufferData();
                m_AvatarBuffer[id] = avatarData;
            }
            else
            {
                avatarData = m_AvatarBuffer[id];
            }

            // A new AvatarDescription object is built from the description bytes, so the stored
            // object is not the caller's instance.
            avatarData.AvatarDescription = new Microsoft.Xna.Framework.GamerServices.AvatarDescription(description.Description);
        }

        /// <summary>
        /// Apply an expression and remove the current avatar pose. 
        /// Called when changing avatar expression.
        /// </summary>
        /// <param name="id">Avatar uniqued id.</param>
        /// <param name="expression">New avatar expression.</param>
        public void SetAvatarExpression(int id, Microsoft.Xna.Framework.GamerServices.AvatarExpression expression)
        {
            if (m_AvatarBuffer == null)
            {
                m_AvatarBuffer = new Dictionary<int, AvatarBufferData>();
            }

            AvatarBufferData avatarData = null;

            if (!m_AvatarBuffer.ContainsKey(id))
            {
                avatarData = new AvatarBufferData();
                m_AvatarBuffer[id] = avatarData;
            }
            else
            {
                avatarData = m_AvatarBuffer[id];
            }

            // Only the expression is written; stored BoneTransforms are left as they are.
            avatarData.AvatarExpression = expression;
        }

        /// <summary>
        /// Apply an avatar pose and expression. Used by the game thread to keep avatar animation
        /// synchronized.
        /// </summary>
        /// <param name="id">Unique Id of the avatar we are setting data for.</param>
        /// <param name="expression">The new expression applied.</param>
        /// <param name="BoneTransforms">The matrix array of the new pose.</param>
        public void SetAvatarPose(int id, Microsoft.Xna.Framework.GamerServices.AvatarExpression expression, IList<Matrix>BoneTransforms)
        {
            if (m_AvatarBuffer == null)
            {
                m_AvatarBuffer = new Dictionary<int, AvatarBufferData>();
            }

            AvatarBufferData avatarData = null;

            if (!m_AvatarBuffer.ContainsKey(id))
            {
                avatarData = new AvatarBufferData();
                m_AvatarBuffer[id] = avatarData;
            }
            else
            {
                avatarData = m_AvatarBuffer[id];
            }

            avatarData.AvatarExpression = expression;

            // The bone array is allocated once, at AvatarRenderer.BoneCount, and reused; CopyTo
            // throws if the incoming list has more entries than fit.
            if (avatarData.BoneTransforms == null)
            {
                avatarData.BoneTransforms = new Matrix[Microsoft.Xna.Framework.GamerServices.AvatarRenderer.BoneCount];
            }

            BoneTransforms.CopyTo(avatarData.BoneTransforms, 0);
        }

        /// <summary>
        /// Set the entire skeletal mesh pose buffer on this world.
        /// Should be called once per frame.
        /// </summary>
        /// <param name="newBuffer"></param>
        public void SetSkeletalMeshBuffer(Dictionary<int, SkeletalMeshBufferData> newBuffer)
        {
            // Replaces the whole buffer by reference; entries written by SetSkeletalMeshPose into
            // the old buffer are not carried over.
            m_SkeletalMeshBuffer = newBuffer;
        }

        /// <summary>
        /// Set the pose matrix for a single skeletal mesh.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="BoneTransforms"></param>
        public void SetSkeletalMeshPose(int id, IList<Matrix>BoneTransforms)
        {
            if (m_SkeletalMeshBuffer == null)
            {
                m_SkeletalMeshBuffer = new Dictionary<int, SkeletalMeshBufferData>();
            }

            SkeletalMeshBufferData data = null;

            if (!m_SkeletalMeshBuffer.ContainsKey(id))
            {
                data = new SkeletalMeshBufferData();
                m_SkeletalMeshBuffer[id] = data;
            }
            else
            {
                data = m_SkeletalMeshBuffer[id];
            }

            // The array is sized from the first pose for this id and then reused. A later pose
            // with more bones makes CopyTo throw, and one with fewer leaves the trailing matrices
            // from earlier poses.
            if (data.BoneTransforms == null)
            {
                data.BoneTransforms = new Matrix[BoneTransforms.Count];
            }

            BoneTransforms.CopyTo(data.BoneTransforms, 0);
        }

        /// <summary>
        /// Find Player start in world or in pending actors
        /// </summary>
        /// <returns></returns>
        public PlayerStart FindPlayerStart()
        {
            // The live list is searched first, then the pending list, so a PlayerStart that is
            // queued but not yet added is still found; returns null when neither list has one.
            PlayerStart playerStart = null;

            // Get player start object.
            for (int i = 0; i < m_WorldActors.Count; i++)
            {
                if (m_WorldActors[i] is PlayerStart)
                {
                    playerStart = (PlayerStart)m_WorldActors[i];
                    break;
                }
            }

            if (playerStart == null)
            {
                for (int i = 0; i < m_PendingAddActors.Count; i++)
                {
                    if (m_PendingAddActors[i] is PlayerStart)
                    {
                        playerStart = (PlayerStart)m_PendingAddActors[i];
                        break;
                    }
                }
            }

            return playerStart;
        }

        /// <summary>
        /// Register an actor component, called by ActorComponent.AttachToWorld(World).
        /// </summary>
        /// <param name="component"></param>
        public void RegisterActorComponent(ActorComponent component)
        {
            // Render proxy and physics are created before the component is listed. A component
            // lands in at most one list, and the VolumeComponent test comes first.
            component.CreateRenderProxy();
            component.CreatePhysics();

            if (component is VolumeComponent)
            {
                m_VolumeList.Add((VolumeComponent)component);
            }
            else if (component is SkeletalMeshComponent)
            {
                m_SkeletalMeshesList.Add((SkeletalMeshComponent)component);
            }
        }

        /// <summary>
        /// Unregister an actor component, called by ActorComponent.DettachFromWorld(World).
        /// </summary>
        /// <param name="component"></param>
        public void UnregisterActorComponent(ActorComponent component)
        {
            // Teardown reverses registration: remove from the lists, then destroy physics, then
            // the render proxy.
            if (component is VolumeComponent)
            {
                m_VolumeList.Remove((VolumeComponent)component);
            }
            else if (component is SkeletalMeshComponent)
            {
                m_SkeletalMeshesList.Remove((SkeletalMeshComponent)component);
            }

            component.DestroyPhysics();
            component.DestroyRenderProxy();
        }

        /// <summary>
        /// Find actor in world associated with an export name.
        /// Returns null if not found.
        /// </summary>
        /// <param name="ExportName"></param>
        /// <returns></returns>
        public Actor FindActorByExportName(string ExportName)
        {
            foreach (Actor actor in m_WorldActors)
            {
                // Ordinal, case-insensitive match: "Door01" matches "door01". The first live actor
                // in list order wins, and pending actors are not searched.
                if (string.Compare(actor.ExportName, ExportName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return actor;
                }
            }

            return null;
        }

        /// <summary>
        /// Clear the world, Should not be called while updating.
        /// </summary>
        void Clear()
        {
            // Each live actor is notified and disposed before the list is emptied.
            foreach (Actor actor in m_WorldActors)
            {
                actor.RemovedFromWorld();
                actor.Dispose();
            }

            m_WorldActors.Clear();
            m_PendingAddActors.Clear();
            m_ActorDirtyList.Clear();
            // The scratch list is empty here because Update clears it every frame; setting
            // Capacity below Count would throw.
            m_RigidBodyActors.Capacity = 4;
            m_RigidBodyActors.Clear();

            // The old physics world is cleaned up and replaced with a fresh one for the next map.
            m_PhysicWorld.CleanUp();
            m_PhysicWorld = new PhysicWorld();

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

            if (m_GameInfo != null)
            {
                m_GameInfo.Dispose();
                m_GameInfo = null;
            }

            // Stays empty until ProcessLoad sets it to the requested map.
            WorldPath = "";
        }

        /// <summary>
        /// Set Game Info object.
        /// </summary>
        /// <param name="GameInfoClass"></param>
        void SetGameInfo(Type GameInfoClass)
        {
            // Destroy the previous object
            if (m_GameInfo != null)
            {
                // The old GameInfo is disposed before the new one is created, so the two never
                // exist together.
                m_GameInfo.Dispose();
                m_GameInfo = null;
            }

            // Create the new one and notify
            if (GameInfoClass != null)
            {
                // Needs a public parameterless constructor, and the cast throws if the type is not
                // a GameInfo; a null type leaves the world without a GameInfo.
                m_GameInfo = (GameInfo)Activator.CreateInstance(GameInfoClass);
                if (m_GameInfo != null)
                {
                    // Notify
                    m_GameInfo.AssignedToWorld(this);
                }
            }
        }

        /// <summary>
        /// Process world loading.
        /// True if process pending, False if finished.
        /// </summary>
        /// <returns></returns>
        internal bool ProcessLoad()
        {
            // Command buffering is off for the whole of Clear and back on before ClearWorld is
            // queued.
            Engine.Instance.SetRenderCommandBufferEnabled(false);

            Clear();

            Engine.Instance.SetRenderCommandBufferEnabled(true);

            // Tagged with this world's id so the command applies only to this world.
            SRenderCommand command = new SRenderCommand();
            command.CommandType = ERenderCommand.ClearWorld;
            command.Id = m_proxyId;

            Engine.Instance.AddRenderCommand(command);

            WorldPath = m_RequestedMap;

            m_PhysicWorld.MakeCurrent();
                                                                                    
            SceneContent content = Engine.Instance.Content.Load<SceneContent>(WorldPath);

            if (content != null)
            {
                foreach (SceneContent.TSceneActor LevelActor in content.Actors)
                {
                    // Names without a dot get the "Veldetor.Engine." prefix, and dotted names are
                    // used unchanged. Example: "PlayerStart" becomes
                    // "Veldetor.Engine.PlayerStart", while "Game.Door" stays as it is.
                    string strActorClassName = LevelActor.ActorClassName.IndexOf('.') == -1 ? "Veldetor.Engine." + LevelActor.ActorClassName : LevelActor.ActorClassName;

                    Type t = Engine.Instance.GetActorType(strActorClassName);

                    // Created through its parameterless constructor from the type returned by
                    // GetActorType.
                    Actor actor = (Actor)Activator.CreateInstance(t);
                    actor.ExportName = LevelActor.ActorProperties["Name"];
                    actor.ParseProperties(LevelActor.ActorProperties,this);

                    // Queued, not added; the pending pass in the same Update moves it into the
                    // world.
                    AddActor(actor);
                }
            }

            // Set game info.
            SetGameInfo(m_RequestedGameInfo);
            
            // Always returns false; m_bLoadRequested stays set until PostLoad, so every Update
            // before then loads the map again.
            return false;
        }

        internal void PostLoad()
        {
            // Clearing the flag accepts new requests and resumes GameInfo ticks. The delegate runs
            // after this, so it may call RequestLoad again.
            m_bLoadRequested = false;

            if (m_WorldLoadedDelegate != null)
            {
                m_WorldLoadedDelegate(this);
            }
        }

        private void AddpendingActor(Actor actor)
        {
            // Listed before AddedToWorld, so the actor is already in Actors when it is notified.
            m_WorldActors.Add(actor);
            actor.AddedToWorld(this);
        }

        private void AmbientLightUpdated()
        {
            // With an id of -1 nothing is sent, and Update still clears the dirty flag, so the
            // change is not resent later.
            if (m_proxyId != -1)
            {
                SRenderCommand command = new SRenderCommand();
                command.CommandType = ERenderCommand.SetWorldAmbientLight;
                command.Id = m_proxyId;
                command.Color = m_AmbientLight;

                Engine.Instance.AddRenderCommand(command);
            }
        }

        private void FogUpdated()
        {
            if (m_proxyId != -1)
            {
                SRenderCommand command = new SRenderCommand();
                command.CommandType = ERenderCommand.SetWorldFog;
                command.Id = m_proxyId;
                command.Color = m_FogColor;
                command.Range = m_FogRange;

                Engine.Instance.AddRenderCommand(command);
            }
        }
        #endregion
    }
}
