using System.Windows;
using System.Windows.Controls;

namespace Messenger.Resources.Control
{
    /// <summary>
    /// A button that shows TextContent on a coloured rounded background (see the default style in
    /// Styles.xaml; Background and Foreground give the colours).
    /// </summary>
    public class ColorTextButton : Button
    {
        #region Dependency Property
        public static readonly DependencyProperty TextContentProperty =
            DependencyProperty.Register("TextContent", typeof(string), typeof(ColorTextButton), new PropertyMetadata(null));
        #endregion

        #region Property
        public string TextContent
        {
            get { return (string)GetValue(TextContentProperty); }
            set { SetValue(TextContentProperty, value); }
        }
        #endregion
    }
}
