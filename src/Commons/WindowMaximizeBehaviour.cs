/*
 * Lets a Window's own button maximize it. When a Button is assigned to MaximizeButton, each click
 * on that button runs the bound Command with CommandParameter, if a command is set, and then
 * maximizes the window the behaviour is attached to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Messenger.Commons
{
    public class WindowMaximizeBehaviour : Behavior<Window>
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof (ICommand), typeof (WindowMaximizeBehaviour));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof (object), typeof (WindowMaximizeBehaviour));

        public static readonly DependencyProperty MaximizeButtonProperty =
            DependencyProperty.Register("MaximizeButton", typeof (Button), typeof (WindowMaximizeBehaviour), 
                new FrameworkPropertyMetadata(null, OnButtonChanged));

        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get{return GetValue(CommandParameterProperty);}
            set{SetValue(CommandParameterProperty, value);}
        }

        public Button MaximizeButton
        {
            get { return (Button) GetValue(MaximizeButtonProperty); }
            set { SetValue(MaximizeButtonProperty, value); }
        }

        /// <summary>
        /// Called by the property system whenever MaximizeButton is set. The window is taken from
        /// AssociatedObject at that moment, and the click handler is subscribed on the new button.
        /// </summary>
        private static void OnButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            
            Window window = ((WindowMaximizeBehaviour)d).AssociatedObject;

            ((Button)e.NewValue).Click += (s, e1) =>
            {
                // The command and its parameter are read on every click, so later binding changes
                // take effect. The window is maximized after the command runs, whether or not a
                // command is bound.
                ICommand command = ((WindowMaximizeBehaviour)d).Command;
                object commandParameter = ((WindowMaximizeBehaviour)d).CommandParameter;

                if (command != null)
                    command.Execute(commandParameter);

                window.WindowState = WindowState.Maximized;
            };
        }
    }
}
