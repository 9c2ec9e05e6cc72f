using System;
using System.Linq;
using System.Windows;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Views;

namespace Messenger
{
    /// <summary>
    /// Loads the saved settings (which also picks the language), then shows the main window.
    /// </summary>
    public partial class App : Application
    {
        private const string LanguageFolder = "Resources/Language/";

        /// <summary>
        /// Dictionaries in the order of the language index: 0 Korean, 1 English, 2 Chinese.
        /// </summary>
        private static readonly string[] LanguageDictionaries = { "Korean.xaml", "English.xaml", "Chinese.xaml" };

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            DispatcherHelper.Initialize();
            Setting.Instance().AllLoadRegistry();

            MainWindow mainWindow = new MainWindow();
            MainWindow = mainWindow;
            mainWindow.Show();
        }

        /// <summary>
        /// Windows is ending the session: the time and whether a user was signed in are kept so that
        /// the next sign-in can send the missed check-out (ConnectionViewModel.CallCheckTimeBreak).
        /// </summary>
        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            Setting.Instance().SaveRegistry("GENERAL", "SESSION_ENDING_TIME", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            Setting.Instance().SaveRegistry("GENERAL", "SESSION_ENDING_STATUS", GlobalFunc.IsLoginComplete);
        }

        /// <summary>
        /// Swaps the string dictionary for the language of the given index.
        /// </summary>
        public static void languageChange(int languageIndex)
        {
            var dictionaries = Current.Resources.MergedDictionaries;
            ResourceDictionary current = dictionaries.FirstOrDefault(dictionary => dictionary.Source != null && dictionary.Source.OriginalString.StartsWith(LanguageFolder));
            dictionaries.Remove(current);
            dictionaries.Add(new ResourceDictionary { Source = new Uri(LanguageFolder + LanguageDictionaries[languageIndex], UriKind.Relative) });
        }
    }
}
