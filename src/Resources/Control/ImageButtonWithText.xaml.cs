/*
 * Extends the WPF Button with dependency properties for an image-and-text button: four image
 * sources for the normal, pressed, hover and enabled states, image width, height, stretch and
 * margin, three text colors, the side the text docks to, and a background color. Each property is
 * registered with a static change callback. The callback checks that the sender is this control
 * and passes the old and new values to a matching instance method. That method writes the new
 * value back through SetCurrentValue; because it equals the value already stored, WPF sees no
 * change and the chain stops there. No property here reads another, so they can be set in any
 * order.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Messenger.Resources.Control
{
    /// <summary>
    /// ImageButtonWithText.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ImageButtonWithText : System.Windows.Controls.Button
    {
        public ImageButtonWithText()
        {
            // Builds the content declared in the markup compiled with this partial class; without
            // it the control has only the plain Button contents.
            InitializeComponent();
        }

        

        /// <summary>
        /// Holds which side the text docks to, Dock.Right when never set; XAML and bindings go
        /// straight to the dependency property, so code placed in this wrapper would not run for
        /// them.
        /// </summary>
        public Dock TextDock
        {
            set { SetValue(TextDockProperty, value); }
            get { return (Dock)GetValue(TextDockProperty); }
        }
        /// <summary>
        /// The registered name "TextDock" must match the wrapper's name for XAML to resolve the
        /// attribute.
        /// </summary>
        public static readonly DependencyProperty TextDockProperty =
            DependencyProperty.Register("TextDock", typeof(Dock), typeof(ImageButtonWithText),
                new PropertyMetadata(Dock.Right, new PropertyChangedCallback(TextDockChangedCallBack)));

        /// <summary>
        /// Static because WPF keeps one callback per property rather than per instance, so the
        /// instance has to be recovered from sender.
        /// </summary>
        private static void TextDockChangedCallBack(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The is test already fails for null, so once it passes the as cast below cannot
            // return null and the instance call is reached only for this control type.
            if (sender != null && sender is ImageButtonWithText)
            {
                var imageButton = sender as ImageButtonWithText;
                imageButton.OnTextDockChanged(e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// Image width as an int, 0 by default; nothing in this class checks the range, so negative
        /// numbers are stored as given.
        /// </summary>
        public int ImageWidth
        {
            set { SetValue(ImageWidthProperty, value); }
            get { return (int) GetValue(ImageWidthProperty); }
        }
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof (int), typeof (ImageButtonWithText),
                new PropertyMetadata(0, new PropertyChangedCallback(ImageWidthChangedCallBack)));

        private static void ImageWidthChangedCallBack(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is ImageButtonWithText)
            {
                var imageButton = sender as ImageButtonWithText;
                imageButton.OnImageWidthChanged(e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// Image height as an int, 0 by default, handled the same way as ImageWidth.
        /// </summary>
        public int ImageHeight
        {
            set { SetValue(ImageHeightProperty, value); }
            get { return (int) GetValue(ImageHeightProperty); }
        }
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight", typeof (int), typeof (ImageButtonWithText),
                new PropertyMetadata(0, new PropertyChangedCallback(ImageHeightChangedCallBack)));

        private static void ImageHeightChangedCallBack(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is ImageButtonWithText)
            {
                var imageButton = sender as ImageButtonWithText;
                imageButton.OnImageHeightChanged(e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// Image for the normal state, null by default; the as cast in the getter returns that null
        /// default without throwing.
        /// </summary>
        public ImageSource NormalImageSource
        {
            set { SetValue(NormalImageSourceProperty, value); }
            get { return GetValue(NormalImageSourceProperty) as ImageSource; }
        }
        public static readonly DependencyProperty NormalImageSourceProperty =
            DependencyProperty.Register("NormalImageSource", typeof (ImageSource), typeof (ImageButtonWithText),
                new PropertyMetadata(null, new PropertyChangedCallback(NormalImageSourceChangedCallback)));

        /// <summary>
        /// Image for the pressed state, null by default.
        /// </summary>
        public ImageSource PressedImageSource
        {
            set { SetValue(PressedImageSourceProperty, value); }
            get { return GetValue(PressedImageSourceProperty) as ImageSource; }
        }
        public static readonly DependencyProperty PressedImageSourceProperty =
            DependencyProperty.Register("PressedImageSource", typeof (ImageSource), typeof (ImageButtonWithText),
                new PropertyMetadata(null, new PropertyChangedCallback(PressedImageSourceChangedCallback)));

        /// <summary>
        /// Image for the hover state, null by default.
        /// </summary>
        public ImageSource OverImageSource
        {
            set { SetValue(OverImageSourceProperty, value); }
            get { return GetValue(OverImageSourceProperty) as ImageSource; }
        }
        public static readonly DependencyProperty OverImageSourceProperty =
            DependencyProperty.Register("OverImageSource", typeof (ImageSource), typeof (ImageButtonWithText),
                new PropertyMetadata(null, new PropertyChangedCallback(OverImageSourceChangedCallback)));

        /// <summary>
        /// Image tied to the enabled state, null by default.
        /// </summary>
        public ImageSource EnabledImageSource
        {
            set { SetValue(EnabledImageSourceProperty, value); }
            get { return GetValue(EnabledImageSourceProperty) as ImageSource; }
        }
        public static readonly DependencyProperty EnabledImageSourceProperty =
            DependencyProperty.Register("EnabledImageSource", typeof (ImageSource), typeof (ImageButtonWithText),
                new PropertyMetadata(null, new PropertyChangedCallback(EnabledImageSourceChangedCallback)));

        /// <summary>
        /// Stretch.None by default, so an image keeps its natural size unless a caller chooses
        /// another Stretch mode.
        /// </summary>
        public Stretch ImageStretch
        {
            set { SetValue(ImageStretchProperty, value); }
            get { return (Stretch) GetValue(ImageStretchProperty); }
        }
        public static readonly DependencyProperty ImageStretchProperty =
            DependencyProperty.Register("ImageStretch", typeof (Stretch), typeof (ImageButtonWithText),
                new PropertyMetadata(Stretch.None, new PropertyChangedCallback(ImageStretchChangedCallback)));

        /// <summary>
        /// Color kept as a string rather than a Color or Brush, so nothing in this class parses it;
        /// null by default, and the string cast in the getter returns that null unchanged.
        /// </summary>
        public string NormalTextColor
        {
            set { SetValue(NormalTextColorProperty, value); }
            get { return (string) GetValue(NormalTextColorProperty); }
        }
        public static readonly DependencyProperty NormalTextColorProperty =
            DependencyProperty.Register("NormalTextColor", typeof (string), typeof (ImageButtonWithText),
                new PropertyMetadata(null, new PropertyChangedCallback(NormalTextColorChangedCallback)));

        /// <summary>
        /// Text color for the pressed state, also a string and null by default.
        /// </summary>
        public string PressedTextColor
        {
            set { SetValue(PressedTextColorProperty, value); }
            get { return (string) GetValue(PressedTextColorProperty); }
        }
        public static readonly DependencyProperty PressedTextColorProperty =
            DependencyProperty.Register("PressedTextColor", typeof (string), typeof (ImageButtonWithText),
                new PropertyMetadata(null, new PropertyChangedCallback(PressedTextColorChangedCallback)));

        /// <summary>
        /// Text color for the hover state, also a string and null by default.
        /// </summary>
        public string OverTextColor
        {
            set { SetValue(OverTextColorProperty, value); }
            get { return (string) GetValue(OverTextColorProperty); }
        }
        public static readonly DependencyProperty OverTextColorProperty =
            DependencyProperty.Register("OverTextColor", typeof (string), typeof (ImageButtonWithText),
                new PropertyMetadata(null, new PropertyChangedCallback(OverTextColorChangedCallback)));

        /// <summary>
        /// Margin kept as a string, null by default; the getter comes before the setter here, which
        /// has no effect on behaviour.
        /// </summary>
        public string ImageMargin
        {
            get { return (string) GetValue(ImageMarginProperty); }
            set { SetValue(ImageMarginProperty, value); }
        }
        /// <summary>
        /// Passes the callback as a method group, and the compiler turns it into the same
        /// PropertyChangedCallback delegate that the other registrations build explicitly.
        /// </summary>
        public static readonly DependencyProperty ImageMarginProperty =
            DependencyProperty.Register("ImageMargin", typeof (string), typeof (ImageButtonWithText),
                new PropertyMetadata(null, ImageMarginChangedCallback));

        /// <summary>
        /// Unboxing in the getter always succeeds because the property is typed Color and its
        /// default, Colors.White, is a non-null struct.
        /// </summary>
        public Color BackgroundColor
        {
            set { SetValue(BackgroundColorProperty, value); }
            get { return (Color) GetValue(BackgroundColorProperty); }
        }

        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyProperty.Register("BackgroundColor", typeof (Color), typeof (ImageButtonWithText),
                new PropertyMetadata(Colors.White, new PropertyChangedCallback(BackgroundChangedCallBack)));

        /// <summary>
        /// Example: setting NormalImageSource from null to an image calls this with OldValue null
        /// and NewValue that image, which is then passed on to OnNormalImageSourceChanged.
        /// </summary>
        private static void NormalImageSourceChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is ImageButtonWithText)
            {
                var imageButton = sender as ImageButtonWithText;
                imageButton.OnNormalImageSourceChanged(e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// Same check and forward as above, for the pressed image.
        /// </summary>
        private static void PressedImageSourceChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is ImageButtonWithText)
            {
                var imageButton = sender as ImageButtonWithText;
                imageButton.OnPressedImageSourceChanged(e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// Same check and forward, for the hover image.
        /// </summary>
        private static void OverImageSourceChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is ImageButtonWithText)
            {
                var imageButton = sender as ImageButtonWithText;
                imageButton.OnOverImageSourceChanged(e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// Same check and forward, for the enabled image.
        /// </summary>
        private static void EnabledImageSourceChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is ImageButtonWithText)
            {
                var imageButton = sender as ImageButtonWithText;
                imageButton.OnEnabledImageSourceChanged(e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// Forwards Stretch changes; the boxed Stretch stays as an object until the instance method
        /// unboxes it.
        /// </summary>
        private static void ImageStretchChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is ImageButtonWithText)
            {
                var imageButton = sender as ImageButtonWithText;
                imageButton.OnImageStretchChanged(e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// Same check and forward, for the pressed text color string.
        /// </summary>
        private static void PressedTextColorChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is ImageButtonWithText)
            {
                var imageButton = sender as ImageButtonWithText;
                imageButton.OnPressedTextColorChanged(e.OldValue, e.NewValue);
            }
        }

        private static void OverTextColorChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is ImageButtonWithText)
            {
                var imageButton = sender as ImageButtonWithText;
                imageButton.OnOverTextColorChanged(e.OldValue, e.NewValue);
            }
        }

        private static void NormalTextColorChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is ImageButtonWithText)
            {
                var imageButton = sender as ImageButtonWithText;
                imageButton.OnNormalTextColorChanged(e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// Reached through the method-group registration of ImageMarginProperty and behaves like
        /// the other callbacks.
        /// </summary>
        private static void ImageMarginChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is ImageButtonWithText)
            {
                var imageButton = sender as ImageButtonWithText;
                imageButton.OnImageMarginChanged(e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// Forwards changes to BackgroundColor; the name ends in CallBack, while the matching
        /// instance method is OnBackgroundChanged.
        /// </summary>
        private static void BackgroundChangedCallBack(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is ImageButtonWithText)
            {
                var imageButton = sender as ImageButtonWithText;
                imageButton.OnBackgroundChanged(e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// SetCurrentValue changes the effective value without replacing a binding or local value;
        /// newValue equals what is already stored, so WPF raises no second change and this callback
        /// is not entered again.
        /// </summary>
        protected void OnNormalImageSourceChanged(object oldValue, object newValue)
        {
            SetCurrentValue(NormalImageSourceProperty, newValue as ImageSource);
        }

        protected void OnPressedImageSourceChanged(object oldValue, object newValue)
        {
            // Same write-back for the pressed image; a null newValue passes through the as cast
            // and stores null.
            SetCurrentValue(PressedImageSourceProperty, newValue as ImageSource);
        }

        protected void OnOverImageSourceChanged(object oldValue, object newValue)
        {
            SetCurrentValue(OverImageSourceProperty, newValue as ImageSource);
        }

        protected void OnEnabledImageSourceChanged(object oldValue, object newValue)
        {
            SetCurrentValue(EnabledImageSourceProperty, newValue as ImageSource);
        }

        /// <summary>
        /// The unboxing cast succeeds for every value because the property only accepts Stretch and
        /// its default is Stretch.None.
        /// </summary>
        protected void OnImageStretchChanged(object oldValue, object newValue)
        {
            SetCurrentValue(ImageStretchProperty, (Stretch) newValue);
        }

        /// <summary>
        /// The int cast succeeds for every value, since the property only accepts int and defaults
        /// to 0.
        /// </summary>
        private void OnImageWidthChanged(object oldValue, object newValue)
        {
            SetCurrentValue(ImageWidthProperty, (int) newValue);
        }

        private void OnImageHeightChanged(object oldValue, object newValue)
        {
            // Same write-back as width; for example, changing ImageHeight from 0 to 24 stores 24
            // again, and WPF treats that as no change.
            SetCurrentValue(ImageHeightProperty, (int) newValue);
        }
        private void OnOverTextColorChanged(object oldValue, object newValue)
        {
            // The string cast passes null through, so clearing a color back to null ends here
            // without an exception.
            SetCurrentValue(OverTextColorProperty, (string) newValue);
        }

        private void OnPressedTextColorChanged(object oldValue, object newValue)
        {
            SetCurrentValue(PressedTextColorProperty, (string) newValue);
        }

        private void OnNormalTextColorChanged(object oldValue, object newValue)
        {
            // Same write-back for the normal text color; the string is stored as given, with no
            // parsing.
            SetCurrentValue(NormalTextColorProperty, (string) newValue);
        }
        private void OnTextDockChanged(object oldValue, object newValue)
        {
            // Dock is a value type with default Right, so newValue is never null and the unboxing
            // cast succeeds.
            SetCurrentValue(TextDockProperty, (Dock)newValue);
        }
        private void OnImageMarginChanged(object oldValue, object newValue)
        {
            // The margin string is written back unchanged; whether it parses as a Thickness is not
            // checked here.
            SetCurrentValue(ImageMarginProperty, (string) newValue);
        }
        private void OnBackgroundChanged(object oldValue, object newValue)
        {
            // Unboxing copies the Color struct out of newValue before it is written back as the
            // current value.
            SetCurrentValue(BackgroundColorProperty, (Color) newValue);
        }
    }
}
