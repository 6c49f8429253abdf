using Cognex.VisionPro;
using System;
using System.Collections;
using System.Linq;
using System.Runtime.Serialization;

namespace RalveLix
{
    /// <summary>
    /// Orders a collection of results (ViDi matches, regions, ...) by position, angle or value: the job's
    /// configuration maps each item to a ResultPoint (CreateResultPointMap) and builds the output in the order of
    /// the sorted points (BuildResultSorterOutput).
    /// </summary>
    [Serializable]
    public class ResultSorterTool : EiToolBase
    {
        public enum SortKey
        {
            X,
            Y,
            Rotation,
            Value
        }

        /// <summary>
        /// Where one item of the input is, and a further value to sort by (the area of a region).
        /// </summary>
        [Serializable]
        public class ResultPoint
        {
            public ResultPoint(double x, double y, double rotation, double value = 0)
            {
                X = x;
                Y = y;
                Rotation = rotation;
                Value = value;
            }

            public double X { get; }
            public double Y { get; }
            public double Rotation { get; }
            public double Value { get; }
        }

        public ResultSorterTool()
        {
        }

        protected ResultSorterTool(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public SortKey SortBy { get; set; }

        [ToolPropertyInfo(DisplayName = "InputCollection", Path = "InputCollection", Direction = ToolPropertyDirection.Input, Required = true, ValueType = typeof(IList), Usage = PropertyUsage.ComplexType)]
        [field: NonSerialized]
        public IList InputCollection { get; set; }

        [ToolPropertyInfo(DisplayName = "OutputCollection", Path = "OutputCollection", Direction = ToolPropertyDirection.Output, ValueType = typeof(IList), Usage = PropertyUsage.ComplexType)]
        [field: NonSerialized]
        public IList OutputCollection { get; private set; }

        /// <summary>
        /// The configuration of the job whose tool block runs the sorter.
        /// </summary>
        [field: NonSerialized]
        public CommonJobConfiguration JobConfiguration { get; set; }

        protected override CogToolResultConstants InternalRun(ref string message)
        {
            if (InputCollection == null || JobConfiguration == null)
            {
                message = "No input collection specified";
                return CogToolResultConstants.Error;
            }
            var sorted = JobConfiguration.CreateResultPointMap(this).OrderBy(p => SortBy switch
            {
                SortKey.X => p.Value.X,
                SortKey.Y => p.Value.Y,
                SortKey.Rotation => p.Value.Rotation,
                _ => p.Value.Value
            });
            OutputCollection = JobConfiguration.BuildResultSorterOutput(this, sorted.ToDictionary(p => p.Key, p => p.Value));
            return CogToolResultConstants.Accept;
        }
    }
}
