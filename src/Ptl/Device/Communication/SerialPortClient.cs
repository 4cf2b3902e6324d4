using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Threading;

using Ptl.Device.Communication.Protocol;
using Ptl.Device.Log;
using Ptl.Device.Properties;

namespace Ptl.Device.Communication
{
  /// <summary>
  /// Serial port client, base on System.IO.SerialPort and Modbus Serial Line protocol.
  /// </summary>
  [DebuggerDisplay("{Name}")]
  public class SerialPortClient : CommunicationClientBase
  {
    /// <summary>
    /// Name of the port.
    /// </summary>
    private string portName;

    /// <summary>
    /// Baud rate.
    /// </summary>
    private readonly int baudRate;

    /// <summary>
    /// Parity.
    /// </summary>
    private readonly Parity parity;

    /// <summary>
    /// Data bits.
    /// </summary>
    private readonly int dataBits;

    /// <summary>
    /// Stop bits.
    /// </summary>
    private readonly StopBits stopBits;

    /// <summary>
    /// Write timeout.
    /// </summary>
    private readonly int writeTimeoutInMilliseconds;

    /// <summary>
    /// Read timeout.
    /// </summary>
    private readonly int readTimeoutInMilliseconds;

    /// <summary>
    /// 帧间延时，单位：毫秒
    /// </summary>
    private readonly int interframeDelayInMilliseconds;

    /// <summary>
    /// System.IO.Ports serial port object.
    /// </summary>
    private SerialPort serialPort;

