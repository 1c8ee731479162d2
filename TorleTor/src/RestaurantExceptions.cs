/*
 * Declares three exception types that have no behavior of their own beyond their base
 * constructors.
 */
using System;

namespace TorleTor
{
    public class HardwareIsEmptyException : Exception
    {
        public HardwareIsEmptyException()
            : base()
        {
        }
    }

    public class ConnectionGetResultException : Exception
    {
        public ConnectionGetResultException(string message)
            : base(message)
        {
        }

        public ConnectionGetResultException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Derives from AccessControlException instead of Exception, so handlers for that type also
    /// catch it.
    /// </summary>
    public class InvalidateResult : AccessControlException
    {
        public InvalidateResult()
            : base()
        {
        }
    }
}
