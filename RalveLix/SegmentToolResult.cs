/*
 * Wraps a segment tool. Process passes when the tool ran and was accepted, may draw the search
 * region and, when the tool is trained and the heatmap flag is set, adds a mask graphic built from
 * the last-run heatmap. AdjustGraphics removes graphics tied to the tool and rebuilds that mask
 * for another image name. CreateMaskGraphic returns the record's own mask for the tool's own
 * image. For other images it copies the heatmap, crops it to the region's bounding rectangle and
 * rebuilds a mask at that offset with the same color and transparency maps.
 */
using Cognex.Vision.ViDiEL;
using Cognex.VisionPro;
using Cognex.VisionPro.ViDiEL;
using RalveLix.Database;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace RalveLix
{
    public class SegmentToolResult : ToolResult
    {
        /// <summary>
        /// Read-only, and it casts Tool directly, so a non-null Tool that is not a CogSegmentTool
        /// throws.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public ICogImage InputImage
        {
            get
            {
                if (Tool != null)
                {
                    return ((CogSegmentTool)Tool).InputImage;
                }
                return null;
            }
        }

        /// <summary>
        /// Uses the affine region stored on the tool's interop object itself, not on its pattern.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public CogRectangleAffine Region
        {
            get
            {
                CogSegmentTool tool = (Tool as CogSegmentTool);
                if (tool != null)
                {
                    return CogCoreConverters.MakeCogRectangleAffine((Cognex.Vision.RectangleAffine)tool.VisionInteropTool.Region);
                }
                return null;
            }
            set
            {
                CogSegmentTool tool = (Tool as CogSegmentTool);
                if (tool != null)
                {
                    tool.VisionInteropTool.Region = CogCoreConverters.MakeRectangleAffine(value);
                }
            }
        }

        /// <summary>
        /// Process and AdjustGraphics build a heatmap mask only when this is true.
        /// </summary>
        public bool Trained
        {
            get
            {
                return Tool != null && ((CogSegmentTool)Tool).VisionInteropTool.Pattern != null && ((CogSegmentTool)Tool).VisionInteropTool.Pattern.Trained;
            }
        }

        /// <summary>
        /// Stored per tool and parent under "ShowSearchRegion", defaulting to false. Without a
        /// tool, writes are discarded.
        /// </summary>
        public bool ShowSearchRegion
        {
            get
            {
                return Tool != null && m_config.GetToolBoundSetting<bool>(Tool, Parent, "ShowSearchRegion", false);
            }
            set
            {
                if (Tool != null)
                {
                    m_config.SetToolBoundSetting(Tool, Parent, "ShowSearchRegion", value);
                }
            }
        }

        /// <summary>
        /// Kept as the Heatmap bit of LastRunRecordEnable. Setting or clearing it leaves other
        /// record flags unchanged.
        /// </summary>
        public bool ShowHeatmap
        {
            get
            {
                CogSegmentTool tool = (Tool as CogSegmentTool);
                return tool != null && (tool.VisionInteropTool.LastRunRecordEnable & SegmentLastRunRecordConstants.Heatmap) != 0;
            }
            set
            {
                CogSegmentTool tool = (Tool as CogSegmentTool);
                if (tool != null)
                {
                    if (value)
                    {
                        tool.VisionInteropTool.LastRunRecordEnable |= SegmentLastRunRecordConstants.Heatmap;
                    }
                    else
                    {
                        tool.VisionInteropTool.LastRunRecordEnable &= ~SegmentLastRunRecordConstants.Heatmap;
                    }
                }
            }
        }

        public SegmentToolResult()
        {
        }

        /// <summary>
        /// Records CogSegmentTool as the expected tool type after passing the four values to the
        /// base.
        /// </summary>
        public SegmentToolResult(string name, string parentName, bool passed, int number) : base(name, parentName, passed, number)
        {
            m_toolType = typeof(CogSegmentTool);
        }

        /// <summary>
        /// Reads the mask from a freshly created last-run record and gives null when the foreground
        /// overlay sub-record is absent, in which case callers add no graphic.
        /// </summary>
        private CogMaskGraphic CreateMaskGraphic(object tool, JobResult jobResult, string imageName)
        {
            CogSegmentTool cogTool = (CogSegmentTool)Tool;

            // Turns on the InputImageWithHeatmap flag before creating the record, so the overlay
            // sub-records can be present. The flag stays set after this method returns.
            cogTool.VisionInteropTool.LastRunRecordEnable |= SegmentLastRunRecordConstants.InputImageWithHeatmap;
            ICogRecord lastRecord = cogTool.CreateLastRunRecord();

            CogMaskGraphic mask = null;
            if (lastRecord.SubRecords.ContainsKey("InputImageWithHeatmap_Foreground"))
            {
                ICogImage heatmap = (ICogImage)lastRecord.SubRecords["Heatmap_Foreground"].Content;
                // The first sub-record of the overlay is taken as the mask graphic.
                mask = (CogMaskGraphic)lastRecord.SubRecords["InputImageWithHeatmap_Foreground"].SubRecords[0].Content;

                // With no region on the tool, the full record mask is returned without cropping.
                if (cogTool.VisionInteropTool.Region != null)
                {
                    // When the image being shown carries this tool's short name, the record's mask
                    // is returned unchanged; cropping is done only for other images.
                    if (imageName == VisionProToolProperties.GetShortToolName(cogTool))
                    {
                        return mask;
                    }

                    // Both transforms map from each image's selected space to its "#" space. They
                    // are used to move the region between the input and the heatmap.
                    CogTransform2DLinear inputTransform = (CogTransform2DLinear)InputImage.GetTransform("#", InputImage.SelectedSpaceName);
                    CogTransform2DLinear heatmapTransform = (CogTransform2DLinear)heatmap.GetTransform("#", heatmap.SelectedSpaceName);

                    // Creates a blank 8-bit image with the input's size. Giving it the heatmap's
                    // coordinate space tree makes the copied pixels keep the heatmap's spaces.
                    CogImage8Grey copiedImage = new CogImage8Grey(InputImage.Width, InputImage.Height);
                    copiedImage.CoordinateSpaceTree = heatmap.CoordinateSpaceTree;

                    // No region is given, so the heatmap is copied into copiedImage. The out
                    // values are discarded.
                    new Cognex.VisionPro.ImageProcessing.CogCopyRegion().Execute(heatmap, null,
                        copiedImage, out bool _, out bool _, out ICogRegion _);


                    // Maps the affine region into "#" and takes its axis-aligned enclosing
                    // rectangle. A rectangle rotated by 45 degrees, for example, yields a larger
                    // square that covers it.
                    CogRectangle boundingRect = ((CogRectangleAffine)Region.Map(inputTransform, CogCopyShapeConstants.All)).EnclosingRectangle(CogCopyShapeConstants.All);
                    // Maps the bounding rectangle back to the input's selected space and then
                    // through the heatmap transform, giving the area of the heatmap copy to crop.
                    CogRectangleAffine copyRegion = (CogRectangleAffine)((CogRectangleAffine)boundingRect.Map(inputTransform.InvertBase(), CogCopyShapeConstants.All)).Map(
                        heatmapTransform, CogCopyShapeConstants.All);
                    copyRegion.SelectedSpaceName = "@";

                    // Resamples copiedImage inside copyRegion into a cropped grey image, which is
                    // then given the input's selected space name.
                    CogImage8Grey croppedImage = (CogImage8Grey)new Cognex.VisionPro.ImageProcessing.CogAffineTransform().Execute(copiedImage,
                        copyRegion, out ICogImage _);
                    croppedImage.SelectedSpaceName = InputImage.SelectedSpaceName;

                    CogMaskGraphic croppedMask = new CogMaskGraphic();
                    croppedMask.Image = croppedImage;

                    // Pixel value 0 gets no color and full transparency, so the background of the
                    // crop never shows.
                    croppedMask.Color = CogColorConstants.None;
                    croppedMask.SetColorMap(0, CogColorConstants.None);
                    croppedMask.SetTransparencyMap(0, CogMaskGraphicTransparencyConstants.Full);

                    // Copies the color and transparency entries for values 1 through 254 from the
                    // record mask. The byte counter stops before 255, so that entry keeps the new
                    // graphic's default.
                    for (byte i = 1; i < 255; i++)
                    {
                        croppedMask.SetColorMap(i, mask.GetColorMap(i));
                        croppedMask.SetTransparencyMap(i, mask.GetTransparencyMap(i));
                    }

                    // Rounded bounding-rectangle corner; for example, X = 12.6 gives an offset of
                    // 13.
                    croppedMask.OffsetX = (int)Math.Round(boundingRect.X);
                    croppedMask.OffsetY = (int)Math.Round(boundingRect.Y);

                    return croppedMask;
                }
            }
            // Here mask is either null or the uncropped record mask.
            return mask;
        }

        /// <summary>
        /// Passed is reset first and is set again only when the tool ran, so an unrun tool always
        /// fails.
        /// </summary>
        public override void Process(object tool, ICogTool parent, CommonJobConfiguration config, JobResult jobResult, string groupName = null)
        {
            base.Process(tool, parent, config, jobResult, groupName);

            Passed = false;

            if (ToolRan)
            {
                CogSegmentTool cogTool = Tool as CogSegmentTool;
                if (cogTool != null)
                {
                    // Pass or fail is the tool's own accept status; there is no class list like
                    // the one in classify results.
                    Passed = cogTool.RunStatus.Result == CogToolResultConstants.Accept;
                    if (ShowSearchRegion)
                    {
                        config?.DrawSearchRegion(Tool, Region, jobResult, Passed, InputImage, CogColorConstants.Cyan);
                    }

                    if (Trained && ShowHeatmap)
                    {
                        // The mask is built for the configuration's currently selected image name.
                        CogMaskGraphic mask = CreateMaskGraphic(tool, jobResult, config.SelectedImageName);

                        if (mask != null)
                        {
                            jobResult?.AddStaticGraphic(mask, "Segment", Passed ? GraphicType.Accept : GraphicType.Reject, false, tool);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always sets modifiedGroup to "Segment" and returns true. Graphics tied to this tool are
        /// removed even when no new mask is added, so an unrun or untrained tool ends with none.
        /// </summary>
        public override bool AdjustGraphics(object tool, JobResult jobResult, string imageName, ref string modifiedGroup)
        {
            modifiedGroup = "Segment";
            jobResult.GraphicCollections.RemoveAll(g => g.Tool == tool);
            if (ToolRan && Tool is CogSegmentTool cogTool)
            {
                if (Trained && ShowHeatmap)
                {
                    // Unlike Process, this uses the imageName passed in, so the mask is cropped or
                    // not according to that image.
                    CogMaskGraphic mask = CreateMaskGraphic(tool, jobResult, imageName);

                    if (mask != null)
                    {
                        jobResult?.AddStaticGraphic(mask, "Segment", Passed ? GraphicType.Accept : GraphicType.Reject, false, tool);
                    }
                }
            }
            return true;
        }
    }
}
