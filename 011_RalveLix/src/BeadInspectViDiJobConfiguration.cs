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
        public override string TemplateName
        {
            get
            {
                return "BeadInspectViDi";
            }

            // The template name is fixed, so assigned values are discarded.
            [ExcludeFromCodeCoverage]
            set
            {
            }
        }

        /// <summary>
        /// Computed from the tool license each time, so it is kept out of saved settings.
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
            base.Initialize();
            // Base initialization runs first and its result is not used; only the workspace load
            // result decides success.
            return this.JobContainer.LoadViDiWorkspaces();
        }

        public override bool OkToGoOnline(out string message)
        {
            bool okToRunAlgorithm = base.OkToGoOnline(out message);

            // Workspace check is skipped when the base check fails, so the base message is kept.
            if (!okToRunAlgorithm) return okToRunAlgorithm;

            return this.JobContainer.CheckViDiWorkspacesLoaded(out message);
        }

        public override Dictionary<int, ResultSorterTool.ResultPoint> CreateResultPointMap(ResultSorterTool resultTool)
        {
            Dictionary<int, ResultSorterTool.ResultPoint> resultPointCollection = new Dictionary<int, ResultSorterTool.ResultPoint>();

            // Keys are the input indices 0..n-1, so BuildResultSorterOutput can map a sorted key
            // back to its item. Example: three matches give keys 0, 1, 2.
            int key = 0;
            if (resultTool.InputCollection is List<ViDiBlueMatch> viDiBlueSearchMatches)
            {
                foreach (ViDiBlueMatch viDiBlueSearchMatch in viDiBlueSearchMatches)
                {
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
                    // Regions carry no pose, so rotation is passed as 0 and the region area is
                    // supplied as an extra sort value.
                    resultPointCollection.Add(key++, new ResultSorterTool.ResultPoint(
                        viDiRegion.Center.X,
                        viDiRegion.Center.Y,
                        0,
                        viDiRegion.Area));
                }
            }
            else
            {
                // Only the three deep-learning result list types are handled here; any other input
                // falls through to the base job's point mapping.
                return base.CreateResultPointMap(resultTool);
            }

            return resultPointCollection;
        }

        public override IList BuildResultSorterOutput(ResultSorterTool resultTool, Dictionary<int, ResultSorterTool.ResultPoint> resultPointCollection)
        {
            int i = 0;
            if (resultTool.InputCollection is List<ViDiBlueMatch> viDiBlueSearchMatchCollection)
            {
                List<ViDiBlueMatch> viDiBlueSearchMatchResultCollection = new List<ViDiBlueMatch>();
                foreach (ViDiBlueMatch viDiBlueSearchMatchResult in viDiBlueSearchMatchCollection)
                {
                    // The map's keys, in their enumeration order, are the original input indices;
                    // taking the i-th key picks which input item goes to output slot i. This
                    // relies on the caller passing a map whose key order reflects the sorted order
                    // and whose keys are all valid indices; a missing or extra key throws.
                    viDiBlueSearchMatchResultCollection.Add(viDiBlueSearchMatchCollection[resultPointCollection.Keys.ElementAt(i++)]);
                }
                return viDiBlueSearchMatchResultCollection;
            }
            if (resultTool.InputCollection is List<ViDiBlueReadMatch> viDiBlueReadMatchCollection)
            {
                List<ViDiBlueReadMatch> viDiBlueReadMatchResultCollection = new List<ViDiBlueReadMatch>();
                foreach (ViDiBlueReadMatch viDiBlueReadMatchResult in viDiBlueReadMatchCollection)
                {
                    viDiBlueReadMatchResultCollection.Add(viDiBlueReadMatchCollection[resultPointCollection.Keys.ElementAt(i++)]);
                }
                return viDiBlueReadMatchResultCollection;
            }
            if (resultTool.InputCollection is List<ViDiRegion> viDiRegionCollection)
            {
                List<ViDiRegion> viDiRegionResultCollection = new List<ViDiRegion>();
                foreach (ViDiRegion viDiRegionResult in viDiRegionCollection)
                {
                    viDiRegionResultCollection.Add(viDiRegionCollection[resultPointCollection.Keys.ElementAt(i++)]);
                }
                return viDiRegionResultCollection;
            }

            // Must accept the same input types as CreateResultPointMap so both methods agree on
            // which items are handled here.
            return base.BuildResultSorterOutput(resultTool, resultPointCollection);
        }
    }
}
