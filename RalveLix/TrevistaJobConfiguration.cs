/*
 * Builds the job configuration for the Trevista template. Initialize runs the base initialization,
 * sets the script object base type and then registers three tool types with the global settings,
 * two of them with property lists from the static generators below. Each generator returns a new
 * list of ToolPropertyInfo entries that map a display name to a member path on the tool, a
 * direction, a value type and a usage. TrevistaViDiJobConfiguration derives from this class, and
 * its Initialize, licence check and online check run this class's versions before their own
 * checks.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml.Serialization;

using Newtonsoft.Json;

using Cognex.Vision.SmartLine;
using Cognex.VisionPro;
using Cognex.VisionPro.SmartLine;
using Cognex.VisionPro.ToolBlock;
using Cognex.VisionPro.Trevista;

namespace RalveLix
{
    /// <summary>
    /// The one-and-only sequence configuration file. Also, generally, anything in the Job's
    /// Sequence collection has a corresponding Result and, by extension, a Results Summary element.
    /// </summary>
    /// <remarks> When adding configurations or supplementary files of any sort (this class, results
    /// as a group, layout files, anything), make sure you follow the pattern where the job name
    /// is a prefix to the file name (brand_model_in0_in1_in2_name.job_file_extension).
    /// </remarks>
    public class TrevistaJobConfiguration : EdgeLearningJobConfiguration
    {
        /// <summary>
        /// Adds no condition to the base licence check, so TrevistaViDiJobConfiguration's Licensed
        /// combines ViDiTool.IsLicensed with whatever the base class decides. The ignore attributes
        /// keep this computed value out of JSON and XML output.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public override bool Licensed => base.Licensed;

        /// <summary>
        /// Fixed template name. Assigning to it has no effect, so loading a configuration cannot
        /// change it.
        /// </summary>
        public override string TemplateName
        {
            // The getter always returns the same constant, whatever a loaded configuration held.
            // The derived TrevistaViDi configuration overrides it with its own constant in the
            // same way.
            get => "Trevista";
            // The setter discards every assigned value. The attribute only removes this empty body
            // from code coverage measurement.
            [ExcludeFromCodeCoverage]
            set
            {
            }
        }

        /// <summary>
        /// The order is base initialization, then the script base type, then tool registration.
        /// Registration runs whether or not the base succeeded, so tools are registered even when
        /// false is returned. TrevistaViDiJobConfiguration calls this first and then loads its
        /// workspaces.
        /// </summary>
        public override bool Initialize()
        {
            // A failed base initialization is reported after the tools are registered.
            bool initialized = base.Initialize();
            // Set after base.Initialize, so this value replaces any script base type set there.
            Scripts.ScriptObjectBaseType = typeof(JobScriptObject);

            // EiSmartLineTool is registered with no property list, unlike the other two tools.
            GlobalSettings.RegisterCustomTool(typeof(CogSmartLineTool), GenerateSmartLineProperties());
            // Placed between the other two registrations, and the custom tool list sees this type
            // without any inputs or outputs.
            GlobalSettings.RegisterCustomTool(typeof(EiSmartLineTool));

            // GenerateTrevistaProperties builds a new list on each call, so each Initialize
            // registers fresh ToolPropertyInfo objects rather than a shared instance.
            GlobalSettings.RegisterCustomTool(typeof(CogTrevistaTool), GenerateTrevistaProperties());

            // Only the base result is returned; nothing in the registration calls above feeds into
            // it. A derived class that ANDs further checks onto this value gets false whenever the
            // base failed.
            return initialized;
        }

        /// <summary>
        /// Inputs and outputs exposed for CogSmartLineTool. Entries marked [^] share
        /// Index0CountPath "Results.Count", so their index range follows the number of results.
        /// Path uses "Results.Item[^]" while ScriptPath uses "Results[^]" for the same member; keep
        /// both in step when editing.
        /// </summary>
        public static List<ToolPropertyInfo> GenerateSmartLineProperties()
        {
            // Nine entries: one optional colour input and eight outputs. Each output path calls
            // GetLineSegment() on the result's SmartLineMaxResult, so every output reads a segment
            // obtained by that call rather than a stored value. The whole segment is tagged
            // Position and Rotation is tagged Angle. StartX, MidpointX and EndX are tagged Info,
            // while StartY, MidpointY and EndY are tagged Offset. When adding a coordinate, match
            // the existing tag pattern. Also give it the same Index0CountPath, or its index range
            // will not follow the result count.
            return new List<ToolPropertyInfo>
            {
                new ToolPropertyInfo()
                {
                    // Optional input that accepts colour images only.
                    DisplayName = "InputImage",
                    Path = "InputImage",
                    Direction = ToolPropertyDirection.Input,
                    Required = false,
                    ValueType = typeof(ICogImage),
                    Usage = PropertyUsage.General,
                    SupportedImageTypes = VisionProToolProperties.ImageTypes.Color
                },

                new ToolPropertyInfo()
                {
                    DisplayName = "FoundLineSegment[^]",
                    Path = "Results.Item[^].SmartLineMaxResult.GetLineSegment()",
                    ScriptPath = "Results[^].SmartLineMaxResult.GetLineSegment()",
                    Direction = ToolPropertyDirection.Output,
                    Required = false,
                    ValueType = typeof(CogLineSegment),
                    Usage = PropertyUsage.Position,
                    Index0CountPath = "Results.Count",
                },
                new ToolPropertyInfo()
                {
                    DisplayName = "StartX[^]",
                    Path = "Results.Item[^].SmartLineMaxResult.GetLineSegment().StartX",
                    ScriptPath = "Results[^].SmartLineMaxResult.GetLineSegment().StartX",
                    Direction = ToolPropertyDirection.Output,
                    Required = false,
                    ValueType = typeof(double),
                    Usage = PropertyUsage.Info,
                    Index0CountPath = "Results.Count",
                },
                new ToolPropertyInfo()
                {
                    DisplayName = "StartY[^]",
                    Path = "Results.Item[^].SmartLineMaxResult.GetLineSegment().StartY",
                    ScriptPath = "Results[^].SmartLineMaxResult.GetLineSegment().StartY",
                    Direction = ToolPropertyDirection.Output,
                    Required = false,
                    ValueType = typeof(double),
                    Usage = PropertyUsage.Offset,
                    Index0CountPath = "Results.Count",
                },
                new ToolPropertyInfo()
                {
                    DisplayName = "MidpointX[^]",
                    Path = "Results.Item[^].SmartLineMaxResult.GetLineSegment().MidpointX",
                    ScriptPath = "Results[^].SmartLineMaxResult.GetLineSegment().MidpointX",
                    Direction = ToolPropertyDirection.Output,
                    Required = false,
                    ValueType = typeof(double),
                    Usage = PropertyUsage.Info,
                    Index0CountPath = "Results.Count",
                },
                new ToolPropertyInfo()
                {
                    DisplayName = "MidpointY[^]",
                    Path = "Results.Item[^].SmartLineMaxResult.GetLineSegment().MidpointY",
                    ScriptPath = "Results[^].SmartLineMaxResult.GetLineSegment().MidpointY",
                    Direction = ToolPropertyDirection.Output,
                    Required = false,
                    ValueType = typeof(double),
                    Usage = PropertyUsage.Offset,
                    Index0CountPath = "Results.Count",
                },
                new ToolPropertyInfo()
                {
                    DisplayName = "EndX[^]",
                    Path = "Results.Item[^].SmartLineMaxResult.GetLineSegment().EndX",
                    ScriptPath = "Results[^].SmartLineMaxResult.GetLineSegment().EndX",
                    Direction = ToolPropertyDirection.Output,
                    Required = false,
                    ValueType = typeof(double),
                    Usage = PropertyUsage.Info,
                    Index0CountPath = "Results.Count",
                },
                new ToolPropertyInfo()
                {
                    DisplayName = "EndY[^]",
                    Path = "Results.Item[^].SmartLineMaxResult.GetLineSegment().EndY",
                    ScriptPath = "Results[^].SmartLineMaxResult.GetLineSegment().EndY",
                    Direction = ToolPropertyDirection.Output,
                    Required = false,
                    ValueType = typeof(double),
                    Usage = PropertyUsage.Offset,
                    Index0CountPath = "Results.Count",
                },
                new ToolPropertyInfo()
                {
                    DisplayName = "Rotation[^]",
                    Path = "Results.Item[^].SmartLineMaxResult.GetLineSegment().Rotation",
                    ScriptPath = "Results[^].SmartLineMaxResult.GetLineSegment().Rotation",
                    Direction = ToolPropertyDirection.Output,
                    Required = false,
                    ValueType = typeof(double),
                    Usage = PropertyUsage.Angle,
                    Index0CountPath = "Results.Count",
                },
            };
       }

        /// <summary>
        /// Inputs and outputs exposed for CogTrevistaTool. Every output is an image under Result
        /// and is marked OnlyNonNull. Outputs accept colour or grey images, while the input accepts
        /// colour only.
        /// </summary>
        public static List<ToolPropertyInfo> GenerateTrevistaProperties()
        {
            // Six entries: one input and five outputs. The output paths under Result carry no [^]
            // index and no Index0CountPath, unlike the SmartLine outputs, so each names a single
            // image rather than one per result. OnlyNonNull is set on every output and not on the
            // input.
            return new List<ToolPropertyInfo>
            {
                new ToolPropertyInfo()
                {
                    // Same display name, path, type, usage and colour-only restriction as the
                    // SmartLine input, so both tools present an identical optional image input.
                    // Its Required flag is false, so a job can leave it unconnected.
                    DisplayName = "InputImage",
                    Path = "InputImage",
                    Direction = ToolPropertyDirection.Input,
                    Required = false,
                    ValueType = typeof(ICogImage),
                    Usage = PropertyUsage.General,
                    SupportedImageTypes = VisionProToolProperties.ImageTypes.Color
                },
                new ToolPropertyInfo()
                {
                    DisplayName = "ContourImage",
                    Path = "Result.ContourImage",
                    Direction = ToolPropertyDirection.Output,
                    Required = false,
                    ValueType = typeof(ICogImage),
                    Usage = PropertyUsage.General,
                    OnlyNonNull = true,
                    SupportedImageTypes = VisionProToolProperties.ImageTypes.Color | VisionProToolProperties.ImageTypes.Grey,
                },
                new ToolPropertyInfo()
                {
                    DisplayName = "DepthImage",
                    Path = "Result.DepthImage",
                    Direction = ToolPropertyDirection.Output,
                    Required = false,
                    ValueType = typeof(ICogImage),
                    Usage = PropertyUsage.General,
                    OnlyNonNull = true,
                    SupportedImageTypes = VisionProToolProperties.ImageTypes.Color | VisionProToolProperties.ImageTypes.Grey,
                },
                new ToolPropertyInfo()
                {
                    DisplayName = "GreyscaleImage",
                    Path = "Result.GreyscaleImage",
                    Direction = ToolPropertyDirection.Output,
                    Required = false,
                    ValueType = typeof(ICogImage),
                    Usage = PropertyUsage.General,
                    OnlyNonNull = true,
                    SupportedImageTypes = VisionProToolProperties.ImageTypes.Color | VisionProToolProperties.ImageTypes.Grey,
                },
                new ToolPropertyInfo()
                {
                    DisplayName = "ShapeHorizontalImage",
                    Path = "Result.ShapeHorizontalImage",
                    Direction = ToolPropertyDirection.Output,
                    Required = false,
                    ValueType = typeof(ICogImage),
                    Usage = PropertyUsage.General,
                    OnlyNonNull = true,
                    SupportedImageTypes = VisionProToolProperties.ImageTypes.Color | VisionProToolProperties.ImageTypes.Grey,
                },
                new ToolPropertyInfo()
                {
                    DisplayName = "ShapeVerticalImage",
                    Path = "Result.ShapeVerticalImage",
                    Direction = ToolPropertyDirection.Output,
                    Required = false,
                    ValueType = typeof(ICogImage),
                    Usage = PropertyUsage.General,
                    OnlyNonNull = true,
                    SupportedImageTypes = VisionProToolProperties.ImageTypes.Color | VisionProToolProperties.ImageTypes.Grey,
                },
            };
        }
    }
}
