/*
 * Floating tool menu for the drawing mode of an ImagePreviewWindow. Button clicks and keystrokes
 * are forwarded to that window, which owns the ink canvas, the pen colour and the current tool
 * mode. The menu itself only tracks which tool button is shown as pressed. To change that,
 * ChangeSelectedMenuImage is called twice in a row: first with None to reset every button, then
 * with the chosen tool. Escape closes the colour popup if it is open; otherwise it returns the
 * preview to normal mode and hides this menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Messenger.Commons;
using Messenger.Commons.Extensions;
using Messenger.Commons.Utils;

namespace Messenger.Views
{
    /// <summary>
    /// DrawboardMenuWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DrawboardMenuWindow : Window
    {
        /// <summary>
        /// Names the tool highlighted in the menu. ChangeSelectedMenuImage has no case for Revert,
        /// so passing it changes nothing.
        /// </summary>
        public enum DrawboardMenu
        {
            None, Pallets, Text, Erase, Revert
        }

        /// <summary>
        /// Every action in this menu is carried out on this window's modes and ink canvas.
        /// </summary>
        ImagePreviewWindow previewWindow;

        public DrawboardMenuWindow(ImagePreviewWindow previewWindow)
        {
            this.InitializeComponent();

            this.previewWindow = previewWindow;
            // Keeps the menu from getting a taskbar entry of its own beside the preview window.
            this.ShowInTaskbar = false;
            // The swatch shows the pen's colour until another is picked.
            this.pallets.SelectedHexCode = previewWindow._viewModel.DrawingAttributes.Color.ToString();
        }

        /// <summary>
        /// Written only by ChangeSelectedMenuImage.
        /// </summary>
        public DrawboardMenuWindow.DrawboardMenu CurrentMenu { get; private set; }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Checked before the plain Escape branch, so the first Escape only closes an open
            // popup and a second one leaves drawing mode.
            if (e.ESC() && pallets.IsPopup)
            {
                HidePopup();
            }
            else if (e.ESC())
            {
                previewWindow.ChangeModeToNormal();
                Hide();
            }
            else if (e.CtrlZ())
            { // ctrl-z
                previewWindow.UndoInkcanvas();
            }
            else if (e.CtrlY())
            { // ctrl-y
                previewWindow.RedoInkcanvas();
            }
            else if (e.CtrlShiftZ())
            { // ctrl-shift-z
                // Both Ctrl+Y and Ctrl+Shift+Z redo.
                previewWindow.RedoInkcanvas();
            }
            else if (e.CtrlE())
            { // Ctrl-E
                previewWindow.SwapDrawWithNoramlMode();
                Hide();
            }
            else if (e.Plus() && previewWindow.IsEraseMode())
            {
                // Plus and minus only resize the eraser while erase mode is active, in steps of 3.
                // SetEraseMode is called again afterwards so the new size takes effect.
                previewWindow.AlterEraseSize(3);
                previewWindow.SetEraseMode();
            }
            else if (e.Minus() && previewWindow.IsEraseMode())
            {
                previewWindow.AlterEraseSize(-3);
                previewWindow.SetEraseMode();
            }

            // Every key is marked handled, including keys no branch matched, so none of them
            // bubble past this window.
            e.Handled = true;
        }

        public bool IsPalletsPopup { get { return this.pallets.IsPopup; } }

        private void Pallets_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            previewWindow.SetPenMode();
            // Resets all buttons before the palette is marked, because the non-None cases only set
            // their own button.
            this.ChangeSelectedMenuImage(DrawboardMenu.None);

            this.ChangeSelectedMenuImage(DrawboardMenu.Pallets);
        }

        private void Pallets_Click(object sender, RoutedEventArgs e)
        {
            // Applies the hex code currently picked in the palette to the preview's view model.
            SetPenColor(this.pallets.SelectedHexCode);
        }

        /// <summary>
        /// One shared converter that turns image paths from resources into ImageSource values. The
        /// "as" casts below give null if the result is not an ImageSource.
        /// </summary>
        private ImageSourceConverter imageSourceConverter = new ImageSourceConverter();

        private void TextButtonOnClick(object sender, RoutedEventArgs e)
        {
            previewWindow.SetTextMode();
            this.ChangeSelectedMenuImage(DrawboardMenu.None);
            this.ChangeSelectedMenuImage(DrawboardMenu.Text);
        }

        private void EraseButtonOnClick(object sender, RoutedEventArgs e)
        {
            previewWindow.SetEraseMode();
            this.ChangeSelectedMenuImage(DrawboardMenu.None);
            this.ChangeSelectedMenuImage(DrawboardMenu.Erase);
        }

        private void UndoButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Unlike Ctrl+Z, which goes through UndoInkcanvas, this button calls RemoveAllStrokes.
            previewWindow.RemoveAllStrokes();
        }

        public void SetPenColor(string colorHexString)
        {
            previewWindow._viewModel.SetPenColor(colorHexString);
        }

        public void HidePopup()
        {
            this.pallets.IsPopup = false;
        }

        /// <summary>
        /// None restores the normal images and text colour of the eraser and text buttons, unchecks
        /// the palette and clears keyboard focus. The other cases only press their own button,
        /// which is why callers reset with None first.
        /// </summary>
        private void ChangeSelectedMenuImage(DrawboardMenu menu)
        {
            switch (menu)
            {
                case DrawboardMenu.None:
                    EraseModeButton.NormalImageSource = imageSourceConverter.ConvertFromString(ResourceUtils.FindResource("BTN_ERASER_N")) as ImageSource;
                    EraseModeButton.NormalTextColor = ResourceUtils.FindResource("STR_TEXT_CLOLOR_NORMAL");
                    TextModeButton.NormalImageSource = imageSourceConverter.ConvertFromString(ResourceUtils.FindResource("BTN_TEXT_N")) as ImageSource;
                    TextModeButton.NormalTextColor = ResourceUtils.FindResource("STR_TEXT_CLOLOR_NORMAL");
                    pallets.IsChecked = false;
                    Keyboard.ClearFocus();
                    CurrentMenu = DrawboardMenu.None;
                    break;
                case DrawboardMenu.Pallets:
                    pallets.IsChecked = true;
                    CurrentMenu = DrawboardMenu.Pallets;
                    break;
                case DrawboardMenu.Text:
                    TextModeButton.NormalImageSource = imageSourceConverter.ConvertFromString(ResourceUtils.FindResource("BTN_TEXT_P")) as ImageSource;
                    TextModeButton.NormalTextColor = ResourceUtils.FindResource("STR_TEXT_CLOLOR_PRESSED");
                    CurrentMenu = DrawboardMenu.Text;
                    break;
                case DrawboardMenu.Erase:
                    EraseModeButton.NormalImageSource = imageSourceConverter.ConvertFromString(ResourceUtils.FindResource("BTN_ERASER_P")) as ImageSource;
                    EraseModeButton.NormalTextColor = ResourceUtils.FindResource("STR_TEXT_CLOLOR_PRESSED");
                    CurrentMenu = DrawboardMenu.Erase;
                    break;
            }
        }
    }
}
