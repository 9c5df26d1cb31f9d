// Stand-in for the physics library's licence registration, which is not available here. It keeps
// the serial numbers it is given and validates nothing: no licence is granted or checked by these
// stand-ins.
using System.Collections.Generic;

namespace DigitalRune
{
    /// <summary>
    /// Collects serial numbers.
    /// </summary>
    public static class Licensing
    {
        private static readonly List<string> s_SerialNumbers = new List<string>();

        /// <summary>
        /// Keeps the serial number; nothing is validated.
        /// </summary>
        public static void AddSerialNumber( string serialNumber )
        {
            s_SerialNumbers.Add( serialNumber );
        }
    }
}
