/*
 * Builds the AutomatedSolutions Logix channel, device and group objects that connect to an
 * Allen-Bradley Logix PLC, and turns tag objects into Logix items. CreateChannel fills _channel1,
 * and CreateDevice then adds devices and groups to it, so the channels must exist first. With
 * DualChannelCommunication set, a second channel and device carry the output group while reads
 * stay on the first. CreateItemFromTag resolves each address through TagHelper, which the
 * constructor sets to an ABTagHelper.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using AutomatedSolutions.Win.Comm;
using AutomatedSolutions.Win.Comm.AB;
using AutomatedSolutions.Win.Comm.AB.Logix.Net;
using Channel = AutomatedSolutions.Win.Comm.AB.Logix.Net.Channel;
using Device = AutomatedSolutions.Win.Comm.AB.Logix.Device;
using Group = AutomatedSolutions.Win.Comm.AB.Logix.Group;
using Item = AutomatedSolutions.Win.Comm.AB.Logix.Item;
using Model = AutomatedSolutions.Win.Comm.AB.Logix.Model;
using TagType = AutomatedSolutions.Win.Comm.AB.Logix.TagType;

namespace Cognex.PLCDirect
{
    /// <summary>
    /// PLC Server class for Allen-Bradley Logix processors
    /// </summary>
    public class ASABLXServer : ASPLCServer, IDisposable
    {
        /// <summary>
        /// Initializes a new <see cref="ASABLXServer"/> class
        /// </summary>
        public ASABLXServer()
        {
            // TagHelper turns each tag's user address into the address string given to every Item
            // that CreateItemFromTag builds.
            TagHelper = new ABTagHelper();
        }

        #region Properties

        /// <summary>
        /// Type of PLC that this helper sits on top of.
        /// </summary>
        [ReadOnly(true)]
        public override PLCType PLCType
        {
            get
            {
                // The getter returns ABLogix whatever was assigned, so code that switches on
                // PLCType treats this server as a Logix one.
                return PLCType.ABLogix;
            }
            // Assignments are accepted and dropped, so readers never see a different value.
            [ExcludeFromCodeCoverage]
            set
            {
                // Not meant to be set
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates an object for communication to PLC
        /// </summary>
        protected override bool CreateChannel()
        {
            try
            {
                _channel1 = new Channel();
                // The second channel exists only in dual-channel mode, and CreateDevice checks the
                // same flag before it uses _channel2.
                if (DualChannelCommunication)
                {
                    _channel2 = new Channel();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false instead of being thrown.
                Log.Error($"Exception creating PLC channel: {ex.Message}", ex);
                return false;
            }
        }

        /// <summary>
        /// Creates an object for communication to PLC
        /// </summary>
        protected override bool CreateDevice()
        {
            try
            {
                Model mod;
                // Enum.TryParse matches the name against the library's Model enum, so a null or
                // unmatched PLCModel falls back to ControlLogix.
                if (!Enum.TryParse(PLCModel, out mod))
                    mod = Model.ControlLogix;

                _device1 = new Device(PLCAddress, mod);
                _device1.TimeoutTransaction = _transactionTimeout;
                // If CreateChannel has not run, _channel1 is null and this throws; the catch turns
                // that into false.
                _channel1.Devices.Add(_device1);
                if (DualChannelCommunication)
                {
                    _device2 = new Device(PLCAddress, mod);
                    _device2.TimeoutTransaction = _transactionTimeout;
                    _channel2.Devices.Add(_device2);
                }

                // Inputs poll on the first device at _pollingPeriod, while outputs use a fixed
                // period of 500.
                _inputs = new Group(forRead: true, pollingPeriod: _pollingPeriod);
                _device1.Groups.Add(_inputs);
                _outputs = new Group(forRead: false, pollingPeriod: 500);
                // In dual mode the output group belongs to the second device, so writes go over
                // _channel2 while reads stay on _channel1.
                if (DualChannelCommunication)
                {
                    _device2.Groups.Add(_outputs);
                }
                else
                {
                    _device1.Groups.Add(_outputs);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads PLCTags and creates a item in PLC Server that corresponds to the defined tag
        /// </summary>
        /// <param name="tag">The tag used in this connection</param>
        /// <returns>A communcation item used to communicate with the PLC</returns>
        public override AutomatedSolutions.Win.Comm.Item CreateItemFromTag(Tag tag)
        {
            // The checks run in order and the first matching type wins; scalar tags ask for one
            // element and array tags for tag.Elements.
            if (tag is BoolTag)
            {
                // Bool tags use the address-only Item constructor, which leaves the count and type
                // to the library.
                return new Item(TagHelper.PLCAddressFromUserAddress(tag));
            }
            else if (tag is ByteTag)
            {
                // Byte maps to unsigned USINT and Char to signed SINT; in the same way Word and
                // DWord map to UINT and UDINT, while Int and DInt map to the signed INT and DINT.
                return new Item(TagHelper.PLCAddressFromUserAddress(tag), 1, TagType.USINT);
            }
            else if (tag is CharTag)
            {
                return new Item(TagHelper.PLCAddressFromUserAddress(tag), 1, TagType.SINT);
            }
            else if (tag is IntTag)
            {
                return new Item(TagHelper.PLCAddressFromUserAddress(tag), 1, TagType.INT);
            }
            else if (tag is DIntTag)
            {
                return new Item(TagHelper.PLCAddressFromUserAddress(tag), 1, TagType.DINT);
            }
            else if (tag is WordTag)
            {
                return new Item(TagHelper.PLCAddressFromUserAddress(tag), 1, TagType.UINT);
            }
            else if (tag is DWordTag)
            {
                return new Item(TagHelper.PLCAddressFromUserAddress(tag), 1, TagType.UDINT);
            }
            else if (tag is ByteArrayTag)
            {
                // For example, a ByteArrayTag with Elements 16 gives one USINT item that is 16
                // elements long.
                return new Item(TagHelper.PLCAddressFromUserAddress(tag), tag.Elements, TagType.USINT);
            }
            else if (tag is CharArrayTag)
            {
                return new Item(TagHelper.PLCAddressFromUserAddress(tag), tag.Elements, TagType.SINT);
            }
            else if (tag is StringTag)
            {
                // A StringTag asks for a single STRING element, not a count per character.
                return new Item(TagHelper.PLCAddressFromUserAddress(tag), 1, TagType.STRING);
            }
            else if (tag is RealTag)
            {
                return new Item(TagHelper.PLCAddressFromUserAddress(tag), 1, TagType.REAL);
            }
            else if (tag is IntArrayTag)
            {
                return new Item(TagHelper.PLCAddressFromUserAddress(tag), tag.Elements, TagType.INT);
            }
            else if (tag is WordArrayTag)
            {
                return new Item(TagHelper.PLCAddressFromUserAddress(tag), tag.Elements, TagType.UINT);
            }
            else if (tag is RealArrayTag)
            {
                return new Item(TagHelper.PLCAddressFromUserAddress(tag), tag.Elements, TagType.REAL);
            }
            else
            {
                // A null tag fails every is-check and then throws NullReferenceException at
                // GetType instead of this exception.
                throw new System.InvalidCastException("Tag DataType: " + tag.GetType().ToString() + " not available in Server.");
            }
        }

        /// <summary>
        /// Returns a list of PLC models allowed to be communicated with in a server
        /// </summary>
        /// <returns>List of Allen Bradley PLC models in string format</returns>
        public override string[] GetPLCModels()
        {
            // Returns the names of the nested Models enum, not of the library Model enum that
            // CreateDevice parses.
            return Enum.GetNames(typeof(Models));
        }

        /// <summary>
        /// Allen-Bradley Logix PLC models
        /// </summary>
        public enum Models
        {
            /// <summary>
            /// ControlLogix PLC
            /// </summary>
            ControlLogix = 0,
            /// <summary>
            /// Micro800 PLC
            /// </summary>
            Micro800 = 1,
        }

        #endregion Methods
    }
}
