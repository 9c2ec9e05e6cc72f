/*
 * A Button with three ImageSource dependency properties and no code of its own, so it keeps all of
 * Button's click and command behaviour. Choosing which image to show is left entirely to the
 * template that binds these properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Messenger.Resources.Control
{
    /// <summary>
    /// A button drawn as an image: NormalImageSource, OverImageSource while the mouse is over it,
    /// PressedImageSource while it is pressed (see the default style in Styles.xaml).
    /// </summary>
    public class ImageButton : Button
    {
        #region Dependency Property
        /// <summary>
        /// Each of the three is registered with a null default and no change callback; setting one
        /// only changes the value a template binding reads.
        /// </summary>
        public static readonly DependencyProperty NormalImageSourceProperty =
            DependencyProperty.Register("NormalImageSource", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null));

        public static readonly DependencyProperty OverImageSourceProperty =
            DependencyProperty.Register("OverImageSource", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null));

        /// <summary>
        /// Left null, nothing switches the image while the button is pressed unless the template
        /// falls back to another source.
        /// </summary>
        public static readonly DependencyProperty PressedImageSourceProperty =
            DependencyProperty.Register("PressedImageSource", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null));
        #endregion

        #region Property
        public ImageSource NormalImageSource
        {
            get { return (ImageSource)GetValue(NormalImageSourceProperty); }
            set { SetValue(NormalImageSourceProperty, value); }
        }

        public ImageSource OverImageSource
        {
            get { return (ImageSource)GetValue(OverImageSourceProperty); }
            set { SetValue(OverImageSourceProperty, value); }
        }

        public ImageSource PressedImageSource
        {
            get { return (ImageSource)GetValue(PressedImageSourceProperty); }
            set { SetValue(PressedImageSourceProperty, value); }
        }
        #endregion
    }
}
