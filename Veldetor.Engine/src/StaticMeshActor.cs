/*
 * An actor made of two components, a static mesh for drawing and a mesh collision component,
 * created and registered together and exposed through read-only properties. Loading its properties
 * from a world description can also attach a lightmap whose name is built from the world's own
 * path.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


using Veldetor.Gameplay;

namespace Veldetor.Engine
{
    public class StaticMeshActor : Actor
    {
        protected StaticMeshComponent m_StaticMeshComponent;
        public StaticMeshComponent StaticMeshComponent
        {
            get { return m_StaticMeshComponent; }
        }
        protected StaticMeshCollisionComponent m_StaticMeshCollisionComponent;
        public StaticMeshCollisionComponent StaticMeshCollisionComponent
        {
            get { return m_StaticMeshCollisionComponent; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Drops this actor's references to both components before the base class runs its
                // own disposal.
                m_StaticMeshComponent = null;
                m_StaticMeshCollisionComponent = null;
            }
            base.Dispose(disposing);
        }

        protected override void CreateComponents()
        {
            // Each component is stored in a field before registration so derived actors, such as
            // the dynamic one, can reach the collision component directly.
            m_StaticMeshComponent = new StaticMeshComponent();
            AddComponent(m_StaticMeshComponent);
            m_StaticMeshCollisionComponent = new StaticMeshCollisionComponent();
            AddComponent(m_StaticMeshCollisionComponent);
        }

        public override void ParseProperties(Dictionary<string, string> PropertyBuffer, World LoadingWorld)
        {
            base.ParseProperties(PropertyBuffer, LoadingWorld);

            if (PropertyBuffer.ContainsKey("Lightmap"))
            {
                // A world path of Levels/Park and a Lightmap value of lm.dds give the name
                // Levels/Park/lm.dds.
                string LightmapPath = LoadingWorld.WorldPath + "/" + PropertyBuffer["Lightmap"];
                m_StaticMeshComponent.Lightmap = new Name(LightmapPath);
            }
        }
    }
}
