using System;

namespace TorleTor
{
    /// <summary>
    /// Summary description for OperationCanceledException.
    /// </summary>
    public class OperationCanceledException : Exception
    {
    }
}
