/*
 * Carries an exception raised by a device operation and, when known, the communication client in
 * use at that moment. Every public path requires the exception; the client may be absent.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;
using Ptl.Device.Communication;

namespace Ptl.Device
{
    /// <summary>
    /// <see cref="PtlDevice"/> 发生错误的事件数据。
    /// </summary>
    [Serializable]
    public class PtlDeviceErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Not binary-serialized, so after a round trip CommunicationClient is null; the ignore
        /// attributes also leave both properties out of XML and SOAP output.
        /// </summary>
        [NonSerialized]
        private ICommunicationClient communicationClient;
        private Exception exception;

        /// <summary>
        /// Leaves both fields null; it is private, so outside code can only build instances through
        /// the checked constructors.
        /// </summary>
        private PtlDeviceErrorEventArgs()
        {
        }

        /// <summary>
        /// 使用指定的异常原因初始化 <see cref="PtlDeviceErrorEventArgs"/> 的新实例。
        /// </summary>
        /// <param name="exception">发生的异常。</param>
        /// <exception cref="ArgumentNullException"><paramref name="exception"/> 为 null。</exception>
        public PtlDeviceErrorEventArgs(Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            // With this constructor the client stays null.
            this.exception = exception;
        }

        /// <summary>
        /// 使用指定的通讯对象和异常原因初始化 <see cref="PtlDeviceErrorEventArgs"/> 的新实例。
        /// </summary>
        /// <param name="communicationClient">发生此异常时的通讯对象。</param>
        /// <param name="exception">发生的异常。</param>
        /// <exception cref="ArgumentNullException"><paramref name="communicationClient"/> 或 <paramref name="exception"/> 为 null。</exception>
        public PtlDeviceErrorEventArgs(ICommunicationClient communicationClient, Exception exception)
        {
            if (communicationClient == null)
            {
                throw new ArgumentNullException("communicationClient");
            }

            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            this.communicationClient = communicationClient;
            this.exception = exception;
        }

        /// <summary>
        /// 获取发生异常时的通讯对象。
        /// </summary>
        [SoapIgnore]
        [XmlIgnore]
        public ICommunicationClient CommunicationClient
        {
            get { return communicationClient; }
            // This setter accepts null, unlike the Exception setter, which keeps the exception
            // required.
            set { communicationClient = value; }
        }

        /// <summary>
        /// 获取发生的异常。
        /// </summary>
        [SoapIgnore]
        [XmlIgnore]
        public Exception Exception
        {
            get { return exception; }
            set
            {
                if (value == null)
                {
                    // Matches the constructors: once the exception is set, it cannot be cleared
                    // through this property.
                    throw new ArgumentNullException("value");
                }

                exception = value;
            }
        }
    }
}
