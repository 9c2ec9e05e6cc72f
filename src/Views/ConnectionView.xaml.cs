/*
 * Login screen for the messenger. It restores a saved account ID and, when auto-login is set, a
 * saved password, then passes the ID and password to its ConnectionViewModel to log in. While that
 * runs, a looping loading animation replaces the input grid. Choices made on the form are written
 * to the registry through Setting before each attempt. The view model and main window call the
 * public methods back to stop the animation, switch to OTP or error views, or restore the input
 * grid after a cancelled login. InitConnectionView resets a series of singletons and the transport
 * so the screen can be reused.
 */
using Messenger.Commons;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Networks;
using Messenger.ViewModels;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Messenger.Resources.Control;
using System.Windows.Media.Animation;
using WpfAnimatedGif;
namespace Messenger.Views
{
    public partial class ConnectionView : UserControl
    {
        /// <summary>
        /// Main window that owns this view; used as the dialog owner and to switch between the
        /// connection, OTP and error views.
        /// </summary>
        private MainWindow _mainWindow;
        private ConnectionViewModel _connectionViewModel;
        public ConnectionViewModel ConnectionViewModel { get { return _connectionViewModel; } }

        public ConnectionView(MainWindow mainwindow)
        {
            InitializeComponent();

            // A saved password shows the real password box; otherwise the placeholder
            // UserPasswordEmpty is shown. In both cases the login button starts disabled, and
            // UserPassword_PasswordChanged enables it once the box holds a password.
            if (Setting.Instance().UserPassword.Length != 0)
            {
                this.LoginBtn.IsEnabled = false;
                this.UserPasswordEmpty.Visibility = Visibility.Collapsed;
                this.UserPassword.Visibility = Visibility.Visible;
            }
            else
            { 
                this.UserPasswordEmpty.Visibility = Visibility.Visible;
                this.UserPassword.Visibility = Visibility.Collapsed;
                this.LoginBtn.IsEnabled = false;                
            }

            // The view model must exist before the auto-login below, because LoginButtonOnClick
            // hands the ID and password to it.
            _connectionViewModel = new ConnectionViewModel(this);
            this.DataContext = _connectionViewModel;
            _mainWindow = mainwindow;

            // SetSettingSave stores an empty ID when ID saving is unchecked, so an empty value
            // here skips restoring both the ID and auto-login.
            if (Setting.Instance().UserID != "")
            {
                UserIDSaveCheck.IsChecked = true;
                UserId.Text = Setting.Instance().UserID;
                AutoLoginCheck.IsChecked = Setting.Instance().AutoLogin;
                if((bool)AutoLoginCheck.IsChecked)
                {
                    Logger.Debug("AutoLogin Start");
                    // The password is kept protected for this Windows user.
                    byte[] savedPassword = Convert.FromBase64String(Setting.Instance().UserPassword);
                    try
                    {
                        savedPassword = ProtectedData.Unprotect(savedPassword, null, DataProtectionScope.CurrentUser);
                    }
                    catch (CryptographicException)
                    {
                        // Saved before it was protected: the bytes are the password itself.
                    }
                    // ASCII decoding mirrors the ASCII encoding used when the password is saved in
                    // SetSettingSave.
                    UserPassword.Password = Encoding.ASCII.GetString(savedPassword);
                    // Called with null event args; the handler does not read them.
                    LoginButtonOnClick(this, null);
                }
            }
        }

        public MainWindow MainWindow { get { return _mainWindow; } }

        /// <summary>
        /// Prepares a fresh login: reinitializes the listed singletons, closes the web socket,
        /// returns the main window to this view, clears the typed password and sets the auto-login
        /// box from the stored setting.
        /// </summary>
        public void InitConnectionView()
        {
            ChatRoomList.Instance().InitChatRoomList();
            AlarmList.Instance().InitAlarmList();
            Prefix.Instance().InitPrefix();
            Office.Instance().InitOffice();
            OrgFavoritesList.Instance().InitOrgFavorites();
            
            Networks.XVersion.Instance().InitXVersion();
            Networks.Transport.Instance().InitTransport();
            Networks.Transport.Instance().WebSocketClose();

            CheckTimeBreak.Instance().InitCheckTimeBreak();
            EmoticonList.Instance().InitEmoticonList();
            OrgGroupList.Instance().InitOrgGroupList();
            this.LoginCancelBtn.IsEnabled = true;
            this._mainWindow.SetConnvetionView();

            UserPassword.Password = "";

            if (Setting.Instance().AutoLogin)
                AutoLoginCheck.IsChecked = true;
            else
                AutoLoginCheck.IsChecked = false;

            // Dispatched through the UI dispatcher so the loading animation is swapped back for
            // the input grid even when this method runs off the UI thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                this.lodingAni.Visibility = System.Windows.Visibility.Hidden;
                this.InputGrid.Visibility = System.Windows.Visibility.Visible;
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }
        public void SetConnectionOtpView()
        {
            this._mainWindow.SetConnectionOtpView();
        }

        public void SetErrorOtpView()
        {
            this._mainWindow.SetErrorOtpView();
        }

        /// <summary>
        /// Switches the main window back to the connection view only when this view is not
        /// currently shown.
        /// </summary>
        public void SetLoadingView()
        {
            if (this.Visibility == Visibility.Collapsed || this.Visibility == Visibility.Hidden)
                this._mainWindow.SetConnvetionView();
        }


