/*
 * Drives a Mitsubishi PLC link through an MCProtocolReader and keeps the tag items bound to it.
 * StartComms parses an "ip:port" address, replaces the reader, hooks its events and connects. The
 * server's own ConnectedChanged handler attaches every registered item on connect, with up to
 * three tries, and detaches them on disconnect. CreateOrUpdateItem and DeleteItem maintain the
 * input and output lists under the same lock that serializes reconnection. Reader notifications
 * carry the owning item as user data and are decoded into it; for inputs, the item's InputChanged
 * reaches the tag.
 */
using Cognex.VS.GC.FactoryFloorProtocol;
using Cognex.VS.GC.FactoryFloorProtocol.Mitsubishi;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Cognex.PLCDirect
{
    public class SLMPPLCServer : PLCServer
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public enum Models
        {
            MC3E,
            MC4E
        }

        private MCProtocolReader _mcTCPReader;

        /// <summary>
        /// Unanchored pattern needing four dot-separated digit runs, a colon and a port. Group 1 is
        /// the host, group 2 is the port, and any surrounding text is ignored.
        /// </summary>
        public static Regex AddressRegex { get; } = new Regex("(\\d+\\.\\d+\\.\\d+\\.\\d+)(?:\\:)(\\d+)");

        /// <summary>
        /// Fixed at Mitsubishi; the setter discards assigned values.
        /// </summary>
        public override PLCType PLCType {
            get => PLCType.Mitsubishi;
            [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
            set { }
        }
        public event EventHandler InputChanged;

        /// <summary>
        /// Always reports licensed, so StartComms passes its licensing check.
        /// </summary>
        public override bool Licensed => true;

        /// <summary>
        /// Items re-attached on every connect and detached on disconnect; both lists are changed
        /// under _handlingReconnectionLock.
        /// </summary>
        private readonly List<SLMPIOItem> _inputs = new List<SLMPIOItem>();
        private readonly List<SLMPIOItem> _outputs = new List<SLMPIOItem>();

        /// <summary>
        /// Serializes the attach/detach pass, list edits and reconnects from TestAndReconnectComms.
        /// Monitor locks are re-entrant, so SLMP_SymbolVersionChanged can run the pass on a thread
        /// that already holds it.
        /// </summary>
        private readonly object _handlingReconnectionLock = new object();

        public SLMPPLCServer()
        {
            TagHelper = new SLMPTagHelper();

            // The server watches its own connection flag to drive tag attachment; Dispose removes
            // this handler before base disposal.
            this.ConnectedChanged += SLMPPLCServer_ConnectedChanged;
        }

        protected override void Dispose(bool disposing)
        {
            this.ConnectedChanged -= SLMPPLCServer_ConnectedChanged;
            base.Dispose(disposing);
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void SLMPPLCServer_ConnectedChanged(object sender, EventArgs e)
        {
            // On connect, up to three passes attach every input and output; the &= form still
            // calls AttachToVariable on the items after a failure. With a bad address: pass 1
            // fails, logs, waits 500 ms, detaches all, and waits 500 ms. Pass 2 repeats this. Pass
            // 3 logs the final error and the loop ends, after about two seconds of sleeping with
            // the lock held.
            lock (_handlingReconnectionLock)
            {
                if (Connected)
                {
                    const int attempts = 3;
                    int currentAttempt = 0;

                    bool allInitialized = false;
                    do
                    {
                        ++currentAttempt;

                        allInitialized = true;
                        foreach (SLMPIOItem item in _inputs) allInitialized &= item.AttachToVariable();
                        foreach (SLMPIOItem item in _outputs) allInitialized &= item.AttachToVariable();

                        if (!allInitialized && currentAttempt < attempts)
                        {
                            Log.Error($"Attempt to connect tags to Mitsubishi PLC ({currentAttempt} of {attempts}) failed, waiting then trying again.");
                            Thread.Sleep(500);
                            foreach (SLMPIOItem item in _inputs) item.DetachFromVariable();
                            foreach (SLMPIOItem item in _outputs) item.DetachFromVariable();
                            Thread.Sleep(500);
                        }
                        else if (!allInitialized)
                        {
                            Log.Error($"Final attempt to connect tags to Mitsubishi PLC ({currentAttempt} of {attempts}) failed.  Check tag addresses and re-start the application");
                        }
                    }
                    while (!allInitialized && currentAttempt < attempts);
                }
                else
                {
                    // DetachVariableNotification returns early when the reader is disconnected, so
                    // this mostly resets each item's handle and attached flag locally.
                    foreach (SLMPIOItem item in _inputs) item.DetachFromVariable();
                    foreach (SLMPIOItem item in _outputs) item.DetachFromVariable();
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void Tag_InputChanged(object sender, EventArgs e) => InputChanged?.Invoke(sender, e);

        public override bool CreateOrUpdateItem(IPLCClient client, Tag tag, bool shouldRead)
        {
            // A null tag or blank PLC address is rejected before any existing item is removed.
            if (tag == null) return false;
            if (string.IsNullOrWhiteSpace(TagHelper.PLCAddressFromUserAddress(tag))) return false;

            // Removing any existing item first keeps a re-created tag from holding two items or
            // duplicate event subscriptions.
            DeleteItem(client, tag);
            if (string.IsNullOrWhiteSpace(tag.Address)) return false;

            tag.PLCTag = new SLMPIOItem(this, tag);
            if (tag.PLCTag is SLMPIOItem ioItem)
            {
                // The attach result is ignored. While disconnected the attach fails, but the item
                // stays in its list and the connect pass attaches it later.
                ioItem.AttachToVariable();
                tag.PLC = client;

                // Only inputs get events: decodes raise tag.PLCTag_DataChanged, and tag value
                // changes reach client.OnInputChanged. Other directions, such as ApplicationInput,
                // join neither list.
                if (tag.Direction == TagDirection.Input)
                {
                    tag.ValueChanged += client.OnInputChanged;
                    ioItem.InputChanged += tag.PLCTag_DataChanged;
                    ioItem.Direction = TagDirection.Input;
                    lock (_handlingReconnectionLock) _inputs.Add(ioItem);
                }
                else if (tag.Direction == TagDirection.Output)
                {
                    ioItem.Direction = TagDirection.Output;
                    lock (_handlingReconnectionLock) _outputs.Add(ioItem);
                }

                // With shouldRead the result is the read quality; without it, true is returned
                // even if attaching failed.
                if (shouldRead)
                {
                    try
                    {
                        ioItem.Read();
                        return ioItem.Quality;
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error updating tag [{tag.Name}]", ex);
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirrors CreateOrUpdateItem: it detaches the handle, removes the subscriptions and list
        /// entry for the tag's current direction, and clears tag.PLCTag. It returns false when the
        /// tag held no SLMP item.
        /// </summary>
        public override bool DeleteItem(IPLCClient client, Tag tag)
        {
            if (tag == null) return false;

            if (tag.PLCTag is SLMPIOItem ioItem)
            {
                ioItem.DetachFromVariable();
                ioItem.InputChanged -= tag.PLCTag_DataChanged;

                if (tag.Direction == TagDirection.Input)
                {
                    tag.ValueChanged -= client.OnInputChanged;
                    lock (_handlingReconnectionLock) _inputs.Remove(ioItem);
                }
                else if (tag.Direction == TagDirection.Output)
                {
                    lock (_handlingReconnectionLock) _outputs.Remove(ioItem);
                }

                tag.PLCTag = null;

                return true;
            }

            tag.PLCTag = null;
            return false;
        }

        /// <summary>
        /// Returns the Models names in declaration order: MC3E, then MC4E.
        /// </summary>
        public override string[] GetPLCModels() => Enum.GetNames(typeof(Models));

        public override void OnPollingPeriodChanged()
        {
            // Only updates an existing reader; a new reader receives the period in
            // AddVariableNotification.
            if (_mcTCPReader != null) _mcTCPReader.PollingInterval = PollingPeriodMilliseconds;
        }

        public override void TestAndReconnectComms()
        {
            // Does nothing while connected; otherwise it reconnects under the lock, so it cannot
            // overlap an attach or detach pass.
            if (!Connected)
            {
                lock (_handlingReconnectionLock)
                {
                    StartComms();
                }
            }
        }

        public override void StartComms()
        {
            if (!Licensed)
            {
                Log.Error("SLMP communications not licensed!");
                return;
            }

            try
            {
                if (_mcTCPReader != null)
                {
                    // Handlers are removed before disposal so the old reader's events no longer
                    // reach this server.
                    DetachEventHandlers();
                    
                    try
                    {
                        _mcTCPReader.Dispose();
                    }
                    catch { }
                }

                // If this returns, _mcTCPReader still refers to the disposed reader, and
                // DetachEventHandlers skips disposed readers on the next call.
                if (string.IsNullOrEmpty(PLCModel) || string.IsNullOrEmpty(PLCAddress))
                {
                    Log.Error($"PLC Model or PLC Address empty for PLC [{Name}]!");
                    return;
                }

                var ipAndPortMatch = AddressRegex.Match(PLCAddress);
                if(!ipAndPortMatch.Success)
                {
                    Log.Error($"Invalid address given for PLC [{Name}] (\"{PLCAddress}\")!");
                    return;
                }

                var address = ipAndPortMatch.Groups[1].Value;
                // int.Parse throws on a port too large for int, which the outer catch reports as
                // ConnectionLost.
                var port = ipAndPortMatch.Groups[2].Success ? int.Parse(ipAndPortMatch.Groups[2].Value) : 6000;

                _mcTCPReader = new MCProtocolReader(address, port, PLCModel);
                AttachEventHandlers();

                // Initialized is set before Connect, so it is true whether or not the connection
                // succeeds.
                Initialized = true;
                _mcTCPReader.Connect(address, port);

                // The connected flag follows the reader's state right after Connect returns.
                if (_mcTCPReader.IsConnected) SetConnected(true);
                else SetConnected(false, PLCDisconnectReason.ConnectionLost);
            }
            catch (Exception e)
            {
                Log.Error($"Unable to connect to PLC [{Name}]!", e);
                SetConnected(false, PLCDisconnectReason.ConnectionLost);
            }
        }

        public override void StopComms()
        {
            try
            {
                // The lists are cleared before disconnecting, so these items are not detached or
                // re-attached later; they must be added again through CreateOrUpdateItem.
                _inputs.Clear();
                _outputs.Clear();

                DetachEventHandlers();
                // A null or failing reader is caught and logged; the disconnected state below is
                // set in every case.
                _mcTCPReader.Close();
                _mcTCPReader.Dispose();
            }
            catch (Exception e)
            {
                Log.Error("Error disconnecting from SLMP PLC", e);
            }
            SetConnected(false, PLCDisconnectReason.ConnectionLost);
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void SLMP_ServiceStateChanged(object sender, StateChangedEventArgs e) => Log.DebugFormat("SLMP State Changed, new state: {0}, device state: {1}",
                                                                                                                                                 Enum.GetName(typeof(SLMPServiceState), e.State.State),
                                                                                                                                                 e.State.DeviceState);
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void SLMP_Notification(object sender, NotificationEventArgs e)
        {
            // UserData is the item passed to TryAddDeviceNotification; other payloads are ignored.
            if (!(e.UserData is SLMPIOItem item)) return;

            item.Quality = item.ReadValueFromBinaryReader(e.DataStream);
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void SLMP_ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            switch (e.NewState)
            {
                case ConnectionState.Connected:
                    // A transition into Connected while already flagged connected first reports a
                    // loss, so the flag goes false and then true.
                    if (e.OldState != ConnectionState.Connected && Connected) SetConnected(false, PLCDisconnectReason.ConnectionLost);
                    SetConnected(true);
                    break;

                default:
                    // Any other state, including Lost, marks the server disconnected with reason
                    // Unknown.
                    SetConnected(false);
                    break;
            }
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void SLMP_SymbolVersionChanged(object sender, EventArgs e)
        {
            Log.DebugFormat("PLC [{0}] SLMP Symbols Invalidated. Reattaching to all addresses.", Name);
            // Reruns the attach pass directly; ReadValue calls this with null event args.
            SLMPPLCServer_ConnectedChanged(sender, e);
        }

        private void AttachEventHandlers()
        {
            _mcTCPReader.ConnectionStateChanged += SLMP_ConnectionStateChanged;
            _mcTCPReader.Notification += SLMP_Notification;
            _mcTCPReader.ServiceStateChanged += SLMP_ServiceStateChanged;
        }

        private void DetachEventHandlers()
        {
            // A disposed reader is left alone.
            if (_mcTCPReader.Disposed) return;

            _mcTCPReader.ConnectionStateChanged -= SLMP_ConnectionStateChanged;
            _mcTCPReader.Notification -= SLMP_Notification;
            _mcTCPReader.ServiceStateChanged -= SLMP_ServiceStateChanged;
        }

        internal void WriteValue(Tag tag, object value)
        {
            // This check is outside the try, so its exception reaches the caller; SLMPIOItem.Write
            // does not catch it.
            if (!_mcTCPReader.IsConnected) throw new InvalidOperationException($"Tried to write while not connected to PLC [{Name}]");

            try
            {
                _mcTCPReader.WriteSymbol(tag.Address, tag.DataType, value);
            }
            catch (Exception ex)
            {
                Log.Error($"Error writing tag {tag.Name} to PLC [{Name}]", ex);
                // TagWriteFailure includes the UserActionRequired flag.
                SetConnected(false, PLCDisconnectReason.TagWriteFailure);
            }
        }

        /// <summary>
        /// Returns true only when the item holds a handle and the reader returns ErrorNone data
        /// that decodes for the tag's type.
        /// </summary>
        public bool ReadValue(Tag tag)
        {
            if(!_mcTCPReader.IsConnected)
            {
                Log.DebugFormat("Tried to read while not connected to PLC [{0}]", Name);
                return false;
            }

            var ioItem = tag.PLCTag as SLMPIOItem;
            if (ioItem == null)
            {
                Log.ErrorFormat("Invalid item type for SLMP PLC: {0}", tag.PLCTag?.GetType());
                return false;
            }

            // A missing handle triggers a re-attach, but this call still returns false; the next
            // read can succeed.
            if (!ioItem.IndexGroup.HasValue || !ioItem.IndexOffset.HasValue)
            {
                Log.DebugFormat("Don't have the required PLC IndexGroup or IndexOffset for item [{0}] at [{1}], attempting to reattach", ioItem.EiTag.Name, ioItem.EiTag.Address);
                ioItem.AttachToVariable();
                return false;
            }

            try
            {
                // The notification handle (IndexGroup) is the read key; IndexOffset is only
                // checked for presence.
                SLMPErrorCode code = _mcTCPReader.TryRead(ioItem.IndexGroup.Value, out IPLCSymbol readData);
                if (code == SLMPErrorCode.ErrorNone)
                {
                    return ioItem.ReadValueFromBinaryReader(readData);
                }
                else if (code == SLMPErrorCode.DeviceSymbolVersionInvalid)
                {
                    // An invalid symbol version re-runs the attach pass for every item.
                    this.SLMP_SymbolVersionChanged(this, null);
                }
                else
                {
                    Log.ErrorFormat("Error reading tag [{0}] at [{1}] on PLC [{2}] : {3}", tag.Name, tag.Address, this.Name, code.ToString());
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.Error($"Error reading tag [{tag.Name}] at [{tag.Address}] on PLC [{Name}]", ex);
                return false;
            }
        }

        internal int? AddVariableNotification(string address, Tag tag, SLMPIOItem item)
        {
            if (!_mcTCPReader.IsConnected || string.IsNullOrEmpty(address))
            {
                Log.DebugFormat("Tried to reattach notification with an invalid state (PLC: [{0}], Connected: [{1}], Tag: [{2}], Address: [{3}])", 
                    item.EiTag.PLC?.ServerName, _mcTCPReader.IsConnected,
                    item.EiTag.Name, item.EiTag.Address);
                return null;
            }

            // The current polling period is pushed to the reader before each registration.
            _mcTCPReader.PollingInterval = PollingPeriodMilliseconds;
            // The item is passed as user data so SLMP_Notification can route the data back to it.
            SLMPErrorCode code = _mcTCPReader.TryAddDeviceNotification(tag.Name, address, tag.DataType, tag.Elements, item.SizeInBytes, out int slmpHandle, item);
            if (code == SLMPErrorCode.ErrorNone) return slmpHandle;

            Log.ErrorFormat("Failed to attach to SLMP notification at address [{0}]: {1}", address, code.ToString());
            return null;
        }

        internal void DetachVariableNotification(SLMPIOItem ioItem, int? handle)
        {
            // No-op when disconnected or unattached; errors are logged, never thrown.
            if (!_mcTCPReader.IsConnected || !handle.HasValue) return;

            try
            {
                SLMPErrorCode code = _mcTCPReader.TryDeleteDeviceNotification(handle.Value);
                if (code != SLMPErrorCode.ErrorNone) Log.DebugFormat("Failed to detach from PLC variable [{0}]: {1}", ioItem.EiTag?.Name ?? "Unknown", code.ToString());
            }
            catch (Exception ex)
            {
                Log.Error($"Exception detaching from PLC variable [{ioItem.EiTag?.Name ?? "Unknown"}]", ex);
            }
        }

        internal IPLCSymbol GetVariableInfo(Tag tag)
        {
            if (!_mcTCPReader.IsConnected) return null;

            try
            {
                // Array tags add their element count to the lookup. Failures and a disconnected
                // reader yield null, which makes AttachToVariable return false.
                if (tag.DataType.IsArray)
                    return _mcTCPReader.ReadArraySymbolInfo(tag.Address, tag.DataType, tag.Elements);
                else
                    return _mcTCPReader.ReadSymbolInfo(tag.Address, tag.DataType);
            }
            catch (Exception e)
            {
                Log.Error($"Could not get symbol information for address [{tag.Address}]", e);
                return null;
            }
        }
    }
}
