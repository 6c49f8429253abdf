/*
 * Turns ViDi tool views into serializable result objects for read (blue), classify (green) and
 * analyze (red) views. It also adds helpers that load and check the ViDi workspaces of a job's
 * tool blocks. Each result constructor takes a view, a CogTransform2DLinear that maps view
 * geometry into image space, and a multi-view flag and index that add a "_index" suffix to the
 * tool name. The green and red results read some properties by reflection and fall back when a
 * property is absent. CheckViDiWorkspacesLoaded is meant to run after LoadViDiWorkspaces and
 * confirms that each ViDiTool found has a workspace with at least one stream.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Cognex.VisionPro;
using Cognex.VisionPro.ImageFile;
using Cognex.VisionPro.Implementation;
using Cognex.VisionPro.Implementation.Internal;
using Cognex.VisionPro.ToolBlock;
using Cognex.VisionPro.ToolGroup;
using ViDi2;

namespace RalveLix
{
    
    [Serializable()]
    public class ViDiBlueReadMatch : ViDiBlueMatch
    {
        public bool FoundModel { get; set; }
        public string FoundText { get; set; } = string.Empty;
        private ViDiBlueReadMatch()
        { }
        /// <summary>
        /// With a non-null match, FoundText is the match's prettified string and FoundModel is
        /// true; with a null match FoundModel stays false.
        /// </summary>
        public ViDiBlueReadMatch(IView view, IReadModelMatch match, CogTransform2DLinear imgXform, bool multiView, int viewIndex)
            : base(view, match, imgXform, multiView, viewIndex)
        {
            if (match != null)
            {
                this.FoundText = match.PrettifiedString;
                this.FoundModel = true;
            }

            // Empty text, from a null match or an empty prettified string, falls back to joining
            // the view's feature names left to right. Features 'B' at X=40 and 'A' at X=10 give
            // "AB", and features with equal X are ordered by Y. Views that are not blue views keep
            // the empty string.
            if (string.IsNullOrEmpty(this.FoundText))
            {
                // For some independant words, there could be no recipe match, then 
                // in oreder to match the prettified text it is created below by merging found features.
                if (view is IBlueView blueView)
                    this.FoundText = string.Join(string.Empty, blueView.Features.OrderBy(f => f.Position.X).ThenBy(f => f.Position.Y).Select(f => f.Name));
            }
        }
    }

    [Serializable()]
    public class ViDiBlueReadResult : IViDiResult
    {
        public string ToolName { get; set; }
        public List<ViDiBlueReadMatch> Matches { get; set; } = new List<ViDiBlueReadMatch>();
        public bool FoundModel { get; set; } = false;
        private ViDiBlueReadResult()
        { }
        public ViDiBlueReadResult(IBlueView view, CogTransform2DLinear imgXform, bool multiView, int viewIndex)
        {
            // A tool named "Read" with multiView set and viewIndex 2 gives "Read_2"; without
            // multiView it stays "Read".
            this.ToolName = view.Parent.ToolName + (multiView ? $"_{viewIndex}" : "");
            if (view.Matches == null)
            {
                this.Matches = new List<ViDiBlueReadMatch>();
            }
            else if (view.Matches.Count > 0)
            {
                // Only IReadModelMatch entries are kept, so this list can be empty even though the
                // view reported matches.
                this.Matches = view.Matches.OfType<IReadModelMatch>().Select(m => new ViDiBlueReadMatch(view, m, imgXform, multiView, viewIndex)).ToList();
            }
            else
            {
                // With zero matches, one placeholder is built from a null match, so its text comes
                // from the features and its FoundModel is false.
                this.Matches = new List<ViDiBlueReadMatch> { new ViDiBlueReadMatch(view, null, imgXform, multiView, viewIndex) };
            }

            // This is to solve the issue with fail return result when no model not found, job.Classification Result would
            // be fail which isn't the desired functionality.
            this.FoundModel = this.Matches.Count(x => x.FoundModel) > 0;
        }
    }

    [Serializable()]
    public class ViDiGreenResult : IViDiResult
    {
        public string ToolName { get; set; }
        public double Score { get; set; } = 0;
        public double OutlierScore { get; set; }
        public ViDiTag BestTag { get; set; } = null;
        public List<ViDiTag> Tags { get; set; } = new List<ViDiTag>();
        private ViDiGreenResult()
        { }
        /// <summary>
        /// Both the best tag and every tag are wrapped with the same image transform, and Score
        /// copies the best tag's score.
        /// </summary>
        public ViDiGreenResult(IGreenView view, CogTransform2DLinear imgXform, bool multiView, int viewIndex)
        {
            this.ToolName = view.Parent.ToolName + (multiView ? $"_{viewIndex}" : "");
            this.BestTag = new ViDiTag(view, view.BestTag, imgXform);
            this.Tags = view.Tags.Select(t => new ViDiTag(view, t, imgXform)).ToList();
            this.Score = BestTag?.Score ?? 0;

            // OutlierScore is not directly accessible
            var outlierScore = typeof(IGreenView).GetProperty("OutlierScore");
            // OutlierScore is looked up on the interface at run time. NaN marks it as unavailable,
            // so a missing value is not mistaken for a real score of zero.
            if (outlierScore != null)
            {
                this.OutlierScore = (double)outlierScore.GetValue(view);
            }
            else
            {
                this.OutlierScore = double.NaN;
            }
        }
    }

    [Serializable()]
    public class ViDiScoreMap
    {
        public string Name { get; set; }
        public string Color { get; set; }
        public double Scale { get; set; }
        /// <summary>
        /// Excluded from XML serialization, so only name, color and scale are written.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public CogImage16Grey Data { get; set; }
    }

    [Serializable()]
    public class ViDiRedResult : IViDiResult
    {
        public string ToolName { get; set; }
        public List<ViDiRegion> Regions { get; set; } = new List<ViDiRegion>();
        public List<ViDiScoreMap> ScoreMaps { get; set; } = new List<ViDiScoreMap>();
        public ViDiResult Result { get; set; } = ViDiResult.Unclassified;
        public double Score { get; set; } = 0;
        public ViDiInterval Threshold { get; set; } = null;
        private ViDiRedResult()
        { }
        /// <summary>
        /// The threshold comes from a "Threshold" property when the interface has one; otherwise it
        /// is derived from "RegionThresholds". The score is then classified against that threshold,
        /// and score maps and regions are copied.
        /// </summary>
        public ViDiRedResult(IRedView view, CogTransform2DLinear imgXform, bool multiView, int viewIndex)
        {
            {
                this.ToolName = view.Parent.ToolName + (multiView ? $"_{viewIndex}" : "");
                this.Score = view.Score;
                this.Threshold = null;

                var prop = typeof(IRedView).GetProperty("Threshold");
                if (prop != null)
                {
                    this.Threshold = new ViDiInterval(((Interval)prop.GetValue(view)));
                }
                else if ((prop = typeof(IRedView).GetProperty("RegionThresholds")) != null)
                {
                    var regionThresholds = (ReadOnlyDictionary<string, double>)prop.GetValue(view);
                    if (regionThresholds.Count >= 0)
                    {
                        // Region threshold key set is by regions count which is completely unknow here
                        // (and it's literally not user friendly to make user to enter all threshods in order).
                        // All we want is to be able to evaluate a single result Pass / Fail and show that somewhere. 
                        // Therefore below LinQ query would pick a region for this purpose, based on which threshold is lower by applying as a filter.

                        var keysAtOrBelowScore = regionThresholds.Where(x => this.Score >= x.Value).Select(x => x.Key);
                        string regionKey = null;

                        // With thresholds {A: 0.5, B: 0.8} and score 0.6, only A is at or below
                        // the score, so A is picked; several candidates resolve to the first in
                        // dictionary order.
                        if (keysAtOrBelowScore.Count() > 0)
                        {
                            regionKey = keysAtOrBelowScore.First();
                        }

                        // When the score is below every threshold, for example 0.3 with the
                        // thresholds above, the first key is used. An empty dictionary leaves
                        // regionKey null and Threshold null.
                        if (regionKey == null)
                        {
                            // We check lower score is in 'greater' than or equal conditoin above, that means score 
                            // within all region thresholds in greater than or equal too, in this case skip picking lowest 
                            // threshold by above operator and set the first one in the dictionary.
                            regionKey = regionThresholds.Keys.FirstOrDefault();
                        }

                        if (regionKey != null)
                        {
                            // Lower and Upper are equal, so the single region threshold acts as
                            // one cut point.
                            this.Threshold = new ViDiInterval { Lower = regionThresholds[regionKey], Upper = regionThresholds[regionKey] };
                        }
                    }
                }

                this.Result = ViDiResult.Unclassified;

                // A null Threshold makes both lifted comparisons false, leaving Unclassified. With
                // a cut at 0.5, a score of 0.4 is Pass and 0.5 is Fail; only an interval with
                // Lower below Upper leaves a middle band Unclassified.
                if (this.Score < this.Threshold?.Lower)
                {
                    this.Result = ViDiResult.Pass;
                }
                else if (this.Score >= this.Threshold?.Upper)
                {
                    this.Result = ViDiResult.Fail;
                }

                if (view.ScoreMaps?.Count > 0)
                {
                    foreach (var map in view.ScoreMaps)
                    {
                        // Each map's data is wrapped and explicitly cast to a 16-bit grey image,
                        // so an image of another type makes the cast throw.
                        this.ScoreMaps.Add(new ViDiScoreMap
                        {
                            Name = map.Name,
                            Scale = map.Scale,
                            Color = map.Color,
                            Data = (CogImage16Grey)new EiImage(map.Data).InternalImage
                        });
                    }
                }

                // Regions are sorted by score weighted by their share of the total area, highest
                // first. A region with score 0.9 and area 10 ranks 0.18, and one with score 0.5
                // and area 40 ranks 0.4 out of a total area of 50, so the larger region comes
                // first.
                var totalArea = view.Regions.Sum(r => r.Area);
                foreach (var region in view.Regions.OrderByDescending(r => (r.Score * r.Area) / totalArea))
                {
                    var r = new ViDiRegion(view, region, imgXform);
                    foreach (var i in region.Outer)
                    {
                        // Outline points first go through the view's pose and then through the
                        // image transform, the same two-step mapping into image space.
                        var p = imgXform.MapPoint(view.Pose.Transform(i));
                        r.Outer.AddVertex(p.X, p.Y, -1);
                    }
                    this.Regions.Add(r);
                }
            }
        }
    }

    public static class ViDiExtensions
    {
        /// <summary>
        /// Adapts the out-parameter MapPoint of the Cognex transform to take and return a ViDi
        /// Point.
        /// </summary>
        public static Point MapPoint(this CogTransform2DLinear xform, Point pnt)
        {
            double resultX;
            double resultY;
            xform.MapPoint(pnt.X, pnt.Y, out resultX, out resultY);
            return new Point(resultX, resultY);
        }
        /// <summary>
        /// Scales width and height by the same factor.
        /// </summary>
        public static Size Multiply(this Size s, double val)
        {
            return new Size(s.Width * val, s.Height * val);
        }

        /// <summary>
        /// Returns false only when there are no tool blocks or the first one is null; later null
        /// blocks are skipped. It returns true even if no workspace file was matched or loaded.
        /// </summary>
        public static bool LoadViDiWorkspaces(this JobContainer job)
        {
            if (job.ToolBlocks.Count < 1 || job.ToolBlocks[0] == null)
            {
                return false;
            }
            foreach (var tb in job.ToolBlocks)
            {
                if (tb == null)
                    continue;
                foreach (var vt in VisionProToolProperties.GetToolsByType<ViDiTool>(tb, false))
                {
                    if (!string.IsNullOrEmpty(vt.WorkspaceFileName))
                    {
                        // Match associated file by the workspace file name
                        var info = job.AdditionalFiles.Where(x => x.FileNameInZip == vt.WorkspaceFileName).FirstOrDefault();
                        var stream = new MemoryStream();
                        if (info != null && job.GetAdditionalFileStream(info, stream))
                        {
                            // The workspace name drops the folder and extension, so
                            // "parts/Inspect.vrws" becomes "Inspect".
                            string name = Path.GetFileNameWithoutExtension(info.FileNameInZip);
                            // Rewinds to the first byte so the loader reads the whole workspace,
                            // whatever position filling the stream left.
                            stream.Seek(0, SeekOrigin.Begin);
                            vt.LoadWorkspaceFromStream(name, stream);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Stops at the first tool without a workspace or with an empty stream list and reports its
        /// name. The message is empty only on success.
        /// </summary>
        public static bool CheckViDiWorkspacesLoaded(this JobContainer job, out string message)
        {
            foreach (var tb in job.ToolBlocks)
            {
                foreach (var vt in VisionProToolProperties.GetToolsByType<ViDiTool>(tb, false))
                {
                    if (vt.Workspace == null)
                    {
                        message = $"Workspace not loaded for tool [{vt.Name}]";
                        return false;
                    }
                    else if (vt.Workspace.Streams.Count < 1)
                    {
                        message = $"No streams in ViDi workspace for tool [{vt.Name}]";
                        return false;
                    }
                }
            }
            message = string.Empty;
            return true;
        }
    }
}
