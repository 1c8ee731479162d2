/*
 * Exception type that passes only a caller-supplied message to its base.
 */
using System;

namespace TorleTor
{
    public class Briraria_OutOfRangeException : Exception
    {
        public Briraria_OutOfRangeException(string message) : base(message) { }
    }
}
