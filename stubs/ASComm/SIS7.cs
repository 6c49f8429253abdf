// Stand-in for the ASComm client library's Siemens S7 driver (namespaces
// AutomatedSolutions.Win.Comm.SI.S7 and ...SI.S7.Net), written from the product's callers
// ASSIS7Server.cs and S7TagHelper.cs. Only the types and members they use; no network traffic.
namespace AutomatedSolutions.Win.Comm.SI.S7
{
    /// <summary>
    /// S7 controller families.
    /// </summary>
    public enum Model
    {
        S7_200,
        S7_200_EM241,
        S7_300,
        S7_400,
        S7_1200,
    }

    /// <summary>
    /// S7 data types of an item.
    /// </summary>
    public enum DataType
    {
        BYTE,
        WORD,
        DWORD,
        INT,
        DINT,
        REAL,
    }

    public class Device : AutomatedSolutions.Win.Comm.Device
    {
        public Device(string address, Model model) : base(address)
        {
            Model = model;
        }

        public Model Model { get; }
    }

    public class Group : AutomatedSolutions.Win.Comm.Group
    {
        public Group(bool forRead, int pollingPeriod) : base(forRead, pollingPeriod)
        {
        }
    }

    public class Item : AutomatedSolutions.Win.Comm.Item
    {
        /// <summary>
        /// One element whose data type is given by the address, e.g. a data-block bit DB1.DBX4.3
        /// (DataType is null).
        /// </summary>
        public Item(string hwTagName) : base(hwTagName, 1)
        {
        }

        public Item(string hwTagName, int count, DataType dataType) : base(hwTagName, count)
        {
            DataType = dataType;
        }

        public DataType? DataType { get; }
    }
}

namespace AutomatedSolutions.Win.Comm.SI.S7.Net
{
    /// <summary>
    /// Industrial Ethernet channel to S7 controllers.
    /// </summary>
    public class Channel : AutomatedSolutions.Win.Comm.Channel
    {
    }
}
