/*
 * Lays out tray locations on a polar grid inside a CogCircularAnnulusSection. Columns are equal
 * angle steps across the section's span, and rows are equal radius steps between its two arcs.
 * Column, row, checkerboard and rotation settings each raise OnChanged with their state flags, and
 * GetRegions reads them on every enumeration. The checkerboard options remove cells, so they
 * change the region count and numbering as well as the layout.
 */
using Cognex.VisionPro;
using RalveLix;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TemplateTrayInspect
{
    /// <summary>
    /// Tray shape comprised of a row of columns, where each 
    /// column is a point on a circular arc.
    /// </summary>
    [Serializable]
    [SelectableListItemInfo("Arc Grid", typeof(TrayExtentsArcGrid))]
    class TrayExtentsArcGrid : TrayExtentsBase
    {
        public CogCircularAnnulusSection ExtentsArc
        {
            get => arc_;
            set
            {
                if (arc_ == value)
                    return;
                arc_ = value;
                OnChanged(SfShape);
            }
        }

        [CountProperty("# Cols")]
        public int Columns
        {
            get { return cols_; }
            set
            {
                cols_ = value;
                OnChanged(SfCount);
            }
        }

        [CountProperty("# Rows")]
        public int Rows
        {
            get { return rows_; }
            set
            {
                rows_ = value;
                OnChanged(SfCount);
            }
        }

        [OptionalProperty("Checkerboard")]
        public bool Checkerboard
        {
            get { return checkerboard_; }
            set
            {
                checkerboard_ = value;
                // Raises SfCount as well as SfLayout because skipping cells changes how many
                // regions GetRegions yields.
                OnChanged(SfCount | SfLayout);
            }
        }

        [OptionalProperty("Offset First Row")]
        public bool OffsetFirstCheckerboardRow
        {
            get { return offset_first_row_; }
            set
            {
                offset_first_row_ = value;
                OnChanged(SfCount | SfLayout);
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

        internal override Type EditorType => typeof(CogCircularAnnulusSectionEditV2);

        public override ICogShape GetExtentsShape()
        {
            return ExtentsArc;
        }


        public override IEnumerable<CogRegionAndLabel> GetRegions(TrayRegionBase regionShape, ICogShape shapeOverride = null)
        {
            if (ExtentsArc == null)
                yield break;
            // A CogCircularAnnulusSection override replaces the stored section; any other type, or
            // null, falls back to ExtentsArc.
            var arc = shapeOverride as CogCircularAnnulusSection ?? ExtentsArc;

            // Columns span the full angle with both ends included, the same spacing rule as the
            // single-row arc; one column sits at AngleStart.
            var deltaRadians = Columns <= 1 ? 0d : arc.AngleSpan / (Columns - 1);
            // Rows step from Radius toward Radius * RadialScale. With the default Radius 216,
            // RadialScale 0.4 and 10 rows, the step is 216 * (0.4 - 1) / 9 = -14.4, so row 0 lies
            // at radius 216 and row 9 lies at 86.4, on the section's other arc.
            var deltaRow = Rows <= 1 ? 0d : arc.Radius * (arc.RadialScale - 1d) / (Rows - 1);
            var id = 0;
            for (int r = 0; r < Rows; ++r)
            {
                for (int c = 0; c < Columns; ++c)
                {
                    // With Offset First Row off, a cell is kept when r + c is even, so cell (0,0)
                    // is kept and (0,1) is skipped. With the option on, the pattern flips and row
                    // 0 starts at column 1. When Checkerboard is off, every cell is kept.
                    if (!Checkerboard || ((r % 2 + c + (OffsetFirstCheckerboardRow ? 0 : 1)) % 2 != 0))
                    {
                        var radians = deltaRadians * c + arc.AngleStart;
                        var x = arc.CenterX + Math.Cos(radians) * (arc.Radius + r * deltaRow);
                        var y = arc.CenterY + Math.Sin(radians) * (arc.Radius + r * deltaRow);
                        // Subtracting 90 degrees turns the region to the tangent of the column's
                        // angle, the same for every row in that column.
                        var rotation = RotateRegions ? radians - Math.PI / 2d : 0d;
                        // Ids count only kept cells, row by row, so they stay consecutive from 1
                        // even when the checkerboard skips cells.
                        var regionid = (++id).ToString();
                        yield return new CogRegionAndLabel()
                        {
                            Centroid = new CogTransform2DLinear()
                            {
                                TranslationX = x,
                                TranslationY = y,
                                Rotation = rotation,
                            },
                            Region = regionShape?.GetCogRegion(x, y, rotation),
                            Name = regionid,
                            Label = GetLabel(x, y, regionid),
                        };
                    }
                }
            }
        }

        public override void SetDefaultExtents(double centerX, double centerY, double usableWidth, double usableHeight)
        {
            // RadialScale 0.4 puts the second arc at 40% of Radius, which gives the rows their
            // radial depth.
            ExtentsShape = new CogCircularAnnulusSection()
            {
                Color = CogColorConstants.Red,
                Interactive = true,
                GraphicDOFEnableBase = CogGraphicDOFConstants.All,
                CenterX = centerX,
                CenterY = centerY,
                Radius = Math.Min(usableWidth, usableHeight) * 0.9 / 2.0,
                RadialScale = 0.4,
                RadialDirectionAdornment = CogCircularAnnulusSectionDirectionAdornmentConstants.Line,
                AngleStart = Math.PI / 4d, //45 degrees
                AngleSpan = 4.7123889803846970d, //270 degrees
                ArcDirectionAdornment = CogCircularAnnulusSectionDirectionAdornmentConstants.Arc
            };
            ShapeInitialized = true;
        }

        public override void SetExtentsShape(ICogShape shape)
        {
            if (shape is CogCircularAnnulusSection shapeN)
            {
                ExtentsArc = shapeN;
            }
        }

        /// <summary>
        /// ShapeInitialized is set last. A null section stays null in the copy, because the base
        /// setter ignores null.
        /// </summary>
        public override TrayExtentsBase Copy()
        {
            return new TrayExtentsArcGrid()
            {
                Checkerboard = Checkerboard,
                OffsetFirstCheckerboardRow = OffsetFirstCheckerboardRow,
                Columns = Columns,
                Rows = Rows,
                ExtentsShape = ExtentsArc?.Copy(CogCopyShapeConstants.All),
                RotateRegions = RotateRegions,
                ShapeInitialized = ShapeInitialized
            };
        }

        private int cols_ = 10;
        private int rows_ = 10;
        private CogCircularAnnulusSection arc_;
        private bool checkerboard_;
        private bool offset_first_row_;
        private bool rotate_regions_;
    }
}
