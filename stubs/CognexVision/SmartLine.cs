// Stand-in for Cognex.Vision.SmartLine (the SmartLine tool behind VisionPro's CogSmartLineTool),
// written from the product's callers in RalveLix (EiSmartLineTool, EiSmartLineToolResult,
// SmartLineToolResult and the SmartLine settings). No SmartLine licence exists on these machines:
// the tool keeps its settings and finds no line.
using System;
using System.Collections.Generic;
using Cognex.Vision.Implementation;

namespace Cognex.Vision.SmartLine
{
    [Flags]
    public enum SmartLineLastRunRecordConstants { SmartLineSegmentResult = 1, StoreMatchedLineSegments = 2, All = 3 }

    [Flags]
    public enum SmartLineCurrentRecordConstants
    {
        InputImage = 1, SpecifiedLineNormal = 2, SortedSpecifiedLineNormal = 4,
        MakeThisRecordAvailableToOperatorInformation = 8, MakeThisRecordAvailableForSearchRegionModification = 16
    }

    [Serializable]
    public class LineMaxOperator
    {
        /// <summary>
        /// The direction across the lines looked for; 0 finds vertical lines.
        /// </summary>
        public CoordinateSpaceAngle ExpectedLineNormal { get; } = new CoordinateSpaceAngle();
    }

    [Serializable]
    public class SmartLineTool
    {
        private readonly CompositeShape expectedLineNormalGraphic = new CompositeShape();

        /// <summary>
        /// Where the tool looks; null is the whole image.
        /// </summary>
        public Shape Region { get; set; }
        public LineMaxOperator LineMaxOperator { get; } = new LineMaxOperator();
        public SmartLineLastRunRecordConstants LastRunRecordEnable { get; set; } = SmartLineLastRunRecordConstants.All;
        /// <summary>
        /// Kept as set; the current record always holds what CreateCurrentRecord describes.
        /// </summary>
        public SmartLineCurrentRecordConstants CurrentRecordEnable { get; set; }

        /// <summary>
        /// Holds "InputImage" and under it "ExpectedLineNormal", the graphic of the expected line
        /// normal (a CompositeShape the caller may fit to a new box).
        /// </summary>
        public Record CreateCurrentRecord()
        {
            var record = new Record("Current", this);
            var input = new Record("InputImage", null);
            input.SubRecords.Add(new Record("ExpectedLineNormal", expectedLineNormalGraphic));
            record.SubRecords.Add(input);
            return record;
        }
    }
}
