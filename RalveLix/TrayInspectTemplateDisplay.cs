/*
 * Builds the settings screen for a tray-inspection job by adding banners and tool panels to
 * InspectionSettingsDisplay.ToolSettingsGroup in one fixed top-to-bottom order, so the order of
 * calls is the order on screen. The sections cover pre-processing, tray definitions, pocket
 * inspection, part-present checks and whole-tray scripts. Each tool block comes from
 * JobContainer.ToolBlocks through a TrayToolBlocks slot, and each panel collects the tools of one
 * type from that block. The pocket and part-present sections share one list of tool types through
 * AddToolsForPocketInspections. Subclasses add panels through two empty virtual hooks, and every
 * panel is refreshed when the job reports a new result.
 */
using Cognex.VisionPro.ID;
using Cognex.VisionPro.ImageProcessing;
using Cognex.VisionPro.ToolBlock;
using Cognex.VisionPro.ToolGroup;
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Cognex.VisionPro;
using Cognex.VisionPro.Blob;
using Cognex.VisionPro.Caliper;
using Cognex.VisionPro.CalibFix;
using Cognex.VisionPro.Controls;
using Cognex.VisionPro.PMAlign;
using RalveLix.Configuration;
using RalveLix.ToolSettingsContent;
using RalveLix.Utility;
using log4net;
using Cognex.VisionPro.LineMax;
using Cognex.VisionPro.ColorSegmenter;
using Cognex.VisionPro3D;
using TemplateTrayInspect;

namespace RalveLix
{
	public class TrayInspectTemplateDisplay : CommonTemplateDisplay
	{
		/// <summary>
		/// One logger for the class, named after its declaring type.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Created in InitializeComponent and disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public TrayInspectTemplateDisplay()
		{
			InitializeComponent();
		}

