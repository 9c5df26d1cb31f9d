namespace Veldetor.Engine
{
    /// <summary>
    /// Storage object for 2 unique objects that can be swapped with each other
    /// using constant time
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DoubleBuffer<T>
    {
        /// <summary>
        /// Actual objects we are buffering
        /// </summary>
        protected T[] m_Buffer;

        // Those indices are used to know the write & read buffers
        protected int m_index0;
        /// <summary>
        /// The two indices always differ, and each is 0 or 1.
        /// </summary>
        protected int m_index1;


        /// <summary>
        /// Constructor
        /// </summary>
        public DoubleBuffer()
        {
            m_Buffer = new T[2];
            m_index0 = 0;
            m_index1 = 1;
        }


        /// <summary>
        /// Will switch buffers by overwriting the previous read one
        /// </summary>
        public void Swap()
        {
            // The old second index becomes the first. Starting from 0/1, one swap gives 1/0.
            m_index0 = m_index1;
            m_index1 = (m_index0 + 1) % 2;
        }
    }
}
