/*
 * Edge-learning configuration that also relies on ViDi workspaces. It has its own template name
 * and needs both a ViDi tool license and the inherited edge-learning license. Initialize also
 * loads the workspaces, and going online also needs them to be loaded.
 */
using Cognex.VisionPro;
using static RalveLix.Security.Licensing;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace RalveLix
{
    public class EdgeLearningViDiJobConfiguration : EdgeLearningJobConfiguration
    {
        public override string TemplateName
        {
            get
            {
                return "EdgeLearningViDi";
            }
            [ExcludeFromCodeCoverage]
            set { }
        }

        [JsonIgnore]
        [XmlIgnore]
        public override bool Licensed
        {
            get
            {
                // The && operator short-circuits, so the base license check and its error log run
                // only when ViDi is licensed.
                return ViDiTool.IsLicensed && base.Licensed;
            }
        }

        public override bool Initialize()
        {
            bool initialized = base.Initialize();

            // The workspaces load even when the base failed; success needs both.
            return ViDiExtensions.LoadViDiWorkspaces(JobContainer) && initialized;
        }

        /// <summary>
        /// When the base refuses, its message is returned unchanged. Otherwise the workspace check
        /// replaces the message.
        /// </summary>
        public override bool OkToGoOnline(out string message)
        {
            bool ok = base.OkToGoOnline(out message);
            if (!ok)
            {
                return ok;
            }

            return ViDiExtensions.CheckViDiWorkspacesLoaded(JobContainer, out message);
        }
    }
}
