namespace Messenger.Commons
{
    /// <summary>
    /// A window's rectangle, used to snap floating windows to each other.
    /// </summary>
    public class WindowBound
    {
        /// <summary>
        /// Which side of the other window this one is close to: Left means this window's right
        /// edge is near the other's left edge, Top means this window's bottom edge is near the
        /// other's top edge, and so on.
        /// </summary>
        public enum BoundType
        {
            None,
            Left,
            Right,
            Top,
            Bottom
        }

        /// <summary>
        /// Edges closer than this (WPF units) snap together.
        /// </summary>
        private const double SnapDistance = 10;

        private double _left;
        private double _top;
        private double _width;
        private double _height;

        public WindowBound(double left, double top, double width, double height)
        {
            UpdateValues(left, top, width, height);
        }

        public void UpdateValues(double left, double top, double width, double height)
        {
            _left = left;
            _top = top;
            _width = width;
            _height = height;
        }

        private double Right
        {
            get { return _left + _width; }
        }

        private double Bottom
        {
            get { return _top + _height; }
        }

        /// <summary>
        /// The side of other that this window is within SnapDistance of, while the two overlap
        /// along that side. None for a null other (a window not loaded yet), for the same bound,
        /// and when no edge is close. Example: this at Left 395, Width 300 and other at Left 700
        /// with overlapping tops gives Left (695 is within 10 of 700).
        /// </summary>
        public BoundType WhatBound(WindowBound other)
        {
            if (other == null || ReferenceEquals(other, this))
            {
                return BoundType.None;
            }

            bool overlapVertically = _top < other.Bottom && Bottom > other._top;
            bool overlapHorizontally = _left < other.Right && Right > other._left;

            if (overlapVertically)
            {
                if (System.Math.Abs(Right - other._left) <= SnapDistance)
                {
                    return BoundType.Left;
                }
                if (System.Math.Abs(_left - other.Right) <= SnapDistance)
                {
                    return BoundType.Right;
                }
            }

            if (overlapHorizontally)
            {
                if (System.Math.Abs(Bottom - other._top) <= SnapDistance)
                {
                    return BoundType.Top;
                }
                if (System.Math.Abs(_top - other.Bottom) <= SnapDistance)
                {
                    return BoundType.Bottom;
                }
            }

            return BoundType.None;
        }
    }
}
