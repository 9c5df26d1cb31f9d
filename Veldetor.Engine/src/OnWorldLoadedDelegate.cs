/*
 * Callback type that takes a World, for world-load notifications.
 */
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
	public delegate void OnWorldLoadedDelegate(World TheWorld);
}
