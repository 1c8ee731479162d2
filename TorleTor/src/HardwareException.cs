/*
 * Exception for hardware errors, built from a message alone or from a message with an inner
 * exception.
 */
using System;

namespace TorleTor
{
    public class HardwareException : Exception
    {

        public HardwareException(string message)
            : base(message) { }

        public HardwareException(string message, Exception inner)
            : base(message, inner) { }
    }
}
