namespace Ptl.Device.Communication.XGateSettings
{
  using System;
  using System.IO.Ports;

  /// <summary>
  /// 串口通信参数，目前就只有波特率
  /// </summary>
  [Serializable]
  public class SerialPortSettings
  {
    /// <summary>
    /// 默认波特率
    /// </summary>
    private int baudrate = 38400;

    /// <summary>
    /// The defaults (38400 baud, even parity, 8 data bits, one stop bit) match those of
    /// SerialPortClient's shorter constructors.
    /// </summary>
    public int BaudRate
    {
      get
      {
        return this.baudrate;
      }

      set
      {
        this.baudrate = value;
      }
    }

    /// <summary>
    /// 默认校验位，偶校验，Even。
    /// </summary>
    private Parity parity = Parity.Even;

    /// <summary>
    /// 获取或设置串行通信的奇偶校验检查协议
    /// </summary>
    public Parity Parity
    {
      get { return this.parity; }
      set { this.parity = value; }
    }

    /// <summary>
    /// 默认数据位，8
    /// </summary>
    private byte dataBits = 8;

    /// <summary>
    /// 获取或设置传输协议的字节内的二进制位数
    /// </summary>
    public byte DataBits
    {
      // This is a byte here but an int in SerialPortClient. No range check is made.
      get { return this.dataBits; }
      set { this.dataBits = value; }
    }

    /// <summary>
    /// 默认停止位，1位
    /// </summary>
    private StopBits stopBits = StopBits.One;

    /// <summary>
    /// 获取或设置停止位数
    /// </summary>
    public StopBits StopBits
    {
      get { return this.stopBits; }
      set { this.stopBits = value; }
    }
  }
}
