/*
 * Shows one picture in a borderless preview window in one of two modes chosen at construction: a
 * screenshot passed in as bytes, to be edited and sent, or a picture from the chat room, to be
 * browsed page by page. The image sits in a scroll viewer with scale and rotate transforms, driven
 * by a zoom slider, the mouse wheel, drag-panning and a fit/original-size toggle. In screenshot
 * mode an ink canvas can be laid over the image for pen strokes, erasing and movable text boxes.
 * _nowMode decides how keys and clicks are routed, and undo/redo snapshots taken through the view
 * model are copied back into the canvas. Confirm renders the canvas or the current image to bytes,
 * hands them to the chat window's upload call and closes. Position, size and maximized state are
 * read from Setting at startup and written back on state changes and on closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Messenger.Commons;
using Messenger.Commons.Extensions;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Networks;
using Messenger.Resources.Control;
using Messenger.ViewModels;
using WpfAnimatedGif;
using Color = System.Windows.Media.Color;
using Cursors = System.Windows.Input.Cursors;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Messenger.Views
{
    public partial class ImagePreviewWindow
    {
        /// <summary>
        /// Editing states of the screenshot board. Normal hides the ink canvas and shows the image
        /// alone. Draw covers both pen and eraser, since SetEraseMode also sets Draw. Text makes
        /// clicks on the canvas place text boxes instead of ink.
        /// </summary>
        private enum PenEditMode
        {
            Draw = 1,
            Normal = 2,
            Text = 3
        }

        #region 멤버변수 선언

        /// <summary>
        /// Read-only view of the mode chosen by the constructor's mode argument; true means
        /// screenshot editing, false means room picture browsing.
        /// </summary>
        public bool IsScreenShotMode
        {
            get { return _isScreenShotMode; }
        }

        /// <summary>
        /// Overwritten from the constructor's mode argument before LoadPos and the rest of setup
        /// read it.
        /// </summary>
        private bool _isScreenShotMode = true;
        /// <summary>
        /// Source of the room number, the room's picture file list, downloads and uploads; also
        /// told when this window closes.
        /// </summary>
        public ChatWindow _chatWindow;
        /// <summary>
        /// Built with the room and starting message numbers; serves paging, saving, zoom state and
        /// the undo/redo snapshots of the ink canvas.
        /// </summary>
        public ImagePreviewViewModel _viewModel;

        /// <summary>
        /// Created on first ShowDrawboardMenuWindow and then reused; HideDrawboardMenuWindow only
        /// hides it, so it stays null until editing has been opened once.
        /// </summary>
        private DrawboardMenuWindow drawboardMenuWindow;
        /// <summary>
        /// The screenshot bytes as first loaded. They are never replaced by edits, so the ink
        /// canvas background and the plain image can always be rebuilt from them.
        /// </summary>
        private byte[] _screenShotData;

        /// <summary>
        /// Scroll offsets captured on left button down; PreviewImage_MouseMove pans relative to
        /// these.
        /// </summary>
        private double _hOff = 1;
        private double _vOff = 1;
        
        /// <summary>
        /// Pixel size of the current room picture, written when loading starts and again when the
        /// download completes.
        /// </summary>
        private Size _originSize;
        private PenEditMode _nowMode = PenEditMode.Normal;

        /// <summary>
        /// Zoom anchors in image coordinates. The centre point is recorded on rotate and slider
        /// changes and is kept; the mouse point is recorded on a wheel turn and cleared once
        /// ScrollChanged has used it.
        /// </summary>
        private Point? lastCenterPositionOnTarget;
        private Point? lastMousePositionOnTarget;
        /// <summary>
        /// Pointer position in scroll-viewer coordinates at the start of a pan.
        /// </summary>
        private Point _scrollMousePoint = new Point();

        /// <summary>
        /// Whether the draw menu counts as shown. IsDrawing reads a visible canvas with this false
        /// as "editing, menu closed", which makes the edit toggle reopen the menu instead of
        /// leaving editing.
        /// </summary>
        private bool _isDrawboardMenuShow;
        /// <summary>
        /// Set at the end of Window_Loaded, so the size changes of the first layout don't force the
        /// ink canvas visible.
        /// </summary>
        private bool _isWindowLoaded;
        /// <summary>
        /// Diameter of the round eraser. +/- change it by 3 and it never goes below 1.
        /// </summary>
        private int _eraseSize = 10;
        /// <summary>
        /// Debounce for resizing: every SizeChanged restarts it, so EndOfWindowSizeChanged runs
        /// once, 100 ms after the last size change.
        /// </summary>
        private DispatcherTimer _EndOfWindowResizedTimer;

        /// <summary>
        /// _isDown is set when a text box is pressed. _isDragging is set only after the pointer
        /// passes the system drag threshold, so a plain click never moves the box.
        /// </summary>
        private bool _isDown;
        private bool _isDragging;
        /// <summary>
        /// The box's canvas position at the moment of the press; a drag adds the pointer's travel
        /// to it.
        /// </summary>
        private double _originalLeft;
        private double _originalTop;
        /// <summary>
        /// Pointer position on the canvas at the press, used both for the drag threshold and for
        /// the travel.
        /// </summary>
        private Point _startPoint = new Point();
        /// <summary>
        /// The text box shown with a 1-pixel border; arrows, Delete, F2 and drags act on it.
        /// </summary>
        private UIElement _selectedTextbox;
        /// <summary>
        /// One-shot flag: when this code rewrites a text box's Text, the box's next PreviewKeyDown
        /// is skipped so the rewrite isn't repeated.
        /// </summary>
        private bool _isInsideChanged;
        /// <summary>
        /// Gates title-bar dragging in StatusBar_MouseMove. It is set on a title press and cleared
        /// by a double-click toggle or a button release, so the second click of a double click
        /// doesn't start a drag.
        /// </summary>
        private bool _isMouseDraged = true;
        #endregion

        #region 생성자/소멸자

        /// <summary>
        /// mode true opens screenshot editing with inputImageBytes. False browses room pictures
        /// starting at msgSeq, and the picture itself arrives later through ChangeImagePreview. The
        /// timer is created first because resizing can begin during setup. _chatWindow must be set
        /// before the view model is built, because the view model takes its RoomSeq.
        /// </summary>
        public ImagePreviewWindow(ChatWindow chatWindow, bool mode, Image previewImage, string msgSeq, byte[] inputImageBytes = null)
        {
            InitializeComponent();
            InitWindowResizedTimer();
            _isScreenShotMode = mode;
            // Must follow the mode assignment, because LoadPos restores a saved size only for room
            // pictures.
            LoadPos();
            _chatWindow = chatWindow;
            _viewModel = new ImagePreviewViewModel(this, _chatWindow.RoomSeq, msgSeq);
            if (_isScreenShotMode)
            {
                // The screenshot is already in memory, so paging, minimize, the save menu and the
                // loading text are hidden.
                this.Title = System.Windows.Application.Current.FindResource("STR_SCREENSHOTIMAGE_MESSAGE").ToString();
                titleTextBlock.Text = System.Windows.Application.Current.FindResource("STR_SCREENSHOTIMAGE_MESSAGE").ToString();
                this.LoadPreviewImageFrom(inputImageBytes);
                PageBtnGrid.Visibility = Visibility.Collapsed;
                WindowMinBtn.Visibility = Visibility.Collapsed;
                SaveMenu.Visibility = Visibility.Collapsed;
                loadingTextBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                ScreenShotBtn.Visibility = Visibility.Collapsed;
                PreviewImageBtn.Visibility = Visibility.Visible;
                this.Title = System.Windows.Application.Current.FindResource("STR_IMAGEPREVIEW_MESSAGE").ToString();
                titleTextBlock.Text = System.Windows.Application.Current.FindResource("STR_IMAGEPREVIEW_MESSAGE").ToString();
                this.PageBtnGrid.Visibility = Visibility.Visible;
                // Refreshes the room's file list that paging walks through, and asks for the
                // starting message's picture to be cached.
                _chatWindow.ViewModel.SearchFileList();
                chatWindow.ViewModel.ImageCache(msgSeq);
            }
            // Set last, once the view model exists and the mode-specific controls are settled.
            DataContext = _viewModel;
        }

        private void InitWindowResizedTimer()
        {
            // 윈도우 리사이징 타이머 초기화
            _EndOfWindowResizedTimer = new DispatcherTimer();
            // 100 ms of quiet after the last SizeChanged counts as the end of a resize.
            _EndOfWindowResizedTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            _EndOfWindowResizedTimer.IsEnabled = false;
            _EndOfWindowResizedTimer.Tick += EndOfWindowSizeChanged;
        }

        #endregion

        #region 핸들러

        /// <summary>
        /// The format is compared case-insensitively, so "UNKNOWN" also shows the error text and
        /// clears the image. Any other format resets the view to the fitted, unrotated, unzoomed
        /// state and starts loading the file by its sequence number. Sizes are written once here
        /// and again in OnDownloadCompleted.
        /// </summary>
        public void ChangeImagePreview(MsgFile msgFile, string imageFormat)
        {
            imageFormat = imageFormat.ToLower();
            if (imageFormat.Equals("unknown"))
            {
                loadingTextBlock.Visibility = Visibility.Hidden;
                ErrorTextBlock.Visibility = Visibility.Visible;
                this.PreviewImage.Source = null;
                return;
            }
            ErrorTextBlock.Visibility = Visibility.Collapsed;
            // Disabled scrollbars plus NaN width and height make the image auto-size to the
            // viewport, which is the "fit" state that the size button and slider code expect at
            // scale 1.
            PreviewImageScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            PreviewImageScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            PreviewImage.Width = Double.NaN;
            PreviewImage.Height = Double.NaN;
            ZoomSlider.Value = 1;
            MagSlider.Visibility = Visibility.Collapsed;
            myScaleTransform.ScaleX = 1;
            myScaleTransform.ScaleY = 1;
            myRotateTransform.Angle = 0;

            // The download address is formed by appending the file's sequence number as the only
            // query value.
            var fileDownUrl = "https://fileserver.example/transfer/download?fileSeq=" + msgFile.FileSeq;

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // OnLoad keeps the decoded pixels in memory. CacheIfAvailable lets a picture seen
            // earlier, for example when paging back, come from the request cache.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.UriCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.CacheIfAvailable);
            bitmapImage.UriSource = new Uri(fileDownUrl);
            bitmapImage.EndInit();
            // The completed-download handler writes the four size values again, so the sizes match
            // the decoded pixels however far the download got by the time the lines below run.
            bitmapImage.DownloadCompleted += OnDownloadCompleted;
            bitmapImage.Changed += OnChanged;

            // Animated formats play through the animated-source helper and stop after 5 repeats;
            // still images show as a single frame.
            ImageBehavior.SetAnimatedSource(PreviewImage, bitmapImage);
            ImageBehavior.SetRepeatBehavior(PreviewImage, new RepeatBehavior(5));
            // A left press on the picture rewinds an animation to its first frame.
            PreviewImage.MouseLeftButtonDown += GifImage_MouseLeftButtonUp;

            // The maxima cap auto-sizing at the pixel size, so fitting only ever shrinks a
            // picture. SizeButtonOnClick also uses them as the original size.
            PreviewImage.MaxHeight = bitmapImage.PixelHeight;
            PreviewImage.MaxWidth = bitmapImage.PixelWidth;
            _originSize.Width = bitmapImage.PixelWidth;
            _originSize.Height = bitmapImage.PixelHeight;
        }

        /// <summary>
        /// Still images have no animation controller, hence the null check before rewinding.
        /// </summary>
        private void GifImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Image image = sender as Image;
            ImageAnimationController controller = ImageBehavior.GetAnimationController(image);

            if (controller != null)
            {
                controller.GotoFrame(0);
            }
        }

        /// <summary>
        /// Any change of the loading bitmap, such as download progress or completion, ends the
        /// "loading" text.
        /// </summary>
        void OnChanged(object sender, EventArgs e)
        {
            loadingTextBlock.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Senders other than a BitmapImage are ignored.
        /// </summary>
        void OnDownloadCompleted(object sender, EventArgs e)
        {
            var bitmapImage = sender as BitmapImage;
            if (bitmapImage == null) return;

            PreviewImage.MaxHeight = bitmapImage.PixelHeight;
            PreviewImage.MaxWidth = bitmapImage.PixelWidth;
            _originSize.Width = bitmapImage.PixelWidth;
            _originSize.Height = bitmapImage.PixelHeight;
        }

        /// <summary>
        /// Shows a ConfirmBoxWindow over owner. When modal is true, it returns only after the box
        /// closes. type is passed through to the box unchanged.
        /// </summary>
        public static void Show(Window owner, string title, string message, bool modal = true, bool type = true)
        {
            var messageWindow = new ConfirmBoxWindow(type, title, message);
            messageWindow.Owner = owner;

            if (modal)
            {
                messageWindow.ShowDialog();
            }
            else
            {
                messageWindow.Show();
            }
        }

        /// <summary>
        /// Null or empty input leaves Source and _screenShotData as they were.
        /// </summary>
        private void LoadPreviewImageFrom(byte[] image)
        {
            if (image == null) return;
            if (image.Length < 1) return;
            // The bytes are kept as they are, so later Normal-mode rebuilds start from the
            // unedited screenshot.
            var bitmapImage = image.ToBitmapImage();
            _screenShotData = image;
            this.PreviewImage.Source = bitmapImage;
            // The maxima here come from Width/Height (device-independent units) rather than pixel
            // counts.
            this.PreviewImage.MaxHeight = bitmapImage.Height;
            this.PreviewImage.MaxWidth = bitmapImage.Width;
        }

        private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnMinWindowBtn_click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Restores when maximized and maximizes otherwise; the button images follow the new state.
        /// </summary>
        private void OnMaxWindowBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                WindowStateChangeBtn(true);
            }
            else
            {
                WindowStateChangeBtn(false);
            }
        }

        /// <summary>
        /// true restores to Normal and false maximizes. Each branch swaps the button images to
        /// offer the opposite action and stores the new state string through SaveRegistry, keeping
        /// the returned value in Setting.
        /// </summary>
        private void WindowStateChangeBtn(bool state)
        {
            if (state)
            {
                WindowStateBtn.NormalImageSource = this.FindResource("BTN_MAXWINDOW_N") as ImageSource;
                WindowStateBtn.OverImageSource = this.FindResource("BTN_MAXWINDOW_O") as ImageSource;
                WindowStateBtn.PressedImageSource = this.FindResource("BTN_MAXWINDOW_P") as ImageSource;
                this.WindowState = WindowState.Normal;
                Setting.Instance().ImagePreviewState = Setting.Instance().SaveRegistry("SETTINGS", "ImagePreviewState", "Normal") as String;
            }
            else
            {
                // Limits the window to the working area of the monitor it is on, so a maximized
                // window stays inside that area.
                var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
                this.MaxWidth = screen.WorkingArea.Width;
                this.MaxHeight = screen.WorkingArea.Height;

                // The hook is attached only while WindowState is set to Maximized and is removed
                // straight after. The handle must exist, so this branch works only after the
                // window's source has been created.
                var hook = new HwndSourceHook(GlobalFunc.WindowProc);
                var window = new WindowInteropHelper(this).Handle;
                HwndSource.FromHwnd(window).AddHook(hook);
                WindowStateBtn.NormalImageSource = this.FindResource("BTN_NORWINDOW_N") as ImageSource;
                WindowStateBtn.OverImageSource = this.FindResource("BTN_NORWINDOW_O") as ImageSource;
                WindowStateBtn.PressedImageSource = this.FindResource("BTN_NORWINDOW_P") as ImageSource;
                this.WindowState = WindowState.Maximized;

                HwndSource.FromHwnd(window).RemoveHook(hook);
                Setting.Instance().ImagePreviewState = Setting.Instance().SaveRegistry("SETTINGS", "ImagePreviewState", "Maximized") as String;
            }
        }

        /// <summary>
        /// The place kept by SetPos, and for room pictures the size; "default" keeps the XAML size
        /// and the centre of the screen.
        /// </summary>
        private void LoadPos()
        {
            // In screenshot mode the saved size is skipped and the XAML size is kept, matching
            // SetPos, which never saves a size for screenshots.
            double value;
            if (!_isScreenShotMode)
            {
                if (double.TryParse(Setting.Instance().ImagePreviewWidth, out value))
                    Width = value;
                if (double.TryParse(Setting.Instance().ImagePreviewHeight, out value))
                    Height = value;
            }

            double top;
            // Left and Top are applied only when both parse, and Manual startup is needed for them
            // to take effect. If either value fails to parse, the XAML's startup placement stays.
            if (double.TryParse(Setting.Instance().ImagePreviewLeft, out value) && double.TryParse(Setting.Instance().ImagePreviewTop, out top))
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = value;
                Top = top;
            }
        }

        /// <summary>
        /// Position is always saved. Size is saved only for room pictures while not maximized, so a
        /// maximized size never becomes the restored size. Example: closing a maximized room window
        /// saves Left/Top but keeps the earlier width and height.
        /// </summary>
        public void SetPos()
        {
            Setting.Instance().ImagePreviewLeft = Setting.Instance().SaveRegistry("SETTINGS", "ImagePreviewLeft", Left).ToString();   // Left 좌표 저장
            Setting.Instance().ImagePreviewTop = Setting.Instance().SaveRegistry("SETTINGS", "ImagePreviewTop", Top).ToString();    // Top 좌표 저장

            if (_isScreenShotMode || Setting.Instance().ImagePreviewState.Equals("Maximized")) return;
            Setting.Instance().ImagePreviewWidth = Setting.Instance().SaveRegistry("SETTINGS", "ImagePreviewWidth", this.Width).ToString();  // Width 저장
            Setting.Instance().ImagePreviewHeight = Setting.Instance().SaveRegistry("SETTINGS", "ImagePreviewHeight", this.Height).ToString();    // Height 저장
        }

        /// <summary>
        /// Saves placement before the chat window is told this preview is closing.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SetPos(); // 현재 창 좌표 레지스트에 갱신
            _chatWindow.ClosingImagePreviewWindow();
        }

        #region 마우스 좌표 핸들링(미리보기 창)

        private void OnImageItem_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void OnImageItem_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        #endregion

        /// <summary>
        /// In Draw or Text mode the selection border is cleared and layout updated before the
        /// canvas is rendered, so the border is kept out of the uploaded image. In Normal mode the
        /// image source already holds any baked-in edits from ChangeModeToNormal. The window closes
        /// after every confirm.
        /// </summary>
        private void OnConfirmButtonClick(object sender, RoutedEventArgs e)
        {
            if (IsDrawMode() || IsTextMode())
            {
                DeSelectTextBox();
                UpdateLayout();
                UploadFile(inkcanvas.ToBytes());
            }
            else
            {
                // The current image source is re-encoded as PNG bytes before upload.
                var data = PreviewImage.Source.ToBytes(ImageFormat.PNG);
                UploadFile(data);
            }
            this.Close();
        }

        private void OnSaveButtonClick(object sender, RoutedEventArgs e)
        {
            SaveImage();
        }

        /// <summary>
        /// The first matching branch wins, so the order matters. Text mode takes every key. ESC
        /// closes the window only outside Draw. In Draw, ESC closes an open palette popup first and
        /// otherwise returns to Normal. Ctrl+C copies only room pictures, Ctrl+E and Enter act only
        /// on screenshots, arrows page only when unzoomed and the matching page button is enabled,
        /// and +/- resize the eraser. Every key, matched or not, is marked handled.
        /// </summary>
        private void OnKeyHandle(object sender, KeyEventArgs e)
        {
            if (IsTextMode())
            {
                TextModekeyHandle(e);
                return;
            }
            else if (e.ESC() && !IsDrawMode())
            {
                Close();
            }
            else if (e.ESC() && IsDrawMode() && drawboardMenuWindow.IsPalletsPopup)
            {
                drawboardMenuWindow.HidePopup();
            }
            else if (e.CtrlC() && !_isScreenShotMode) // 클립보드 카피
            {
                // The clipboard gets two formats: the PNG bytes under a custom format name, and
                // the same bytes decoded into a standard image for other programs.
                Clipboard.Clear();
                DataObject data = new DataObject();
                data.SetData("zenvoza preview image", PreviewImage.Source.ToBytes(ImageFormat.PNG));
                data.SetImage(PreviewImage.Source.ToBytes(ImageFormat.PNG).ToBitmapImage());
                Clipboard.SetDataObject(data);
            }
            else if (e.CtrlE() && _isScreenShotMode)
            {
                SwapDrawWithNoramlMode();
            }
            else if (e.ESC() && IsDrawMode())
            {
                ChangeModeToNormal();
            }
            else if (e.Enter())
            {
                if (_isScreenShotMode)
                    OnConfirmButtonClick(this, new RoutedEventArgs());
            }
            else if (e.CtrlZ() && IsDrawMode())
            {
                UndoInkcanvas();
            }
            else if (e.CtrlY() && IsDrawMode())
            {
                RedoInkcanvas();
            }
            else if (e.CtrlShiftZ() && IsDrawMode())
            {
                RedoInkcanvas();
            }
            else if (e.LeftKey() && !IsZoomMode() && !_isScreenShotMode)
            {
                if (LeftPageBtn.IsEnabled)
                    MovePreviewImage(Direction.Left);
            }
            else if (e.RightKey() && !IsZoomMode() && !_isScreenShotMode)
            {
                if (RightPageBtn.IsEnabled)
                    MovePreviewImage(Direction.Right);
            }
            else if (e.Plus() && IsDrawMode() && IsEraseMode())
            {
                // Example: an eraser of 10 becomes 13. SetEraseMode is called again to rebuild the
                // eraser shape with the new size.
                AlterEraseSize(3);
                SetEraseMode();
            }
            else if (e.Minus() && IsDrawMode() && IsEraseMode())
            {
                AlterEraseSize(-3);
                SetEraseMode();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Keys that reach the ink canvas while editing. Unlike OnKeyHandle, these branches don't
        /// check the mode. ESC with the palette popup open only closes the popup, and a second ESC
        /// leaves editing. Enter confirms and closes the window.
        /// </summary>
        private void OnInkcanvasPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (IsTextMode())
            {
                TextModekeyHandle(e);
                return;
            }
            // 잉크 캔버스에만 있어야 함.
            else if (e.ESC() && IsDrawMode() && drawboardMenuWindow.IsPalletsPopup)
            {
                drawboardMenuWindow.HidePopup();
            }
            else if (e.CtrlE())
            {
                SwapDrawWithNoramlMode();
            }
            else if (e.ESC())
            {
                ChangeModeToNormal();
            }
            else if (e.CtrlZ())
            {
                UndoInkcanvas();
            }
            else if (e.CtrlShiftZ())
            {
                RedoInkcanvas();
            }
            else if (e.CtrlY())
            {
                RedoInkcanvas();
            }
            else if (e.Enter())
            {
                OnConfirmButtonClick(this, new RoutedEventArgs());
            }

            e.Handled = true;
        }

        /// <summary>
        /// Text-mode keys. Arrows and Delete act on the selected box only while it doesn't hold
        /// keyboard focus. While the box is focused, those keys return without being handled and
        /// reach the box as ordinary typing.
        /// </summary>
        private void TextModekeyHandle(KeyEventArgs e)
        {
            if (e.ESC())
            {
                if (_selectedTextbox == null)
                {
                    ChangeModeToNormal();
                }
                else
                {
                    CheckAndRemoveTextbox(_selectedTextbox as TextBox);
                }
                e.Handled = true;
            }
            else if (e.Enter())
            {
                // Enter confirms when no box is selected or the selected box isn't being typed in.
                // Inside a focused box the key stays unhandled, so AcceptsReturn inserts a new
                // line.
                bool raiseFlag = false;

                if (_selectedTextbox == null)
                    raiseFlag = true;

                if (raiseFlag == false && _selectedTextbox != null && !_selectedTextbox.IsKeyboardFocused)
                    raiseFlag = true;

                if (raiseFlag)
                {
                    e.Handled = true;
                    OnConfirmButtonClick(this, new RoutedEventArgs());
                }
            }
            else if (e.F2())
            {
                // F2 puts the caret into the selected box, the same as a double click.
                DoubleClick(_selectedTextbox);
            }
            else if (e.CtrlZ())
            {
                UndoInkcanvas();
                e.Handled = true;
            }
            else if (e.CtrlShiftZ())
            {
                RedoInkcanvas();
                e.Handled = true;
            }
            else if (e.CtrlY())
            {
                RedoInkcanvas();
                e.Handled = true;
            }
            else if (e.IsArrows())
            {
                // With nothing selected, arrows are swallowed so they don't scroll or page.
                if (_selectedTextbox == null)
                {
                    e.Handled = true;
                    return;
                }
                if (_selectedTextbox.IsKeyboardFocused)
                {
                    return;
                }

                // Each press moves the box 4 units. Example: a box at (100, 50) moves to (96, 50)
                // on Left.
                int move = 4;
                Point point = GetPointFromInkCanvas(_selectedTextbox as UIElement);
                // The bounds check runs on the position before the step. When a box has gone past
                // an edge, the press snaps it back to the edge instead of moving it.
                if (CheckAreaOver()) return;
                if (e.LeftKey())
                {
                    SetPointToInkCanvas(_selectedTextbox, point.X - move, point.Y);
                }
                else if (e.RightKey())
                {
                    SetPointToInkCanvas(_selectedTextbox, point.X + move, point.Y);
                }
                else if (e.DownKey())
                {
                    SetPointToInkCanvas(_selectedTextbox, point.X, point.Y + move);
                }
                else if (e.UpKey())
                {
                    SetPointToInkCanvas(_selectedTextbox, point.X, point.Y - move);
                }
                e.Handled = true;
            }
            else if (e.Delete())
            {
                // Delete removes the selected box only while it isn't focused; a focused box keeps
                // Delete for its text.
                if (_selectedTextbox == null)
                {
                    e.Handled = true;
                    return;
                }
                if (_selectedTextbox.IsKeyboardFocused)
                {
                    return;
                }

                inkcanvas.Children.Remove(_selectedTextbox);
                UpdateLayout();
                e.Handled = true;
            }
        }

        /// <summary>
        /// A blank box is removed and a box with text keeps its text without a border. Focus then
        /// goes to the ink canvas. The selection is cleared only when tb was the selected box.
        /// </summary>
        private void CheckAndRemoveTextbox(TextBox tb)
        {
            if (tb == null) return;

            if (string.IsNullOrWhiteSpace(tb.Text))
            {
                inkcanvas.Children.Remove(tb);
            }
            else
            {
                SetBorderThickness(tb, 0);
            }
            Keyboard.ClearFocus();
            Focusing(inkcanvas);

            // Other callers may pass a box that is not the selection; the current selection is
            // then left alone.
            if (tb == _selectedTextbox)
            {
                _selectedTextbox = null;
            }
        }

        /// <summary>
        /// A null element reads as (0, 0). Boxes made by AddTextBox always have Left and Top set,
        /// so the values come back as numbers.
        /// </summary>
        public Point GetPointFromInkCanvas(UIElement uIElement)
        {
            if (uIElement == null)
            {
                return new Point(0, 0);
            }
            // Reads the InkCanvas attached position that SetPointToInkCanvas and the drag code
            // write.
            double x = InkCanvas.GetLeft(uIElement);
            double y = InkCanvas.GetTop(uIElement);
            return new Point(x, y);
        }

        /// <summary>
        /// The null test is on the argument, while the write goes to _selectedTextbox; every shown
        /// caller passes _selectedTextbox.
        /// </summary>
        public void SetPointToInkCanvas(UIElement uIElement, double x, double y)
        {
            if (uIElement == null)
            {
                return;
            }

            InkCanvas.SetLeft(_selectedTextbox, x);
            InkCanvas.SetTop(_selectedTextbox, y);
        }

        /// <summary>
        /// Example: 2 - 3 = -1 is raised to 1, so the eraser never reaches zero size.
        /// </summary>
        public void AlterEraseSize(int value)
        {
            _eraseSize += value;
            if (_eraseSize < 1)
            {
                _eraseSize = 1;
            }
        }

        private bool IsDrawMode()
        {
            return _nowMode == PenEditMode.Draw;
        }

        /// <summary>
        /// Any slider value other than 1 counts as zoomed. This blocks arrow paging and the edit
        /// toggle.
        /// </summary>
        private bool IsZoomMode()
        {
            return ZoomSlider.Value != 1;
        }

        public bool IsEraseMode()
        {
            return inkcanvas.EditingMode == InkCanvasEditingMode.EraseByPoint;
        }

        public bool IsTextMode()
        {
            return _nowMode == PenEditMode.Text;
        }

        /// <summary>
        /// Sends the bytes under the name "clipboard" through the chat window's upload path.
        /// </summary>
        private void UploadFile(byte[] data)
        {
            _chatWindow.ChatWindowModel.UploadFileTransfer(Protocol.UPLOAD, "clipboard", data);
        }

        #region 그림판
        public void RedoInkcanvas()
        {
            // The view model returns null when there is no step left, and RefreshInkcanvas then
            // leaves the board unchanged.
            var memento = _viewModel.Redo(inkcanvas);
            RefreshInkcanvas(memento);
        }

        public void UndoInkcanvas()
        {
            var memento = _viewModel.Undo(inkcanvas);
            RefreshInkcanvas(memento);
        }

        /// <summary>
        /// A null memento (nothing to undo or redo) leaves the board as it is.
        /// </summary>
        private void RefreshInkcanvas(InkCanvasMemento memento)
        {
            if (memento == null)
            {
                return;
            }

            // Children are cleared before the snapshot's elements are added back, so any element
            // still sitting on the canvas is detached before it is added again. This replaces the
            // board instead of merging into it.
            inkcanvas.Children.Clear();

            foreach (var child in memento.ContainerState)
            {
                inkcanvas.Children.Add(child);
            }

            // Strokes are handled like the children: the whole collection becomes the snapshot's
            // strokes.
            inkcanvas.Strokes.Clear();
            foreach (var stroke in memento.ContainerInkState)
            {
                inkcanvas.Strokes.Add(stroke);
            }
        }

        #endregion
        #region 하단 버튼 핸들링
        private void OnLeftPageBtnClick(object sender, RoutedEventArgs e)
        {
            MovePreviewImage(Direction.Left);
        }

        private void OnRightPageBtnClick(object sender, RoutedEventArgs e)
        {
            MovePreviewImage(Direction.Right);
        }

        /// <summary>
        /// Shows the loading text and asks the view model for the neighbouring picture in the
        /// room's file list. The text is hidden again by OnChanged of the new bitmap, or by the
        /// error branch of ChangeImagePreview.
        /// </summary>
        private void MovePreviewImage(Direction direction)
        {
            ErrorTextBlock.Visibility = Visibility.Collapsed;
            loadingTextBlock.Visibility = Visibility.Visible;
            _viewModel.NextGetImage(direction, _chatWindow.ViewModel.ImageMsgFileList);
        }

        /// <summary>
        /// Downloads the selected message's file with the flag false, the same call as the second
        /// save option.
        /// </summary>
        private void OnDownloadButtonClick(object sender, RoutedEventArgs e)
        {
            _chatWindow.DownloadFile(false, _viewModel.SelectMsgSeq);
        }

        /// <summary>
        /// Screenshots are saved locally. Room pictures go through the chat window's download with
        /// the flag true, which differs from the other save button only in that flag.
        /// </summary>
        private void OnFileSaveBtnClick(object sender, RoutedEventArgs e)
        {
            if (_isScreenShotMode)
            {
                SaveImage();
            }
            else
            {
                _chatWindow.DownloadFile(true, _viewModel.SelectMsgSeq);
            }
        }

        private void OnFileDiffSaveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_isScreenShotMode)
            {
                SaveImage();
            }
            else
            {
                _chatWindow.DownloadFile(false, _viewModel.SelectMsgSeq);
            }
        }

        /// <summary>
        /// Only Draw mode renders the canvas. Text and Normal modes save the image's current
        /// source, re-encoded as PNG.
        /// </summary>
        private void SaveImage()
        {
            if (IsDrawMode())
            {
                _viewModel.SaveImage(inkcanvas.ToBytes());
            }
            else
            {
                _viewModel.SaveImage(PreviewImage.Source.ToBytes(ImageFormat.PNG));
            }
        }

        #endregion

        #region 우측 버튼 핸들링
        /// <summary>
        /// The angle keeps growing by 90 per click (90, 180, 270, 360, …). The viewport centre is
        /// recorded in image coordinates so ScrollChanged can keep it centred once the extent
        /// changes.
        /// </summary>
        private void OnRotateButtonClick(object sender, RoutedEventArgs e)
        {
            myRotateTransform.Angle += 90;
            var windowCenter = new Point(this.PreviewImageScrollViewer.ViewportWidth / 2, this.PreviewImageScrollViewer.ViewportHeight / 2);
            this.lastCenterPositionOnTarget = this.PreviewImageScrollViewer.TranslatePoint(windowCenter, PreviewImage);
        }

        /// <summary>
        /// The first zoom above 1 from the fitted state turns the scrollbars on, as hidden, so the
        /// scaled image can be panned.
        /// </summary>
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (PreviewImageScrollViewer.HorizontalScrollBarVisibility.Equals(ScrollBarVisibility.Disabled) && e.NewValue > 1)
            {
                // The button offering "original size" means the image is currently fitted. Its
                // laid-out size is frozen so scaling starts from what the user sees; in
                // original-size state, auto size already equals the capped pixel size.
                if (SizeBtn.NormalImageSource.Equals(this.FindResource("IMAGE_ORIGINSIZE_BTN_N")))
                {
                    PreviewImage.Width = PreviewImage.ActualWidth;
                    PreviewImage.Height = PreviewImage.ActualHeight;
                }
                else
                {
                    PreviewImage.Width = Double.NaN;
                    PreviewImage.Height = Double.NaN;
                }

                PreviewImageScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                PreviewImageScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            }

            // The centre is recorded after scaling, so ScrollChanged can pull that same image
            // point back to the middle of the viewport.
            myScaleTransform.ScaleX = e.NewValue;
            myScaleTransform.ScaleY = e.NewValue;
            var windowCenter = new Point(this.PreviewImageScrollViewer.ViewportWidth / 2, this.PreviewImageScrollViewer.ViewportHeight / 2);
            this.lastCenterPositionOnTarget = this.PreviewImageScrollViewer.TranslatePoint(windowCenter, PreviewImage);
        }

        /// <summary>
        /// Toggles between fitted and original size. Zoom scale resets to 1 in both directions, and
        /// the button then offers the opposite action.
        /// </summary>
        private void SizeButtonOnClick(object sender, RoutedEventArgs e)
        {
            myScaleTransform.ScaleX = 1;
            myScaleTransform.ScaleY = 1;

            // From fitted to original: width and height become the pixel-size maxima and hidden
            // scrollbars allow panning. Otherwise the image returns to auto size with scrollbars
            // disabled.
            if (SizeBtn.NormalImageSource.Equals(this.FindResource("IMAGE_ORIGINSIZE_BTN_N")))
            {
                PreviewImage.Width = PreviewImage.MaxWidth;
                PreviewImage.Height = PreviewImage.MaxHeight;
                PreviewImageScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                PreviewImageScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

                SizeBtn.NormalImageSource = this.FindResource("IMAGE_ADJUST_BTN_N") as BitmapImage;
                SizeBtn.PressedImageSource = this.FindResource("IMAGE_ADJUST_BTN_P") as BitmapImage;
                SizeBtn.OverImageSource = this.FindResource("IMAGE_ADJUST_BTN_O") as BitmapImage;
                SizeBtn.Content = this.FindResource("STR_ADJUST_BUTTON") as string;
            }
            else
            {
                PreviewImage.Width = Double.NaN;
                PreviewImage.Height = Double.NaN;
                PreviewImageScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                PreviewImageScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;

                SizeBtn.NormalImageSource = this.FindResource("IMAGE_ORIGINSIZE_BTN_N") as BitmapImage;
                SizeBtn.PressedImageSource = this.FindResource("IMAGE_ORIGINSIZE_BTN_P") as BitmapImage;
                SizeBtn.OverImageSource = this.FindResource("IMAGE_ORIGINSIZE_BTN_O") as BitmapImage;
                SizeBtn.Content = this.FindResource("STR_ORIGINSIZE_BUTTON") as string;
            }

            // An open zoom slider is closed and reset, because the size change has already reset
            // the scale.
            if (MagSlider.Visibility == Visibility.Visible)
            {
                MagSlider.Visibility = Visibility.Collapsed;
                ZoomSlider.Value = 1;
            }
        }

        /// <summary>
        /// Opening the zoom control restarts from scale 1 and restores the layout of the current
        /// size state, then shows the slider.
        /// </summary>
        private void MagButtonOnClick(object sender, RoutedEventArgs e)
        {
            ZoomSlider.Value = 1;
            myScaleTransform.ScaleX = 1;
            myScaleTransform.ScaleY = 1;

            if (SizeBtn.NormalImageSource.Equals(this.FindResource("IMAGE_ORIGINSIZE_BTN_N")))
            {
                PreviewImage.Width = Double.NaN;
                PreviewImage.Height = Double.NaN;
                PreviewImageScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                PreviewImageScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
            else
            {
                PreviewImage.Width = PreviewImage.MaxWidth;
                PreviewImage.Height = PreviewImage.MaxHeight;
            }

            MagSlider.Visibility = Visibility.Visible;
            // Focus goes to the slider so that slider_LostFocus hides it once the user moves on.
            ZoomSlider.Focus();
        }

        /// <summary>
        /// Each wheel notch steps zoom by 0.2 in the wheel's direction whatever the delta's size,
        /// anchored on the point under the pointer.
        /// </summary>
        private void PreviewImage_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            this.lastMousePositionOnTarget = Mouse.GetPosition(PreviewImage);

            _viewModel.IsImageZoomed = true;

            // The slider's own range clamps the value.
            if (e.Delta > 0)
            {
                ZoomSlider.Value += .2;
            }
            if (e.Delta < 0)
            {
                ZoomSlider.Value -= .2;
            }

            // Back at 1, the fitted state disables scrollbars again, the slider hides and the view
            // model is told the image is no longer zoomed.
            if (ZoomSlider.Value == 1)
            {
                if (SizeBtn.NormalImageSource.Equals(this.FindResource("IMAGE_ORIGINSIZE_BTN_N")))
                {
                    PreviewImageScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    PreviewImageScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                }

                MagSlider.Visibility = Visibility.Collapsed;
                ReleasePrevieImageCaptures();
                _viewModel.IsImageZoomed = false;
            }
            else
            {
                MagSlider.Visibility = Visibility.Visible;
            }
            e.Handled = true;
        }

        private void ReleasePrevieImageCaptures()
        {
            PreviewImage.ReleaseAllTouchCaptures();
        }

        /// <summary>
        /// Mouse capture keeps the move events coming even when the pointer leaves the image during
        /// a pan.
        /// </summary>
        private void PreviewImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MagSlider.Visibility = Visibility.Collapsed;
            PreviewImage.CaptureMouse();
            _scrollMousePoint = e.GetPosition(PreviewImageScrollViewer);
            _hOff = PreviewImageScrollViewer.HorizontalOffset;
            _vOff = PreviewImageScrollViewer.VerticalOffset;
        }

        /// <summary>
        /// Panning moves the content with the pointer. Example: offset 100 at the press and the
        /// pointer going from x 300 to 250 gives offset 150.
        /// </summary>
        private void PreviewImage_MouseMove(object sender, MouseEventArgs e)
        {
            if (PreviewImage.IsMouseCaptured == true)
            {
                Point point = e.GetPosition(PreviewImageScrollViewer);

                double offsetX = _hOff + (_scrollMousePoint.X - point.X);
                PreviewImageScrollViewer.ScrollToHorizontalOffset(offsetX);

                double offsetY = _vOff + (_scrollMousePoint.Y - point.Y);
                PreviewImageScrollViewer.ScrollToVerticalOffset(offsetY);
            }
            e.Handled = true;
        }

        /// <summary>
        /// At scale 1 any touch captures are also released.
        /// </summary>
        private void PreviewImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PreviewImage.ReleaseMouseCapture();
            if (ZoomSlider.Value == 1)
            {
                ReleasePrevieImageCaptures();
            }
        }

        private void slider_LostFocus(object sender, RoutedEventArgs e)
        {
            MagSlider.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Reacts only when the extent changes, from zoom, rotation or size toggles. The image
        /// point recorded earlier is scrolled back to where it was: under the pointer for a wheel
        /// turn, or at the viewport centre otherwise.
        /// </summary>
        private void PreviewImageScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0)
            {
                Point? targetBefore = null;
                Point? targetNow = null;

                // A pending wheel anchor takes precedence over the centre anchor and is used only
                // once.
                if (lastMousePositionOnTarget.HasValue == false)
                {
                    if (lastCenterPositionOnTarget.HasValue)
                    {
                        var windowCenter = new Point(this.PreviewImageScrollViewer.ViewportWidth / 2, this.PreviewImageScrollViewer.ViewportHeight / 2);
                        var centerOfViewport = this.PreviewImageScrollViewer.TranslatePoint(windowCenter, PreviewImage);
                        targetBefore = lastCenterPositionOnTarget;
                        targetNow = centerOfViewport;
                    }
                }
                else
                {
                    targetBefore = lastMousePositionOnTarget;
                    targetNow = Mouse.GetPosition(PreviewImage);

                    lastMousePositionOnTarget = null;
                }

                // Example: the anchor shifted 10 image units, with extent 2000 and image width
                // 1000, so the view scrolls 20 units to make up for it.
                if (targetBefore.HasValue)
                {
                    double dXInTargetPixels = targetNow.Value.X - targetBefore.Value.X;
                    double dYInTargetPixels = targetNow.Value.Y - targetBefore.Value.Y;

                    // When the image width or height is NaN (auto size), the multipliers and
                    // offsets become NaN, and the check below skips scrolling.
                    double multiplicatorX = e.ExtentWidth / this.PreviewImage.Width;
                    double multiplicatorY = e.ExtentHeight / this.PreviewImage.Height;

                    double newOffsetX = this.PreviewImageScrollViewer.HorizontalOffset - dXInTargetPixels * multiplicatorX;
                    double newOffsetY = this.PreviewImageScrollViewer.VerticalOffset - dYInTargetPixels * multiplicatorY;

                    if (double.IsNaN(newOffsetX) || double.IsNaN(newOffsetY))
                    {
                        return;
                    }

                    this.PreviewImageScrollViewer.ScrollToHorizontalOffset(newOffsetX);
                    this.PreviewImageScrollViewer.ScrollToVerticalOffset(newOffsetY);
                }
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MagSlider.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Marks the press handled so it stops at the slider and the window's grid handler doesn't
        /// hide the slider.
        /// </summary>
        private void MagSlider_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void ContentControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                WindowStateChangeBtn(true); // 타이틀 더블클릭시 윈도우 상태값으로 변경
            }
            else
            {
                WindowStateChangeBtn(false);// 타이틀 더블클릭시 윈도우 상태값으로 변경
            }
            e.Handled = true;
        }

        /// <summary>
        /// Restoring a saved maximized state needs the window handle, which exists only after
        /// loading, so it is done here rather than in the constructor.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Setting.Instance().ImagePreviewState.Equals("Maximized"))
            {
                WindowStateChangeBtn(false);
            }
            _isWindowLoaded = true;
        }

        /// <summary>
        /// Dragging the title while maximized first restores the window. The window is placed so
        /// the pointer sits 22 units below its top and halfway across the saved width. Example:
        /// pointer at screen x 800 with a saved width of 600 gives Left 500. DragMove then takes
        /// over.
        /// </summary>
        private void StatusBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (_isMouseDraged)
                {
                    WindowStateBtn.NormalImageSource = this.FindResource("BTN_MAXWINDOW_N") as ImageSource;
                    WindowStateBtn.OverImageSource = this.FindResource("BTN_MAXWINDOW_O") as ImageSource;
                    WindowStateBtn.PressedImageSource = this.FindResource("BTN_MAXWINDOW_P") as ImageSource;

                    if (this.WindowState.Equals(WindowState.Maximized))
                    {
                        var g = (sender as Grid);
                        Point p = e.GetPosition(g);
                        Point p2 = this.PointToScreen(p);
                        this.Top = p2.Y - 22;
                        this.Left = (p2.X - Convert.ToDouble(Setting.Instance().LoadRegistry("SETTINGS", "ImagePreviewWidth") as string) / 2);
                    }
                    this.WindowState = System.Windows.WindowState.Normal;
                    Setting.Instance().ImagePreviewState = Setting.Instance().SaveRegistry("SETTINGS", "ImagePreviewState", "Normal") as String;
                    this.DragMove();

                    e.Handled = true;
                }
            }
        }
        
        private void ChangeMode(PenEditMode mode)
        {
            _nowMode = mode;
        }

        #endregion

        #region 스크린샷 편집

        private void EditButtonOnClick(object sender, RoutedEventArgs e)
        {
            SwapDrawWithNoramlMode();
        }

        /// <summary>
        /// Does nothing while zoomed. If the canvas is shown but the menu was dismissed, only the
        /// menu comes back; otherwise editing is switched on or off.
        /// </summary>
        public void SwapDrawWithNoramlMode()
        {
            if (IsZoomMode()) return;

            if (IsDrawing())
            {
                ShowDrawboardMenuWindow();
                this._isDrawboardMenuShow = true;
                return;
            }

            if (IsDrawMode() || IsTextMode())
            {
                ChangeModeToNormal();
            }
            else
            {
                ChangeModeToDraw();
            }
        }

        /// <summary>
        /// The selection border is cleared and layout updated before the canvas is baked into the
        /// image source. The canvas is then hidden, and Normal mode therefore shows the edits as
        /// part of the image.
        /// </summary>
        public void ChangeModeToNormal()
        {
            DeSelectTextBox();
            UpdateLayout();
            SetPreviewImageBackgound();
            HideInkcanvas();
            HideDrawboardMenuWindow();
            _isDrawboardMenuShow = false;
            ChangeMode(PenEditMode.Normal);
        }

        /// <summary>
        /// Only the border and focus are cleared; _selectedTextbox keeps pointing at the box.
        /// </summary>
        private void DeSelectTextBox()
        {
            Keyboard.ClearFocus();
            Focusing(this);
            SetBorderThickness(_selectedTextbox, 0);
        }


        /// <summary>
        /// The brush cursor's hotspot is its bottom-left corner (x 0, y = image height). Modes
        /// other than Ink get the text or eraser setup, and both also set _nowMode.
        /// </summary>
        private void ChangeMouseCursor()
        {
            inkcanvas.UseCustomCursor = true;
            if (inkcanvas.EditingMode == InkCanvasEditingMode.Ink)
            {
                var image = ResourceUtils.GetBitmapImageResource("BRUSH_EDIT_N");
                inkcanvas.Cursor = CursorUtils.CreateCursor(image, 0, image.Height);
            }
            else
            {
                if (_nowMode == PenEditMode.Text)
                    SetTextMode();
                else
                    SetEraseMode();
            }
        }

        /// <summary>
        /// Reopening the editor returns to Text mode when the menu was last on its Text entry.
        /// Before the menu exists, it always starts in Draw.
        /// </summary>
        public void ChangeModeToDraw()
        {
            if (drawboardMenuWindow?.CurrentMenu is DrawboardMenuWindow.DrawboardMenu.Text)
            {
                ChangeMode(PenEditMode.Text);
            }
            else
            {
                ChangeMode(PenEditMode.Draw);
            }
            ChangeMouseCursor();
            SetInkcanvasBackground();
            ShowInkcanvas();
            ShowDrawboardMenuWindow();
            _isDrawboardMenuShow = true;
        }

        /// <summary>
        /// Without strokes or boxes, the image goes back to the original screenshot. Otherwise the
        /// canvas, screenshot background included, is rendered into the image source.
        /// </summary>
        private void SetPreviewImageBackgound()
        {
            bool strokeAdded = inkcanvas.Strokes.Count > 0 || inkcanvas.Children.Count > 0;
            if (!strokeAdded)
            {
                PreviewImage.Source = _screenShotData.ToBitmapImage();
                return;
            }
            // A hidden canvas is made visible just for the render and collapsed again.
            if (inkcanvas.IsVisible)
            {
                PreviewImage.Source = inkcanvas.ToBytes().ToBitmapImage();
            }
            else
            {
                inkcanvas.Visibility = Visibility.Visible;
                PreviewImage.Source = inkcanvas.ToBytes().ToBitmapImage();
                inkcanvas.Visibility = Visibility.Collapsed;
            }
        }

        private void SetInkcanvasBackground()
        {
            inkcanvas.Background = MakeInkcanvasBackground();
        }

        /// <summary>
        /// The brush is Uniform and aligned top-left so the background lines up with the image. A
        /// screenshot larger than the viewer in either dimension takes the image's fitted on-screen
        /// size. Example: 1920×1080 in an 800×600 viewer uses
        /// PreviewImage.ActualWidth/ActualHeight. A smaller screenshot keeps its own size. When the
        /// bytes give no bitmap, the result is null and the canvas has no background.
        /// </summary>
        private ImageBrush MakeInkcanvasBackground()
        {
            BitmapImage bitmapImage = _screenShotData.ToBitmapImage();
            if (bitmapImage != null)
            {
                ImageBrush imageBrush = new ImageBrush(bitmapImage);
                imageBrush.Stretch = Stretch.Uniform;
                imageBrush.AlignmentX = AlignmentX.Left;
                imageBrush.AlignmentY = AlignmentY.Top;
                inkcanvas.MaxHeight = PreviewImage.MaxHeight;
                inkcanvas.MaxWidth = PreviewImage.MaxWidth;

                if (bitmapImage.Width > PreviewImageScrollViewer.ActualWidth || bitmapImage.Height > PreviewImageScrollViewer.ActualHeight)
                {
                    inkcanvas.Width = PreviewImage.ActualWidth;
                    inkcanvas.Height = PreviewImage.ActualHeight;
                }
                else
                {
                    inkcanvas.Width = bitmapImage.Width;
                    inkcanvas.Height = bitmapImage.Height;
                }
                return imageBrush;
            }
            return null;
        }

        /// <summary>
        /// The menu is shown before placement so its ActualWidth is known. Horizontally it is
        /// offset by half its width difference with ScreenShotBtn, shifted left when the menu is
        /// wider. Example: menu 200, button 40 gives -80. Vertically it sits 40% of the button
        /// height below the edit button's top, or above it when maximized.
        /// </summary>
        private void ShowDrawboardMenuWindow()
        {
            CreateMenuWindow();
            drawboardMenuWindow.Show();
            var difX = Math.Abs(drawboardMenuWindow.ActualWidth - ScreenShotBtn.ActualWidth) * 0.5;
            var difY = ScreenShotBtn.ActualHeight * 0.4;
            if (drawboardMenuWindow.ActualWidth > ScreenShotBtn.ActualWidth)
            {
                difX = -difX;
            }
            if (this.WindowState == WindowState.Maximized)
            {
                difY = -difY;
            }
            SetRelativeLocation(this, drawboardMenuWindow, difX, difY);
        }

        private void CreateMenuWindow()
        {
            if (drawboardMenuWindow == null)
            {
                drawboardMenuWindow = new DrawboardMenuWindow(this);
            }
        }

        /// <summary>
        /// The origin of EditBtn is taken relative to parent, turned into screen coordinates and
        /// shifted by the offsets. Making this window the owner keeps the menu above it and
        /// minimizes the menu with it.
        /// </summary>
        private void SetRelativeLocation(Window parent, Window child, double x, double y)
        {
            if (parent == null) return;
            if (child == null) return;

            Point transform = EditBtn.TransformToAncestor(parent).Transform(new Point(0, 0));
            Point p = this.PointToScreen(transform);
            child.Left = p.X + x;
            child.Top = p.Y + y;
            child.Owner = this;
        }

        /// <summary>
        /// Hidden instead of closed so the same instance, with its chosen tool, is reused next
        /// time.
        /// </summary>
        private void HideDrawboardMenuWindow()
        {
            drawboardMenuWindow?.HidePopup();
            drawboardMenuWindow?.Hide();
        }

        private void ShowInkcanvas()
        {
            inkcanvas.Visibility = Visibility.Visible;
        }

        private void OnAllEraseButtonClick(object sender, RoutedEventArgs e)
        {
            RemoveAllStrokes();
        }

        private void HideInkcanvas()
        {
            inkcanvas.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Clearing the board is one undo step.
        /// </summary>
        public void RemoveAllStrokes()
        {
            // The snapshot is taken before clearing, so one undo brings back every stroke and box.
            _viewModel.SetStateForUndoRedo(inkcanvas);
            inkcanvas?.Strokes?.Clear();
            inkcanvas?.Children?.Clear();
        }

        /// <summary>
        /// Setting EditingMode to Ink and back to EraseByPoint makes the eraser pick up the new
        /// EraserShape size. Erase counts as Draw mode. Any selected text box is finished, or
        /// removed if blank, and deselected.
        /// </summary>
        public void SetEraseMode()
        {
            inkcanvas.UseCustomCursor = false;
            _nowMode = PenEditMode.Draw;
            inkcanvas.EditingMode = InkCanvasEditingMode.Ink;
            inkcanvas.EraserShape = new EllipseStylusShape(_eraseSize, _eraseSize);
            inkcanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
            CheckAndRemoveTextbox(_selectedTextbox as TextBox);
            Keyboard.ClearFocus();
            SetBorderThickness(_selectedTextbox, 0);
            _selectedTextbox = null;
            Focusing(inkcanvas);
        }

        /// <summary>
        /// EditingMode None stops clicks from inking, so Inkcanvas_MouseLeftButtonDown can place
        /// text boxes instead.
        /// </summary>
        public void SetTextMode()
        {
            inkcanvas.EditingMode = InkCanvasEditingMode.None;
            inkcanvas.UseCustomCursor = true;
            inkcanvas.Cursor = Cursors.IBeam;
            _nowMode = PenEditMode.Text;
        }

        /// <summary>
        /// Back to ink. The selected box is finished, or removed if blank. The cursor is set before
        /// focus moves to the canvas.
        /// </summary>
        public void SetPenMode()
        {
            inkcanvas.EditingMode = InkCanvasEditingMode.Ink;
            _nowMode = PenEditMode.Draw;
            CheckAndRemoveTextbox(_selectedTextbox as TextBox);
            ChangeMouseCursor();
            Keyboard.ClearFocus();
            SetBorderThickness(_selectedTextbox, 0);
            Focusing(inkcanvas);
        }

        /// <summary>
        /// True when the canvas is shown while the menu was dismissed, which tells
        /// SwapDrawWithNoramlMode to reopen the menu only.
        /// </summary>
        private bool IsDrawing()
        {
            return inkcanvas.IsVisible && !this._isDrawboardMenuShow;
        }

        #endregion

        #region 이벤트 핸들링

        /// <summary>
        /// A press anywhere outside the canvas and the edit button closes the menu and deselects
        /// the box. The preview event sees the press before child controls handle it.
        /// </summary>
        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (inkcanvas.IsMouseOver == false && EditBtn.IsMouseOver == false)
            {
                HideDrawboardMenuWindow();
                _isDrawboardMenuShow = false;
                SetBorderThickness(_selectedTextbox, 0);
                _selectedTextbox = null;
                inkcanvas.Focus();
            }
        }

        /// <summary>
        /// Outside Draw, after loading, with strokes present, the canvas is shown and the menu
        /// hidden. The canvas follows the image's new size, and the debounce timer is restarted on
        /// every size change.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!IsDrawMode() && _isWindowLoaded && inkcanvas.Strokes.Count > 0)
            {
                ShowInkcanvas();
                HideDrawboardMenuWindow();
            }
            inkcanvas.Width = PreviewImage.ActualWidth;
            inkcanvas.Height = PreviewImage.ActualHeight;

            // Stop then Start restarts the 100 ms count, so only the last size change in a burst
            // reaches EndOfWindowSizeChanged.
            _EndOfWindowResizedTimer.IsEnabled = true;
            _EndOfWindowResizedTimer.Stop();
            _EndOfWindowResizedTimer.Start();
        }

        /// <summary>
        /// Runs once per resize burst. For screenshots outside Draw, including Text mode, it goes
        /// through ChangeModeToNormal so the edits are re-baked at the new size.
        /// </summary>
        private void EndOfWindowSizeChanged(object sender, EventArgs e)
        {
            _EndOfWindowResizedTimer.IsEnabled = false;

            if (!_isScreenShotMode)
                return;  // 스크린샷모드가 아닌 경우, 실행 취소

            if (!IsDrawMode())
                ChangeModeToNormal(); // 그리기 중이 아닐 경우, 평상 모드로 복귀.
        }
        #endregion
        #region 이동

        /// <summary>
        /// Clears both flags together only when a press was in progress.
        /// </summary>
        private void StopDragging()
        {
            if (_isDown)
            {
                _isDown = _isDragging = false;
            }
        }

        /// <summary>
        /// Only in Text mode with a box pressed. Example: a box at left 50 pressed at x 70, with
        /// the pointer now at 100, moves to left 80.
        /// </summary>
        private void Inkcanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsTextMode()) return;
            if (!_isDown) return;
            if (!_isDragging)
            {
                // The drag starts once the pointer passes the system minimum drag distance on
                // either axis.
                if ((Math.Abs(e.GetPosition(inkcanvas).X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance) || (Math.Abs(e.GetPosition(inkcanvas).Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    _isDragging = true;
                }
            }

            if (_isDragging)
            {
                Point position = Mouse.GetPosition(inkcanvas);
                // The box keeps its offset from the pointer: new = original + (pointer - start).
                double x = position.X - (_startPoint.X - this._originalLeft);
                double y = position.Y - (_startPoint.Y - this._originalTop);

                if (CheckAreaOver()) return;

                InkCanvas.SetLeft(_selectedTextbox, x);
                InkCanvas.SetTop(_selectedTextbox, y);
            }
        }

        /// <summary>
        /// Edges are checked in order right, bottom, left, top, and at most one correction is made
        /// per call. A correction ends the drag and returns true. Example: canvas 500 wide, box at
        /// 460 that is 60 wide, moved to 440.
        /// </summary>
        private bool CheckAreaOver()
        {
            if (_selectedTextbox == null) return false;

            TextBox tb = _selectedTextbox as TextBox;

            Point point = GetPointFromInkCanvas(_selectedTextbox);
            var widthPoint = inkcanvas.ActualWidth;
            var heightPoint = inkcanvas.ActualHeight;
            var tbWidthPoint = point.X + tb.ActualWidth;
            var tbHeightPoint = point.Y + tb.ActualHeight;

            if (tbWidthPoint > widthPoint)
            {
                SetTextboxPositionAndStop(inkcanvas.ActualWidth - tb.ActualWidth, point.Y);
                return true;
            }
            if (tbHeightPoint > heightPoint)
            {
                SetTextboxPositionAndStop(point.X, inkcanvas.ActualHeight - tb.ActualHeight);
                return true;
            }
            if (point.X < 0)
            {
                SetTextboxPositionAndStop(0, point.Y);
                return true;
            }
            if (point.Y < 0)
            {
                SetTextboxPositionAndStop(point.X, 0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ending the drag here keeps the next mouse move from pushing the box straight back out.
        /// </summary>
        private void SetTextboxPositionAndStop(double x, double y)
        {
            InkCanvas.SetLeft(_selectedTextbox, x);
            InkCanvas.SetTop(_selectedTextbox, y);
            StopDragging();
            UpdateLayout();
        }

        #region 텍스트 모드
        /// <summary>
        /// A click on empty canvas finishes the previous box, or removes it if blank, and starts a
        /// new one at the click. A click on a box is handled by the box's preview handler and never
        /// gets here.
        /// </summary>
        private void Inkcanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsTextMode())
            {
                CheckAndRemoveTextbox(_selectedTextbox as TextBox);
                Point currentPosition = e.GetPosition(inkcanvas);
                AddTextBox(inkcanvas, currentPosition);
            }
        }

        /// <summary>
        /// The new box gets focus for typing right away and becomes the selection after the old
        /// selection loses its border.
        /// </summary>
        private void AddTextBox(InkCanvas canvas, Point currentPosition)
        {
            canvas.UseCustomCursor = true;
            TextBox textBox = CreateTextBox();
            InkCanvas.SetLeft(textBox, currentPosition.X);
            InkCanvas.SetTop(textBox, currentPosition.Y);
            canvas.Children.Add(textBox);
            Focusing(textBox);
            SetBorderThickness(_selectedTextbox, 0);
            _selectedTextbox = textBox;
        }

        /// <summary>
        /// Ignores null and anything that isn't a TextBox; the border change runs through the UI
        /// dispatcher helper.
        /// </summary>
        private void SetBorderThickness(UIElement uIElement, double value)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (uIElement is TextBox)
                {
                    (uIElement as TextBox).BorderThickness = new Thickness(value);
                }
            });
        }

        /// <summary>
        /// A snapshot is taken before every press on the canvas, so each stroke, erase or new box
        /// is one undo step.
        /// </summary>
        private void Inkcanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _viewModel.SetStateForUndoRedo(inkcanvas);
        }

        /// <summary>
        /// Leaving the canvas ends a drag, so a box isn't carried along when the pointer re-enters.
        /// </summary>
        private void Inkcanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_isDragging)
            {
                StopDragging();
            }
            e.Handled = true;
        }

        private void Inkcanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            StopDragging();
            e.Handled = true;
        }


        //-----------------------------------------
        //------------------이벤트---------------
        //-----------------------------------------
        private void TextBox_MouseEnter(object sender, MouseEventArgs e)
        {
            // The move cursor shows the box can be dragged; a double click switches back to the
            // I-beam.
            TextBox tb = sender as TextBox;
            tb.Cursor = Cursors.SizeAll;
        }

        private void TextBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            StopDragging();
            e.Handled = true;
        }

        private void TextBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The press before a double click has already selected this box, so the selection is
            // what gets focused.
            DoubleClick(_selectedTextbox);
            e.Handled = true;
        }

        /// <summary>
        /// Gives the box keyboard focus so arrows and Delete stop moving or removing it and go to
        /// its text instead.
        /// </summary>
        private void DoubleClick(UIElement uIElement)
        {
            if (uIElement == null) return;
            Focusing(uIElement);
            TextBox tb = uIElement as TextBox;
            tb.Cursor = Cursors.IBeam;
        }

        /// <summary>
        /// Pressing another box finishes, or removes if blank, the old one. The pressed box becomes
        /// the selection with a 1-pixel border, and drag tracking starts.
        /// </summary>
        private void TextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_selectedTextbox != (TextBox)sender)
            {
                CheckAndRemoveTextbox(_selectedTextbox as TextBox);
            }
            Keyboard.ClearFocus();
            SetBorderThickness(_selectedTextbox, 0);

            _isDown = true;
            _startPoint = e.GetPosition(inkcanvas);
            // e.Source is the pressed box, whatever the old selection was.
            _selectedTextbox = e.Source as UIElement;
            _originalLeft = InkCanvas.GetLeft(_selectedTextbox);
            _originalTop = InkCanvas.GetTop(_selectedTextbox);
            TextBox tb = _selectedTextbox as TextBox;
            tb.BorderThickness = new Thickness(1);
            // Focus goes to the canvas, not the box, so a single click selects for moving and
            // typing needs a double click or F2.
            Focusing(inkcanvas);

            // Handled stops the canvas's own button-down handler from adding a new box on top of
            // this one.
            e.Handled = true;
        }

        /// <summary>
        /// Every box is wired to the same handlers as the selection logic. Its transparent
        /// background lets the screenshot show through, and it wraps and accepts Return for
        /// multi-line text.
        /// </summary>
        private TextBox CreateTextBox()
        {
            TextBox textBox = new TextBox();
            textBox.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(TextBox_PreviewMouseLeftButtonDown);
            textBox.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(TextBox_PreviewMouseLeftButtonUp);
            textBox.PreviewMouseDoubleClick += new MouseButtonEventHandler(TextBox_PreviewMouseDoubleClick);
            textBox.SizeChanged += new SizeChangedEventHandler(TextBox_SizeChanged);
            textBox.PreviewKeyDown += new KeyEventHandler(TextBox_KeyDown);
            textBox.MouseEnter += new MouseEventHandler(TextBox_MouseEnter);
            textBox.BorderThickness = new Thickness(1);
            textBox.TextWrapping = TextWrapping.Wrap;
            textBox.AcceptsReturn = true;
            // A new box has empty text, so the caret starts at 0.
            textBox.CaretIndex = textBox.Text.Length;
            textBox.VerticalAlignment = VerticalAlignment.Center;
            textBox.Background = new SolidColorBrush(Colors.Transparent);
            textBox.Cursor = Cursors.IBeam;
            return textBox;
        }

        /// <summary>
        /// Runs on PreviewKeyDown, before the key changes the text. When the box's right edge
        /// passes the canvas edge and the text isn't blank, the box is pulled back to the edge and
        /// a line break goes before the last character. Example: "Hello" becomes "Hell\no".
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Skips one key after this code has itself rewritten Text.
            if (_isInsideChanged)
            {
                _isInsideChanged = false;
                return;
            }

            TextBox tb = sender as TextBox;
            double left = InkCanvas.GetLeft(tb);
            double top = InkCanvas.GetTop(tb);
            string temp = tb.Text;

            // Right edge = Left + ActualWidth; it is compared with the canvas's laid-out width.
            if (tb.ActualWidth + left > inkcanvas.ActualWidth && !string.IsNullOrWhiteSpace(tb.Text))
            {
                InkCanvas.SetLeft(_selectedTextbox, inkcanvas.ActualWidth - tb.ActualWidth);
                InkCanvas.SetTop(_selectedTextbox, top);

                // Trim strips leading or trailing whitespace from the rewritten text as well.
                int len = temp.Length;
                string lastChar = temp[len - 1].ToString();
                string newChar = "\n";
                string str = temp.Substring(0, len - 1);
                temp = (str + newChar + lastChar).Trim();

                // The flag is raised before the assignment so the next key press on this box is
                // skipped once.
                _isInsideChanged = true;
                tb.Text = temp;
                tb.CaretIndex = temp.Length;
            }
        }

        /// <summary>
        /// When the box grows past the canvas bottom, it is moved up so its bottom meets the canvas
        /// bottom. Its left stays as read from the box.
        /// </summary>
        private void TextBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            double left = InkCanvas.GetLeft(tb);
            double top = InkCanvas.GetTop(tb);
            string temp = tb.Text;

            // Bottom = Top + ActualHeight, against the canvas's laid-out height.
            if (tb.ActualHeight + top > inkcanvas.ActualHeight)
            {
                if (!string.IsNullOrWhiteSpace(tb.Text))
                {
                    // The same text is written back with the caret at the end, and the skip flag
                    // swallows the next key press.
                    _isInsideChanged = true;
                    tb.Text = temp;
                    tb.CaretIndex = temp.Length;
                }
                InkCanvas.SetLeft(_selectedTextbox, left);
                InkCanvas.SetTop(_selectedTextbox, inkcanvas.ActualHeight - tb.ActualHeight);
            }
        }
        #endregion 텍스트 모드
        #region 포커싱/onEventSwitch
        /// <summary>
        /// 위임받은 UIElement 객체 포커싱
        /// </summary>
        /// <param name="control"></param>
        private void Focusing(UIElement control)
        {
            // Null is ignored; focus is cleared first and then given to the control.
            if (control != null)
            {
                Keyboard.ClearFocus();
                control.Focus();
            }
        }
        
        private void title_MouseLeftButtondown(object sender, MouseButtonEventArgs e)
        {
            // Every title press allows dragging until a double click or button release clears it.
            _isMouseDraged = true;
            Maxmize(e);
        }

        private void contentControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isMouseDraged = true;
            Maxmize(e);
        }

        /// <summary>
        /// 윈도우 최대화 판단
        /// </summary>
        /// <param name="e"></param>
        private void Maxmize(MouseButtonEventArgs e)
        {
            // Only the second click of a double click toggles maximize; the flag is then cleared
            // so holding the button afterwards doesn't restore and drag the window.
            if (e.ClickCount == 2)
            {
                if (this.WindowState == WindowState.Maximized)
                {
                    WindowStateChangeBtn(true); // 타이틀 더블클릭시 윈도우 상태값으로 변경
                }
                else if (this.WindowState == WindowState.Normal)
                {
                    WindowStateChangeBtn(false);// 타이틀 더블클릭시 윈도우 상태값으로 변경
                }
                _isMouseDraged = false;
                e.Handled = true;
            }
        }

        private void contentControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button ends permission to drag from the title until the next press.
            _isMouseDraged = false;
        }
        #endregion 포커싱/onEventSwitch
        #endregion
        #endregion
    }
}
