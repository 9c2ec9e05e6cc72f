/*
 * Builds and shows a small titled message dialog with a confirm button and an optional cancel
 * button, centred on its owner. Constructors fill the title and message text and decide whether
 * the cancel button is shown. They attach any caller handlers to the button Click events. The
 * static Show overloads create the window, set its Owner and open it either modally or modelessly.
 * The close, confirm and cancel buttons and the Escape key all end in Close.
 */
using Messenger.Commons.Utils;
using Messenger.Resources.Control;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Messenger.Views
{
	/// <summary>
	/// ConfirmBoxWindow.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class ConfirmBoxWindow : Window
	{
		/// <summary>
		/// When type is false the cancel button is collapsed and the confirm button's margin is
		/// zeroed, leaving confirm as the only button.
		/// </summary>
		public ConfirmBoxWindow(bool type, string title, string message)
		{
			InitializeComponent();
			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			this.titleTextBlock.Text = title;
			this.Title = title;
			this.msgTextBlock.Text = message;
			if (!type)
			{
				CancelBtn.Visibility = Visibility.Collapsed;
				ConfirmBtn.Margin = new Thickness(0);
			}
			// Focus is set after load, once the window's visual tree and keyboard focus exist.
			this.Loaded += new RoutedEventHandler(ConfirmBoxWindow_Loaded);
		}

		void ConfirmBoxWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Focus first moves one step forward from whatever element holds keyboard focus, and
			// is then placed on the confirm button, so the dialog opens with confirm focused.
			var uie = Keyboard.FocusedElement as UIElement;
			if (uie != null)
			{
				uie.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			}
			ConfirmBtn.Focus();
		}

		/// <summary>
		/// btn option
		/// </summary>
		/// <param name="type"></param>
		/// <param name="title"></param>
		/// <param name="message"></param>
		/// <param name="ok"></param>
		/// <param name="cancel"></param>
		/// <param name="close"></param>
		public ConfirmBoxWindow(bool type, string title, string message, RoutedEventHandler ok, RoutedEventHandler cancel = null, RoutedEventHandler close = null,bool officeLoginBtn=false)
		{
			InitializeComponent();
			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			
			this.titleTextBlock.Text = title;
			this.Title = title;
			this.msgTextBlock.Text = message;
			// Caller handlers are added with +=, so they run in addition to whatever the buttons
			// already do on Click rather than replacing it.
			if (ok != null)
			{
				this.ConfirmBtn.Click += ok;
			}
			if (close != null)
			{
				this.CloseBtn.Click += close;
			}
			// When type is true, cancel may be null; a null handler is not added, leaving Click
			// unchanged.
			if (type)
			{
				if (cancel != null)
				{
					this.CancelBtn.Click += cancel;
				}
			}
			else
			{
				this.CancelBtn.Visibility = Visibility.Collapsed;
				ConfirmBtn.Margin = new Thickness(0);
			}
			// With officeLoginBtn the confirm button is widened to 114 and its text is replaced by
			// the string found under the STR_OFFICELOGIN_BUTTON resource key.
			if (officeLoginBtn)
			{
				ConfirmBtn.Width = 114;
				this.ConfirmBtn.TextContent = ResourceUtils.FindResource("STR_OFFICELOGIN_BUTTON");
			}
			ConfirmBtn.Focus();
		}

		/// <summary>
		/// Attaches both handlers but, unlike the other constructors, does not set Title and never
		/// collapses the cancel button.
		/// </summary>
		public ConfirmBoxWindow(string title, string message, RoutedEventHandler ok, RoutedEventHandler cancel)
		{
			InitializeComponent();
			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			this.titleTextBlock.Text = title;
			this.msgTextBlock.Text = message;
			if (ok != null)
			{
				this.ConfirmBtn.Click += ok;
			}
			if (cancel != null)
			{
				this.CancelBtn.Click += cancel;
			}
		}

		public static void Show(Window owner, string title, string message,   bool modal = true, bool type = true)
		{
			// No handlers are attached, so the buttons only do what they already do on Click.
			ConfirmBoxWindow window = new ConfirmBoxWindow(type, title, message);
			window.Owner = owner;
			// ShowDialog blocks the caller until the dialog closes; Show returns at once.
			if (modal)
			{
				window.ShowDialog();
			}
			else
			{
				window.Show();
			}
		}

		public static void Show(Window owner, string title, string message, RoutedEventHandler ok, RoutedEventHandler cancel = null, bool modal = true, RoutedEventHandler close = null, bool officeLoginBtn = false)
		{
			// The cancel button is shown only when a cancel handler is given: Show(owner, t, m,
			// ok) passes type false, so cancel is collapsed and confirm gets margin 0.
			ConfirmBoxWindow window = new ConfirmBoxWindow((cancel != null), title, message, ok,cancel,close, officeLoginBtn);
			window.Owner = owner;
			if (modal)
			{
				window.ShowDialog();
			}
			else
			{
				window.Show();
			}
		}


		/// <summary>
		/// The Close button was clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// The TitleBar border was clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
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
		#endregion

		private void ConformButtonOnClick(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void CancelButtonOnClick(object sender, RoutedEventArgs e)
		{
			this.Close();

		}

		private void OnKeyHandle(object sender, KeyEventArgs e)
		{
			
			// Handled stops the Escape key from routing further once the window has closed.
			if (e.Key == Key.Escape)
			{
				this.Close();
                e.Handled = true;
			}
		}
	}
}
