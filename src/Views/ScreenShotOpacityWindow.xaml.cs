/*
 * Lets the user drag out a rectangle over this window and hands its screen-pixel bounds to the
 * owning ChatWindow's SaveToClipboard. A left-button press captures the mouse and records the
 * start point, and each mouse move while dragging updates the end point, the red highlight
 * rectangle and a size popup. Release closes the window and sends the region, scaled by
 * Commons.Dpi, to the chat window. Escape closes the window without capturing anything.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media;

namespace Messenger.Views
{
    /// <summary>
    /// Interaction logic for ScreenShotOpacityWindow.xaml
    /// </summary>
    public partial class ScreenShotOpacityWindow : Window
    {
        private ChatWindow _chatWindow;
        private bool _isDragging;
        /// <summary>
        /// Start and end are in Grid coordinates; _end is cleared at each press so no region exists
        /// until the mouse moves.
        /// </summary>
        private Point? _start = null;
        private Point? _end = null;
        /// <summary>
        /// Created lazily on the first press and reused for every later drag.
        /// </summary>
        private Rectangle _currentRect = null;

        public ScreenShotOpacityWindow(ChatWindow chatWindow)
        {
            this.InitializeComponent();
            this._chatWindow = chatWindow;
        }

        private void OnKeyHandle(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing on the Grid keeps move and release events arriving even when the pointer
            // leaves the Grid.
            Grid.CaptureMouse();
            if (_currentRect == null)
                CreteRectangle();
        }

        private void WindowMouseMove(object Sender, MouseEventArgs E)
        {
            if (this._isDragging)
            {
                // The size text is refreshed even when the region is null so that it collapses,
                // but the highlight only moves for a valid region.
                this._end = new Point?(E.GetPosition(this.Grid));
                Rect? region = this.GetRegion();
                this.UpdateSizeDisplay(region);
                if (!region.HasValue)
                    return;
                this.HighlightRegion(region.Value);
            }
        }

        private void WindowMouseLeftButtonDown(object Sender, MouseButtonEventArgs E)
        {
            this._isDragging = true;
            this._start = new Point?(E.GetPosition(this.Grid));
            this._end = new Point?();
        }

        private void WindowMouseLeftButtonUp(object Sender, MouseButtonEventArgs E)
        {
            if (!this._isDragging)
                return;
            Point position = E.GetPosition(this.Grid);
            Point? start = this._start;
            // A release at the exact start point leaves _end as set by the last move; a click with
            // no move leaves it null, so nothing is captured and the window stays open.
            if (start.HasValue ? position != start.GetValueOrDefault() : true)
                this._end = new Point?(E.GetPosition(this.Grid));
            if (this._end.HasValue)
            {
                Point? end = this._end;
                Point _end = end.Value;
                this.ReleaseMouseCapture();
                this.SetRectangleProperty();
                popSize.IsOpen = false;
                // The region is computed after Close; it reads only the stored points and the
                // window's Left and Top.
                Close();
                System.Drawing.Rectangle? region = this.GetRegionScaled();
                if (region.HasValue)
                {
                    System.Drawing.Rectangle m = region.Value;
                    this._chatWindow.SaveToClipboard(m.Left, m.Top, m.Width, m.Height);
                }
            }
        }

        private Rect? GetRegion()
        {
            // Corners are reordered so a drag in any direction works: start (100,50) and end
            // (40,80) give Rect(40,50,60,30); a width or height under 0.01 yields null.
            if (!_start.HasValue || !_end.HasValue)
                return new Rect?();
            Point end = _end.Value;
            Point start = _start.Value;
            if (end.X < start.X)
            {
                double x = start.X;
                start.X = end.X;
                end.X = x;
            }
            if (end.Y < start.Y)
            {
                double y = start.Y;
                start.Y = end.Y;
                end.Y = y;
            }
            double width = end.X - start.X;
            double height = end.Y - start.Y;
            if (width < 0.01 || height < 0.01)
                return new Rect?();
            return new Rect?(new Rect(start.X, start.Y, width, height));
        }

        private System.Drawing.Rectangle? GetRegionScaled()
        {
            Rect? region = GetRegion();
            if (!region.HasValue)
                return new System.Drawing.Rectangle?();
            Rect m = region.Value;
            // Converts from window-relative units to screen pixels: Left 10, X 40, width 60 and
            // Dpi.X 1.5 give x 75 and width 90.
            return new System.Drawing.Rectangle?(new System.Drawing.Rectangle((int)((this.Left + m.X) * (double)Commons.Dpi.X), (int)((this.Top + m.Y) * (double)Commons.Dpi.Y), (int)((double)m.Width * (double)Commons.Dpi.X), (int)((double)m.Height * (double)Commons.Dpi.Y)));
        }

        private void HighlightRegion(Rect Region)
        {
            // A 3-unit margin around the selection keeps the red 2-unit stroke outside it:
            // Rect(40,50,60,30) draws at (37,47) with size 66x36.
            int padding = 3;
            Rect rect = new Rect(Region.X - (double)padding, Region.Y - (double)padding, Region.Width + 2.0 * (double)padding, Region.Height + 2.0 * (double)padding);
            this._currentRect.Margin = new Thickness(rect.X, rect.Y, 0.0, 0.0);
            this._currentRect.Width = rect.Width;
            this._currentRect.Height = rect.Height;
        }

        private void UpdateSizeDisplay(Rect? Rect)
        {
            if (!Rect.HasValue)
            {
                this.popText.Visibility = Visibility.Collapsed;
            }
            else
            {
                Rect rect = Rect.Value;
                // Sizes are truncated to whole units and shown next to the current end point.
                popText.Text = string.Format("{0} x {1}", (int)rect.Width, (int)rect.Height);
                popText.Visibility = Visibility.Visible;
                popSize.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
                if (_end.HasValue)
                {
                    popSize.HorizontalOffset = _end.Value.X;
                    popSize.VerticalOffset = _end.Value.Y;
                }

                popSize.IsOpen = true;
            }
        }

        private void SetRectangleProperty()
        {
            _currentRect.Opacity = 1;
            _currentRect.Fill = new SolidColorBrush(Colors.Transparent);
            _currentRect.Stroke = new SolidColorBrush(Colors.White);
            // An empty dash array gives a solid outline.
            _currentRect.StrokeDashArray = new DoubleCollection();
        }

        private void CreteRectangle()
        {
            _currentRect = new Rectangle();
            _currentRect.Stroke = new SolidColorBrush(Colors.Red);
            _currentRect.StrokeThickness = 2;
            _currentRect.Opacity = 1;
            // Left/Top alignment makes the Margin set in HighlightRegion act as an absolute offset
            // within the Grid.
            _currentRect.HorizontalAlignment = HorizontalAlignment.Left;
            _currentRect.VerticalAlignment = VerticalAlignment.Top;
            Grid.Children.Add(_currentRect);
        }
    }
}
