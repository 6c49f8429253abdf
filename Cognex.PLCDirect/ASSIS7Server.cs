/*
 * Builds the AutomatedSolutions S7 channel, device and group objects that connect to a Siemens S7
 * PLC, and turns tag objects into S7 items. CreateChannel fills _channel1, and _channel2 in
 * dual-channel mode. CreateDevice then adds a device to each channel and attaches the groups, so
 * it depends on CreateChannel having run first. In dual mode the output group goes on the second
 * device while reads stay on the first. CreateItemFromTag resolves addresses through an
 * S7TagHelper and picks an S7 data type and element count for each tag class.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using AutomatedSolutions.Win.Comm;
using AutomatedSolutions.Win.Comm.SI;
using AutomatedSolutions.Win.Comm.SI.S7.Net;
using Channel = AutomatedSolutions.Win.Comm.SI.S7.Net.Channel;
using Model = AutomatedSolutions.Win.Comm.SI.S7.Model;

namespace Cognex.PLCDirect
{
    /// <summary>
    /// PLC Server class that connects to a Siemens S7 PLC
    /// </summary>
    public class ASSIS7Server : ASPLCServer
    {
        /// <summary>
        /// Initializes a new <see cref="ASSIS7Server"/> class
        /// </summary>
        public ASSIS7Server()
        {
            // CreateItemFromTag also casts TagHelper to S7TagHelper for NumberOfElementsFromTag
            // when it sizes StringTag items, so TagHelper has to stay of that type.
            TagHelper = new S7TagHelper();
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
                // The getter returns SiemensS7 whatever was assigned.
                return PLCType.SiemensS7;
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
                // The second channel is created only in dual mode, and CreateDevice checks the
                // same flag before it touches _channel2.
                if (DualChannelCommunication)
                {
                    _channel2 = new Channel();
                }
                return true;
            }
            catch
            {
                // An exception of any type becomes false, and nothing is logged.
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
                // An unparsable PLCModel falls back to S7_1200.
                Model mod;
                if (!Enum.TryParse(PLCModel, out mod))
                    mod = AutomatedSolutions.Win.Comm.SI.S7.Model.S7_1200;

                // Both devices share the parsed model and PLCAddress; names that GetPLCModels
                // returns come from this same library enum, so they never reach the fallback.
                _device1 = new AutomatedSolutions.Win.Comm.SI.S7.Device(PLCAddress, mod);
                _device1.TimeoutTransaction = _transactionTimeout;
                // If CreateChannel has not run, _channel1 is null and this throws; the catch turns
                // that into false.
                _channel1.Devices.Add(_device1);
                if (DualChannelCommunication)
                {
                    _device2 = new AutomatedSolutions.Win.Comm.SI.S7.Device(PLCAddress, mod);
                    _device2.TimeoutTransaction = _transactionTimeout;
                    _channel2.Devices.Add(_device2);
                }

                // Inputs poll on the first device at _pollingPeriod, while outputs use a fixed
                // period of 500.
                _inputs = new AutomatedSolutions.Win.Comm.SI.S7.Group(forRead: true, pollingPeriod: _pollingPeriod);
                _device1.Groups.Add(_inputs);
                _outputs = new AutomatedSolutions.Win.Comm.SI.S7.Group(forRead: false, pollingPeriod: 500);
                // In dual mode writes travel over the second device and channel, and reads stay on
                // the first.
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
                string address = TagHelper.PLCAddressFromUserAddress(tag);
                // The prefix test is case-sensitive. An address that starts with "DB" uses the
                // address-only constructor, and any other address is read as one BYTE.
                if (address.StartsWith("DB"))
                {
                    return new AutomatedSolutions.Win.Comm.SI.S7.Item(address);
                }
                else
                {
                    return new AutomatedSolutions.Win.Comm.SI.S7.Item(address, 1, AutomatedSolutions.Win.Comm.SI.S7.DataType.BYTE);
                }
            }
            else if (tag is ByteTag)
            {
                return new AutomatedSolutions.Win.Comm.SI.S7.Item(TagHelper.PLCAddressFromUserAddress(tag), 1, AutomatedSolutions.Win.Comm.SI.S7.DataType.BYTE);
            }
            else if (tag is CharTag)
            {
                // Char and CharArray tags use BYTE just as Byte tags do, so the request is the
                // same whether the tag is signed or not.
                return new AutomatedSolutions.Win.Comm.SI.S7.Item(TagHelper.PLCAddressFromUserAddress(tag), 1, AutomatedSolutions.Win.Comm.SI.S7.DataType.BYTE);
            }
            else if (tag is IntTag)
            {
                return new AutomatedSolutions.Win.Comm.SI.S7.Item(TagHelper.PLCAddressFromUserAddress(tag), 1, AutomatedSolutions.Win.Comm.SI.S7.DataType.INT);
            }
            else if (tag is DIntTag)
            {
                return new AutomatedSolutions.Win.Comm.SI.S7.Item(TagHelper.PLCAddressFromUserAddress(tag), 1, AutomatedSolutions.Win.Comm.SI.S7.DataType.DINT);
            }
            else if (tag is WordTag)
            {
                // Word and DWord tags map to the unsigned WORD and DWORD, and Int and DInt map to
                // the signed INT and DINT.
                return new AutomatedSolutions.Win.Comm.SI.S7.Item(TagHelper.PLCAddressFromUserAddress(tag), 1, AutomatedSolutions.Win.Comm.SI.S7.DataType.WORD);
            }
            else if (tag is DWordTag)
            {
                return new AutomatedSolutions.Win.Comm.SI.S7.Item(TagHelper.PLCAddressFromUserAddress(tag), 1, AutomatedSolutions.Win.Comm.SI.S7.DataType.DWORD);
            }
            else if (tag is ByteArrayTag)
            {
                return new AutomatedSolutions.Win.Comm.SI.S7.Item(TagHelper.PLCAddressFromUserAddress(tag), tag.Elements, AutomatedSolutions.Win.Comm.SI.S7.DataType.BYTE);
            }
            else if (tag is CharArrayTag)
            {
                return new AutomatedSolutions.Win.Comm.SI.S7.Item(TagHelper.PLCAddressFromUserAddress(tag), tag.Elements, AutomatedSolutions.Win.Comm.SI.S7.DataType.BYTE);
            }
            else if (tag is StringTag)
            {
                // For example, if NumberOfElementsFromTag returns 20, the item covers 22 bytes;
                // the two extra bytes span the S7 STRING header that comes before the characters.
                return new AutomatedSolutions.Win.Comm.SI.S7.Item(TagHelper.PLCAddressFromUserAddress(tag), ((S7TagHelper)TagHelper).NumberOfElementsFromTag(tag) + 2, AutomatedSolutions.Win.Comm.SI.S7.DataType.BYTE);
            }
            else if (tag is RealTag)
            {
                return new AutomatedSolutions.Win.Comm.SI.S7.Item(TagHelper.PLCAddressFromUserAddress(tag), 1, AutomatedSolutions.Win.Comm.SI.S7.DataType.REAL);
            }
            else if (tag is IntArrayTag)
            {
                // Array tags keep their element type and request tag.Elements values; an
                // IntArrayTag with Elements 5 gives five INT values.
                return new AutomatedSolutions.Win.Comm.SI.S7.Item(TagHelper.PLCAddressFromUserAddress(tag), tag.Elements, AutomatedSolutions.Win.Comm.SI.S7.DataType.INT);
            }
            else if (tag is WordArrayTag)
            {
                return new AutomatedSolutions.Win.Comm.SI.S7.Item(TagHelper.PLCAddressFromUserAddress(tag), tag.Elements, AutomatedSolutions.Win.Comm.SI.S7.DataType.WORD);
            }
            else if (tag is RealArrayTag)
            {
                return new AutomatedSolutions.Win.Comm.SI.S7.Item(TagHelper.PLCAddressFromUserAddress(tag), tag.Elements, AutomatedSolutions.Win.Comm.SI.S7.DataType.REAL);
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
        /// <returns>List of Siemens PLC models in string format</returns>
        public override string[] GetPLCModels()
        {
            // Returns the names of the library's Model enum, the same enum CreateDevice parses;
            // this method does not read the nested Models enum below.
            return Enum.GetNames(typeof(AutomatedSolutions.Win.Comm.SI.S7.Model));
        }

        /// <summary>
        /// Siemens S7 PLC models
        /// </summary>
        public enum Models
        {
            /// <summary>
            /// S7 200 PLC
            /// </summary>
            S7_200,
            /// <summary>
            /// S7 300 PLC
            /// </summary>
            S7_300,
            /// <summary>
            /// S7 400 PLC
            /// </summary>
            S7_400,
            /// <summary>
            /// S7 1200 PLC
            /// </summary>
            S7_1200,
            /// <summary>
            /// S7 1500 PLC
            /// </summary>
            S7_1500,
        }

        #endregion Methods
    }
}
