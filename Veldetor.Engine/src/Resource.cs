/*
 * Reference-counted base for engine resources: the count starts at 1 when the object is built,
 * AddRef raises it, and ReleaseRef lowers it and returns the new value, so the caller decides what
 * to do at zero. Both the public Dispose and the finalizer go through the virtual Dispose(bool),
 * passing true for an explicit call and false from the finalizer.
 */
using Microsoft.Xna.Framework.Content;

namespace Veldetor.Engine
{
    /// <summary>
    /// Resource used by the graphic card.
    /// </summary>
    public class Resource
    {
        #region Members

        protected int m_iRefCount;
        protected Name m_ResourceName;

        #endregion

        #region Properties

        /// <summary>
        /// Gets reference count.
        /// </summary>
        public int RefCount
        {
            get { return m_iRefCount; }
        }

        [ContentSerializerIgnore]
        public Name ResourceName
        {
            get { return m_ResourceName; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Create a resource.
        /// </summary>
        public Resource()
        {
            // Initialize ref count to 1.
            m_iRefCount = 1;
        }

        /// <summary>
        /// Destroy a resource, Must call Dispose method instead of calling this directly.
        /// </summary>
        ~Resource()
        {
            Dispose(false);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Destroy the resource properly.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // The explicit call has already run the cleanup, so the finalizer is suppressed to
            // keep Dispose(false) from running again later.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Override to release derived resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Add reference somewhere.
        /// </summary>
        public void AddRef()
        {
            m_iRefCount++;
        }

        /// <summary>
        /// Release the object if own reference, return reference count.
        /// </summary>
        /// <returns></returns>
        public int ReleaseRef()
        {
            // Pre-decrement returns the count after the release, so releasing the last reference
            // of a fresh object returns 0.
            return --m_iRefCount;
        }

        public void SetResourceName(Name name)
        {
            m_ResourceName = name;
        }
        #endregion
    }
}
