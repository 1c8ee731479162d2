/*
 * Exception type for modem errors, carrying a message and, optionally, the exception that caused
 * it.
 */
using System;

namespace TorleTor
{
    public class ModemException : Exception
    {
        #region Constructors

        public ModemException(string message)
            : base(message)
        {
        }

        public ModemException(string message, Exception inner)
            : base(message, inner)
        {
        }

        #endregion
    }
}
