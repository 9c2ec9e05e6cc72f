/*
 * Reads the screen scale factors once, on first use, from the device transform of a temporary
 * default window source. X and Y stay 0 if that source has no composition target.
 */
using System.Windows.Interop;

namespace Messenger.Commons
{
    public class Dpi
    {
        static Dpi()
        {
            using (var source = new HwndSource(new HwndSourceParameters()))
            {
                if (source.CompositionTarget != null)
                {
                    var matrix = source.CompositionTarget.TransformToDevice;
                    X = (float)matrix.M11;
                    Y = (float)matrix.M22;
                }
            }
        }

        public static float X { get; private set; }
        public static float Y { get; private set; }
    }
}
