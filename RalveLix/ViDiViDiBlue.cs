/*
 * Turns the outcome of a ViDi blue (feature location) view into plain serializable classes whose
 * coordinates are in image space. A point goes first through the view's pose and then through the
 * given CogTransform2DLinear, and feature sizes are multiplied by that transform's scaling.
 * ViDiBlueResult is the entry point. It builds a ViDiBlueMatch for each node or layout match and
 * keeps the leftover features. Each match in turn builds ViDiBlueFeature and, for layouts,
 * ViDiBlueRegion objects. ViDiPoint, ViDiSize and ViDiInterval copy library value types field by
 * field, and ViDiRegion carries an outline polygon that is stored as a string and fitted to a
 * circle when asked.
 */
using Cognex.VisionPro;
using System.Collections.Generic;
using System.Linq;

namespace RalveLix
{
    #region ViDiPoint : ViDi2.Point
    [System.Serializable]
    public class ViDiPoint
    {
        public double X { get; set; }
        public double Y { get; set; }

        /// <summary>
        /// Leaves X and Y at zero; ViDiBlueFeature uses this for its default Position.
        /// </summary>
        internal ViDiPoint() { }
        /// <summary>
        /// Copies the coordinates as given; callers map the point into image space before passing
        /// it.
        /// </summary>
        public ViDiPoint(ViDi2.Point pnt)
        {
            this.X = pnt.X;
            this.Y = pnt.Y;
        }
    }
    #endregion
    #region ViDiSize : ViDi2.Size
    [System.Serializable]
    public class ViDiSize
    {
        /// <summary>
        /// Starts true, so a size made by the parameterless constructor reads as empty.
        /// </summary>
        public bool IsEmpty { get; set; } = true;
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Width and Height stay zero, which agrees with the IsEmpty default of true.
        /// </summary>
        internal ViDiSize() { }
        public ViDiSize(ViDi2.Size size)
        {
            this.Width = size.Width;
            this.Height = size.Height;
            // IsEmpty is copied from the source, not worked out from Width and Height.
            this.IsEmpty = size.IsEmpty;
        }
    }
    #endregion
    #region ViDiBlueRegion : ViDi2.ILayoutModelMatchRegion
    [System.Serializable]
    public class ViDiBlueRegion
    {
        public string Name { get; set; }
        public ViDiPoint Origin { get; set; }
        public ViDiSize Size { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<ViDiBlueFeature> Features { get; set; } = new List<ViDiBlueFeature>();
        public int Occurrences { get; set; }

        private ViDiBlueRegion() { }
        /// <summary>
        /// Origin is mapped like any point, but Size is copied from the region as given, without
        /// the image scaling that feature sizes receive.
        /// </summary>
        public ViDiBlueRegion(ViDi2.IView view, ViDi2.ILayoutModelMatchRegion region, CogTransform2DLinear imgXform)
        {
            this.Name = region.Name;
            this.Origin = new ViDiPoint(imgXform.MapPoint(view.Pose.Transform(region.Origin)));
            this.Size = new ViDiSize(region.Size);
            // Feature positions go through view pose then image transform; sizes are scaled by the
            // image scaling only.
            this.Features = region.Features.OfType<ViDi2.IFeature>().Select(x => new ViDiBlueFeature(x.Name, imgXform.MapPoint(view.Pose.Transform(x.Position)), x.Size.Multiply(imgXform.Scaling), x.Score, x.Angle)).ToList();
            this.Occurrences = region.Occurrences;
        }
    }
    #endregion
    #region ViDiRegion : ViDi2.IRegion
    [System.Serializable]
    public class ViDiRegion
    {
        public string Name { get; set; }
        public double Score { get; set; }
        public ViDiPoint Center { get; set; }
        public double Area { get; set; }
        public double Perimeter { get; set; }
        /// <summary>
        /// Left out of XML; the outline travels through OuterBase64 as an attribute instead.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Cognex.VisionPro.CogPolygon Outer
        {
            get
            {
                return _outer;
            }
            set
            {
                _outer = value;
                // Clears the cached fit so OuterCircle is fitted again to the new polygon.
                _outerCircle = null;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public Cognex.VisionPro.CogCircle OuterCircle
        {
            get
            {
                // Needs at least three vertices; with fewer it returns null. The fit is cached
                // until Outer is set again.
                if (Outer.NumVertices >= 3 && _outerCircle == null)
                {
                    // Every vertex of the polygon becomes a fit point, so a triangle gives the
                    // circle through its three corners.
                    Cognex.VisionPro.CogFitCircle fitCircle = new Cognex.VisionPro.CogFitCircle();
                    Cognex.VisionPro.CogFitCircleResult fitResult;

                    for (int i = 0; i < _outer.NumVertices; i++)
                    {
                        _outer.GetVertex(i, out double x, out double y);
                        fitCircle.AddPoint(x, y);
                    }

                    // Runs in the polygon's selected space so the circle shares the polygon's
                    // coordinate space.
                    fitResult = fitCircle.Execute(_outer.SelectedSpaceName);

                    _outerCircle = fitResult.GetCircle();
                }

                return _outerCircle;
            }
        }
        /// <summary>
        /// Hidden from the debugger; reading it turns Outer into a string with
        /// Utils.CogObjectToString.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Outer")]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public string OuterBase64
        {
            get
            {
                return Utils.CogObjectToString(this.Outer);
            }
            set
            {
                // A null value is ignored and keeps the current polygon. Otherwise the value goes
                // through the Outer setter, which also drops the cached circle.
                if (value != null)
                    Outer = Utils.CogObjectFromString<Cognex.VisionPro.CogPolygon>(value);
            }
        }

        protected Cognex.VisionPro.CogCircle _outerCircle;
        /// <summary>
        /// Starts as a new polygon, so Outer is never null until something assigns null to it.
        /// </summary>
        protected Cognex.VisionPro.CogPolygon _outer = new Cognex.VisionPro.CogPolygon();

        private ViDiRegion() { }
        /// <summary>
        /// Outer is not filled here and keeps its initial polygon.
        /// </summary>
        public ViDiRegion(ViDi2.IView view, ViDi2.IRegion region, CogTransform2DLinear imgXform)
        {
            this.Name = region.Name;
            // Center uses the same path as feature positions: view pose first, then image
            // transform.
            this.Center = new ViDiPoint(imgXform.MapPoint(view.Pose.Transform(region.Center)));
            // Area scales by the square of the scaling and perimeter linearly: scaling 0.5 turns
            // area 400 into 100 and perimeter 80 into 40.
            this.Area = region.Area * imgXform.Scaling * imgXform.Scaling;
            this.Score = region.Score;
            this.Perimeter = region.Perimeter * imgXform.Scaling;
        }
    }
    #endregion
    #region ViDiInterval : ViDi2.Interval
    [System.Serializable]
    public class ViDiInterval
    {
        public double Lower { get; set; }
        public double Upper { get; set; }

        public ViDiInterval() { }
        /// <summary>
        /// Copies the bounds without any transform or scaling.
        /// </summary>
        public ViDiInterval(ViDi2.Interval interval)
        {
            this.Lower = interval.Lower;
            this.Upper = interval.Upper;
        }
    }
    #endregion
    #region ViDiBlueMatch : ViDi2.INodeModelMatch
    [System.Serializable]
    public class ViDiBlueMatch
    {
        /// <summary>
        /// Both names default to empty strings, but ModelName below can still become null.
        /// </summary>
        public string ToolName { get; set; } = string.Empty;
        public string ModelName { get; set; } = string.Empty;
        public double Score { get; set; }
        public double Scale { get; set; }
        public double Orientation { get; set; }
        public double AspectRatio { get; set; }
        public double Shear { get; set; }
        /// <summary>
        /// Holds where the match lies in image space; rotation and scale come from the poses and
        /// the image transform.
        /// </summary>
        public CogTransform2DLinear Pose { get; set; }
        public List<ViDiBlueFeature> Features { get; set; } = new List<ViDiBlueFeature>();
        public List<ViDiBlueRegion> Regions { get; set; } = new List<ViDiBlueRegion>();

        internal ViDiBlueMatch() { }
        public ViDiBlueMatch(ViDi2.IView view, ViDi2.IMatch match, CogTransform2DLinear imgXform, bool multiView, int viewIndex)
        {
            // With several views the view index is appended, e.g. tool "Loc" at view 2 becomes
            // "Loc_2", so names stay unique in a keyed collection.
            this.ToolName = view.Parent.ToolName + (multiView ? "_" + viewIndex.ToString() : "");
            // A null match gives a null ModelName. Neither type test below matches null, so it
            // falls through to the last branch.
            this.ModelName = match?.ModelName;
            if (match is ViDi2.INodeModelMatch r)
            {
                this.Score = r.Score;
                this.Scale = r.Scale;
                this.Orientation = r.Orientation;
                this.AspectRatio = r.AspectRatio;
                this.Shear = r.Shear;
                // Applies the match pose within the view, then the view pose, before composing
                // with the image transform.
                ViDi2.Matrix poseMatrix = r.Pose * view.Pose;

                // The image transform is applied last, so points pass through the match and view
                // poses before it.
                this.Pose = imgXform.Compose(poseMatrix.ToLinear2DTransform());

                // Feature positions use only the view pose, not the match pose, just as in the
                // other branches.
                foreach (ViDi2.IFeature f in r.Features)
                {
                    ViDiBlueFeature vf = new ViDiBlueFeature(f.Name, imgXform.MapPoint(view.Pose.Transform(f.Position)), f.Size.Multiply(imgXform.Scaling), f.Score, f.Angle);
                    this.Features.Add(vf);
                }
            }
            else if (match is ViDi2.ILayoutModelMatch l)
            {
                // Layout matches have no pose of their own; the view pose gives rotation, and
                // translation is replaced below.
                this.Pose = imgXform.Compose(view.Pose.ToLinear2DTransform());
                // Layout matches supply no scale, orientation, aspect ratio or shear, so these are
                // zeroed. Score starts at zero for the maximum search below.
                this.Scale = 0.0;
                this.Score = 0.0;
                this.Orientation = 0.0;
                this.AspectRatio = 0.0;
                this.Shear = 0.0;
                double xTotal = 0.0, yTotal = 0.0;

                // When the match has no regions, or a null list, Regions keeps its empty default.
                if (l.Regions != null && l.Regions.Count > 0)
                    this.Regions = l.Regions.OfType<ViDi2.ILayoutModelMatchRegion>().Select(x => new ViDiBlueRegion(view, x, imgXform)).ToList();

                foreach (ViDi2.IFeature f in l.Features)
                {
                    ViDiBlueFeature vf = new ViDiBlueFeature(f.Name, imgXform.MapPoint(view.Pose.Transform(f.Position)), f.Size.Multiply(imgXform.Scaling), f.Score, f.Angle);
                    xTotal += vf.Position.X;
                    yTotal += vf.Position.Y;
                    // Score becomes the highest feature score, starting from zero.
                    if (f.Score > this.Score)
                        this.Score = f.Score;
                    this.Features.Add(vf);
                };
                // Max with 1 avoids dividing by zero; with no features the translation becomes (0,
                // 0).
                int count = System.Math.Max(this.Features.Count, 1);
                xTotal /= count;
                yTotal /= count;
                // Translation is the mean feature position, e.g. features at (10, 20) and (30, 40)
                // put the origin at (20, 30).
                this.Pose.TranslationX = xTotal;
                this.Pose.TranslationY = yTotal;
            }
            else
            {
                // Same handling as the layout branch, but with no regions. The cast below throws
                // InvalidCastException when the view is not an IBlueView.
                this.Pose = imgXform.Compose(view.Pose.ToLinear2DTransform());
                this.Scale = 0.0;
                this.Score = 0.0;
                this.Orientation = 0.0;
                this.AspectRatio = 0.0;
                this.Shear = 0.0;
                double xTotal = 0.0, yTotal = 0.0;

                // Any other match type takes every feature of the view, so the view must be a blue
                // view.
                foreach (ViDi2.IFeature f in ((ViDi2.IBlueView)view).Features)
                {
                    ViDiBlueFeature vf = new ViDiBlueFeature(f.Name, imgXform.MapPoint(view.Pose.Transform(f.Position)), f.Size.Multiply(imgXform.Scaling), f.Score, f.Angle);
                    xTotal += vf.Position.X;
                    yTotal += vf.Position.Y;
                    if (f.Score > this.Score)
                        this.Score = f.Score;
                    this.Features.Add(vf);
                };
                // As in the layout branch, no features leaves the translation at (0, 0).
                int count = System.Math.Max(this.Features.Count, 1);
                xTotal /= count;
                yTotal /= count;
                this.Pose.TranslationX = xTotal;
                this.Pose.TranslationY = yTotal;
            }
        }
    }
    #endregion
    #region ViDiBlueFeature : ViDi2.IFeature
    /// <summary>
    /// Stores a position and size that are already in image space.
    /// </summary>
    [System.Serializable]
    public class ViDiBlueFeature
    {
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Position and Size start as empty objects, not null.
        /// </summary>
        public ViDiPoint Position { get; set; } = new ViDiPoint();
        public ViDiSize Size { get; set; } = new ViDiSize();
        public double Score { get; set; }
        public double Angle { get; set; }

        private ViDiBlueFeature() { }
        /// <summary>
        /// Does no mapping itself; every caller passes a mapped position and a size already
        /// multiplied by the image scaling.
        /// </summary>
        public ViDiBlueFeature(string name, ViDi2.Point position, ViDi2.Size size, double score, double angle)
        {
            this.Name = name;
            this.Position = new ViDiPoint(position);
            this.Size = new ViDiSize(size);
            this.Score = score;
            this.Angle = angle;
        }
    }
    #endregion
    #region ViDiBlueResult : ViDi2.IBlueView
    /// <summary>
    /// Implements IViDiResult, so it can sit in a ViDiResultCollection keyed by ToolName. That
    /// collection's Add throws when two results share a name.
    /// </summary>
    [System.Serializable]
    public class ViDiBlueResult : IViDiResult
    {
        public string ToolName { get; set; }
        /// <summary>
        /// The getter has no setter, but the constructor below still replaces the list.
        /// </summary>
        public List<ViDiBlueMatch> Matches { get; } = new List<ViDiBlueMatch>();
        public List<ViDiBlueFeature> UnmatchedFeatures { get; } = new List<ViDiBlueFeature>();

        private ViDiBlueResult() { }
        public ViDiBlueResult(ViDi2.IBlueView view, CogTransform2DLinear imgXform, bool multiView, int viewIndex)
        {
            // The same naming rule as ViDiBlueMatch, so in a multi-view run each view's result
            // gets its own key, such as "Loc_0" and "Loc_1".
            this.ToolName = view.Parent.ToolName + (multiView ? "_" + viewIndex.ToString() : "");

            // With no matches every feature of the view is listed as unmatched.
            if (view.Matches == null || view.Matches.Count == 0)
            {
                // An empty list rather than null, so callers can enumerate Matches without a
                // check.
                this.Matches = new List<ViDiBlueMatch>();
                this.UnmatchedFeatures.AddRange(view.Features.Select(f => new ViDiBlueFeature(f.Name, imgXform.MapPoint(view.Pose.Transform(f.Position)), f.Size.Multiply(imgXform.Scaling), f.Score, f.Angle)));
            }
            else
            {
                // Node matches come first, then layout matches; other match types are left out.
                this.Matches = view.Matches.OfType<ViDi2.INodeModelMatch>().Select(m => new ViDiBlueMatch(view, m, imgXform, multiView, viewIndex)).ToList();
                // Layout matches are added after all node matches, so the order does not follow
                // the view's own match order.
                this.Matches.AddRange(view.Matches.OfType<ViDi2.ILayoutModelMatch>().Select(m => new ViDiBlueMatch(view, m, imgXform, multiView, viewIndex)).ToList());
                // Unmatched are the view features found in no node or layout match's feature list.
                var unmatchedList = view.Features.Except(view.Matches.OfType<ViDi2.INodeModelMatch>().SelectMany(m => m.Features)).Except(view.Matches.OfType<ViDi2.ILayoutModelMatch>().SelectMany(m => m.Features));
                // Except compares the feature objects by their default equality and also removes
                // duplicates. A feature listed twice in the view therefore appears at most once
                // here.
                this.UnmatchedFeatures.AddRange(unmatchedList.Select(f => new ViDiBlueFeature(f.Name, imgXform.MapPoint(view.Pose.Transform(f.Position)), f.Size.Multiply(imgXform.Scaling), f.Score, f.Angle)));
            }
        }
    }
    #endregion
}
