/*
 * Serializable holder of a connection's security settings: a settable port with a preset default,
 * plus an allowed-IP collection that is created once and filled in place by callers.
 */
using System.Collections.ObjectModel;

namespace Ptl.Device.Communication.XGateSettings
{
  using System;

  /// <summary>
  /// 当前连接的安全设置，包括服务端口和允许访问的IP列表
  /// </summary>
  [Serializable]
  public class CommunicationSecurity
  {
      /// <summary>
      /// Cap on HostIPs entries; the collection itself accepts any count.
      /// </summary>
      public const int MaxHostIPsCount = 10;
    /// <summary>
    /// 本机的通信端口, 默认为502
    /// </summary>
    public int Port { 
        get{return this.port;}
        set{this.port = value;}
    }
    private int port = 502;
    /// <summary>
    /// 允许访问的IP列表, 如果为空则允许所有的IP访问
    /// </summary>
    private readonly Collection<string> hostIPs = new Collection<string>();
    public Collection<string> HostIPs { get { return this.hostIPs; } }
  }
}
