namespace Ptl.Device.Communication.XGateConfig
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Net;
    using System.Net.Sockets;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Ptl.Device.Log;
    using XGateConfigCodec;

    /// <summary>
    /// Carries both what discovery parses from a reply and what configuration sends. The codec
    /// reads and fills these fields; the executor only hands the entity through.
    /// </summary>
    [Serializable]
    public class XGateConfigEntity
    {
        public string MAC { get; set; }
        public string IP { get; set; }
        public string Mask { get; set; }
        public string Gateway { get; set; }
        public string DeviceType { get; set; }
        public string Version { get; set; }
        public string SerialNumber { get; set; }
        public bool HasPassword { get; set; }
        /// <summary>
        /// Both passwords reach the codec request builders and validators together with the rest of
        /// the entity.
        /// </summary>
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }

    /// <summary>
    /// X-Gate 配置器
    /// </summary>
    public class XGateConfigExecutor
    {
        /// <summary>
        /// 默认端口
        /// </summary>
        public const int DefaultMulticastPort = 25153;
        /// <summary>
        /// 配置器默认的异步搜索时间。默认2秒
        /// </summary>
        public static readonly TimeSpan DefaultSearchProtocolTimeout = System.TimeSpan.FromSeconds(2);
        /// <summary>
        /// 配置器进行非搜索协议的同步通信的等待时间。默认3秒
        /// </summary>
        public static readonly TimeSpan DefaultUsualProtocolTimeout = System.TimeSpan.FromSeconds(3);
        /// <summary>
        /// IP:25153的内置UDP广播地址
        /// </summary>
        public static readonly IPAddress DefaultMulticastAddress = IPAddress.Parse("255.255.255.255");
        /// <summary>
        /// Every UDP socket binds to this endpoint, and the TCP paths use only its address, as the
        /// remote host. The parameterless constructor gives IPAddress.Any on port 25153.
        /// </summary>
        private readonly System.Net.IPEndPoint localEndPoint;
        /// <summary>
        /// Destination for every UDP request. It is also the initial value given to Receive, always
        /// through a local copy, so the field itself never changes.
        /// </summary>
        private readonly System.Net.IPEndPoint multicastEndPoint;
        /// <summary>
        /// Fixed listening window of both search methods. They always wait this long, even if every
        /// device answered earlier.
        /// </summary>
        private readonly TimeSpan searchProtocolTimeout;
        /// <summary>
        /// Upper bound on the wait for one reply in SendUdpRequest and SendTcpRequest.
        /// </summary>
        private readonly TimeSpan usualProtocolTimeout;

        /// <summary>
        /// 创建默认 UDP 端口的配置器实例
        /// </summary>
        public XGateConfigExecutor() : this(IPAddress.Any)
        {
        }

        /// <summary>
        /// Binds to the given local address on port 25153, the same port it broadcasts to, with the
        /// default 2 s search and 3 s usual timeouts.
        /// </summary>
        public XGateConfigExecutor(IPAddress localIP)
            : this(new IPEndPoint(localIP, DefaultMulticastPort),
                   new IPEndPoint(DefaultMulticastAddress, DefaultMulticastPort),
                   DefaultSearchProtocolTimeout,
                   DefaultUsualProtocolTimeout)
        {
        }

        /// <summary>
        /// Rejects null endpoints. The timeouts are not checked and are later cast with
        /// (int)TotalMilliseconds, so 2 s becomes a 2000 ms wait.
        /// </summary>
        public XGateConfigExecutor(IPEndPoint localEndPoint, IPEndPoint multicastEndPoint, TimeSpan searchProtocolTimeout, TimeSpan usualProtocolTimeout)
        {
            if (localEndPoint == null)
            {
                throw new ArgumentNullException("localEndPoint");
            }
            if (multicastEndPoint == null)
            {
                throw new ArgumentNullException("multicastEndPoint");
            }
            this.localEndPoint = localEndPoint;
            this.multicastEndPoint = multicastEndPoint;
            this.searchProtocolTimeout = searchProtocolTimeout;
            this.usualProtocolTimeout = usualProtocolTimeout;
        }

        /// <summary>
        /// 初始化一台 GMC。
        /// </summary>
        /// <param name="entity">已知 GMC 的 MAC 地址的全量数据 <see cref="XGateConfigEntity"/>。</param>
        /// <returns>配置执行成功返回 true，否则返回 false</returns>
        public bool Initialize(XGateConfigEntity entity)
        {
            // After a timeout the response is null, and it goes to ValidateSerialNumberResponse
            // unchanged.
            var cmd = XGateConfigPacketCodec.BuildSerialNumberRequest(entity);
            var responseMessages = SendUdpRequest(cmd);
            return XGateConfigPacketCodec.ValidateSerialNumberResponse(entity, responseMessages);
        }

        /// <summary>
        /// 向指定网络内的设备进行广播，搜索设备信息
        /// </summary>
        /// <returns>获取到的设备集合</returns>
        public Collection<XGateConfigEntity> Search()
        {
            // Logs only when the global logger's type is exactly DefaultTextFileLogger, so logger
            // is used only after a successful cast.
            var loggerIsTxt = Logger.Instance.GetType() == typeof(DefaultTextFileLogger);
            var logger = Logger.Instance as DefaultTextFileLogger;

            var requestCmd = XGateConfigPacketCodec.BuildDiscoveryRequest();
            var rets = new List<byte[]>();

            // Binding to localEndPoint makes datagrams sent to that port arrive here. Every
            // datagram is kept, including one equal to the request, and ParseDeviceInfo decides
            // which become entities.
            using (var udpClient = new UdpClient(this.localEndPoint))
            {
                udpClient.Send(requestCmd, requestCmd.Length, this.multicastEndPoint);
                if (loggerIsTxt)
                {
                    logger.Log(GetType().Name, string.Format(CultureInfo.CurrentCulture, Properties.Resources.SentDataFormat, this.multicastEndPoint, BitConverter.ToString(requestCmd)));
                }

                // The loop never ends by itself. Each datagram is appended, and any exception just
                // restarts Receive, so only Abort stops the thread.
                var receiveThread = new Thread(delegate()
                {
                    while (true)
                    {
                        try
                        {
                            // A fresh copy per datagram keeps Receive's ref parameter from
                            // overwriting the field.
                            var ep = this.multicastEndPoint;
                            var retCmd = udpClient.Receive(ref ep);
                            if (loggerIsTxt)
                            {
                                logger.Log(GetType().Name, string.Format(CultureInfo.CurrentCulture, Properties.Resources.ReceivedDataFormat, ep, BitConverter.ToString(retCmd)));
                            }
                            rets.Add(retCmd);
                        }
                        catch { }
                    }
                });

                receiveThread.Start();
                // Search always takes the full window, 2000 ms by default, however many devices
                // have already answered.
                Thread.Sleep((int)this.searchProtocolTimeout.TotalMilliseconds);
                receiveThread.Abort();
                // The list is read below only once the thread can no longer add to it.
                receiveThread.Join();
            }

            // 协议解析
            var resultList = new Collection<XGateConfigEntity>();
            // Parsing runs on the caller's thread after the socket is disposed. There is one
            // entity per accepted reply, so a device that answers twice appears twice.
            foreach (var ret in rets)
            {
                var xGateEntity = XGateConfigPacketCodec.ParseDeviceInfo(ret);
                if (xGateEntity != null)
                {
                    resultList.Add(xGateEntity);
                }
            }
            // Empty when no device answered or the codec rejected every reply.
            return resultList;
        }

        /// <summary>
        /// 向指定网络内的设备进行广播，搜索设备信息
        /// </summary>
        /// <returns>获取到的设备集合</returns>
        public Collection<XGateConfigEntity> SearchMXGate()
        {
            

            // Uses the same collection scheme over one TCP connection: the discovery request is
            // written to the stream, and each Read result, up to 1024 bytes, is stored as one
            // reply.
            var loggerIsTxt = Logger.Instance.GetType() == typeof(DefaultTextFileLogger);
            var logger = Logger.Instance as DefaultTextFileLogger;

            var requestCmd = XGateConfigPacketCodec.BuildDiscoveryRequest();
            var rets = new List<byte[]>();

            // The TcpClient constructor connects at once and throws if it cannot. The remote host
            // is localEndPoint's address, although the send log below prints multicastEndPoint.
            using (var tcpClient = new TcpClient(localEndPoint.Address.ToString(), XGate.DefaultIPEndPointPort))
            {
                var netStream = tcpClient.GetStream();

                netStream.Write(requestCmd, 0, requestCmd.Length);
                if (loggerIsTxt)
                {
                    logger.Log(GetType().Name, string.Format(CultureInfo.CurrentCulture, Properties.Resources.SentDataFormat, multicastEndPoint, BitConverter.ToString(requestCmd)));
                }
                
                // Read blocks until data arrives, the stream ends or an exception occurs, and
                // exceptions restart the loop. Once the caller closes the stream, CanRead is false
                // and the thread sleeps in 1 ms steps until Abort.
                var receiveThread = new Thread(delegate()
                {
                    while (true)
                    {
                        try
                        {
                            if (netStream.CanRead)
                            {
                                // Chunk boundaries are those of the stream reads, and each chunk
                                // is later parsed on its own.
                                byte[] bytes = new Byte[1024];
                                int numBytesRead = netStream.Read(bytes, 0, bytes.Length);
                                // Zero bytes: the device has closed its side, nothing more comes.
                                if (numBytesRead == 0)
                                {
                                    break;
                                }
                                byte[] data = new byte[numBytesRead];
                                System.Array.Copy(bytes, data, numBytesRead);
                                if (loggerIsTxt)
                                {
                                    logger.Log(GetType().Name, string.Format(CultureInfo.CurrentCulture, Properties.Resources.ReceivedDataFormat, localEndPoint.Address.ToString(), BitConverter.ToString(data)));
                                }
                                rets.Add(data);
                            }
                            else
                            {
                                Thread.Sleep(1);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                });

                receiveThread.Start();
                Thread.Sleep((int)this.searchProtocolTimeout.TotalMilliseconds);
                // Closing the stream and client first ends a blocking Read. Abort and Join then
                // ensure rets is no longer written once it is parsed.
                netStream.Close();
                tcpClient.Close();
                receiveThread.Abort();
                receiveThread.Join();
            }

            // 协议解析
            var resultList = new Collection<XGateConfigEntity>();
            foreach (var ret in rets)
            {
                var xGateEntity = XGateConfigPacketCodec.ParseDeviceInfo(ret);
                if (xGateEntity != null)
                {
                    resultList.Add(xGateEntity);
                }
            }
            return resultList;
        }

        /// <summary>
        /// 配置已知 MAC 的 GMC。该方法有超时性，当 GMC 已判知 IP 地址有可能会成功接收而等待。
        /// </summary>
        /// <param name="entity">已知 GMC 的 MAC 地址的全量数据 <see cref="XGateConfigEntity"/>。</param>
        /// <returns>配置执行成功返回 true，否则返回 false</returns>
        public bool Config(XGateConfigEntity entity)
        {
            // The entity goes to both the builder and the validator, so the reply is checked
            // against the same data that was sent. A null response after a timeout is passed on as
            // is.
            var requestCmd = XGateConfigPacketCodec.BuildNetworkSettingsRequest(entity);
            var responseMessages = SendUdpRequest(requestCmd);

            return XGateConfigPacketCodec.ValidateNetworkSettingsResponse(entity, responseMessages);
        }

        /// <summary>
        /// 重置已知 MAC 的 GMC
        /// </summary>
        /// <param name="entity">已知 GMC 的 MAC 地址的全量数据 <see cref="XGateConfigEntity"/>。</param>
        /// <returns>配置执行成功返回 true，否则返回 false</returns>
        public bool Reboot(XGateConfigEntity entity)
        {
            // Sends the authenticate request; success depends only on the codec's check of the one
            // reply.
            var requestCmd = XGateConfigPacketCodec.BuildAuthenticateRequest(entity);
            var responseMessages = SendUdpRequest(requestCmd);

            return XGateConfigPacketCodec.ValidateAuthenticateResponse(entity, responseMessages);
        }

        /// <summary>
        /// Sends one broadcast and keeps only the first datagram other than its own request received
        /// within usualProtocolTimeout. Returns null when nothing arrives, which is left to the codec
        /// validators.
        /// </summary>
        private Byte[] SendUdpRequest(Byte[] requestCmd)
        {
            var loggerIsTxt = Logger.Instance.GetType() == typeof(DefaultTextFileLogger);
            var logger = Logger.Instance as DefaultTextFileLogger;
            Byte[] responseMessages = null;
            // Each request uses its own socket bound to localEndPoint and disposed before return,
            // which frees the port for the next call.
            using (var udpClient = new UdpClient(this.localEndPoint))
            {

                udpClient.Send(requestCmd, requestCmd.Length, this.multicastEndPoint);
                if (loggerIsTxt)
                {
                    logger.Log(GetType().Name, string.Format(CultureInfo.CurrentCulture, Properties.Resources.SentDataFormat, this.multicastEndPoint, BitConverter.ToString(requestCmd)));
                }

                var receiveThread = new Thread(delegate()
                {
                    while (true)
                    {
                        try
                        {
                            var ep = this.multicastEndPoint;
                            var data = udpClient.Receive(ref ep);
                            // The broadcast comes back to this bound port too: that is not the reply.
                            if (data.SequenceEqual(requestCmd))
                            {
                                continue;
                            }
                            // Only the first datagram that is not the echo is kept, and the break
                            // below then ends the thread.
                            responseMessages = data;
                            if (loggerIsTxt)
                            {
                                logger.Log(GetType().Name, string.Format(CultureInfo.CurrentCulture, Properties.Resources.ReceivedDataFormat, ep, BitConverter.ToString(responseMessages)));
                            }
                        }
                        catch { continue; }
                        break;
                    }
                });

                receiveThread.Start();
                // Waits at most usualProtocolTimeout, 3000 ms by default. A reply arriving later
                // is lost when the socket is disposed.
                receiveThread.Join((int)this.usualProtocolTimeout.TotalMilliseconds);
                // 监听失败则中断
                if (receiveThread.ThreadState != ThreadState.Stopped)
                {
                    receiveThread.Abort();
                }
            }

            // Written by the receive thread: the reply, or null if none arrived in time.
            return responseMessages;
        }

        /// <summary>
        /// 配置已知 MAC 的 GMC。该方法有超时性，当 GMC 已判知 IP 地址有可能会成功接收而等待。
        /// </summary>
        /// <param name="entity">已知 GMC 的 MAC 地址的全量数据 <see cref="XGateConfigEntity"/>。</param>
        /// <returns>配置执行成功返回 true，否则返回 false</returns>
        public bool ConfigM(XGateConfigEntity entity)
        {
            // Same request and check as Config, but sent over TCP through SendTcpRequest.
            var requestCmd = XGateConfigPacketCodec.BuildNetworkSettingsRequest(entity);
            var responseMessages = SendTcpRequest(requestCmd);

            return XGateConfigPacketCodec.ValidateNetworkSettingsResponse(entity, responseMessages);
        }

        /// <summary>
        /// 重置已知 MAC 的 GMC
        /// </summary>
        /// <param name="entity">已知 GMC 的 MAC 地址的全量数据 <see cref="XGateConfigEntity"/>。</param>
        /// <returns>配置执行成功返回 true，否则返回 false</returns>
        public bool RebootM(XGateConfigEntity entity)
        {
            // Same request and check as Reboot, but sent over TCP through SendTcpRequest.
            var requestCmd = XGateConfigPacketCodec.BuildAuthenticateRequest(entity);
            var responseMessages = SendTcpRequest(requestCmd);

            return XGateConfigPacketCodec.ValidateAuthenticateResponse(entity, responseMessages);
        }

        /// <summary>
        /// Connects over TCP, writes the request and keeps the bytes of the first completed Read,
        /// up to 1024. The caller waits up to usualProtocolTimeout, closes the stream and client,
        /// and aborts the thread if it still runs. Returns null when no Read completed. Returns an
        /// empty array when the first Read returned zero bytes because the peer had closed.
        /// </summary>
        private Byte[] SendTcpRequest(Byte[] requestCmd)
        {
            var loggerIsTxt = Logger.Instance.GetType() == typeof(DefaultTextFileLogger);
            var logger = Logger.Instance as DefaultTextFileLogger;
            Byte[] responseMessages = null;

            using (var tcpClient = new TcpClient(localEndPoint.Address.ToString(), XGate.DefaultIPEndPointPort))
            {

                var netStream = tcpClient.GetStream();
                netStream.Write(requestCmd, 0, requestCmd.Length);
                if (loggerIsTxt)
                {
                    logger.Log(GetType().Name, string.Format(CultureInfo.CurrentCulture, Properties.Resources.SentDataFormat, multicastEndPoint, BitConverter.ToString(requestCmd)));
                }

                var receiveThread = new Thread(delegate()
                {
                    while (true)
                    {
                        try
                        {
                            if (netStream.CanRead)
                            {
                                byte[] bytes = new Byte[1024];
                                int numBytesRead = netStream.Read(bytes, 0, bytes.Length);
                                responseMessages = new byte[numBytesRead];
                                System.Array.Copy(bytes, responseMessages, numBytesRead);
                                if (loggerIsTxt)
                                {
                                    logger.Log(GetType().Name, string.Format(CultureInfo.CurrentCulture, Properties.Resources.ReceivedDataFormat, localEndPoint.Address.ToString(), BitConverter.ToString(responseMessages)));
                                }
                                break;
                            }
                            else
                            {
                                Thread.Sleep(1);
                            }
                        }
                        catch
                        {
                            // A failing Read is retried. After the caller closes the stream,
                            // CanRead is false and the loop sleeps until aborted.
                            continue;
                        }

                    }
                });

                receiveThread.Start();
                receiveThread.Join((int)this.usualProtocolTimeout.TotalMilliseconds);
                // Closing right after Join also unblocks a Read still waiting, before the thread
                // state is checked.
                netStream.Close();
                tcpClient.Close();
                // 监听失败则中断
                if (receiveThread.ThreadState != ThreadState.Stopped)
                {
                    receiveThread.Abort();
                }
            }

            // Holds the first reply, an empty array, or null.
            return responseMessages;
        }
    }
}
