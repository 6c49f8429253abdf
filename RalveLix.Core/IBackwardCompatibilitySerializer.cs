/*
 * Callback that receives an XML element whose name was not recognized.
 */
using System.Xml;

namespace Cognex.PLCDirect
{
    public interface IBackwardCompatibilitySerializer
    {
        void OnUnknownElementFound(string unknownName, XmlElement element);
    }
}
