using System;
using System.Windows.Input;

namespace Messenger.Commands
{
    /// <summary>
    /// A command that is always executable and passes its parameter (e.g. the EventArgs of an
    /// event bound to it) to the action.
    /// </summary>
    public class ActionCommand<T> : ICommand
    {
        private readonly Action<T> _action;

        public ActionCommand(Action<T> action)
        {
            _action = action;
        }

        // Always executable, so there is never a change to report.
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _action((T)parameter);
        }
    }
}
