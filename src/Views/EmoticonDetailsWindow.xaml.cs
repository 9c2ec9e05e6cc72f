/*
 * Shows an emoticon pack's detail images in a window with up to three pages: the first detail
 * image, a second detail image and a promo image. The constructor builds the model and then calls
 * InitDeatail, which resets the page, the title and the layout and builds one clickable dot per
 * page. Clicking a dot or an arrow sets _selectPage, moves DetailsImage in the grid, passes the
 * matching URI to the model's ChangeDetails and lights the matching dot. Closing only collapses
 * the window, so the same instance can be loaded again through InitDeatail.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Threading;

using Messenger;
using Messenger.ViewModels;

namespace Messenger.Views
{
	/// <summary>
	/// EmoticonDetailsWindow.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class EmoticonDetailsWindow : Window
	{
		/// <summary>
		/// 이모티콘 설정 Window 
		/// </summary>
		private EmoticonSettingWindow _emoticonSettingWindow;

		/// <summary>
		/// Emoticon Details Window 의 DataContext로 사용되는 Model
		/// </summary>
		private EmoticonDetailsWindowModel _emoticonDetailsWindowModel;

		/// <summary>
		/// Category whose UriDetails, UriDetails2 and UriPromo the page handlers read. InitDeatail
		/// replaces it.
		/// </summary>
		private EmoticonCategoryViewModel _emoticonCategoryViewModel;

		/// <summary>
		/// Page shown: 0 is the first detail image, 1 is the second detail image and 2 is the promo
		/// image.
		/// </summary>
		private int _selectPage;

		/// <summary>
		/// 생성자 
		/// </summary>
		public EmoticonDetailsWindow(EmoticonSettingWindow emoticonSettingWindow, EmoticonCategoryViewModel emoticonCategoryViewModel)
		{
			InitializeComponent();

			_emoticonSettingWindow = emoticonSettingWindow;

			// The model must exist before InitDeatail runs, because InitDeatail writes DetailUri
			// on it.
			_emoticonDetailsWindowModel = new EmoticonDetailsWindowModel(this, emoticonCategoryViewModel);

			InitDeatail(emoticonCategoryViewModel);

			// DataContext를 생성한 모델로 설정
			this.DataContext = _emoticonDetailsWindowModel;
		}


		public void InitDeatail(EmoticonCategoryViewModel emoticonCategoryViewModel)
		{
			_emoticonCategoryViewModel = emoticonCategoryViewModel;

			_emoticonDetailsWindowModel.DetailUri = emoticonCategoryViewModel.UriDetails;

			TitleText.Text = emoticonCategoryViewModel.Description;

			// Starts on page 0 with the page-0 layout: title visible and the image in row 1 only,
			// the same layout the handlers set for pages 0 and 1.
			_selectPage = 0;

			TitleText.Visibility = Visibility.Visible;

			Grid.SetRow(DetailsImage, 1);
			Grid.SetRowSpan(DetailsImage, 1);


			// Dots appear only when a second page exists. For example, an empty UriDetails2 with a
			// UriPromo set gives two dots, DetailsPage1 and DetailsPagePromo.
			if ((emoticonCategoryViewModel.UriDetails2 != null && !emoticonCategoryViewModel.UriDetails2.Equals("")) ||
				(emoticonCategoryViewModel.UriPromo != null && !emoticonCategoryViewModel.UriPromo.Equals("")))
			{
				PageStack.Visibility = Visibility.Visible;
				DetailsImage.VerticalAlignment = VerticalAlignment.Top;

				// Clearing first stops repeated InitDeatail calls from stacking old dots.
				OnOffPageStack.Children.Clear();

				Image page1 = new Image();
				// The dot's name is how PageImageBtn_MouseLeftButtonUp and ShowPageDot map a dot
				// to its page, so renaming it breaks both.
				page1.Name = "DetailsPage1";
				page1.Source = Application.Current.FindResource("IMAGE_EMOTICON_PAGE_ON") as ImageSource;
				page1.Height = 7;
				page1.Width = 7;
				page1.Cursor = Cursors.Hand;
				page1.Margin = new Thickness(0, 0, 10, 0);
				page1.MouseLeftButtonUp += new MouseButtonEventHandler(PageImageBtn_MouseLeftButtonUp);
				OnOffPageStack.Children.Add(page1);

				if (!string.IsNullOrEmpty(emoticonCategoryViewModel.UriDetails2))
				{
					Image page2 = new Image();
					page2.Name = "DetailsPage2";
					page2.Source = Application.Current.FindResource("IMAGE_EMOTICON_PAGE_OFF") as ImageSource;
					page2.Height = 7;
					page2.Width = 7;
					page2.Cursor = Cursors.Hand;
					page2.MouseLeftButtonUp += new MouseButtonEventHandler(PageImageBtn_MouseLeftButtonUp);

					if (!string.IsNullOrEmpty(emoticonCategoryViewModel.UriPromo))
					{
						// Only a dot followed by another dot gets a right margin, so the last dot
						// has none.
						page2.Margin = new Thickness(0, 0, 10, 0);
					}

					OnOffPageStack.Children.Add(page2);
				}

				if(!string.IsNullOrEmpty(emoticonCategoryViewModel.UriPromo))
				{
					Image page3 = new Image();
					page3.Name = "DetailsPagePromo";
					page3.Source = Application.Current.FindResource("IMAGE_EMOTICON_PAGE_OFF") as ImageSource;
					page3.Height = 7;
					page3.Width = 7;
					page3.Cursor = Cursors.Hand;
					page3.MouseLeftButtonUp += new MouseButtonEventHandler(PageImageBtn_MouseLeftButtonUp);

					OnOffPageStack.Children.Add(page3);
				}
			}
			else
			{
				// Hidden, unlike Collapsed, keeps the dot row's space in the layout, while the
				// image is centred.
				PageStack.Visibility = Visibility.Hidden;
				DetailsImage.VerticalAlignment = VerticalAlignment.Center;
			}
		}

		private void PageImageBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// The dot's name decides the page. A sender with any other name returns at the else
			// branch and changes nothing.
			Image img = sender as Image;

			if(img.Name.Equals("DetailsPage1"))
			{
				_selectPage = 0;
			}else if (img.Name.Equals("DetailsPage2"))
			{
				_selectPage = 1;
			}
            else if (img.Name.Equals("DetailsPagePromo"))
            {
                _selectPage = 2;
            }
            else
            {
                return;
            }

			if(_selectPage == 0)
			{
				TitleText.Visibility = Visibility.Visible;

				Grid.SetRow(DetailsImage, 1);
				Grid.SetRowSpan(DetailsImage, 1);

				_emoticonDetailsWindowModel.ChangeDetails(_emoticonCategoryViewModel.UriDetails);
				ShowPageDot();
			}else if(_selectPage == 1)
			{
				TitleText.Visibility = Visibility.Visible;

				Grid.SetRow(DetailsImage, 1);
				Grid.SetRowSpan(DetailsImage, 1);

				_emoticonDetailsWindowModel.ChangeDetails(_emoticonCategoryViewModel.UriDetails2);
				ShowPageDot();
			}else if(_selectPage == 2)
			{
				// The promo page hides the title and spreads the image over rows 0 and 1, so it
				// also covers the title's area.
				TitleText.Visibility = Visibility.Hidden;

				Grid.SetRow(DetailsImage, 0);
				Grid.SetRowSpan(DetailsImage, 2);

				_emoticonDetailsWindowModel.ChangeDetails(_emoticonCategoryViewModel.UriPromo);

				ShowPageDot();
			}
		}


		private void DetailsImageLeft_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			Image img = sender as Image;

			// Both arrows share this handler, and the sender decides the direction. Any other
			// sender leaves the page as is and only redraws it. A page without an image is
			// passed over; the page stops at 0 and 2 and does not wrap.
			int step = img.Equals(DetailsImageLeft) ? -1 : img.Equals(DetailsImageRight) ? 1 : 0;
			// Example: on page 0, pressing the right arrow with an empty UriDetails2 and a set
			// UriPromo skips page 1 and stops at page 2. On page 2, the loop starts at 3, fails
			// its bound at once, and the page stays.
			for (int page = _selectPage + step; step != 0 && page >= 0 && page <= 2; page += step)
			{
				if (!string.IsNullOrEmpty(page == 0 ? _emoticonCategoryViewModel.UriDetails : page == 1 ? _emoticonCategoryViewModel.UriDetails2 : _emoticonCategoryViewModel.UriPromo))
				{
					_selectPage = page;
					break;
				}
			}

			// This redraw runs even when the page did not change, so the model gets the same URI
			// again.
			if (_selectPage == 0)
			{
				TitleText.Visibility = Visibility.Visible;

				Grid.SetRow(DetailsImage, 1);
				Grid.SetRowSpan(DetailsImage, 1);

				_emoticonDetailsWindowModel.ChangeDetails(_emoticonCategoryViewModel.UriDetails);
				ShowPageDot();
			}
			else if (_selectPage == 1)
			{
				TitleText.Visibility = Visibility.Visible;

				Grid.SetRow(DetailsImage, 1);
				Grid.SetRowSpan(DetailsImage, 1);

				_emoticonDetailsWindowModel.ChangeDetails(_emoticonCategoryViewModel.UriDetails2);
				ShowPageDot();
			}
			else if (_selectPage == 2)
			{
				TitleText.Visibility = Visibility.Hidden;

				Grid.SetRow(DetailsImage, 0);
				Grid.SetRowSpan(DetailsImage, 2);

				_emoticonDetailsWindowModel.ChangeDetails(_emoticonCategoryViewModel.UriPromo);

				ShowPageDot();
			}
		}

		/// <summary>
		/// Lights the dot of the page shown. A dot's page is told by its name, since a pack without
		/// a second detail image or a promo image has fewer dots.
		/// </summary>
		private void ShowPageDot()
		{
			// Any value other than 0 or 1 maps to the promo dot.
			string shown = _selectPage == 0 ? "DetailsPage1" : _selectPage == 1 ? "DetailsPage2" : "DetailsPagePromo";
			// The foreach casts each child to Image. InitDeatail adds only Image children.
			foreach (Image dot in OnOffPageStack.Children)
			{
				dot.Source = Application.Current.FindResource(dot.Name.Equals(shown) ? "IMAGE_EMOTICON_PAGE_ON" : "IMAGE_EMOTICON_PAGE_OFF") as ImageSource;
			}
		}

		private void OnKeyHandle(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				// The window is collapsed rather than closed, so the instance remains. The page-0
				// layout is restored here, but _selectPage, the model's image and the dots are
				// left for InitDeatail to reset.
				this.Visibility = Visibility.Collapsed;

				TitleText.Visibility = Visibility.Visible;
				Grid.SetRow(DetailsImage, 1);
				Grid.SetRowSpan(DetailsImage, 1);

				// Marking the key handled stops Escape from routing further.
				e.Handled = true;
			}
		}

	
		/// <summary>
		/// Cursor를 손가락 아이콘으로
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnImageItem_MouseEnter(object sender, MouseEventArgs e)
		{
			// Sets the cursor on the whole window, not on the item under the mouse.
			this.Cursor = Cursors.Hand;
		}

		/// <summary>
		/// Cursor를 화살표 아이콘으로
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnImageItem_MouseLeave(object sender, MouseEventArgs e)
		{
			this.Cursor = Cursors.Arrow;
		}

  
		/// <summary>
		/// Window 닫기 버튼 Click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
		{
			// Window 숨김
			this.Visibility = Visibility.Collapsed;

			// Restores the same page-0 layout as the Escape path.
			TitleText.Visibility = Visibility.Visible;
			Grid.SetRow(DetailsImage, 1);
			Grid.SetRowSpan(DetailsImage, 1);
		}

		/// <summary>
		/// Window가 Deactived되었을 때 창 숨김
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Deactivated(object sender, EventArgs e)
		{
			// Losing focus only collapses the window. Unlike the close button and Escape, it does
			// not restore the title or the row layout, so a promo layout stays until InitDeatail
			// or a page change.
			this.Visibility = Visibility.Collapsed;
		}
	}
}
