using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace PelnoTra.CustomViews
{
    /// <summary>
    /// Computes the rectangle for each of the nine optional parts of a list row. A rectangle or
    /// measurement is left null when its part is hidden, so callers must check HasValue before
    /// using it.
    /// </summary>
    public class ListDetailCellLayoutData
    {
        public double Height { get; private set; }
        public double Width { get; private set; }

        public Rectangle? LeftRect;
        public Rectangle? LeftMidRect;
        public Rectangle? MidTopRect;
        public Rectangle? MidBotRect;
        public Rectangle? BottomRect;
        public Rectangle? BasementRect;
        public Rectangle? RightMidRect;
        public Rectangle? RightRect;
        public Rectangle? MoreRect;

        public SizeRequest? Left;
        public SizeRequest? LeftMid;
        public SizeRequest? MidTop;
        public SizeRequest? MidBot;
        public SizeRequest? Bottom;
        public SizeRequest? Basement;
        public SizeRequest? RightMid;
        public SizeRequest? Right;
        public SizeRequest? More;

        /// <summary>
        /// Order matters. The side parts are measured at unbounded size first, because the middle
        /// and bottom widths are whatever space the sides leave over. The row height is the tallest
        /// of the side parts and the stacked mids, plus 8 above and 8 below. Bottom and Basement
        /// are stacked under that, and the total is then raised to minimum_height if it falls
        /// short.
        /// </summary>
        public ListDetailCellLayoutData(ListDetailCellLayout layout, double width, double height, double minimum_height)
        {
            // The 16 represents the margin
            double LeftPlacement = 16;
            // Right edge with an 8 point margin. Parts on the right are placed from this edge
            // inwards in the order More, Right, RightMid.
            double RightPlacement = width - 8;
            double TopPlacement = 8;

            // Measure all the views, we need to know how big they are :)
            if (layout.Left.IsVisible)
            {
                Left = layout.Left.Measure(Double.PositiveInfinity, Double.PositiveInfinity);
            }
            if (layout.LeftMid.IsVisible)
            {
                LeftMid = layout.LeftMid.Measure(Double.PositiveInfinity, Double.PositiveInfinity);
            }
            if (layout.RightMid.IsVisible)
            {
                RightMid = layout.RightMid.Measure(Double.PositiveInfinity, Double.PositiveInfinity);
            }
            if (layout.Right.IsVisible)
            {
                Right = layout.Right.Measure(Double.PositiveInfinity, Double.PositiveInfinity);
            }
            if (layout.More.IsVisible)
            {
                More = layout.More.Measure(Double.PositiveInfinity, Double.PositiveInfinity);
            }

            // Calculate their ideal position.
            Point? LeftPoint = null;
            Point? LeftMidPoint = null;
            Point? MorePoint = null;
            Point? RightPoint = null;
            Point? RightMidPoint = null;

            // Left side example: with Left 40 wide and LeftMid 30 wide, Left is placed at x=16,
            // LeftMid at 60, and the middle column starts at 98.
            if (Left.HasValue)
            {
                LeftPoint = new Point(LeftPlacement, TopPlacement);
                LeftPlacement += Left.Value.Request.Width;
                LeftPlacement += 4;
            }
            if (LeftMid.HasValue)
            {
                LeftMidPoint = new Point(LeftPlacement, TopPlacement);
                LeftPlacement += LeftMid.Value.Request.Width;
                LeftPlacement += 8;
            }

            // Right-side parts subtract their width before their point is set, so each point is
            // that part's left edge.
            if (More.HasValue)
            {
                RightPlacement -= More.Value.Request.Width;
                MorePoint = new Point(RightPlacement, TopPlacement);
                RightPlacement -= 4;
            }
            if (Right.HasValue)
            {
                RightPlacement -= Right.Value.Request.Width;
                RightPoint = new Point(RightPlacement, TopPlacement);
                RightPlacement -= 4;
            }
            if (RightMid.HasValue)
            {
                RightPlacement -= RightMid.Value.Request.Width;
                RightMidPoint = new Point(RightPlacement, TopPlacement);
                RightPlacement -= 8;
            }

            // Calculate the size of the Middle's views
            double MidWidth = RightPlacement - LeftPlacement;

            // And then calculate the Bottom and remaining Basement's views.
            double BotWidth = width - LeftPlacement - 8;

            // Mid X
            double MidX = LeftPlacement;

            // Now things get compliated. We have to measure out the mids because they are dependent
            // on width and then we need to know the height of left, mids and right to get the maximum cell's
            // height to properly lay the mids out (depsite the fact that we've layed out the sides)

            if (layout.MidTop.IsVisible)
            {
                // The mids are measured at the leftover width so that their text can wrap. If the
                // side parts are wider than the row, MidWidth can be zero or negative.
                MidTop = layout.MidTop.Measure(MidWidth, Double.PositiveInfinity);
            }
            if (layout.MidBot.IsVisible)
            {
                MidBot = layout.MidBot.Measure(MidWidth, Double.PositiveInfinity);
            }
            if (layout.Bottom.IsVisible)
            {
                // Bottom and Basement start at the middle column's x but extend to the right
                // margin, under the right-side parts.
                Bottom = layout.Bottom.Measure(BotWidth, Double.PositiveInfinity);
            }
            if (layout.Basement.IsVisible)
            {
                Basement = layout.Basement.Measure(BotWidth, Double.PositiveInfinity);
            }

            // Ok, calculate the maximum cell height, we need left, mid top, mid bot, right and need the
            // maximum cell height.

            double LeftHeight = Left?.Request.Height ?? 0;
            double LeftMidHeight = LeftMid?.Request.Height ?? 0;
            double MoreHeight = More?.Request.Height ?? 0;
            double RightHeight = Right?.Request.Height ?? 0;
            double RightMidHeight = RightMid?.Request.Height ?? 0;
            double MidTopHeight = MidTop?.Request.Height ?? 0;
            double MidBotHeight = MidBot?.Request.Height ?? 0;

            // The below is where we determine if we need a 'gap,' between
            // the two mids. If both are present, it will join them with 4 points of gap
            double Gap = 0;
            if(MidTop.HasValue && MidBot.HasValue)
            {
                Gap = 4;
            }

            double MidsHeight = MidTopHeight + Gap + MidBotHeight;

            // Worked example: with sides 24 and 40 high and mids of 20 and 18 with a 4 gap (42 in
            // total), the cell height is 42.
            double CellHeight = Math.Max(Math.Max(Math.Max(LeftHeight, LeftMidHeight), Math.Max(MoreHeight, Math.Max(RightHeight, RightMidHeight))), MidsHeight);

            // Now set the measurements :)

            // We need a max cell height for first set but if it isn't set we set their values to null
            if (Left.HasValue && LeftPoint.HasValue)
            {
                // Side parts are given the full cell height, so their own content alignment
                // decides where they sit vertically.
                LeftRect = new Rectangle(LeftPoint.Value, new Size(Left.Value.Request.Width, CellHeight));
            }
            if (LeftMid.HasValue && LeftMidPoint.HasValue)
            {
                LeftMidRect = new Rectangle(LeftMidPoint.Value, new Size(LeftMid.Value.Request.Width, CellHeight));
            }
            if (More.HasValue && MorePoint.HasValue)
            {
                MoreRect = new Rectangle(MorePoint.Value, new Size(More.Value.Request.Width, CellHeight));
            }
            if (Right.HasValue && RightPoint.HasValue)
            {
                RightRect = new Rectangle(RightPoint.Value, new Size(Right.Value.Request.Width, CellHeight));
            }
            if (RightMid.HasValue && RightMidPoint.HasValue)
            {
                RightMidRect = new Rectangle(RightMidPoint.Value, new Size(RightMid.Value.Request.Width, CellHeight));
            }

            // Ok now compute the stuff about the middle section in the
            // center of the height. The mid section is different because
            // this is where the height actually matters
            double MidY = TopPlacement;

            // First we determine if the mids are the same height as the cell, that is if they need to
            // be centered. So, we only do this if they aren't

            if (!MidsHeight.Equals(CellHeight))
            {
                // This adds a little bit of padding so that the spread occurs not just
                // from the top but from the middle
                double SpreadPadding = (CellHeight - MidsHeight) / 2;
                MidY += SpreadPadding;
            }

            if (MidTop.HasValue)
            {
                MidTopRect = new Rectangle(new Point(MidX, MidY), new Size(MidWidth, MidTop.Value.Request.Height));
                MidY += MidTopHeight;
            }

            // Here we determine whether we actually use the gap
            MidY += Gap;

            if (MidBot.HasValue)
            {
                MidBotRect = new Rectangle(new Point(MidX, MidY), new Size(MidWidth, MidBot.Value.Request.Height));
                MidY += MidBotHeight;
            }


            // Ok, now we need to acutally set the height that the cell used
            TopPlacement += CellHeight;
            // Bottom margin of the main row. Bottom and Basement start below this.
            TopPlacement += 8;

            if (Bottom.HasValue)
            {
                BottomRect = new Rectangle(new Point(MidX, TopPlacement), new Size(Bottom.Value.Request.Width, Bottom.Value.Request.Height));
                TopPlacement += BottomRect.Value.Height;
                TopPlacement += 4;
            }
            if (Basement.HasValue)
            {
                BasementRect = new Rectangle(new Point(MidX, TopPlacement), new Size(Basement.Value.Request.Width, Basement.Value.Request.Height));
                TopPlacement += BasementRect.Value.Height;
                TopPlacement += 4;
            }

            // Add some extra bottom padding when there is a bottom section
            if (Bottom.HasValue || Basement.HasValue)
            {
                TopPlacement += 4;
            }

            Width = width;
            Height = TopPlacement;

            // Now adjust layouts if height is too low

            if (Height < minimum_height)
            {
                // Centres all content vertically in the minimum height. For example, with minimum
                // 60 and computed 44, everything moves down by 8.
                double adjustment = (minimum_height - Height) / 2;
                LeftRect = ShiftRect(LeftRect, 0, adjustment);
                LeftMidRect = ShiftRect(LeftMidRect, 0, adjustment);
                MoreRect = ShiftRect(MoreRect, 0, adjustment);
                RightRect = ShiftRect(RightRect, 0, adjustment);
                RightMidRect = ShiftRect(RightMidRect, 0, adjustment);
                MidTopRect = ShiftRect(MidTopRect, 0, adjustment);
                MidBotRect = ShiftRect(MidBotRect, 0, adjustment);
                BottomRect = ShiftRect(BottomRect, 0, adjustment);
                BasementRect = ShiftRect(BasementRect, 0, adjustment);

                Height = minimum_height;
            }
        }

        /// <summary>
        /// Returns a moved copy, because Rectangle is a struct held in a nullable. Null is passed
        /// through unchanged.
        /// </summary>
        Rectangle? ShiftRect(Rectangle? rect, double x = 0, double y = 0)
        {
            if (rect.HasValue)
            {
                rect = new Rectangle(new Point(rect.Value.X + x, rect.Value.Y + y), rect.Value.Size);
            }
            return rect;
        }


        public Size TotalSize
        {
            get
            {
                return new Size(Width, Height);
            }
        }
    }

    /// <summary>
    /// Row layout whose nine slots are assigned through the public fields, not through Children.
    /// </summary>
    public class ListDetailCellLayout : Layout<View>
    {
        // Measurements cached to avoid multiple measurements from happening
        Dictionary<Size, ListDetailCellLayoutData> layoutDataCache = new Dictionary<Size, ListDetailCellLayoutData>();

        public double MinimumHeight = 0;

        public View Left;
        public View LeftMid;
        public View MidTop;
        public View MidBot;
        public View Bottom;
        public View Basement;
        public View RightMid;
        public View Right;
        public View More;

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // Load from cache if layouts have been cached
            ListDetailCellLayoutData layoutData = null;
            var size = new Size(width, height);

            // LayoutChildren does not add to the cache. Only OnMeasure fills it, so a size that
            // was never measured is recomputed on every layout pass.
            if (layoutDataCache.ContainsKey(size))
            {
                layoutData = layoutDataCache[size];
            }

            // Calculate layout of child views
            if (layoutData == null)
            {
                layoutData = new ListDetailCellLayoutData(this, width, height, MinimumHeight);
            }

            // Layout has been calculated now actually set visual layout
            if (layoutData.LeftRect.HasValue)
            {
                LayoutChildIntoBoundingRegion(Left, layoutData.LeftRect.Value);
            }
            if (layoutData.LeftMidRect.HasValue)
            {
                LayoutChildIntoBoundingRegion(LeftMid, layoutData.LeftMidRect.Value);
            }
            if (layoutData.RightMidRect.HasValue)
            {
                LayoutChildIntoBoundingRegion(RightMid, layoutData.RightMidRect.Value);
            }
            if(layoutData.RightRect.HasValue)
            {
                LayoutChildIntoBoundingRegion(Right, layoutData.RightRect.Value);
            }
            if (layoutData.MoreRect.HasValue)
            {
                LayoutChildIntoBoundingRegion(More, layoutData.MoreRect.Value);
            }
            if (layoutData.MidTopRect.HasValue)
            {
                LayoutChildIntoBoundingRegion(MidTop, layoutData.MidTopRect.Value);
            }
            if (layoutData.MidBotRect.HasValue)
            {
                LayoutChildIntoBoundingRegion(MidBot, layoutData.MidBotRect.Value);
            }
            if (layoutData.BottomRect.HasValue)
            {
                LayoutChildIntoBoundingRegion(Bottom, layoutData.BottomRect.Value);
            }
            if (layoutData.BasementRect.HasValue)
            {
                LayoutChildIntoBoundingRegion(Basement, layoutData.BasementRect.Value);
            }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = new Size(widthConstraint, heightConstraint);

            if (layoutDataCache.ContainsKey(size))
            {
                // Return cached layout data size
                return new SizeRequest(layoutDataCache[size].TotalSize);
            }

            var layoutData = new ListDetailCellLayoutData(this, widthConstraint, heightConstraint, MinimumHeight);
            layoutDataCache.Add(size, layoutData);
            return new SizeRequest(layoutData.TotalSize);
        }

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
    }
}