		protected override void LoadToolSettings()
		{
			try
			{
				// A camera of another type makes this cast throw, which jumps to the catch below.
				CameraConfig camera = (CameraConfig)JobContainer.Camera;

				bool is3D = JobContainer.JobConfiguration.IsJob3D;
				// The cast needs a TrayInspectJobConfiguration; any other type throws, and the
				// catch logs it, leaving only the panels already added.
				TrayInspectJobConfiguration jobConfig = (TrayInspectJobConfiguration)JobContainer.JobConfiguration;

				// Removing before adding keeps one subscription if this method runs again on the
				// same configuration, so a result does not trigger RefreshPanels twice; removing
				// an absent handler does nothing in C#.
				jobConfig.JobResultUpdated -= JobConfig_JobResultUpdated;
				jobConfig.JobResultUpdated += JobConfig_JobResultUpdated;

				InspectionSettingsDisplay.ToolSettingsGroup.Add(new ToolSettingBanner { Title = "IMAGE PROCESSING" });

				// Sections read fixed slots: 0 here, 1 for the trays, 2 for pocket inspection, 3 for
				// part present.
				// Their order sets the order of panels on screen.
				CogToolBlock preProcessingToolBlock = JobContainer.ToolBlocks[TrayToolBlocks.PreProcessing];

				// The tool block editor panel is added before the tool panels so it sits at the
				// top of its section.
				AddToolBlockSettingPanel(preProcessingToolBlock, JobContainer, "Edit PreProcessing", null, false, false, false);
			
				AddCalibratePanel(JobContainer.JobConfiguration, preProcessingToolBlock, "Image ");

				// The returned panel is checked for null before use, so image selection is set
				// only when a panel was created.
				ToolSettingPanel iptSettingPanel = AddToolSettingPanel<CogIPOneImageTool>(preProcessingToolBlock, "Image Filtering");
				if (iptSettingPanel != null)
					iptSettingPanel.EnableImageSelection = true;

				AddToolSettingPanel<CogImageConvertTool>(preProcessingToolBlock, "Image Conversion");
				// The prefix keeps panels with the same title apart between sections; in
				// AddCustomToolSettingPanel it joins the title to form the visibility key, as in
				// "Image Fixturing_Visible".
				AddToolSettingPanel<CogFixtureTool>(preProcessingToolBlock, "Fixturing", "Image "); 

				AddToolSettingPanel<CogPMAlignTool>(preProcessingToolBlock, "Pattern Tools", "Image ");
				// With defaultVisible false, this panel stays hidden unless the job setting turns
				// it on.
				AddToolSettingPanel<CogHistogramTool>(preProcessingToolBlock, "Histogram Tools", "Image ", defaultVisible: false);
				AddToolSettingPanel<CogBlobTool>(preProcessingToolBlock, "Blob Tools", "Image ", defaultVisible: false);
				AddToolSettingPanel<CogCaliperTool>(preProcessingToolBlock, "Measure Tools", "Image ", defaultVisible: false); 
				AddToolSettingPanel<CogLineMaxTool>(preProcessingToolBlock, "LineMax Tools", "Image ");
				AddToolSettingPanel<CogFindLineTool>(preProcessingToolBlock, "Find Line Tools", "Image ");
				AddToolSettingPanel<CogFindCircleTool>(preProcessingToolBlock, "Find Circle Tools", "Image ");
				AddToolSettingPanel<CogFindEllipseTool>(preProcessingToolBlock, "Find Ellipse Tools", "Image ");
				AddToolSettingPanel<CogIDTool>(preProcessingToolBlock, "Codes", "Image ");
				AddToolSettingPanel<CogColorSegmenterTool>(preProcessingToolBlock, "Color Segmenters", "Image "); 

				AddToolSettingPanel<Geometry2DTool>(preProcessingToolBlock, "2D Geometry", "Image "); 
				AddToolSettingPanel<CrossSectionTool>(preProcessingToolBlock, "Cross Section", "Image "); 
				AddToolSettingPanel<ResultSorterTool>(preProcessingToolBlock, "Result Sorter", "Image ", defaultVisible: false); 

				// 3D tool panels are offered only for 3D jobs.
				if (is3D)
				{
					AddToolSettingPanel<PlaneFixture3DTool>(preProcessingToolBlock, "3D View Plane", "Image ");
					AddToolSettingPanel<Fixture3DTool>(preProcessingToolBlock, "3D Fixturing", "Image "); 
					AddToolSettingPanel<Cog3DPatMaxTool>(preProcessingToolBlock, "3D Patterns", "Image ");
					AddToolSettingPanel<Cog3DRangeImagePlaneEstimatorTool>(preProcessingToolBlock, "3D Planes", "Image ");
					AddToolSettingPanel<Cog3DVisionDataRerenderTool>(preProcessingToolBlock, "3D Rerendering", "Image ");
					AddToolSettingPanel<Geometry3DTool>(preProcessingToolBlock, "3D Geometry", "Image ");
					AddToolSettingPanel<RangeImageSliceTool>(preProcessingToolBlock, "3D Slice", "Image ");
				}

				// The hook runs before "Custom Toolblocks" so that panel stays last in the
				// section.
				LoadExtraToolSettingsForPreProcessing(preProcessingToolBlock, "Image ");

				AddToolSettingPanel<CogToolBlock>(preProcessingToolBlock, "Custom Toolblocks", "Image ");

				AddScriptSettingPanel(jobConfig.PreProcessingScripts, "Scripting", "Image ");

				InspectionSettingsDisplay.ToolSettingsGroup.Add(new ToolSettingBanner { Title = "TRAY DEFINITIONS" });

                // With an empty prefix the visibility key is "Trays_Visible"; several tools per
                // panel and creating new ones are allowed, the panel starts collapsed, and image
                // selection is off.
                AddCustomToolSettingPanel<TrayTool, TraySettingPanel>(JobContainer.ToolBlocks[TrayToolBlocks.TrayDefinitions], JobContainer, "Trays", string.Empty, false, true, true, true, true, false);

                InspectionSettingsDisplay.ToolSettingsGroup.Add(new ToolSettingBanner { Title = "INSPECTION OF POCKET" });
                
                CogToolBlock pocketInspectionToolBlock = JobContainer.ToolBlocks[TrayToolBlocks.PocketInspection];

                AddToolBlockSettingPanel(pocketInspectionToolBlock, JobContainer, "Edit Inspect ToolBlock", null, false, false, false);

                // The pocket and part-present sections share one tool list and differ only in
                // their block and the prefix that keeps their visibility keys apart.
                AddToolsForPocketInspections(pocketInspectionToolBlock, is3D, "Inspect ");

                AddScriptSettingPanel(jobConfig.InspectScripts, "Scripting", "Inspect ");

                InspectionSettingsDisplay.ToolSettingsGroup.Add(new ToolSettingBanner { Title = "CHECK FOR PART PRESENT" });

                CogToolBlock partPresentToolBlock = JobContainer.ToolBlocks[TrayToolBlocks.PartPresentCheck];

                AddToolBlockSettingPanel(partPresentToolBlock, JobContainer, "Edit Part Present ToolBlock", null, false, false, false);

                AddToolsForPocketInspections(partPresentToolBlock, is3D, "Part Present ");

                AddScriptSettingPanel(jobConfig.PartPresentScripts, "Scripting", "Part Present ");

                // This banner is the last entry the method adds.
                InspectionSettingsDisplay.ToolSettingsGroup.Add(new ToolSettingBanner { Title = "SCRIPTS FOR WHOLE TRAY" });
   
			}
			catch (Exception exc)
			{
				// A failure part way through is logged with the job name, and panels added before
				// it stay on screen.
				Log.Error($"Unable to load tool settings for job [{JobContainer.JobConfiguration.JobNameAnnotated}]", exc);
			}
		}

