/*
 * Lets an attached IsEnabled flag make a control ignore the text input that follows an IME
 * composition being emptied, such as when the user deletes all composing characters. Setting the
 * flag true hooks two handlers: the composition-update handler raises a static flag when the
 * composition text becomes empty, and the preview-text-input handler swallows the next input while
 * that flag is up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Messenger.Commons
{
    public static class ImeDeleteBehaviour
    {
        /// <summary>
        /// One static flag is shared by every control with the behaviour on, so an emptied
        /// composition in one control suppresses the next text input in whichever control sees it
        /// first.
        /// </summary>
        private static bool IsImeDel = false;
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
          "IsEnabled",
          typeof(bool),
          typeof(ImeDeleteBehaviour),
          new UIPropertyMetadata(false, OnValueChanged));

        public static bool GetIsEnabled(Control o)
        {
            return (bool)o.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(Control o, bool value)
        {
            o.SetValue(IsEnabledProperty, value);
        }


        private static void OnValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var control = dependencyObject as Control;
            if (control == null)
                return;

            // A true value attaches both handlers, and anything else detaches them, so switching
            // the flag off undoes what switching it on did.
            if (e.NewValue is bool && (bool)e.NewValue == true)
            {
                control.PreviewTextInput += OnPreviewTextInput;
                TextCompositionManager.AddPreviewTextInputUpdateHandler(control, OnPreviewTextInputUpdate);
            }
            else
            {
                control.PreviewTextInput -= OnPreviewTextInput;
                TextCompositionManager.RemovePreviewTextInputUpdateHandler(control, OnPreviewTextInputUpdate);
            }
        }

        private static void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only one input is swallowed per emptied composition, because the flag is cleared
            // before the event is marked handled.
            if (IsImeDel)
            {
                IsImeDel = false;
                e.Handled = true;
            }
        }

        static void OnPreviewTextInputUpdate(object sender, TextCompositionEventArgs e)
        {
            // A null or empty CompositionText during an update is taken as the IME composition
            // having been cleared.
            if (e != null &&
                e.TextComposition != null &&
                string.IsNullOrEmpty(e.TextComposition.CompositionText))
            {
                IsImeDel = true;
            }
        }
    }


}
