/*
 * Subclasses Controller without adding anything; its constructor is empty.
 */
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
    public class AIController : Controller
    {
        public AIController()
        { }
    }
}
