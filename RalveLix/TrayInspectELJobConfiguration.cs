/*
 * Job configuration for the edge-learning tray-inspection template, derived from
 * TrayInspectJobConfiguration. Reading Licensed runs a license check against the EdgeLearning
 * unlock code, and TemplateName is fixed. Initialize runs the base setup, sets JobScriptObject as
 * the script base type and registers the classify and segment tools with property lists from two
 * static generators. Script definitions also include the ViDiEL and VisionInterop assemblies.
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
    public class TrayInspectELJobConfiguration : TrayInspectJobConfiguration
    {
        /// <summary>
        /// The license is checked again on every read, and failures are logged with the error's
        /// name. The expiration date and days remaining are discarded.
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
        /// Returns a constant; assignments are ignored.
        /// </summary>
        public override string TemplateName
        {
            get
            {
                return "TrayInspectEL";
            }
            [ExcludeFromCodeCoverage]
            set { }
        }

        /// <summary>
        /// The base runs first. The script type and both tool registrations follow whatever the
        /// base returned.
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
        /// Builds a new list with one optional SensorIn property for the input image. The input may
        /// be grayscale, color or both.
        /// </summary>
        public static List<ToolPropertyInfo> GenerateClassifyProperties()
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
                }
            };
        }

        /// <summary>
        /// The input property matches the classify tool. The extra Heatmap output is a
        /// grayscale-only Sensor property.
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
        /// Keeps the base includes and then adds the ViDiEL and VisionInterop assemblies, each
        /// given as a namespace and a DLL file name.
        /// </summary>
        public override void AddScriptIncludes(CSharpScriptDefinition scriptDefinition)
        {
            base.AddScriptIncludes(scriptDefinition);
            scriptDefinition.AddInclude(new IncludeDefinition("Cognex.VisionPro.ViDiEL", "Cognex.VisionPro.ViDiEL.DLL"));
            scriptDefinition.AddInclude(new IncludeDefinition("Cognex.VisionPro", "Cognex.VisionPro.VisionInterop.DLL"));
        }
    }
}
