/*
 * Holds one favorites entry: a display name, an icon path, the page it links to, an in-use flag
 * and a count shown for mail or notes. Only the Name setter calls ViewModelPropertyChange after
 * storing the value. Every other setter just stores its value and makes no such call.
 */
using System;


namespace Messenger.Models
{
    public class Favorite : BaseModel
    {
        /// <summary>
        /// 이름
        /// </summary>
        private String _name;
        public String Name
        {
            get { return _name; }
            set { _name = value; ViewModelPropertyChange("Name"); }
        }

        /// <summary>
        /// 아이콘 경로
        /// </summary>
        private String _imageSource;
        public String ImageSource
        {
            get { return _imageSource; }
            set { _imageSource = value; }
        }

        /// <summary>
        /// 즐겨찾기 사용유무
        /// </summary>
        private bool _isFavorite;
        public bool IsFavorite
        {
            get { return _isFavorite; }
            set { _isFavorite = value; }
        }

        /// <summary>
        /// 연결되는 웹페이지
        /// </summary>
        private String _page;
        public String Page
        {
            get { return _page; }
            set { _page = value; }
        }
        /// <summary>
        /// 즐겨찾기 보인느 개수(메일, 쪽지)
        /// </summary>
        private int _favoriteNum;
        /// <summary>
        /// A plain int that stays 0 until it is set. Nothing here keeps it in range.
        /// </summary>
        public int FavoriteNum
        {
            get { return _favoriteNum; }
            set { _favoriteNum = value; }
        }
    }
}
