/*
 * Lets a Window's own button minimize it. When a Button is assigned to MinimizeButton, each click
 * runs the bound Command with CommandParameter, if there is one, and then minimizes the window the
 * behaviour is attached to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Messenger.Commons
{
    public class WindowMinimizeBehaviour : Behavior<Window>
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof (ICommand), typeof (WindowMinimizeBehaviour));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof (object), typeof (WindowMinimizeBehaviour));

        public static readonly DependencyProperty MinimizeButtonProperty =
            DependencyProperty.Register("MinimizeButton", typeof (Button), typeof (WindowMinimizeBehaviour), 
                new FrameworkPropertyMetadata(null, OnButtonChanged));

        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public Button MinimizeButton
        {
            get { return (Button) GetValue(MinimizeButtonProperty); }
            set { SetValue(MinimizeButtonProperty, value); }
        }

        /// <summary>
        /// The property system calls this each time MinimizeButton is set. It takes the window from
        /// AssociatedObject then and adds a click handler to the newly assigned button.
        /// </summary>
        private static void OnButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Window window = ((WindowMinimizeBehaviour)d).AssociatedObject;

            ((Button)e.NewValue).Click += (s, e1) =>
            {
                // The command and parameter are looked up on each click rather than once, so
                // current binding values are used. Minimizing always follows, even when no command
                // is bound.
                ICommand command = ((WindowMinimizeBehaviour)d).Command;
                object commandParameter = ((WindowMinimizeBehaviour)d).CommandParameter;                
                if (command != null)
                    command.Execute(commandParameter);

                window.WindowState = WindowState.Minimized;
            };
        }
    }
}
