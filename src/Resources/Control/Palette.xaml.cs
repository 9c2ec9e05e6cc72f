/*
 * Provides a colour-picker control that shows a swatch ellipse and a popup list of hex colour
 * codes. ColorCodes, a comma-separated string, is cleaned and split to fill the list box. Picking
 * an entry stores it in SelectedHexCode, which repaints the swatch, then closes the popup and
 * raises a bubbling Click event. Mouse presses on the swatch and keyboard focus changes toggle
 * IsPopup. IsChecked chooses the caption colour from colour strings read from application
 * resources in the constructor. Each dependency property's change callback writes the new value
 * back through its CLR setter, so setter side effects also run when XAML or a binding sets the
 * value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Messenger.Resources.Control
{
    /// <summary>
    /// Interaction logic for Palette.xaml
    /// </summary>
    public partial class Palette : UserControl
    {
        #region Routed Event 
        /// <summary>
        /// Bubbles, so a parent can handle Click for several palettes in one place; it is raised
        /// only after a non-blank colour has been picked from the list.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Palette));

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }
        #endregion

        #region  Dependency Property
        /// <summary>
        /// InnerMargin, InnerWidth and InnerHeight are strings rather than Thickness or double, and
        /// the code here only stores them.
        /// </summary>
        public static readonly DependencyProperty InnerMarginProperty = DependencyProperty.Register("InnerMargin", typeof(string), typeof(Palette), new PropertyMetadata(null, new PropertyChangedCallback(InnerMarginChangedCallback)));

        public static readonly DependencyProperty InnerWidthProperty = DependencyProperty.Register("InnerWidth", typeof(string), typeof(Palette), new PropertyMetadata(null, new PropertyChangedCallback(InnerWidthChangedCallback)));

        public static readonly DependencyProperty InnerHeightProperty = DependencyProperty.Register("InnerHeight", typeof(string), typeof(Palette), new PropertyMetadata(null, new PropertyChangedCallback(InnerHeightChangedCallback)));

        public static readonly DependencyProperty ColorCodesProperty = DependencyProperty.Register("ColorCodes", typeof(string), typeof(Palette), new PropertyMetadata(null, new PropertyChangedCallback(ColorCodesChangedCallback)));

        public static readonly DependencyProperty IsPopupProperty = DependencyProperty.Register("IsPopup", typeof(bool), typeof(Palette), new PropertyMetadata(false, new PropertyChangedCallback(IsPopupChangedCallback)));

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(Palette), new PropertyMetadata(false, new PropertyChangedCallback(IsCheckedChangedCallback)));
 
        /// <summary>
        /// Defaults to white when nothing sets it; its change callback only writes the value back
        /// and has no other effect in this code.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register("BackgroundColor", typeof(System.Windows.Media.Color), typeof(Palette), new PropertyMetadata(Colors.White, new PropertyChangedCallback(BackgroundChangedCallBack)));
        #endregion
        #region CallBack 
        /// <summary>
        /// Each static callback checks that the sender is a Palette and forwards both values to the
        /// instance handler of the same property.
        /// </summary>
        static void IsPopupChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is Palette)
            {
                Palette uc = sender as Palette;
                uc.OnIsPopupChanged(e.OldValue, e.NewValue);
            }

        }

        static void InnerWidthChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is Palette)
            {
                Palette uc = sender as Palette;
                uc.OnInnerWidthChanged(e.OldValue, e.NewValue);
            }

        }
        static void InnerHeightChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is Palette)
            {
                Palette uc = sender as Palette;
                uc.OnInnerHeightChanged(e.OldValue, e.NewValue);
            }

        }
        static void InnerMarginChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is Palette)
            {
                Palette uc = sender as Palette;
                uc.OnInnerMarinChanged(e.OldValue, e.NewValue);
            }

        }
        static void ColorCodesChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is Palette)
            {
                Palette uc = sender as Palette;
                uc.OnColorCodesChanged(e.OldValue, e.NewValue);
            }

        }

        static void IsCheckedChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is Palette)
            {
                Palette uc = sender as Palette;
                uc.OnIsCheckedChanged(e.OldValue, e.NewValue);
            }

        }

        

        static void BackgroundChangedCallBack(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is Palette)
            {
                Palette uc = sender as Palette;
                uc.OnBackgroundChanged(e.OldValue, e.NewValue);
            }
        }

        #endregion 
        #region Value Changed Handlers
        /// <summary>
        /// Writing the value back through the CLR setter runs ChangeColor; the SetValue inside then
        /// stores an equal value, so WPF raises no second change callback and the handlers do not
        /// loop.
        /// </summary>
        void OnIsCheckedChanged(object oldValue, object newValue)
        {
            this.IsChecked = (bool)newValue;
        }

        /// <summary>
        /// Goes through the setter so that a value from XAML or a binding also refills the list
        /// box, which a plain SetValue would skip.
        /// </summary>
        void OnColorCodesChanged(object oldValue, object newValue)
        {
            this.ColorCodes = (string)newValue;
        }

        void OnInnerMarinChanged(object oldValue, object newValue)
        {
            this.InnerMargin = (string)newValue;
        }

        void OnInnerWidthChanged(object oldValue, object newValue)
        {
            this.InnerWidth = (string)newValue;
        }

        void OnInnerHeightChanged(object oldValue, object newValue)
        {
            this.InnerHeight = (string)newValue;
        }

        void OnIsPopupChanged(object oldValue, object newValue)
        {
            this.IsPopup = (bool)newValue;
        }

        void OnBackgroundChanged(object oldValue, object newValue)
        {
            this.BackgroundColor = (System.Windows.Media.Color)newValue;
        }

        public string InnerMargin
        {
            get
            {
                return (string)GetValue(InnerMarginProperty);
            }
            set
            {
                this.SetValue(InnerMarginProperty, value);
            }
        }

        public string InnerWidth
        {
            get
            {
                return (string)GetValue(InnerWidthProperty);
            }
            set
            {
                this.SetValue(InnerWidthProperty, value);
            }
        }

        public string InnerHeight
        {
            get
            {
                return (string)GetValue(InnerHeightProperty);
            }
            set
            {
                this.SetValue(InnerHeightProperty, value);
            }
        }

        public bool IsPopup
        {
            get
            {
                return (bool)GetValue(IsPopupProperty);
            }
            set
            {
                this.SetValue(IsPopupProperty, value);
            }
        }

        public string ColorCodes
        {
            get
            {
                return (string)GetValue(ColorCodesProperty);
            }
            set
            {
                // A null value gives an empty string, so the list gets one empty item and not an
                // exception. Example: "#FF0000, #00FF00\r\n,#0000FF" becomes
                // "#FF0000,#00FF00,#0000FF" and splits into three items.
                string codes = value ?? string.Empty;
                codes = codes.Replace(" ", "");
                codes = codes.Replace("\r", "");
                codes = codes.Replace("\n", "");
               
                PalletsListBox.ItemsSource = codes.Split(',');
                // The raw value is stored, not the cleaned one, so the getter returns the text
                // exactly as it was given.
                this.SetValue(ColorCodesProperty, value);
            }
        }

        /// <summary>
        /// Plain field, not a dependency property. It is overwritten on every mouse-up in the list,
        /// and is null when nothing is selected. A colour set here (also by its owner, for the
        /// colour in use) fills the swatch.
        /// </summary>
        public string SelectedHexCode {
            get {
                return _selectedHexCode;
            }
            set {

                _selectedHexCode = value;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // ColorConverter accepts forms such as "#RRGGBB", "#AARRGGBB" or a named
                    // colour; any other non-blank text makes ConvertFromString throw.
                    SolidColorBrush brush = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(value));
                    this.outerEllipse.Fill = brush;
                    this.outerEllipse.Stroke = brush;
                }
            }
        }

        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }
            set
            {

                // ChangeColor runs before SetValue, so it reads the IsChecked value that is still
                // stored at this point.
                ChangeColor();
                this.SetValue(IsCheckedProperty, value);
            }
        }

        public System.Windows.Media.Color BackgroundColor
        {
            get
            {
                return (System.Windows.Media.Color)GetValue(BackgroundColorProperty);
            }
            set
            {
                this.SetValue(BackgroundColorProperty, value);
            }
        }
        #endregion

        #region Member Variables



        /// <summary>
        /// The colour strings are read once in the constructor and turned into brushes on each use;
        /// lineColorNormal comes from the same resource key as normalColor.
        /// </summary>
        string normalColor;
        string overColor;
        string pressedColor;

        string lineColorNormal;
       

        string _selectedHexCode;
        #endregion

        #region Constructor
        public Palette()
        {
            InitializeComponent();

            // FindResource throws if a key is missing, so these resources must be in application
            // scope before any Palette is created.
            normalColor = Application.Current.FindResource("STR_TEXT_CLOLOR_NORMAL").ToString();
            overColor =  Application.Current.FindResource("STR_TEXT_CLOLOR_OVER").ToString();
            pressedColor =  Application.Current.FindResource("STR_TEXT_CLOLOR_PRESSED").ToString();
            lineColorNormal = Application.Current.FindResource("STR_TEXT_CLOLOR_NORMAL").ToString();
       
            PopUpBorder.BorderBrush = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(lineColorNormal));
         
            txtBlock.Foreground = new SolidColorBrush(
              (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(normalColor));
            
        }
        #endregion

        #region Event Handler
        private void ListBox_SelectionChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            var listbox = sender as ListBox;
            // The selected item is stored even when it is null or blank; in that case the popup
            // stays open and no Click is raised.
            SelectedHexCode = (string)listbox.SelectedItem;
            if (SelectedHexCode == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(SelectedHexCode))
            {
                return;
            }
            // The popup closes before Click is raised, so a handler that reads IsPopup sees it as
            // false.
            IsPopup = false;
            this.RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }

        /// <summary>
        /// Hover sets the caption to the over colour; leaving calls ChangeColor to return to the
        /// pressed or normal colour according to IsChecked.
        /// </summary>
        private void OuterEllipse_MouseEnter(object sender, MouseEventArgs e)
        {
            this.txtBlock.Foreground = new SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(overColor));

        }

        private void OuterEllipse_MouseLeave(object sender, MouseEventArgs e)
        {
            ChangeColor();
        }

        private void ChangeColor()
        {
            if (IsChecked)
                this.txtBlock.Foreground = new SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(pressedColor));
                   
            else
                this.txtBlock.Foreground = new SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(normalColor));
        }

        private void OuterEllipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The first press on a closed, unchecked palette only checks it. Later presses toggle
            // the popup and keep the palette checked. Example: unchecked and closed, a press
            // checks it; a second press opens the popup; a third closes it.
            if (IsChecked == false && IsPopup == false)
            {
                IsChecked = true;
            }
            else
            {
                IsPopup = !IsPopup;
                IsChecked = true;
                // Sets the pressed colour directly, since the IsChecked setter above may have run
                // ChangeColor while IsChecked was still stored as false.
                this.txtBlock.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(pressedColor));
            }
        }

        /// <summary>
        /// Every gain of keyboard focus inside the control toggles the popup; every loss of it
        /// closes the popup.
        /// </summary>
        private void Uc_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IsPopup = (bool)e.NewValue ? !IsPopup : false;
        }
        #endregion
    }
}
