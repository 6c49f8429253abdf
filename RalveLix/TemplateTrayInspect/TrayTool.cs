/*
 * Configures a tray inspection tool that holds two input images, layout extents and region shapes
 * for the inspection and part-present checks, and an optional runtime collection of locations used
 * in place of the extents. Every property setter raises Changed with its own flag bit. The tool
 * subscribes to Changed on its extents and shapes, so edits inside them are reported as the tool's
 * flags. A count change in the inspection extents is copied onto part-present extents of the same
 * type. InternalRun only checks that the needed layouts exist.
 */
using Cognex.VisionPro;
using RalveLix;
using RalveLix.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using static RalveLix.VisionProToolProperties;

namespace TemplateTrayInspect
{
    public class TrayToolResult : ToolResult
    {
        public TrayToolResult()
        {
        }

        /// <summary>
        /// Ties the result to TrayTool; the parameterless constructor leaves m_toolType unset.
        /// </summary>
        public TrayToolResult(string name, string parentName, bool passed, int number) :
            base(name, parentName, passed, number)
        {
            m_toolType = typeof(TrayTool);
        }

        /// <summary>
        /// Adds nothing to the base processing.
        /// </summary>
        public override void Process(object tool, ICogTool parent, CommonJobConfiguration config, JobResult jobResult, string groupName = null)
        {
            base.Process(tool, parent, config, jobResult, groupName);
        }
    }

    [Serializable]
    public class TrayTool : EiToolBase
    {
        private const long Sf0 = 32L;
        /// <summary>
        /// Each flag is its own bit, starting at 32, so several can be ORed into one Changed mask
        /// that listeners test with a bitwise AND; SfNextSf is the next free bit.
        /// </summary>
        public const long SfInspectionInputImage = 32L;
        public const long SfPartPresentInputImage = 64L;
        public const long SfInspectionExtents = 128L;
        public const long SfInspectionRegionShape = 256L;
        public const long SfPartPresentExtents = 512L;
        public const long SfPartPresentRegionShape = 1024L;
        public const long SfRegionCount = 2048L;
        public const long SfIndependentPartPresentRegions = 4096L;
        public const long SfUseDynamicLocationArray = 8192L;
        protected const long SfNextSf = 16384L;

        public override bool CanTestRun => false;

        /// <summary>
        /// Reports every output property as valid, whatever the run state.
        /// </summary>
        public override bool IsOutputValid(ToolPropertyInfo prop) => true;

        [XmlIgnore]
        [ToolPropertyInfo(DisplayName = "InspectionInputImage", Path = "InspectionInputImage",
            Direction = ToolPropertyDirection.Input,
            ValueType = typeof(ICogImage),
            Required = true,
            Usage = PropertyUsage.None,
            SupportedImageTypes = ImageTypes.Monochrome8 | ImageTypes.Color | ImageTypes.Float | ImageTypes.UInt16)]
        public ICogImage InspectionInputImage
        {
            get => inspectionInputImage_;
            set
            {
                inspectionInputImage_ = value;
                OnChanged(SfInspectionInputImage);
            }
        }

        /// <summary>
        /// Tagged so that VisionPro serialization treats the image as an input image, governed by
        /// the InputImages option.
        /// </summary>
        [CogSerializationOptions(CogSerializationOptionsConstants.InputImages)]
        private ICogImage inspectionInputImage_;

        [XmlIgnore]
        [ToolPropertyInfo(DisplayName = "PartPresentInputImage", Path = "PartPresentInputImage",
            Direction = ToolPropertyDirection.Input,
            ValueType = typeof(ICogImage),
            Required = true,
            Usage = PropertyUsage.None,
            SupportedImageTypes = ImageTypes.Monochrome8 | ImageTypes.Color | ImageTypes.Float | ImageTypes.UInt16)]
        public ICogImage PartPresentInputImage
        {
            get => partPresentInputImage_;
            set
            {
                partPresentInputImage_ = value;
                OnChanged(SfPartPresentInputImage);
            }
        }

        [CogSerializationOptions(CogSerializationOptionsConstants.InputImages)]
        private ICogImage partPresentInputImage_;

        [XmlIgnore]
        [ToolPropertyInfo(DisplayName = "InputLocationArray", Path = "InputLocationArray",
            Direction = ToolPropertyDirection.Input,
            Usage = PropertyUsage.MenuAdvanced | PropertyUsage.CanBeExpression,
            ValueType = typeof(ICollection),
            Required = false)]
        public ICollection InputLocationArray { get; set; }

        /// <summary>
        /// True only when the collection's runtime type is generic with exactly one type argument
        /// that is an ICogRegion. For example, List&lt;CogCircle&gt; gives true, while CogCircle[],
        /// a non-generic collection or null give false.
        /// </summary>
        [XmlIgnore]
        public bool IsInputLocationArrayACollectionOfRegions
        {
            get
            {
                Type type = InputLocationArray?.GetType();
                return type != null && type.GenericTypeArguments.Length == 1 && typeof(ICogRegion).IsAssignableFrom(type.GenericTypeArguments[0]);
            }
        }

