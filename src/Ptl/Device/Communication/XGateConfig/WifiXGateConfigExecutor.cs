/*
 * Configures and reboots a Wi-Fi X-Gate module over UDP, using single-line ASCII commands sent to
 * port 48899 at the module's current address. Each public operation opens a socket through
 * CreateSocket, which exchanges an assist request and an "+ok" acknowledgement. Commands then go
 * through Communicate, which waits up to five seconds for one reply. ConfigAndReboot sends r1,
 * then c0 to c3 and c5 in a fixed order, stopping at the first reply that does not start with
 * "+ok". Reboot checks a password from the r1 reply before sending c5. When either operation
 * fails, it sends r0 and returns false after the socket is disposed.
 */
namespace Ptl.Device.Communication.XGateConfig
{
    using System;
    using System.Globalization;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using Ptl.Device.Log;

    /// <summary>
    /// Holds no instance state: every call builds its own endpoint and socket, so separate calls
    /// never share a connection.
    /// </summary>
    public class WifiXGateConfigExecutor
    {
        /// <summary>
        /// Web登录用户名
        /// </summary>
        public const string WebUserName = "admin";
        /// <summary>
        /// 默认通信端口
        /// </summary>
        public const int DefaultPort = 48899;

        /// <summary>
        /// Written to the log in place of the command and its reply when Communicate gets
        /// hideContent, as for r1, c1 and c3, which carry passwords.
        /// </summary>
        private const string HiddenLogText = "***";

        /// <summary>
        /// 通信协议超时。默认2秒
        /// </summary>
        public static readonly TimeSpan DefaultConnectProtocolTimeout = TimeSpan.FromSeconds(2);
        /// <summary>
        /// 常规通信超时。默认5秒
        /// </summary>
        public static readonly TimeSpan DefaultUsualProtocolTimeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Returns true only when every step from r1 through c5 gets a reply starting with "+ok".
        /// IPAddress.Parse throws for a malformed OldIP before any socket exists. Because of the
        /// nesting, a step is sent only after the previous one succeeded. For example, if the c1
        /// reply is null after its timeout, then c2, c3 and c5 are never sent, and control falls
        /// through to r0 and false.
        /// </summary>
        public bool ConfigAndReboot(WifiXGateConfigEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            IPEndPoint multicastEndPoint = new IPEndPoint(IPAddress.Parse(entity.OldIP), DefaultPort);

            using (var socket = CreateSocket(multicastEndPoint))
            {
                // The r1 reply is only checked for "+ok" here. Unlike Reboot, no password is
                // compared before configuration. It is hidden in the log, because the reply
                // contains the device password.
                string findDeviceCommand = "r1";
                string findDevice = Communicate(socket, multicastEndPoint, findDeviceCommand, true);
                if (IsOkData(findDevice))
                {
                    // 连接AP
                    var connectAPCommand = string.Format(CultureInfo.InvariantCulture, "c0,{0}", entity.ApSsid);
                    var connectAP = Communicate(socket, multicastEndPoint, connectAPCommand);
                    if (IsOkData(connectAP))
                    {
                        // The two Convert methods map the enum values to the module's keywords.
                        // The AP password makes this exchange hidden in the log.
                        var configWirelessSecurityCommand = string.Format(CultureInfo.InvariantCulture, "c1,{0},{1},{2}", ConvertWifiSecurityType(entity.ApSecurityType), ConvertWifiEncryptionType(entity.ApEncryptionType), entity.ApPassword);
                        var configWirelessSecurity = Communicate(socket, multicastEndPoint, configWirelessSecurityCommand, true);
                        if (IsOkData(configWirelessSecurity))
                        {
                            // NewIP, Mask and Gateway are inserted as strings, in that order,
                            // without being parsed here.
                            var configIPAddressCommand = string.Format(CultureInfo.InvariantCulture, "c2,{0},{1},{2}", entity.NewIP, entity.Mask, entity.Gateway);
                            var configIPAddress = Communicate(socket, multicastEndPoint, configIPAddressCommand);
                            if (IsOkData(configIPAddress))
                            {
                                var configWebPasswordCommand = string.Format(CultureInfo.InvariantCulture, "c3,{0},{1}", WebUserName, entity.NewPassword);
                                var configWebPassword = Communicate(socket, multicastEndPoint, configWebPasswordCommand, true);
                                if (IsOkData(configWebPassword))
                                {
                                    // Reboot comes last, after every setting has been
                                    // acknowledged; its reply alone decides the result.
                                    var rebootCommand = "c5";
                                    var reboot = Communicate(socket, multicastEndPoint, rebootCommand);
                                    return IsOkData(reboot);
                                }
                            }
                        }
                    }
                }
                // Reached after any failed step. Its reply is ignored, and the method returns
                // false.
                var regainCommand = "r0";
                Communicate(socket, multicastEndPoint, regainCommand);
            }
            return false;
        }