    /// <summary>
    /// Initializes a new instance of the <see cref="SerialPortClient"/> class.
    /// </summary>
    /// <param name="portName">Name of the port.</param>
    /// <exception cref="System.ArgumentNullException">ArgumentNullException</exception>
    public SerialPortClient(string portName)
      : this(portName, 500, 500, 10)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SerialPortClient"/> class.
    /// </summary>
    /// <param name="portName">Name of the port.</param>
    /// <param name="writeTimeoutInMilliseconds">Write timeout.</param>
    /// <param name="readTimeoutInMilliseconds">Read timeout.</param>
    /// <param name="interframeDelayInMilliseconds">帧间延时，单位：毫秒</param>
    /// <exception cref="System.ArgumentNullException">ArgumentNullException</exception>
    public SerialPortClient(string portName, int writeTimeoutInMilliseconds, int readTimeoutInMilliseconds, int interframeDelayInMilliseconds)
      : this(portName, 38400, Parity.Even, 8, StopBits.One, writeTimeoutInMilliseconds, readTimeoutInMilliseconds, interframeDelayInMilliseconds)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SerialPortClient"/> class.
    /// </summary>
    /// <param name="portName">Name of the port.</param>
    /// <param name="baudRate">Baud rate.</param>
    /// <param name="parity">Parity.</param>
    /// <param name="dataBits">Data bits.</param>
    /// <param name="stopBits">Stop bits.</param>
    /// <param name="writeTimeoutInMilliseconds">Write timeout.</param>
    /// <param name="readTimeoutInMilliseconds">Read timeout.</param>
    /// <param name="interframeDelayInMilliseconds">帧间延时，单位：毫秒</param>
    /// <exception cref="System.ArgumentNullException">ArgumentNullException</exception>
    public SerialPortClient(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, int writeTimeoutInMilliseconds, int readTimeoutInMilliseconds, int interframeDelayInMilliseconds)
    {
      // An empty name is rejected too, and it is reported as an ArgumentNullException, not an
      // ArgumentException.
      if (string.IsNullOrEmpty(portName))
      {
        throw new ArgumentNullException("portName");
      }

      this.portName = portName;
      this.baudRate = baudRate;
      this.parity = parity;
      this.dataBits = dataBits;
      this.stopBits = stopBits;
      this.writeTimeoutInMilliseconds = writeTimeoutInMilliseconds;
      this.readTimeoutInMilliseconds = readTimeoutInMilliseconds;
      this.interframeDelayInMilliseconds = interframeDelayInMilliseconds;
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>The name.</value>
    public override string Name
    {
      get
      {
        return this.portName;
      }
    }

    /// <summary>
    /// Gets the port name.
    /// </summary>
    /// <value>The name of the port.</value>
    public string PortName
    {
      get
      {
        return this.portName;
      }
    }

    /// <summary>
    /// Gets the baud rate.
    /// </summary>
    /// <value>
    /// The baud rate.
    /// </value>
    public int BaudRate
    {
      get
      {
        return this.baudRate;
      }
    }

    /// <summary>
    /// Gets the parity.
    /// </summary>
    /// <value>The parity.</value>
    public Parity Parity
    {
      get
      {
        return this.parity;
      }
    }

    /// <summary>
    /// Gets the size of the data bits.
    /// </summary>
    /// <value>The size of the data bits.</value>
    public int DataBits
    {
      get
      {
        return this.dataBits;
      }
    }

    /// <summary>
    /// Gets the stop bits.
    /// </summary>
    /// <value>The stop bits.</value>
    public StopBits StopBits
    {
      get
      {
        return this.stopBits;
      }
    }

    /// <summary>
    /// Gets the write timeout.
    /// </summary>
    /// <value>The write timeout.</value>
    public int WriteTimeout
    {
      get
      {
        return this.writeTimeoutInMilliseconds;
      }
    }

    /// <summary>
    /// Gets the read timeout.
    /// </summary>
    /// <value>The read timeout.</value>
    public int ReadTimeout
    {
      get
      {
        return this.readTimeoutInMilliseconds;
      }
    }

    /// <summary>
    /// Gets the inter-frame delay.
    /// </summary>
    /// <value>The interframe delay.</value>
    public int InterframeDelay
    {
      get
      {
        return this.interframeDelayInMilliseconds;
      }
    }

    /// <summary>
    /// Connects this instance.
    /// </summary>
    /// <exception cref="Ptl.Device.Communication.CommunicationClientConnectException">CommunicationClientConnectException</exception>
    private void Connect()
    {
      // The port is created and opened once, then reused by later calls. It is rebuilt only after
      // Disconnect has set it to null.
      try
      {
        if (this.serialPort == null)
        {
          this.serialPort = new SerialPort(this.portName, this.baudRate, this.parity, this.dataBits, this.stopBits);
          this.serialPort.WriteTimeout = this.writeTimeoutInMilliseconds;
          this.serialPort.ReadTimeout = this.readTimeoutInMilliseconds;
          // A byte that arrives with a parity error is stored as 0x00 instead of the default '?'.
          this.serialPort.ParityReplace = 0x00;
          this.serialPort.Open();
        }

        // Both buffers are discarded on every call, so leftover bytes from an earlier exchange are
        // not read as this reply.
        this.serialPort.DiscardOutBuffer();
        this.serialPort.DiscardInBuffer();
        this.Connected = true;
      }
      catch (Exception ex)
      {
        // The failed port is disposed, so the next call builds a fresh one. Disconnect also adds
        // its one-second pause before the exception is raised.
        this.Disconnect();
        this.Connected = false;
        this.OnConnectionError(new ConnectionErrorEventArgs(ex));
        throw new CommunicationClientConnectException(ex.Message, ex);
      }
    }

    /// <summary>
    /// Disconnects this instance.
    /// </summary>
    private void Disconnect()
    {
      if (this.serialPort != null)
      {
        try
        {
          this.serialPort.Dispose();
        }
        catch (Exception ex)
        {
          Logger.Instance.Write(this.Name, ex.ToString(), LogLevel.Error);
        }

        this.serialPort = null;
        // Every failed connect or failed exchange costs at least this one second.
        System.Threading.Thread.Sleep(1000);
      }
    }

    /// <summary>
    /// Real execute communication with specific protocol and address.
    /// </summary>
    /// <param name="address">The address of device to communication. Single byte.</param>
    /// <param name="protocol">The protocol to encode request and decode response.</param>
    /// <param name="hasResponse">True if need response.</param>
    /// <returns>The bytes of devide response, remove device address and CRC-16.</returns>
    protected override byte[] DoExecute(byte address, IProtocol protocol, bool hasResponse)
    {
      // Frame sent: address, then request, then two CRC bytes, optionally wrapped by the
      // interceptor. Returns null when the reply has the wrong address or a bad CRC, and also when
      // no reply is requested.
      if (protocol == null)
      {
        throw new ArgumentNullException("protocol");
      }

      byte[] result = null;

      /* Theory send and receive(Same as ModbusRTU): 
       * [Sent Frame...]:	DevAddr + PDU(FuncCode + Data) + CRC(2 bytes), get from protocol.ToSendData().
       * PS: Protocol:    FuncCode + Data, eg: '0x3, 0, 1, 0, 8', Read 8 bytes data from address 1(Zero based).
       *     Transport:   DevAddr + FuncCode + Data + CRC, eg: '0x2, 0x3, 0, 1, 0, 8, CRC16_Hi, CRC16_Lo'.
       * [Response]:		DevAddr + FuncCode + Data + CRC(2 bytes), need protocol to decode Data.
       * PS: Response:    DevAddr + FuncCode + Data + CRC, eg: '0x2, 0x3, 0, 1, 0, 0, CRC16_Hi, CRC16_Lo'.
       *     Transport:   DevAddr + FuncCode + Data + CRC, eg: '0x2, 0x3, 0, 1, 0, 0, CRC16_Hi, CRC16_Lo'.
       * 
       * Current request and resposne: 
       * [Sent Frame...]:			DevAddr + Data(protocol request + CRC-16).
       * Input/Output Segment:	DevAddr + Data(All Input or Output). 
       * 
       * [Transport Response]:	DevAddr + PDU(FuncCode + Data) + CRC(2 bytes), need protocol to decode Data.
       */

      // 1. 准备请求和接收数据
      var sentData = protocol.ToSendData();
      //// 2. Add device address and CRC to Sent data.
      sentData = CreateDeviceSentData(address, sentData);
      // This keeps the unwrapped frame, because the interceptor's response prefix and suffix
      // lengths are worked out from its length, not from the wrapped one.
      var protocolRequestData = sentData;
      //// 3. Call interceptor
      ProtocolInterceptorRequestWrapDatas requestWrapDatas = null;
      if (this.ProtocolInterceptor != null)
      {
        requestWrapDatas = this.ProtocolInterceptor.PrepareRequestWrapDatas(protocolRequestData.Length);
        // A null prefix or suffix counts as empty.
        var newMessage = new List<byte>((requestWrapDatas.Prefix == null ? 0 : requestWrapDatas.Prefix.Length) + protocolRequestData.Length + (requestWrapDatas.Suffix == null ? 0 : requestWrapDatas.Suffix.Length));
        if (requestWrapDatas.Prefix != null)
        {
          newMessage.AddRange(requestWrapDatas.Prefix);
        }

        newMessage.AddRange(protocolRequestData);
        if (requestWrapDatas.Suffix != null)
        {
          newMessage.AddRange(requestWrapDatas.Suffix);
        }

        sentData = newMessage.ToArray();
      }

      // 4. 发送数据和接收结果
      var isDefaultLogger = Logger.Instance.GetType() == typeof(DefaultTextFileLogger);
      DefaultTextFileLogger defaultLogger = Logger.Instance as DefaultTextFileLogger;
      string logSourceName = this.Name + "_" + address.ToString();
      // 4.1 连接
      this.Connect();

      // 5. 发送数据给下位机
      try
      {
        this.serialPort.Write(sentData, 0, sentData.Length);

        this.serialPort.BaseStream.Flush();
        if (isDefaultLogger)
        {
          defaultLogger.WriteDebug(logSourceName, string.Format(CultureInfo.CurrentCulture, Resources.SentDataFormat, address, BitConverter.ToString(sentData)));
        }

        // 6. 读取设备回复帧
        if (hasResponse)
        {
          // 6.1. Call interceptor to receive prefix data.
          byte[] interceptorPrefixData = null;
          if (this.ProtocolInterceptor != null)
          {
            int prefixLen = this.ProtocolInterceptor.GetResponsePrefixLength(protocolRequestData.Length, requestWrapDatas);
            if (prefixLen > 0)
            {
              interceptorPrefixData = new byte[prefixLen];
              // The prefix is read before the main frame, so it never enters the address or CRC
              // checks. Read may return fewer bytes than asked, so it reads until all have come.
              for (int read = 0; read < prefixLen; )
              {
                read += this.serialPort.Read(interceptorPrefixData, read, prefixLen - read);
              }
              this.OnInterceptorPrefixReceived(new ProtocolInterceptorResponseAdditionalDataEventArgs(requestWrapDatas, interceptorPrefixData));
            }
          }

          // A suffix may come in the same burst as the frame, so the CRC check below leaves it out.
          int suffixLen = this.ProtocolInterceptor == null ? 0 : this.ProtocolInterceptor.GetResponseSuffixLength(protocolRequestData.Length, requestWrapDatas);
          var readBuffer = new byte[1024];
          // This first Read blocks until at least one byte arrives, or throws a TimeoutException
          // after ReadTimeout. That exception goes to the catch below.
          var readLength = this.serialPort.Read(readBuffer, 0, readBuffer.Length);
          // The loop stops early once a CRC-valid frame is buffered and no more bytes are pending.
          // Otherwise it makes ReadTimeout passes of at least 1 ms each.
          for (int i = 0; i < this.serialPort.ReadTimeout; i++)
          {
            //再睡眠1毫秒, 如果仍然无数据可接收，说明接收完毕。
            System.Threading.Thread.Sleep(1);
            if (this.serialPort.BytesToRead > 0)
            {
              readLength += this.serialPort.Read(readBuffer, readLength, readBuffer.Length - readLength);
            }

            //如果小于能通信的最小帧长，继续读，直到Timeout
            if (readLength >= 3 + suffixLen)
            {
              //如果CRC，则停止读
              var crc = Crc.Calculate(readBuffer, 0, readLength - suffixLen - 2);
              // The two CRC bytes are compared in the same order that CreateDeviceSentData appends
              // them.
              if (crc[0] == readBuffer[readLength - suffixLen - 2] && crc[1] == readBuffer[readLength - suffixLen - 1])
              {
                //再 sleep(1), 防止粘帧
                Thread.Sleep(1);
                //如果CRC正确，但是仍然有数据，继续读
                //如果CRC正确，且无其他数据，停止读
                if (this.serialPort.BytesToRead == 0)
                {
                  break;
                }
              }
            }
          }

          // 6.3. Call interceptor to receive suffix data.
          byte[] interceptorSuffixData = null;
          if (this.ProtocolInterceptor != null)
          {
            if (suffixLen > 0 && readLength >= suffixLen)
            {
              // The suffix was read with the frame: it is the last suffixLen bytes.
              interceptorSuffixData = new byte[suffixLen];
              readLength -= suffixLen;
              Array.Copy(readBuffer, readLength, interceptorSuffixData, 0, suffixLen);
              this.OnInterceptorSuffixReceived(new ProtocolInterceptorResponseAdditionalDataEventArgs(requestWrapDatas, interceptorSuffixData));
            }
          }

          // This buffer is assembled for the debug log only. The returned result comes from
          // readBuffer alone, without the interceptor prefix or suffix.
          var receivedData = new List<byte>((interceptorPrefixData == null ? 0 : interceptorPrefixData.Length) + readLength + (interceptorSuffixData == null ? 0 : interceptorSuffixData.Length));
          if (interceptorPrefixData != null)
          {
            receivedData.AddRange(interceptorPrefixData);
          }

          for (int i = 0; i < readLength; i++)
          {
            receivedData.Add(readBuffer[i]);
          }

          if (interceptorSuffixData != null)
          {
            receivedData.AddRange(interceptorSuffixData);
          }

          if (isDefaultLogger)
          {
            defaultLogger.WriteDebug(logSourceName, string.Format(CultureInfo.CurrentCulture, Resources.ReceivedDataFormat, address, BitConverter.ToString(receivedData.ToArray())));
          }

          // 7. 校验返回数据
          // 如果返回的设备地址不是请求的设备地址
          var responseAddress = readBuffer[0];
          // A wrong address or a bad CRC is only logged. The method then returns null instead of
          // throwing.
          if (responseAddress != address)
          {
            Logger.Instance.Write(logSourceName, string.Format(CultureInfo.CurrentCulture, Resources.DeviceAddressNotTheSameFormat, responseAddress, address), LogLevel.Warning);
          }
          else if (readLength < 3)
          {
            // Too short to hold a CRC.
            Logger.Instance.Write(logSourceName, Resources.CrcNotTheSameFormat, LogLevel.Warning);
          }
          else
          {
            // 如果CRC值错误
            var crc = Crc.Calculate(readBuffer, 0, readLength - 2);
            if (crc[0] != readBuffer[readLength - 2] || crc[1] != readBuffer[readLength - 1])
            {
              Logger.Instance.Write(logSourceName, string.Format(CultureInfo.CurrentCulture, Resources.CrcNotTheSameFormat, BitConverter.ToString(readBuffer, readLength - 2, 2), BitConverter.ToString(crc)), LogLevel.Warning);
            }
            else
            {
              // 获取纯真的设备返回数据
              result = new byte[(readLength - 1) - 2];
              // Example: an 8-byte reply [addr, fc, d1, d2, d3, d4, crc0, crc1] gives 8 - 1 - 2 =
              // 5 bytes copied from index 1: the function code and data, without the address or
              // CRC.
              Array.Copy(readBuffer, 1, result, 0, result.Length);
            }
          }
        }
        else
        {
          // When there is no reply to wait for, this delay (10 ms by default) keeps the next frame
          // from following straight after this one.
          System.Threading.Thread.Sleep(this.interframeDelayInMilliseconds);
        }
      }
      catch
      {
        //当发生异常时,释放SerialPort，并重新Connect().
        this.Disconnect();
        // If this reconnect fails, its CommunicationClientConnectException propagates in place of
        // the original exception.
        this.Connect();
        // A bare throw keeps the original exception and its stack trace.
        throw;
      }

      return result;
    }

    /// <summary>
    /// Create the device sent data include CRC value.
    /// </summary>
    /// <param name="address">The address of device to communication. Single byte.</param>
    /// <param name="request">The protocol request.</param>
    /// <returns>
    /// The bytes to send.
    /// </returns>
    private static byte[] CreateDeviceSentData(byte address, byte[] request)
    {
      // 如果请求为空
      if (request == null)
      {
        // A null request yields a 3-byte frame: the address plus the CRC.
        request = new byte[0];
      }

      // 计算CRC校验码
      var readWriteWithoutCrcBytes = new byte[1 + request.Length + 2];
      readWriteWithoutCrcBytes[0] = address;
      Array.Copy(request, 0, readWriteWithoutCrcBytes, 1, request.Length);
      var crc = Crc.Calculate(readWriteWithoutCrcBytes, 0, readWriteWithoutCrcBytes.Length - 2);
      Array.Copy(crc, 0, readWriteWithoutCrcBytes, readWriteWithoutCrcBytes.Length - 2, crc.Length);

      return readWriteWithoutCrcBytes;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">True if managed and unmanaged resources, false if unmanaged resources only.</param>
    protected override void Dispose(bool disposing)
    {
      // The serial port is a managed object with its own finalizer, so only Dispose closes it.
      base.Dispose(disposing);

      if (disposing) //仅托管资源
      {
        this.Disconnect();
        this.portName = null;
      }
    }

    ~SerialPortClient()
    {
      this.Dispose(false);
    }
  }
}
