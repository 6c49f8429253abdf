/*
 * Holds the FTP worker's upload settings. The password is kept in plain text in memory and reaches
 * XML only through an encrypting property stored as the PasswordString element.
 */
using Cognex.PLCDirect;
using System.Xml;
using System.Xml.Serialization;
using static RalveLix.GlobalConstants;

namespace RalveLix.Server
{
    public class FTPClientConfig : FileWorkerConfig, IBackwardCompatibilitySerializer
    {
        public string Server { get; set; } = string.Empty;
        public string User { get; set; } = string.Empty;
        [XmlElement("PasswordString")]
        public string EncryptedPassword
        {
            get { return Encrypt(Password); }
            set { Password = Decrypt(value); }
        }
        [XmlIgnore]
        public string Password { get; set; } = string.Empty;
        public bool DeleteAfterUpload { get; set; }
        public string TargetSubdirectory { get; set; } = string.Empty;

        /// <summary>
        /// Reads the plain password from an unmapped element named Password, matched in any letter
        /// case, when the serializer reports it; other unknown elements are ignored.
        /// </summary>
        public void OnUnknownElementFound(string unknownName, XmlElement element)
        {
            if (unknownName.ToUpper() == "PASSWORD")
            {
                Password = element.InnerText;
            }
        }
    }
}
