/*
 * Holds a window's size and position as bindable properties and stores them per Tag in the
 * SETTINGS registry section through the Setting singleton. Each constructor fills the fields from
 * its arguments and then calls Load. Load reads the stored values, can dock the window beside a
 * parent setting with a 5-unit gap and can add a 30-unit stair offset. It then pulls the position
 * back inside the monitor's working area and moves the window to the other side of the parent when
 * it had to shift. Save writes the values back, and subclasses add their own state through
 * LoadMore and SaveMore.
 */
using System;
using System.Windows;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.ViewModels;

namespace Messenger.Commons
{
    public class WindowSettings : ViewModelBase
    {
        #region properties
        /// <summary>
        /// Prefix for every registry value name; for example, Tag "Chat" stores ChatWidth,
        /// ChatHeight, ChatLeft, ChatTop and ChatLastDockLocation.
        /// </summary>
        public string Tag { get; private set; }
        /// <summary>
        /// When false, Load reads nothing and Save writes nothing. The Window-based constructor
        /// builds its parent snapshot this way; the other constructors that omit it leave it true.
        /// </summary>
        private bool _useRegistry = true;
        /// <summary>
        /// Geometry the window docks against. When it is null, AdjustLocationByParentWindow and
        /// Dock return early.
        /// </summary>
        private WindowSettings _parentSetting;
        private WindowSettingsDockLocation _dockLocation;
        private Thickness? _margin;

