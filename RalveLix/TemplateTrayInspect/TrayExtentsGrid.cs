/*
 * Lays out tray locations on a rows-by-columns lattice spanning a CogRectangleAffine, with an
 * optional checkerboard pattern that skips alternate cells. Columns advance along the rectangle's
 * X side and rows along its Y side, so the lattice follows the rectangle's rotation and skew. Each
 * region itself keeps zero rotation. Settings raise OnChanged with their state flags, and
 * GetRegions reads them on each enumeration.
 */
using Cognex.VisionPro;
using RalveLix;
using System;
using System.Collections.Generic;

namespace TemplateTrayInspect
{
    /// <summary>
    /// A Grid creates an even distribution of locations accommodating decimation, 
    /// aka, a "checkerboard" mask that skips spaces.
    /// </summary>
    [Serializable]
    [SelectableListItemInfo("Grid", typeof(TrayExtentsGrid))]
    class TrayExtentsGrid : TrayExtentsBase
    {
        public CogRectangleAffine ExtentsRectangle
        {
            get => rect_;
            set
            {
                // Assigning the same rectangle again returns early, so no change event is raised.
                if (rect_ == value)
                    return;
                rect_ = value;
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

        internal override Type EditorType => typeof(CogRectangleAffineEditV2);

        public override ICogShape GetExtentsShape()
        {
            return ExtentsRectangle;
        }

        public override IEnumerable<CogRegionAndLabel> GetRegions(TrayRegionBase regionShape, ICogShape shapeOverride = null)
        {
            if (ExtentsRectangle == null)
                yield break;

            // A CogRectangleAffine override replaces the stored rectangle; any other type, or
            // null, falls back to ExtentsRectangle.
            var rect = shapeOverride as CogRectangleAffine ?? ExtentsRectangle;
            // Column and row steps are vectors from the origin corner to the X and Y corners,
            // divided by count - 1, so the first and last columns and rows sit on the corners.
            // With the origin at (0,0), CornerX at (90,0) and 10 columns, columnDeltaX is 10 and
            // columns fall at x = 0, 10, ... 90. A count of 1 gives a step of 0, which puts that
            // line at the origin.
            var columnDeltaX = Columns <= 1 ? 0d : (rect.CornerXX - rect.CornerOriginX) / (Columns - 1);
            var columnDeltaY = Columns <= 1 ? 0d : (rect.CornerXY - rect.CornerOriginY) / (Columns - 1);
            var rowDeltaX = Rows <= 1 ? 0d : (rect.CornerYX - rect.CornerOriginX) / (Rows - 1);
            var rowDeltaY = Rows <= 1 ? 0d : (rect.CornerYY - rect.CornerOriginY) / (Rows - 1);
            var id = 0;
            for(int r = 0; r < Rows; ++r)
            {
                for (int c = 0; c < Columns; ++c)
                {
                    // With Offset First Row off, cells where r + c is even are kept, starting with
                    // (0,0). Turning it on keeps the odd cells, so row 0 starts at column 1. When
                    // Checkerboard is off, every cell is kept.
                    if (!Checkerboard || ((r % 2 + c + (OffsetFirstCheckerboardRow ? 0 : 1)) % 2 != 0))
                    {
                        double x = rect.CornerOriginX;
                        double y = rect.CornerOriginY;
                        x += columnDeltaX * (c);
                        y += columnDeltaY * (c);
                        // Adding both step vectors places the cell at the origin plus c column
                        // steps plus r row steps.
                        x += rowDeltaX * (r);
                        y += rowDeltaY * (r);
                        var rotation = 0d; // this rectangle isn't rotated itself
                        // Ids count only kept cells, row by row, so they stay consecutive from 1
                        // when the checkerboard skips cells.
                        var regionid = (++id).ToString();
                        yield return new CogRegionAndLabel()
                        {
                            Centroid = new CogTransform2DLinear()
                            {
                                TranslationX = x,
                                TranslationY = y,
                                Rotation = rotation,
                            },
                            Region = regionShape?.GetCogRegion(x, y, 0d),
                            Name = regionid,
                            Label = GetLabel(x, y, regionid),
                       };
                    }
                }
            }
        }

        public override void SetDefaultExtents(double centerX, double centerY, double usableWidth, double usableHeight)
        {
            // The default rectangle covers 80% of each usable side, centered on the given point.
            ExtentsShape = new CogRectangleAffine()
            {
                Color = CogColorConstants.Red,
                Interactive = true,
                GraphicDOFEnableBase = CogGraphicDOFConstants.All,
                CenterX = centerX,
                CenterY = centerY,
                SideXLength = usableWidth * 0.8,
                SideYLength = usableHeight * 0.8,
                XDirectionAdornment = CogRectangleAffineDirectionAdornmentConstants.Line,
                YDirectionAdornment = CogRectangleAffineDirectionAdornmentConstants.Arc
            };
            ShapeInitialized = true;
        }

        public override void SetExtentsShape(ICogShape shape)
        {
            if (shape is CogRectangleAffine shapeN)
            {
                ExtentsRectangle = shapeN;
            }
        }

        /// <summary>
        /// Copies every setting this class has, since the grid has no rotation option. A null
        /// rectangle leaves the copy's rectangle null, because the base setter ignores null.
        /// </summary>
        public override TrayExtentsBase Copy()
        {
            return new TrayExtentsGrid()
            {
                Checkerboard = Checkerboard,
                OffsetFirstCheckerboardRow = OffsetFirstCheckerboardRow,
                Columns = Columns,
                Rows = Rows,
                ExtentsShape = ExtentsRectangle?.Copy(CogCopyShapeConstants.All),
                ShapeInitialized = ShapeInitialized
            };
        }

        private int cols_ = 10;
        private int rows_ = 10;
        private CogRectangleAffine rect_;
        private bool checkerboard_;
        private bool offset_first_row_;
    }
}
