using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Cognex.VS.GC.FactoryFloorProtocol
{
    public abstract class PLCReader : ICogPLCService, IDisposable
    {
        #region Public Events

        /// <summary>
        /// Occurs when the connection state changes.
        /// </summary>
        public event ConnectionStateChangedEventHandler ConnectionStateChanged;

        /// <summary>
        /// when notification event (Trigger by notification interval)
        /// </summary>
        public event NotificationEventHandler Notification;

        /// <summary>
        /// When SLMP Service state update
        /// </summary>
        public event ServiceStateChangedHandler ServiceStateChanged;
        #endregion

        #region Delegate

        public delegate void ConnectionStateChangedEventHandler(object sender, ConnectionStateChangedEventArgs e);

        public delegate void NotificationEventHandler(object sender, NotificationEventArgs e);

        public delegate void ServiceStateChangedHandler(object sender, StateChangedEventArgs e);

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the object is disposed.
        /// </summary>
        public bool Disposed { get; set; }

        /// <summary>
        /// Get the Connecting flag.
        /// </summary>
        public virtual bool IsConnected { get; set; }

        public virtual bool StopThread
        {
            get { return _stopThread; }
            set { _stopThread = value; }
        }
        /// <summary>
        /// Seaparated flag (true: not polling)
        /// </summary>
        public bool SuspendPollingData { get; set; }

        /// <summary>
        /// Polling interval in milli seconds
        /// </summary>
        public int PollingInterval
        {
            get { return _dataPollingInterval; }
            set
            {
                // Zero or negative intervals are clamped to 1 ms.
                if (value <= 0)
                {
                    _dataPollingInterval = 1;
                }
                else
                {
                    _dataPollingInterval = value;
                }

            }
        }
        #endregion
        protected Thread pollingThread = null;
        protected List<MCPLCData> _pollingDataList = new List<MCPLCData>();
        protected Queue<MCPLCData> _writeQueue = new Queue<MCPLCData>();

        #region Fields

        private bool _stopThread;

        public int _dataPollingInterval = 50;// polling interval default 50 millsecond

        #endregion

        #region Methods

        public abstract void Dispose();

        /// <summary>
        /// Establish connection the SLMP server and create web socket
        /// </summary>
        /// <param name="netID"> NetID of SLMP server</param>
        /// <param name="port"> Port of SLMP server</param>
        public abstract void Connect(string netID, int port);

        /// <summary>
        /// Disconnect from SLMP server
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// Gets Symbol infomation from address and type
        /// </summary>
        /// <param name="address">Symbol address</param>
        /// <param name="dataType">Symbol dataType</param> 
        /// <returns>Symbol inforamtion</returns>
        public abstract IPLCSymbol ReadSymbolInfo(string address, Type dataType);

        /// <summary>
        /// Gets Array Symbol infomation from address and type
        /// </summary>
        /// <param name="address">Symbol address</param>
        /// <param name="arrayDataType">Symbol Array dataType</param>
        /// <param name="arraySize">Symbol Array size</param>
        /// <returns>Symbol array inforamtion</returns>
        public abstract IPLCSymbol ReadArraySymbolInfo(string address, Type arrayDataType, int arraySize);

        public abstract SLMPErrorCode TryRead(int symbolHash, out IPLCSymbol readData);

        /// <summary>
        /// Write plc symbol
        /// </summary>
        /// <param name="Address">Symbol address</param>
        /// <param name="dataType">Symbol data type</param>
        /// <param name="value">Value to be set</param>
        public abstract void WriteSymbol(string Address, Type dataType, object value);

        /// <summary>
        /// Sending Data from queue to plc
        /// </summary>
        protected abstract void sendDataToPLC();

        protected abstract void readDataFromPLC(bool isFirstRead);

        #endregion


        /// <summary>
        /// Polling thread, read plc data regularly.
        /// </summary>
        protected virtual void pollDataWorker()
        {
            Stopwatch timer = new Stopwatch();
            Stopwatch writeTimeout = new Stopwatch();
            var isFirstRead = true;
            // The sleep step is a tenth of the interval, but never below 5 ms. For example, 50 ms
            // gives 5 and 200 ms gives 20.
            int delay = PollingInterval / 10 > 5 ? PollingInterval / 10 : 5;
            // A failed first read is ignored and Run is still reported. isFirstRead then stays
            // true, so the next read in the loop is treated as the first.
            try
            {
                readDataFromPLC(isFirstRead);
                isFirstRead = false;
            }
            catch (Exception)
            {
            }
            NoticeServerStateChange(SLMPServiceState.Run);
            while (!_stopThread)
            {
                try
                {
                    timer.Restart();
                    if (!SuspendPollingData)
                    {
                        // Reads are skipped while writes are pending, unless forceUpdate finds the
                        // last read too old. A busy write queue therefore delays reads by at most
                        // about three intervals.
                        if (_writeQueue?.Count == 0 || forceUpdate(writeTimeout.ElapsedMilliseconds))
                        {
                            readDataFromPLC(isFirstRead);
                            // writeTimeout measures the time since the last read, not since the
                            // last write.
                            writeTimeout.Restart();
                        }
                    }

                    // Queued writes are sent after any read in the same pass.
                    if (_writeQueue?.Count != 0)
                    {
                        timer.Restart();
                        sendDataToPLC();
                    }

                    // The loop pauses only when less than one interval has passed since the last
                    // read; otherwise the next pass starts at once.
                    if (writeTimeout.ElapsedMilliseconds < PollingInterval)
                    {
                        // The condition never becomes true, so this always waits the full delay.
                        SpinWait.SpinUntil(() => false, delay);


                    }
                }
                catch (Exception)
                {
                    // An error in a pass is reported as Exception, and the loop keeps running
                    // until StopThread is set.
                    NoticeServerStateChange(SLMPServiceState.Exception);
                }

            }

            if (ServiceStateChanged != null)
            {
                NoticeServerStateChange(SLMPServiceState.Stop);
            }



        }

        /// <summary>
        /// Call immediately the state update event
        /// </summary>
        /// <param name="state"> SLMP server state</param>
        protected void NoticeServerStateChange(SLMPServiceState state)
        {
            // DeviceState is -1 in every state raised from here.
            ServiceStateChanged?.Invoke(this, new StateChangedEventArgs(new StateInfo(state)));
        }

        /// <summary>
        /// Declare notification event
        /// </summary>
        /// <param name="data"> expired data</param>
        protected void NotificationDataChange(IPLCSymbol data)
        {
            if (Notification != null)
            {
                // This uses the symbol-only constructor, so TimeStamp, NotificationHandle and
                // Length are 0.
                Notification(this, new NotificationEventArgs(data));
            }

        }

        protected virtual bool forceUpdate(long ElapsedMilliseconds)
        {
            // Example: at the default 50 ms interval, a read is forced once 150 ms have passed
            // since the last one.
            if (ElapsedMilliseconds >= PollingInterval * 3)
            {
                return true;
            }

            return false;
        }

    }
}
