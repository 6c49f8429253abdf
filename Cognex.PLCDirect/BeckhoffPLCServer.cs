using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using TwinCAT.Ads;

namespace Cognex.PLCDirect
{
    /// <summary>
    /// Bridges vision-system tags to a TwinCAT PLC over ADS. Input and output items are bound to
    /// PLC symbols only while the ADS client is connected and the PLC is in Run, and are rebound
    /// whenever the connected state changes.
    /// </summary>
    public class BeckhoffPLCServer : PLCServer
    {
        public enum Models
        {
            TwinCAT3
        };

        /// <summary>
        /// Accepts a six-part dotted AMS Net ID with an optional ":port", e.g. "5.1.2.3.1.1:852"
        /// gives Net ID 5.1.2.3.1.1 and port 852. Anything else, including surrounding whitespace,
        /// fails the match.
        /// </summary>
        public static Regex AddressRegex { get; } = new Regex(@"^(?'AMSNetID'\d+\.\d+\.\d+\.\d+\.\d+\.\d+)(?:\:(?'AMSPort'\d+))?$");

        /// <summary>
        /// Outcome of binding a tag. The retry loop repeats only on TemporaryFailure; one
        /// PermanentFailure from any item ends the loop for the whole pass.
        /// </summary>
        public enum ResultType
        {
            PermanentFailure = -1,  // not connected: tags are invalid
            Success = 0,            // connected: tags are valid
            TemporaryFailure = 1    // not connected: over-write tags
        }

        public override PLCType PLCType
        {
            get { return PLCType.Beckhoff; }
            [ExcludeFromCodeCoverage]
            set { }
        }

        public event EventHandler InputChanged;

        public override bool Licensed => true;

        private TcAdsClient _adsConnection;
        private AdsState _previousState;

        private List<BeckhoffIOItem> _inputs = new List<BeckhoffIOItem>();
        private List<BeckhoffIOItem> _outputs = new List<BeckhoffIOItem>();
        /// <summary>
        /// Serializes tag rebinding in the ConnectedChanged handler against StartComms called from
        /// TestAndReconnectComms.
        /// </summary>
        private readonly object _handlingReconnectionLock = new object();
        public BeckhoffPLCServer() : base()
        {
            // pass our helper to the base constructor
            this.TagHelper = new BeckhoffTagHelper();

            // Register interest in ConnectedChanged events so that we can reconnect every time we establish 
            // connection with the PLC.  We need to do this becasue when we connect, we need to setup our 
            // connection to the tags. 
            ConnectedChanged += BeckhoffPLCServer_ConnectedChanged;
        }

        /// <summary>
        /// Unsubscribes from our own ConnectedChanged event so the base class does not keep calling
        /// into this instance after dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ConnectedChanged -= BeckhoffPLCServer_ConnectedChanged;

            base.Dispose(disposing);
        }

