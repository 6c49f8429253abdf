using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using RalveLix;
using log4net;

namespace Cognex.PLCDirect
{
    [XmlType("PLCComms"), XmlInclude(typeof(ASPLCServer)), XmlInclude(typeof(ASSIS7Server)), XmlInclude(typeof(ASABLXServer)),
        XmlInclude(typeof(ASMBMAServer)), XmlInclude(typeof(RobotServer)), XmlInclude(typeof(CogMotoServer)), XmlInclude(typeof(BeckhoffPLCServer)),
            XmlInclude(typeof(SLMPPLCServer))]
    public abstract class PLCServer : IDisposable
    {
        #region Init
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public enum TagWriteState
        {
            Normal = 1,
            AsyncStart, 
            AsyncEnd
        }
        #endregion

        protected bool _connected;
        protected PLCTagHelper _helper;
        protected List<string> _uniquePublishedErrors = new List<string>();
        protected int _pollingPeriod = 50;
        protected int _transactionTimeout = 250;
        protected int _writeCount = 0;
        protected int _writeTimeWarningThreshold = 80;

        public string Name { get; set; }

        [DisplayName("Type")]
        public abstract PLCType PLCType { get; set; }

        [DisplayName("Model")]
        public string PLCModel { get; set; }

        [DisplayName("Address")]
        public string PLCAddress { get; set; }

        [XmlIgnore, Browsable(false)]
        public PLCTagHelper TagHelper { get => _helper; protected set => _helper = value; }

        [XmlIgnore, Browsable(false)]
        public bool Initialized { get; protected set; }

        [XmlIgnore, Browsable(false)]
        public virtual bool Licensed
        {
            get
            {
                return true;
            }
        }

        [Browsable(false), UserSetting(ReadOnly = false, DisplayName = "PLC Polling Period", Description = "Polling period in ms (default = 50)", Editor = SettingEditor.UpDown, MinRange = 1, MaxRange = 1000)]
        public int PollingPeriodMilliseconds
        {
            get
            {
                return _pollingPeriod;
            }
            set
            {
                if (_pollingPeriod != value && value >= 1 && value <= 10000)
                {
                    _pollingPeriod = value;
                    OnPollingPeriodChanged();
                }
            }
        }

        [Browsable(false), UserSetting(ReadOnly = false, DisplayName = "PLC Transaction Timeout", Description = "Read/write timeout in ms (default = 250)", Editor = SettingEditor.UpDown, MinRange = 1, MaxRange = 1000)]
        public int TransactionTimeout
        {
            get
            {
                return _transactionTimeout;
            }
            set
            {
                if (_transactionTimeout != value && value >= 1 && value <= 10000)
                {
                    _transactionTimeout = value;
                    OnPollingPeriodChanged();
                }
            }
        }

        [Browsable(false), UserSetting(ReadOnly = false, DisplayName = "Log PLC Traffic", Description = "Logs PLC Write times", Editor = SettingEditor.CheckBox)]
        public bool LogTraffic { get; set; }

        [Browsable(false), UserSetting(ReadOnly = false, DisplayName = "Write Time Threshold", Description = "Threshold before warning (% of transction timeout, default = 80)", Editor = SettingEditor.UpDown, MinRange = 50, MaxRange = 100)]
        public int WriteTimeWarningThreshold { get => _writeTimeWarningThreshold; set { _writeTimeWarningThreshold = value; } }

        [XmlIgnore, Browsable(false)]
        public MovingAverage WriteTimeMovingAverage { get; set; } = new MovingAverage(100);

        protected ConcurrentDictionary<Tag, Stopwatch> _tagTimers = new ConcurrentDictionary<Tag, Stopwatch>();
        public void LogTagChange(Tag tag)
        {
            if (LogTraffic)
            {
                Log.Debug($"Value for tag [{tag.Name}:{tag.Address}] changed to ({tag.GetValue()})");
            }
        }

