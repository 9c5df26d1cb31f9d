// Stand-in for XNA's SignedInGamer (Microsoft.Xna.Framework.GamerServices), which needs the Xbox
// LIVE / Games for Windows sign-in service and is not part of MonoGame. Nobody is ever signed in.
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A gamer signed in on this machine.
    /// </summary>
    public class SignedInGamer
    {
        private static readonly SignedInGamerCollection s_SignedInGamers = new SignedInGamerCollection();

        /// <summary>
        /// The signed-in gamers by player index; every entry is null.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return s_SignedInGamers; }
        }

        public string Gamertag { get; private set; }

        private SignedInGamer()
        {
        }
    }
}
