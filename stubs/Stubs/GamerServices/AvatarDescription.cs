// Stand-in for XNA's AvatarDescription (Microsoft.Xna.Framework.GamerServices), which exists only
// on the Xbox 360 and is not part of MonoGame. It holds the raw description bytes; their meaning
// is the Xbox avatar system's, so the stand-in reads nothing from them.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The appearance of an avatar as an opaque block of bytes.
    /// </summary>
    public class AvatarDescription
    {
        // Length of a description block on the Xbox 360.
        private const int c_iDescriptionLength = 1021;

        // The stand-in renderer draws nothing, so every avatar gets this height (in meters).
        private const float c_fHeight = 1.8f;

        protected byte[] m_Description;

        /// <summary>
        /// The description bytes.
        /// </summary>
        public byte[] Description
        {
            get { return m_Description; }
        }

        /// <summary>
        /// True when the description has the length of a description block.
        /// </summary>
        public bool IsValid
        {
            get { return m_Description != null && m_Description.Length == c_iDescriptionLength; }
        }

        /// <summary>
        /// Height of the avatar.
        /// </summary>
        public float Height
        {
            get { return c_fHeight; }
        }

        /// <summary>
        /// Works on its own copy of the bytes.
        /// </summary>
        public AvatarDescription( byte[] data )
        {
            m_Description = (byte[])data.Clone();
        }

        /// <summary>
        /// A description block of random bytes.
        /// </summary>
        public static AvatarDescription CreateRandom()
        {
            byte[] data = new byte[c_iDescriptionLength];
            Random.Shared.NextBytes( data );
            return new AvatarDescription( data );
        }
    }
}