        /// <summary>
        /// Reboots only when the password reported in the r1 reply equals OldPassword or
        /// NewPassword, so it works both before and after a password change. Returns true only if
        /// the c5 reply starts with "+ok".
        /// </summary>
        public bool Reboot(WifiXGateConfigEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            IPEndPoint multicastEndPoint = new IPEndPoint(IPAddress.Parse(entity.OldIP), DefaultPort);

            using (var socket = CreateSocket(multicastEndPoint))
            {
                // 验证密码
                string findDeviceCommand = "r1";
                string findDevice = Communicate(socket, multicastEndPoint, findDeviceCommand, true);
                if (IsOkData(findDevice))
                {
                    // Drops as many leading characters as the literal prefix has (seven) and
                    // splits the rest on commas. A reply shorter than seven characters makes
                    // Substring throw. Any field count other than two leads to r0 and false.
                    var macAndPassword = findDevice.Substring("<!-1-1,".Length).Split(',');
                    if (macAndPassword.Length == 2)
                    {
                        var password = macAndPassword[1];
                        if (password == entity.OldPassword || password == entity.NewPassword)
                        {
                            var rebootCommand = "c5";
                            var reboot = Communicate(socket, multicastEndPoint, rebootCommand);
                            return IsOkData(reboot);
                        }
                    }
                }
                var regainCommand = "r0";
                Communicate(socket, multicastEndPoint, regainCommand);
            }
            return false;
        }

        /// <summary>
        /// Null, empty and any reply not starting with "+ok" in any letter case count as failure,
        /// so a timed-out Communicate is treated like a refusal.
        /// </summary>
        private bool IsOkData(string data)
        {
            return (!string.IsNullOrEmpty(data) && data.StartsWith("+ok", StringComparison.OrdinalIgnoreCase));
        }     

        /// <summary>
        /// Maps each known security type to the module keyword, for example WPA2_PSK to "WPA2PSK".
        /// Any other value is sent as its enum name.
        /// </summary>
        private string ConvertWifiSecurityType(WifiSecurityType v)
        {
            switch (v)
            {
                case WifiSecurityType.Open:
                    return "OPEN";
                case WifiSecurityType.Shared:
                    return "SHARED";
                case WifiSecurityType.WPA_PSK:
                    return "WPAPSK";
                case WifiSecurityType.WPA2_PSK:
                    return "WPA2PSK";
                default:
                    return v.ToString();
            }
        }

        /// <summary>
        /// Same scheme for encryption types. Here the known names already equal their keywords, so
        /// only other values depend on ToString.
        /// </summary>
        private string ConvertWifiEncryptionType(WifiEncryptionType v)
        {
            switch (v)
            {
                case WifiEncryptionType.None:
                    return "NONE";
                case WifiEncryptionType.WEP:
                    return "WEP";
                case WifiEncryptionType.TKIP:
                    return "TKIP";
                case WifiEncryptionType.AES:
                    return "AES";
                default:
                    return v.ToString();
            }
        }

