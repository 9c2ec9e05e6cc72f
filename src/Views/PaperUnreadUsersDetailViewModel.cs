/*
 * Loads the read receipts of one paper while the view model is constructed and publishes them as
 * UserPaperReadTimes. A null response, a result code other than "success" or a null result each
 * shows an alarm dialog on the UI thread and logs an error, leaving the list null.
 */
using System;
using System.Collections.Generic;
using Messenger.ViewModels;
using System.Windows.Threading;
using System.Windows;
using Messenger.Commons.Utils;

namespace Messenger.Views
{
    class PaperUnreadUsersDetailViewModel : ViewModelBase
    {
        private string _paperNo;

        public List<UserPaperReadTime> UserPaperReadTimes { get; set; }

        IPaperService PaperService = new PaperService();

        public PaperUnreadUsersDetailViewModel(string paperNo)
        {
            this._paperNo = paperNo;
            // The data is requested in the constructor, so each instance loads once for the paper
            // number it was given.
            LoadData();
        }

        private void LoadData()
        {
            // Reading Result blocks the constructing thread until the request finishes.
            ReadReceiptsResponse response = PaperService.GetReadReceiptsAsync(_paperNo).Result;

            if (response == null)
            {
                ShowServerErrorMeesage(ResourceUtils.FindResource("STR_ERROR_NODATA"));
                Commons.Logger.Error("GetReadReceiptsAsync is no data.");
                return;
            }
            // The result code is compared in lower case, so "Success" or "SUCCESS" also pass.
            if (response.ResultCode.ToLower() != "success")
            {
                ShowServerErrorMeesage(ResourceUtils.FindResource("STR_ERROR_NODATA"));
                Commons.Logger.Error("GetReadReceiptsAsync is not success.");
                return;
            }
            if (response.Result == null)
            {
                ShowServerErrorMeesage(ResourceUtils.FindResource("STR_ERROR_NODATA") + " " + response.Message);
                Commons.Logger.Error("GetReadReceiptsAsync is no result." + response.Message);
                return;
            }

            UserPaperReadTimes = response.Result;
            // The auto-property raises no change event itself, so the notification is sent by hand
            // after assignment.
            OnPropertyChanged("UserPaperReadTimes");
        }

        private void ShowServerErrorMeesage(string errMessage="")
        {
            // The dialog is posted to the UI thread. Its two callbacks do nothing, and its owner
            // is the window found for this view model.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var win = new ConfirmBoxWindow(false, ResourceUtils.FindResource("STR_TITLE_ALARM"), errMessage,
                   (c, arg) => { },
                   (c, arg) => { }, null, false);
                win.Owner = GlobalFunc.FindWindow(this);
                win.Show();
            }, DispatcherPriority.Normal);

        }
    }
}