        /// <summary>
        /// When true, RegionCount and InternalRun take positions from InputLocationArray instead of
        /// from InspectionExtents.
        /// </summary>
        public bool UseDynamicLocationArray
        {
            get => useDynamicLocationArray_;
            set
            {
                useDynamicLocationArray_ = value;
                OnChanged(SfUseDynamicLocationArray);
            }
        }

        public Boolean IndependentPartPresentRegions
        {
            get => independentPartPresent_ ?? false;
            set
            {
                // The stored value is nullable and reads as false until set. The first assignment
                // always raises, even of false, because null differs from false; later assignments
                // raise only on a real change.
                Boolean? origValue = independentPartPresent_;
                bool changed = origValue != value;
                independentPartPresent_ = value;
                if (changed)
                    OnChanged(SfIndependentPartPresentRegions);
            }
        }

        public TrayExtentsBase InspectionExtents
        {
            get => inspectionExtents_;
            set
            {
                // Unsubscribing from the old extents keeps their later edits from being reported
                // by this tool. Reassigning the same instance removes and re-adds the one handler
                // and still raises Changed.
                if (inspectionExtents_ != null)
                    inspectionExtents_.Changed -= InspectionExtents_Changed;
                inspectionExtents_ = value;
                // A null value clears the extents; only a new instance gets the handler. The same
                // holds for the other three setters below.
                if (inspectionExtents_ != null)
                    inspectionExtents_.Changed += InspectionExtents_Changed;
                OnChanged(SfInspectionExtents);
            }
        }

        public TrayRegionBase InspectionRegionShape
        {
            get => inspectionRegionShape_;
            set
            {
                if (inspectionRegionShape_ != null)
                    inspectionRegionShape_.Changed -= InspectionRegionShape_Changed;
                inspectionRegionShape_ = value;
                if (inspectionRegionShape_ != null)
                    inspectionRegionShape_.Changed += InspectionRegionShape_Changed;
                OnChanged(SfInspectionRegionShape);
            }
        }

        public TrayExtentsBase PartPresentExtents
        {
            get => partPresentExtents_;
            set
            {
                if (partPresentExtents_ != null)
                    partPresentExtents_.Changed -= PartPresentExtents_Changed;
                partPresentExtents_ = value;
                if (partPresentExtents_ != null)
                    partPresentExtents_.Changed += PartPresentExtents_Changed;
                OnChanged(SfPartPresentExtents);
            }
        }

        public TrayRegionBase PartPresentRegionShape
        {
            get => partPresentRegionShape_;
            set
            {
                if (partPresentRegionShape_ != null)
                    partPresentRegionShape_.Changed -= PartPresentRegionShape_Changed;
                partPresentRegionShape_ = value;
                if (partPresentRegionShape_ != null)
                    partPresentRegionShape_.Changed += PartPresentRegionShape_Changed;
                OnChanged(SfPartPresentRegionShape);
            }
        }

        public TrayTool()
        {
            AddToolPropertiesIfNeeded();
        }

        /// <summary>
        /// Only the two images are taken from the other tool; the extents, shapes, location array
        /// and options keep their defaults.
        /// </summary>
        public TrayTool(TrayTool otherTool)
        {
            InspectionInputImage = otherTool.InspectionInputImage;
            PartPresentInputImage = otherTool.PartPresentInputImage;
            AddToolPropertiesIfNeeded();
        }

        public TrayTool(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Deserialization restores the fields without their handlers, so they are hooked up
            // again here. Removing first keeps a second subscription from being added.
            if (inspectionExtents_ != null)
            {
                inspectionExtents_.Changed -= InspectionExtents_Changed;
                inspectionExtents_.Changed += InspectionExtents_Changed;
            }
            if (partPresentExtents_ != null)
            {
                partPresentExtents_.Changed -= PartPresentExtents_Changed;
                partPresentExtents_.Changed += PartPresentExtents_Changed;
            }
            if (inspectionRegionShape_ != null)
            {
                inspectionRegionShape_.Changed -= InspectionRegionShape_Changed;
                inspectionRegionShape_.Changed += InspectionRegionShape_Changed;
            }
            if (partPresentRegionShape_ != null)
            {
                partPresentRegionShape_.Changed -= PartPresentRegionShape_Changed;
                partPresentRegionShape_.Changed += PartPresentRegionShape_Changed;
            }
            AddToolPropertiesIfNeeded();
        }

        /// <summary>
        /// The lock keeps two tools built at once from both finding TrayTool missing from the
        /// shared static table and both adding it.
        /// </summary>
        private void AddToolPropertiesIfNeeded()
        {
            lock (_toolPropertiesLock)
            {
                if (!VisionProToolProperties.ToolProperties.ContainsKey(typeof(TrayTool)))
                    VisionProToolProperties.ToolProperties.Add(typeof(TrayTool), typeof(TrayTool).GetToolProperties().ToList());
            }
        }

        /// <summary>
        /// The conditional wraps each ?? branch. With the dynamic array, 12 locations give 12 and a
        /// null array gives 0; otherwise null extents give 0.
        /// </summary>
        public int RegionCount => UseDynamicLocationArray ? InputLocationArray?.Count ?? 0 : InspectionExtents?.RegionCount ?? 0;

