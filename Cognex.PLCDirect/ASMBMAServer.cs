using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using AutomatedSolutions.Win.Comm;
using AutomatedSolutions.Win.Comm.MB.Master;
using AutomatedSolutions.Win.Comm.MB.Master.Net;
using Channel = AutomatedSolutions.Win.Comm.MB.Master.Net.Channel;
using Device = AutomatedSolutions.Win.Comm.MB.Master.Device;
using Group = AutomatedSolutions.Win.Comm.MB.Master.Group;
using Item = AutomatedSolutions.Win.Comm.MB.Master.Item;
using Model = AutomatedSolutions.Win.Comm.MB.Master.Model;
using DataType = AutomatedSolutions.Win.Comm.MB.Master.DataType;

namespace Cognex.PLCDirect
{
    /// <summary>
    /// PLC Server that allows connection to a modbus PLC
    /// </summary>
    public class ASMBMAServer : ASPLCServer
    {
        #region Construction

        /// <summary>
        /// PLC Server class that connects to a Modbus PLC
        /// </summary>
        public ASMBMAServer()
        {
            // CreateItemFromTag casts this helper to MBTagHelper to get the register type, so it
            // must stay an MBTagHelper.
            TagHelper = new MBTagHelper();
            // Modbus has no model choice, so the library Preset model is set as the default name.
            PLCModel = Enum.GetName(typeof(Model), Model.Preset);
        }

        #endregion Construction

        #region Properties

        /// <summary>
        /// Type of PLC that this helper sits on top of.
        /// </summary>
        [ReadOnly(true)]
        public override PLCType PLCType
        {
            get
            {
                return PLCType.Modbus;
            }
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
                if (DualChannelCommunication)
                {
                    _channel2 = new Channel();
                }

                return true;
            }
            catch
            {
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
                _device1 = new Device(PLCAddress);
                _device1.TimeoutTransaction = _transactionTimeout;
                ((Device)_device1).MaxDataBytesRead = 120;
                ((Device)_device1).MaxDataBytesWrite = 120;
                _channel1.Devices.Add(_device1);
                if (DualChannelCommunication)
                {
                    _device2 = new Device(PLCAddress);
                    _device2.TimeoutTransaction = _transactionTimeout;
                    ((Device)_device2).MaxDataBytesRead = 120;
                    ((Device)_device2).MaxDataBytesWrite = 120;
                    _channel2.Devices.Add(_device2);
                }

                _inputs = new Group(forRead: true, pollingPeriod: _pollingPeriod);
                _device1.Groups.Add(_inputs);
                // Writes poll at a fixed 500 and use the second device when dual channel is
                // enabled.
                _outputs = new Group(forRead: false, pollingPeriod: 500);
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
            if (tag is IntTag || tag is BoolTag)
            {
                // Bool tags are also read as signed 16-bit registers; the helper chooses which
                // Modbus table the address refers to.
                return new Item(TagHelper.PLCAddressFromUserAddress(tag), 1, ((MBTagHelper)TagHelper).PLCTagTypeFromTag(tag), DataType.Signed2Reg);
            }
            else if (tag is CharArrayTag)
            {
                // A char array is a single String item, with Elements as its length in characters
                // and not as an element count.
                return new Item(TagHelper.PLCAddressFromUserAddress(tag), 1, ((MBTagHelper)TagHelper).PLCTagTypeFromTag(tag), DataType.String) { StringLength = tag.Elements };
            }
            else if (tag is IntArrayTag)
            {
                return new Item(TagHelper.PLCAddressFromUserAddress(tag), tag.Elements, ((MBTagHelper)TagHelper).PLCTagTypeFromTag(tag), DataType.Signed2Reg);
            }
            else
            {
                // Only Int, Bool, CharArray and IntArray tags are supported over Modbus.
                throw new System.InvalidCastException("Tag DataType: " + tag.GetType().ToString() + " not available in Server.");
            }
        }

        /// <summary>
        /// Returns a list of PLC models allowed to be communicated with in a server
        /// </summary>
        /// <returns>List of Modbus PLC models in string format</returns>
        public override string[] GetPLCModels()
        {
            return Enum.GetNames(typeof(Model));
        }

        #endregion Methods
    }
}
