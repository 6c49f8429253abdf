using Cognex.VisionPro;
using Cognex.VisionPro.ToolBlock;
using System.Collections.Generic;

namespace RalveLix
{
    /// <summary>
    /// Which graphics a result display shows: those of a passing or failing result, or those of an image view.
    /// The templates name passing and failing in three ways.
    /// </summary>
    public enum GraphicType
    {
        Accept,
        Reject,
        ImageView,
        Pass = Accept,
        Right = Accept,
        Fail = Reject,
        Wrong = Reject
    }

    /// <summary>
    /// One run of a job: the images it ran on, whether it passed (until something fails it), the result of each
    /// tool and tool block, the tools' records and the graphics to show over the images. What the server reads of
    /// it (camera, job, time, pass and image files) is its base, Server.JobResult in RalveLix.Core.
    /// </summary>
    public class JobResult : Server.JobResult
    {
        public JobResult()
        {
            Passed = true;
        }

        public List<ICogImage> Images { get; } = new List<ICogImage>();
        public int ImageCount => Images.Count;
        public List<ToolResult> ToolResults { get; } = new List<ToolResult>();
        public Dictionary<CogToolBlock, CogToolResultConstants> ToolBlockResults { get; } = new Dictionary<CogToolBlock, CogToolResultConstants>();
        public List<ICogRecord> Records { get; } = new List<ICogRecord>();
        public List<GraphicCollection> GraphicCollections { get; } = new List<GraphicCollection>();

        public void AddStaticGraphic(ICogGraphic graphic, string name, GraphicType type, bool interactive = false, object tool = null) =>
            AddStaticGraphic(new[] { graphic }, name, type, interactive, tool);

        public void AddStaticGraphic(IEnumerable<ICogGraphic> graphics, string name, GraphicType type, bool interactive = false, object tool = null) =>
            GraphicCollections.Add(new GraphicCollection { Name = name, Type = type, Interactive = interactive, Tool = tool, Graphics = new List<ICogGraphic>(graphics) });
    }

    /// <summary>
    /// Graphics of a job result under one name (e.g. "SearchRegion"), of the tool that drew them.
    /// </summary>
    public class GraphicCollection
    {
        public string Name { get; set; }
        public GraphicType Type { get; set; }
        public bool Interactive { get; set; }
        public object Tool { get; set; }
        public List<ICogGraphic> Graphics { get; set; }
    }
}