        public void LogTagWrite(Tag tag, double Milliseconds, TagWriteState writeState)
        {
            int threshold = WriteTimeWarningThreshold;
            double maxWriteTime = _transactionTimeout * threshold / 100.0;

            if (LogTraffic)
            {
                if (writeState == TagWriteState.Normal)
                {
                    WriteTimeMovingAverage.Update(Milliseconds);
                    if (Milliseconds > maxWriteTime)
                    {
                        Log.Warn($"Write time [{(int)Milliseconds} ms] for tag [{tag.Name}:{tag.Address} ({tag.GetValue()})] exceeds {threshold}% of transaction limit [{_transactionTimeout}], average is [{ WriteTimeMovingAverage.Average:N1}]");
                    }
                    else
                    {
                        Log.Debug($"Write time [{(int)Milliseconds} ms] for tag [{tag.Name}:{tag.Address} ({tag.GetValue()})] is normal, average is [{ WriteTimeMovingAverage.Average:N1}]");
                    }

                    DrawTableIfNeeded();
                }
                else if (writeState == TagWriteState.AsyncStart)
                {
                    if (!_tagTimers.ContainsKey(tag))
                    {
                        _tagTimers.TryAdd(tag, Stopwatch.StartNew());
                    }
                    else
                    {
                        Log.Warn($"Asycn start timer for tag [{tag.Name}:{tag.Address}] already exists");
                        _tagTimers[tag].Restart();
                    }
                }
                else
                {
                    if (_tagTimers.TryRemove(tag, out Stopwatch sw))
                    {
                        sw.Stop();
                        Milliseconds = sw.ElapsedMilliseconds;

                        WriteTimeMovingAverage.Update(Milliseconds);
                        if (Milliseconds > maxWriteTime)
                        {
                            Log.Warn($"Write time [{(int)Milliseconds} ms] for async tag [{tag.Name}:{tag.Address} ({tag.GetValue()})] exceeds {threshold}% of transaction limit [{_transactionTimeout}], average is [{ WriteTimeMovingAverage.Average:N1}]");
                        }
                        else
                        {
                            Log.Debug($"Write time [{(int)Milliseconds} ms] for async tag [{tag.Name}:{tag.Address} ({tag.GetValue()})] is normal, average is [{ WriteTimeMovingAverage.Average:N1}]");
                        }

                        DrawTableIfNeeded();
                    }
                    else
                    {
                        Log.Warn($"No async start timer for tag [{tag.Name}:{tag.Address}]");
                    }
                }
            }
        }

