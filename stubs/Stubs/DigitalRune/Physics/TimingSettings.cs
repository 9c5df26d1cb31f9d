// Stand-in for the physics library's timing settings (Simulation.Settings.Timing), which are not
// available here.
namespace DigitalRune.Physics
{
    /// <summary>
    /// How an Update call is split into simulation steps.
    /// </summary>
    public class TimingSettings
    {
        /// <summary>
        /// An Update call runs at most this many steps; with fewer, each step is longer.
        /// </summary>
        public int MaxNumberOfSteps { get; set; }

        public TimingSettings()
        {
            MaxNumberOfSteps = 2;
        }
    }
}