        [ExcludeFromCodeCoverage]
        private void BeckhoffPLCServer_ConnectedChanged(object sender, EventArgs e)
        {
            // This method is not multithreaded and should never be called from the UI thread.
            if (Thread.CurrentThread.ManagedThreadId == 1)
                return;
            // Waits only 50 ms for the lock. If another rebind or reconnect holds it, this
            // notification is dropped rather than queued.
            bool lockObtained = false;
            Monitor.TryEnter(_handlingReconnectionLock, 50, ref lockObtained);
            try
            {
                // Because we only "care" about reconnection (e.g. attaching to PLC tags) when we are
                //  connect to the PLC, just return immediately if we are in the Disconnect state
                if (!lockObtained) return;

                // Attempt to [re-]connect the PLC tags only if we are online
                if (Connected && _adsConnection.IsConnected)
                {
                    // ReadState talks to the device and can throw. That exception is caught below
                    // and logged, and no tags are detached.
                    var state = _adsConnection.ReadState();
                    if (state.AdsState == AdsState.Run)
                    {
                        // The sleep before retry n totals delays[n] seconds (two halves of
                        // delays[n] * 500 ms). With maxRetries 5 only indexes 1 through 4 are
                        // used, so the waits are 2, 4, 8 and 16 seconds.
                        int[] delays = { 1, 2, 4, 8, 16, 32, 64 };
                        int maxRetries = 5;
                        int retries = 0;
                        ResultType result = ResultType.TemporaryFailure;
                        while (result == ResultType.TemporaryFailure && retries < maxRetries)
                        {
                            retries++;
                            // A pass is worst-of-all-items: any PermanentFailure wins, otherwise
                            // any TemporaryFailure, otherwise Success.
                            result = ResultType.Success;   // override our initialization value of TemporaryFailure
                            // ToList snapshots the lists because AttachToVariable runs PLC I/O
                            // while CreateOrUpdateItem and DeleteItem may change them.
                            foreach (var i in _inputs.ToList())
                            {
                                var res = i.AttachToVariable();
                                if (res == ResultType.PermanentFailure)
                                    result = ResultType.PermanentFailure;
                                else if (res == ResultType.TemporaryFailure && result == ResultType.Success)
                                    result = ResultType.TemporaryFailure;
                            }
                            foreach (var o in _outputs.ToList())
                            {
                                var res = o.AttachToVariable();
                                if (res == ResultType.PermanentFailure)
                                    result = ResultType.PermanentFailure;
                                else if (res == ResultType.TemporaryFailure && result == ResultType.Success)
                                    result = ResultType.TemporaryFailure;
                            }
                            if (result == ResultType.Success)
                                Log.Info("Connecting tags to Beckhoff PLC successfull!");
                            // The retry branch runs only while attempts remain. The last
                            // TemporaryFailure, and any PermanentFailure, fall through to the
                            // final-failure branch.
                            if (result == ResultType.TemporaryFailure && retries < maxRetries)
                            {
                                Log.Error($"Attempt to connect tags to Beckhoff PLC ({retries} of {maxRetries}) failed, waiting {delays[retries]} seconds then trying again.");
                                Thread.Sleep(delays[retries] * 500);
                                // detach any tags that are attached before we retry attaching again
                                foreach (var i in _inputs.ToList())
                                    i.DetachFromVariable();
                                foreach (var o in _outputs.ToList())
                                    o.DetachFromVariable();
                                Thread.Sleep(delays[retries] * 500);
                            }
                            else if (result != ResultType.Success)
                            {
                                Log.Error($"Final attempt to connect tags to Beckhoff PLC ({retries} of {maxRetries}) failed. Check tag addresses and re-start the application");
                                // set our connectivity state to false since there we can't connect the tags
                                SetConnected(false, PLCDisconnectReason.TagWriteFailure);
                            }
                        }
                        // Returns even after a failed bind, so the detach-all code below runs only
                        // when not connected.
                        return; // Everything is good, the PLC is online        
                    }
                }
                if (Connected && _adsConnection.IsConnected)
                {
                    var state = _adsConnection.ReadState();
                    if (state.AdsState != AdsState.Run)
                    {
                        Log.Warn($"Beckhoff PLC [{Name}] connected, but not in run state");
                        return;
                    }
                }
                // Reached when the server or ADS client is offline. Releases every PLC
                // notification so the next Run transition rebinds from scratch.
                foreach (var i in _inputs.ToList())
                    i.DetachFromVariable();
                foreach (var o in _outputs.ToList())
                    o.DetachFromVariable();
            }
            catch (Exception error)
            {
                Log.Error($"Exception in Beckhoff_PLCConnectedChanged: {error.Message}", error);
            }
            finally
            {
                // Only the thread that entered the monitor may exit it, so the exit is skipped
                // when TryEnter timed out.
                if (lockObtained)
                    Monitor.Exit(_handlingReconnectionLock);
            }
        }

        [ExcludeFromCodeCoverage]
        private void Tag_InputChanged(object sender, EventArgs e)
        {
            InputChanged?.Invoke(sender, e);
        }

