/*
 * Lays out evenly spaced tray locations along a circular arc held as an interactive
 * CogCircularArc. Setting the arc, Count or RotateRegions raises OnChanged with the matching state
 * flag (SfShape, SfCount or SfLayout). GetRegions reads all three each time it is enumerated, so
 * its results follow the current values. SetDefaultExtents or the editor supplies the arc through
 * the base ExtentsShape setter, which forwards to SetExtentsShape.
 */
using Cognex.VisionPro;
using RalveLix;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TemplateTrayInspect
{
    /// <summary>
    /// Tray shape comprised of a row of points on a circular arc.
    /// </summary>
    [Serializable]
    [SelectableListItemInfo("Arc", typeof(TrayExtentsArc))]
    class TrayExtentsArc : TrayExtentsBase
    {
        public CogCircularArc ExtentsArc
        {
            get => arc_;
            set
            {
                // Assigning the same arc again returns early, so no change event is raised.
                if (arc_ == value)
                    return;
                arc_ = value;
                OnChanged(SfShape);
            }
        }

        [CountProperty("Count")]
        public int Count
        {
            get { return count_; }
            set
            {
                count_ = value;
                OnChanged(SfCount);
            }
        }

        [OptionalProperty("Rotate Rectangle Regions")]
        public bool RotateRegions
        {
            get { return rotate_regions_; }
            set
            {
                rotate_regions_ = value;
                OnChanged(SfLayout);
            }
        }

        internal override Type EditorType => typeof(CogCircularArcEditV2);

        public override ICogShape GetExtentsShape()
        {
            return ExtentsArc;
        }

        public override void SetExtentsShape(ICogShape shape)
        {
            if (shape is CogCircularArc shapeN)
            {
                ExtentsArc = shapeN;
            }
        }

        public override void SetDefaultExtents(double centerX, double centerY, double usableWidth, double usableHeight)
        {
            // Radius is 90% of half the smaller usable side, so the arc fits inside the usable
            // area around the given center; a 640 by 480 area gives 480 * 0.9 / 2 = 216.
            ExtentsShape = new CogCircularArc()
            {
                Color = CogColorConstants.Red,
                Interactive = true,
                GraphicDOFEnableBase = CogGraphicDOFConstants.All,
                CenterX = centerX,
                CenterY = centerY,
                Radius = System.Math.Min(usableWidth, usableHeight) * 0.9 / 2.0,
                AngleStart = Math.PI / 4d, //45 degrees
                AngleSpan = 4.7123889803846970d, //270 degrees
                EndPointAdornment = CogCircularArcAdornmentConstants.Circle
            };
            ShapeInitialized = true;
        }

        public override IEnumerable<CogRegionAndLabel> GetRegions(TrayRegionBase regionShape, ICogShape shapeOverride = null)
        {
            if (ExtentsArc == null)
                yield break;
            // A CogCircularArc override replaces the stored arc; any other override type, or null,
            // falls back to ExtentsArc.
            var arc = shapeOverride as CogCircularArc ?? ExtentsArc;

            // Dividing by Count - 1 puts the first and last points on both ends of the arc: the
            // default 270 degree span with Count 10 gives 30 degree steps, from 45 to 315 degrees.
            // Count 1 gives one point at AngleStart, and Count 0 or less yields nothing.
            var deltaArcRadians = Count <= 1 ? 0d : arc.AngleSpan / (Count - 1);
            for (var i = 0; i < Count; i++)
            {
                var radians = deltaArcRadians * i + arc.AngleStart;
                var x = arc.CenterX + Math.Cos(radians) * arc.Radius;
                var y = arc.CenterY + Math.Sin(radians) * arc.Radius;
                // Subtracting 90 degrees turns the region to the arc's tangent at that point; with
                // the option off, regions stay unrotated.
                var rotation = RotateRegions ? radians - Math.PI / 2d : 0d;
                var id = (i + 1).ToString();
                // Region is null when regionShape is null, which lets RegionCount count locations
                // without building regions; labels are built only when the Lazy is read.
                yield return new CogRegionAndLabel()
                {
                    Centroid = new CogTransform2DLinear()
                    {
                        TranslationX = x,
                        TranslationY = y,
                        Rotation = rotation,
                    },
                    Region = regionShape?.GetCogRegion(x, y, rotation),
                    Name = id,
                    Label = GetLabel(x, y, id),
                };
            }
        }

        /// <summary>
        /// ShapeInitialized is assigned after the shape. A null arc leaves the copy's arc null,
        /// because the base setter ignores null.
        /// </summary>
        public override TrayExtentsBase Copy()
        {
            return new TrayExtentsArc()
            {
                Count = Count,
                ExtentsShape = ExtentsArc?.Copy(CogCopyShapeConstants.All),
                RotateRegions = RotateRegions,
                ShapeInitialized = ShapeInitialized
            };
        }

        private int count_ = 10;
        private CogCircularArc arc_;
        private bool rotate_regions_;
    }
}
