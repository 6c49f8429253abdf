// Stand-in for the ViDi2 runtime's tools and the views they produce, written from the product's
// callers in 012 (ViDiTool reads red, green and blue views; ViDiJobConfiguration tells tools apart by
// IRedTool, IGreenTool and ToolType). The tools are plain: each computes its view from the image
// statistics described in ImageStats, so a result follows from the image and the workspace alone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ViDi2.Runtime;

namespace ViDi2.Runtime.Local
{
    internal abstract class Tool : ITool
    {
        public string Name { get; set; }
        public ToolType Type { get; set; }
        public IList<ITool> Children { get; } = new List<ITool>();

        public abstract IView Run(ImageStats s, IMarking parent);

        public static ITool Parse(XElement e)
        {
            string name = (string)e.Attribute("name") ?? throw new RuntimeException("a tool needs a name");
            Tool tool = (string)e.Attribute("type") switch
            {
                "Red" => new RedTool { Threshold = (double?)e.Attribute("threshold") ?? 0.5 },
                "Green" => new GreenTool { TagNames = ((string)e.Attribute("tags") ?? "Dark,Bright").Split(',') },
                "Blue" => new BlueTool { Type = ToolType.Blue, Model = (string)e.Attribute("model") ?? name },
                "BlueRead" => new BlueTool { Type = ToolType.BlueRead, Model = (string)e.Attribute("text") ?? name },
                var t => throw new RuntimeException($"tool [{name}] has an unknown type [{t}]")
            };
            tool.Name = name;
            foreach (var child in e.Elements("tool"))
                tool.Children.Add(Parse(child));
            return tool;
        }

        public static IEnumerable<ITool> Flatten(ITool tool) => new[] { tool }.Concat(tool.Children.SelectMany(Flatten));
    }

    /// <summary>
    /// Analyze: the score is the mean grey level, bad at or above the threshold; the bright pixels
    /// form one region.
    /// </summary>
    internal class RedTool : Tool, IRedTool
    {
        public RedTool() { Type = ToolType.Red; }
        public double Threshold { get; set; }

        public override IView Run(ImageStats s, IMarking parent)
        {
            var view = new RedView(s, parent) { Score = s.Mean, Threshold = new Interval(Threshold, Threshold) };
            if (s.Bright > 0)
            {
                double x0 = s.MinX, y0 = s.MinY, x1 = s.MaxX + 1, y1 = s.MaxY + 1;
                view.Regions.Add(new Region
                {
                    Name = "Defect",
                    Score = s.BrightMean,
                    Center = new Point(s.CenterX, s.CenterY),
                    Area = s.Bright,
                    Perimeter = 2 * (s.BoxWidth + s.BoxHeight),
                    Outer = new List<Point> { new Point(x0, y0), new Point(x1, y0), new Point(x1, y1), new Point(x0, y1) }
                });
            }
            return view;
        }
    }

    /// <summary>
    /// Classify: n tags split the grey range into n equal bins, dark to bright; a tag scores
    /// 1 - |mean - its bin centre|, so the best tag is the bin holding the mean grey level.
    /// </summary>
    internal class GreenTool : Tool, IGreenTool
    {
        private static readonly string[] Colors = { "#00FF00", "#FF0000", "#0000FF", "#FFFF00" };
        public GreenTool() { Type = ToolType.Green; }
        public string[] TagNames { get; set; }

        public override IView Run(ImageStats s, IMarking parent)
        {
            var view = new GreenView(s, parent);
            int n = TagNames.Length;
            foreach (var tag in TagNames.Select((t, j) => new Tag { Name = t, Color = Colors[j % Colors.Length], Score = 1 - Math.Abs(s.Mean - (j + 0.5) / n) }).OrderByDescending(t => t.Score))
                view.Tags.Add(tag);
            return view;
        }
    }

    /// <summary>
    /// Locate (Blue) finds one feature named after its model at the centroid of the bright pixels,
    /// sized by their bounding box; Read (BlueRead) lays the characters of its text side by side
    /// over that box and reads them as one string. No bright pixels: no features, no matches.
    /// </summary>
    internal class BlueTool : Tool
    {
        public string Model { get; set; }

        public override IView Run(ImageStats s, IMarking parent)
        {
            var view = new BlueView(s, parent);
            if (s.Bright == 0)
                return view;
            double score = s.Bright / (s.BoxWidth * s.BoxHeight);
            if (Type == ToolType.Blue)
            {
                var f = new Feature { Name = Model, Position = new Point(s.CenterX, s.CenterY), Size = new Size(s.BoxWidth, s.BoxHeight), Score = score };
                view.Features.Add(f);
                view.Matches.Add(new NodeMatch { ModelName = Model, Score = score, Pose = Matrix.Translation(s.CenterX, s.CenterY), Features = { f } });
                return view;
            }
            double w = s.BoxWidth / Model.Length;
            for (int i = 0; i < Model.Length; i++)
                view.Features.Add(new Feature { Name = Model[i].ToString(), Position = new Point(s.MinX + (i + 0.5) * w, s.CenterY), Size = new Size(w, s.BoxHeight), Score = score });
            view.Matches.Add(new ReadMatch { ModelName = Name, PrettifiedString = Model });
            return view;
        }
    }

    internal class View : IView
    {
        public View(ImageStats s, IMarking parent) { Size = new Size(s.Width, s.Height); Parent = parent; }
        public IMarking Parent { get; }
        public Matrix Pose { get; } = new Matrix();
        public Size Size { get; }
    }

    internal class RedView : View, IRedView
    {
        public RedView(ImageStats s, IMarking parent) : base(s, parent) { }
        public double Score { get; set; }
        public Interval Threshold { get; set; }
        public IList<IRegion> Regions { get; } = new List<IRegion>();
        public IList<IScoreMap> ScoreMaps { get; } = new List<IScoreMap>();
    }

    internal class GreenView : View, IGreenView
    {
        public GreenView(ImageStats s, IMarking parent) : base(s, parent) { }
        public ITag BestTag => Tags.FirstOrDefault();
        public IList<ITag> Tags { get; } = new List<ITag>();
    }

    internal class BlueView : View, IBlueView
    {
        public BlueView(ImageStats s, IMarking parent) : base(s, parent) { }
        public IList<IFeature> Features { get; } = new List<IFeature>();
        public IList<IMatch> Matches { get; } = new List<IMatch>();
    }

    internal class Region : IRegion
    {
        public string Name { get; set; }
        public double Score { get; set; }
        public Point Center { get; set; }
        public double Area { get; set; }
        public double Perimeter { get; set; }
        public IList<Point> Outer { get; set; }
    }

    internal class Tag : ITag
    {
        public string Name { get; set; }
        public double Score { get; set; }
        public string Color { get; set; }
    }

    internal class Feature : IFeature
    {
        public string Name { get; set; }
        public Point Position { get; set; }
        public Size Size { get; set; }
        public double Score { get; set; }
        public double Angle { get; set; }
    }

    internal class NodeMatch : INodeModelMatch
    {
        public string ModelName { get; set; }
        public double Score { get; set; }
        public double Scale { get; set; } = 1;
        public double Orientation { get; set; }
        public double AspectRatio { get; set; } = 1;
        public double Shear { get; set; }
        public Matrix Pose { get; set; }
        public IList<IFeature> Features { get; } = new List<IFeature>();
    }

    internal class ReadMatch : IReadModelMatch
    {
        public string ModelName { get; set; }
        public string PrettifiedString { get; set; }
    }
}