		/// <summary>
		/// Empty by default; overrides add panels to the pre-processing section.
		/// </summary>
		protected virtual void LoadExtraToolSettingsForPreProcessing(CogToolBlock toolBlock, string visiblePrefix)
		{
		}

		/// <summary>
		/// Empty by default; overrides add panels to both the pocket and part-present sections.
		/// </summary>
		protected virtual void LoadExtraToolSettingsForPocketInspections(CogToolBlock toolBlock, string visiblePrefix)
		{
		}

		/// <summary>
		/// Each job result update refreshes every panel in the group.
		/// </summary>
		private void JobConfig_JobResultUpdated(object sender, EventArgs e)
		{
			InspectionSettingsDisplay.ToolSettingsGroup.RefreshPanels(true);
		}

		/// <summary>
		/// Unlike the pre-processing list, this one has height and volume tools, has no result
		/// sorter and hides no panel by default.
		/// </summary>
		private void AddToolsForPocketInspections(CogToolBlock block, bool is3D, string visiblePrefix = "")
		{
			AddToolSettingPanel<CogIPOneImageTool>(block, "Image Filtering", visiblePrefix);
			AddToolSettingPanel<CogImageConvertTool>(block, "Image Conversion", visiblePrefix);
			AddToolSettingPanel<CogFixtureTool>(block, "Fixturing", visiblePrefix);

			AddToolSettingPanel<CogPMAlignTool>(block, "Pattern Tools", visiblePrefix);
			AddToolSettingPanel<CogHistogramTool>(block, "Histogram Tools", visiblePrefix);
			AddToolSettingPanel<CogBlobTool>(block, "Blob Tools", visiblePrefix);
			AddToolSettingPanel<CogCaliperTool>(block, "Measure Tools", visiblePrefix);
			AddToolSettingPanel<CogLineMaxTool>(block, "LineMax Tools", visiblePrefix);
			AddToolSettingPanel<CogFindLineTool>(block, "Find Line Tools", visiblePrefix);
			AddToolSettingPanel<CogFindCircleTool>(block, "Find Circle Tools", visiblePrefix);
			AddToolSettingPanel<CogFindEllipseTool>(block, "Find Ellipse Tools", visiblePrefix);
			AddToolSettingPanel<CogIDTool>(block, "Codes", visiblePrefix);
			AddToolSettingPanel<CogColorSegmenterTool>(block, "Color Segmenters", visiblePrefix);

			AddToolSettingPanel<Geometry2DTool>(block, "2D Geometry", visiblePrefix);
			AddToolSettingPanel<CrossSectionTool>(block, "Cross Section", visiblePrefix);

			if (is3D)
			{
				AddToolSettingPanel<PlaneFixture3DTool>(block, "3D View Plane", visiblePrefix);
				AddToolSettingPanel<Fixture3DTool>(block, "3D Fixturing", visiblePrefix);
				AddToolSettingPanel<Cog3DPatMaxTool>(block, "3D Patterns", visiblePrefix);
				AddToolSettingPanel<Cog3DRangeImagePlaneEstimatorTool>(block, "3D Planes", visiblePrefix);
				AddToolSettingPanel<Cog3DRangeImageHeightCalculatorTool>(block, "3D Heights", visiblePrefix);
				AddToolSettingPanel<Cog3DRangeImageVolumeCalculatorTool>(block, "3D Volumes", visiblePrefix);
				AddToolSettingPanel<Cog3DVisionDataRerenderTool>(block, "3D Rerendering", visiblePrefix);
				AddToolSettingPanel<Geometry3DTool>(block, "3D Geometry", visiblePrefix);
				AddToolSettingPanel<RangeImageSliceTool>(block, "3D Slice", visiblePrefix);
			}

			LoadExtraToolSettingsForPocketInspections(block, visiblePrefix);

			AddToolSettingPanel<CogToolBlock>(block, "Custom Toolblocks", visiblePrefix);
		}

