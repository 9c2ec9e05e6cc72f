using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Views;

namespace Messenger.ViewModels
{
    /// <summary>
    /// The room list tab. Rooms shows ChatRoomList's rooms, or its search results while the view
    /// is in search mode. ChatRoomList raises its events on the websocket and search worker
    /// threads, so the handlers move to the UI thread before touching Rooms or the view.
    /// </summary>
    public class RoomListViewModel : ViewModelBase
    {
        private readonly RoomListView _view;
        private readonly ObservableCollection<RoomViewModel> _rooms;

        public ObservableCollection<RoomViewModel> Rooms
        {
            get { return _rooms; }
        }

        /// <summary>
        /// ChatRoomList raises its three events without a null check, so this view model, which
        /// lives as long as the main window, is their subscriber.
        /// </summary>
        public RoomListViewModel(RoomListView view)
        {
            _view = view;
            _rooms = new ObservableCollection<RoomViewModel>();

            ChatRoomList.Instance().Loaded += OnLoaded;
            ChatRoomList.Instance().RoomListReplaceEvent += OnRoomListReplaceEvent;
            ChatRoomList.Instance().SearchErrorEvent += OnSearchErrorEvent;
        }

        /// <summary>
        /// Closes every open chat window (sign-out, lost connection).
        /// </summary>
        public void AllCloseChat()
        {
            ChatList.Instance().AllClose();
        }

        /// <summary>
        /// Toggles the room's notifications and tells the server and the room's open chat. A
        /// search row is a copy, so the listed room is updated as well.
        /// </summary>
        public void AlarmOnOffButtonOnClick(string roomSeq)
        {
            RoomViewModel room = _rooms.FirstOrDefault(item => item.RoomSeq == roomSeq);
            if (room == null)
                return;

            room.IsAlarmRoom = !room.IsAlarmRoom;
            room.REQSetAlarmRoom();
            room.ChangeChatAlarmRoom();

            ChatRoom listedRoom = ChatRoomList.Instance().FindRoom(roomSeq);
            if (listedRoom != null)
                listedRoom.IsAlarmRoom = room.IsAlarmRoom;
        }

        /// <summary>
        /// Leaves the room: the server is told, and the room, its floating window and its rows
        /// (one, or several search hits) go away. The view closes its chat window.
        /// </summary>
        public void EscapeRoom(string roomSeq)
        {
            ChatRoomList.Instance().EscapeRoom(roomSeq);
            ChatRoomList.Instance().EscapeFloatingRoom(roomSeq);

            foreach (RoomViewModel room in _rooms.Where(item => item.RoomSeq == roomSeq).ToList())
            {
                _rooms.Remove(room);
            }
        }

        /// <summary>
        /// The view has already set the row's Favorites and sent the request; the server's reply
        /// makes ChatRoomList reload, which puts pinned rooms first. Until then the listed room
        /// gets the same flag and its group label.
        /// </summary>
        public void FavoritesRoom(string roomSeq, string favorites)
        {
            ChatRoom listedRoom = ChatRoomList.Instance().FindRoom(roomSeq);
            if (listedRoom == null)
                return;

            listedRoom.Favorites = favorites;
            listedRoom.RootGroup = Application.Current.FindResource(
                favorites.Equals("1") ? "STR_FAVORITES_TEXT" : "STR_CHATTING_TEXT").ToString();
        }

        /// <summary>
        /// Shows ChatRoomList's current rooms in their list order, or the empty page when there
        /// are none.
        /// </summary>
        public void RefreshRoomList()
        {
            _rooms.Clear();
            foreach (ChatRoom room in ChatRoomList.Instance().Rooms.ToList())
            {
                _rooms.Add(new RoomViewModel(room));
            }

            _view.SetSearchEmptyRoomList(false);
            _view.SetEmptyRoomList(_rooms.Count == 0);
        }

        /// <summary>
        /// Searches message text across all rooms; the results come back through Loaded with
        /// SearchArgs, or through SearchErrorEvent.
        /// </summary>
        public void RoomListSearchGetData(string searchText)
        {
            // This overload records the text that SearchMakeRoomList matches against.
            Search.Instance().GetData(null, searchText, null);
        }

        /// <summary>
        /// Search results replace the rows only while the view is still in search mode. A
        /// rebuilt room list is shown only outside search mode; leaving search mode shows it.
        /// The rebuilt list carries the server's unread flags, so the unread badge is counted
        /// again.
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (e is SearchArgs)
                {
                    if (!_view.bSearchModel)
                        return;

                    _rooms.Clear();
                    foreach (ChatRoom room in ChatRoomList.Instance().SearchRooms.ToList())
                    {
                        _rooms.Add(new RoomViewModel(room));
                    }

                    _view.SetEmptyRoomList(false);
                    _view.SetSearchEmptyRoomList(_rooms.Count == 0);
                    _view.SearchCompleate();
                }
                else
                {
                    _view.MainWindow.RedrawMsgCount();
                    if (!_view.bSearchModel)
                        RefreshRoomList();
                }
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// A message arrived or was sent. A listed room was already updated in place. A room not
        /// yet listed is added at the top and its title and members are requested.
        /// </summary>
        private void OnRoomListReplaceEvent(object sender, EventArgs e)
        {
            RoomSeqArgs args = e as RoomSeqArgs;
            if (args == null || !args.BCreate)
                return;

            ChatRoom room = ChatRoomList.Instance().AddRoom(args.RoomSeq, args.RoomType, args.MsgSeq, args.Message);
            ChatRoomList.Instance().ReqRoomInfo(args.RoomSeq);

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (_view.bSearchModel)
                    return;

                _rooms.Insert(0, new RoomViewModel(room));
                _view.SetEmptyRoomList(false);
            }, DispatcherPriority.Normal);
        }

        private void OnSearchErrorEvent(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _view.SearchError();
            }, DispatcherPriority.Normal);
        }
    }
}
