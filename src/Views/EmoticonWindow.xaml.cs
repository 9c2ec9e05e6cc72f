/*
 * Runs an emoticon picker popup tied to one ChatWindow. Category radio buttons are built from the
 * EmoticonList singleton, keeping only entries that pass the ShowFlag and Auth checks. The
 * category in GlobalFunc.SelectEmoticonCategory is re-checked, or a fallback button is checked
 * instead. Checking a button makes EmoticonWindowModel reload the emoticon list and records the
 * choice globally. The window is hidden rather than closed on Escape, Enter, the close button or
 * deactivation, so the instance is reused. Clicking an emoticon image hands it to the chat window
 * for preview. Two arrow handlers page the category strip six entries at a time through _position.
 */
using Messenger.Models;
using Messenger.Resources.Control;
using Messenger.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Messenger.Commons.Utils;

namespace Messenger.Views
{
	public partial class EmoticonWindow : Window
	{
		/// <summary>
		/// Index in UseEmoticonCategory of the first category CategoryReplace shows; the close
		/// button and deactivation reset it to 0.
		/// </summary>
		private int _position;
		#region Field
		public ChatWindow _chatWindow;
		private EmoticonWindowModel _emoticonWindowModel;
		#endregion

		#region Property
		public EmoticonWindowModel EmoticonWindowModel
		{
			get { return _emoticonWindowModel; }
			set { _emoticonWindowModel = value; }
		}
		#endregion

