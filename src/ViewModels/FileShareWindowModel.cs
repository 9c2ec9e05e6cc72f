using Messenger.Models;
using Messenger.Networks;
using Messenger.Commons;
using Messenger.Commons.Utils;
using Messenger.Views;
using Messenger.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using Microsoft.Win32;

namespace Messenger.ViewModels
{
    /// <summary>
    /// View model for the file share window. It gathers the users who can be picked and the room
    /// list, and swaps the room list between the full list and search results.
    /// </summary>
    public class FileShareWindowModel : ViewModelBase
    {
        FileShareWindow _fileShareWindow;
        ChatRoomList _roomlist;
        Transport _transport;

        /// <summary>
        /// 초대가능한 사용자 리스트
        /// </summary>
        ObservableCollection<InvitationUserViewModel> _users;

        /// <summary>
        /// 대화방 리스트
        /// </summary>
        ObservableCollection<RoomViewModel> _rooms;

        /// <summary>
        /// 검색된 룸 리스트
        /// </summary>
        List<RoomViewModel> _searchRooms;

        public List<RoomViewModel> SearchRooms
        {
            get { return _searchRooms; }
            set { _searchRooms = value; }
        }

        public ObservableCollection<InvitationUserViewModel> Users
        {
            get { return _users; }
            set { _users = value; }
        }

        public ObservableCollection<RoomViewModel> Rooms
        {
            get { return _rooms; }
            set { _rooms = value; }
        }

        // 검색할 메시지
        string _searchMsg = "";

        public ICommand RoomListCommand { private set; get; }

        /// <summary>
        /// This subscribes to the Loaded event of the ChatRoomList singleton. InitWindowModel must
        /// run when the window closes so that the singleton stops holding this model.
        /// </summary>
        public FileShareWindowModel(FileShareWindow fileShareWindow) 
        {
            _fileShareWindow = fileShareWindow;
            _roomlist = ChatRoomList.Instance();
            _roomlist.Loaded += OnLoaded;
            _transport = Transport.Instance();
            _users = new ObservableCollection<InvitationUserViewModel>();
            _rooms = new ObservableCollection<RoomViewModel>();
            _searchRooms = new List<RoomViewModel>();

            RoomListCommand = new DelegateCommand(() =>
            {
                _roomlist.ReqRoomList(); // 대화방 리스트 갱신.
            });

            // 1. 현재 사용자의 상황정보를 저장한다. (DEFAULT와 DOMAIN그룹만 포함함)
            List<Organization> Domain = Office.Instance().Organizations;

            // 1.1 사용자 리스트 : DEFAULT그룹으로 모두 묶여서 처리됨.
            Domain.ForEach(org =>
            {
                // Users come only from non-DOMAIN organizations and only from Group members.
                // DEFAULT groups count only when BuddyFlag is set.
                if (org.Type != "DOMAIN")
                {
                    org.Members.ToList().ForEach(member =>
                    {
                        if (member is Group)
                        {
                            Group group = member as Group;

                            //01. 그룹이면 내부에 속한 멤버를 관리하는 컨텍스트를 생성한다. 이 내용은 DB로 부터 시작 하며, 데이터의 변경에 따라서 재설정 됨.
                            if (group.Type.Equals("DEFAULT") == false || // 기본 그룹이 아니거나
                                (group.Type.Equals("DEFAULT") && Office.Instance().BuddyFlag)) // 본테서 접속한 계정이면서 버디리스트를 제공하는 계정
                            {
                                // Every member of these groups must be a User, because the foreach
                                // cast throws otherwise.
                                foreach (User user in group.Members)
                                {
                                    user.RootGroup = group.Name;

                                    if (user.PhotoUrl == null || user.PhotoUrl.Equals(""))
                                    {
                                        user.PhotoUrl = Application.Current.FindResource("STR_NOIMAGE").ToString();
                                    }

                                    // The signed-in user is left out so they cannot pick
                                    // themselves.
                                    if (user.UserSeq.Equals(Auth.Instance().UserSeq) == false)
                                    {
                                        _users.Add(new InvitationUserViewModel(user, false, group.Name, true));
                                    }
                                }
                            }
                        }
                    });
                }//end if domain
            });

            // 1.2 개인 주소록;
            foreach (var obj in Office.Instance().UserMap)
            {
                /*
                 * Office에 등록되어 있는 DOMAIN 그룹 중에 type = DOMAIN이라는
                 * 데이터의 name을 현재사용자의 폴더의 이름으로 내려온다. 
                 * 그래서 그 값을 weGroup.Name이라는 형태로 넣어주면 풀더가 존재하지 않아도 잘 처리 되어 사라지는 것을 확인 할 수 있음.
                 */
                obj.Value.RootGroup = Domain.Find(org => org.Type == "DOMAIN").Name;

                if (obj.Value.PhotoUrl == null || obj.Value.PhotoUrl.Equals(""))
                {
                    obj.Value.PhotoUrl = Application.Current.FindResource("STR_NOIMAGE").ToString();
                }

                if (obj.Value.UserSeq.Equals(Auth.Instance().UserSeq) == false)
                {
                    // Like the RootGroup line above, this needs an organization of type DOMAIN.
                    // Find returns null without one, and reading .Name then throws.
                    _users.Add(new InvitationUserViewModel(obj.Value, false, Domain.Find(org => org.Type == "DOMAIN").Name, true));
                }
            }

            // The user list is grouped by RootGroup, then sorted by Name inside each group. The
            // default view is shared by every control bound to _users.
            ICollectionView userListView = CollectionViewSource.GetDefaultView(_users);
            userListView.GroupDescriptions.Add(new PropertyGroupDescription("RootGroup"));
            // 이름순으로 정렬합니다.
            userListView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

            // 사용자 정보 나 대화방 정보가 달라진 경우
            userListView.CollectionChanged += _fileShareWindow.SearchTextChanged;
            new TextSearchFilter(userListView, _fileShareWindow.searchTextBox); // 검색 필터등록
        }

