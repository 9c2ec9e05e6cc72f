/*
 * Runs a modal dialog for renaming the chat room identified by roomSeq. On confirm, a subject that
 * is not blank after trimming is sent, untrimmed, to ReqRoomModifySubject on the owner's model.
 * The owner's type, ChatWindow or MainWindow, decides which model is used. Close, confirm, cancel
 * and Escape each reset the owner's Opacity to 1 before closing.
 */
using Messenger.Resources.Control;
using System.Windows;
using System.Windows.Input;

namespace Messenger.Views
{
	/// <summary>
	/// RoomModifySubjectWindow.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class RoomModifySubjectWindow : Window
	{
		/// <summary>
		/// Kept separately from Owner so the handlers can both restore its Opacity and choose which
		/// model receives the request.
		/// </summary>
		private Window _ownerWindow;
		public string _roomSeq;

		public RoomModifySubjectWindow(Window owner, string roomSeq)
		{
			InitializeComponent();
			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			this._ownerWindow = owner;
			this._roomSeq = roomSeq;
		}
		public static void Show(Window owner, string roomSeq)
		{
			RoomModifySubjectWindow window = new RoomModifySubjectWindow(owner, roomSeq);
			window.Owner = owner;
			// ShowDialog blocks the caller until the dialog closes.
			window.ShowDialog();
		}

		private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
		{
			_ownerWindow.Opacity = 1;
			this.Close();

		}

		private void ConformButtonOnClick(object sender, RoutedEventArgs e)
		{
			// A subject that is empty after trimming sends no request, but the dialog still
			// closes.
			if (!SubjectTextBox.Text.Trim().Equals(""))
			{
				if (_ownerWindow is Messenger.Views.ChatWindow)
				{
					Messenger.Views.ChatWindow chatWindow = _ownerWindow as Messenger.Views.ChatWindow;
					chatWindow.ViewModel.ReqRoomModifySubject(_roomSeq, SubjectTextBox.Text);
				}
				else if (_ownerWindow is Messenger.Views.MainWindow)
				{
					Messenger.Views.MainWindow mainWindow = _ownerWindow as Messenger.Views.MainWindow;
					mainWindow.MainWindowModel.ReqRoomModifySubject(_roomSeq, SubjectTextBox.Text);
				}				
			}
			// Runs whether or not a request was sent, so the owner's opacity is always restored on
			// confirm.
			_ownerWindow.Opacity = 1;
			this.Close();
			
		}

		private void CancelButtonOnClick(object sender, RoutedEventArgs e)
		{
			_ownerWindow.Opacity = 1;
			this.Close();
		}

		private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		#region Item event

		private void OnImageItem_MouseEnter(object sender, MouseEventArgs e)
		{
			this.Cursor = Cursors.Hand;
		}

		private void OnImageItem_MouseLeave(object sender, MouseEventArgs e)
		{
			this.Cursor = Cursors.Arrow;
		}

		private void OnKeyHandle(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				_ownerWindow.Opacity = 1;
				this.Close();
				e.Handled = true;
			}
		}
		#endregion
	}
}
