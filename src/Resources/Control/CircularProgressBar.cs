/*
 * Adds no logic of its own: OnRender draws the ring from Percentage and BackPercentage, and both
 * are registered with AffectsRender, so setting either one makes WPF redraw the control. The ring
 * is centred and sized from the smaller of ActualWidth and ActualHeight.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Messenger.Resources.Control
{
    /// <summary>
    /// A ring drawn in Foreground, clockwise from the top: the arc covers Percentage out of
    /// BackPercentage (the full value). Nothing is drawn while either is 0.
    /// </summary>
    public class CircularProgressBar : System.Windows.Controls.Control
    {
        /// <summary>
        /// Pen width, also subtracted from the smaller side so that the stroke, which is centred on
        /// the radius, stays inside: a 20 x 30 control gets radius (20 - 3) / 2 = 8.5 and an outer
        /// edge at 10.
        /// </summary>
        private const double ArcThickness = 3;

        #region Dependency Property
        public static readonly DependencyProperty PercentageProperty =
            DependencyProperty.Register("Percentage", typeof(double), typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty BackPercentageProperty =
            DependencyProperty.Register("BackPercentage", typeof(double), typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        #region Property
        public double Percentage
        {
            get { return (double)GetValue(PercentageProperty); }
            set { SetValue(PercentageProperty, value); }
        }

        public double BackPercentage
        {
            get { return (double)GetValue(BackPercentageProperty); }
            set { SetValue(BackPercentageProperty, value); }
        }
        #endregion

        #region Method
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            double radius = (Math.Min(ActualWidth, ActualHeight) - ArcThickness) / 2;
            // Testing BackPercentage here also keeps the division below from dividing by zero; a
            // side of 3 pixels or less leaves no room.
            if (Percentage <= 0 || BackPercentage <= 0 || radius <= 0)
                return;

            var pen = new Pen(Foreground, ArcThickness);
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            double fraction = Math.Min(Percentage / BackPercentage, 1);
            if (fraction >= 1)
            {
                // An arc that ends where it starts is not drawn, so a full ring has to be an
                // ellipse.
                drawingContext.DrawEllipse(null, pen, center, radius, radius);
                return;
            }

            double angle = fraction * 2 * Math.PI;
            // The angle runs clockwise from 12 o'clock, and y is subtracted because screen y grows
            // downward: fraction 0.25 gives pi/2 and an end at (center.X + radius, center.Y).
            var end = new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));
            var arc = new StreamGeometry();
            using (StreamGeometryContext context = arc.Open())
            {
                context.BeginFigure(new Point(center.X, center.Y - radius), false, false);
                // Past half a turn the large-arc flag is needed, or ArcTo would take the short way
                // to the same end point.
                context.ArcTo(end, new Size(radius, radius), 0, angle > Math.PI, SweepDirection.Clockwise, true, false);
            }
            arc.Freeze();
            drawingContext.DrawGeometry(null, pen, arc);
        }
        #endregion
    }
}
