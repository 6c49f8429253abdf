/*
 * Runs a SmartLine tool and, after each run, splits its raw results into lines matched to a class
 * and unmatched line segments. Matched lines go into a collection keyed by class name, and
 * unmatched segments go into a positional list; both are published as output properties. Display
 * switches for the search region and for matched and unmatched segments raise change flags. The
 * two segment switches share a single last-run record bit on the interop tool, which is cleared
 * only when both are off. Clone and the copy constructors carry the region and the display
 * switches over.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Cognex.Vision;
using Cognex.Vision.SmartLine;
using Cognex.VisionPro;
using Cognex.VisionPro.Implementation;
using Cognex.VisionPro.SmartLine;

namespace RalveLix
{

    [Serializable()]
    [Editor("Cognex.VisionPro.SmartLine.CogSmartLineEditV2, Cognex.VisionPro.SmartLine.Controls", "System.Windows.Forms.Control, System.Windows.Forms, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089")]
    public class EiSmartLineTool : CogSmartLineTool, IDisposable
    {
        /// <summary>
        /// Change flags start above bit 5, and each constant is one bit higher than the last:
        /// SfRegion = 1&lt;&lt;6 = 64, and SfShowUnmatchedLineSegments = 1&lt;&lt;11 = 2048.
        /// </summary>
        const Int64 Sf0 = 1L << 5;
        public const Int64 SfRegion = Sf0 << 1;
        public const Int64 SfClassResults = Sf0 << 2;
        public const Int64 SfUnmatchedResults = Sf0 << 3;
        public const Int64 SfShowRegion = Sf0 << 4;
        public const Int64 SfShowMatchedLineSegments = Sf0 << 5;
        public const Int64 SfShowUnmatchedLineSegments = Sf0 << 6;
        /// <summary>
        /// 1&lt;&lt;12 = 4096 is the next bit after the flags declared here.
        /// </summary>
        protected const Int64 SfNextSf = Sf0 << 7;

        private bool _showSearchRegion = default(bool);
        /// <summary>
        /// Matched segments are shown by default, while unmatched segments and the search region
        /// start hidden.
        /// </summary>
        private bool _showMatchedLineSegments = true;
        private bool _showUnmatchedLineSegments = default(bool);

        /// <summary>
        /// Neither results field is serialized. Both are rebuilt from Results on each run that
        /// reaches the base run, so results are not stored with the tool.
        /// </summary>
        [NonSerialized] private SmartLineMatchedResultCollection<SmartLineMatchedResult> smartLineClassResults_ = new SmartLineMatchedResultCollection<SmartLineMatchedResult>();
        [NonSerialized] private List<CogLineSegment> smartLineUnmatchedResults_ = new List<CogLineSegment>();

        /// <summary>
        /// In these paths "@" is a class name taken from SmartLineClassResults.Keys, so each
        /// matched class gets its own set of outputs, reached through the collection's string
        /// indexer.
        /// </summary>
        [ToolPropertyInfo(DisplayName = "@.LineSegment", Path = "SmartLineClassResults.Item[@].LineSegment", ScriptPath = "SmartLineClassResults[@].LineSegment", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Parameter, Index0KeysPath = "SmartLineClassResults.Keys", ValueType = typeof(CogLineSegment))]
        [ToolPropertyInfo(DisplayName = "@.StartX", Path = "SmartLineClassResults.Item[@].LineSegment.StartX", ScriptPath = "SmartLineClassResults[@].LineSegment.StartX", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Result, Index0KeysPath = "SmartLineClassResults.Keys", ValueType = typeof(double))]
        [ToolPropertyInfo(DisplayName = "@.StartY", Path = "SmartLineClassResults.Item[@].LineSegment.StartY", ScriptPath = "SmartLineClassResults[@].LineSegment.StartY", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Result2, Index0KeysPath = "SmartLineClassResults.Keys", ValueType = typeof(double))]
        [ToolPropertyInfo(DisplayName = "@.MidpointX", Path = "SmartLineClassResults.Item[@].LineSegment.MidpointX", ScriptPath = "SmartLineClassResults[@].LineSegment.MidpointX", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Result, Index0KeysPath = "SmartLineClassResults.Keys", ValueType = typeof(double))]
        [ToolPropertyInfo(DisplayName = "@.MidpointY", Path = "SmartLineClassResults.Item[@].LineSegment.MidpointY", ScriptPath = "SmartLineClassResults[@].LineSegment.MidpointY", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Result2, Index0KeysPath = "SmartLineClassResults.Keys", ValueType = typeof(double))]
        [ToolPropertyInfo(DisplayName = "@.EndX", Path = "SmartLineClassResults.Item[@].LineSegment.EndX", ScriptPath = "SmartLineClassResults[@].LineSegment.EndX", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Result, Index0KeysPath = "SmartLineClassResults.Keys", ValueType = typeof(double))]
        [ToolPropertyInfo(DisplayName = "@.EndY", Path = "SmartLineClassResults.Item[@].LineSegment.EndY", ScriptPath = "SmartLineClassResults[@].LineSegment.EndY", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Result2, Index0KeysPath = "SmartLineClassResults.Keys", ValueType = typeof(double))]
        [ToolPropertyInfo(DisplayName = "@.Rotation", Path = "SmartLineClassResults.Item[@].LineSegment.Rotation", ScriptPath = "SmartLineClassResults[@].LineSegment.Rotation", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Result3, Index0KeysPath = "SmartLineClassResults.Keys", ValueType = typeof(double))]

        [ToolPropertyInfo(DisplayName = "MatchedLines", Path = "SmartLineClassResults", ScriptPath = "SmartLineClassResults", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Result4, ValueType = typeof(SmartLineMatchedResultCollection<SmartLineMatchedResult>))]
        public SmartLineMatchedResultCollection<SmartLineMatchedResult> SmartLineClassResults
        {
            // Always returns the same instance. InternalRun clears and refills it, so a held
            // reference sees its contents change after every run.
            get { return smartLineClassResults_; }
        }

        /// <summary>
        /// "^" is a position bounded by SmartLineUnmatchedResults.Count. Unmatched segments have no
        /// class name, so they are indexed by order and not by key.
        /// </summary>
        [ToolPropertyInfo(DisplayName = "Unmatched[^].LineSegment", Path = "SmartLineUnmatchedResults.Item[^]", ScriptPath = "SmartLineUnmatchedResults[^]", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Parameter, Index0CountPath = "SmartLineUnmatchedResults.Count", ValueType = typeof(CogLineSegment))]
        [ToolPropertyInfo(DisplayName = "Unmatched[^].StartX", Path = "SmartLineUnmatchedResults.Item[^].StartX", ScriptPath = "SmartLineUnmatchedResults[^].StartX", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Result, Index0CountPath = "SmartLineUnmatchedResults.Count", ValueType = typeof(double))]
        [ToolPropertyInfo(DisplayName = "Unmatched[^].StartY", Path = "SmartLineUnmatchedResults.Item[^].StartY", ScriptPath = "SmartLineUnmatchedResults[^].StartY", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Result2, Index0CountPath = "SmartLineUnmatchedResults.Count", ValueType = typeof(double))]
        [ToolPropertyInfo(DisplayName = "Unmatched[^].MidpointX", Path = "SmartLineUnmatchedResults.Item[^].MidpointX", ScriptPath = "SmartLineUnmatchedResults[^].MidpointX", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Result, Index0CountPath = "SmartLineUnmatchedResults.Count", ValueType = typeof(double))]
        [ToolPropertyInfo(DisplayName = "Unmatched[^].MidpointY", Path = "SmartLineUnmatchedResults.Item[^].MidpointY", ScriptPath = "SmartLineUnmatchedResults[^].MidpointY", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Result2, Index0CountPath = "SmartLineUnmatchedResults.Count", ValueType = typeof(double))]
        [ToolPropertyInfo(DisplayName = "Unmatched[^].EndX", Path = "SmartLineUnmatchedResults.Item[^].EndX", ScriptPath = "SmartLineUnmatchedResults[^].EndX", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Result, Index0CountPath = "SmartLineUnmatchedResults.Count", ValueType = typeof(double))]
        [ToolPropertyInfo(DisplayName = "Unmatched[^].EndY", Path = "SmartLineUnmatchedResults.Item[^].EndY", ScriptPath = "SmartLineUnmatchedResults[^].EndY", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Result2, Index0CountPath = "SmartLineUnmatchedResults.Count", ValueType = typeof(double))]
        [ToolPropertyInfo(DisplayName = "Unmatched[^].Rotation", Path = "SmartLineUnmatchedResults.Item[^].Rotation", ScriptPath = "SmartLineUnmatchedResults[^].Rotation", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Result3, Index0CountPath = "SmartLineUnmatchedResults.Count", ValueType = typeof(double))]

        [ToolPropertyInfo(DisplayName = "UnmatchedLines", Path = "SmartLineUnmatchedResults", ScriptPath = "SmartLineUnmatchedResults", Direction = ToolPropertyDirection.Output, Usage = PropertyUsage.Result4, ValueType = typeof(List<CogLineSegment>))]
        public List<CogLineSegment> SmartLineUnmatchedResults
        {
            get { return smartLineUnmatchedResults_; }
        }

        [ToolPropertyInfo(DisplayName = "InputImage", Path = "InputImage", Direction = ToolPropertyDirection.Input, SupportedImageTypes = VisionProToolProperties.ImageTypes.GrayscaleImage, Required = true, Usage = PropertyUsage.Image, ValueType = typeof(ICogImage))]
        public ICogRegion Region
        {
            // The region is stored on the interop tool. Each read converts it to an ICogRegion,
            // and each write converts the given region back and then raises SfRegion.
            get { return CogCoreConverters.MakeCogRegion(VisionInteropTool.Region); }
            set
            {
                VisionInteropTool.Region = CogCoreConverters.MakeRegion(value);
                OnChanged(SfRegion);
            }
        }

        /// <summary>
        /// This flag is only stored here and is read when results are drawn. The change flag is
        /// raised only when the value actually changes.
        /// </summary>
        public bool ShowSearchRegion
        {
            get => _showSearchRegion;
            set
            {
                if (_showSearchRegion != value)
                {
                    _showSearchRegion = value;
                    OnChanged(SfShowRegion);
                }
            }
        }

        public bool ShowMatchedLineSegments
        {
            // True only when the local switch and the SmartLineSegmentResult bit in
            // LastRunRecordEnable are both set, so clearing that bit directly hides the segments.
            get { return VisionInteropTool.LastRunRecordEnable.HasFlag(SmartLineLastRunRecordConstants.SmartLineSegmentResult) && _showMatchedLineSegments; }
            set
            {
                // Turning the switch on always sets the shared record bit. Turning it off clears
                // the bit only if unmatched segments are also hidden. Example: with both switches
                // on, setting this one off keeps the bit, and then setting the unmatched switch
                // off clears it.
                if (value)
                {
                    _showMatchedLineSegments = true;
                    VisionInteropTool.LastRunRecordEnable |= SmartLineLastRunRecordConstants.SmartLineSegmentResult;
                }
                else
                {
                    _showMatchedLineSegments = false;
                    if (!_showUnmatchedLineSegments)
                    {
                        VisionInteropTool.LastRunRecordEnable &= ~SmartLineLastRunRecordConstants.SmartLineSegmentResult;
                    }
                }

                // Raised on every assignment, even when the value is unchanged.
                OnChanged(SfShowMatchedLineSegments);
            }
        }

        public bool ShowUnmatchedLineSegments
        {
            // Mirrors ShowMatchedLineSegments: it needs both the local switch and the shared
            // SmartLineSegmentResult bit.
            get { return VisionInteropTool.LastRunRecordEnable.HasFlag(SmartLineLastRunRecordConstants.SmartLineSegmentResult) && _showUnmatchedLineSegments; }
            set
            {
                // The shared bit is cleared only once matched segments are hidden too, because
                // both displays depend on it.
                if (value)
                {
                    _showUnmatchedLineSegments = true;
                    VisionInteropTool.LastRunRecordEnable |= SmartLineLastRunRecordConstants.SmartLineSegmentResult;
                }
                else
                {
                    _showUnmatchedLineSegments = false;
                    if (!_showMatchedLineSegments)
                    {
                        VisionInteropTool.LastRunRecordEnable &= ~SmartLineLastRunRecordConstants.SmartLineSegmentResult;
                    }
                }

                OnChanged(SfShowUnmatchedLineSegments);
            }
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public EiSmartLineTool() : base()
        {
        }

        /// <summary>
        /// The base copies the underlying tool. The region is then reassigned through the setter,
        /// which raises SfRegion. The display switches are copied field by field without touching
        /// the record bit, and the result collections start empty.
        /// </summary>
        public EiSmartLineTool(EiSmartLineTool otherTool) : base(otherTool)
        {
            Region = otherTool.Region;
            _showSearchRegion = otherTool._showSearchRegion;
            _showMatchedLineSegments = otherTool._showMatchedLineSegments;
            _showUnmatchedLineSegments = otherTool._showUnmatchedLineSegments;
        }

        /// <summary>
        /// Only the region is carried over from a plain CogSmartLineTool, so the display switches
        /// keep their initial values.
        /// </summary>
        public EiSmartLineTool(CogSmartLineTool otherTool) : base(otherTool)
        {
            Region = CogCoreConverters.MakeCogRegion(otherTool.VisionInteropTool.Region);
        }

        /// <summary>
        /// This constructor reads nothing itself; everything restored comes from the base.
        /// </summary>
        protected EiSmartLineTool(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override object Clone()
        {
            // Goes through the copy constructor, so the clone keeps the region and all three
            // display switches.
            return new EiSmartLineTool(this);
        }

        protected override void InternalCreateCurrentRecord(ICogRecord newRecord, int currentRecordEnable)
        {
            base.InternalCreateCurrentRecord(newRecord, currentRecordEnable);
        }

        protected override void InternalCreateLastRunRecord(ICogRecord newRecord, int lastRunRecordEnable, int lastRunRecordDiagEnable)
        {
            base.InternalCreateLastRunRecord(newRecord, lastRunRecordEnable, lastRunRecordDiagEnable);
        }

        /// <summary>
        /// When there is no input image, it returns UnknownError before anything is cleared, so the
        /// results of the previous run stay in place and no result flags are raised.
        /// </summary>
        protected override CogToolResultConstants InternalRun(ref string message)
        {
            if (InputImage is null)
            {
                message = "No input image specified";
                return CogToolResultConstants.UnknownError;
            }

            var result = base.InternalRun(ref message);

            // Both collections are emptied whatever the base run returns, so any result other than
            // Accept leaves them empty.
            SmartLineClassResults.Clear();
            SmartLineUnmatchedResults.Clear();
            if (result == CogToolResultConstants.Accept)
            {
                foreach (var smartLineResult in Results)
                {
                    // Add results to SmartLineClassResults or SmartLineUnmatchedResults depending on whether the SmartLine results matched a class or not
                    if (smartLineResult.SegmentResult is not null)  // matched a class
                    {
                        // Uses the class name and the segment from the SmartLineMaxResult. A
                        // second result with a class name that is already present makes Add throw
                        // ArgumentException.
                        var matchedLineSegmentResult = new SmartLineMatchedResult(smartLineResult.SegmentResult.Class, smartLineResult.SmartLineMaxResult.GetLineSegment());
                        SmartLineClassResults.Add(matchedLineSegmentResult);
                    }
                    else  // unmatched SmartLine result
                    {
                        SmartLineUnmatchedResults.Add(smartLineResult.SmartLineMaxResult.GetLineSegment());
                    }
                }
            }

            // Raised after every run that reaches the base, including failed runs, so listeners
            // also see the emptied collections.
            OnChanged(SfClassResults);
            OnChanged(SfUnmatchedResults);

            return result;
        }
    }

    /// <summary>
    /// Public class representing a single class result from a SmartLine ML operation.
    /// </summary>
    [Serializable()]
    public class SmartLineMatchedResult
    {
        /// <summary>
        /// Both values are fixed once the constructor has run. The constructor stores its arguments
        /// exactly as passed.
        /// </summary>
        public string ClassName { get; } = string.Empty;
        public CogLineSegment LineSegment { get; } = new CogLineSegment();

        public SmartLineMatchedResult(string className, CogLineSegment lineSegment)
        {
            ClassName = className;
            LineSegment = lineSegment;
        }
    }

    /// <summary>
    /// Public collection for multiple SmartLineClassResult. Each result represents a class result from a SmartLine ML operation.
    /// </summary>
    [Serializable()]
    public class SmartLineMatchedResultCollection<T> : CogSerializableCollectionBase<T>, ICollection<T> where T : SmartLineMatchedResult
    {
        /// <summary>
        /// Keeps a list ordered by insertion and treats ClassName as its key. Every keyed operation
        /// scans the items in order.
        /// </summary>
        public SmartLineMatchedResultCollection()
        { }

        public SmartLineMatchedResultCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { }

        [CogAutoExpandAttribute(CogPropertyGridAutoExpandConstants.AvoidRevDep)]
        [CogFilterThresholdAttribute(CogFilterThresholdConstants.UnlimitedDepth)]
        public T this[string key]
        {
            // Returns the first item whose ClassName equals key, or null when there is none.
            get => this.Where(t => t.ClassName == key).FirstOrDefault();
            set
            {
                // For an absent key the value goes through Add, so the key that is stored is
                // value.ClassName and not key.
                if (!ContainsKey(key))
                {
                    Add(value);
                    return;
                }
                var i = IndexOf(this.Where(t => t.ClassName == key).FirstOrDefault());
                // i is an int, so this assignment uses the base positional indexer and replaces
                // the existing item in place.
                this[i] = value;
            }
        }
        /// <summary>
        /// This method hides the base Add instead of overriding it. The duplicate check runs for
        /// calls through this type and through ICollection&lt;T&gt;, which the class re-declares,
        /// but not for calls through a reference typed as the base collection.
        /// </summary>
        public new void Add(T item)
        {
            if (ContainsKey(item.ClassName))
            {
                throw new ArgumentException($"Key {item.ClassName} already exists");
            }

            base.Add(item);
        }

        public bool ContainsKey(string key)
        {
            // Builds a new Keys list on every call.
            return Keys.Contains(key);
        }

        /// <summary>
        /// Returns false for an unknown key. Otherwise it removes the first item with that class
        /// name.
        /// </summary>
        public bool Remove(string key)
        {
            if (!ContainsKey(key))
            {
                return false;
            }

            return base.Remove(this[key]);
        }

        /// <summary>
        /// Each read returns a fresh snapshot of the class names in collection order. The snapshot
        /// is hidden from property grids and serves as the key source for the "@" outputs.
        /// </summary>
        [Browsable(false)] public List<string> Keys => this.Select(t => t.ClassName).ToList();
    }
}
