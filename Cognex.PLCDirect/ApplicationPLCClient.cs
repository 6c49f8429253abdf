using System.Xml.Serialization;
using System.ComponentModel;
using Newtonsoft.Json;
using Cognex.PLC;

namespace Cognex.PLCDirect
{
    public class ApplicationPLCClient : PLCClient
    {
        [XmlIgnore, JsonIgnore]
        public object VerificationSimulator { get; set; }

        public BindingList<JobVerificationInfo> JobVerificationData { get; set; } = new BindingList<JobVerificationInfo>();
    }
}
