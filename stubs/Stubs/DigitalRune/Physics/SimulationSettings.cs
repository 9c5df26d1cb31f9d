// Stand-in for the physics library's simulation settings (Simulation.Settings), which are not
// available here.
namespace DigitalRune.Physics
{
    /// <summary>
    /// Settings of one simulation.
    /// </summary>
    public class SimulationSettings
    {
        protected TimingSettings m_Timing = new TimingSettings();
        protected MotionSettings m_Motion = new MotionSettings();

        public TimingSettings Timing
        {
            get { return m_Timing; }
        }

        public MotionSettings Motion
        {
            get { return m_Motion; }
        }
    }
}
