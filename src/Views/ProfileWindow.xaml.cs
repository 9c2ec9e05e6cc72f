/*
 * Lets the signed-in user edit their presence status, status text and profile photo, and sends
 * only the values that changed. The constructor looks the user up by the current session's user
 * sequence, sets the radio buttons from their status and saves the starting status and text for
 * later comparison. The photo handlers only change the preview image and set _changePhoto; nothing
 * is uploaded until the confirm button is pressed. Once a photo change is under way, confirm only
 * hides the window, and the asynchronous completion callback closes it through the main window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Messenger.Commons;
using Messenger.Networks;
using Messenger.Models;
using Messenger.ViewModels;
using Newtonsoft.Json.Linq;


namespace Messenger.Views
{
    /// <summary>
    /// ProfileWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProfileWindow : Window
    {
        /// <summary>
        /// Set when the user picks a new file or removes an existing photo; it decides whether
        /// confirm uploads or resets the photo and whether the window waits for that request before
        /// closing.
        /// </summary>
        private bool _changePhoto = false;

        public bool ChangePhoto
        {
            get { return _changePhoto; }
            set { _changePhoto = value; }
        }

        /// <summary>
        /// Status and text as they were when the window opened; confirm compares against them so
        /// that unchanged values are not sent.
        /// </summary>
        private UserStatus _tempStatus;
        private string _tempTalk;
        /// <summary>
        /// Path chosen in the file dialog, kept until confirm passes it to UpdateProfileImage.
        /// </summary>
        private string _filePath;

        private MainWindow _mainWindow;
        private ProfileWindowModel _profileViewModel;  // viewmodel

        public ProfileWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            _mainWindow = mainWindow;
            User user;
            // If the sequence is not in the map, user stays null and the status and text snapshots
            // below fall back to OFFLINE and an empty string.
            Office.Instance().UserMap.TryGetValue(Auth.Instance().UserSeq, out user);

            _profileViewModel = new ProfileWindowModel(user);

            if (user != null)
            {
                // Any status other than ONLINE or ABSENT checks the Offline button.
                if (user.Status == UserStatus.ONLINE)
                    Online.IsChecked = true;
                else if (user.Status == UserStatus.ABSENT)
                    Absent.IsChecked = true;
                else
                    Offline.IsChecked = true;              
            }

            _tempStatus = user != null ? user.Status : UserStatus.OFFLINE;
            _tempTalk = user != null ? user.Talk : string.Empty;
            _filePath = "";
            _changePhoto = false;
            DataContext = _profileViewModel; 
        }

        private void ConformButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Stays OFFLINE if none of the three radio buttons is checked.
            var userStatus = UserStatus.OFFLINE;

            if (Online.IsChecked.Value)
                userStatus = UserStatus.ONLINE;
            else if (Absent.IsChecked.Value)
                userStatus = UserStatus.ABSENT;
            else if (Offline.IsChecked.Value)
                userStatus = UserStatus.OFFLINE;

            // Photo requests are only made when the view model's member is a MyInfo.
            if(_changePhoto && _profileViewModel.Member is MyInfo)
            {
                //set image to no image.
                if (MyPhoto.Source.ToString().Contains("no_img.png"))
                {
                    // The preview shows the no-image picture, so the photo is reset rather than
                    // uploaded. This also happens when a file was picked and then removed.
                    _profileViewModel.ResetProfileImage(delegate(object click, RunWorkerCompletedEventArgs arg)
                    {
                        // Whatever the server replies, PhotoUrl is set to the no-image resource
                        // afterwards.
                        parse(arg.Result.ToString());
                        _profileViewModel.PhotoUrl = Application.Current.FindResource("STR_NOIMAGE").ToString();
                        _mainWindow.CloseProFileWin();
                        
                    });
                }
                else // update profile image
                {
                    // Runs when the request completes; the preview and PhotoUrl are only updated
                    // from the server's answer, and the window is closed only then.
                    _profileViewModel.UpdateProfileImage(_filePath, delegate(object click, RunWorkerCompletedEventArgs arg)
                    {
                        MyPhoto.Source = new BitmapImage(new Uri(_filePath));
                        // parse yields the returned profile URL, or the no-image resource if the
                        // reply is not a success.
                        _profileViewModel.PhotoUrl = parse(arg.Result.ToString());
                        Logger.Info(string.Format("[PhotoUrl] {0}", _profileViewModel.PhotoUrl));
                        _mainWindow.CloseProFileWin();
                    });
                }
            }
            
            // The status is only sent when it differs from the value at open.
            if (_tempStatus != userStatus)
            {
                // Status codes sent to the server: OFFLINE "0", ONLINE "1", ABSENT "2". For
                // example, ABSENT to ONLINE sends "1".
                var status = "0";

                if (userStatus == UserStatus.ONLINE)
                    status = "1";
                else if (userStatus == UserStatus.ABSENT)
                    status = "2";

                Office.Instance().ChangeUserStatus(_profileViewModel.UserSeq, status);
                _mainWindow.ChangeTrayIconUserStatus(userStatus);
            }

            // Only an edited text is written back to the view model.
            if (!_tempTalk.Equals(Today.Text))
            {
                _profileViewModel.Talk = Today.Text;
            }

            // With a photo request pending, the window is just hidden, because the request's
            // callback calls CloseProFileWin. Otherwise it is closed right away.
            if (_changePhoto)
            {
                CloseWindow(false);
            }
            else
            {
                CloseWindow(true);
            }
        }

        /// <summary>
        /// Expects a reply like {"data":[{"result":"TRUE","profile":"url"}]} and returns "url". A
        /// missing or non-array data field, or any result other than the exact text "TRUE", returns
        /// the no-image resource string.
        /// </summary>
        private String parse(String result)
        {
            JObject json = JObject.Parse(result);
            JToken data = json["data"];
            if (data != null && data is JArray)
            {
                JToken content = data[0];
                if (content["result"].ToString().Equals("TRUE")) 
                {
                    return content["profile"].ToString();
                }
                else
                {
                    return Application.Current.FindResource("STR_NOIMAGE").ToString();
                }
            }
            else
            {
                return Application.Current.FindResource("STR_NOIMAGE").ToString();
            }
        }        


        /// <summary>
        /// Always hides the window and returns focus to the main window; cancelFlag decides whether
        /// the main window also disposes of it now.
        /// </summary>
        public void CloseWindow(bool cancelFlag)
        {
            Visibility = Visibility.Collapsed;
            _mainWindow.Activate();

            if(cancelFlag) 
            {
                _mainWindow.CloseProFileWin();
            }
        }

        private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow(true);
        }

        private void OnKeyHandle(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CloseWindow(true);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only flags a change if a real photo was shown, so removing when no photo is set does not
        /// trigger a reset. Confirm recognises the removed state by the same "no_img.png" text in
        /// the image source.
        /// </summary>
        private void Photo_DeleteLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!MyPhoto.Source.ToString().Contains("no_img.png"))
            {
                _changePhoto = true;
            }
            MyPhoto.Source = (BitmapImage)Application.Current.FindResource("IMAGE_NOIMAGE");
        }

        private void Photo_ChangeLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The label part lists the extensions, and the text after the "|" is the actual
            // pattern, which also accepts .jpe.
            var openFileDialog = new System.Windows.Forms.OpenFileDialog { Filter = "Image files (*.jpg, *.jpeg, *.gif, *.png, *.bmp)" + " | *.jpg; *.jpeg; *.jpe; *.png; *.bmp" };
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _filePath = openFileDialog.FileName;
                MyPhoto.Source = new BitmapImage(new Uri(_filePath));
                MyPhoto.Stretch = Stretch.UniformToFill;
                _changePhoto = true;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Restores the main window to full opacity when this window closes.
            _mainWindow.Opacity = 1;
        }
    }
}
