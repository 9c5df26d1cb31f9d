using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Veldetor.Engine
{
    /// <summary>
    /// This is a UI element that displays a list of rows
    /// </summary>
    public class UIDataGrid : UIObject
    {
        /// <summary>
        /// Vertical spacing between two consecutive rows 
        /// </summary>
        protected int m_iRowSpacing;

        /// <summary>
        /// The row index currently focused
        /// </summary>
        protected int m_iFocusedRow;

        /// <summary>
        /// True if layout needs rebuilding
        /// </summary>
        protected bool m_bRebuildLayout;
        
        /// <summary>
        /// Grid header (optional)
        /// </summary>
        protected UIDataRow m_Header;

        /// <summary>
        /// List of UIDataRow
        /// </summary>
        protected List<UIDataRow> m_RowControls;


        /// <summary>
        /// Accessors
        /// </summary>
        public int Width
        {
            get
            {
                // Width comes from the first row only, so all rows are assumed to share one width.
                // An empty grid has width 0.
                return m_RowControls.Count > 0 ? m_RowControls[0].Width : 0;
            }
        }

        public List<UIDataRow> Rows
        {
            get { return m_RowControls; }
        }

        // index of the focused row
        public int FocusedIndex 
        {
            get { return m_iFocusedRow; }
            // Goes through FocusRow, so out-of-range indices and empty rows are ignored silently.
            set { FocusRow( value ); }
        }

        
        /// <summary>
        /// Constructor
        /// </summary>
        public UIDataGrid()
        {
            m_iRowSpacing = 2;
            // -1 means no focused row. Update picks the first non-empty row.
            m_iFocusedRow = -1;

            m_RowControls = new List<UIDataRow>();
        }


        /// <summary>
        /// Set the header (optional)
        /// </summary>
        public void SetHeader( UIDataRow Header )
        {
            // A null Header is still passed to AddChildObject.
            if (m_Header != null)
            {
                RemoveChildObject(m_Header);
                m_Header = null;
            }

            m_Header = Header;

            AddChildObject(m_Header);

            m_bRebuildLayout = true;
        }

        /// <summary>
        /// Add a row to the datagrid
        /// </summary>
        /// <param name="Row"></param>
        public void AddRow( UIDataRow Row )
        {
            m_RowControls.Add( Row );

            AddChildObject( Row );

            m_bRebuildLayout = true;
        }


        /// <summary>
        /// Update method
        /// </summary>
        public override void Update(float fDeltaSeconds)
        {
            base.Update(fDeltaSeconds);

            // With no rows, the layout is never built, even when only a header is set.
            if (m_RowControls.Count > 0)
            {
                if ( m_bRebuildLayout )
                {
                    BuildLayout();

                    m_bRebuildLayout = false;
                }


                // empty rows have no focus
                if (m_iFocusedRow != -1 && m_RowControls[m_iFocusedRow].IsEmpty )
                {
                    m_RowControls[m_iFocusedRow].SetFocus( false );
                    m_iFocusedRow = -1;
                }

                // set focused row index if invalid
                if (m_iFocusedRow == -1)
                {
                    // Focuses the first non-empty row. If every row is empty, the index stays -1.
                    for ( int i=0; i<m_RowControls.Count; ++i )
                    {
                        if (!m_RowControls[i].IsEmpty)
                        {
                            m_iFocusedRow = i;
                            m_RowControls[i].SetFocus( true );
                            break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Clear all the rows
        /// </summary>
        public void ClearData()
        {
            // The rows are kept and only emptied. Update refocuses once a row is filled again.
            m_iFocusedRow = -1;

            foreach ( UIDataRow Row in m_RowControls )
            {
                Row.Empty();
            }
        }


        /// <summary>
        /// Focus next element in the list.
        /// Return true if focused element has changed.
        /// Return false if the next element can't be focused (end of the list or empty row).
        /// </summary>
        public bool NavigateNextElement()
        {
            // FocusRow rejects the move at the end of the list or on an empty row, so navigation
            // stops rather than wrapping or skipping.
            return FocusRow( m_iFocusedRow + 1 );
        }


        /// <summary>
        /// Focus prev element in the list.
        /// Return true if focused element has changed.
        /// Return false if the previous element can't be focused (beginning of the list or empty row).
        /// </summary>
        public bool NavigatePrevElement()
        {
            return FocusRow( m_iFocusedRow - 1 );
        }
        

        /// <summary>
        /// Tell the selected row that it has been clicked
        /// </summary>
        public bool ClickFocusedRow()
        {
            if (m_iFocusedRow != -1)
            {
                return m_RowControls[m_iFocusedRow].Click();
            }
            else
            {
                return false;
            }
        }
        

        /// <summary>
        /// Rebuild this control's layout
        /// </summary>
        protected virtual void BuildLayout()
        {
            Vector2 TheLocation = Vector2.Zero;

            // position header
            if (m_Header != null)
            {
                m_Header.Position = TheLocation;
                // Rows are stacked vertically. For example, a header of height 20 with spacing 2
                // puts the first row at y = 22.
                TheLocation += new Vector2(0, m_Header.Height + m_iRowSpacing );
            }

            // position rows
            foreach (UIDataRow Row in m_RowControls)
            {
                Row.Position = TheLocation;

                TheLocation += new Vector2(0, Row.Height + m_iRowSpacing );
            }
        }


        /// <summary>
        /// Focus a row at a certain index
        /// Will unfocus previously selected row
        /// </summary>
        /// <param name="index"> row index to focus </param>
        /// <returns> true if row has been focused. false otherwise </returns>
        private bool FocusRow( int index )
        {
            int PrevFocusedRow = m_iFocusedRow;

            // Fails on the current index, out-of-range indices, or an empty row, and the current
            // focus stays unchanged.
            if ( index != m_iFocusedRow &&
                 index >= 0 &&
                 index < m_RowControls.Count &&
                 !m_RowControls[index].IsEmpty )
            {
                // unfocus previous row
                if (m_iFocusedRow != -1)
                {
                    m_RowControls[m_iFocusedRow].SetFocus( false );
                }

                m_iFocusedRow = index;

                m_RowControls[m_iFocusedRow].SetFocus( true );
            }

            // True only if the focused index actually moved.
            return ( m_iFocusedRow != PrevFocusedRow );
        }
    }
}
