/*
 * Arranges the visible children as equal-width cells in one row, with a designated slider view
 * placed in a second row beneath them. GetLayoutData measures the cells and the slider for a given
 * size and caches the result for that size. OnMeasure and LayoutChildren both read that result, so
 * measuring and arranging agree on cell and slider sizes. The slider lives in Children like any
 * other view, but it is told apart by reference and left out when cells are counted. Spacing
 * changes, child additions and removals, and child measure invalidations all clear the cache, so
 * the next pass recomputes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace PelnoTra.Layouts
{
    /// <summary>
    /// Result of one layout computation: the size every cell shares, the slider's size or null when
    /// there is no slider, and the number of cells.
    /// </summary>
    internal struct SliderLayoutData
    {
        public SliderLayoutData(Size cellSize, Size? sliderSize, int columns) : this()
        {
            CellSize = cellSize;
            SliderSize = sliderSize;
            Columns = columns;
        }

        public Size CellSize { get; private set; }
        public Size? SliderSize { get; private set; }
        public int Columns { get; private set; }
    }

    public class SliderLayout : Layout<View>
    {
        /// <summary>
        /// Horizontal gap between adjacent cells, default 2; changing it invalidates layout, which
        /// also empties the size cache.
        /// </summary>
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create("ColumnSpacing", typeof(double), typeof(SliderLayout), 2d, BindingMode.TwoWay,
            propertyChanged: (bindable, oldvalue, newvalue) => ((SliderLayout)bindable).InvalidateLayout());

        /// <summary>
        /// Vertical gap between the cell row and the slider row, default 2, with the same
        /// invalidation on change.
        /// </summary>
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create("RowSpacing", typeof(double), typeof(SliderLayout), 2d, BindingMode.TwoWay,
            propertyChanged: (bindable, oldvalue, newvalue) => ((SliderLayout)bindable).InvalidateLayout());

        public double ColumnSpacing
        {
            get { return (double)GetValue(ColumnSpacingProperty); }
            set { SetValue(ColumnSpacingProperty, value); }
        }

        public double RowSpacing
        {
            get { return (double)GetValue(RowSpacingProperty); }
            set { SetValue(RowSpacingProperty, value); }
        }

        /// <summary>
        /// Requested width is the cells plus the gaps between them, capped at the width constraint;
        /// e.g. three cells of 98 with spacing 2 give 3*98 + 2*2 = 298. With an infinite constraint
        /// the cell width is infinite, so the cells count as zero width. Height is the cell height
        /// plus, when there is a slider, its height and RowSpacing.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var layoutData = GetLayoutData(widthConstraint, heightConstraint);

            var width = 0d;

            if (!double.IsPositiveInfinity(layoutData.CellSize.Width))
                width = layoutData.CellSize.Width;

            var finalWidth = Math.Min((width * layoutData.Columns) + ColumnSpacing * Math.Max(layoutData.Columns - 1, 0), widthConstraint);
            var finalHeight = layoutData.CellSize.Height + (layoutData.SliderSize.HasValue ? layoutData.SliderSize.Value.Height + RowSpacing : 0);

            // NaN or negative sums are reported as zero.
            if (Double.IsNaN(finalWidth) || finalWidth < 0)
            {
                finalWidth = 0;
            }

            if (Double.IsNaN(finalHeight) || finalHeight < 0)
            {
                finalHeight = 0;
            }

            return new SizeRequest(new Size(finalWidth, finalHeight));
        }

        /// <summary>
        /// Places cells left to right in one row from (x, y), each at the cached cell size and each
        /// advanced by cell width plus ColumnSpacing. The slider then goes one row lower, shifted
        /// right by SliderOffset.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var layoutData = GetLayoutData(width, height);

            var cx = x;
            var cy = y;

            foreach (var child in Children)
            {
                if (child != SliderView && child.IsVisible)
                {
                    // These clamps keep a cell from starting left of or above the origin when a
                    // position is NaN or falls short.
                    if (Double.IsNaN(cx) || cx < x)
                    {
                        cx = x;
                    }


                    if (Double.IsNaN(cy) || cy < y)
                    {
                        cy = y;
                    }

                    LayoutChildIntoBoundingRegion(child, new Rectangle(new Point(cx, cy), layoutData.CellSize));
                    cx += ColumnSpacing + layoutData.CellSize.Width;
                }
            }

            // This step also runs when the slider is the only child; CellSize then equals the
            // slider size, so the slider moves down by its own height plus RowSpacing.
            if (Children.Count > 0)
            {
                cy += RowSpacing + layoutData.CellSize.Height;
            }

            var sx = x;
            sx += SliderOffset;

            // A negative or NaN offset puts the slider back at the left edge.
            if (Double.IsNaN(sx) || sx < x)
            {
                sx = x;
            }

            if (Double.IsNaN(cy) || cy < y)
            {
                cy = y;
            }

            if (layoutData.SliderSize != null)
                LayoutChildIntoBoundingRegion(SliderView, new Rectangle(new Point(sx, cy), layoutData.SliderSize.Value));
        }

        /// <summary>
        /// Counts the visible non-slider children as columns and measures each one unconstrained,
        /// keeping the tallest height as the row height. Width is split evenly: with width 300,
        /// three columns and spacing 2, each cell is (300 - 2*2)/3 = 98.67. The slider is measured
        /// from the first cell's left edge to the last cell's left edge plus twice SliderOffset:
        /// 98.67*2 + 2*2 = 201.33 with a zero offset.
        /// </summary>
        private SliderLayoutData GetLayoutData(double width, double height)
        {
            var key = new Size(width, height);
            // Results are keyed by the exact width and height requested, and an entry stays until
            // one of the clearing overrides below runs.
            if (layoutDataCache.ContainsKey(key))
            {
                return layoutDataCache[key];
            }

            var columns = 0;
            var cellSize = default(Size);
            SliderLayoutData? result = null;

            foreach (var child in Children)
            {
                if (child != SliderView && child.IsVisible)
                {
                    columns++;
                    var measure = child.Measure(Double.PositiveInfinity, Double.PositiveInfinity);

                    cellSize.Height = Math.Max(cellSize.Height, measure.Request.Height);
                }
            }

            var cs = default(Size);

            if (columns > 0)
            {
                cs.Width = (width - ColumnSpacing * (columns - 1)) / columns;
                cs.Height = cellSize.Height;

                var sliderWidth = cs.Width * (columns - 1) + ColumnSpacing * (columns - 1) + SliderOffset * 2;

                Size? sliderSize = null;

                if (SliderView != null)
                {
                    var sliderMeasure = SliderView.Measure(sliderWidth, Double.PositiveInfinity);

                    sliderSize = new Size(sliderWidth, sliderMeasure.Request.Height);
                }

                result = new SliderLayoutData(cs, sliderSize, columns);
            }
            else
            {
                // With no cells, the slider gets the full width less twice SliderOffset, and that
                // size also serves as the cell size.
                Size? sliderSize = null;

                if (SliderView != null)
                {
                    var sliderMeasure = SliderView.Measure(width - SliderOffset * 2, Double.PositiveInfinity);

                    sliderSize = new Size(width - SliderOffset * 2, sliderMeasure.Request.Height);

                    result = new SliderLayoutData(sliderSize.Value, sliderSize, columns);
                }
            }

            // With no cells and no slider, the cell size is zero and there is no slider size.
            if (result == null)
            {
                result = new SliderLayoutData(Size.Zero, null, 0);
            }

            // Any existing entry is removed first, because Dictionary.Add rejects a duplicate key.
            if (layoutDataCache.ContainsKey(key))
            {
                layoutDataCache.Remove(key);
            }

            layoutDataCache.Add(key, result.Value);

            return result.Value;
        }

        View _sliderView;
        /// <summary>
        /// Setting a slider removes the previous one from Children and adds the new one, so it is
        /// measured and arranged with the rest. Through OnChildAdded and OnChildRemoved, each
        /// change also clears the cache.
        /// </summary>
        public View SliderView
        {
            get { return _sliderView; }

            set
            {
                if (_sliderView != null)
                {
                    if (Children.Contains(_sliderView))
                    {
                        Children.Remove(_sliderView);

                    }
                }

                if (value != null)
                    Children.Add(value);

                _sliderView = value;
            }
        }

        /// <summary>
        /// Horizontal inset for the slider, applied once on the left when placing it and twice when
        /// sizing it. Being a plain field, setting it starts no layout pass and leaves cached sizes
        /// as they are.
        /// </summary>
        public double SliderOffset = 0;

        /// <summary>
        /// Layout results per requested (width, height), shared by OnMeasure and LayoutChildren.
        /// </summary>
        Dictionary<Size, SliderLayoutData> layoutDataCache = new Dictionary<Size, SliderLayoutData>();

        /// <summary>
        /// Each of these overrides empties the cache after the base handling, since each event can
        /// change cell count, child sizes or spacing.
        /// </summary>
        protected override void InvalidateLayout()
        {
            base.InvalidateLayout();

            layoutDataCache.Clear();
        }

        protected override void OnChildMeasureInvalidated()
        {
            base.OnChildMeasureInvalidated();

            layoutDataCache.Clear();
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);

            layoutDataCache.Clear();
        }

        protected override void OnChildRemoved(Element child)
        {
            base.OnChildRemoved(child);

            layoutDataCache.Clear();
        }
    }



}
