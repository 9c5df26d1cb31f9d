using System;

namespace Veldetor.Engine
{
    /// <summary>
    /// Game rules of the loaded map. World.RequestLoad names the class; the world creates it once
    /// the map's actors are read, updates it each frame while no load is pending, and disposes it
    /// when the world is cleared or another one replaces it. Subclasses need a public
    /// parameterless constructor.
    /// </summary>
    public class GameInfo : IDisposable
    {
        #region Members

        protected World m_World;

        #endregion

        #region Methods

        public GameInfo()
        {
            m_World = null;
        }

        /// <summary>
        /// Called by the world right after creating this object.
        /// </summary>
        public virtual void AssignedToWorld(World world)
        {
            m_World = world;
        }

        /// <summary>
        /// Called on the game thread every world update.
        /// </summary>
        /// <param name="fDeltaTime">Time in seconds beetween 2 update calls.</param>
        public virtual void Update(float fDeltaTime)
        {
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_World = null;
            }
        }

        #endregion
    }
}
