/*
 * The RadioButton counterpart of ImageButton: the same three image properties, registered again
 * with ImageRadioButton as owner, plus ImageWidth and ImageHeight for the image's size. Because it
 * derives from RadioButton, being checked, and so the pressed image, follows RadioButton grouping,
 * where checking one button unchecks the others in its group. The class adds no code, so every
 * visual change comes from template bindings to these properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Messenger.Resources.Control
{
    /// <summary>
    /// A radio button drawn as an image of ImageWidth x ImageHeight: NormalImageSource,
    /// OverImageSource while the mouse is over it, PressedImageSource while it is checked
    /// (see the default style in Styles.xaml).
    /// </summary>
    public class ImageRadioButton : RadioButton
    {
        #region Dependency Property
        /// <summary>
        /// Registered separately from ImageButton's property of the same name, which is allowed
        /// because the owner types differ.
        /// </summary>
        public static readonly DependencyProperty NormalImageSourceProperty =
            DependencyProperty.Register("NormalImageSource", typeof(ImageSource), typeof(ImageRadioButton), new PropertyMetadata(null));

        public static readonly DependencyProperty OverImageSourceProperty =
            DependencyProperty.Register("OverImageSource", typeof(ImageSource), typeof(ImageRadioButton), new PropertyMetadata(null));

        public static readonly DependencyProperty PressedImageSourceProperty =
            DependencyProperty.Register("PressedImageSource", typeof(ImageSource), typeof(ImageRadioButton), new PropertyMetadata(null));

        /// <summary>
        /// NaN (the default) leaves the image at its own size.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double), typeof(ImageRadioButton), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Same NaN default and meaning as ImageWidth, so each dimension can be fixed on its own.
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight", typeof(double), typeof(ImageRadioButton), new PropertyMetadata(double.NaN));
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

        /// <summary>
        /// A plain double with no validation callback, so any value, negative ones included,
        /// reaches whatever binds it.
        /// </summary>
        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }
        #endregion
    }
}
