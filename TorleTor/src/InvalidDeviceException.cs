using System;

namespace TorleTor
{
    /// <summary>
    /// Summary description for InvalidDeviceException.
    /// </summary>
    public class InvalidDeviceException : Exception
    {
    }
}
