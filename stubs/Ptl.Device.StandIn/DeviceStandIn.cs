// Stand-in for the hardware: an XGate gateway (Modbus/TCP) or an XRelay (Modbus-RTU frames over
// TCP) with the RS485 devices behind it. It is not a device: it listens on 127.0.0.1, keeps every
// request frame it receives, and answers each one with the reply its caller set for that unit and
// request (the state of the hardware, such as a pressed key), else with a plain acknowledgement.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Ptl.Device.StandIn
{
    public enum Framing
    {
        /// <summary>XGate: MBAP header, unit id, PDU.</summary>
        ModbusTcp,
        /// <summary>XRelay: address, PDU, Modbus CRC-16 (low byte first).</summary>
        Rtu,
    }

    /// <summary>One request as the stand-in received it.</summary>
    public class ReceivedFrame
    {
        public byte[] Prefix { get; set; }
        public byte[] Suffix { get; set; }
        public byte Unit { get; set; }
        public byte[] Pdu { get; set; }
        public byte[] Raw { get; set; }
    }

    public class DeviceStandIn : IDisposable
    {
        private readonly TcpListener listener;
        private readonly Framing framing;
        private readonly object sync = new object();
        private readonly List<KeyValuePair<byte, KeyValuePair<byte[], byte[]>>> replies = new List<KeyValuePair<byte, KeyValuePair<byte[], byte[]>>>();
        private readonly List<ReceivedFrame> received = new List<ReceivedFrame>();
        private readonly List<TcpClient> connections = new List<TcpClient>();
        private volatile bool stopped;

        /// <param name="port">0 takes a free port.</param>
        public DeviceStandIn(Framing framing = Framing.ModbusTcp, int port = 0)
        {
            this.framing = framing;
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.listener.Start();
            new Thread(this.Accept) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; }
        }

        /// <summary>Units whose replies go out with a broken CRC (RTU framing only).</summary>
        public HashSet<byte> BadCrcUnits { get; } = new HashSet<byte>();

        /// <summary>Bytes a caller's interceptor puts before and after each request and expects around each reply.</summary>
        public int RequestPrefixLength { get; set; }
        public int RequestSuffixLength { get; set; }
        public byte[] ReplyPrefix { get; set; } = new byte[0];
        public byte[] ReplySuffix { get; set; } = new byte[0];

        /// <summary>
        /// Sets the reply to every later request to this unit whose PDU starts with these bytes; the
        /// latest setting wins. A null reply means no answer at all.
        /// </summary>
        public void SetReply(byte unit, byte[] requestStart, params byte[] reply)
        {
            lock (this.sync)
            {
                this.replies.Insert(0, new KeyValuePair<byte, KeyValuePair<byte[], byte[]>>(unit, new KeyValuePair<byte[], byte[]>(requestStart, reply)));
            }
        }

        /// <summary>How many connections the library has opened so far.</summary>
        public int Connections
        {
            get
            {
                lock (this.sync)
                {
                    return this.connections.Count;
                }
            }
        }

        public List<ReceivedFrame> Received
        {
            get
            {
                lock (this.sync)
                {
                    return this.received.ToList();
                }
            }
        }

        public int Count(byte unit, params byte[] requestStart)
        {
            return this.Received.Count(f => f.Unit == unit && StartsWith(f.Pdu, requestStart));
        }

        /// <summary>Waits until a request to this unit starting with these bytes has come in.</summary>
        public bool WaitFor(byte unit, byte[] requestStart, int timeoutMilliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMilliseconds);
            while (DateTime.Now < end)
            {
                if (this.Count(unit, requestStart) > 0)
                {
                    return true;
                }
                Thread.Sleep(10);
            }
            return false;
        }

        public void Dispose()
        {
            this.stopped = true;
            this.listener.Stop();
            lock (this.sync)
            {
                foreach (TcpClient connection in this.connections)
                {
                    connection.Close();
                }
            }
        }

        private void Accept()
        {
            while (!this.stopped)
            {
                TcpClient connection;
                try
                {
                    connection = this.listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                lock (this.sync)
                {
                    this.connections.Add(connection);
                }
                new Thread(() => this.Serve(connection)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient connection)
        {
            try
            {
                NetworkStream stream = connection.GetStream();
                while (!this.stopped)
                {
                    byte[] prefix = ReadExactly(stream, this.RequestPrefixLength);
                    ReceivedFrame frame = this.framing == Framing.ModbusTcp ? ReadModbusTcp(stream) : ReadRtu(stream, this.RequestSuffixLength);
                    byte[] suffix = this.framing == Framing.ModbusTcp ? ReadExactly(stream, this.RequestSuffixLength) : frame?.Suffix;
                    if (frame == null)
                    {
                        return;
                    }
                    frame.Prefix = prefix;
                    frame.Suffix = suffix;
                    byte[] reply;
                    lock (this.sync)
                    {
                        this.received.Add(frame);
                        reply = this.FindReply(frame);
                    }
                    if (reply != null)
                    {
                        byte[] answer = this.framing == Framing.ModbusTcp ? ModbusTcpReply(frame, reply) : this.RtuReply(frame.Unit, reply);
                        byte[] wrapped = this.ReplyPrefix.Concat(answer).Concat(this.ReplySuffix).ToArray();
                        stream.Write(wrapped, 0, wrapped.Length);
                    }
                }
            }
            catch (Exception)
            {
                // The library closed the connection or the stand-in was disposed.
            }
        }

        private byte[] FindReply(ReceivedFrame frame)
        {
            foreach (var entry in this.replies)
            {
                if (entry.Key == frame.Unit && StartsWith(frame.Pdu, entry.Value.Key))
                {
                    return entry.Value.Value;
                }
            }
            // Broadcast and multicast frames get no answer unless one was set.
            if (frame.Unit == 0x00 || frame.Unit == 0xF8)
            {
                return null;
            }
            // A plain acknowledgement: the first bytes of the request echoed.
            return frame.Pdu.Take(5).ToArray();
        }

        private static ReceivedFrame ReadModbusTcp(NetworkStream stream)
        {
            byte[] header = ReadExactly(stream, 6);
            if (header == null)
            {
                return null;
            }
            byte[] body = ReadExactly(stream, header[4] * 256 + header[5]);
            return new ReceivedFrame { Unit = body[0], Pdu = body.Skip(1).ToArray(), Raw = header.Concat(body).ToArray() };
        }

        private static byte[] ModbusTcpReply(ReceivedFrame request, byte[] reply)
        {
            int length = reply.Length + 1;
            return new byte[] { request.Raw[0], request.Raw[1], 0, 0, (byte)(length >> 8), (byte)length, request.Unit }.Concat(reply).ToArray();
        }

        private static ReceivedFrame ReadRtu(NetworkStream stream, int suffixLength)
        {
            // An RTU frame carries no length: read until the bytes, less the suffix, end in their
            // own CRC and nothing more follows at once.
            List<byte> bytes = new List<byte>();
            byte[] buffer = new byte[1024];
            do
            {
                int count = stream.Read(buffer, 0, buffer.Length);
                if (count == 0)
                {
                    return null;
                }
                bytes.AddRange(buffer.Take(count));
                Thread.Sleep(5);
            }
            while (stream.DataAvailable || !CrcMatches(bytes.Take(bytes.Count - suffixLength).ToList()));
            byte[] raw = bytes.Take(bytes.Count - suffixLength).ToArray();
            return new ReceivedFrame { Unit = raw[0], Pdu = raw.Skip(1).Take(raw.Length - 3).ToArray(), Raw = raw, Suffix = bytes.Skip(raw.Length).ToArray() };
        }

        private byte[] RtuReply(byte unit, byte[] reply)
        {
            byte[] frame = new[] { unit }.Concat(reply).ToArray();
            byte[] crc = Crc16(frame, frame.Length);
            if (this.BadCrcUnits.Contains(unit))
            {
                crc[0] ^= 0xFF;
            }
            return frame.Concat(crc).ToArray();
        }

        private static bool CrcMatches(List<byte> bytes)
        {
            if (bytes.Count < 3)
            {
                return false;
            }
            byte[] crc = Crc16(bytes.ToArray(), bytes.Count - 2);
            return crc[0] == bytes[bytes.Count - 2] && crc[1] == bytes[bytes.Count - 1];
        }

        /// <summary>Modbus CRC-16: polynomial 0xA001 reflected, initial 0xFFFF, low byte first.</summary>
        public static byte[] Crc16(byte[] data, int count)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) == 1 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }
            return new[] { (byte)crc, (byte)(crc >> 8) };
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] result = new byte[count];
            int done = 0;
            while (done < count)
            {
                int read = stream.Read(result, done, count - done);
                if (read == 0)
                {
                    return null;
                }
                done += read;
            }
            return result;
        }

        private static bool StartsWith(byte[] data, byte[] start)
        {
            return data.Length >= start.Length && data.Take(start.Length).SequenceEqual(start);
        }
    }
}
