/*
 * Extends the Trevista job configuration with ViDi workspace support, so licensing, initialization
 * and going online each require both the base conditions and the ViDi conditions to hold.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

using Newtonsoft.Json;

using Cognex.VisionPro;

using log4net;

namespace RalveLix
{
    public class TrevistaViDiJobConfiguration : TrevistaJobConfiguration
    {
        /// <summary>
        /// TemplateName!
        /// </summary>
        public override string TemplateName
        {
            // The name is fixed; assignments are discarded.
            get => "TrevistaViDi";
            [ExcludeFromCodeCoverage]
            set
            {
            }
        }

        [JsonIgnore]
        [XmlIgnore]
        public override bool Licensed => ViDiTool.IsLicensed && base.Licensed;

        public override bool Initialize()
        {
            // The ViDi workspaces load even when the base fails; success needs both.
            bool initialized = base.Initialize();
            return ViDiExtensions.LoadViDiWorkspaces(JobContainer) && initialized;
        }

        /// <summary>
        /// A base failure returns the base message at once; otherwise both result and message come
        /// from the workspace check.
        /// </summary>
        public override bool OkToGoOnline(out string message)
        {
            var result = base.OkToGoOnline(out message);
            if (!result) { return result; }
            return ViDiExtensions.CheckViDiWorkspacesLoaded(JobContainer, out message);
        }
    }
}
