/*
 * Serializable description of one bus: a settable bus index and a get-only address collection that
 * callers fill in place.
 */
namespace Ptl.Device.Communication.XGateSettings
{
  using System;
  using System.Collections.ObjectModel;

  /// <summary>
  /// 总线地址范围。就是说指定总线上接入了哪些下位机设备
  /// </summary>
  [Serializable]
  public class DeviceAddressRange
  {
      /// <summary>
      /// Cap on Addresses entries; the collection itself accepts any count.
      /// </summary>
      public const int MaxAddressesCount = 50;
    /// <summary>
    /// 总线索引, 1开始的序号
    /// </summary>
    private byte busIndex;
    public byte BusIndex { get { return this.busIndex; } set { this.busIndex = value; } }
    /// <summary>
    /// 总线上的地址列表
    /// </summary>
    private readonly Collection<byte> addresses = new Collection<byte>();
    public Collection<byte> Addresses { get { return this.addresses; } }
  }
}
