// Stand-in for Thread.SetProcessorAffinity of the Xbox 360 .NET Compact Framework, which a PC
// runtime does not have. On a PC the operating system places threads, so it does nothing.
namespace System.Threading
{
    /// <summary>
    /// Xbox-only thread members, as extension methods.
    /// </summary>
    public static class ThreadExtensions
    {
        /// <summary>
        /// On the Xbox 360 this pinned the thread to the given hardware threads; here it does
        /// nothing.
        /// </summary>
        public static void SetProcessorAffinity( this Thread thread, params int[] hardwareThreads )
        {
        }
    }
}