        /// <summary>
        /// Building the clone through its setters subscribes it to its own copied extents and
        /// shapes, so later edits to them reach the clone and not this tool.
        /// </summary>
        protected override object Clone()
        {
            // Layouts and region shapes are copied (a missing one stays null); images and the
            // location array are shared with the clone.
            return new TrayTool
            {
                IndependentPartPresentRegions = IndependentPartPresentRegions,
                UseDynamicLocationArray = UseDynamicLocationArray,
                InspectionInputImage = InspectionInputImage,
                PartPresentInputImage = PartPresentInputImage,
                InputLocationArray = InputLocationArray,
                InspectionExtents = InspectionExtents?.Copy(),
                InspectionRegionShape = InspectionRegionShape?.Copy(),
                PartPresentExtents = PartPresentExtents?.Copy(),
                PartPresentRegionShape = PartPresentRegionShape?.Copy()
            };
        }

        /// <summary>
        /// Neither record builder adds anything to the given record.
        /// </summary>
        protected override void InternalCreateCurrentRecord(ICogRecord newRecord, int currentRecordEnable)
        {

        }

        protected override void InternalCreateLastRunRecord(ICogRecord newRecord, int lastRunRecordEnable, int lastRunRecordDiagEnable)
        {

        }

        /// <summary>
        /// Only validates configuration: it reads no image and produces no regions. Passing every
        /// check returns Accept, and each failure returns Error with a message.
        /// </summary>
        protected override CogToolResultConstants InternalRun(ref string message)
        {
            if (!UseDynamicLocationArray && InspectionExtents == null)
            {
                message = "No Inspection Region defined";
                return CogToolResultConstants.Error;
            }

            // Independent part-present checks always need their own region shape. Without the
            // dynamic array they also need part-present extents; with it, the locations come from
            // the input array. For example, static mode with independent regions, extents set and
            // no part-present shape gives Error.
            if (
                (!UseDynamicLocationArray && IndependentPartPresentRegions && (PartPresentExtents == null || PartPresentRegionShape == null)) ||
                (UseDynamicLocationArray && IndependentPartPresentRegions && PartPresentRegionShape == null)
            )
            {
                message = "Independent Part Pesent selected, but no region defined";
                return CogToolResultConstants.Error;
            }

            return CogToolResultConstants.Accept;
        }

        private void InspectionExtents_Changed(object sender, CogChangedEventArgs e)
        {
            // Suspending gathers this handler's own flag and any flag raised by the mirrored
            // extents into one Changed event, raised by the resume at the end. If the tool is
            // already suspended, these flags join the outer batch.
            SuspendChangedEvent();
            // whenever the extents count changes, the PartPresent is sync'd
            if ((e.StateFlags & TrayExtentsBase.SfCount) != 0 && PartPresentExtents != null && PartPresentExtents.GetType() == InspectionExtents.GetType())
            {
                // Setting the values by reflection raises the part-present extents' own Changed.
                // The exact-type check matters because these PropertyInfo objects come from the
                // inspection extents' type and are applied to the part-present object.
                foreach (PropertyInfo prop in InspectionExtents.GetCountProperties().Select(o => o.Value))
                    prop.SetValue(PartPresentExtents, prop.GetValue(InspectionExtents));
                // Every optional setting except rectangle rotation is mirrored, so the
                // part-present regions keep their own rotation choice.
                foreach (PropertyInfo prop in InspectionExtents.GetOptionalProperties().Where(o => o.Key != "Rotate Rectangle Regions").Select(o => o.Value))
                    prop.SetValue(PartPresentExtents, prop.GetValue(InspectionExtents));
            }
            // Raised for a mirrored count change too; the mirrored extents add SfPartPresentExtents
            // through their own handler.
            OnChanged(SfInspectionExtents);
            ResumeAndRaiseChangedEvent();
        }

        /// <summary>
        /// The child's own flags are dropped: any edit to a child shape or layout is reported only
        /// as the tool flag for that slot.
        /// </summary>
        private void InspectionRegionShape_Changed(object sender, CogChangedEventArgs e) => OnChanged(SfInspectionRegionShape);

        private void PartPresentExtents_Changed(object sender, CogChangedEventArgs e) => OnChanged(SfPartPresentExtents);

        private void PartPresentRegionShape_Changed(object sender, CogChangedEventArgs e) => OnChanged(SfPartPresentRegionShape);

        private bool useDynamicLocationArray_;
        /// <summary>
        /// Null means never assigned, which the IndependentPartPresentRegions setter uses to raise
        /// on the first assignment.
        /// </summary>
        private bool? independentPartPresent_;
        private TrayExtentsBase inspectionExtents_;
        private TrayRegionBase inspectionRegionShape_;
        private TrayExtentsBase partPresentExtents_;
        private TrayRegionBase partPresentRegionShape_;

        /// <summary>
        /// Static, so a single lock guards the shared property table for every TrayTool instance.
        /// </summary>
        private static readonly object _toolPropertiesLock = new object();
    }
}