        private void LoginButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Both an ID and a password are required; otherwise an error dialog appears and
            // nothing is saved or sent.
            if (string.IsNullOrEmpty(UserId.Text) || string.IsNullOrEmpty(UserPassword.Password))
            {
                ConfirmBoxWindow.Show(this._mainWindow, (string)Application.Current.FindResource("STR_ERROR_ALARM"), (string)Application.Current.FindResource("STR_NO_IDPASS"), true, false);
            }
            else
            {
                Logger.Debug("LoginButtonOnClick Start");
                // Spaces are stripped in the box and the view model gets a lowercased copy, e.g. "
                // Ab Cd" shows as "AbCd" and logs in as "abcd".
                UserId.Text = UserId.Text.Replace(" ", "");

                this.InputGrid.Visibility = System.Windows.Visibility.Hidden;
                this.lodingAni.Visibility = System.Windows.Visibility.Visible;

                // The loading GIF loops forever until LoginCompleate or LoginCancelCompleate
                // changes its repeat behavior.
                BitmapImage animated_progress = new BitmapImage();
                animated_progress.BeginInit();
                animated_progress.UriSource = new Uri("pack://application:,,,/Resources/Images/loading.gif");

                animated_progress.EndInit();
                ImageBehavior.SetAnimatedSource(this.ImageAni, animated_progress);
                ImageBehavior.SetRepeatBehavior(this.ImageAni, RepeatBehavior.Forever);

                // Settings are saved before Login is called, so the checkbox choices persist
                // whether or not the login succeeds.
                SetSettingSave();

                _connectionViewModel.Id = UserId.Text.ToLower();
                _connectionViewModel.Password = UserPassword.Password;
                _connectionViewModel.Login();
            }
        }

        public void LoginCompleate()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // A one-second repeat replaces the endless loop so the animation runs out after
                // login.
                ImageBehavior.SetRepeatBehavior(this.ImageAni, new RepeatBehavior(TimeSpan.FromSeconds(1)));
            }, System.Windows.Threading.DispatcherPriority.Normal);
            _connectionViewModel.LoginCompleate();
        }

        private void LoginCancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            Logger.Debug("LoginCancelButtonOnClick");
            // The global flag is set before asking the main window to cancel; the cancel button
            // stays disabled until LoginCancelCompleate re-enables it.
            GlobalFunc.IsLoginCancel = true;
            this.LoginCancelBtn.IsEnabled = false;
            this._mainWindow.LoginCancel();
        }

        public void LoginCancelCompleate()
        {
            Logger.Debug("LoginCancelCompleate");
            this._mainWindow.LogoutMessenger();
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                this.InputGrid.Visibility = System.Windows.Visibility.Visible;
                this.lodingAni.Visibility = System.Windows.Visibility.Hidden;
                this.LoginCancelBtn.IsEnabled = true;
                // A zero-length repeat stops the GIF.
                ImageBehavior.SetRepeatBehavior(this.ImageAni, new RepeatBehavior(TimeSpan.FromSeconds(0)));
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        private void SetSettingSave()
        {
            // Each SaveRegistry return value is stored back into Setting so the in-memory settings
            // match what was written.
            Setting.Instance().UserID = Setting.Instance().SaveRegistry("USER", "Account", UserIDSaveCheck.IsChecked == true ? UserId.Text : "") as string;
            // The password is written only when auto-login is checked; it is protected with DPAPI
            // for the current Windows user and stored as Base64, which the constructor reverses.
            if (AutoLoginCheck.IsChecked == true)
                Setting.Instance().UserPassword = Setting.Instance().SaveRegistry("USER", "Password", Convert.ToBase64String(ProtectedData.Protect(Encoding.ASCII.GetBytes(UserPassword.Password), null, DataProtectionScope.CurrentUser))) as string;
            Setting.Instance().UserIDSave = (bool)Setting.Instance().SaveRegistry("USER", "UserIDSave", UserIDSaveCheck.IsChecked);
            Setting.Instance().AutoLogin = (bool)Setting.Instance().SaveRegistry("GENERAL", "AUTOLOGIN", AutoLoginCheck.IsChecked);
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
       {
            // Enter without Shift submits the form, and marking it handled keeps the key from
            // reaching the box; Shift+Enter passes through.
            if (e.Key == Key.Return && (Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
            {
                this.LoginButtonOnClick(this, new RoutedEventArgs());
                e.Handled = true;
            }
        }

        private void UserPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            if(passwordBox != null)
            {
                // The login button is enabled exactly when the password box is non-empty.
                this.LoginBtn.IsEnabled = passwordBox.Password.Length.Equals(0) ? false : true;
            }
        }

        /// <summary>
        /// The placeholder stands in for an empty password box; focusing it hides it and moves
        /// focus to the real box.
        /// </summary>
        private void UserPasswordEmpty_GotFocus(object sender, RoutedEventArgs e)
        {
            this.UserPasswordEmpty.Visibility = Visibility.Collapsed;
            this.UserPasswordEmpty.IsEnabled = false;
            this.UserPassword.Visibility = Visibility.Visible;
            this.UserPassword.IsEnabled = true;

            this.UserPassword.Focus();
        }

        private void UserPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // The placeholder comes back only when the password box is left empty.
            if(this.UserPassword.Password.Length.Equals(0))
            { 
                this.UserPasswordEmpty.Visibility = Visibility.Visible;
                this.UserPasswordEmpty.IsEnabled = true;
                this.UserPassword.Visibility = Visibility.Collapsed;
                this.UserPassword.IsEnabled = false;
            }
        }
    }
}
