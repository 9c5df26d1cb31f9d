// Stand-in for the physics library's uniform material, which is not available here. Without
// collision response there are no contacts for a material to act on, so it carries no values.
namespace DigitalRune.Physics.Materials
{
    /// <summary>
    /// The same surface material over the whole body.
    /// </summary>
    public class UniformMaterial
    {
    }
}
