/*
 * Holds a flag and two strings on a BaseModel subclass. None of the setters calls
 * ViewModelPropertyChange, so setting a property here sends no change notice to bindings.
 */
using Messenger.Commons.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Windows;

namespace Messenger.Models
{
    #region AdminInfo
    public class AdminInfo : BaseModel
    {
        private bool _isGet;
        private string _capture;
        private string _buddy;
        public bool IsGet { get => _isGet; set => _isGet = value; }
        public string Capture { get => _capture; set => _capture = value; }
        public string Buddy { get => _buddy; set => _buddy = value; }

        public AdminInfo()
        {
        }
    }
    #endregion AdminInfo
}
