using System;
using System.Xml.Serialization;

namespace Ptl.Device.Communication
{
    /// <summary>
    /// Provides data for <see cref="IConnection.ConnectionError"/> event.
    /// </summary>
    [Serializable]
    public class ConnectionErrorEventArgs : EventArgs
    {
        private Exception exception;

        /// <summary>
        /// Gets or sets the exception description associated with this connection error.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        public Exception Exception
        {
            get { return exception; }
            set
            {
                // Null is refused, so once an exception is set it can never be cleared again.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                exception = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionErrorEventArgs"/> class.
        /// This constructor is only for serializer.
        /// </summary>
        private ConnectionErrorEventArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionErrorEventArgs"/> class.
        /// </summary>
        /// <param name="exception">The connection error exception.</param>
        public ConnectionErrorEventArgs(Exception exception)
        {
            // Checked here so that any instance built through this public constructor always has
            // an exception to report.
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            this.exception = exception;
        }
    }
}
