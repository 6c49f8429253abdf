// Stand-in for Cognex.Vision.ViDiEL (the Edge Learning Classify and Segment tools), written from the
// product's callers in 001 (ClassifyToolResult, ClassifyToolSetting, SegmentToolResult,
// SegmentToolSetting). The learning is plain: Classify learns each class's mean grey level from its
// labelled images and predicts by nearness to it; Segment marks the pixels brighter than half scale.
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
        /// <summary>
        /// 1 - |grey level - class mean|, 0 to 1.
        /// </summary>
        public double Score { get; set; }
    }

    /// <summary>
    /// Changed reports SfClasses, SfImages, SfLabels or SfTrained (the model, so predictions
    /// change).
    /// </summary>
    [Serializable]
    public class ClassifyPattern : ChangedEventSource
    {
        public const long SfClasses = 1, SfImages = 2, SfLabels = 4, SfTrained = 16;
        private readonly List<double> images = new List<double>();
        private Dictionary<int, double> classMeans;

        public List<ClassifyClassItem> Classes { get; } = new List<ClassifyClassItem>();
        public List<ClassifyTrainItem> LabeledImages { get; } = new List<ClassifyTrainItem>();
        public ClassifyTrainResult TrainResult { get; private set; }
        public bool Trained => classMeans != null;
        /// <summary>
        /// Where the tool looks; null is the whole image.
        /// </summary>
        public Rectangle Region { get; set; }

        public void AddClass(string name)
        {
            Classes.Add(new ClassifyClassItem { Id = Classes.Count == 0 ? 0 : Classes.Max(c => c.Id) + 1, Class = name });
            OnChanged(SfClasses);
        }

        /// <summary>
        /// Keeps the image's grey level inside Region; returns the image's id.
        /// </summary>
        public int AddImage(IImage image)
        {
            images.Add(Pixels.Mean(Pixels.Grey(((CogIImage)image).Image), Region));
            OnChanged(SfImages);
            return images.Count - 1;
        }

        public void AddTrainItem(int imageId, int classId)
        {
            LabeledImages.Add(new ClassifyTrainItem { ImageId = imageId, ClassId = classId });
            OnChanged(SfLabels);
        }

        public void Train()
        {
            classMeans = LabeledImages.GroupBy(t => t.ClassId).ToDictionary(g => g.Key, g => g.Average(t => images[t.ImageId]));
            TrainResult = new ClassifyTrainResult
            {
                ModelHealth = LabeledImages.Count == 0 ? 0 : LabeledImages.Count(t => Predict(images[t.ImageId]).ClassResults[0].Class == Classes.First(c => c.Id == t.ClassId).Class) / (double)LabeledImages.Count
            };
            OnChanged(SfTrained);
        }

        /// <summary>
        /// Classifies the image inside region (null: the pattern's Region); null when not trained.
        /// </summary>
        public ClassifyResult Execute(IImage image, Rectangle region)
        {
            return Trained ? Predict(Pixels.Mean(Pixels.Grey(((CogIImage)image).Image), region ?? Region)) : null;
        }

        private ClassifyResult Predict(double grey)
        {
            var result = new ClassifyResult();
            result.ClassResults.AddRange(Classes.Where(c => classMeans.ContainsKey(c.Id))
                .Select(c => new ClassifyClassResult { Class = c.Class, Score = 1 - Math.Abs(grey - classMeans[c.Id]) })
                .OrderByDescending(r => r.Score));
            return result;
        }
    }

    /// <summary>
    /// The Classify tool: runs the pattern on an image.
    /// </summary>
    [Serializable]
    public class ClassifyTool
    {
        public ClassifyPattern Pattern { get; } = new ClassifyPattern();
        public ClassifyLastRunRecordConstants LastRunRecordEnable { get; set; } = ClassifyLastRunRecordConstants.Result;
        [field: NonSerialized]
        public ClassifyResult Result { get; private set; }

        /// <summary>
        /// Classifies the image; throws when the pattern is not trained or has no trained class.
        /// </summary>
        public void Execute(IImage image)
        {
            Result = null;
            if (!Pattern.Trained || (Result = Pattern.Execute(image, null)).ClassResults.Count == 0)
                throw new InvalidOperationException("The classify pattern is not trained");
        }
    }

    /// <summary>
    /// Segment needs no training here: it marks the pixels at or above half scale.
    /// </summary>
    [Serializable]
    public class SegmentPattern : ChangedEventSource
    {
        public bool Trained => true;
    }

    public class SegmentResult
    {
        /// <summary>
        /// 255 where a pixel inside the region was segmented, 0 elsewhere; the size of the input.
        /// </summary>
        public CogImage8Grey Heatmap { get; set; }
        internal int Area; // segmented pixels
    }

    [Serializable]
    public class SegmentTool
    {
        public SegmentPattern Pattern { get; } = new SegmentPattern();
        /// <summary>
        /// Where the tool looks; null is the whole image.
        /// </summary>
        public Shape Region { get; set; }
        public SegmentLastRunRecordConstants LastRunRecordEnable { get; set; } = SegmentLastRunRecordConstants.Heatmap;
        [field: NonSerialized]
        public List<SegmentResult> Results { get; private set; } = new List<SegmentResult>();

        public void Execute(IImage image)
        {
            var grey = Pixels.Grey(((CogIImage)image).Image);
            var (x0, y0, x1, y1) = Pixels.Bounds(grey, Region);
            var mask = new byte[image.Height, image.Width];
            var result = new SegmentResult();
            for (int y = y0; y < y1; y++)
                for (int x = x0; x < x1; x++)
                    if (grey[y, x] >= 0.5f)
                    {
                        mask[y, x] = 255;
                        result.Area++;
                    }
            result.Heatmap = Pixels.Image(mask);
            Results = new List<SegmentResult> { result };
        }
    }
}

namespace Cognex.Vision.ViDiEL.Implementation
{
    public class ClassifyResult
    {
        /// <summary>
        /// The trained classes, best first.
        /// </summary>
        public List<ClassifyClassResult> ClassResults { get; } = new List<ClassifyClassResult>();
    }
}
