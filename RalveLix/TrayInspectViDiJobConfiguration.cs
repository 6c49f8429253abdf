/*
 * Lets ViDi results feed the tray-inspection job's tray and result-sorter tools. It reports a
 * fixed template name and takes its licence from ViDiTool. It adds loading and checking of the
 * ViDi workspaces to Initialize and OkToGoOnline. Each list override tests the input for the exact
 * List types of blue matches, blue-read matches and red regions, in that order, and otherwise
 * defers to the base job. CreateResultPointMap and BuildResultSorterOutput work as a pair: the
 * map's integer keys are positions in the input list, so the output list is rebuilt from the input
 * in the key order of the map it is given.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Serialization;
using RalveLix.Configuration;
using Newtonsoft.Json;
using TemplateTrayInspect;

namespace RalveLix
{
    public class TrayInspectViDiJobConfiguration : TrayInspectJobConfiguration
    {
        public override string TemplateName
        {
            get => "TrayInspectViDi";
            // The setter discards any value, so the name always reads TrayInspectViDi whatever is
            // assigned.
            [ExcludeFromCodeCoverage]
            set { }
        }

        /// <summary>
        /// Licensed is read from ViDiTool.IsLicensed on every access and is kept out of both JSON
        /// and XML output, so a saved job never carries a licence flag.
        /// </summary>
        [JsonIgnore, XmlIgnore]
        public override bool Licensed => ViDiTool.IsLicensed;

        public override bool Initialize()
        {
            bool initialized = base.Initialize();
            // The workspaces load even when the base failed; success needs both.
            return JobContainer.LoadViDiWorkspaces() && initialized;
        }

        public override bool OkToGoOnline(out string message)
        {
            bool okToGoOnLine = base.OkToGoOnline(out message);
            // The && skips the workspace check when the base refuses, so message keeps the base's
            // reason. When the base agrees, the check writes message again with its own text.
            return okToGoOnLine && JobContainer.CheckViDiWorkspacesLoaded(out message);
        }

        /// <summary>
        /// Picks the conversion by the exact list type of the input. Any other type falls back to
        /// the base job.
        /// </summary>
        public override IEnumerable<CogRegionAndLabel> GetRegionsForLocationArray(TrayTool t, TrayRegionBase shape)
        {
            // A null InputLocationArray matches none of the three patterns and also goes to the
            // base job.
            if (t.InputLocationArray is List<ViDiBlueMatch> blueResults)
                return GetRegionsAndLabelsFromBlueResults(shape, blueResults);

            if (t.InputLocationArray is List<ViDiBlueReadMatch> blueReadResults)
                return GetRegionsAndLabelsFromBlueReadResults(shape, blueReadResults);

            if (t.InputLocationArray is List<ViDiRegion> regions)
                return GetRegionsAndLabelsFromRedResults(shape, regions);

            return base.GetRegionsForLocationArray(t, shape);
        }

        private static IEnumerable<CogRegionAndLabel> GetRegionsAndLabelsFromBlueResults(TrayRegionBase shape, List<ViDiBlueMatch> matches)
        {
            // Select is lazy: the regions are built only when the caller enumerates the result,
            // and again on every enumeration, from the list as it then stands. Each item's
            // position in the list (0, 1, 2, …) goes to GetRegionAtPosition as the index.
            return matches.Select((b, i) =>
            {
                double x = b.Pose.TranslationX;
                double y = b.Pose.TranslationY;
                double rot = b.Pose.Rotation;
                return GetRegionAtPosition(shape, i, x, y, rot);
            });
        }

        private static IEnumerable<CogRegionAndLabel> GetRegionsAndLabelsFromBlueReadResults(TrayRegionBase shape, List<ViDiBlueReadMatch> matches)
        {
            // Differs from the blue conversion only in the item type; both read the pose's
            // translation and rotation.
            return matches.Select((b, i) =>
            {
                double x = b.Pose.TranslationX;
                double y = b.Pose.TranslationY;
                double rot = b.Pose.Rotation;
                return GetRegionAtPosition(shape, i, x, y, rot);
            });
        }

        private static IEnumerable<CogRegionAndLabel> GetRegionsAndLabelsFromRedResults(TrayRegionBase shape, List<ViDiRegion> regions)
        {
            return regions.Select((b, i) =>
            {
                double x = b.Center.X;
                double y = b.Center.Y;
                // These regions carry only a center, so they are placed without rotation.
                double rot = 0;
                return GetRegionAtPosition(shape, i, x, y, rot);
            });
        }

        /// <summary>
        /// Keys are the input indexes, so the sorter's key order maps back to the original items.
        /// These regions also pass their area to the sorter.
        /// </summary>
        public override Dictionary<int, ResultSorterTool.ResultPoint> CreateResultPointMap(ResultSorterTool resultTool)
        {
            Dictionary<int, ResultSorterTool.ResultPoint> map = new Dictionary<int, ResultSorterTool.ResultPoint>();

            // i starts at 0 and rises by one per item, so key k is always the k-th input item;
            // three blue matches give keys 0, 1 and 2. BuildResultSorterOutput relies on this when
            // it indexes the input list by key.
            int i = 0;
            if (resultTool.InputCollection is List<ViDiBlueMatch> blueResults)
            {
                foreach (var result in blueResults)
                {
                    map.Add(i++, new ResultSorterTool.ResultPoint(result.Pose.TranslationX, result.Pose.TranslationY, result.Pose.Rotation));
                }
            }
            else if (resultTool.InputCollection is List<ViDiBlueReadMatch> blueReadResults)
            {
                foreach (var result in blueReadResults)
                {
                    map.Add(i++, new ResultSorterTool.ResultPoint(result.Pose.TranslationX, result.Pose.TranslationY, result.Pose.Rotation));
                }
            }
            else if (resultTool.InputCollection is List<ViDiRegion> regions)
            {
                foreach (var result in regions)
                {
                    // Rotation is 0.0, as in GetRegionsAndLabelsFromRedResults, so red sort points
                    // and red tray regions agree on orientation.
                    map.Add(i++, new ResultSorterTool.ResultPoint(result.Center.X, result.Center.Y, 0.0, result.Area));
                }
            }
            else
            {
                // An input of any other type, null included, gets the base's map, and the empty
                // map built here is dropped.
                return base.CreateResultPointMap(resultTool);
            }

            return map;
        }

        /// <summary>
        /// The item at position i is the input entry whose key is i-th in the sorted map; an input
        /// entry without a key is left out.
        /// </summary>
        public override IList BuildResultSorterOutput(ResultSorterTool resultTool, Dictionary<int, ResultSorterTool.ResultPoint> resultPointCollection)
        {
            if (resultTool.InputCollection is List<ViDiBlueMatch> blueResults)
            {
                List<ViDiBlueMatch> sortedBlues = new List<ViDiBlueMatch>();
                // Keys are taken in the order the dictionary yields them. For example, keys
                // ordered 2, 0, 1 give the list [input[2], input[0], input[1]]. A key at or beyond
                // the input's Count makes the list indexer throw ArgumentOutOfRangeException.
                foreach (int key in resultPointCollection.Keys)
                {
                    sortedBlues.Add(blueResults[key]);
                }
                return sortedBlues;
            }
            if (resultTool.InputCollection is List<ViDiBlueReadMatch> blueReadResults)
            {
                List<ViDiBlueReadMatch> sortedBlueReads = new List<ViDiBlueReadMatch>();
                foreach (int key in resultPointCollection.Keys)
                {
                    sortedBlueReads.Add(blueReadResults[key]);
                }
                return sortedBlueReads;
            }
            if (resultTool.InputCollection is List<ViDiRegion> regions)
            {
                List<ViDiRegion> sortedRegions = new List<ViDiRegion>();
                foreach (int key in resultPointCollection.Keys)
                {
                    sortedRegions.Add(regions[key]);
                }
                return sortedRegions;
            }

            return base.BuildResultSorterOutput(resultTool, resultPointCollection);
        }
    }
}
