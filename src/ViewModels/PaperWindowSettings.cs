using System;
using System.Windows;
using Messenger.Commons;
using Messenger.Models;

namespace Messenger.ViewModels
{
    /// <summary>
    /// Geometry of the paper box window plus its last box, page size and search mode, all kept in
    /// the registry section SETTINGS under the Tag prefix.
    /// </summary>
    public class PaperWindowSettings : WindowSettings
    {
        public PaperWindowSettings(string tag, double baseWidth, double baseHeight)
            : base(tag, baseWidth, baseHeight)
        {
        }

        // The initializers run before the base constructor, so LoadMore (called from it) finds
        // these defaults and replaces them with the stored values.
        public PaperType PaperType { get; set; } = PaperType.All;

        public PaperViewCountType PaperViewCountType { get; set; } = PaperViewCountType.Ten;

        public PaperSearchMode PaperSearchMode { get; set; } = PaperSearchMode.Normal;

        /// <summary>
        /// Shrinks the window to the working area of the screen it is on.
        /// </summary>
        public void AdjustSize()
        {
            Rect workingArea = WpfScreen.GetScreenFrom(Left, Top).WorkingArea;

            if (Width > workingArea.Width)
            {
                Width = workingArea.Width;
            }

            if (Height > workingArea.Height)
            {
                Height = workingArea.Height;
            }
        }

        /// <summary>
        /// Moves the window back inside the working area of its screen.
        /// </summary>
        public void AdjustLocation()
        {
            double left = Left;
            double top = Top;

            if (AdjustLocationByMonitor(ref left, ref top, 0, 0))
            {
                Left = left;
                Top = top;
            }
        }

        protected override void LoadMore()
        {
            if (!UseRegistry)
            {
                return;
            }

            Setting setting = Setting.Instance();
            PaperType paperType;
            PaperViewCountType paperViewCountType;
            PaperSearchMode paperSearchMode;

            if (Enum.TryParse(setting.LoadRegistry("SETTINGS", Tag + "PaperType") as string, out paperType))
            {
                PaperType = paperType;
            }

            if (Enum.TryParse(setting.LoadRegistry("SETTINGS", Tag + "PaperViewCountType") as string, out paperViewCountType))
            {
                PaperViewCountType = paperViewCountType;
            }

            if (Enum.TryParse(setting.LoadRegistry("SETTINGS", Tag + "PaperSearchMode") as string, out paperSearchMode))
            {
                PaperSearchMode = paperSearchMode;
            }
        }

        protected override void SaveMore()
        {
            Setting setting = Setting.Instance();
            setting.SaveRegistry("SETTINGS", Tag + "PaperType", PaperType.ToString());
            setting.SaveRegistry("SETTINGS", Tag + "PaperViewCountType", PaperViewCountType.ToString());
            setting.SaveRegistry("SETTINGS", Tag + "PaperSearchMode", PaperSearchMode.ToString());
        }
    }
}
