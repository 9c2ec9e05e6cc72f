/*
 * Holds the open chats in one shared instance, keyed by room sequence or, for a chat that has none
 * yet, by a generated numeric key. Add(chat) and GetKey draw from one counter and skip taken keys.
 * FindReplace later moves a chat to its room sequence. Remove and AllClose close each chat's
 * window before dropping it.
 */
namespace Messenger.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class ChatList
    {
        private Dictionary<string, Chat> _dicChat;
        /// <summary>
        /// Next candidate for a generated key. Add(chat) and GetKey share it and it only grows, so
        /// this counter never offers the same key twice, even after that entry is removed.
        /// </summary>
        private int _dummyKey;

        public Dictionary<string, Chat> DicChat
        {
            get { return _dicChat; }
        }
        
        private ChatList()
        {
            _dicChat = new Dictionary<string, Chat>();
            _dummyKey = 0;
        }

        /// <summary>
        /// Tries the counter's value and advances until it finds a free key. With "0" and "1" taken
        /// and the counter at 0, it recurses twice, stores under "2" and leaves the counter at 3.
        /// </summary>
        public void Add( Chat chat)
        {
            string key = Convert.ToString(_dummyKey);
            
            if (!ContainsKey(key))
            {
                Add(key, chat);
                _dummyKey++;
            }
            else
            {
                _dummyKey++;
                Add(chat);
            }
        }

        public void Add( string roomSeq, Chat chat )
        {
            if (!ContainsKey(roomSeq))
            {
                _dicChat.Add(roomSeq, chat);
            }
        }

        /// <summary>
        /// Reserves a key without storing anything. The counter is advanced before the check, so
        /// the key returned is not offered again.
        /// </summary>
        public string GetKey()
        {
            string key = Convert.ToString(_dummyKey);
            _dummyKey++;
            if (ContainsKey(key))
            {
                return GetKey();
            }
            return key;
        }

        public bool ContainsKey(string roomSeq)
        {
            return _dicChat.ContainsKey(roomSeq);
        }

        public Chat Find( string roomSeq )
        {
            Chat chat = null;
            _dicChat.TryGetValue(roomSeq, out chat);
            return chat;
        }

        public void ChatUserStatusChange(string userSeq)
        {
            foreach (var room in _dicChat)
            {
                room.Value.ChatUserStatusChange(userSeq);
            }
        }

        /// <summary>
        /// Returns null when dummyKey is unknown. If roomSeq is already a key, the chat leaves
        /// dummyKey, is not stored again, and is still returned.
        /// </summary>
        public Chat FindReplace(string dummyKey, string roomSeq)
        {
            Chat chat = null;
            if (_dicChat.TryGetValue(dummyKey, out chat))
            {
                _dicChat.Remove(dummyKey);    
                Add(roomSeq, chat);
            }
            return chat;
        }

        public bool Remove( string roomSeq )
        {
            Chat chat = Find(roomSeq);
            if (chat != null)
            {
                chat.CloseChatWindow();
                _dicChat.Remove(roomSeq);
                return true;
            }
            return false;         
        }

        public void AllClose()
        {
            _dicChat.ToList().ForEach(chat =>
            {
                if (chat.Value != null)
                    chat.Value.CloseChatWindow();
            });
            _dicChat.Clear();
        }

        public static ChatList Instance()
        {
            return Singleton<ChatList>.Instance;
        }
    }
}
