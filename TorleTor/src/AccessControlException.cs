/*
 * Exceptions for access-control failures; catching AccessControlException also catches its
 * subclass MemoryFullException.
 */
using System;

namespace TorleTor
{
    public class AccessControlException : Exception
    {
        public AccessControlException()
          : base()
        {
        }
    }

    public class MemoryFullException : AccessControlException
    {
        public MemoryFullException()
            : base() { }
    }
}
