/*
 * Places tray locations evenly around a circle held as a CogEllipse whose two radii are kept
 * equal. The ExtentsCircle setter moves the EnforceCircularity handler from the old ellipse to the
 * new one, so an edit to one radius in the editor is copied to the other. Count, rotation and
 * shape changes raise OnChanged with their state flags, and GetRegions reads the current values on
 * each enumeration.
 */
using Cognex.VisionPro;
using RalveLix;
using System;
using System.Collections.Generic;

namespace TemplateTrayInspect
{
    /// <summary>
    /// The "Circle"/"Ellipse" tray extents are an even distribution of pixels around the 
    /// circumference of an ellipse.
    /// </summary>
    [Serializable]
    [SelectableListItemInfo("Circle", typeof(TrayExtentsCircle))]
    class TrayExtentsCircle : TrayExtentsBase
    {

        public CogEllipse ExtentsCircle
        {
            get => circle_;
            set
            {
                // Assigning the same ellipse again returns early, without an event or a second
                // handler subscription.
                if (circle_ == value)
                    return;
                // Unhooking the old ellipse first stops a replaced shape from writing radii
                // through this handler once it is no longer the extents.
                if (circle_ != null)
                    circle_.Changed -= EnforceCircularity;
                circle_ = value;
                OnChanged(SfShape);
                // A null value still raises the change but leaves no handler attached.
                if (circle_ == null)
                    return;
                circle_.Changed += EnforceCircularity;
            }
        }

        /// <summary>
        /// When the shape changes, if it's supposed to be a circle, enforce the radii
        /// propagate the radii of each axes so that the editor is usable.
        /// </summary>
        void EnforceCircularity(object sender, CogChangedEventArgs e)
        {
            // Bit 35 of the change flags copies RadiusX into RadiusY, and bit 36 copies RadiusY
            // into RadiusX. When both are set, the first check runs first, so RadiusX's value is
            // the one kept.
            if ((e.StateFlags & (1L << 35)) != 0)
            {
                circle_.RadiusY = circle_.RadiusX;
            }
            if ((e.StateFlags & (1L << 36)) != 0)
            {
                circle_.RadiusX = circle_.RadiusY;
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

        internal override Type EditorType => typeof(CogEllipseEditV2);

        public override ICogShape GetExtentsShape()
        {
            return ExtentsCircle;
        }

        /// <summary>
        /// Return the RegionAndCentroid for each tray in the extents, by
        /// default this is a circular extents that is rotated by each 
        /// successive location.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<CogRegionAndLabel> GetRegions(TrayRegionBase regionShape, ICogShape shapeOverride = null)
        {
            if (ExtentsCircle == null)
                yield break;

            // A CogEllipse override replaces the stored circle; any other type, or null, falls
            // back to ExtentsCircle.
            var circle = shapeOverride as CogEllipse ?? ExtentsCircle;
            // Dividing the full turn by Count, not Count - 1, spaces points without repeating the
            // start: Count 10 gives 36 degree steps. Count 0 or less yields nothing because the
            // loop does not run.
            var deltaRadians = Math.PI * 2d / Count;
            for (var i = 0; i < Count; i++)
            {
                // Rotation moves where the first point sits. Both x and y use RadiusX, so points
                // lie on a circle of that radius.
                var x = circle.CenterX + Math.Cos(deltaRadians * i + circle.Rotation) * circle.RadiusX;
                var y = circle.CenterY + Math.Sin(deltaRadians * i + circle.Rotation) * circle.RadiusX;
                // The region turns to the circle's tangent at each point when the option is on.
                var rotation = RotateRegions ? (deltaRadians * i + circle.Rotation) - Math.PI / 2d : 0d;
                var id = (i + 1).ToString();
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

        public override void SetDefaultExtents(double centerX, double centerY, double usableWidth, double usableHeight)
        {
            // Both radii start at 90% of half the smaller usable side, so the shape begins as a
            // true circle.
            ExtentsShape = new CogEllipse()
            {
                Color = CogColorConstants.Red,
                Interactive = true,
                GraphicDOFEnable = CogEllipseDOFConstants.Circle | CogEllipseDOFConstants.Divergence | CogEllipseDOFConstants.CenterY,
                CenterX = centerX,
                CenterY = centerY,
                RadiusX = System.Math.Min(usableWidth, usableHeight) * 0.9 / 2.0,
                RadiusY = System.Math.Min(usableWidth, usableHeight) * 0.9 / 2.0,
                XDirectionAdornment = CogEllipseDirectionAdornmentConstants.Line,
                YDirectionAdornment = CogEllipseDirectionAdornmentConstants.Arc,
            };
            ShapeInitialized = true;
        }


        public override void SetExtentsShape(ICogShape shape)
        {
            if (shape is CogEllipse shapeN)
            {
                ExtentsCircle = shapeN;
            }
        }

        public override TrayExtentsBase Copy()
        {
            // The Count, shape and RotateRegions assignments each raise OnChanged on the new
            // object. The shape copy goes through the base setter and SetExtentsShape, so the new
            // ellipse gets both its Changed handler and EnforceCircularity.
            return new TrayExtentsCircle()
            {
                Count = Count,
                ExtentsShape = ExtentsCircle?.Copy(CogCopyShapeConstants.All),
                RotateRegions = RotateRegions,
                ShapeInitialized = ShapeInitialized
            };
        }

        private int count_ = 10;
        private CogEllipse circle_;
        private bool rotate_regions_;
    }
}
