using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.IO;

namespace Cognex.VS.GC.FactoryFloorProtocol.Mitsubishi
{
    /// <summary>
    /// UDP using MCP
    /// </summary>
    public class McProtocolUdp : McProtocolBase
    {
        /// <summary>
        /// Receive timeout in milliseconds, as for TCP: a lost request or reply fails the command.
        /// </summary>
        int kReceiveTimeOut = 100;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iPortNumber">Port number</param>
        public McProtocolUdp(int iPortNumber)
            : this("", iPortNumber)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iHostName">Host name</param>
        /// <param name="iPortNumber">Port number</param>
        public McProtocolUdp(string iHostName, int iPortNumber)
            : base(iHostName, iPortNumber)
        {
            // Binds locally to the same port number as the PLC port.
            Client = new UdpClient(iPortNumber);
            Client.Client.ReceiveTimeout = kReceiveTimeOut;
        }

        /// <summary>
        /// Connect on UDP
        /// </summary>
        protected override void DoConnect()
        {
            // Sets the default remote host so Send needs no endpoint.
            Client.Connect(HostName, PortNumber);
        }

        /// <summary>
        /// Disconnect / Free
        /// </summary>
        protected override void DoDisconnect()
        {
        }


        /// <summary>
        /// Getter for Connection
        /// </summary>
        /// <returns>Connection</returns>
        public override bool GetConnectionStatus()
        {
            // Only reports whether a socket exists; UDP has no link state.
            if (Client == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Execute Command
        /// </summary>
        /// <param name="iCommand">Command</param>
        /// <returns>Result</returns>
        protected override byte[] Execute(byte[] iCommand)
        {
            var socket = Client;
            socket.Send(iCommand, iCommand.Length);

            using (var ms = new MemoryStream())
            {
                // HostName must be a literal IP address; IPAddress.Parse throws on a host name.
                var endPoint = new IPEndPoint(IPAddress.Parse(HostName), PortNumber);
                do
                {
                    // Receive throws once kReceiveTimeOut passes with no datagram.
                    byte[] response = socket.Receive(ref endPoint);
                    ms.Write(response, 0, response.Length);
                } while (0 < socket.Available);

                return ms.ToArray();
            }
        }

        UdpClient Client { get; set; }
    }
}
