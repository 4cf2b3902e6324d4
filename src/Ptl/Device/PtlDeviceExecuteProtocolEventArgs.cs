/*
 * Records one protocol sent through a communication client, together with the send's start and end
 * times. The client and protocol are required both in the constructor and in their setters; the
 * times are stored as given. The debugger shows the elapsed span EndTime - BeginTime.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;
using Ptl.Device.Communication;
using Ptl.Device.Communication.Protocol.Unicast;

namespace Ptl.Device
{
    /// <summary>
    /// <see cref="PtlDevice"/> 发出指定协议的事件数据。
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("TimeSpan = {EndTime - BeginTime}")]
    public class PtlDeviceExecuteProtocolEventArgs : EventArgs
    {
        /// <summary>
        /// Binary serialization drops the client but keeps the protocol and the times; the ignore
        /// attributes leave out both client and protocol in XML and SOAP, so only the two times
        /// appear there.
        /// </summary>
        [NonSerialized]
        private ICommunicationClient communicationClient;
        private IUnicastProtocol protocol;
        private DateTime beginTime;
        private DateTime endTime;

        /// <summary>
        /// Leaves client and protocol null and both times at the DateTime default; being private,
        /// it is not reachable from outside code.
        /// </summary>
        private PtlDeviceExecuteProtocolEventArgs()
        {
        }

        /// <summary>
        /// 使用指定的通信对象和协议初始化 <see cref="PtlDeviceExecuteProtocolEventArgs"/> 的新实例。
        /// </summary>
        /// <param name="communicationClient">用于协议传输的通信对象。</param>
        /// <param name="protocol">要发出的协议。</param>
        /// <param name="beginTime">发出协议的开始时间。</param>
        /// <param name="endTime">发出协议的结束时间。</param>
        public PtlDeviceExecuteProtocolEventArgs(ICommunicationClient communicationClient, IUnicastProtocol protocol, DateTime beginTime, DateTime endTime)
        {
            if (communicationClient == null)
            {
                throw new ArgumentNullException("communicationClient");
            }

            if (protocol == null)
            {
                throw new ArgumentNullException("protocol");
            }

            this.communicationClient = communicationClient;
            this.protocol = protocol;
            // The order of the times is not checked, so an end before the start gives a negative
            // span in the debugger display.
            this.beginTime = beginTime;
            this.endTime = endTime;
        }

        /// <summary>
        /// 获取用于协议通信传输的通信对象。
        /// </summary>
        [SoapIgnore]
        [XmlIgnore]
        public ICommunicationClient CommunicationClient
        {
            get { return communicationClient; }
            set 
            {
                if (value == null)
                {
                    // Refusing null here, as the constructor does, keeps the client set on any
                    // constructed instance until binary deserialization clears it.
                    throw new ArgumentNullException("value");
                }

                communicationClient = value;
            }
        }

        /// <summary>
        /// 获取发出的协议。
        /// </summary>
        [SoapIgnore]
        [XmlIgnore]
        public IUnicastProtocol Protocol
        {
            get { return protocol; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                protocol = value;
            }
        }

        /// <summary>
        /// 获取发送协议的开始时间。
        /// </summary>
        public DateTime BeginTime
        {
            // BeginTime and EndTime are the only properties that XML serialization includes.
            get { return beginTime; }
            set { beginTime = value; }
        }

        /// <summary>
        /// 获取发出协议的结束时间。
        /// </summary>
        public DateTime EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }
    }
}
