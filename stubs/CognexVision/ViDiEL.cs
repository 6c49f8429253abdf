// Stand-in for Cognex.Vision.ViDiEL (the Edge Learning Classify and Segment tools), written from the
// product's callers in RalveLix (ClassifyToolResult, ClassifyToolSetting, SegmentToolResult,
// SegmentToolSetting). No Edge Learning licence exists on these machines: a pattern keeps its classes
// and labelled images but is never trained, and the tools find nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using Cognex.Vision.Implementation;
using Cognex.Vision.ViDiEL.Implementation;
using Cognex.VisionPro;

namespace Cognex.Vision.ViDiEL
{
    [Flags]
    public enum ClassifyLastRunRecordConstants { Result = 1 }

    [Flags]
    public enum SegmentLastRunRecordConstants { Heatmap = 1, InputImageWithHeatmap = 2, All = 3 }

    [Serializable]
    public class ClassifyClassItem
    {
        public int Id { get; set; }
        public string Class { get; set; }
    }

    [Serializable]
    public class ClassifyTrainItem
    {
        public int ImageId { get; set; }
        public int ClassId { get; set; }
    }

    [Serializable]
    public class ClassifyTrainResult
    {
        /// <summary>
        /// The share of labelled images the trained pattern classifies as labelled, 0 to 1.
        /// </summary>
        public double ModelHealth { get; set; }
    }

    public class ClassifyClassResult
    {
        public string Class { get; set; }
        public double Score { get; set; }
    }

    /// <summary>
    /// Changed reports SfClasses, SfImages or SfLabels.
    /// </summary>
    [Serializable]
    public class ClassifyPattern : ChangedEventSource
    {
        public const long SfClasses = 1, SfImages = 2, SfLabels = 4;
        private int images;

        public List<ClassifyClassItem> Classes { get; } = new List<ClassifyClassItem>();
        public List<ClassifyTrainItem> LabeledImages { get; } = new List<ClassifyTrainItem>();
        public ClassifyTrainResult TrainResult { get; }
        public bool Trained => false;
        public Rectangle Region { get; set; }

        public void AddClass(string name)
        {
            Classes.Add(new ClassifyClassItem { Id = Classes.Count == 0 ? 0 : Classes.Max(c => c.Id) + 1, Class = name });
            OnChanged(SfClasses);
        }

        /// <summary>
        /// Returns the image's id.
        /// </summary>
        public int AddImage(IImage image)
        {
            OnChanged(SfImages);
            return images++;
        }

        public void AddTrainItem(int imageId, int classId)
        {
            LabeledImages.Add(new ClassifyTrainItem { ImageId = imageId, ClassId = classId });
            OnChanged(SfLabels);
        }

        /// <summary>
        /// Unlicensed: the pattern stays untrained.
        /// </summary>
        public void Train() { }

        /// <summary>
        /// Null: the pattern is not trained.
        /// </summary>
        public ClassifyResult Execute(IImage image, Rectangle region) => null;
    }

    [Serializable]
    public class ClassifyTool
    {
        public ClassifyPattern Pattern { get; } = new ClassifyPattern();
        public ClassifyLastRunRecordConstants LastRunRecordEnable { get; set; } = ClassifyLastRunRecordConstants.Result;
        public ClassifyResult Result => null;
    }

    [Serializable]
    public class SegmentPattern : ChangedEventSource
    {
        public bool Trained => false;
    }

    public class SegmentResult
    {
        public CogImage8Grey Heatmap { get; set; }
    }

    [Serializable]
    public class SegmentTool
    {
        public SegmentPattern Pattern { get; } = new SegmentPattern();
        public Shape Region { get; set; }
        public SegmentLastRunRecordConstants LastRunRecordEnable { get; set; } = SegmentLastRunRecordConstants.Heatmap;
        [NonSerialized] private List<SegmentResult> results;
        public List<SegmentResult> Results => results ??= new List<SegmentResult>();
    }
}

namespace Cognex.Vision.ViDiEL.Implementation
{
    public class ClassifyResult
    {
        public List<ClassifyClassResult> ClassResults { get; } = new List<ClassifyClassResult>();
    }
}
