/*
 * Base window for the paper windows, giving them a draggable title bar, double-click maximize and
 * restore, and close on Escape. A left press on the title bar sets isMouseDragged and starts
 * DragMove. A later move with the button still down and that flag set restores a maximized window
 * under the cursor, using the NormalModeWidth that subclasses record, and drags it. On Escape, a
 * SendingPaper first closes any open receiver picker and saves its draft to the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

using Messenger.Commons.Utils;
using Messenger.ViewModels;
using Messenger.Views;


namespace Messenger.Views
{
    public class PaperBaseWindow : Window
    {
        /// <summary>
        /// Width of the window in its normal state, written by subclasses when the window state
        /// changes, and used to centre a window restored by dragging.
        /// </summary>
        protected double NormalModeWidth;

        /// <summary>
        /// 마우스 드래그 확인 처리
        /// </summary>
        private bool isMouseDragged = false;

        /// <summary>
        /// 전각모니터 처리
        /// </summary>
        private void MaximizeOrMinimize()
        {
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
            else
            {
                // 윈도우 핸들 가져오기
                var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
                // Caps the size at the working area (the screen minus the taskbar) of the monitor
                // that holds the window, so maximizing fills that monitor's usable area.
                this.MaxWidth = screen.WorkingArea.Width;
                this.MaxHeight = screen.WorkingArea.Height;

                // WindowProc 핸들러 생성 및 탑재
                HwndSourceHook hook = new HwndSourceHook(GlobalFunc.WindowProc);
                var handle = new WindowInteropHelper(this).Handle;
                // The hook is attached only around the state change, so the messages that
                // maximizing sends pass through GlobalFunc.WindowProc, and then it is removed.
                HwndSource.FromHwnd(handle).AddHook(hook);

                this.WindowState = System.Windows.WindowState.Maximized;

                // WindowProc 핸들러 삭제
                HwndSource.FromHwnd(handle).RemoveHook(hook);
            }
        }


        /// <summary>
        /// 타이틀바에 마우스를 왼쪽 버튼으로 클릭시
        /// </summary>
        protected void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 )
            {
                // Other paper windows ignore the double-click and fall through to dragging.
                if (this is SendingPaper || this is ReadPaperWindow)
                {
                    MaximizeOrMinimize();
                    e.Handled = true;
                    isMouseDragged = false;
                    return;
                }
            }

            // DragMove requires the left button to be down.
            if (e.ButtonState != MouseButtonState.Pressed) return;
            isMouseDragged = true;
            DragMove();
        }

        /// <summary>
        /// 타이틀바 영역에서 마우스를 움직이면 윈도우 이동시
        /// </summary>
        protected void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {

            if (Mouse.LeftButton == MouseButtonState.Pressed && isMouseDragged == true)
            {
                if (this.WindowState.Equals(WindowState.Maximized))
                {
                    Grid gridTitleBar = sender as Grid;
                    Point mouseLocation = e.GetPosition(gridTitleBar);
                    Point mouseScreenLocation = this.PointToScreen(mouseLocation);
                    // Places the restored window with its top 22 units above the cursor and its
                    // normal width centred on it: a cursor at (800, 10) with NormalModeWidth 450
                    // gives Top -12 and Left 575.
                    this.Top = mouseScreenLocation.Y - 22;
                    this.Left = mouseScreenLocation.X - NormalModeWidth / 2;
                }
                this.WindowState = WindowState.Normal;
                DragMove();
            }
        }

        /// <summary>
        /// ESC 키 눌렀을 때 닫히도록 처리
        /// </summary>
        protected void PaperBaseWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;

                // 수신자 선택 창
                Window paperOrgInviteWindow = GlobalFunc.FindWindow<PaperOrgInviteWindow>();
                if (paperOrgInviteWindow != null && this is SendingPaper)
                {
                    paperOrgInviteWindow.Close();
                }

                if (this is SendingPaper)
                {
                    SendingPaperViewModel sendingPaperViewModel = this.DataContext as SendingPaperViewModel;
                    sendingPaperViewModel.SaveSendingPaperDataToMainWindow();
                }                

                Close();
            }
        }
    }
}
