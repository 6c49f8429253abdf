/*
 * Job configuration for edge-learning jobs. Reading Licensed runs a license check against the
 * EdgeLearning unlock code, and TemplateName is fixed. Initialize runs the base setup, sets
 * JobScriptObject as the script base type and registers the classify and segment tools with the
 * property lists built by the two static generators. AddScriptIncludes adds the ViDiEL and
 * VisionInterop assemblies to job scripts.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cognex.VisionPro;
using Cognex.VisionPro.ViDiEL;
using static RalveLix.Security.Licensing;
using System.Diagnostics.CodeAnalysis;

namespace RalveLix
{
    public class EdgeLearningJobConfiguration : RalveLixJobConfiguration
    {
        /// <summary>
        /// Each read runs a fresh license check and logs the error name on failure, so repeated
        /// reads repeat both the check and the log entry. The expiration date and days remaining
        /// are discarded.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        [ExcludeFromCodeCoverage]
        public override bool Licensed
        {
            get
            {
                LicenseErrors errors = Security.Licensing.LicenseChecker<CogProductCodes>.CheckLicense(UnlockCodes.EdgeLearning, out DateTime licenseExpiration, out int daysRemaining);
                if (errors != LicenseErrors.Valid)
                {
                    Log.Error($"Edge Learning license check error: {System.Enum.GetName(typeof(LicenseErrors), errors)}");
                }
                return errors == LicenseErrors.Valid;
            }
        }

        /// <summary>
        /// Returns a constant; the setter discards assigned values.
        /// </summary>
        public override string TemplateName
        {
            get
            {
                return "EdgeLearning";
            }
            [ExcludeFromCodeCoverage]
            set { }
        }
        /// <summary>
        /// Registration uses new property lists from the generators below, with null as the third
        /// argument for both tools.
        /// </summary>
        public override bool Initialize()
        {
            bool initialized = base.Initialize();

            Scripts.ScriptObjectBaseType = typeof(JobScriptObject);

            GlobalSettings.RegisterCustomTool(typeof(CogClassifyTool),
                GenerateClassifyProperties(),
                null);

            GlobalSettings.RegisterCustomTool(typeof(CogSegmentTool),
                GenerateSegmentProperties(),
                null);
            // A failed base.Initialize() is reported after the tools are registered.
            return initialized;
        }

        /// <summary>
        /// Builds one optional SensorIn property, InputImage, that accepts grayscale, color or
        /// mixed images. Each call returns a new list.
        /// </summary>
        public static List<ToolPropertyInfo> GenerateClassifyProperties()
        {
            return new List<ToolPropertyInfo>
            {
                new ToolPropertyInfo
                {
                    // The three image-type flags are OR-ed, so any of these image kinds is
                    // accepted as input.
                    DisplayName = "InputImage",
                    Path = "InputImage",
                    Direction = ToolPropertyDirection.SensorIn,
                    Required = false,
                    ValueType = typeof(ICogImage),
                    Usage = PropertyUsage.None,
                    SupportedImageTypes = VisionProToolProperties.ImageTypes.GrayscaleOnly | VisionProToolProperties.ImageTypes.ColorOnly | VisionProToolProperties.ImageTypes.ColorAndGrayscale
                }
            };
        }

        /// <summary>
        /// Declares the same optional InputImage input as the classify tool, plus a Heatmap output.
        /// Heatmap uses direction Sensor rather than SensorIn and accepts grayscale only.
        /// </summary>
        public static List<ToolPropertyInfo> GenerateSegmentProperties()
        {
            return new List<ToolPropertyInfo>
            {
                new ToolPropertyInfo
                {
                    DisplayName = "InputImage",
                    Path = "InputImage",
                    Direction = ToolPropertyDirection.SensorIn,
                    Required = false,
                    ValueType = typeof(ICogImage),
                    Usage = PropertyUsage.None,
                    SupportedImageTypes = VisionProToolProperties.ImageTypes.GrayscaleOnly | VisionProToolProperties.ImageTypes.ColorOnly | VisionProToolProperties.ImageTypes.ColorAndGrayscale
                },
                new ToolPropertyInfo
                {
                    DisplayName = "Heatmap",
                    Path = "Results.Item[0].Heatmap",
                    Direction = ToolPropertyDirection.Sensor,
                    Required = false,
                    ValueType = typeof(ICogImage),
                    Usage = PropertyUsage.None,
                    SupportedImageTypes = VisionProToolProperties.ImageTypes.GrayscaleOnly
                }

            };
        }

        /// <summary>
        /// Base includes come first, then two entries, each pairing a namespace with its assembly
        /// file name.
        /// </summary>
        public override void AddScriptIncludes(CSharpScriptDefinition scriptDefinition)
        {
            base.AddScriptIncludes(scriptDefinition);
            scriptDefinition.AddInclude(new IncludeDefinition("Cognex.VisionPro.ViDiEL", "Cognex.VisionPro.ViDiEL.DLL"));
            scriptDefinition.AddInclude(new IncludeDefinition("Cognex.VisionPro", "Cognex.VisionPro.VisionInterop.DLL"));
        }
    }
}