        /// <summary>
        /// The setters raise PropertyChanged, but the constructors and Load write the backing
        /// fields directly, so no notifications fire during construction.
        /// </summary>
        protected double _width;
        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                OnPropertyChanged("Width");
            }
        }

        protected double _height;

        public double Height
        {
            get { return _height; }
            set
            {
                _height = value; OnPropertyChanged("Height");
            }
        }

        protected double _left;
        public double Left
        {
            get { return _left; }
            set
            {
                _left = value; OnPropertyChanged("Left");
            }
        }

        protected double _top;
        public double Top
        {
            get { return _top; }
            set
            {
                _top = value; OnPropertyChanged("Top");
            }
        }

        /// <summary>
        /// When true, AdjustLocationByMonitor adds the stair offset chosen in Load before it checks
        /// the edges.
        /// </summary>
        protected bool _stairOption;
        public bool StaireOption
        {
            get { return _stairOption; }
            set
            {
                _stairOption = value;
                OnPropertyChanged("StaireOption");
            }
        }

        public bool UseRegistry
        {
            get { return _useRegistry; }
            set
            {
                _useRegistry = value;
                OnPropertyChanged("UseRegistry");
            }
        }

        /// <summary>
        /// Changing Parent after construction does not run Load again, so the stored position is
        /// not recomputed.
        /// </summary>
        public WindowSettings Parent
        {
            get { return _parentSetting; }
            set
            {
                _parentSetting = value;
                OnPropertyChanged("Parent");
            }
        }
        public WindowSettingsDockLocation DockLocation
        {
            get { return _dockLocation; }
            set
            {
                _dockLocation = value;
                OnPropertyChanged("DockLocation");
            }
        }

        /// <summary>
        /// Returns the opposite side (Left and Right, LeftBottom and RightBottom, Top and Bottom
        /// swap) and also stores it in DockLocation. None, Same and any other value pass through
        /// unchanged.
        /// </summary>
        public WindowSettingsDockLocation ContrastDock(WindowSettingsDockLocation dockStyle)
        {
            var resultDock = dockStyle;
            if (dockStyle == WindowSettingsDockLocation.Right)
            {
                resultDock = WindowSettingsDockLocation.Left;
            }
            else if (dockStyle == WindowSettingsDockLocation.RightBottom)
            {
                resultDock = WindowSettingsDockLocation.LeftBottom;
            }
            else if (dockStyle == WindowSettingsDockLocation.Left)
            {
                resultDock = WindowSettingsDockLocation.Right;
            }
            else if (dockStyle == WindowSettingsDockLocation.LeftBottom)
            {
                resultDock = WindowSettingsDockLocation.RightBottom;
            }
            else if (dockStyle == WindowSettingsDockLocation.Top)
            {
                resultDock = WindowSettingsDockLocation.Bottom;
            }
            else if (dockStyle == WindowSettingsDockLocation.Bottom)
            {
                resultDock = WindowSettingsDockLocation.Top;
            }

            DockLocation = resultDock;

            return resultDock;
        }

        /// <summary>
        /// Negates all four sides, so (5,0,0,0) becomes (-5,0,0,0), and null stays null. Unlike
        /// ContrastDock, it changes no state.
        /// </summary>
        public Thickness? ContrastMargin(Thickness? margin)
        {
            Thickness? resultMargin = null;
            if (margin != null)
            {
                resultMargin = new Thickness()
                {
                    Left = margin.Value.Left * -1,
                    Top = margin.Value.Top * -1,
                    Right = margin.Value.Right * -1,
                    Bottom = margin.Value.Bottom * -1
                };

            }
            return resultMargin;
        }

        private Thickness? Margin
        {
            get { return _margin; }
            set
            {
                _margin = value;
                OnPropertyChanged("Margin");
            }
        }
        #endregion
        #region constructor

        /// <summary>
        /// Left and top are passed to Load as overrides; a value of 0 lets the stored coordinate
        /// through.
        /// </summary>
        public WindowSettings(string tag, double baseWidth = 500, double baseHeight = 500, double left = 0, double top = 0, bool staireOption = false, bool useRegistry = true)
        {
            Tag = tag;
            _width = baseWidth;
            _height = baseHeight;
            _left = left;
            _top = top;
            _stairOption = staireOption;
            _useRegistry = useRegistry;
            Load(baseWidth, baseHeight, left, top);
        }

        /// <summary>
        /// Load receives 0,0, so the position comes from the registry and is then replaced by the
        /// docked position when dockStyle docks.
        /// </summary>
        public WindowSettings(string tag, WindowSettings parentSetting, WindowSettingsDockLocation dockStyle, double baseWidth = 500, double baseHeight = 500, bool staireOption = false)
        {
            Tag = tag;
            _width = baseWidth;
            _height = baseHeight;
            _parentSetting = parentSetting;
            _dockLocation = dockStyle;
            _stairOption = staireOption;

            Load(baseWidth, baseHeight, 0, 0);
        }

        /// <summary>
        /// Copies the parent Window's current size and position into a WindowSettings that does not
        /// use the registry, with every value 0 when parentWindow is null. That copy runs its own
        /// Load, so its position is also pulled onto the working area, and later moves of the
        /// window do not reach it.
        /// </summary>
        public WindowSettings(string tag, Window parentWindow, WindowSettingsDockLocation dockStyle, double baseWidth = 500, double baseHeight = 500, bool staireOption = false)
        {
            Tag = tag;
            _width = baseWidth;
            _height = baseHeight;
            _parentSetting = new WindowSettings(tag + "parent", parentWindow?.Width ?? 0, parentWindow?.Height ?? 0, parentWindow?.Left ?? 0, parentWindow?.Top ?? 0, false, false);
            _dockLocation = dockStyle;
            _stairOption = staireOption;
            Load(baseWidth, baseHeight);
        }

        #endregion

        /// <summary>
        /// DockLocation is saved as its enum name, which Load parses back with Enum.TryParse.
        /// SaveMore runs only when registry use is on.
        /// </summary>
        public void Save()
        {
            if (_useRegistry)
            {
                var setting = Messenger.Models.Setting.Instance();
                setting.SaveRegistry("SETTINGS", Tag + "Width", _width);
                setting.SaveRegistry("SETTINGS", Tag + "Height", _height);
                setting.SaveRegistry("SETTINGS", Tag + "Left", _left);
                setting.SaveRegistry("SETTINGS", Tag + "Top", _top);
                setting.SaveRegistry("SETTINGS", Tag + "LastDockLocation", DockLocation.ToString());
                SaveMore();
            }
        }

        /// <summary>
        /// When registry use is off, every value is an empty string, so the constructor values
        /// stay. A stored value that is not a string becomes null through "as" and is treated as
        /// missing.
        /// </summary>
        private void Load(double baseWidth = 200, double baseHeight = 200, double baseLeft = 0, double baseTop = 0)
        {
            var setting = Messenger.Models.Setting.Instance();
            var bWidth = _useRegistry ? setting.LoadRegistry("SETTINGS", Tag + "Width") as string : "";
            var bHeight = _useRegistry ? setting.LoadRegistry("SETTINGS", Tag + "Height") as string : "";
            var bLeft = _useRegistry ? setting.LoadRegistry("SETTINGS", Tag + "Left") as string : "";
            var bTop = _useRegistry ? setting.LoadRegistry("SETTINGS", Tag + "Top") as string : "";
            var bDockLocation = _useRegistry ? setting.LoadRegistry("SETTINGS", Tag + "LastDockLocation") as string : "";

            WindowSettingsDockLocation lastDockLocation;
            if (!Enum.TryParse(bDockLocation, out lastDockLocation))
            {
                lastDockLocation = WindowSettingsDockLocation.None;
            }

            // A dock style passed to the constructor takes priority over the stored one; the
            // stored location is used only when that style is None.
            if (_dockLocation != WindowSettingsDockLocation.None)
            {
                lastDockLocation = _dockLocation;
            }

            DockLocation = lastDockLocation;

            if (!String.IsNullOrWhiteSpace(bLeft))
            {
                _left = StringUtils.ToDouble(bLeft);
            }

            if (!String.IsNullOrWhiteSpace(bTop))
            {
                _top = StringUtils.ToDouble(bTop);
            }

            if (!String.IsNullOrWhiteSpace(bWidth))
            {
                _width = StringUtils.ToDouble(bWidth);
                if (_width < 0) _width = baseWidth;
            }

            if (!String.IsNullOrWhiteSpace(bHeight))
            {
                _height = StringUtils.ToDouble(bHeight);
                if (_height < 0) _height = baseHeight;
            }

            // Stair offsets by dock location are Left (-30, +30), Right (+30, +30), Top (0, -30)
            // and Bottom (0, +30); all other locations give (+30, +30). They take effect only when
            // _stairOption is set.
            int stairLeft = 30;
            int stairTop = 30;

            switch (lastDockLocation)
            {
                case WindowSettingsDockLocation.Left:
                    stairLeft = stairLeft * -1;
                    break;
                case WindowSettingsDockLocation.Right:
                    stairLeft = Math.Abs(stairLeft);
                    break;
                case WindowSettingsDockLocation.Top:
                    stairTop = stairTop * -1;
                    stairLeft = 0;
                    break;
                case WindowSettingsDockLocation.Bottom:
                    stairTop = Math.Abs(stairTop);
                    stairLeft = 0;
                    break;
            }

            // Any base value other than 0 overrides the stored one. A base of 0 uses the
            // stored value, or 0 when nothing is stored.
            var left = baseLeft != 0 ? baseLeft : StringUtils.ToDouble(bLeft);
            var top = baseTop != 0 ? baseTop : StringUtils.ToDouble(bTop);

            // For a docking style with a parent, this replaces left and top with a spot beside the
            // parent plus the gap. Stored coordinates therefore matter only for None or when there
            // is no parent.
            AdjustLocationByParentWindow(ref left, ref top);

            // The stair offset is added only in this call; the re-checks below pass 0,0.
            var needContrastDock = AdjustLocationByMonitor(ref left, ref top, stairLeft, stairTop);

            // A move onto the screen triggers redocking on the opposite side. For example, a Right
            // dock that ran past the right edge moves to Left. If that side also needs clamping,
            // it flips back and is clamped in place, and the gap is then added for resultDock.
            if (needContrastDock)
            {
                var resultDock = ContrastDock(_dockLocation);

                Dock(resultDock, ref left, ref top);

                if (AdjustLocationByMonitor(ref left, ref top, 0, 0))
                {
                    var resultDockAgainin = ContrastDock(resultDock);
                    Dock(resultDockAgainin, ref left, ref top);
                    AdjustLocationByMonitor(ref left, ref top, 0, 0);
                }

                AdjustMargin(resultDock, ref left, ref top);
            }

            // Only the final position is written here; width and height were already set above.
            _left = left;
            _top = top;

            LoadMore();
        }

        /// <summary>
        /// Looks up the screen for the point through WpfScreen.GetScreenFrom and clamps the window
        /// inside that screen's working area with a 10-unit inset. It returns true when any edge
        /// check moved it. Example: working area X 0 and width 1920, window width 500, left 1600;
        /// 1600 + 500 &gt; 1920, so left becomes 1920 - 500 - 10 = 1410.
        /// </summary>
        protected bool AdjustLocationByMonitor(ref double doubleLeft, ref double doubleTop, int stairLeft = 30, int stairTop = 30)
        {
            bool needContrastDock = false;
            var screen = WpfScreen.GetScreenFrom(doubleLeft, doubleTop);
            var workingArea = screen.WorkingArea;

            // The checks below are split by whether the working area starts at a negative
            // coordinate. When Y is negative, only the bottom edge is checked.
            var xDirection = workingArea.Location.X < 0 ? Direction.Minus : Direction.Plus;
            var yDirection = workingArea.Location.Y < 0 ? Direction.Minus : Direction.Plus;

            //만약 계단식 위치 배치를 요청했을 시 
            doubleLeft = _stairOption ? doubleLeft + stairLeft : doubleLeft;
            doubleTop = _stairOption ? doubleTop + stairTop : doubleTop;

            if (xDirection == Direction.Plus)
            {
                //오른쪽으로 벗어난 경우
                if (doubleLeft + Width > workingArea.Width + workingArea.Location.X)
                {
                    doubleLeft = workingArea.Width + workingArea.Location.X - Width - 10;
                    needContrastDock = true;
                }
            }

            //왼쪽으로 벗어난 경우
            if (xDirection == Direction.Plus)
            {
                if (doubleLeft < workingArea.Location.X)
                {
                    doubleLeft = workingArea.Location.X + 10;
                    needContrastDock = true;
                }
            }


            if (xDirection == Direction.Minus && doubleLeft < workingArea.X)
            {
                doubleLeft = workingArea.X + 10;
                needContrastDock = true;
            }

            if (xDirection == Direction.Minus && doubleLeft + Width > workingArea.X + workingArea.Width)
            {
                doubleLeft = workingArea.X + workingArea.Width - Width - 10;
                needContrastDock = true;
            }

            if (yDirection == Direction.Plus)
            {
                if (doubleTop + Height > workingArea.Height + workingArea.Location.Y)
                {
                    doubleTop = workingArea.Height + workingArea.Y - _height - 10;
                    needContrastDock = true;
                }
            }


            if (yDirection == Direction.Plus && doubleTop < workingArea.Y)
            {
                doubleTop = workingArea.Y + 10;
                needContrastDock = true;
            }

            if (yDirection == Direction.Minus)
            {
                if (doubleTop + Height > workingArea.Height + workingArea.Location.Y)
                {
                    doubleTop = workingArea.Location.Y + workingArea.Height - _height - 10;
                    needContrastDock = true;
                }
            }
            return needContrastDock;
        }

        /// <summary>
        /// Does nothing without a parent. Otherwise it docks for _dockLocation and adds the gap;
        /// for example, a parent at Left 100 with Width 400 and a Right dock gives left 500, then
        /// 505.
        /// </summary>
        protected void AdjustLocationByParentWindow(ref double left, ref double top)
        {
            if (_parentSetting == null) return;

            Dock(_dockLocation, ref left, ref top);
            AdjustMargin(_dockLocation, ref left, ref top);

        }

        /// <summary>
        /// Left and Top margins move the point right or down, Right and Bottom margins move it left
        /// or up, and a null margin leaves it unchanged.
        /// </summary>
        private void AdjustMargin(Thickness? margin, ref double left, ref double top)
        {
            if (margin != null)
            {
                left = left + margin.Value.Left;
                left = left + (margin.Value.Right * -1);
                top = top + margin.Value.Top;
                top = top + (margin.Value.Bottom * -1);
            }
        }

        /// <summary>
        /// Adds a 5-unit gap away from the parent: Left docks move 5 further left, Right docks 5
        /// right, Top 5 up and Bottom 5 down. None and Same get no gap.
        /// </summary>
        private void AdjustMargin(WindowSettingsDockLocation dockStyle, ref double left, ref double top)
        {
            Thickness? margin = null;
            if (dockStyle == WindowSettingsDockLocation.Left || dockStyle == WindowSettingsDockLocation.LeftBottom)
            {
                margin = new Thickness(0, 0, 5, 0);
            }
            else if (dockStyle == WindowSettingsDockLocation.Top)
            {
                margin = new Thickness(0, 0, 0, 5);
            }
            else if (dockStyle == WindowSettingsDockLocation.Bottom)
            {
                margin = new Thickness(0, 5, 0, 0);
            }
            else if (dockStyle == WindowSettingsDockLocation.Right || dockStyle == WindowSettingsDockLocation.RightBottom)
            {
                margin = new Thickness(5, 0, 0, 0);
            }
            AdjustMargin(margin, ref left, ref top);
        }


        /// <summary>
        /// Places the window edge to edge with the parent using this window's Width and Height, and
        /// leaves the point unchanged for None. Example for RightBottom: parent Top 200 and Height
        /// 600 with window Height 300 gives top = 200 + 600 - 300 = 500, which lines up the bottom
        /// edges.
        /// </summary>
        private void Dock(WindowSettingsDockLocation dockStyle, ref double left, ref double top)
        {
            if (_parentSetting == null) return;
            switch (dockStyle)
            {
                case WindowSettingsDockLocation.Top:
                    left = _parentSetting.Left;
                    top = (_parentSetting.Top - Height);
                    return;
                case WindowSettingsDockLocation.Bottom:
                    left = _parentSetting.Left;
                    top = (_parentSetting.Top + _parentSetting.Height);
                    return;
                case WindowSettingsDockLocation.Left:
                    left = (_parentSetting.Left - Width);
                    top = _parentSetting.Top;
                    return;
                case WindowSettingsDockLocation.LeftBottom:
                    left = (_parentSetting.Left - Width);
                    top = (_parentSetting.Top + _parentSetting.Height - Height);
                    return;
                case WindowSettingsDockLocation.Right:
                    left = (_parentSetting.Left + _parentSetting.Width);
                    top = _parentSetting.Top;
                    return;
                case WindowSettingsDockLocation.RightBottom:
                    left = (_parentSetting.Left + _parentSetting.Width);
                    top = (_parentSetting.Top + _parentSetting.Height - Height);
                    return;
                case WindowSettingsDockLocation.Same:
                    left = _parentSetting.Left;
                    top = _parentSetting.Top;
                    return;
            }
        }

        /// <summary>
        /// Runs from Load inside the base constructors, before a derived constructor's body has set
        /// its own fields.
        /// </summary>
        protected virtual void LoadMore() { }
        protected virtual void SaveMore() { }

        enum Direction
        {
            Minus = -1,
            Plus = 1
        }

    }
}
