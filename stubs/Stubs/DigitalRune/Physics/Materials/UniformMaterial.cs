// Stand-in for the physics library's uniform material, which is not available here. It carries no
// values: contacts take Jitter2's default friction and restitution.
namespace DigitalRune.Physics.Materials
{
    /// <summary>
    /// The same surface material over the whole body.
    /// </summary>
    public class UniformMaterial
    {
    }
}
