using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;

namespace Cognex.VS.GC.FactoryFloorProtocol.Mitsubishi
{
    /// <summary>
    /// MC Protocol using TCP
    /// </summary>
    public class McProtocolTcp : McProtocolBase, IDisposable
    {
        /// <summary>
        /// Timeouts are in milliseconds; connect waits up to 1 s, and send and receive up to 100
        /// ms.
        /// </summary>
        int kConnectTimeout = 1000;
        int kReceiveTimeOut = 100;
        int kSendTimeout = 100; 
        /// <summary>
        /// Serializes connect, disconnect and command exchange so one request and its reply are
        /// never interleaved with another.
        /// </summary>
        object _syncObject = new object();
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iHostName">host name</param>
        /// <param name="iPortNumber">port number</param>
        /// <param name="cmdFrame">command frame, 3E or 4E</param>
        public McProtocolTcp(string iHostName = "", int iPortNumber = 0, McFrame cmdFrame = McFrame.MC3E) : base(iHostName, iPortNumber, cmdFrame)
        {
            IsConnected = false;
        }


        public bool IsConnected { get; set; }
        public bool Disposed { get; set; }

        /// <summary>
        /// Destructor
        /// </summary>
        public override void Dispose()
        {
            Close();

            Disposed = true;
        }

        /// <summary>
        /// Getter for connection
        /// </summary>
        /// <returns>connection</returns>
        public override bool GetConnectionStatus()
        {
            return IsConnected;
        }

        /// <summary>
        /// connect to MC
        /// </summary>
        /// <param name="netID">network address</param>
        /// <param name="port">network port</param>
        public void Connect(string netID, int port)
        {
            HostName = netID;
            PortNumber = port;
            Open();

        }
        /// <summary>
        /// Connect to yours by TcpClient
        /// </summary>
        protected override void DoConnect()
        {
            lock (_syncObject)
            {
                // Any previous socket, dropped or failed too, is closed so only one is held.
                if (_client != null)
                {
                    _client.Close();
                }
                _client = new TcpClient();
                if (_client.Connected == false)
                {
                    //MSDN Example
                    //http://msdn.microsoft.com/en-us/library/system.net.sockets.tcpclient.client.ioc
                    //ontrol(VS.80).aspx
                    //Create keepalive packet (on,keepalive interval, packet interval)
                    //Communication state / time until keep packet / Communication state / Interval
                    //http://msdn.microsoft.com/en-us/library/bb736415.aspx
                    List<byte> keepAlive = new List<byte>(12);
                    // Three 32-bit values for KeepAliveValues: enable flag, idle time before the
                    // first probe, and probe interval.
                    keepAlive.AddRange(BitConverter.GetBytes((uint)1)); //on
                    keepAlive.AddRange(BitConverter.GetBytes((uint)5000)); //keepalive after 5000 [ms] of communication interruption
                    keepAlive.AddRange(BitConverter.GetBytes((uint)5000)); //send the keepalive packet every 5000 [ms]
                    _client.Client.IOControl(IOControlCode.KeepAliveValues, keepAlive.ToArray(), null);
                    // Waits up to kConnectTimeout for the async connect; on timeout IsConnected
                    // stays false and the exception below is thrown.
                    IsConnected = _client.ConnectAsync(HostName, PortNumber).Wait(kConnectTimeout);
                    if (IsConnected == false)
                    {
                        throw new Exception(string.Format("Unable to connect {0}:{1}", HostName, PortNumber));
                    }
                    
                    // Timeouts are set after connecting and apply to stream reads and writes.
                    _client.ReceiveTimeout = kReceiveTimeOut;
                    _client.SendTimeout = kSendTimeout;
                    Stream = _client.GetStream();
                    
                }
            }
        }


        /// <summary>
        /// disconnect from the MC
        /// </summary>
        protected override void DoDisconnect()
        {
            lock (_syncObject)
            {
                var client = _client;
                if (client != null)
                {
                    client.Close();
                }
                IsConnected = false;
            }


        }

        /// <summary>
        /// Write the commands to the PLC
        /// </summary>
        /// <param name="iCommand">commands to be executed</param>
        /// <returns>Results of command exescution</returns>
        protected override byte[] Execute(byte[] iCommand)
        {
            lock (_syncObject)
            {


                // Reconnects lazily, so a dropped link is re-established on the next command.
                if (IsConnected == false)
                    DoConnect();

                var stream = Stream;
                try
                {
                    stream.Write(iCommand, 0, iCommand.Length);
                }
                catch(Exception ex)
                {
                    // Marking the link down makes the next Execute reconnect.
                    IsConnected = false;
                    throw ex;
                }

                stream.Flush();

                using (var ms = new MemoryStream())
                {
                    var full_response = new byte[256];
                    try
                    {
                        // Reads until no more data is buffered; a reply split across packets that
                        // arrives late can be returned in part.
                        do
                        {
                            int response_length = stream.Read(full_response, 0, full_response.Length);
                            // A zero-length read means the peer closed the connection.
                            if (response_length == 0)
                            {
                                IsConnected = false;
                                throw new Exception("Disconnected");
                            }

                            ms.Write(full_response, 0, response_length);

                        } while (stream.DataAvailable == true);

                    }
                    catch(Exception ex)
                    {
                        // Any read failure, including a receive timeout, marks the link down for
                        // reconnect on the next call.
                        IsConnected = false;
                        throw new Exception(ex.Message);
                    }

                    return ms.ToArray();
                }
            }
        }

        TcpClient _client { get; set; }
        System.Net.Sockets.NetworkStream Stream { get; set; }

    }
}
