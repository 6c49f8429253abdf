/*
 * Places tray locations around an ellipse held as a CogEllipse, stepping evenly in angle with
 * separate X and Y radii. Setting the ellipse, Count or RotateRegions raises OnChanged with the
 * matching state flag. GetRegions computes positions from the current values each time it is
 * enumerated. The default shape is wider than tall, so it starts as an ellipse rather than a
 * circle.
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
    class TrayExtentsEllipse : TrayExtentsBase
    {
        public CogEllipse ExtentsEllipse
        {
            get => ellipse_;
            set
            {
                // Assigning the same ellipse again returns early, so no change event is raised.
                if (ellipse_ == value)
                    return;
                ellipse_ = value;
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

        internal override Type EditorType => typeof(CogEllipseEditV2);

        public override ICogShape GetExtentsShape()
        {
            return ExtentsEllipse;
        }

        /// <summary>
        /// Return the RegionAndCentroid for each tray in the extents, by
        /// default this is an elliptical extents that is rotated by each 
        /// successive location.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<CogRegionAndLabel> GetRegions(TrayRegionBase regionShape, ICogShape shapeOverride = null)
        {
            if (ExtentsEllipse == null)
                yield break;

            // A CogEllipse override replaces the stored ellipse; any other type, or null, falls
            // back to ExtentsEllipse.
            var ellipse = shapeOverride as CogEllipse ?? ExtentsEllipse;
            // Steps are equal in angle, not in distance along the curve, so when the radii differ,
            // points bunch near the ends of the longer axis. Count 4 with Rotation 0 gives points
            // at 0, 90, 180 and 270 degrees. Count 0 or less yields nothing.
            var deltaRadians = Math.PI * 2d / Count;
            for (var i = 0; i < Count; i++)
            {
                // Rotation is added to the angle and moves where the first point falls; RadiusX
                // scales x and RadiusY scales y.
                var x = ellipse.CenterX + Math.Cos(deltaRadians * i + ellipse.Rotation) * ellipse.RadiusX;
                var y = ellipse.CenterY + Math.Sin(deltaRadians * i + ellipse.Rotation) * ellipse.RadiusY;
                // The region rotation is the point's angle minus 90 degrees, the same rule the
                // circle layout uses.
                var rotation = RotateRegions ? (deltaRadians * i + ellipse.Rotation) - Math.PI / 2d : 0d;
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
            // The default radii are 90% and 60% of half the smaller usable side, for example 216
            // and 144 for a 640 by 480 area.
            ExtentsShape = new CogEllipse()
            {
                Color = CogColorConstants.Red,
                Interactive = true,
                GraphicDOFEnable = CogEllipseDOFConstants.Circle | CogEllipseDOFConstants.Divergence | CogEllipseDOFConstants.CenterY,
                CenterX = centerX,
                CenterY = centerY,
                RadiusX = System.Math.Min(usableWidth, usableHeight) * 0.9 / 2.0,
                RadiusY = System.Math.Min(usableWidth, usableHeight) * 0.6 / 2.0,
                XDirectionAdornment = CogEllipseDirectionAdornmentConstants.Line,
                YDirectionAdornment = CogEllipseDirectionAdornmentConstants.Arc,
            };
            ShapeInitialized = true;
        }

        public override void SetExtentsShape(ICogShape shape)
        {
            if (shape is CogEllipse shapeN)
            {
                ExtentsEllipse = shapeN;
            }
        }

        /// <summary>
        /// Each assignment raises OnChanged on the new object. A null ellipse leaves the copy's
        /// ellipse null, because the base setter ignores null.
        /// </summary>
        public override TrayExtentsBase Copy()
        {
            return new TrayExtentsEllipse()
            {
                Count = Count,
                ExtentsShape = ExtentsEllipse?.Copy(CogCopyShapeConstants.All),
                RotateRegions = RotateRegions,
                ShapeInitialized = ShapeInitialized
            };
        }

        private int count_ = 10;
        private CogEllipse ellipse_;
        private bool rotate_regions_;
    }
}
