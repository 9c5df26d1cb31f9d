/*
 * A node in a 2D UI tree. Each object holds a position relative to its parent and a lazily created
 * child list, and Update and Render walk that list recursively. AddChildObject and
 * RemoveChildObject keep each child's ParentObject in step with the list, which AbsolutePosition
 * relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    public class UIObject
    {
        public UIObject ()
        {
            Position = Vector2.Zero;
        }

        public Vector2 AbsolutePosition
        {
            get
            {
                // Sums Position up the parent chain: a child at (5,5) under a root at (10,20) ends
                // up at (15,25).
                if(ParentObject == null)
                {
                    return Position;
                }

                return ParentObject.AbsolutePosition + Position;
            }
        }

        public Vector2 Position { get; set; }

        /// <summary>
        /// Defaults to false, so a new object is not rendered by its parent until Visible is set.
        /// </summary>
        public bool Visible { get; set; }

        public UIBaseScreen ParentScreen { get; set; }

        public UIObject ParentObject { get; set; }

        public virtual void Update(float fDeltaSeconds)
        {
            if (m_UIObjects != null)
            {
                // Children are updated whether or not they are visible. Adding or removing
                // children of this object during the loop makes the enumerator throw.
                foreach ( UIObject uiObj in m_UIObjects )
                {
                    uiObj.Update ( fDeltaSeconds );
                }
            }
        }

        public virtual void Render(SpriteBatch batch)
        {
            if (m_UIObjects != null)
            {
                foreach ( UIObject child in m_UIObjects )
                {
                    if(child.Visible)
                    {
                        child.Render ( batch );
                    }
                }
            }
        }

        public void AddChildObject(UIObject obj)
        {
            // Checked first, so a rejected object is never added or reparented.
            if(obj is UIObject3D)
            {
                throw new Exception("Can't add objects 3D to 2D nodes, add to screen instead!");
            }

            if(m_UIObjects == null)
            {
                m_UIObjects = new List<UIObject> ();
            }

            // The same object can be added twice. An earlier parent's list is not changed; only
            // ParentObject is overwritten.
            m_UIObjects.Add ( obj );
            obj.ParentObject = this;
        }

        public void RemoveChildObject(UIObject obj)
        {
            if(obj != null && m_UIObjects != null && obj.ParentObject == this)
            {
                obj.ParentObject = null;
                m_UIObjects.Remove ( obj );
            }
        }

        public UIObject GetChildAt (int index)
        {
            if(m_UIObjects != null && index >= 0 && index < m_UIObjects.Count)
            {
                return m_UIObjects[ index ];
            }

            return null;
        }
        protected List<UIObject> m_UIObjects;
    }
}
