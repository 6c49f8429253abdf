// Stand-in for the ASComm client library's Allen-Bradley Logix driver (namespaces
// AutomatedSolutions.Win.Comm.AB.Logix and ...AB.Logix.Net), written from the product's callers
// ASABLXServer.cs and ABTagHelper.cs. Only the types and members they use; no network traffic.
namespace AutomatedSolutions.Win.Comm.AB.Logix
{
    /// <summary>
    /// Logix processor families.
    /// </summary>
    public enum Model
    {
        Logix5000,
        ControlLogix,
    }

    /// <summary>
    /// Logix data types of an item.
    /// </summary>
    public enum TagType
    {
        SINT,
        USINT,
        INT,
        UINT,
        DINT,
        UDINT,
        REAL,
        STRING,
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
        /// One element whose data type is taken from the tag in the controller (TagType is null).
        /// </summary>
        public Item(string hwTagName) : base(hwTagName, 1)
        {
        }

        public Item(string hwTagName, int count, TagType tagType) : base(hwTagName, count)
        {
            TagType = tagType;
        }

        public TagType? TagType { get; }
    }
}

namespace AutomatedSolutions.Win.Comm.AB.Logix.Net
{
    /// <summary>
    /// EtherNet/IP channel to Logix processors.
    /// </summary>
    public class Channel : AutomatedSolutions.Win.Comm.Channel
    {
    }
}
