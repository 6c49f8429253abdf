/*
 * Lays out a row of evenly spaced tray positions along a line segment drawn by the user. Count
 * points run from the segment's start to its end. For each point the code yields a centroid
 * transform, a region built from the supplied shape, and a label. Setting the line or the count
 * raises Changed with the matching flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cognex.VisionPro;
using RalveLix;
using RalveLix.Configuration;

namespace TemplateTrayInspect
{
    [Serializable]
    [SelectableListItemInfo("Line", typeof(TrayExtentsLine))]
    class TrayExtentsLine : TrayExtentsBase
    {
        public CogLineSegment ExtentsLine
        {
            get => line_;
            set
            {
                // Assigning the same segment instance again raises no event; the Count setter has
                // no such check and raises on every assignment.
                if (ReferenceEquals(line_, value))
                    return;

                line_ = value;
                OnChanged(SfShape);
            }
        }

        [CountProperty("Count")]
        public int Count
        {
            get => count_;
            set
            {
                count_ = value;
                OnChanged(SfCount);
            }
        }

        internal override Type EditorType => typeof(CogLineSegmentEditV2);

        public override ICogShape GetExtentsShape() => ExtentsLine;

        public override IEnumerable<CogRegionAndLabel> GetRegions(TrayRegionBase regionShape, ICogShape shapeOverride = null)
        {
            if (ExtentsLine == null)
                yield break;

            // A CogLineSegment override replaces the stored line for this enumeration only. Any
            // other override type is ignored. The stored line must still be non-null.
            CogLineSegment line = shapeOverride as CogLineSegment ?? ExtentsLine;

            // The Count - 1 gaps span the whole segment, so both ends get a region. For example,
            // start (0,0), end (90,0) and Count 10 give a step of 10 and X positions 0 through 90.
            // Count 1 puts its single region at the start; Count 0 or less yields nothing.
            double deltaX = Count <= 1 ? 0.0 : (line.EndX - line.StartX) / (Count - 1);
            double deltaY = Count <= 1 ? 0.0 : (line.EndY - line.StartY) / (Count - 1);

            for (int i = 0; i < Count; ++i)
            {
                double centerX = line.StartX + (deltaX * i);
                double centerY = line.StartY + (deltaY * i);
                double rotation = 0.0;
                string regionName = $"{i + 1}";

                var transform = new CogTransform2DLinear
                {
                    TranslationX = centerX,
                    TranslationY = centerY,
                    Rotation = rotation
                };
                yield return new CogRegionAndLabel
                {
                    Centroid = transform,
                    Region = regionShape?.GetCogRegion(centerX, centerY),
                    Name = regionName,
                    Label = GetLabel(centerX, centerY, regionName)
                };
            }
        }

        /// <summary>
        /// The default segment runs diagonally through the given center and spans 80% of the usable
        /// width and height, 0.4 on each side.
        /// </summary>
        public override void SetDefaultExtents(double centerX, double centerY, double usableWidth, double usableHeight)
        {
            ExtentsShape = new CogLineSegment
            {
                Color = CogColorConstants.Red,
                Interactive = true,
                GraphicDOFEnableBase = CogGraphicDOFConstants.All,
                StartX = centerX - (usableWidth * 0.4),
                StartY = centerY - (usableHeight * 0.4),
                EndX = centerX + (usableWidth * 0.4),
                EndY = centerY + (usableHeight * 0.4),
                EndPointAdornment = CogLineSegmentAdornmentConstants.SolidArrow
            };
            ShapeInitialized = true;
        }

        public override void SetExtentsShape(ICogShape shape)
        {
            if (shape is CogLineSegment segment)
                ExtentsLine = segment;
        }

        /// <summary>
        /// The copy gets a new segment copied with CogCopyShapeConstants.All, so dragging one line
        /// leaves the other in place.
        /// </summary>
        public override TrayExtentsBase Copy() => new TrayExtentsLine
        {
            Count = Count,
            ExtentsShape = ExtentsLine?.Copy(CogCopyShapeConstants.All),
            ShapeInitialized = ShapeInitialized
        };

        private CogLineSegment line_;
        private Int32 count_ = 10;
    }
}
