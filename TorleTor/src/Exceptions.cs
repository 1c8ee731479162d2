using System;

namespace TorleTor
{
    /// <summary>
    /// Invalid Sensor Image Exception
    /// </summary>
    public class InvalidSensorImageException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidSensorImageException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        public InvalidSensorImageException(string message) 
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidSensorImageException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="inner">Inner.</param>
        public InvalidSensorImageException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Connection Send Command Exception
    /// </summary>
    public class ConnectionSendCommandException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionSendCommandException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        public ConnectionSendCommandException(string message) 
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionSendCommandException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="inner">Inner.</param>
        public ConnectionSendCommandException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
