/*
 * Serializable result holder that splits device addresses into two get-only collections, online
 * and offline, which are created once and filled in place rather than replaced.
 */
namespace Ptl.Device.Communication.XGateSettings
{
  using System;
  using System.Collections.ObjectModel;

  /// <summary>
  /// 查询的下位机设备在线状态, 其中写死查询block 1（1-48）和block 2 (49-128).
  /// </summary>
  [Serializable]
  public class DevicesOnlineStatus
  {
    /// <summary>
    /// 在线的地址列表
    /// </summary>
    private readonly Collection<byte> onlineAddresses = new Collection<byte>();

    /// <summary>
    /// 离线的地址列表
    /// </summary>
    private readonly Collection<byte> offlineAddresses = new Collection<byte>();

    /// <summary>
    /// Returns the same instance on every call, so additions made through it are kept.
    /// </summary>
    public Collection<byte> OnlineAddresses
    {
      get
      {
        return this.onlineAddresses;
      }
    }

    public Collection<byte> OfflineAddresses
    {
      get
      {
        return this.offlineAddresses;
      }
    }
  }
}
