/*
 * Base component for actor volumes. It keeps the list of actors currently inside and turns changes
 * in that membership into Touch and Untouch calls on the owner. Subclasses supply the shape by
 * overriding CheckLocationInsideVolume, which here always reports outside.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
    public class VolumeComponent : ActorComponent
    {
        public VolumeComponent ()
        {
            m_TouchingActors = new List<Actor> ();
        }

        public void CheckActorLocation (Actor actor)
        {
            if ( Owner != null )
            {
                // Membership in m_TouchingActors, not the previous position, decides entry and
                // exit, so an actor gets one Touch per entry and one Untouch per exit. Nothing
                // happens without an Owner.
                int nIndex = m_TouchingActors.IndexOf ( actor );
                bool bInside = CheckLocationInsideVolume ( actor.Location );
                if ( bInside && nIndex == -1 )
                {
                    Owner.Touch ( actor );
                    m_TouchingActors.Add ( actor );
                }
                else if ( !bInside && nIndex != -1 )
                {
                    Owner.Untouch ( actor );
                    m_TouchingActors.Remove ( actor );
                }
            }
        }

        public virtual bool CheckLocationInsideVolume ( Vector3 position )
        {
            return false;
        }

        public void NotifyActorRemovedFromWorld ( Actor actor )
        {
            // Drops the actor without calling Untouch on the owner.
            int index = m_TouchingActors.IndexOf ( actor );

            if(index != -1)
            {
                m_TouchingActors.Remove ( actor );
            }
        }

        public virtual void SetBlocking(bool bBlocking)
        {
            m_bIsBlocking = bBlocking;
        }

        public bool IsBlocking
        {
            get
            {
                return m_bIsBlocking;
            }
        }
        protected bool m_bIsBlocking;
        protected List<Actor> m_TouchingActors;
    }
}
