using System.Windows;

namespace Messenger.Commons
{
    /// <summary>
    /// A monitor, in WPF units (device pixels divided by the Dpi scale).
    /// </summary>
    public class WpfScreen
    {
        private readonly System.Windows.Forms.Screen _screen;

        private WpfScreen(System.Windows.Forms.Screen screen)
        {
            _screen = screen;
        }

        /// <summary>
        /// The monitor that contains the point (left, top) given in WPF units, or the nearest one
        /// when no monitor contains it.
        /// </summary>
        public static WpfScreen GetScreenFrom(double left, double top)
        {
            System.Drawing.Point point = new System.Drawing.Point((int)(left * ScaleX), (int)(top * ScaleY));
            return new WpfScreen(System.Windows.Forms.Screen.FromPoint(point));
        }

        /// <summary>
        /// The monitor's area without the taskbar and docked bars.
        /// </summary>
        public Rect WorkingArea
        {
            get
            {
                System.Drawing.Rectangle area = _screen.WorkingArea;
                return new Rect(area.X / ScaleX, area.Y / ScaleY, area.Width / ScaleX, area.Height / ScaleY);
            }
        }

        // Dpi stays 0 without a CompositionTarget; pixels are then taken as WPF units.
        private static double ScaleX
        {
            get { return Dpi.X > 0 ? Dpi.X : 1.0; }
        }

        private static double ScaleY
        {
            get { return Dpi.Y > 0 ? Dpi.Y : 1.0; }
        }
    }
}
