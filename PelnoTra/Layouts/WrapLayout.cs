/*
 * OnMeasure and LayoutChildren both take their grid from GetLayoutData. It measures the visible
 * children, picks a column count and column width from the width constraint, and uses GetCell to
 * place each child while filling in per-row heights. Results are cached per constraint pair, and
 * the overrides at the end empty the cache on layout invalidation, on child measure invalidation
 * and when a child is added or removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace PelnoTra.Layouts
{
    /// <summary>
    /// Lays out visible children in equal-width cells. HorizontalWrap fills each row left to right
    /// before starting the next, VerticalWrap fills each column top to bottom, and Vertical puts
    /// every child on its own row. A row is as tall as its tallest child.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        /// <summary>
        /// A change invalidates the layout, which also empties the size cache.
        /// </summary>
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(WrapLayoutOrientation), typeof(WrapLayout), WrapLayoutOrientation.HorizontalWrap, BindingMode.OneWay,
            propertyChanged: (bindable, oldvalue, newvalue) => ((WrapLayout)bindable).InvalidateLayout());

        /// <summary>
        /// Spacing defaults to 4 and is added once between neighbouring columns and once between
        /// neighbouring rows. A change invalidates the layout just as Orientation does.
        /// </summary>
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create("Spacing", typeof(double), typeof(WrapLayout), 4d, BindingMode.OneWay,
            propertyChanged: (bindable, oldvalue, newvalue) => ((WrapLayout)bindable).InvalidateLayout());

        public WrapLayoutOrientation Orientation
        {
            get { return (WrapLayoutOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public double Spacing
        {
            get { return (double)GetValue(SpacingProperty); }
            set { SetValue(SpacingProperty, value); }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var layoutData = GetLayoutData(widthConstraint, heightConstraint);

            if (layoutData.VisibleChildCount == 0)
                return new SizeRequest(Size.Zero);

            // Gaps are counted only between cells: 3 columns of width 100 with Spacing 4 give 300
            // + 4 × 2 = 308.
            var width = layoutData.Widths.Sum() + Spacing * Math.Max(layoutData.Columns - 1, 0);
            var height = layoutData.Heights.Sum() + Spacing * Math.Max(layoutData.Rows - 1, 0);

            return new SizeRequest(new Size(width, height));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var layoutData = GetLayoutData(width, height);

            if (layoutData.VisibleChildCount == 0)
                return;

            var index = 0;
            foreach (var child in Children.Where(c => c.IsVisible))
            {
                GetCell(index, layoutData, out int row, out int column);

                // A cell starts after the sizes of the cells before it plus one gap for each of
                // them: column 2, with widths of 100 and Spacing 4, starts at x + 200 + 8.
                var cx = x + layoutData.Widths.Take(column).Sum() + Spacing * column;
                var cy = y + layoutData.Heights.Take(row).Sum() + Spacing * row;

                LayoutChildIntoBoundingRegion(child, new Rectangle(cx, cy, layoutData.Widths[column], layoutData.Heights[row]));
                index++;
            }
        }

        /// <summary>
        /// Row and column of the index-th visible child for the current orientation.
        /// </summary>
        private void GetCell(int index, WrapLayoutData layoutData, out int row, out int column)
        {
            // VerticalWrap numbers cells down each column, so with 3 rows index 5 is column 1, row
            // 2. The other orientations go across each row, so with 3 columns index 5 is row 1,
            // column 2.
            if (Orientation == WrapLayoutOrientation.VerticalWrap)
            {
                column = index / layoutData.Rows;
                row = index % layoutData.Rows;
            }
            else
            {
                row = index / layoutData.Columns;
                column = index % layoutData.Columns;
            }
        }

        /// <summary>
        /// Results are cached per constraint pair until the layout or a child is invalidated.
        /// </summary>
        private WrapLayoutData GetLayoutData(double width, double height)
        {
            // The constraint pair itself is the key, infinities included, so a cache hit skips
            // measuring any child.
            var key = new Size(width, height);
            if (layoutDataCache.ContainsKey(key))
            {
                return layoutDataCache[key];
            }

            var visibleChildren = Children.Where(c => c.IsVisible).ToList();
            var count = visibleChildren.Count;

            // An empty layout stores zero rows and columns, and both callers stop on
            // VisibleChildCount before any list is indexed.
            if (count == 0)
            {
                var empty = new WrapLayoutData(0, Size.Zero, 0, 0, new List<double>(), new List<double>());
                layoutDataCache[key] = empty;
                return empty;
            }

            // The widest child sets the cell width, capped at the available width.
            var cellWidth = visibleChildren.Max(c => c.Measure(width, double.PositiveInfinity).Request.Width);
            if (!double.IsPositiveInfinity(width))
                cellWidth = Math.Min(cellWidth, width);

            // As many cells fit as (width + Spacing) / (cellWidth + Spacing) allows, clamped
            // between 1 and the child count: width 320, cellWidth 100 and Spacing 4 give 324 / 104
            // = 3 columns. An unbounded width or a zero-width cell puts every child in one row.
            int columns;
            if (Orientation == WrapLayoutOrientation.Vertical)
                columns = 1;
            else if (double.IsPositiveInfinity(width) || cellWidth <= 0)
                columns = count;
            else
                columns = Math.Max(1, Math.Min(count, (int)((width + Spacing) / (cellWidth + Spacing))));

            // Rows round up: 7 children in 3 columns need 3 rows, and the last row holds one
            // child.
            var rows = (int)Math.Ceiling(count / (double)columns);

            // Finite widths are shared out evenly, so the cells fill the row.
            var columnWidth = cellWidth;
            // For 3 columns in width 320 with Spacing 4, each column gets (320 − 8) / 3 = 104,
            // never less than 0. Vertical gives its single column the whole finite width, and an
            // infinite width keeps the widest child's width.
            if (!double.IsPositiveInfinity(width) && Orientation != WrapLayoutOrientation.Vertical)
                columnWidth = Math.Max(0, (width - Spacing * (columns - 1)) / columns);
            else if (!double.IsPositiveInfinity(width))
                columnWidth = width;

            var widths = Enumerable.Repeat(columnWidth, columns).ToList();
            var heights = Enumerable.Repeat(0d, rows).ToList();

            // This first data object only serves GetCell, which needs Rows and Columns, so each
            // child's row is known while heights is filled in place.
            var data = new WrapLayoutData(count, new Size(columnWidth, 0), rows, columns, heights, widths);
            for (var i = 0; i < count; i++)
            {
                GetCell(i, data, out int row, out int column);
                // Each child is measured again at the final column width, so its height matches
                // the width it is actually given. Each row keeps its tallest child.
                var childHeight = visibleChildren[i].Measure(columnWidth, double.PositiveInfinity).Request.Height;
                heights[row] = Math.Max(heights[row], childHeight);
            }

            var result = new WrapLayoutData(count, new Size(columnWidth, heights.Max()), rows, columns, heights, widths);
            layoutDataCache[key] = result;

            return result;
        }

        Dictionary<Size, WrapLayoutData> layoutDataCache = new Dictionary<Size, WrapLayoutData>();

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
