/*
 * Starts the example game and turns on the engine's game thread when --multithread is given. Any
 * other argument prints a usage line and returns 1; the program returns 0 once the game has run
 * and been disposed.
 */
using System;

namespace Veldetor.Example
{
    /// <summary>
    /// Starts the example game. Switch: --multithread (engine game thread).
    /// </summary>
    public static class Program
    {
        public static int Main( string[] args )
        {
            bool bMultithread = false;

            foreach (string arg in args)
            {
                if (arg == "--multithread")
                    bMultithread = true;
                else
                {
                    Console.Error.WriteLine( "usage: Veldetor.Example [--multithread]" );
                    return 1;
                }
            }

            using (ExampleGame game = new ExampleGame( bMultithread ))
            {
                game.Run( );
            }

            return 0;
        }
    }
}