        #region 일반적인 대화방기능

        /// <summary>
        /// 방 목록 요청
        /// </summary>
        public void REQRoomList()
        {
            _roomlist.ReqRoomList();
        }

        /// <summary>
        /// WindowModel 초기화. 완성시점에 하네스에서 문제가 생기므로 임시로 추가함.
        /// 이유는 RoomListAdapter쪽에 UI 포함목록이 참조가 되어있음. 해당 호출이 많아지면 결국 참조가 남아도는 상황이 되어서 문제발생.
        /// 현재 완료된 부분을 바로 적용하지 못하여 작업됨.
        /// </summary>
        public void InitWindowModel()
        {
            // Detaches OnLoaded from the singleton. Without this, a closed window keeps receiving
            // room list refreshes and stays referenced.
            _roomlist.Loaded -= OnLoaded;
        }

        #endregion 일반적인 대화방기능

        #region 대화방 검색

        /// <summary>
        /// 대화방 검색 결과 정보 가져옴
        /// </summary>
        /// <param name="searchMsg">검색할 메시지</param>
        public void RoomListSearchGetData(string searchMsg)
        {
            // The text is kept so the asynchronous response is matched against it. A newer search
            // overwrites it.
            _searchMsg = searchMsg;
            Search.Instance().GetData(RunWorkerCompleted, searchMsg);
        }

        // 대화방 검색에 대한 응답 처리
        public void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed search (no NetResult when the request itself failed, or an unsuccessful
            // status) leaves the list unchanged but still ends the search, so the next can start.
            NetResult response = e.Result as NetResult;
            if (response == null)
            {
                _fileShareWindow.SearchCompleate();
                return;
            }
            Protocol type = response.Command;

            switch (type)
            {
                case Protocol.ROOMSEARCH: // 대화방검색 응답
                    {
                        if (response.Status == NetStatus.SUCCESS)
                        {
                            SearchMakeRoomList((Newtonsoft.Json.Linq.JToken)response.Argument, _searchMsg);
                        }
                        else
                        {
                            _fileShareWindow.SearchCompleate();
                        }
                    } break;
                default:
                    break;  //즉, 빈칸 두면 처리 안함.
            }
        }

