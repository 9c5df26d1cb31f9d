/*
 * Empty actor subclasses: path points, and player starts as a kind of path point.
 */
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
    public class PathPoint : Actor
    {
    }

    public class PlayerStart : PathPoint
    {
    }
}
