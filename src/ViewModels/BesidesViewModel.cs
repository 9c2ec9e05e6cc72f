using Messenger.Models;

namespace Messenger.ViewModels
{
    public class BesidesViewModel : ViewModelBase
    {
        private Favorite _favorite;

        public BesidesViewModel(Favorite favorite)
        {
            _favorite = favorite;
        }

        public string Name
        {
            get
            {
                return _favorite.Name;
            }
            set
            {
                _favorite.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public string ImageSource
        {
            get
            {
                return _favorite.ImageSource;
            }
            set
            {
                _favorite.ImageSource = value;
            }
        }

        public string Page
        {
            get
            {
                return _favorite.Page;
            }
            set
            {
                _favorite.Page = value;
            }
        }

        public bool IsFavorite
        {
            get
            {
                return _favorite.IsFavorite;
            }
            set
            {
                _favorite.IsFavorite = value;
            }
        }

        public int FavoriteNum
        {
            get
            {
                return _favorite.FavoriteNum;
            }
            set
            {
                _favorite.FavoriteNum = value;
            }
        }
    }
}
