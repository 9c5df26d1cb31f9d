/*
 * Double-buffers render commands. AddCommand fills the update list while RenderCommands and
 * CurrentRenderCommandCount read the render list, and SwapBuffers turns the list that was just
 * filled into the render list.
 */
using System.Collections.Generic;

namespace Veldetor.Engine
{
    public class RenderCommandBuffer
    {
        protected List<SRenderCommand>[] m_RenderCommands;

        private volatile int m_iCurrentUpdateBuffer;
        private volatile int m_iCurrentRenderBuffer;

        #region Properties
        public int CurrentRenderCommandCount
        {
            get { return m_RenderCommands[m_iCurrentRenderBuffer].Count; }
        }
        public List<SRenderCommand> RenderCommands
        {
            get { return m_RenderCommands[m_iCurrentRenderBuffer]; }
        }
        #endregion

        public RenderCommandBuffer()
        {
            m_RenderCommands        = new List<SRenderCommand>[2];
            m_RenderCommands[0]     = new List<SRenderCommand>();
            m_RenderCommands[1]     = new List<SRenderCommand>();

            m_iCurrentUpdateBuffer  = 0;
            m_iCurrentRenderBuffer  = 1;
        }

        public void SwapBuffers()
        {
            m_iCurrentRenderBuffer  = m_iCurrentUpdateBuffer;
            // The indices alternate: starting at update 0 and render 1, one swap gives render 0
            // and update 1, and the next gives render 1 and update 0.
            m_iCurrentUpdateBuffer  = ( m_iCurrentUpdateBuffer + 1 ) % 2;
        }

        public void AddCommand( SRenderCommand command )
        {
            m_RenderCommands[m_iCurrentUpdateBuffer].Add( command );
        }

        /// <summary>
        /// Swapping does not empty any list, so this must run before the next SwapBuffers, or the
        /// reused list still holds its old commands.
        /// </summary>
        public void ClearRenderCommands()
        {
            m_RenderCommands[m_iCurrentRenderBuffer].Clear();
        }
    }
}
