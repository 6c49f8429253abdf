using RalveLix.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace RalveLix
{
    /// <summary>
    /// Defines how Jobs using this Job Template are configured
    /// </summary>
    public class RalveLixViDiJobConfiguration : RalveLixJobConfiguration
    {
        /// <summary>
        /// Template name
        /// </summary>
        public override string TemplateName
        {
            get
            {
                return "RalveLixViDi";
            }

            [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
            set { }
        }

        /// <summary>
        /// Returns true if job license key defines ViDi
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public override bool Licensed
        {
            get
            {
                // The licence state comes only from ViDiTool.IsLicensed, whatever the job itself
                // holds.
                return ViDiTool.IsLicensed;
            }
        }


        /// <summary>
        /// Called after configuring parameters or loading from storage.
        /// </summary>
        /// <returns>True if successful</returns>
        public override bool Initialize()
        {
            bool initialized = base.Initialize();

            // Workspaces load after the base has set up scripting and tool links, even when the
            // base failed. Success needs both.
            return ViDiExtensions.LoadViDiWorkspaces(JobContainer) && initialized;
        }


        /// <summary>
        /// Called before activating Online Mode. Should return true.
        /// </summary>
        /// <param name="message">Error message when false is returned</param>
        /// <returns>Returns true if ready for Online Mode</returns>
        public override bool OkToGoOnline(out string message)
        {
            bool returnValue = base.OkToGoOnline(out message);

            // When the base check fails, its message is returned unchanged and the workspaces are
            // not checked.
            if (!returnValue)
            {
                return returnValue;
            }

            return ViDiExtensions.CheckViDiWorkspacesLoaded(JobContainer, out message);
        }


        /// <summary>
        /// Converts filtered results to Result connection of type ResultPoint
        /// </summary>
        /// <param name="resultTool">The result sorter tool.</param>
        /// <returns></returns>
        public override Dictionary<int, ResultSorterTool.ResultPoint> CreateResultPointMap(ResultSorterTool resultTool)
        {
            // Keys are 0-based positions in the input list. For three matches the keys are 0, 1
            // and 2, which BuildResultSorterOutput later uses as indexes.
            Dictionary<int, ResultSorterTool.ResultPoint> resultPointCollection = new Dictionary<int, ResultSorterTool.ResultPoint>();

            int i = 0;

            // Only the exact runtime list types below are handled here; any other input collection
            // goes to the base implementation.
            if (resultTool.InputCollection is List<ViDiBlueMatch> blueMatchCollection)
            {
                foreach (ViDiBlueMatch match in blueMatchCollection)
                {
                    resultPointCollection.Add(i++, new ResultSorterTool.ResultPoint(match.Pose.TranslationX, match.Pose.TranslationY, match.Pose.Rotation));
                }
            }
            else if (resultTool.InputCollection is List<ViDiBlueReadMatch> blueReadMatchCollection)
            {
                foreach (ViDiBlueReadMatch match in blueReadMatchCollection)
                {
                    resultPointCollection.Add(i++, new ResultSorterTool.ResultPoint(match.Pose.TranslationX, match.Pose.TranslationY, match.Pose.Rotation));
                }
            }
            else if (resultTool.InputCollection is List<ViDiRegion> viDiRegionCollection)
            {
                foreach (ViDiRegion match in viDiRegionCollection)
                {
                    // Regions have no pose, so rotation is set to 0 and the area is passed as an
                    // extra value.
                    resultPointCollection.Add(i++, new ResultSorterTool.ResultPoint(match.Center.X, match.Center.Y, 0, match.Area));
                }
            }
            else
            {
                return base.CreateResultPointMap(resultTool);
            }

            return resultPointCollection;
        }


        /// <summary>
        /// Builds the output collection.
        /// </summary>
        /// <param name="resultTool">The result sorter tool.</param>
        /// <param name="resultPointCollection">Filtered results.</param>
        /// <returns></returns>
        public override IList BuildResultSorterOutput(ResultSorterTool resultTool, Dictionary<int, ResultSorterTool.ResultPoint> resultPointCollection)
        {
            // The i-th output item is the input item at the i-th key of the map. For keys 2, 0, 1
            // the output is input[2], input[0], input[1]; an input item without a key is left out.
            if (resultTool.InputCollection is List<ViDiBlueMatch> blueMatchCollection)
            {
                List<ViDiBlueMatch> outputCollection = new List<ViDiBlueMatch>();

                foreach (int key in resultPointCollection.Keys)
                {
                    outputCollection.Add(blueMatchCollection[key]);
                }

                return outputCollection;
            }
            else if (resultTool.InputCollection is List<ViDiBlueReadMatch> blueReadMatchCollection)
            {
                List<ViDiBlueReadMatch> outputCollection = new List<ViDiBlueReadMatch>();

                foreach (int key in resultPointCollection.Keys)
                {
                    outputCollection.Add(blueReadMatchCollection[key]);
                }

                return outputCollection;
            }
            else if (resultTool.InputCollection is List<ViDiRegion> viDiRegionCollection)
            {
                List<ViDiRegion> outputCollection = new List<ViDiRegion>();

                foreach (int key in resultPointCollection.Keys)
                {
                    outputCollection.Add(viDiRegionCollection[key]);
                }

                return outputCollection;
            }

            return base.BuildResultSorterOutput(resultTool, resultPointCollection);
        }
    }
}