        /// <summary>
        /// JObject를 이용해서 대화방 기본목록을 생성합니다.
        /// </summary>
        /// <param name="result"></param>
        public void SearchMakeRoomList(Newtonsoft.Json.Linq.JToken result, string searchMsg)
        {
            // Message hits go straight into SearchRooms in server order. Name-only hits are
            // collected separately and appended after them, highest MsgSeq first.
            SearchRooms.Clear();

            List<RoomViewModel> nameSearchRooms = new List<RoomViewModel>();

            /* [ANCHOR] 
             * 기본적으로 대화를 한적 없어 메시지를 보낸 기록이 없는 경우 메시지 정보가 없이 룸만 보내주게 되어있음.
             * 그러므로 검색을 하는 경우 해당 항목이 비어있으면, 목록에 포함을 하려 하여도, 검색범위에 들지 못함(검사내용이 메시지만 있으므로).
             * 그래서 검색에 대한 부분만 처리하려 함.
             * 그러므로 이름을 비롯한 다른부분을 찾고자 하면, 해당 부분을 백엔드에서 처리하도록 업무요청을 해야 함.
             * 현재 제품으로 반영해 놓으면 메시지 검색이나 이름검색이나 처럼 보이므로(클라이언트에서 처리) 이 부분을 들어납니다.
             * 후에 처리하기로 함.
             */

            foreach (Newtonsoft.Json.Linq.JObject itemObj in result)
            {
                //검색된 대화방이 내 대화방에 있어야 됨
                string roomSeq = itemObj["roomSeq"].ToString();
                // These keys must be present. A missing key yields null, and ToString then throws.
                string msgSeq = itemObj["msgSeq"].ToString();
                string message = itemObj["message"].ToString();

                // 대화방 리스트 받아 온 거에서 해당 룸 찾아서, 그 룸에 첫 msgSeq가 받은 msgSeq랑 비교해서 msgSeq를 ChatRoom 정보에 담아서 RoomViewModel 만듬.
                RoomViewModel recentRoomInfo = Rooms.ToList().Find(item => item.RoomSeq.Equals(roomSeq));

                // Hits for rooms that are not in the current list, or that have no FirstMsgSeq,
                // are skipped.
                if (recentRoomInfo != null && recentRoomInfo.FirstMsgSeq != null)
                {
                    // Both values must parse as Int64, or Convert throws. The comparison is
                    // numeric, so 99 sorts below 100.
                    long firstMsgSeq = System.Convert.ToInt64(recentRoomInfo.FirstMsgSeq);
                    long compMsgSeq = System.Convert.ToInt64(msgSeq);

                    // 서비스 룸리스트 msgSeq가 메시지가 보여지는 firstMsgSeq 보다 크거나 같으면
                    if (firstMsgSeq <= compMsgSeq)
                    {
                        // 메시지로 된 검색어를 검색한 경우
                        if (message.ToLower().Contains(searchMsg.ToLower()))
                            AddSearchRoom(itemObj, recentRoomInfo);
                        // 이름으로 된 검색어를 검색한 경우
                        // 이름으로 된 검색체크와 서비스로 들어온 검색 메시지가 중복되어 찾아지도록...
                        // 때문에 viewModel 따로 빼서 처리하여 메시지 보다 뒤에 정렬하도록 하여 처리.
                        else if(recentRoomInfo.Joined_UserName.ToLower().Contains(searchMsg.ToLower()) ||
                            Auth.Instance().Name.ToLower().Contains(searchMsg.ToLower()))
                        {
                            // When the search text is part of the signed-in user's name, every
                            // room that reaches this check matches.
                            AddSearchRoom(itemObj, recentRoomInfo, nameSearchRooms);
                        }
                        // 메시지, 이름 모두 아닌 경우 무시...
                    }
                    else
                    {
                        // 이름으로 된 검색어를 검색한 경우
                        if (recentRoomInfo.Joined_UserName.ToLower().Contains(searchMsg.ToLower()) ||
                            Auth.Instance().Name.ToLower().Contains(searchMsg.ToLower()))
                        {
                            // The hit is older than the room's first visible message, for example
                            // FirstMsgSeq 100 and a hit at 90. Only a name match counts here, and
                            // the existing room is added without the hit message.
                            nameSearchRooms.Add(recentRoomInfo);
                        }
                    }
                }
            }

            if (nameSearchRooms.Count() != 0)
            {
                var sortList = nameSearchRooms.OrderByDescending(data => data.MsgSeq);
                foreach (var sortItem in sortList)
                    SearchRooms.Add(sortItem);
            }

            // SearchArgs makes OnLoaded show SearchRooms instead of the ChatRoomList rooms.
            OnLoaded(this, new SearchArgs()); // 대화방 목록 Listview 갱신
        }