        protected object _drawTableLock = new object();
        protected void DrawTableIfNeeded()
        {
            lock (_drawTableLock)
            {
                if (_writeCount % 100 == 99)
                {
                    // update histogram
                    var arr = WriteTimeMovingAverage.Values;
                    int min = (int)Math.Floor(arr.Min());
                    int max = (int)Math.Ceiling(arr.Max());

                    int maxDigits = max.ToString().Length;
                    string dashStr = new string('-', maxDigits);
                    string spaceStr = new string(' ', maxDigits);
                    string dotStr = new string('.', maxDigits);
                    string formatStr = "{0," + maxDigits.ToString() + "}";

                    int range = max - min;

                    double scale = 5.0;
                    int rows = (int)Math.Ceiling((range / scale)) + 1;

                    var sbs = new StringBuilder[rows];
                    for (int i = 0; i < rows; i++)
                    {
                        sbs[i] = new StringBuilder();

                        sbs[i].Append(string.Format(formatStr, (int)(min + i * scale)));
                    }

                    for (int i = 0; i < 100; i++)
                    {
                        int row = (int)((arr[i] - min) / scale);
                        for (int j = 0; j < rows; j++)
                        {
                            if (j == row)
                            {
                                sbs[j].Append("*");
                            }
                            else
                            {
                                sbs[j].Append(" ");
                            }
                        }
                    }

                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Write Time Trend: ");
                    for (int i = rows - 1; i >= 0; i--)
                    {
                        sb.AppendLine(sbs[i].ToString());
                    }

                    Log.Debug(sb.ToString());

                    StringBuilder hg = new StringBuilder();
                    StringBuilder bar = new StringBuilder();
                    StringBuilder label = new StringBuilder();

                    _writeCount = 0;
                    var bins = WriteTimeMovingAverage.GetHistogram(arr, scale);
                    int zeroStreak = 0;

                    for (int i = (int)(min / scale); i <= (int)(max / scale); i++)
                    {
                        string labelStr = string.Format(formatStr, i * 5);
                        string value;

                        if (bins.ContainsKey(i))
                        {
                            value = string.Format(formatStr, bins[i]);
                            zeroStreak = 0;
                        }
                        else
                        {
                            zeroStreak++;
                            value = spaceStr;
                        }

                        if (zeroStreak == 0)
                        {
                            hg.Append(value + " ");
                            bar.Append(dashStr + "-");
                            label.Append(labelStr + " ");
                        }
                        else if (zeroStreak == 1)
                        {
                            hg.Append(spaceStr + " ");
                            bar.Append(dashStr + "-");
                            label.Append(dotStr + " ");
                        }
                    }

                    Log.Debug($"Write Time Histogram: {Environment.NewLine}{hg.ToString()}{Environment.NewLine}{bar.ToString()}{Environment.NewLine}{label.ToString()}");
                }
                ++_writeCount;
            }
        }

        [XmlIgnore, Browsable(false)]
        public PLCDisconnectReason DisconnectReason => _disconnectReason;

        [XmlIgnore, Browsable(false)]
        public bool Connected => _connected;

        public event EventHandler ConnectedChanged;
        private bool _firstConnectUpdate;
        private PLCDisconnectReason _disconnectReason;

        public void SetConnected(bool value, PLCDisconnectReason reason = PLCDisconnectReason.Unknown)
        {
            if (!value && reason == PLCDisconnectReason.Unknown)
            {
                Log.Error("PLC Disconnect reason must be specified!");
            }

            bool publish = false;
            if (_connected != value || !_firstConnectUpdate)
            {
                publish = true;
                _firstConnectUpdate = true;
                if (!value)
                {
                    _disconnectReason = reason;
                }

                _connected = value;
                if (_connected)
                {
                    _uniquePublishedErrors.Clear();
                }
            }

            if (publish && (ConnectedChanged != null))
            {
                ConnectedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns the guess at the least restrictive IPAddress of the system.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public string HostIP
        {
            get
            {
                try
                {
                    Regex rx = new Regex(@"(\d+\.\d+\.\d+\.\d+)");
                    var match = rx.Match(PLCAddress);
                    if (match.Success && match.Groups.Count == 2)
                    {
                        // this is the ip we're after (in theory)
                        var targetIpStr = match.Groups[1].Value;
                        IPAddress ip = IPAddress.None;
                        IPAddress.TryParse(targetIpStr, out ip);
                        IPEndPoint endPoint = new IPEndPoint(ip, 23);

                        // Finds PC's least restrictive IP address
                        using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                        {
                            socket.Connect(endPoint);

                            return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
                        }
                    }
                }
                catch (Exception)
                {
                    return "0.0.0.0";
                }
                return "1.2.3.4";
            }
        }

        protected PLCServer()
        {

        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                StopComms();
            }
        }

        ~PLCServer()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        public abstract bool DeleteItem(IPLCClient client, Tag tag);
        public abstract bool CreateOrUpdateItem(IPLCClient client, Tag tag, bool shouldRead);
        public abstract void OnPollingPeriodChanged();
        public abstract string[] GetPLCModels();

        public virtual void TestAndReconnectComms()
        {

        }
        public abstract void StartComms();
        public abstract void StopComms();
    }
}
