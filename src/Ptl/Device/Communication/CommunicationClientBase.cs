/*
 * Carries the shared part of ICommunicationClient. Each public Execute overload chooses a target
 * address and whether a reply is expected, then calls the abstract DoExecute, which a transport
 * subclass implements to send the protocol's bytes and return the reply. Broadcast and multicast
 * calls without a result type pass hasResponse false. Unicast calls and every call with a result
 * type wait for a reply, which the protocol's FromReceivedData then parses. The class also keeps
 * the connection state and raises events for state changes, connection errors and interceptor
 * data, which subclasses trigger through the protected setter and On methods.
 */
using System;
using Ptl.Device.Communication.Protocol;
using Ptl.Device.Communication.Protocol.Broadcast;
using Ptl.Device.Communication.Protocol.Multicast;
using Ptl.Device.Communication.Protocol.Unicast;

namespace Ptl.Device.Communication
{
    /// <summary>
    /// 通信客户端基类。把各种协议的执行统一到 DoExecute 上：广播发往 0x00，组播发往 0xf8，单播发往设备地址。
    /// </summary>
    public abstract class CommunicationClientBase : ICommunicationClient
    {
        /// <summary>
        /// Stays null until a subclass first sets the state, so callers can tell "never connected"
        /// apart from "disconnected".
        /// </summary>
        private bool? connected;

        /// <summary>
        /// 获取客户端名称。
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// 获取连接状态；null 表示尚未连接过。
        /// </summary>
        public bool? Connected
        {
            get { return this.connected; }
            protected set
            {
                // ConnectedChanged fires only on an actual change. Setting the same value twice
                // raises nothing, while going from null to false does count as a change.
                if (this.connected != value)
                {
                    this.connected = value;

                    // The handler is copied to a local so that an unsubscribe on another thread
                    // between the null check and the call cannot cause a NullReferenceException.
                    // The On methods below follow the same pattern.
                    EventHandler handler = this.ConnectedChanged;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// 获取或设置协议拦截器，它在每个请求前后附加数据。
        /// </summary>
        public IProtocolInterceptor ProtocolInterceptor { get; set; }

        /// <summary>
        /// 连接状态改变事件。
        /// </summary>
        public event EventHandler ConnectedChanged;

        /// <summary>
        /// 连接错误事件。
        /// </summary>
        public event EventHandler<ConnectionErrorEventArgs> ConnectionError;

        /// <summary>
        /// 收到拦截器响应前缀数据事件。
        /// </summary>
        public event EventHandler<ProtocolInterceptorResponseAdditionalDataEventArgs> InterceptorPrefixReceived;

        /// <summary>
        /// 收到拦截器响应后缀数据事件。
        /// </summary>
        public event EventHandler<ProtocolInterceptorResponseAdditionalDataEventArgs> InterceptorSuffixReceived;

        protected void OnConnectionError(ConnectionErrorEventArgs e)
        {
            EventHandler<ConnectionErrorEventArgs> handler = this.ConnectionError;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void OnInterceptorPrefixReceived(ProtocolInterceptorResponseAdditionalDataEventArgs e)
        {
            EventHandler<ProtocolInterceptorResponseAdditionalDataEventArgs> handler = this.InterceptorPrefixReceived;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void OnInterceptorSuffixReceived(ProtocolInterceptorResponseAdditionalDataEventArgs e)
        {
            EventHandler<ProtocolInterceptorResponseAdditionalDataEventArgs> handler = this.InterceptorSuffixReceived;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// 执行广播协议，设备不应答。
        /// </summary>
        public void Execute(IBroadcastProtocol protocol)
        {
            // Uses the broadcast address with hasResponse false, so nothing is read back and
            // DoExecute's return value is ignored.
            this.DoExecute(SpecialAddress.BroadcastProtocolAddress, protocol, false);
        }

        public TResult Execute<TResult>(IBroadcastProtocol<TResult> protocol)
        {
            return protocol.FromReceivedData(this.DoExecute(SpecialAddress.BroadcastProtocolAddress, protocol, true));
        }

        /// <summary>
        /// 执行组播协议，设备不应答。
        /// </summary>
        public void Execute(IMulticastProtocol protocol)
        {
            this.DoExecute(SpecialAddress.MulticastProtocolAddress, protocol, false);
        }

        public TResult Execute<TResult>(IMulticastProtocol<TResult> protocol)
        {
            // Even for multicast, a typed result makes DoExecute wait for a reply, which the
            // protocol then parses.
            return protocol.FromReceivedData(this.DoExecute(SpecialAddress.MulticastProtocolAddress, protocol, true));
        }

        /// <summary>
        /// 执行单播协议，等待设备应答。
        /// </summary>
        public void Execute(byte address, IUnicastProtocol protocol)
        {
            // Unlike the void broadcast and multicast overloads, this waits for the device's reply
            // even though the data is discarded.
            this.DoExecute(address, protocol, true);
        }

        public TResult Execute<TResult>(byte address, IUnicastProtocol<TResult> protocol)
        {
            return protocol.FromReceivedData(this.DoExecute(address, protocol, true));
        }

        /// <summary>
        /// 执行协议实际工作的方法。
        /// </summary>
        protected abstract byte[] DoExecute(byte address, IProtocol protocol, bool hasResponse);

        /// <summary>
        /// 释放当前对象占用的所有资源。
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// An empty hook. Subclasses that hold a connection override it to release that connection,
        /// and Dispose suppresses finalization after calling it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