        /// <summary>
        /// 서버 응답 정보로 부터 검색된 방정보를 추가해 줌.
        /// </summary>
        /// <param name="itemObj"></param>
        /// <param name="recentRoomInfo"></param>
        public void AddSearchRoom(Newtonsoft.Json.Linq.JObject itemObj, RoomViewModel recentRoomInfo, List<RoomViewModel> nameSearchRooms = null)
        {
            // Builds a room from the server hit and copies its display fields from the listed
            // room. With nameSearchRooms null it goes into SearchRooms, otherwise into that list.
            ChatRoom room = new ChatRoom();
            room.RoomSeq = itemObj["roomSeq"].ToString();                               // 룸 시퀀스
            room.MsgSeq = itemObj["msgSeq"].ToString();                                 // 메시지 시퀀스
            room.LastMsg_Message = itemObj["message"].ToString();                       // 마지막 메시지

            room.LastMsg_Date = itemObj["sent_date"].ToString();    // 메시지 보낸 날짜
            room.LastMsg_Time = itemObj["sent_time"].ToString();    // 메시지 보낸 시간

            room.Is_MultiCaht = recentRoomInfo.Is_MultiCaht;   // 멀티 채팅 여부
            room.Joined_UserName = recentRoomInfo.Joined_UserName; // 참여 사용자 이름
            room.Joined_Number = recentRoomInfo.Joined_Number;     // 대화 상대수
            room.IsAlarmRoom = recentRoomInfo.IsAlarmRoom;         // 알림체크

            room.Default_PhotoUrl = recentRoomInfo.Default_PhotoUrl;
            room.Subject = recentRoomInfo.Subject;

            room.BSearchMsg = true;

            // A non-empty subject replaces the member names as the shown title.
            if (room.Subject != null && !room.Subject.Equals(""))
                room.Joined_UserName = room.Subject;


            // Only an empty name is replaced; a null name is left as it is.
            if (room.Joined_UserName != null && room.Joined_UserName.Equals(""))
            {
                room.Joined_UserName = (string)Application.Current.FindResource("STR_CHATUSER_EMPTY");
            }

            // 대화상대의 사진 처리
            if (room.Default_PhotoUrl.Equals("0"))
            {
                if (room.Is_MultiCaht.Equals("1"))
                {
                    room.PhotoUrl = Application.Current.FindResource("STR_NOGROUPIMAGE").ToString();
                }
                else
                {
                    room.PhotoUrl = Application.Current.FindResource("STR_NOIMAGE").ToString();
                }
            }
            else
            {
                room.PhotoUrl = recentRoomInfo.PhotoUrl;
            }

            // Favorite, unread count and blink are reset, so search results show none of them.
            room.Favorites = "0"; // 즐겨찾기 여부
            room.New_Message = "0"; // 새로운 메시지 개수는 0개로 초기화 시킴.
            room.IsBlink = false; // 깜빡임 여부는 1개인 경우에만 처리하므로 false로 초기화.

            if (nameSearchRooms == null)
                SearchRooms.Add(new RoomViewModel(room));
            else
                nameSearchRooms.Add(new RoomViewModel(room));
        }
        #endregion 대화방 검색

        #region Communication Event

        /// <summary>
        /// Rooms ObservableCollection 객체를 갱신 -> CollectionChanged 이벤터가 발생했음으로 박스 리사이징
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            // 1. 리스트 뷰에 방 갱신
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // This runs on the UI thread because Rooms is bound to the list view. Both
                // branches clear it before refilling.
                Rooms.Clear(); // 기존 방을 전부 지움.

                if (e is SearchArgs) // 룸 검색 결과
                {
                    // Search results and the normal list use different empty placeholders, and at
                    // most one is shown.
                    if (SearchRooms.Count == 0) //지운후 없으면, 빈칸 표시로 전환
                    {
                        _fileShareWindow.SetEmptyRoomList(false);
                        _fileShareWindow.SetSearchEmptyRoomList(true);
                    }
                    else
                    {
                        _fileShareWindow.SetEmptyRoomList(false);
                        _fileShareWindow.SetSearchEmptyRoomList(false);

                        SearchRooms.ForEach(room =>
                        {
                            _rooms.Add(room);
                        });

                        //그룹핑 하지 않음
                        ICollectionView roomListView = CollectionViewSource.GetDefaultView(Rooms);

                        //대화방 Listview의 Group기능
                        roomListView.GroupDescriptions.Clear();
                    }
                    // The window is told the search finished whether or not anything was found.
                    _fileShareWindow.SearchCompleate();
                }
                else // 일반적인 대화방 목록
                {
                    if (_roomlist.Rooms.Count == 0) //지운후 없으면, 빈칸 표시로 전환
                    {
                        _fileShareWindow.SetSearchEmptyRoomList(false);
                        _fileShareWindow.SetEmptyRoomList(true);
                    }
                    else
                    {
                        _fileShareWindow.SetEmptyRoomList(false);
                        _fileShareWindow.SetSearchEmptyRoomList(false);

                        int nFavoritesCount = 0;

                        _roomlist.Rooms.ForEach(room =>
                        {
                            _rooms.Add(new RoomViewModel(room));

                            // 즐겨찾기
                            if (room.Favorites.Equals("1"))
                            {
                                nFavoritesCount++;
                            }
                        });

                        // Rooms are grouped by RootGroup only when at least one room is a
                        // favorite.
                        if (nFavoritesCount == 0)
                        {
                            //그룹핑 하지 않음
                            ICollectionView roomListView = CollectionViewSource.GetDefaultView(Rooms);

                            //대화방 Listview의 Group기능
                            roomListView.GroupDescriptions.Clear();
                        }
                        else
                        {
                            //그룹핑 설정. RootGroup 기준으로 그룹핑
                            ICollectionView roomListView = CollectionViewSource.GetDefaultView(Rooms);

                            // The count check stops repeated loads from adding a second identical
                            // group description.
                            if (roomListView.GroupDescriptions.Count == 0)
                            {
                                roomListView.GroupDescriptions.Add(new PropertyGroupDescription("RootGroup"));
                            }
                        }
                    }
                }
            }, DispatcherPriority.Normal);
        }
        #endregion Communication Event
    }
}
