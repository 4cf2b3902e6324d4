// Stand-in for the WiFi module of a WiFi XGate: it is not the module. It listens for UDP on
// 127.0.0.1 at the module's port, answers the assist handshake, keeps every command it receives,
// and answers each command "+ok" unless its caller has set that command to be refused.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Ptl.Device.StandIn
{
    public class WifiModuleStandIn : IDisposable
    {
        private readonly UdpClient socket;
        private readonly List<string> commands = new List<string>();

        public WifiModuleStandIn(int port)
        {
            this.socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public string Mac { get; set; } = "ACCF23000001";

        /// <summary>The web password the module reports with "r1".</summary>
        public string Password { get; set; } = "admin";

        /// <summary>Commands (such as "c2") that the module answers with an error.</summary>
        public HashSet<string> Refused { get; } = new HashSet<string>();

        public List<string> Commands
        {
            get
            {
                lock (this.commands)
                {
                    return this.commands.ToList();
                }
            }
        }

        public void Dispose()
        {
            this.socket.Close();
        }

        private void Serve()
        {
            while (true)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                string command;
                try
                {
                    command = Encoding.ASCII.GetString(this.socket.Receive(ref sender)).Trim();
                }
                catch (Exception)
                {
                    return;
                }
                lock (this.commands)
                {
                    this.commands.Add(command);
                }

                string reply;
                if (command == "HF-A11ASSISTHREAD")
                {
                    reply = "127.0.0.1," + this.Mac + ",HF-A11ASSIST";
                }
                else if (command == "+ok")
                {
                    continue;
                }
                else if (this.Refused.Contains(command.Split(',')[0]))
                {
                    reply = "+ERR=-2";
                }
                else if (command == "r1")
                {
                    reply = "+ok=r1," + this.Mac + "," + this.Password;
                }
                else
                {
                    reply = "+ok";
                }
                byte[] bytes = Encoding.ASCII.GetBytes(reply + "\r\n");
                this.socket.Send(bytes, bytes.Length, sender);
            }
        }
    }
}