        /// <summary>
        /// Sends the assist request and then polls Available every millisecond for up to
        /// DefaultConnectProtocolTimeout. The first datagram received is only logged, not checked,
        /// and "+ok" is sent whether or not a reply came. If any send or receive throws, the client
        /// is closed before the exception propagates, so the caller gets either a usable client to
        /// dispose or nothing.
        /// </summary>
        private UdpClient CreateSocket(IPEndPoint multicastEndPoint)
        {
            // Logging happens only when the global logger's type is exactly DefaultTextFileLogger.
            // A subclass instance is not logged to, so logger is dereferenced only after a
            // successful cast.
            var loggerIsTxt = Logger.Instance.GetType() == typeof(DefaultTextFileLogger);
            var logger = Logger.Instance as DefaultTextFileLogger;
            // 该协议无超时返回一说。有就返回无返回等待。
            var udpClient = new UdpClient();
            try
            {
                var assistRequest = Encoding.ASCII.GetBytes("HF-A11ASSISTHREAD");
                var okReply = Encoding.ASCII.GetBytes("+ok");

                udpClient.Send(assistRequest, assistRequest.Length, multicastEndPoint);
                if (loggerIsTxt)
                {
                    logger.Log(GetType().Name, string.Format(CultureInfo.CurrentCulture, Properties.Resources.SentDataFormat, multicastEndPoint, "HF-A11ASSISTHREAD"));
                }

                // Waits by the clock, because Sleep(1) usually lasts more than 1 ms.
                var timeout = DateTime.Now + DefaultConnectProtocolTimeout;
                while (DateTime.Now < timeout)
                {
                    Thread.Sleep(1);
                    if (udpClient.Client.Available > 0)
                    {
                        // The ref argument replaces only this method's copy of the endpoint with
                        // the sender's, so the "+ok" below goes to whoever replied, while the
                        // caller's endpoint stays unchanged.
                        var bytes = udpClient.Receive(ref multicastEndPoint);
                        if (bytes == null)
                        {
                            break;
                        }
                        var stringResult = Encoding.ASCII.GetString(bytes, 0, bytes.Length).Trim();
                        if (loggerIsTxt)
                        {
                            logger.Log(GetType().Name, string.Format(CultureInfo.CurrentCulture, Properties.Resources.ReceivedDataFormat, multicastEndPoint, stringResult));
                        }
                        break;
                    }
                }
                udpClient.Send(okReply, okReply.Length, multicastEndPoint);
                if (loggerIsTxt)
                {
                    logger.Log(GetType().Name, string.Format(CultureInfo.CurrentCulture, Properties.Resources.SentDataFormat, multicastEndPoint, "+ok"));
                }
                return udpClient;
            }
            catch
            {
                udpClient.Close();
                throw;
            }
        }

        /// <summary>
        /// Sends the ASCII command and starts a thread that blocks in Receive until one datagram
        /// arrives, retrying after any exception. The caller waits up to
        /// DefaultUsualProtocolTimeout and aborts the thread if it is still running. Returns the
        /// trimmed reply text, or null when nothing arrived in time.
        /// </summary>
        private string Communicate(UdpClient socket, IPEndPoint multicastEndPoint, string command, bool hideContent = false)
        {
            // For example, "r1" becomes "r1\r\n"; a command already ending in CRLF is sent
            // unchanged.
            if (!command.EndsWith("\r\n", StringComparison.Ordinal))
            {
                command += "\r\n";
            }
            var commandBytes = Encoding.ASCII.GetBytes(command);

            byte[] receivedBytes = null;
            string stringResult = null;

            var loggerIsTxt = Logger.Instance.GetType() == typeof(DefaultTextFileLogger);
            var logger = Logger.Instance as DefaultTextFileLogger;
            
            socket.Send(commandBytes, commandBytes.Length, multicastEndPoint);
            if (loggerIsTxt)
            {
                logger.Log(GetType().Name, string.Format(CultureInfo.CurrentCulture, Properties.Resources.SentDataFormat, multicastEndPoint, hideContent ? HiddenLogText : command));
            }

            var receiveThread = new Thread(delegate()
            {
                while (true)
                {
                    try
                    {
                        // The delegate writes the captured multicastEndPoint parameter, so the
                        // sender's endpoint replaces it only within this call.
                        receivedBytes = socket.Receive(ref multicastEndPoint);
                        if (receivedBytes != null)
                        {
                            stringResult = Encoding.ASCII.GetString(receivedBytes, 0, receivedBytes.Length).Trim();
                        }
                        if (loggerIsTxt)
                        {
                            logger.Log(GetType().Name, string.Format(CultureInfo.CurrentCulture, Properties.Resources.ReceivedDataFormat, multicastEndPoint, hideContent ? HiddenLogText : stringResult));
                        }
                    }
                    catch { continue; }
                    // Reached only after a successful receive. An exception goes back to Receive,
                    // so the loop ends only on a datagram or on abort.
                    break;
                }
            });

            receiveThread.Start();
            // Returns after the reply or after 5000 ms, whichever comes first.
            receiveThread.Join((int)DefaultUsualProtocolTimeout.TotalMilliseconds);
            // 监听失败则中断
            if (receiveThread.ThreadState != ThreadState.Stopped)
            {
                receiveThread.Abort();
            }

            // Written by the receive thread. After Join or abort, it holds the reply or is still
            // null.
            return stringResult;
        }
    }
}
