/*
 * A primitive component subclass that adds no members of its own.
 */
using Veldetor.Gameplay;

namespace Veldetor.Engine
{
    public class ParticleSystemComponent : PrimitiveComponent
    {
    }
}
