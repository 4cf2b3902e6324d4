/*
 * Exchanges framed commands with devices over one TCP connection: each request is one address
 * byte, the protocol bytes and a two-byte CRC, optionally wrapped in prefix and suffix bytes
 * chosen by a ProtocolInterceptor. DoExecute opens or reuses the socket through OpenConnection,
 * sends, and when a reply is expected keeps reading until a CRC-valid frame is in the buffer and
 * nothing more is pending. It then splits off the interceptor's prefix and suffix, checks address
 * and CRC, and returns the payload or null. Any failure after connecting closes the socket,
 * reconnects and rethrows, and a failed connect is padded to last at least the connect timeout.
 * The socket field is created lazily and set to null by Close.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Resources;

using Ptl.Device.Communication.Protocol;
using Ptl.Device.Log;
using Ptl.Device.Properties;

namespace Ptl.Device.Communication
{
    /// <summary>
    /// TCP透明传输通信客户端
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class TcpTransparentClient : CommunicationClientBase
    {
        /// <summary>
        /// 端点
        /// </summary>
        private IPEndPoint ipEndPoint;

        /// <summary>
        /// 连接超时(毫秒)
        /// </summary>
        private readonly int connectTimeout;

        /// <summary>
        /// 发送超时(毫秒)
        /// </summary>
        private readonly int sendTimeout;

        /// <summary>
        /// 接收超时(毫秒)
        /// </summary>
        private readonly int receiveTimeout;

        /// <summary>
        /// 帧间延时(毫秒)
        /// </summary>
        private readonly int interframeDelay;

        /// <summary>
        /// PTL管理使用的TCP接口
        /// </summary>
        private Socket socket;

        /// <summary>
        /// 获取通信客户端名称
        /// </summary>
        public override string Name
        {
            // This string is the log source name in Close and DoExecute.
            get { return ipEndPoint.ToString(); }
        }

        /// <summary>
        /// 获取IP端点
        /// </summary>
        public IPEndPoint IPEndPoint
        {
            get { return ipEndPoint; }
        }

        /// <summary>
        /// 获取连接超时(毫秒)
        /// </summary>
        public int ConnectTimeout
        {
            get { return this.connectTimeout; }
        }

        /// <summary>
        /// 获取发送超时(毫秒)
        /// </summary>
        public int SendTimeout
        {
            get { return this.sendTimeout; }
        }

        /// <summary>
        /// 获取接收超时(毫秒)
        /// </summary>
        public int ReceiveTimeout
        {
            get { return this.receiveTimeout; }
        }

        /// <summary>
        /// 获取帧间延时(毫秒)
        /// </summary>
        public int InterframeDelay
        {
            get { return this.interframeDelay; }
        }

        /// <summary>
        /// 初始化TCP透明传输通信客户端
        /// </summary>
        /// <param name="ipEndPoint">
        /// IP端点
        /// </param>
        public TcpTransparentClient(IPEndPoint ipEndPoint)
            : this(ipEndPoint, 1000, 500, 500, 10)
        {
        }

        /// <summary>
        /// 初始化TCP透明传输通信客户端
        /// </summary>
        /// <param name="ipEndPoint">
        /// IP端点
        /// </param>
        /// <param name="connectTimeoutInMilliseconds">
        /// 连接超时(毫秒)
        /// </param>
        /// <param name="sendTimeoutInMilliseconds">
        /// 发送超时(毫秒)
        /// </param>
        /// <param name="receiveTimeoutInMilliseconds">
        /// 接收超时(毫秒)
        /// </param>
        /// <param name="interframeDelayInMilliseconds">
        /// 帧间延时(毫秒)
        /// </param>
        public TcpTransparentClient(IPEndPoint ipEndPoint,
            int connectTimeoutInMilliseconds,
            int sendTimeoutInMilliseconds,
            int receiveTimeoutInMilliseconds,
            int interframeDelayInMilliseconds)
        {
            // The endpoint is required for connecting and for Name; the timeout values are stored
            // without checks.
            if (ipEndPoint == null)
            {
                throw new ArgumentNullException("ipEndPoint");
            }

            this.ipEndPoint = ipEndPoint;
            this.connectTimeout = connectTimeoutInMilliseconds;
            this.sendTimeout = sendTimeoutInMilliseconds;
            this.receiveTimeout = receiveTimeoutInMilliseconds;
            this.interframeDelay = interframeDelayInMilliseconds;
        }

        /// <summary>
        /// 打开连接
        /// </summary>
        private void OpenConnection()
        {
            // The start time lets the failure path pad each attempt to the connect timeout.
            DateTime now = DateTime.Now;

            try
            {
                // The socket is reused across calls and created only when null, that is on first
                // use or after Close.
                if (socket == null)
                {
                    //设置底层TCP/KeepAlive：单位ms
                    int iSocketOption = 1;
                    int iKeepAliveTime = 5000;//开启keepalive的空闲时长，或者每次正常发送心跳的周期
                    int iKeepAliveInterval = 5000;//单个keepalive的发送间隔
                    // The 12-byte block holds three 32-bit integers in machine byte order: the
                    // keep-alive on flag, the idle time before the first probe and the interval
                    // between probes, both 5000 ms here.
                    byte[] bytes = new byte[12];
                    BitConverter.GetBytes(iSocketOption).CopyTo(bytes, 0);
                    BitConverter.GetBytes(iKeepAliveTime).CopyTo(bytes, 4);
                    BitConverter.GetBytes(iKeepAliveInterval).CopyTo(bytes, 8);

                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 0);
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, this.sendTimeout);
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, this.receiveTimeout);
                    // Applies the keep-alive block built above to this socket.
                    socket.IOControl(IOControlCode.KeepAliveValues, bytes, null);

                    //1秒超时
                    IAsyncResult asyncResult = socket.BeginConnect(ipEndPoint, null, null);
                    // BeginConnect with a bounded wait limits the connect to connectTimeout
                    // milliseconds; on timeout the code raises SocketException 10060, the Winsock
                    // timed-out code, which the catch below turns into a connect exception.
                    if (asyncResult.AsyncWaitHandle.WaitOne(this.connectTimeout, false))
                    {
                        socket.EndConnect(asyncResult);
                    }
                    else
                    {
                        throw new SocketException(10060);
                    }
                }

                //确保接收缓冲区无残留数据，如果有则全部丢弃
                while (socket.Available > 0)
                {
                    // Runs before every send, also on a reused socket, so stale bytes from an
                    // earlier exchange are read and thrown away and the next reply starts at its
                    // first byte.
                    ReceiveAvailableData(socket.Available);
                }

                // Set only after connect and draining have both succeeded.
                Connected = true;
            }
            catch (Exception ex)
            {
                // Closing nulls the socket, so the next call builds a fresh one; the event reports
                // the error before the exception is thrown.
                Close();
                Connected = false;
                OnConnectionError(new ConnectionErrorEventArgs(ex));

                //确保每次调用至少间隔1秒
                int timeSpan = (int)(DateTime.Now - now).TotalMilliseconds;
                // With a 1000 ms timeout and a refusal after 30 ms, this sleeps 970 ms, so a
                // caller retrying in a loop tries at most about once per timeout period.
                if (timeSpan < this.connectTimeout)
                {
                    Thread.Sleep(this.connectTimeout - timeSpan);
                }

                throw new CommunicationClientConnectException(ex.Message, ex);
            }
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        private void Close()
        {
            // Does nothing when there is no socket, so it can be called repeatedly.
            if (socket != null)
            {
                try
                {
                    // Errors from Shutdown and from Close are caught and logged separately, so the
                    // socket is closed and the field nulled even when Shutdown fails.
                    if (socket.Connected)
                    {
                        socket.Shutdown(SocketShutdown.Both);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Write(this.Name, ex.ToString(), LogLevel.Error);
                }

                try
                {
                    socket.Close();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Write(this.Name, ex.ToString(), LogLevel.Error);
                }

                socket = null;
            }
        }

        /// <summary>
        /// 执行协议
        /// </summary>
        /// <param name="address">
        /// 设备地址
        /// </param>
        /// <param name="protocol">
        /// 协议
        /// </param>
        /// <param name="hasResponse">
        /// 是否有响应
        /// </param>
        /// <returns>
        /// 有响应则返回响应数据(去除地址码和CRC)；否则返回null
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// 参数为null
        /// </exception>
        protected override byte[] DoExecute(byte address, IProtocol protocol, bool hasResponse)
        {
            // The protocol is checked before any connect or send.
            if (protocol == null)
            {
                throw new ArgumentNullException("protocol");
            }

            //返回值
            byte[] responseData = null;

            //准备要发送的数据
            byte[] requestData = protocol.ToSendData();
            // actualRequestData keeps the address, payload and CRC frame without wrap bytes; the
            // interceptor's length queries below all use its length.
            requestData = PackRequestData(address, requestData);
            byte[] actualRequestData = requestData;//不包括前后附加数据

            //增加包裹数据
            ProtocolInterceptorRequestWrapDatas wrapDatas = null;
            if (this.ProtocolInterceptor != null)
            {
                // The interceptor picks prefix and suffix for this frame length; either may be
                // null and then adds nothing.
                wrapDatas = ProtocolInterceptor.PrepareRequestWrapDatas(actualRequestData.Length);
                List<byte> buffer = new List<byte>(
                    (wrapDatas.Prefix == null ? 0 : wrapDatas.Prefix.Length) +
                    actualRequestData.Length +
                    (wrapDatas.Suffix == null ? 0 : wrapDatas.Suffix.Length));
                if (wrapDatas.Prefix != null)
                {
                    buffer.AddRange(wrapDatas.Prefix);
                }
                buffer.AddRange(actualRequestData);
                if (wrapDatas.Suffix != null)
                {
                    buffer.AddRange(wrapDatas.Suffix);
                }
                requestData = buffer.ToArray();
            }

            //log
            bool isDefaultTextFileLogger = Logger.Instance.GetType() == typeof(DefaultTextFileLogger);
            // Traffic is logged only when the logger's exact type is DefaultTextFileLogger; a
            // subclass fails the type check above.
            DefaultTextFileLogger textFileLogger = Logger.Instance as DefaultTextFileLogger;
            // For Name "x" and address 10 the log name is "x(0x0A)".
            string logName = this.Name + "(0x" + address.ToString("X2") + ")";

            // Called outside the try, so a connect failure leaves as
            // CommunicationClientConnectException without the reconnect in the catch below.
            OpenConnection();//打开连接
            try
            {
                //发送指令
                socket.Send(requestData);
                if (isDefaultTextFileLogger)
                {
                    textFileLogger.Write(logName, string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.SentDataFormat,
                        address,
                        BitConverter.ToString(requestData)));
                }

                //接收返回值
                if (hasResponse)
                {
                    //尝试分别接收附加数据
                    byte[] prefixData = null;
                    if (this.ProtocolInterceptor != null)
                    {
                        // A positive prefix length is read exactly and in full before the frame
                        // and reported through the prefix event.
                        int prefixLength = this.ProtocolInterceptor.GetResponsePrefixLength(actualRequestData.Length, wrapDatas);
                        if (prefixLength > 0)
                        {
                            prefixData = ReceiveAvailableData(prefixLength);
                            OnInterceptorPrefixReceived(new ProtocolInterceptorResponseAdditionalDataEventArgs(wrapDatas, prefixData));
                        }
                    }

                    //接收响应数据(不包括附加数据)
                    // A suffix may come in the same burst as the frame, so the CRC check below
                    // leaves it out.
                    int suffixLength = this.ProtocolInterceptor == null ? 0 : this.ProtocolInterceptor.GetResponseSuffixLength(actualRequestData.Length, wrapDatas);
                    // Replies are read into a fixed 1024-byte buffer; the first Receive blocks
                    // until data arrives or the socket's receive timeout fires.
                    byte[] rawResponseData = new byte[1024];
                    int totalReceive = this.socket.Receive(rawResponseData, 0, rawResponseData.Length, SocketFlags.None);
                    // Then polls up to receiveTimeout times, sleeping at least 1 ms each, and adds
                    // whatever is pending.
                    for (int i = 0; i < this.receiveTimeout; ++i)
                    {
                        Thread.Sleep(1);

                        if (this.socket.Available > 0)
                        {
                            totalReceive += socket.Receive(
                                rawResponseData,
                                totalReceive,
                                rawResponseData.Length - totalReceive,
                                SocketFlags.None);
                        }

                        // Three bytes is the least a frame can be: address plus two CRC bytes.
                        // With suffixLength 2 and 9 bytes received, the CRC is computed over bytes
                        // 0 to 4 and compared with bytes 5 and 6, and bytes 7 and 8 are the
                        // suffix.
                        if (totalReceive >= 3 + suffixLength)
                        {
                            byte[] actualCrc = Crc.Calculate(rawResponseData, 0, totalReceive - suffixLength - 2);//校验数据
                            if (actualCrc[0] == rawResponseData[totalReceive - suffixLength - 2] &&
                                actualCrc[1] == rawResponseData[totalReceive - suffixLength - 2 + 1])
                            {
                                // After a CRC match the loop waits 1 ms and stops only if nothing
                                // more is pending, so a short run of bytes that happens to pass
                                // the check is not taken as the whole frame while data is still
                                // arriving. If the loop runs out, whatever arrived is used.
                                Thread.Sleep(1);
                                if (this.socket.Available == 0)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    //尝试分别接收附加数据
                    byte[] suffixData = null;
                    if (this.ProtocolInterceptor != null)
                    {
                        // The suffix is cut from the end and totalReceive is reduced, so the
                        // address and CRC checks below see only the frame.
                        if (suffixLength > 0 && totalReceive >= suffixLength)
                        {
                            // The suffix was received with the frame: it is the last bytes.
                            suffixData = new byte[suffixLength];
                            totalReceive -= suffixLength;
                            Array.Copy(rawResponseData, totalReceive, suffixData, 0, suffixLength);
                            OnInterceptorSuffixReceived(new ProtocolInterceptorResponseAdditionalDataEventArgs(wrapDatas, suffixData));
                        }
                    }

                    //组装响应数据字节数组
                    List<byte> actualResponseBuffer = new List<byte>(
                        (prefixData == null ? 0 : prefixData.Length) + 
                        totalReceive +
                        (suffixData == null ? 0 : suffixData.Length));
                    // The assembled buffer with prefix and suffix is used only for the
                    // received-data log.
                    if (prefixData != null)
                    {
                        actualResponseBuffer.AddRange(prefixData);
                    }
                    for (int i = 0; i < totalReceive; ++i)
                    {
                        actualResponseBuffer.Add(rawResponseData[i]);
                    }
                    if (suffixData != null)
                    {
                        actualResponseBuffer.AddRange(suffixData);
                    }

                    //文本输出调试
                    if (isDefaultTextFileLogger)
                    {
                        textFileLogger.Write(logName, string.Format(
                            CultureInfo.CurrentCulture,
                            Resources.ReceivedDataFormat,
                            address,
                            BitConverter.ToString(actualResponseBuffer.ToArray())));
                    }

                    //校验
                    byte actualAddress = rawResponseData[0];
                    // On an address mismatch, a too-short frame or a CRC mismatch, a warning is
                    // logged and responseData stays null, so the caller gets null rather than an
                    // exception.
                    if (actualAddress != address)
                    {
                        Logger.Instance.Write(logName,
                            string.Format(CultureInfo.CurrentCulture,
                            Resources.DeviceAddressNotTheSameFormat,
                            actualAddress,
                            address),
                            LogLevel.Warning);
                    }
                    else if (totalReceive < 3)
                    {
                        // Too short to hold a CRC.
                        Logger.Instance.Write(logName, Resources.CrcNotTheSameFormat, LogLevel.Warning);
                    }
                    else
                    {
                        // The CRC is recomputed over the frame with the suffix already removed.
                        byte[] actualCrc = Crc.Calculate(rawResponseData, 0, totalReceive - 2);//校验数据
                        if (actualCrc[0] != rawResponseData[totalReceive - 2] ||
                            actualCrc[1] != rawResponseData[totalReceive - 2 + 1])
                        {
                            Logger.Instance.Write(logName,
                                string.Format(CultureInfo.CurrentCulture,
                                Resources.CrcNotTheSameFormat,
                                BitConverter.ToString(rawResponseData, totalReceive - 2, 2),
                                BitConverter.ToString(actualCrc)),
                                LogLevel.Warning);
                        }
                        else
                        {
                            //提取有用数据：去掉地址和CRC，都是纯指令
                            responseData = new byte[totalReceive - 1 - 2];
                            // The payload drops the address byte and the two CRC bytes; a 7-byte
                            // frame gives 4 bytes.
                            Array.Copy(rawResponseData, 1, responseData, 0, responseData.Length);
                        }
                    }
                }
                else
                {
                    // With no reply expected, this pause spaces the next frame on the link by
                    // interframeDelay.
                    Thread.Sleep(this.interframeDelay);
                }
            }
            catch
            {
                // Any failure after connecting closes the socket and reconnects before rethrowing;
                // if that reconnect fails, its CommunicationClientConnectException is thrown in
                // place of the original error.
                Close();
                OpenConnection();
                throw;
            }

            // Null when no reply was expected or the reply failed a check.
            return responseData;
        }

        /// <summary>
        /// 接收所有可用数据
        /// </summary>
        /// <param name="length">
        /// 待接收长度
        /// </param>
        /// <returns>
        /// 接收到的数据
        /// </returns>
        private byte[] ReceiveAvailableData(int length)
        {
            // Reads exactly length bytes, looping over partial receives; each Receive writes at
            // offset data.Length - length, just after the bytes already read.
            byte[] data = new byte[length];

            while (length > 0)
            {
                int receive = this.socket.Receive(data, data.Length - length, length, SocketFlags.None);
                // A zero-byte receive means the peer closed the connection; it is raised as a
                // SocketException so callers treat it as a failure.
                if (receive == 0)
                {
                    throw new SocketException(10058);
                }
                length -= receive;
            }

            return data;
        }

        /// <summary>
        /// 打包请求数据
        /// </summary>
        /// <param name="address">
        /// 设备地址
        /// </param>
        /// <param name="originData">
        /// 原始PTL指令数据
        /// </param>
        /// <returns>
        /// 打包的请求数据
        /// </returns>
        private static byte[] PackRequestData(byte address, byte[] originData)
        {
            //没有toSend数据就表示仅发送地址码和校验码
            if (originData == null)
            {
                // Null data is treated as empty, giving a 3-byte frame of address and CRC only.
                originData = new byte[0];
            }

            // Layout: address at index 0, payload from index 1, CRC in the last two bytes.
            byte[] requestData = new byte[1 + originData.Length + 2];
            requestData[0] = address;
            Array.Copy(originData, 0, requestData, 1, originData.Length);

            // The CRC covers the address and the payload, everything except the last two bytes.
            byte[] crcBuffer = Crc.Calculate(requestData, 0, requestData.Length - 2);
            Array.Copy(crcBuffer, 0, requestData, requestData.Length - 2, crcBuffer.Length);

            return requestData;
        }

        /// <summary>
        /// 由派生类重写的释放系统资源的方法(包含释放托管资源或非托管资源)
        /// </summary>
        /// <param name="disposing">
        /// 是否释放托管的系统资源
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The socket is closed whether or not disposing is true; only the endpoint reference
            // is limited to the disposing path.
            base.Dispose(disposing);

            Close();

            if (disposing)
            {
                this.ipEndPoint = null;
            }
        }

        /// <summary>
        /// 为TcpTransparentClient提供开始释放资源操作的机会
        /// </summary>
        ~TcpTransparentClient()
        {
            // The finalizer passes false, so the socket is still closed but the endpoint field is
            // left as it is.
            Dispose(false);
        }
    }
}
