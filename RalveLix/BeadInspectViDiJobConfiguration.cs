namespace RalveLix
{
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Xml.Serialization;
    using Configuration;
    public class BeadInspectViDiJobConfiguration : BeadInspectJobConfiguration
    {
        /// <summary>
        /// The name is fixed, and the setter discards any assigned value, so reading it back after
        /// deserialization or assignment still yields "BeadInspectViDi".
        /// </summary>
        public override string TemplateName
        {
            get
            {
                return "BeadInspectViDi";
            }

            [ExcludeFromCodeCoverage]
            set
            {
            }
        }

        /// <summary>
        /// Excluded from both JSON and XML serialization; the value is read from
        /// ViDiTool.IsLicensed on each get rather than stored.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public override bool Licensed
        {
            get
            {
                return ViDiTool.IsLicensed;
            }
        }

        public override bool Initialize()
        {
            bool initialized = base.Initialize();
            // Base initialization runs first; the workspaces load even when it failed, and
            // success needs both.
            return this.JobContainer.LoadViDiWorkspaces() && initialized;
        }

        /// <summary>
        /// The workspace check runs only if the base check passes; in that case its message
        /// replaces the base message, and a failed base check returns the base message unchanged.
        /// </summary>
        public override bool OkToGoOnline(out string message)
        {
            bool okToGoOnline = base.OkToGoOnline(out message);

            if (!okToGoOnline) return okToGoOnline;

            return this.JobContainer.CheckViDiWorkspacesLoaded(out message);
        }

        /// <summary>
        /// Turns each item of the tool's input list into a sortable point keyed by its position in
        /// that list, so keys run 0, 1, 2… in input order; for example, three matches give keys 0,
        /// 1 and 2. BuildResultSorterOutput later uses these keys as indices back into the same
        /// list.
        /// </summary>
        public override Dictionary<int, ResultSorterTool.ResultPoint> CreateResultPointMap(ResultSorterTool resultTool)
        {
            Dictionary<int, ResultSorterTool.ResultPoint> resultPointCollection = new Dictionary<int, ResultSorterTool.ResultPoint>();

            int key = 0;
            // The input is tested against the three ViDi list types in turn, and the first match
            // wins; a list of any other type falls through to the base mapping.
            if (resultTool.InputCollection is List<ViDiBlueMatch> viDiBlueSearchMatches)
            {
                foreach (ViDiBlueMatch viDiBlueSearchMatch in viDiBlueSearchMatches)
                {
                    // key++ hands out the current index and then advances it, so each item's key
                    // equals its index in the input list.
                    resultPointCollection.Add(key++, new ResultSorterTool.ResultPoint(
                        viDiBlueSearchMatch.Pose.TranslationX,
                        viDiBlueSearchMatch.Pose.TranslationY,
                        viDiBlueSearchMatch.Pose.Rotation));
                }
            }
            else if (resultTool.InputCollection is List<ViDiBlueReadMatch> viDiBlueReadMatches)
            {
                foreach (ViDiBlueReadMatch viDiBlueReadMatch in viDiBlueReadMatches)
                {
                    resultPointCollection.Add(key++, new ResultSorterTool.ResultPoint(
                        viDiBlueReadMatch.Pose.TranslationX,
                        viDiBlueReadMatch.Pose.TranslationY,
                        viDiBlueReadMatch.Pose.Rotation));
                }
            }
            else if (resultTool.InputCollection is List<ViDiRegion> viDiRegions)
            {
                foreach (ViDiRegion viDiRegion in viDiRegions)
                {
                    // Regions have no pose, so rotation is passed as 0 and the region's area is
                    // passed as a fourth value alongside the centre.
                    resultPointCollection.Add(key++, new ResultSorterTool.ResultPoint(
                        viDiRegion.Center.X,
                        viDiRegion.Center.Y,
                        0,
                        viDiRegion.Area));
                }
            }
            else
            {
                return base.CreateResultPointMap(resultTool);
            }

            return resultPointCollection;
        }

        /// <summary>
        /// The counterpart of CreateResultPointMap: it rebuilds a typed list from the original
        /// input using the map's keys as indices, so the output keeps the element type of the
        /// input.
        /// </summary>
        public override IList BuildResultSorterOutput(ResultSorterTool resultTool, Dictionary<int, ResultSorterTool.ResultPoint> resultPointCollection)
        {
            if (resultTool.InputCollection is List<ViDiBlueMatch> viDiBlueSearchMatchCollection)
            {
                List<ViDiBlueMatch> viDiBlueSearchMatchResultCollection = new List<ViDiBlueMatch>();
                foreach (int key in resultPointCollection.Keys)
                {
                    // The map's keys, in their enumeration order, are the original input indices;
                    // the i-th key picks which input item goes to output slot i, and an input item
                    // without a key is left out. This relies on the caller passing a map whose key
                    // order reflects the sorted order and whose keys are all valid indices.
                    viDiBlueSearchMatchResultCollection.Add(viDiBlueSearchMatchCollection[key]);
                }
                return viDiBlueSearchMatchResultCollection;
            }
            // Same index-based rebuild as above, for read matches.
            if (resultTool.InputCollection is List<ViDiBlueReadMatch> viDiBlueReadMatchCollection)
            {
                List<ViDiBlueReadMatch> viDiBlueReadMatchResultCollection = new List<ViDiBlueReadMatch>();
                foreach (int key in resultPointCollection.Keys)
                {
                    viDiBlueReadMatchResultCollection.Add(viDiBlueReadMatchCollection[key]);
                }
                return viDiBlueReadMatchResultCollection;
            }
            // Same index-based rebuild, for regions.
            if (resultTool.InputCollection is List<ViDiRegion> viDiRegionCollection)
            {
                List<ViDiRegion> viDiRegionResultCollection = new List<ViDiRegion>();
                foreach (int key in resultPointCollection.Keys)
                {
                    viDiRegionResultCollection.Add(viDiRegionCollection[key]);
                }
                return viDiRegionResultCollection;
            }

            // Inputs that are none of the three ViDi list types are rebuilt by the base class,
            // which matches the fallback in CreateResultPointMap.
            return base.BuildResultSorterOutput(resultTool, resultPointCollection);
        }
    }
}
