/*
 * Connects a PLCServer to a PLC through the AutomatedSolutions comm library, and leaves channel,
 * device and item creation to subclasses. StartComms checks the cached license and claims the
 * shared active PLC type. It then creates a channel and device, attaches the device error handler
 * and reports connected. CreateOrUpdateItem first deletes any earlier item, then adds the new one
 * to the input group, whose update rate follows the polling period, or to the output group. Device
 * errors drop the connection, item errors are logged once per distinct message, and StopComms
 * disposes devices before channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using AutomatedSolutions.Win.Comm;
using RalveLix.Security;
using System.Xml.Serialization;

namespace Cognex.PLCDirect
{
    public abstract class ASPLCServer : PLCServer, IDisposable
    {
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// StartComms attaches the error handler to _device2 only when DualChannelCommunication is
        /// set; StopComms disposes whichever second channel or device is non-null.
        /// </summary>
        protected AutomatedSolutions.Win.Comm.Channel _channel1 = null;
        protected AutomatedSolutions.Win.Comm.Device _device1 = null;
        protected AutomatedSolutions.Win.Comm.Channel _channel2 = null;
        protected AutomatedSolutions.Win.Comm.Device _device2 = null;
        /// <summary>
        /// CreateOrUpdateItem refuses to bind any tag while either group is null, and
        /// OnPollingPeriodChanged applies the polling period to _inputs only.
        /// </summary>
        protected AutomatedSolutions.Win.Comm.Group _inputs = null;
        protected AutomatedSolutions.Win.Comm.Group _outputs = null;
        /// <summary>
        /// Static, so the result is shared by every server instance: the first read of Licensed
        /// fills it, and later reads reuse it.
        /// </summary>
        protected static bool? _licensed;
        protected bool _disconnectOnWriteFailure = true;

        /// <summary>
        /// CreateOrUpdateItem binds the result only if it is an Item; anything else leaves the tag
        /// unbound and returns false.
        /// </summary>
        public abstract AutomatedSolutions.Win.Comm.Item CreateItemFromTag(Tag tag);
        /// <summary>
        /// Called by StartComms only while _channel1 is null; returning false ends StartComms with
        /// an error.
        /// </summary>
        protected abstract bool CreateChannel();
        /// <summary>
        /// Its return value is ignored, and StartComms dereferences _device1 right after, and
        /// _device2 when DualChannelCommunication is set, so it has to assign them.
        /// </summary>
        protected abstract bool CreateDevice();

        [XmlIgnore]
        public IActivePLCType ActivePLCTypeStorage { get; set; }

        /// <summary>
        /// Claims the shared active PLC type on first use, so afterwards only servers of that type
        /// can start. Examples: storage None with type X sets X and returns true; storage X with
        /// type X returns true; storage X with type Y returns false. The casts compare by numeric
        /// value, so both enums must keep matching numbers.
        /// </summary>
        private bool CheckPLCType(PLCType type)
        {
            if (ActivePLCTypeStorage == null)
            {
                Log.Error("ActivePLCTypeStorage not defined");
                return false;
            }

            if (ActivePLCTypeStorage.ActivePLCType == ASCommActivePLCType.None)
            {
                ActivePLCTypeStorage.ActivePLCType = (ASCommActivePLCType)type;
                return true;
            }

            if (ActivePLCTypeStorage.ActivePLCType == (ASCommActivePLCType)type)
            {
                return true;
            }
            return false;
        }

        public override void StartComms()
        {
            if (Licensed == false)
            {
                Log.Error("RalveLix.ASComm license bit not found!");
                return;
            }
            if (CheckPLCType(PLCType) == false)
            {
                Log.Error($"ActivePLCType is set to {ActivePLCTypeStorage?.ActivePLCType} which is not correct for {PLCType}!  Change the setting in Common.cfg");
                return;
            }
            // StopComms nulls the channel, so a restart after it creates a fresh one, while a
            // repeated start reuses the existing one.
            if (_channel1 == null)
            {
                if (!CreateChannel())
                {
                    Log.Error("Unable to create channel to PLC!");
                    return;
                }
            }

            // Checked after channel creation, so an invalid model or address still leaves a
            // created channel.
            if (string.IsNullOrEmpty(PLCModel) || string.IsNullOrEmpty(PLCAddress))
            {
                Log.Error("Invalid PLCModel or PLCAddress!");
                return;
            }

            try
            {
                // The handlers are attached only when the device is first created, so repeated
                // StartComms calls without StopComms do not attach them twice. Any exception here,
                // including one from CreateDevice, leaves Initialized unchanged and reports a
                // disconnect with reason Error.
                if (_device1 == null)
                {
                    CreateDevice();
                    _device1.Error += PLC_Device_Error;
                    if(DualChannelCommunication)
                        _device2.Error += PLC_Device_Error;
                }
                Initialized = true;
            }
            catch (Exception ex)
            {
                Log.Error("Exception initializing PLC interface: " + ex.Message, ex);
                SetConnected(false, PLCDisconnectReason.Error);
                return;
            }

            // Reports connected without contacting the PLC; later device errors report the
            // disconnect.
            SetConnected(true, PLCDisconnectReason.Unknown);
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        protected void Item_Error(object sender, ItemEventArgs evArgs)
        {
            // Known library message texts are replaced by shorter details. The final text,
            // including the hardware tag name, is stored in _uniquePublishedErrors, so the same
            // error on the same tag is logged only once.
            string sMsg;
            string sDetail = evArgs.Message;  // Temporary message holder
            if (sDetail.Contains("connected party did not properly respond"))
            {
                sDetail = "PLC connection lost";
            }
            else if (sDetail.Contains("Device error (CIP extended) 0x00000104"))
            {
                sDetail = "tag name does not exist in PLC";
            }
            sMsg = $"Error reading tag [{((Item)sender).HWTagName}] from PLC: {sDetail}";
            if (!_uniquePublishedErrors.Contains(sMsg))
            {
                _uniquePublishedErrors.Add(sMsg);
                Log.Error(sMsg);
            }
        }

        public override void StopComms()
        {
            Log.Info($"Disconnecting from PLC {this.Name}...");
            // The disconnected state is reported before teardown starts.
            SetConnected(false, PLCDisconnectReason.RequestedStop);
            // Each teardown step has its own empty catch, so a failure clearing a group does not
            // keep devices or channels from being disposed.
            try
            {
                _inputs?.Items.Clear();
            }
            catch (Exception)
            {
            }
            try
            {
                _outputs?.Items.Clear();
            }
            catch (Exception)
            {
            }
            try
            {
                // Handlers are detached before disposal and the fields are nulled, so the next
                // StartComms creates new devices and subscribes again.
                if (_device1 != null)
                {
                    _device1.Error -= PLC_Device_Error;
                    _device1.Dispose();
                    _device1 = null;
                }

                if (_device2 != null)
                {
                    _device2.Error -= PLC_Device_Error;
                    _device2.Dispose();
                    _device2 = null;
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (_channel1 != null)
                {
                    _channel1.Dispose();
                    _channel1 = null;
                }

                if (_channel2 != null)
                {
                    _channel2.Dispose();
                    _channel2 = null;
                }
            }
            catch (Exception)
            {
            }
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void PLC_Device_Error(object sender, DeviceEventArgs evArgs)
        {
            // Both branches disconnect with reason Error; a Comm-category error with code 0 just
            // gets a generic message.
            if (evArgs.Category == DeviceEventArgs.Categories.Comm && evArgs.ErrorCode == 0)
            {
                Log.Error($"General error reading tag from PLC [{this.Name}], disconnecting...");
                this.SetConnected(false, PLCDisconnectReason.Error);
                return;
            }
            Log.Error($"Error communicating with PLC [{this.Name}]: ({evArgs.ErrorCode}) {evArgs.Message}, disconnecting...");
            this.SetConnected(false, PLCDisconnectReason.Error);
        }

        public override void OnPollingPeriodChanged()
        {
            // The polling period sets the input group's update rate, and the output group is left
            // unchanged; the transaction timeout goes to both devices.
            if (_inputs != null)
                _inputs.UpdateRate = _pollingPeriod;
            if (_device1 != null)
                _device1.TimeoutTransaction = _transactionTimeout;
            if (_device2 != null)
                _device2.TimeoutTransaction = _transactionTimeout;
        }

        #region CreateOrUpdateItem methods
        /// <summary>
        /// Undoes what CreateOrUpdateItem attached: the event links, group membership and the item
        /// itself. tag.PLCTag is cleared on both paths, and true means an Item was bound. Tags with
        /// another direction are still detached and disposed but removed from no group.
        /// </summary>
        public override bool DeleteItem(IPLCClient client, Tag tag)
        {
            if (tag == null)
                return false;

            AutomatedSolutions.Win.Comm.Item item = tag.PLCTag as AutomatedSolutions.Win.Comm.Item;
            if (item != null)
            {
                if (tag.Direction == TagDirection.Input || tag.Direction == TagDirection.ApplicationInput)
                {
                    item.DataChanged -= tag.PLCTag_DataChanged;
                    tag.ValueChanged -= client.OnInputChanged;
                    _inputs?.Items.Remove(item);
                }
                else if (tag.Direction == TagDirection.Output || tag.Direction == TagDirection.ApplicationOutput)
                {
                    _outputs?.Items.Remove(item);
                }
                item.Error -= Item_Error;
                item.Dispose();
                tag.PLCTag = null;
                return true;
            }
            tag.PLCTag = null;
            return false;
        }

        public override bool CreateOrUpdateItem(IPLCClient client, Tag tag, bool shouldRead)
        {
            if (tag == null)
                return false;
            try
            {
                // Deleting first means a re-bind never leaves a second item or duplicate handlers;
                // the old item is gone even when a check below returns false.
                DeleteItem(client, tag);

                if (!Licensed)
                    return false;
                if (_inputs == null || _outputs == null)
                    return false;
                if (String.IsNullOrWhiteSpace(tag.Address))
                    return false;

                tag.PLCTag = CreateItemFromTag(tag);

                if (tag.PLCTag is Item item)
                {
                    item.Error += Item_Error;
                    tag.PLC = client;

                    if (tag.Direction == TagDirection.Input || tag.Direction == TagDirection.ApplicationInput)
                    {
                        item.DataChanged += tag.PLCTag_DataChanged;
                        tag.ValueChanged += client.OnInputChanged;
                        if (_inputs == null)
                            return false;
                        _inputs.Items.Add(item);
                    }
                    else if (tag.Direction == TagDirection.Output || tag.Direction == TagDirection.ApplicationOutput)
                    {
                        if (_outputs == null)
                            return false;
                        _outputs.Items.Add(item);
                    }
                    // With shouldRead, success requires a connected PLC and a synchronous read
                    // with Quality OK. A read exception, a disconnected PLC or bad quality returns
                    // false, but the item stays in its group.
                    if (shouldRead)
                    {
                        try
                        {
                            if (tag.PLC.Connected)
                            {
                                item.Read();
                                if (item.Quality == Quality.OK)
                                    return true;
                            }
                        }
                        catch (Exception) { }
                    }
                    else
                        return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Exception creating tag [{tag.Name}:{tag.Address}]: " + ex.Message, ex);
            }
            return false;
        }

        /// <summary>
        /// Reads the bound items of the given tags in one call on the first device and stops at the
        /// first failed result. Tags without an Item are skipped, and an empty selection returns
        /// true without a read. Any exception returns false.
        /// </summary>
        public bool ReadTagList(IEnumerable<Tag> tags)
        {
            try
            {
                AutomatedSolutions.Win.Comm.Item[] tagItems = tags
                    .Where(x => x.PLCTag is AutomatedSolutions.Win.Comm.Item)
                    .Select(x => (x.PLCTag as AutomatedSolutions.Win.Comm.Item))
                    .ToArray();
                if (tagItems.Length == 0)
                    return true;

                _device1.Read(tagItems, out AutomatedSolutions.Win.Comm.Result[] results);
                for (int ii = 0; ii < results.Length; ii++)
                {
                    // results line up with tagItems by index; the tag is found again by reference
                    // only to name it in the log.
                    Tag tag = tags.FirstOrDefault(x => x.PLCTag == tagItems[ii]);
                    if (tag != null)
                    {
                        if (!results[ii].IsOK || tagItems[ii].Quality != AutomatedSolutions.Win.Comm.Quality.OK)
                        {
                            Log.Error($"Error reading tag [{tag.Name}:{tag.Address}]");
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Exception reading tag list: " + ex.Message, ex);
            }
            return false;
        }
        #endregion CreateOrUpdateItem methods

        public override bool Licensed
        {
            get
            {
                // A failed check is cached too, so the license is not queried again while the
                // process runs.
                if (_licensed == null)
                {
                    _licensed = Licensing.CheckLicense2(Licensing.CogProductCodes.RalveLix) == Licensing.LicenseErrors.None;
                }
                return _licensed ?? false;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool DisconnectOnWriteFailure
        {
            get { return _disconnectOnWriteFailure; }
            set { _disconnectOnWriteFailure = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public bool AsyncStatusWrites
        {
            get;
            set;
        }

        /// <summary>
        /// StartComms reads this to decide whether _device2 gets the error handler, so it must be
        /// set before StartComms.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool DualChannelCommunication
        {
            get;
            set;
        }

    } // end class ASPLCServer
}