		/// <summary>
		/// Emoticon Window Constructor 
		/// </summary>
		public EmoticonWindow(ChatWindow chatWindow)
		{
			InitializeComponent();
			_chatWindow = chatWindow;
			// The model gets this window back as a constructor argument and also becomes the
			// DataContext for bindings.
			_emoticonWindowModel = new EmoticonWindowModel(this);
			this.DataContext = _emoticonWindowModel;

			// While NewCategoryList has entries, the setting button shows its "new" image set.
			// InitWindow repeats this check and also restores the plain images when the list is
			// empty.
			if (EmoticonList.Instance().NewCategoryList.Count > 0)
			{
				EmoticonSetting.NormalImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.FindResource("STR_EMOTICON_SETTING_NEW_OFF").ToString(), UriKind.RelativeOrAbsolute));
				EmoticonSetting.PressedImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.FindResource("STR_EMOTICON_SETTING_NEW_ON").ToString(), UriKind.RelativeOrAbsolute));
				EmoticonSetting.OverImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.FindResource("STR_EMOTICON_SETTING_NEW_OFF").ToString(), UriKind.RelativeOrAbsolute));
			}
		}

		public void InitWindow()
		{
			if (EmoticonList.Instance().NewCategoryList.Count > 0)
			{
				EmoticonSetting.NormalImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.FindResource("STR_EMOTICON_SETTING_NEW_OFF").ToString(), UriKind.RelativeOrAbsolute));
				EmoticonSetting.PressedImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.FindResource("STR_EMOTICON_SETTING_NEW_ON").ToString(), UriKind.RelativeOrAbsolute));
				EmoticonSetting.OverImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.FindResource("STR_EMOTICON_SETTING_NEW_OFF").ToString(), UriKind.RelativeOrAbsolute));
			}
			else
			{
				EmoticonSetting.NormalImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.FindResource("STR_EMOTICON_SETTING_OFF").ToString(), UriKind.RelativeOrAbsolute));
				EmoticonSetting.PressedImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.FindResource("STR_EMOTICON_SETTING_ON").ToString(), UriKind.RelativeOrAbsolute));
				EmoticonSetting.OverImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.FindResource("STR_EMOTICON_SETTING_OFF").ToString(), UriKind.RelativeOrAbsolute));
			}
		}

		#region Method
		/// <summary>
		/// All buttons share GroupName RadioBtn, so checking one unchecks the rest. Checked is
		/// wired here, so setting IsChecked from code also runs CategoryRadioItem_Checked.
		/// </summary>
		private ImageRadioButton CreateRadioBtn()
		{
			ImageRadioButton newButton = new ImageRadioButton();
			newButton.Cursor = Cursors.Hand;
			newButton.GroupName = "RadioBtn";
			newButton.HorizontalAlignment = HorizontalAlignment.Left;
			newButton.VerticalAlignment = VerticalAlignment.Center;
			newButton.ImageHeight = 25;
			newButton.ImageWidth = 25;
			newButton.Height = 25;
			newButton.Width = 25;
			newButton.Margin = new Thickness(18, 6, 0, 0);
			newButton.Checked += CategoryRadioItem_Checked;
			return newButton;
		}

		/// <summary>
		/// Builds a 25x25 image button whose Click opens the emoticon settings window.
		/// </summary>
		private ImageButton CreateImageBtn()
		{
			ImageButton newButton = new ImageButton();
			newButton.Cursor = Cursors.Hand;
			newButton.HorizontalAlignment = HorizontalAlignment.Left;
			newButton.VerticalAlignment = VerticalAlignment.Center;
			newButton.Height = 25;
			newButton.Width = 25;
			newButton.Margin = new Thickness(14, 0, 0, 0);
			newButton.Click += OnSettingEmoticonBtnClick;
			return newButton;
		}
		/// <summary>
		/// Rebuilds the category strip from scratch. The work is queued through
		/// DispatcherHelper.CheckBeginInvokeOnUI at Normal priority because it touches controls.
		/// </summary>
		public void AddCategory()
		{
			DispatcherHelper.CheckBeginInvokeOnUI(() =>
			{
				CategoryPanel.Children.Clear();
				bool nbFlag = false;

				ImageRadioButton radioBtn = null;
				foreach (string id in EmoticonList.Instance().UseEmoticonCategory)
				{
					EmoticonCategoryItem item = null;
					// Ids with no dictionary entry leave item null and are skipped. Entries
					// flagged H are never shown, and other entries appear only if the user
					// IsInmail or the flag is A.
					EmoticonList.Instance().EmoticonCategoryDic.TryGetValue(id, out item);

					if (item != null && !item.ShowFlag.Equals("H"))
					{
						if (Auth.Instance().IsInmail || item.ShowFlag.Equals("A"))
						{
							radioBtn = CreateRadioBtn();
							radioBtn.Name = "type_" + id;
							radioBtn.Tag = id;

							System.Windows.Media.Imaging.BitmapImage btmImageN = new System.Windows.Media.Imaging.BitmapImage();
							btmImageN.BeginInit();
							// OnLoad reads the whole image at EndInit, and IgnoreImageCache forces
							// a fresh read instead of reusing a cached image for the same URI.
							btmImageN.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
							btmImageN.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
							btmImageN.UriSource = new Uri(item.UriN);
							btmImageN.EndInit();

							System.Windows.Media.Imaging.BitmapImage btmImageC = new System.Windows.Media.Imaging.BitmapImage();
							btmImageC.BeginInit();
							btmImageC.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
							btmImageC.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
							btmImageC.UriSource = new Uri(item.UriC);
							btmImageC.EndInit();

							System.Windows.Media.Imaging.BitmapImage btmImageF = new System.Windows.Media.Imaging.BitmapImage();
							btmImageF.BeginInit();
							btmImageF.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
							btmImageF.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
                            // The hover image is built from UriN, the same source as the normal
                            // image.
                            btmImageF.UriSource = new Uri(item.UriN);
							btmImageF.EndInit();

							radioBtn.NormalImageSource = btmImageN;
							radioBtn.PressedImageSource = btmImageC;
							radioBtn.OverImageSource = btmImageF;

							CategoryPanel.Children.Add(radioBtn);

							// Checking the button raises Checked, which reloads the list and
							// stores the category again.
							if (radioBtn.Tag.Equals(GlobalFunc.SelectEmoticonCategory))
							{
								radioBtn.IsChecked = true;
								nbFlag = true;
							}
						}
					}
				}

				// If the stored category was not among the built buttons, the second button is
				// checked, or the only one when just one exists. For example, with three buttons
				// and no match, Children[1] becomes selected.
				if (nbFlag == false && CategoryPanel.Children.Count > 0)
				{
					if (CategoryPanel.Children.Count == 1)
					{
						((ImageRadioButton)CategoryPanel.Children[0]).IsChecked = true;
						GlobalFunc.SelectEmoticonCategory = ((ImageRadioButton)CategoryPanel.Children[0]).Tag.ToString();
					}
					else
					{
						((ImageRadioButton)CategoryPanel.Children[1]).IsChecked = true;
						GlobalFunc.SelectEmoticonCategory = ((ImageRadioButton)CategoryPanel.Children[1]).Tag.ToString();
					}
				}

				// The row cap rises by 32 at each step of 7 buttons: 7 or fewer gives 37 with the
				// splitter hidden, 8 to 14 gives 69, and more gives 101. For example, 10 buttons
				// show the splitter with a cap of 69.
				if (CategoryPanel.Children.Count <= 7)
				{
					CategoryRow.MaxHeight = 37;
					SizeSplitter.Visibility = Visibility.Collapsed;
				}
				else
				{
					SizeSplitter.Visibility = Visibility.Visible;
					if (CategoryPanel.Children.Count <= 14)
					{
						CategoryRow.MaxHeight = 69;
					}
					else
					{
						CategoryRow.MaxHeight = 101;
					}
				}
			}, System.Windows.Threading.DispatcherPriority.Normal);
		}
		#endregion

		#region Event
		/// <summary>
		/// OnKeyHandle
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnKeyHandle(object sender, KeyEventArgs e)
		{
			// Escape only hides the window and returns typing focus to the chat input box.
			if (e.Key == Key.Escape)
			{
				this.Visibility = Visibility.Collapsed;
				_chatWindow.SendRichTextBox.Focus();
				e.Handled = true;
			}
			
			// Enter sends the chat message through RoomWriteMessage before hiding, so it works
			// even while the picker has focus.
			if (e.Key == Key.Enter)
			{
				_chatWindow.RoomWriteMessage();
				this.Visibility = Visibility.Collapsed;
				_chatWindow.SendRichTextBox.Focus();
				e.Handled = true;
			}
		}
		private void OnImageItem_MouseEnter(object sender, MouseEventArgs e)
		{
			this.Cursor = Cursors.Hand;
		}

		private void OnImageItem_MouseLeave(object sender, MouseEventArgs e)
		{
			this.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// OnCloseBtn_Click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
		{
			_position = 0;
			this.Visibility = Visibility.Collapsed;
			_chatWindow.SendRichTextBox.Focus();
		}

		/// <summary>
		/// Window_Deactivated
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Deactivated(object sender, EventArgs e)
		{
			// Losing activation hides the picker and persists the recent-emoticon list through
			// SaveRecentEmoticon.
			_position = 0;
			this.Visibility = Visibility.Collapsed;
			EmoticonList.Instance().SaveRecentEmoticon();
		}

		/// <summary>
		/// CategoryRadioItem_Checked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CategoryRadioItem_Checked(object sender, RoutedEventArgs e)
		{
			ImageRadioButton btn = sender as ImageRadioButton;

			// Emoticon Window 의 ListBox Item 을 클릭한 Emoticon Category 로 갱신해 준다.
			_emoticonWindowModel.ChangeListBoxItem((string)btn.Tag);

			// The count is read after ChangeListBoxItem has refreshed EmoticonItems. So for the
			// category tagged "0", RecentMsg appears only when that refreshed list is empty.
			if (btn.Tag.Equals("0"))
			{
				if (_emoticonWindowModel.EmoticonItems.Count.Equals(0))
				{
					RecentMsg.Visibility = Visibility.Visible;
				}
				else
				{
					RecentMsg.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				RecentMsg.Visibility = Visibility.Collapsed;
			}

			GlobalFunc.SelectEmoticonCategory = (string)btn.Tag;

			// Each category switch scrolls the item list back to the top.
			ItemListScrollViewer.ScrollToHome();
		}

		private void OnSettingEmoticonBtnClick(object sender, RoutedEventArgs e)
		{
			// Any settings window already held by BesidesView is closed first, so only one stays
			// open. The new one is stored back on BesidesView.
			if (_chatWindow.MainWindow.BesidesView.EmoticonSettingWindow != null)
			{
				_chatWindow.MainWindow.BesidesView.EmoticonSettingWindow.Close();
			}

			_chatWindow.MainWindow.BesidesView.EmoticonSettingWindow = new EmoticonSettingWindow(_chatWindow.MainWindow, _chatWindow);

			EmoticonSettingWindow emoticonSettingWindow = _chatWindow.MainWindow.BesidesView.EmoticonSettingWindow as EmoticonSettingWindow;
			emoticonSettingWindow.Owner = _chatWindow as ChatWindow;
			// CloseEvent is routed to BesidesView.OnCloseChildWindowEvent when the settings window
			// closes.
			emoticonSettingWindow.CloseEvent += _chatWindow.MainWindow.BesidesView.OnCloseChildWindowEvent;

			double leftOffset = this.Left;
			// Aligns the settings window's bottom with the chat window's bottom. For example, chat
			// Top 100, Height 600 and settings Height 400 give Top 300.
			double topOffset = _chatWindow.Top + (_chatWindow.Height - emoticonSettingWindow.Height);

			emoticonSettingWindow.Left = leftOffset;
			emoticonSettingWindow.Top = topOffset;
			emoticonSettingWindow.Show();
		}

		private void EmoticonListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Only clicks on an Image count. Its DataContext is cast with as, so a
			// non-EmoticonItemViewModel context passes null to PreviewEmoji.
			if (sender is System.Windows.Controls.Image)
			{
				Image image = sender as System.Windows.Controls.Image;
				EmoticonItemViewModel emoticon = image.DataContext as EmoticonItemViewModel;
				_chatWindow.PreviewEmoji(emoticon);
			}
		}
		/// <summary>
		/// True pages back and false pages forward by 6, but only when more than 6 categories
		/// exist. For example, with 15 categories, forward moves 0 to 6 to 12 and then stops
		/// because 12 is not below 9; back moves 12 to 6.
		/// </summary>
		private void CategoryReplace(bool direction)//좌우(왼쪽true), 위아래(위쪽true)
		{
			int countNum = EmoticonList.Instance().UseEmoticonCategory.Count;			
			if (countNum > 6)
			{
				if (direction)
				{
					if (_position > 0)
					{
						_position = _position - 6;
					}
				}
				else
				{
					if (_position < countNum - 6)
					{
						_position = _position + 6;
					}
				}

				CategoryPanel.Children.Clear();

				ImageRadioButton radioBtn = null;
				int i = 0; 
				// The counter i counts every id, including ones later filtered out, so _position
				// indexes UseEmoticonCategory and not the visible buttons. Unlike AddCategory, no
				// fallback button is checked when the stored category is off this page.
				foreach (string id in EmoticonList.Instance().UseEmoticonCategory)
				{
					if (i >= _position)
					{

						EmoticonCategoryItem item = null;
						EmoticonList.Instance().EmoticonCategoryDic.TryGetValue(id, out item);

						if (item != null && !item.ShowFlag.Equals("H"))
						{
							if (Auth.Instance().IsInmail || item.ShowFlag.Equals("A"))
							{
								radioBtn = CreateRadioBtn();
								radioBtn.Name = "type_" + id;
								radioBtn.Tag = id;

								System.Windows.Media.Imaging.BitmapImage btmImageN = new System.Windows.Media.Imaging.BitmapImage();
								btmImageN.BeginInit();
								btmImageN.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
								btmImageN.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
								btmImageN.UriSource = new Uri(item.UriN);
								btmImageN.EndInit();

								System.Windows.Media.Imaging.BitmapImage btmImageC = new System.Windows.Media.Imaging.BitmapImage();
								btmImageC.BeginInit();
								btmImageC.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
								btmImageC.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
								btmImageC.UriSource = new Uri(item.UriC);
								btmImageC.EndInit();

								System.Windows.Media.Imaging.BitmapImage btmImageF = new System.Windows.Media.Imaging.BitmapImage();
								btmImageF.BeginInit();
								btmImageF.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
								btmImageF.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
                                btmImageF.UriSource = new Uri(item.UriN);
								btmImageF.EndInit();

								radioBtn.NormalImageSource = btmImageN;
								radioBtn.PressedImageSource = btmImageC;
								radioBtn.OverImageSource = btmImageF;

								CategoryPanel.Children.Add(radioBtn);

								if (radioBtn.Tag.Equals(GlobalFunc.SelectEmoticonCategory))
								{
									radioBtn.IsChecked = true;
								}
							}
						}
					}
					i++;
				}
				
			}

			// Unlike AddCategory, the cap here is taken from the total category count, not the
			// built buttons, and tops out at 90. It is applied even when 6 or fewer categories
			// skip the rebuild.
			if(countNum <= 7)
			{
				CategoryRow.MaxHeight = 37;

			}
			else if(countNum <= 14)
			{
				CategoryRow.MaxHeight =69;
			}
			else
			{
				CategoryRow.MaxHeight = 90;
			}
		}

		
		
		#endregion

		/// <summary>
		/// Pages the category strip back.
		/// </summary>
		private void ImageButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			CategoryReplace(true);
		}

		/// <summary>
		/// Pages the category strip forward.
		/// </summary>
		private void ImageButton_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
		{
			CategoryReplace(false);
		}
	}
}
