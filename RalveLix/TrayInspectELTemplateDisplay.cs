/*
 * Declares TrayInspectELTemplateDisplay, a subclass of TrayInspectTemplateDisplay, with a static
 * log4net logger named after the class.
 */
using static RalveLix.Security.Licensing;
using log4net;
using System.Diagnostics.CodeAnalysis;
using Cognex.VisionPro;
using Cognex.VisionPro.ToolBlock;
using Cognex.VisionPro.ViDiEL;

namespace RalveLix
{
    public partial class TrayInspectELTemplateDisplay : TrayInspectTemplateDisplay
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