		/// <summary>
		/// Returns null without adding anything when onlyIfHaveTool is set and the block has no TT
		/// tool, or when the job's visibility setting is false.
		/// </summary>
		private TP AddCustomToolSettingPanel<TT, TP>(CogToolBlock toolBlock, JobContainer job, string panelTitle, string visiblePrefix = "", bool onlyIfHaveTool = false, bool defaultVisible = true, bool multiTools = false, bool allowCreateAdd = true, bool startShrunk = true, bool enableImageSelection = true)
			where TT : ICogTool
			where TP : ToolSettingPanel
		{
			// The tools are looked up here and again in the loop below.
			if (onlyIfHaveTool && VisionProToolProperties.GetToolsByType<TT>(toolBlock).FirstOrDefault() == null)
				return null;

			// The key is prefix + title + "_Visible", and defaultVisible applies when the job has
			// no such setting.
			if (!job.JobConfiguration.GetJobSetting(visiblePrefix + panelTitle + "_Visible", defaultVisible))
                return null;

			// TP must have a constructor taking (JobContainer, string, bool, bool), or this call
			// throws at run time.
			TP settingPanel = (TP)Activator.CreateInstance(typeof(TP), job, panelTitle, multiTools, allowCreateAdd);
			settingPanel.EnableImageSelection = enableImageSelection;
			settingPanel.ToolType = typeof(TT);
			settingPanel.ToolBlock = toolBlock;

			// index holds the position of the content just added, which holds when Add appends; it
			// grows only for kept tools. For tools A, B (disabled) and C: A goes in at 0 and index
			// becomes 1; B goes in at 1 and is removed at 1; C goes in at 1 and index becomes 2,
			// leaving A and C.
			int index = 0;
			foreach (TT tool in VisionProToolProperties.GetToolsByType<TT>(toolBlock))
			{
				settingPanel.Add(ToolSettingContent.CreateContent(tool, toolBlock, job), false);

				if (toolBlock.DisabledTools.Contains(tool))
					settingPanel.RemoveAt(index);
				else
					index++;
			}
			
			// startShrunk true calls Expand(false), so the panel opens collapsed.
			settingPanel.Expand(!startShrunk);

			// Appended after whatever was added last, usually the current banner.
			InspectionSettingsDisplay.ToolSettingsGroup.Add(settingPanel);
			return settingPanel;
		}

		protected override void Dispose(bool disposing)
		{
			// components is null only before InitializeComponent has run.
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		/// <summary>
		/// AutoScaleMode.Inherit makes the control follow its parent's scaling.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			AutoScaleMode = AutoScaleMode.Inherit;
		}
	}
}
