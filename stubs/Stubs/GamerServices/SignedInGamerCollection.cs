// Stand-in for XNA's SignedInGamerCollection (Microsoft.Xna.Framework.GamerServices), which needs
// the Xbox LIVE / Games for Windows sign-in service and is not part of MonoGame. There is no
// sign-in service, so no index has a gamer.
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The gamers signed in on this machine, by player index.
    /// </summary>
    public class SignedInGamerCollection
    {
        /// <summary>
        /// The gamer signed in as index, or null when nobody is; nobody ever is.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return null; }
        }
    }
}
