using System;
using System.Collections.Generic;
using Messenger.Models;
using Messenger.ViewModels;
using Microsoft.Win32;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// The room list's model. Under Mono the websocket side cannot run: Transport.OnReceived and
    /// Transport.Send name types of PresentationFramework (AlarmList, Application), so no reply is
    /// routed and no request is sent; ChatRoomList.MakeRoomList (RESRoomList) reads Application's
    /// resources, and MainWindowModel and RoomListViewModel hold views. The tests therefore start
    /// where Transport hands a reply or a Notify over, with the rooms a room list would hold.
    /// ChatRoomList's singleton makes the Transport, whose timer binds to its thread: UiThread.
    /// </summary>
    public class RoomTests
    {
        private static ChatRoom Listed(string roomSeq, string title)
        {
            ChatRoom room = new ChatRoom { RoomSeq = roomSeq, MsgSeq = "100", Joined_UserName = title, LastMsg_Message = "hello",
                LastMsg_Date = "2026-12-01", LastMsg_Time = "09:00", Favorites = "0", New_Message = "0" };
            ChatRoomList.Instance().InitChatRoomList();
            ChatRoomList.Instance().Rooms.Add(room);
            return room;
        }

        /// <summary>
        /// RESRoomModifySubject for a room with no open chat (Transport → ChatRoomList.RoomModifySubject):
        /// the listed room's row and its floating window take the new title.
        /// </summary>
        [Fact]
        public void Rename_reply_retitles_the_row_and_the_floating_room()
        {
            UiThread.Run(() =>
            {
                ChatRoom room = Listed("77", "Kim, Lee");
                RoomViewModel row = new RoomViewModel(room);
                List<string> changed = new List<string>();
                row.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
                FloatingChatRoomViewModel floating = new FloatingChatRoomViewModel("77", "Kim, Lee", false);
                ChatRoomList.Instance().AddFloatingRoom(floating);

                ChatRoomList.Instance().RoomModifySubject("77", "Budget");

                Assert.Equal("Budget", row.Joined_UserName);
                Assert.Contains("Joined_UserName", changed);
                Assert.Equal("Budget", floating.RoomName);
                ChatRoomList.Instance().RemoveFloatingRoom("77");
            });
        }

        /// <summary>
        /// A new message in a room, then the room read (MainWindowModel.OnNotifyEvent and
        /// DecreaseUnreadCount set the listed room's IsBlink): its floating window lights and goes
        /// out with it, and its Background binding is told each time.
        /// </summary>
        [Fact]
        public void Unread_highlight_reaches_the_floating_room()
        {
            UiThread.Run(() =>
            {
                ChatRoom room = Listed("77", "Kim, Lee");
                FloatingChatRoomViewModel floating = new FloatingChatRoomViewModel("77", "Kim, Lee", false);
                List<string> changed = new List<string>();
                floating.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
                ChatRoomList.Instance().AddFloatingRoom(floating);

                room.IsBlink = true;
                Assert.True(floating.IsBlink);
                room.IsBlink = false;
                Assert.False(floating.IsBlink);
                Assert.Equal(new[] { "IsBlink", "Background", "IsBlink", "Background" }, changed);
                ChatRoomList.Instance().RemoveFloatingRoom("77");
            });
        }

        /// <summary>
        /// Each time the room list has come (MainWindowModel.OnMsgOpen), LoadFloatingRoomsInfo reopens
        /// the floating rooms kept in the registry; making a window throws under Mono. A kept room
        /// still floating, as after a reconnect, is left where it is: no window is made.
        /// </summary>
        [Fact]
        public void Kept_floating_room_still_open_is_left_in_place()
        {
            UiThread.Run(() =>
            {
                bool existed = Registry.CurrentUser.OpenSubKey(@"Software\Zenvoza") != null;
                Listed("77", "Kim, Lee");
                FloatingChatRoomViewModel floating = new FloatingChatRoomViewModel("77", "Kim, Lee", false);
                ChatRoomList.Instance().AddFloatingRoom(floating);
                Setting.Instance().SaveRegistry("FLOATINGROOM", "77", 120.5 + ";" + 80);
                try
                {
                    ChatRoomList.Instance().LoadFloatingRoomsInfo();

                    Assert.Same(floating, ChatRoomList.Instance().FindFloatingRoom("77"));
                }
                finally
                {
                    ChatRoomList.Instance().RemoveFloatingRoom("77");
                    Setting.Instance().DeleteRegistry("FLOATINGROOM", "77");
                    if (!existed)
                        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Zenvoza", false);
                }
            });
        }

        /// <summary>
        /// A Notify for a room with no window: MainWindowModel.OnNotifyEvent hands the message to the
        /// room list. A listed room shows it in place; an unlisted one is announced for creation with
        /// the room type from the Notify (RoomListViewModel then adds it and asks for its info).
        /// </summary>
        [Fact]
        public void Notify_message_updates_a_listed_room_and_announces_a_new_one()
        {
            UiThread.Run(() =>
            {
                ChatRoom room = Listed("77", "Kim, Lee");
                List<RoomSeqArgs> announced = new List<RoomSeqArgs>();
                EventHandler handler = (sender, e) => announced.Add((RoomSeqArgs)e);
                ChatRoomList.Instance().RoomListReplaceEvent += handler;
                try
                {
                    ChatRoomList.Instance().ReplaceChatRoomInfo(new ChatMessage { RoomSeq = "77", MsgSeq = "101", Message = "lunch?",
                        SentDate = "2026-12-13", SentTime = "12:00" }, "N");
                    ChatRoomList.Instance().ReplaceChatRoomInfo(new ChatMessage { RoomSeq = "88", MsgSeq = "5", Message = "welcome",
                        SentDate = "2026-12-13", SentTime = "12:01" }, "G");
                }
                finally
                {
                    ChatRoomList.Instance().RoomListReplaceEvent -= handler;
                }

                Assert.Equal("lunch?", room.LastMsg_Message);
                Assert.Equal("101", room.MsgSeq);
                Assert.Equal("2026-12-13 12:00", room.Lastmsg_fulltime);
                Assert.False(announced[0].BCreate);
                Assert.True(announced[1].BCreate);
                Assert.Equal("88", announced[1].RoomSeq);
                Assert.Equal("G", announced[1].RoomType);
                Assert.Equal("welcome", announced[1].Message);
                Assert.Single(ChatRoomList.Instance().Rooms);
            });
        }
    }
}
