using Cognex.VisionPro;
using Cognex.VisionPro.ToolBlock;
using Cognex.VisionPro.ToolGroup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RalveLix
{
    public enum ToolPropertyDirection
    {
        Input,
        Output,
        /// <summary>
        /// An input taken from the camera (the acquired image).
        /// </summary>
        SensorIn,
        /// <summary>
        /// An output shown with the camera's images.
        /// </summary>
        Sensor
    }

    /// <summary>
    /// What a tool property is used for, as the settings screens offer it.
    /// </summary>
    [Flags]
    public enum PropertyUsage
    {
        None = 0,
        General = 1 << 0,
        Image = 1 << 1,
        Region = 1 << 2,
        Position = 1 << 3,
        X = 1 << 4,
        Y = 1 << 5,
        Angle = 1 << 6,
        Offset = 1 << 7,
        Info = 1 << 8,
        Parameter = 1 << 9,
        Result = 1 << 10,
        Result2 = 1 << 11,
        Result3 = 1 << 12,
        Result4 = 1 << 13,
        ComplexType = 1 << 14,
        Other = 1 << 15,
        CogImage8Grey = 1 << 16,
        MenuAdvanced = 1 << 17,
        CanBeExpression = 1 << 18,
        StringPath = 1 << 19,
        LocationArray = 1 << 20
    }

    /// <summary>
    /// One input or output of a tool: its path from the tool (ScriptPath as a job script writes it), its direction,
    /// type and usage. Paths may hold "[@]" (a key of Index0KeysPath), "[^]" (0 to Index0CountPath - 1) and "[&amp;]"
    /// (0 to Index1CountPath - 1). It is also the attribute that declares one on a tool's property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class ToolPropertyInfo : Attribute
    {
        public string DisplayName { get; set; }
        public string Path { get; set; }
        public string ScriptPath { get; set; }
        public ToolPropertyDirection Direction { get; set; }
        public bool Required { get; set; }
        public Type ValueType { get; set; }
        public PropertyUsage Usage { get; set; }
        public VisionProToolProperties.ImageTypes SupportedImageTypes { get; set; }
        public string Index0KeysPath { get; set; }
        public string Index0CountPath { get; set; }
        public string Index1CountPath { get; set; }
        /// <summary>
        /// The output is offered only while it holds a value.
        /// </summary>
        public bool OnlyNonNull { get; set; }
    }

    /// <summary>
    /// The inputs and outputs of tools: registered for a tool type (GlobalSettings.RegisterCustomTool), else declared
    /// by its properties' ToolPropertyInfo attributes, else (a VisionPro tool) its InputImage.
    /// </summary>
    public class ToolPropertyTable : Dictionary<Type, List<ToolPropertyInfo>>
    {
        public new List<ToolPropertyInfo> this[Type toolType]
        {
            get
            {
                if (TryGetValue(toolType, out var registered))
                {
                    return registered;
                }
                var declared = toolType.GetToolProperties().ToList();
                if (declared.Count == 0 && toolType.GetProperty("InputImage")?.PropertyType == typeof(ICogImage))
                {
                    declared.Add(new ToolPropertyInfo { DisplayName = "InputImage", Path = "InputImage", Direction = ToolPropertyDirection.Input, Required = true, ValueType = typeof(ICogImage), Usage = PropertyUsage.Image });
                }
                return declared;
            }
            set => base[toolType] = value;
        }
    }

    public static class VisionProToolProperties
    {
        /// <summary>
        /// Image types a tool input supports. The templates name them in several ways.
        /// </summary>
        [Flags]
        public enum ImageTypes
        {
            None = 0,
            Grey = 1,
            Color = 2,
            GrayscaleOnly = Grey,
            GrayscaleImage = Grey,
            ColorOnly = Color,
            ColorAndGrayscale = Grey | Color,
            MonoOrColorImages = Grey | Color,
            Monochrome8 = Grey,
            Float = 1 << 2,
            UInt16 = 1 << 3
        }

        /// <summary>
        /// ON: an image goes only to a tool input that supports its type.
        /// </summary>
        public enum FilterConnectionMode
        {
            OFF,
            ON
        }

        public static ToolPropertyTable ToolProperties { get; } = new ToolPropertyTable();

        /// <summary>
        /// True when an input of the given supported types (None: any) takes the image.
        /// </summary>
        public static bool Supports(ImageTypes supported, ICogImage image) =>
            supported == ImageTypes.None || (image is ICogImage24PlanarColorData ? supported.HasFlag(ImageTypes.Color) : image is ICogImage8GreyData && supported.HasFlag(ImageTypes.Grey));

        /// <summary>
        /// Gives a tool block (with recursive also the blocks it holds) the image input terminal that links the job's
        /// image to its tools.
        /// </summary>
        public static void UpdateLinks(CogToolBlock toolBlock, bool recursive = false)
        {
            foreach (var inner in recursive ? toolBlock.Tools.OfType<CogToolBlock>() : Enumerable.Empty<CogToolBlock>())
            {
                UpdateLinks(inner, true);
            }
            if (!toolBlock.Inputs.Any(t => typeof(ICogImage).IsAssignableFrom(t.ValueType)))
            {
                toolBlock.Inputs.Add(new CogToolBlockTerminal("InputImage", typeof(ICogImage)));
            }
        }

        /// <summary>
        /// A pre-processing block takes the job's image: it gets the image input terminal.
        /// </summary>
        public static void ValidatePreProcessingToolBlock(CogToolBlock toolBlock) => UpdateLinks(toolBlock);

        /// <summary>
        /// A new shape of the kind chosen in an edit (null for a kind not offered here), in the space of the shape
        /// it replaces.
        /// </summary>
        public static ICogGraphicInteractive CreateGraphic(CogRegionEditAllowedShapeConstants shape, ICogGraphicInteractive replaced)
        {
            ICogGraphicInteractive graphic = shape switch
            {
                CogRegionEditAllowedShapeConstants.Line => new CogLineSegment { StartX = 10, StartY = 50, EndX = 110, EndY = 50 },
                CogRegionEditAllowedShapeConstants.Rectangle => new CogRectangle { X = 10, Y = 10, Width = 100, Height = 100 },
                CogRegionEditAllowedShapeConstants.Circle => new CogCircle { CenterX = 60, CenterY = 60, Radius = 50 },
                _ => null
            };
            if (graphic != null)
            {
                graphic.SelectedSpaceName = replaced.SelectedSpaceName;
            }
            return graphic;
        }

        /// <summary>
        /// The tools of type T in a tool group, and with recursive in the groups it holds.
        /// </summary>
        public static IEnumerable<T> GetToolsByType<T>(CogToolGroup toolGroup) => GetToolsByType<T>(toolGroup, false);

        public static IEnumerable<T> GetToolsByType<T>(CogToolGroup toolGroup, bool recursive) =>
            toolGroup.Tools.OfType<T>().Concat(recursive ? toolGroup.Tools.OfType<CogToolGroup>().SelectMany(g => GetToolsByType<T>(g, true)) : Enumerable.Empty<T>());

        /// <summary>
        /// The inputs and outputs a tool type declares with ToolPropertyInfo attributes on its properties.
        /// </summary>
        public static IEnumerable<ToolPropertyInfo> GetToolProperties(this Type toolType) =>
            toolType.GetProperties().SelectMany(p => p.GetCustomAttributes<ToolPropertyInfo>());

        /// <summary>
        /// The first member of a property path: "BlueToolResults" of "BlueToolResults.Item[@].Matches".
        /// </summary>
        public static string GetRootPropertyName(string path) => path?.Split('.', '[')[0];

        /// <summary>
        /// A tool's own name, which also names the images it makes in a job result.
        /// </summary>
        public static string GetShortToolName(ICogTool tool) => tool.Name;

        /// <summary>
        /// Makes an image a tool made a job image: its selected space is its pixel space, as for an acquired image.
        /// </summary>
        public static void CreatePixelSpace(ICogImage image) => image.SelectedSpaceName = "#";
    }

    public static class GlobalSettings
    {
        public const string AppName = "RalveLix";

        /// <summary>
        /// Whether the user may use the expert settings.
        /// </summary>
        public static bool EngineerLevel { get; set; }

        /// <summary>
        /// Distance between lines of text drawn in an image's corner, in pixels.
        /// </summary>
        public const int VerticalFontSpacing = 20;

        /// <summary>
        /// The tools a template adds to those of VisionPro, with the edit control each opens in (null: its own).
        /// </summary>
        public static Dictionary<Type, Type> CustomTools { get; } = new Dictionary<Type, Type>();

        /// <summary>
        /// Adds a tool to CustomTools; properties, when given, are its inputs and outputs (see ToolPropertyTable).
        /// </summary>
        public static void RegisterCustomTool(Type toolType, List<ToolPropertyInfo> properties = null, Type editControl = null)
        {
            CustomTools[toolType] = editControl;
            if (properties != null)
            {
                VisionProToolProperties.ToolProperties[toolType] = properties;
            }
        }
    }
}
