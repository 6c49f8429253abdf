/*
 * Fills the template's settings display with panels for the job's first VisionPro tool block.
 * LoadToolSettings adds them in a fixed sequence: a tool block editor, a calibration panel, an
 * image filter panel, one panel per supported 2D tool type, ten 3D tool types only for 3D jobs,
 * and last a custom tool block panel. Calibration and filter panels allow image selection only
 * when strict tool linkage is explicitly off. Any exception is logged rather than rethrown, so
 * panels added before the failure stay and the rest are not added.
 */
using Cognex.VisionPro;
using Cognex.VisionPro.Blob;
using Cognex.VisionPro.CalibFix;
using Cognex.VisionPro.Caliper;
using Cognex.VisionPro.ColorSegmenter;
using Cognex.VisionPro.ID;
using Cognex.VisionPro.ImageProcessing;
using Cognex.VisionPro.LineMax;
using Cognex.VisionPro.PMAlign;
using Cognex.VisionPro.ToolBlock;
using RalveLix.Configuration;
using log4net;
using System;
using System.Reflection;
using System.Windows.Forms;

namespace RalveLix
{
    public partial class RalveLixTemplateDisplay : CommonTemplateDisplay
    {
        /// <summary>
        /// One logger for this class, keyed by the declaring type found through reflection.
        /// </summary>
        private readonly static ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Constructor
        /// </summary>
        public RalveLixTemplateDisplay()
        {
            // Sets up the designer-created component container that Dispose later releases.
            InitializeComponent();
        }


        /// <summary>
        /// Load all tool settings panels
        /// </summary>
        protected override void LoadToolSettings()
        {
            // A single try block covers every step, so one failing call ends loading of all later
            // panels.
            try
            {
                CogToolBlock toolBlock = JobContainer.ToolBlocks[0];
                // The first tool block is renamed on every load, whatever name it had.
                toolBlock.Name = "RalveLixToolBlock";

                CameraConfig camera = JobContainer.Camera as CameraConfig;

                // Read once here; it decides below whether the 3D panels are added.
                bool jobIs3D = JobContainer.JobConfiguration.IsJob3D;

                // Do Tool Block edit
                AddToolBlockSettingPanel(toolBlock, JobContainer, "Edit ToolBlock", TbSetting_ToolBlockEdited, false, false, false);

                // Add calibration panel
                ToolSettingPanel calibratePanel = AddCalibratePanel(JobContainer.JobConfiguration, toolBlock, "");
                if (calibratePanel != null)
                {
                    // Comparing the nullable result with false means a missing container or
                    // configuration takes the else branch, so image selection is enabled only when
                    // UseStrictToolLinkage is false, not when it is true or unknown.
                    if (JobContainer?.JobConfiguration?.UseStrictToolLinkage == false)
                    {
                        calibratePanel.EnableImageSelection = true;
                    }
                    else
                    {
                        calibratePanel.EnableImageSelection = false;
                    }
                }

                // Do Filter on the primary camera only
                ToolSettingPanel filterCameraPanel = AddFilterPanel(toolBlock, "Image Filtering", FilterSetting_ToolBlockEdited);

                // Null when no filter panel was added, and then image selection is left alone;
                // otherwise the same linkage rule as the calibration panel applies.
                if (filterCameraPanel != null)
                {
                    if (JobContainer?.JobConfiguration?.UseStrictToolLinkage == false)
                    {
                        filterCameraPanel.EnableImageSelection = true;
                    }
                    else
                    {
                        filterCameraPanel.EnableImageSelection = false;
                    }
                }

                // Add Tool settings panels
                AddToolSettingPanel<CogImageConvertTool>(toolBlock, "Image Conversion");
                AddToolSettingPanel<ImageMaskTool>(toolBlock, "Image Masking", "", false, false);
                AddToolSettingPanel<CogFixtureTool>(toolBlock, "Fixturing");
                AddToolSettingPanel<CogPMAlignTool>(toolBlock, "Pattern Tools");
                AddToolSettingPanel<PointFeaturesFinderTool>(toolBlock, "Alignment Finder", "", true, false);
                AddToolSettingPanel<PoseComputeTool>(toolBlock, "Alignment Compute", "", true, false);
                AddToolSettingPanel<CogHistogramTool>(toolBlock, "Histogram Tools");
                AddToolSettingPanel<CogBlobTool>(toolBlock, "Blob Tools");
                AddToolSettingPanel<CogCaliperTool>(toolBlock, "Measure Tools");
                AddToolSettingPanel<CogLineMaxTool>(toolBlock, "LineMax Tools");
                AddToolSettingPanel<CogFindLineTool>(toolBlock, "Find Line Tools");
                AddToolSettingPanel<CogFindCircleTool>(toolBlock, "Find Circle Tools");
                AddToolSettingPanel<CogFindEllipseTool>(toolBlock, "Find Ellipses", "", false, false);
                AddToolSettingPanel<CogIDTool>(toolBlock, "Codes");
                AddToolSettingPanel<CogColorSegmenterTool>(toolBlock, "Color Segmenters");
                AddToolSettingPanel<Geometry2DTool>(toolBlock, "2D Geometry");
                AddToolSettingPanel<CrossSectionTool>(toolBlock, "Cross Section");
                AddToolSettingPanel<EiCopyRegionTool>(toolBlock, "Image Crop", "", false, false);
                AddToolSettingPanel<ParallelTool>(toolBlock, "Parallel Tool", "", false, false);
                AddToolSettingPanel<ResultSorterTool>(toolBlock, "Result Sorter", "", false, false);

                // Only for 3D jobs; a 2D job gets none of these ten panels.
                if (jobIs3D)
                {
                    AddToolSettingPanel<Fixture3DTool>(toolBlock, "3D Fixturing");
                    AddToolSettingPanel<Cognex.VisionPro3D.Cog3DPatMaxTool>(toolBlock, "3D Patterns");
                    AddToolSettingPanel<Cognex.VisionPro3D.Cog3DRangeImagePlaneEstimatorTool>(toolBlock, "3D Planes");
                    AddToolSettingPanel<Cognex.VisionPro3D.Cog3DRangeImageHeightCalculatorTool>(toolBlock, "3D Heights");
                    AddToolSettingPanel<Cognex.VisionPro3D.Cog3DRangeImageVolumeCalculatorTool>(toolBlock, "3D Volumes");
                    AddToolSettingPanel<Cognex.VisionPro3D.Cog3DVisionDataRerenderTool>(toolBlock, "3D Rerendering");
                    AddToolSettingPanel<Geometry3DTool>(toolBlock, "3D Geometry");
                    AddToolSettingPanel<PlaneFixture3DTool>(toolBlock, "3D View Plane");
                    AddToolSettingPanel<RangeImageSliceTool>(toolBlock, "3D Slice");
                    AddToolSettingPanel<PlaneFlatnessTool>(toolBlock, "3D Plane Flatness");
                }

                // Added after the 2D and 3D panels, so it is reached only if none of them threw.
                AddCustomToolBlockPanel(toolBlock, "Custom ToolBlocks");
            }
            catch(Exception ex)
            { 
                // The job's annotated name is put in the message so the failure can be tied to a
                // job; the exception is passed so its details are logged.
                Log.Error($"Unable to load ToolBlock for job [{JobContainer.JobConfiguration.JobNameAnnotated}]", ex);
            }
        }
    }
}
