/*
 * Memberless exceptions: NullResult marks a null device reply, and TibboDSLoginException marks a
 * failed static login.
 */
using System;

namespace TorleTor
{
    public class NullResult : AccessControlException
    {
    }

    public class TibboDSLoginException : Exception
    {
    }
}
