using System;
using System.Globalization;

namespace Veldetor.Example
{
    /// <summary>
    /// Starts the example game. Switches: --multithread (engine game thread), --frames N (exit after
    /// N frames), --screenshot file.png (saves the back buffer on the last frame).
    /// </summary>
    public static class Program
    {
        public static int Main( string[] args )
        {
            bool bMultithread = false;
            int iFrames = 0;
            string screenshot = null;

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--multithread")
                    bMultithread = true;
                else if (args[i] == "--frames" && i + 1 < args.Length)
                    iFrames = int.Parse( args[++i], CultureInfo.InvariantCulture );
                else if (args[i] == "--screenshot" && i + 1 < args.Length)
                    screenshot = args[++i];
                else
                {
                    Console.Error.WriteLine( "usage: Veldetor.Example [--multithread] [--frames N] [--screenshot file.png]" );
                    return 1;
                }
            }

            using (ExampleGame game = new ExampleGame( bMultithread, iFrames, screenshot ))
            {
                game.Run( );
            }

            return 0;
        }
    }
}
