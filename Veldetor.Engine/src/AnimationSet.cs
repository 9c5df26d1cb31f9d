/*
 * Keeps animation clips under names that match without regard to case, copying the given entries
 * into a dictionary of its own. Lookups return null for unknown or null names instead of throwing,
 * and renaming moves a clip only to a name that is free.
 */
using System.Collections.Generic;
using System;

namespace Veldetor.Engine
{
    public class AnimationSet : Resource
    {
        protected Dictionary<string, AnimationClip> m_Animations;

        public AnimationSet( Dictionary<string, AnimationClip> animations )
        {
            // Keys that differ only in case collide here, so such a pair in the input makes Add
            // throw.
            m_Animations = new Dictionary<string, AnimationClip>( StringComparer.InvariantCultureIgnoreCase );
            foreach( KeyValuePair<string, AnimationClip> pair in animations )
            {
                m_Animations.Add( pair.Key, pair.Value );
            }
        }

        public AnimationClip GetAnimation( string name )
        {
            AnimationClip animClip = null;
            // Returns null when the name is missing or null.
            if ( name != null )
                m_Animations.TryGetValue( name, out animClip );
            return animClip;
        }

        public bool RenameAnimation( string oldName, string newName )
        {
            AnimationClip animClip = null;
            if ( m_Animations.TryGetValue( oldName, out animClip ) )
            {
                // This check is case-insensitive too, so renaming "Run" to "RUN" returns false
                // because the new name already matches.
                if ( !m_Animations.ContainsKey( newName ) )
                {
                    m_Animations.Remove( oldName );
                    m_Animations.Add( newName, animClip );
                    return true;
                }
            }

            return false;
        }
    }
}
