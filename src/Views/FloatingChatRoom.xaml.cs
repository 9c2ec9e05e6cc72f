using Messenger.Commons;
using Messenger.Commons.Extensions;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace Messenger.Views
{
    public partial class FloatingChatRoom : Window
    {
        public WindowBound Bound { get; private set; }
        private FloatingChatRoomViewModel _floatingChatRoomViewModel;
        private Boolean isUserDeleted = false;

        public WindowBound.BoundType WhatBound(FloatingChatRoom target)
        {
            return Bound.WhatBound(target.Bound);
        }

        /// <param name="left">생성위치 left Double.MinValue 는 현재가능한 가장 마우스옆의 위치</param>
        /// <param name="top">생성위치 top Double.MinValue 는 현재가능한 가장 마우스옆의 위치</param>
        public FloatingChatRoom(FloatingChatRoomViewModel floatingChatRoomViewModel, Double left = Double.MinValue, Double top = Double.MinValue)
        {
            InitializeComponent();

            // Double.MinValue in either coordinate means "place near the mouse". The window then
            // opens 15 px right of and below the cursor, for example mouse (400, 300) gives (415,
            // 315). For that reason MinValue cannot be used as a real position.
            if (left == Double.MinValue || top == Double.MinValue)
            {
                Point point = GlobalFunc.GetMousePosition();
                this.Left = point.X + 15;
                this.Top = point.Y + 15;
            }
            else
            {
                this.Left = left;
                this.Top = top;
            }

            this._floatingChatRoomViewModel = floatingChatRoomViewModel;

            this.DataContext = floatingChatRoomViewModel;
        }

        private void xButton_Click(object sender, RoutedEventArgs e)
        {
            CloseAndDeleteRegistry();
        }

        public void CloseAndDeleteRegistry()
        {
            DeleteRegistry();
            // The flag is set before Close, so it is already true when the Closed event fires.
            isUserDeleted = true;
            this.Close();
        }


        /// <summary>
        /// 창이 load되었을때 이벤트 처리. 서브윈도우가 겹치이면 자동으로 적당한위치로 표시 하도록 위치 재설정.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Bound is created here, before UpdateUI, because UpdateUI writes into it. Until
                // this window has loaded, Bound is null.
                Bound = new WindowBound(this.Left, this.Top, this.Width, this.Height);

                UpdateUI();
                SaveRegistry();

                GlobalFunc.HideInTaskbar(this);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// 창근처에서 마우스 좌클릭후 창이동처리.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                UpdateUI();
            }
        }

        /// <summary>
        /// The window is first clamped to the monitor and then snapped to the other chat windows.
        /// </summary>
        private void UpdateUI()
        {
            CalculateMonitorBounds();
            CalculateElementBounds();
        }

        /// <summary>
        /// monitor 의 경계 계산
        /// </summary>
        private void CalculateMonitorBounds()
        {
            Point point = GlobalFunc.AdjustLocationByMonitor(Left, Top, Width, Height);
            Left = point.X;
            Top = point.Y;
            Bound.UpdateValues(Left, Top, Width, Height);
        }

        /// <summary>
        /// chatroom 별 경계 계산
        /// </summary>
        private void CalculateElementBounds()
        {
            // A null window list is skipped. Each match puts this window flush against that side
            // of the target. For example, a target at Left 100 with this Width 300 gives Left =
            // -200 for the Left case. Later matches on the same axis overwrite earlier ones. Other
            // bound types leave the position as it is.
            var windows = GlobalFunc.FindWindows<FloatingChatRoom>();
            windows?.ForEach(old =>
            {
                FloatingChatRoom target = old as FloatingChatRoom;
                if (target != null)
                {
                    switch (this.WhatBound(target))
                    {
                        case WindowBound.BoundType.Left:
                            this.Left = target.Left - this.Width;
                            break;
                        case WindowBound.BoundType.Right:
                            this.Left = target.Left + target.Width;
                            break;
                        case WindowBound.BoundType.Top:
                            this.Top = target.Top - this.Height;
                            break;
                        case WindowBound.BoundType.Bottom:
                            this.Top = target.Top + target.Height;
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// However the window closed, its room is no longer floating, so the room list's menu
        /// can open it again. Closed by sign-out or exit rather than by the user, the room is kept
        /// for the next sign-in.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (!isUserDeleted)
                SaveRegistry();
            ChatRoomList.Instance().RemoveFloatingRoom(_floatingChatRoomViewModel.RoomSeq);
        }

        /// <summary>
        /// The open room and its place are kept (section FLOATINGROOM, the room's number, "left;top"),
        /// so ChatRoomList.LoadFloatingRoomsInfo reopens it after the next sign-in.
        /// </summary>
        private void SaveRegistry()
        {
            Setting.Instance().SaveRegistry("FLOATINGROOM", _floatingChatRoomViewModel.RoomSeq, Left + ";" + Top);
        }

        private void DeleteRegistry()
        {
            Setting.Instance().DeleteRegistry("FLOATINGROOM", _floatingChatRoomViewModel.RoomSeq);
        }

        /// <summary>
        /// 윈도우 위치가 바뀌었을 때 호출
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Layout is rerun only while the left button is held, that is, during a drag. Moves
            // made in code with the button up do not trigger it. Every new place is kept.
            if (Bound != null && Mouse.LeftButton == MouseButtonState.Pressed)
                UpdateUI();
            SaveRegistry();
        }
    }
}
