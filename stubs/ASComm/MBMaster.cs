// Stand-in for the ASComm client library's Modbus master driver (namespaces
// AutomatedSolutions.Win.Comm.MB.Master and ...MB.Master.Net), written from the product's callers
// ASMBMAServer.cs and MBTagHelper.cs. Only the types and members they use; no network traffic.
namespace AutomatedSolutions.Win.Comm.MB.Master
{
    /// <summary>
    /// Modbus slave models.
    /// </summary>
    public enum Model
    {
        Preset,
        ModbusTCPMaster,
    }

    /// <summary>
    /// Modbus data areas (tables) an item addresses.
    /// </summary>
    public enum TagType
    {
        /// <summary>
        /// Function codes 1, 5, 15.
        /// </summary>
        COIL,
        /// <summary>
        /// Function code 2.
        /// </summary>
        DISCRETE_INPUT,
        /// <summary>
        /// Function code 4.
        /// </summary>
        INPUT_REGISTER,
        /// <summary>
        /// Function codes 3, 6, 16.
        /// </summary>
        HOLDING_REGISTER,
        /// <summary>
        /// Extended file area, addressed as file,record.
        /// </summary>
        READ_WRITE_7X,
    }

    /// <summary>
    /// How an item's registers are interpreted.
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// A signed 16-bit value per register.
        /// </summary>
        Signed2Reg,
        /// <summary>
        /// Characters packed into registers; the item's StringLength gives the length.
        /// </summary>
        String,
    }

    public class Device : AutomatedSolutions.Win.Comm.Device
    {
        public Device(string address) : base(address)
        {
        }

        public int MaxDataBytesRead { get; set; }

        public int MaxDataBytesWrite { get; set; }
    }

    public class Group : AutomatedSolutions.Win.Comm.Group
    {
        public Group(bool forRead, int pollingPeriod) : base(forRead, pollingPeriod)
        {
        }
    }

    public class Item : AutomatedSolutions.Win.Comm.Item
    {
        public Item(string hwTagName, int count, TagType tagType, DataType dataType) : base(hwTagName, count)
        {
            TagType = tagType;
            DataType = dataType;
        }

        public TagType TagType { get; }

        public DataType DataType { get; }

        /// <summary>
        /// Characters in a String item.
        /// </summary>
        public int StringLength { get; set; }
    }
}

namespace AutomatedSolutions.Win.Comm.MB.Master.Net
{
    /// <summary>
    /// Modbus TCP channel.
    /// </summary>
    public class Channel : AutomatedSolutions.Win.Comm.Channel
    {
    }
}
