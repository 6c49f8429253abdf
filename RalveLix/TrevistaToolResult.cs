using Cognex.VisionPro;
using Cognex.VisionPro.Trevista;

namespace RalveLix
{
    /// <summary>
    /// Result wrapper for a CogTrevistaTool. It also exposes the tool's processor type to the OI
    /// sequence.
    /// </summary>
    public class TrevistaToolResult : ToolResult
    {
        /// <summary>
        /// OI sequence uses the "Processing Mode" in RalveLix::Configuration::Trevista.
        /// Any changes to ProcessingMode's name must be accompanied by a change to the OI sequence XML file.
        /// </summary>
        public CogTrevistaProcessorTypeConstants ProcessingMode
        {
            get
            {
                if (Tool is CogTrevistaTool cogTool)
                {
                    if (cogTool.RunParams != null)
                        return cogTool.RunParams.ProcessorType;
                }

                // Fallback when there is no Trevista tool or no RunParams. In that case the value
                // is not read from any tool.
                return CogTrevistaProcessorTypeConstants.TTPSonly;
            }
            set
            {
                if (Tool is CogTrevistaTool cogTool)
                {
                    // Writes only when the value changes. The setter is ignored when there is no
                    // tool or no RunParams.
                    if (cogTool.RunParams != null && cogTool.RunParams.ProcessorType != value)
                    {
                        cogTool.RunParams.ProcessorType = value;
                    }
                }
            }
        }

        public TrevistaToolResult() : base()
        {
        }
        public TrevistaToolResult(string name, string parentName, bool passed, int number) : base(name, parentName, passed, number)
        {
            m_toolType = typeof(CogTrevistaTool);
        }

        /// <summary>
        /// This function gives the basic result output from which each
        /// editor can draw the needed information on its own graphics. 
        /// </summary>
        /// <param name="tool"></param>
        /// <param name="jobResult"></param>
        public override void Process(object tool, ICogTool parent, CommonJobConfiguration config, JobResult jobResult, string groupName = null)
        {
            base.Process(tool, parent, config, jobResult, groupName);

            // Passes solely on an Accept run status. Unlike SmartLineToolResult, there is no
            // ToolRan check and no count of results.
            Passed = false;
            if (Tool is CogTrevistaTool cogTool)
            {
                Passed = cogTool.RunStatus.Result == CogToolResultConstants.Accept;
            }
        }
    }
}