        // Called by clients connected to this server when something (passively) needs to read the item
        // associated with tag
        public override bool CreateOrUpdateItem(IPLCClient client, Tag tag, bool shouldRead)
        {
            // Returns true only if the tag is bound and, when shouldRead is set, the first read
            // reports good quality.
            if (tag == null)
                return false;

            // Retrieve PLC-specific address for any utility tags
            var plcAddress = TagHelper.PLCAddressFromUserAddress(tag);

            // If this is a utility tag and no PLC address is set, just return false.  We're not
            // reading / writing it to / from the PLC
            if (string.IsNullOrWhiteSpace(plcAddress))
                return false;

            // Otherwise, since we need the PLC's variable name to attach, return false if
            // the address is still empty
            DeleteItem(client, tag); // remove any bindings already created.
            if (string.IsNullOrWhiteSpace(tag.Address))
                return false;

            // Configure the tag and connect to the PLC
            tag.PLCTag = new BeckhoffIOItem(this, tag);
            if (tag.PLCTag is BeckhoffIOItem item)
            {
                tag.PLC = client;
                if (tag.Direction == TagDirection.Input)
                {
                    // Only input tags are wired to the client's change handler. Output items are
                    // bound for reads and writes only.
                    tag.ValueChanged += client.OnInputChanged;
                    item.InputChanged += tag.PLCTag_DataChanged;
                    item.Direction = TagDirection.Input;
                    _inputs.Add(item);
                }
                else if (tag.Direction == TagDirection.Output)
                {
                    item.Direction = TagDirection.Output;
                    _outputs.Add(item);
                }
                // The result is ignored here. A tag that fails to bind stays in the lists and is
                // retried on the next ConnectedChanged.
                item.AttachToVariable();
                if (shouldRead)
                {
                    try
                    {
                        item.Read();
                        // Quality, not the return value of Read, tells the caller whether the
                        // value arrived.
                        return item.Quality;
                    }
                    catch (Exception e)
                    {
                        Log.Error(string.Format("Error updating tag [{0}]", tag.Name), e);
                        return false;
                    }
                }
                else
                    return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns true only if the tag was bound to a Beckhoff item. PLCTag is cleared in both
        /// cases.
        /// </summary>
        public override bool DeleteItem(IPLCClient client, Tag tag)
        {
            if (tag == null)
                return false;

            if (tag.PLCTag is BeckhoffIOItem item)
            {
                item.DetachFromVariable();
                // Unhooks the same handlers that CreateOrUpdateItem added, based on the tag's
                // Direction. If Direction changes between the two calls, the item stays in its old
                // list.
                item.InputChanged -= tag.PLCTag_DataChanged;
                if (tag.Direction == TagDirection.Input)
                {
                    tag.ValueChanged -= client.OnInputChanged;
                    _inputs.Remove(item);
                }
                else if (tag.Direction == TagDirection.Output)
                {
                    _outputs.Remove(item);
                }
                tag.PLCTag = null;
                return true;
            }
            tag.PLCTag = null;
            return false;
        }


        // Called by a client so they can populate a dropdown of the possible selections to a user
        public override string[] GetPLCModels()
        {
            return Enum.GetNames(typeof(Models));
        }

        // Called when the polling period changes
        public override void OnPollingPeriodChanged()
        {
        }

        public override void TestAndReconnectComms()
        {
            // Reconnects only after a disconnect flagged AutoReconnect. A requested stop or a
            // driver or licensing problem is left alone.
            if (!Connected && DisconnectReason.HasFlag(PLCDisconnectReason.AutoReconnect))
            {
                lock (_handlingReconnectionLock)
                    StartComms();
            }
        }

        // Called when a PLC is added or modified (local client connections or server)
        public override void StartComms()
        {
            if (!Licensed)
            {
                Log.Error($"Beckhoff ADS communications not licensed!");
                return;
            }

            try
            {
                // Drops the old client's handlers before disposing it, so stale callbacks cannot
                // fire into this instance.
                if (_adsConnection != null)
                {
                    DetachEventHandlers();
                    try
                    {
                        _adsConnection.Dispose();
                    }
                    catch { }
                }
                _adsConnection = new TcAdsClient();
                // This should never happen, but just in case...
                if (string.IsNullOrEmpty(PLCModel) || string.IsNullOrEmpty(PLCAddress))
                {
                    Log.Error(string.Format("PLC Model or PLC Address empty for PLC [{0}]!", this.Name));
                    return;
                }

                var match = AddressRegex.Match(PLCAddress);

                // some additional checks here, be sure the address contains what
                // we want it to from the configuration settings
                if (!match.Success)
                {
                    Log.Error(string.Format("Invalid address given for PLC [{0}] (\"{1}\")!", this.Name, PLCAddress));
                    return;
                }

                string amsNetID = (match.Groups["AMSNetID"].Value);
                // int.Parse throws for a port above int.MaxValue. That is caught below as
                // ConnectionLost.
                int amsPort = match.Groups["AMSPort"].Success
                            ? int.Parse(match.Groups["AMSPort"].Value)
                            : 851; // default port is the PLC runtime 1 AMS port (851)

                // Handlers go on before Connect so the first ConnectionStateChanged is not missed.
                AttachEventHandlers();

                // At this point, we are initialized but not connected.  
                Initialized = true;

                // Connect does not bring the server online by itself. Connected becomes true later
                // through ConnectionStateChanged or AdsStateChanged once the PLC reports Run.
                _adsConnection.Connect(amsNetID, amsPort);

            }
            catch (DllNotFoundException)
            {
                Log.Error(string.Format($"Beckhoff TwinCAT ADS Message Router (TC1000: https://www.beckhoff.com/TC1000/) not installed, please install."));
                SetConnected(false, PLCDisconnectReason.DriverOrLicensing);
            }
            catch (Exception error)
            {
                Log.Error(string.Format("Unable to connect to PLC [{0}]!", this.Name), error);
                SetConnected(false, PLCDisconnectReason.ConnectionLost);
            }
        }


        // Called when a PLC is disconnected or being removed
        public override void StopComms()
        {
            try
            {
                // The lists are cleared without detaching notifications. Closing the client below
                // is what ends them.
                _inputs.Clear();
                _outputs.Clear();
                DetachEventHandlers();
                _adsConnection.Close();
            }
            catch (Exception error)
            {
                Log.Error("Error disconnecting from ADS PLC", error);
            }
            // Runs even if closing failed. RequestedStop has no AutoReconnect flag, so
            // TestAndReconnectComms will not restart a stopped PLC.
            SetConnected(false, PLCDisconnectReason.RequestedStop);
        }

        [ExcludeFromCodeCoverage]
        private void Beckhoff_AdsStateChanged(object sender, AdsStateChangedEventArgs e)
        {
            Log.DebugFormat("ADS State Changed, new state: {0}, device state: {1}",
                Enum.GetName(typeof(AdsState), e.State.AdsState), e.State.DeviceState);
            // report data offline
            // this event is triggerd when the PLC is stopped - e.g. from commissioning PLC going to STOP
            // or when the PLC stops execution due to an exception 
            if (e.State.AdsState == AdsState.Stop && _previousState != AdsState.Stop)
            {
                SetConnected(false, PLCDisconnectReason.ConnectionLost);
            }
            // report data online
            else
            if (e.State.AdsState == AdsState.Run && _previousState != AdsState.Run)
            {
                // if we were connected then disconnect so we can connect the symbol/variables again
                if (Connected)
                {
                    // Toggling false then true forces ConnectedChanged to fire twice, so tags are
                    // rebound against the restarted PLC.
                    SetConnected(false, PLCDisconnectReason.AutoReconnect);
                }

                // signal we are back in the run state to continue normal operation
                SetConnected(true, PLCDisconnectReason.Unknown);
            }
            _previousState = e.State.AdsState;
        }

        [ExcludeFromCodeCoverage]
        private void Beckhoff_AmsRouterNotification(object sender, AmsRouterNotificationEventArgs e)
        {
            Log.DebugFormat("AMS Router Notification, new state: {0}",
                Enum.GetName(typeof(AmsRouterState), e.State));
            if (e.State != AmsRouterState.Start)
            {
                SetConnected(false, PLCDisconnectReason.ConnectionLost);
            }
        }

        [ExcludeFromCodeCoverage]
        private void Beckhoff_AdsNotificationError(object sender, AdsNotificationErrorEventArgs e)
        {
            Log.Error("ADS Notification error", e.Exception);
            SetConnected(false, PLCDisconnectReason.Error);
        }

        [ExcludeFromCodeCoverage]
        private void Beckhoff_AdsNotification(object sender, AdsNotificationEventArgs e)
        {
            if (!(e.UserData is BeckhoffIOItem item))
                return;

            // Each item owns the stream its notification was registered with. A notification
            // carrying a different stream belongs to an earlier binding and is treated as bad
            // data.
            if (!ReferenceEquals(e.DataStream, item.BinaryReader.BaseStream))
            {
                item.Quality = false;
                return;
            }

            // Notifications may share a stream buffer, so the reader is positioned at this
            // notification's offset before decoding.
            e.DataStream.Position = e.Offset;
            item.Quality = item.ReadValueFromBinaryReader(item.BinaryReader);
        }

        [ExcludeFromCodeCoverage]
        private void Beckhoff_ConnectionStateChanged(object sender, TwinCAT.ConnectionStateChangedEventArgs e)
        {
            switch (e.NewState)
            {
                case TwinCAT.ConnectionState.Connected:
                    // Forces a disconnect first only if we already believed we were connected. A
                    // server stopped from the UI stays stopped.
                    if (e.OldState != TwinCAT.ConnectionState.Connected && Connected)   // be sure the PLC was not intentionally stopped in the UI
                    {
                        // set status disconnected first so that we can force a reconnection 
                        SetConnected(false, PLCDisconnectReason.ConnectionLost);
                    }
                    try
                    {
                        var adsstate = _adsConnection.ReadState();
                        if (adsstate.AdsState == AdsState.Run)
                        {
                            SetConnected(true, PLCDisconnectReason.Unknown);
                        }
                    }
                    catch (Exception error)
                    {
                        // The router answered but the runtime did not, so the PLC counts as lost.
                        Log.Error($"Unable to read the state of PLC [{Name}]", error);
                        SetConnected(false, PLCDisconnectReason.ConnectionLost);
                    }
                    break;

                case TwinCAT.ConnectionState.None:
                case TwinCAT.ConnectionState.Lost:
                default:
                    SetConnected(false, PLCDisconnectReason.ConnectionLost);
                    break;
            }
        }

        [ExcludeFromCodeCoverage]
        private void Beckhoff_AdsSymbolVersionChanged(object sender, EventArgs e)
        {
            Log.DebugFormat("PLC [{0}] ADS Symbols Invalidated.", Name);
        }

        private void AttachEventHandlers()
        {
            _adsConnection.ConnectionStateChanged += Beckhoff_ConnectionStateChanged;
            _adsConnection.AdsNotification += Beckhoff_AdsNotification;
            _adsConnection.AdsNotificationError += Beckhoff_AdsNotificationError;
            _adsConnection.AmsRouterNotification += Beckhoff_AmsRouterNotification;
            _adsConnection.AdsStateChanged += Beckhoff_AdsStateChanged;
            _adsConnection.AdsSymbolVersionChanged += Beckhoff_AdsSymbolVersionChanged;
        }

        private void DetachEventHandlers()
        {
            // Handlers cannot be removed from a disposed client.
            if (_adsConnection.Disposed)
                return;
            _adsConnection.ConnectionStateChanged -= Beckhoff_ConnectionStateChanged;
            _adsConnection.AdsNotification -= Beckhoff_AdsNotification;
            _adsConnection.AdsNotificationError -= Beckhoff_AdsNotificationError;
            _adsConnection.AmsRouterNotification -= Beckhoff_AmsRouterNotification;
            _adsConnection.AdsStateChanged -= Beckhoff_AdsStateChanged;
            _adsConnection.AdsSymbolVersionChanged -= Beckhoff_AdsSymbolVersionChanged;
        }

        /// <summary>
        /// Throws when not connected, unlike ReadValue which returns false. Writes go by symbol
        /// name, not by cached index group and offset.
        /// </summary>
        internal void WriteValue(Tag tag, object value)
        {
            // Handle case where user may not have any connections on client side, or
            //  PLC hasn't yet connected
            if (!_adsConnection.IsConnected)
                throw new InvalidOperationException($"Tried to write while not connected to PLC [{Name}]");

            // Simply write out to the address associated with this tag...
            _adsConnection.WriteSymbol(tag.Address, value, false);
        }

        private static readonly log4net.ILog Log
            = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public bool ReadValue(Tag tag)
        {
            // Handle case where user may not have any connections on client side, or
            //  PLC hasn't yet connected
            if (!_adsConnection.IsConnected)
            {
                Log.DebugFormat("Tried to read while not connected to PLC [{0}]", Name);
                return false;
            }

            var ioItem = tag.PLCTag as BeckhoffIOItem;
            if (ioItem == null)
            {
                Log.ErrorFormat("Invalid item type for Beckhoff PLC: {0}", tag.PLCTag?.GetType());
                return false;
            }

            // Missing index data means the item never bound. This read is reported as failed while
            // a bind is retried for the next one.
            if (ioItem.IndexGroup == null || ioItem.IndexOffset == null)
            {
                Log.DebugFormat("Don't have the required PLC IndexGroup or IndexOffset for item " +
                    "[{0}] at [{1}], attempting to reattach", ioItem.EiTag.Name, ioItem.EiTag.Address);
                ioItem.AttachToVariable();
                return false;
            }

            try
            {
                var stream = new AdsStream(ioItem.SizeInBytes);
                // Using the ioItem binary reader messes up the notification handler
                // which also uses the item's binary reader.  To NOT mess up the
                // notification handler, we have to create a new binary reader.
                var localBinaryReader = new AdsBinaryReader(stream);

                int readBytes;
                // The data goes into a fresh stream, so the notification stream's contents and
                // position stay untouched.
                AdsErrorCode readResult = _adsConnection.TryRead(ioItem.IndexGroup.Value, ioItem.IndexOffset.Value,
                    stream, out readBytes);
                if (readResult == AdsErrorCode.NoError)
                {
                    return ioItem.ReadValueFromBinaryReader(localBinaryReader);
                }
                else
                {
                    if (readResult == AdsErrorCode.DeviceSymbolVersionInvalid)
                    {
                        // A symbol version change means cached handles are stale. It is only
                        // logged here, and the read fails.
                        Beckhoff_AdsSymbolVersionChanged(this, null);
                    }
                    else
                    {
                        Log.ErrorFormat("Error reading tag [{0}] at [{1}] " +
                            "on PLC [{2}] : {3}", tag.Name, tag.Address, Name, readResult.ToString());
                    }
                    return false;                
                }

            }
            catch (Exception error)
            {
                Log.Error($"Error reading tag [{tag.Name}] at [{tag.Address}] " +
                    $"on PLC [{Name}]", error);
                return false;
            }
        }

        internal uint? AddVariableNotification(string address, AdsStream stream, BeckhoffIOItem item)
        {
            if (!_adsConnection.IsConnected || string.IsNullOrEmpty(address) || stream == null)
            {
                Log.DebugFormat("Tried to reattach notification with an invalid state (PLC: [{0}], Connected: [{1}], Tag: [{2}], Address: [{3}])",
                    item.EiTag.PLC?.ServerName, _adsConnection.IsConnected, item.EiTag.Name, item.EiTag.Address);
                return null;
            }
            // OnChange notifications are checked at the polling period, with zero max delay.
            var settings = new NotificationSettings(AdsTransMode.OnChange, PollingPeriodMilliseconds, 0);
            AdsErrorCode result = _adsConnection.TryAddDeviceNotification(address, stream,
                0, item.SizeInBytes, settings, item, out uint handle);
            if (result == AdsErrorCode.NoError)
                return handle;
            Log.ErrorFormat("Failed to attach to ADS address [{0}]: {1}", address, result.ToString());
            return null;
        }

        internal void DetachVariableNotification(BeckhoffIOItem ioItem, uint? handle)
        {
            if (!_adsConnection.IsConnected || !handle.HasValue)
                return;

            try
            {
                // Check if our tag is attached and detach it from the PLC
                AdsErrorCode result = _adsConnection.TryDeleteDeviceNotification(handle.Value);
                if (result != AdsErrorCode.NoError)
                {
                    // Ignore this as we are completing a detach anyway ...
                    Log.DebugFormat("Failed to detach from PLC variable [{0}]: {1}",
                        ioItem.EiTag?.Name ?? "Unknown", result.ToString());
                }
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Exception detaching from PLC variable [{0}]",
                    ioItem.EiTag?.Name ?? "Unknown"), e);
            }
        }

        /// <summary>
        /// A missing symbol is permanent because retrying cannot create it. Not connected, or an
        /// exception, counts as temporary.
        /// </summary>
        internal ResultType GetVariableInfo(string address, out ITcAdsSymbol symbol)
        {
            symbol = null;
            try
            {
                if (!_adsConnection.IsConnected)
                {
                    Log.Error($"Not connected to ADS, can't get symbol info for [{address}]");
                    return ResultType.TemporaryFailure;
                }

                symbol = _adsConnection.ReadSymbolInfo(address);
                if (symbol == null)
                {
                    Log.Error($"Symbol for address [{address}] does not exist in the PLC!");
                    return ResultType.PermanentFailure;
                }
                return ResultType.Success;
            }
            catch (Exception e)
            {
                Log.Error($"Exception getting symbol information for address [{address}]", e);
                return ResultType.TemporaryFailure;
            }

        }
    }
}
