/*
 * Adapts a parameterless action to ICommand for UI bindings, with an enabled flag the owner sets
 * through SetCanExecute. CanExecute and Execute both ignore the command parameter.
 */
using System;
using System.Windows.Input;

namespace BrataNo.UserInterface.Controllers.Common
{
    public class CommandHandler : ICommand
    {
        private Action m_action;
        private bool m_canExecute;

        public CommandHandler(Action action, bool canExecute)
        {
            m_action = action;
            m_canExecute = canExecute;
        }

        public CommandHandler(Action action) : this(action, true)
        {
        }

        public bool CanExecute(object parameter)
        {
            return m_canExecute;
        }

        public void SetCanExecute(bool canExecute)
        {
            // CanExecuteChanged is raised only on a real change, so repeated calls with the same
            // value do not make bound controls re-query.
            if (m_canExecute != canExecute)
            {
                m_canExecute = canExecute;
                if (CanExecuteChanged != null)
                {
                    CanExecuteChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Runs the action without checking m_canExecute; the flag only takes effect through
            // bound controls calling CanExecute.
            m_action();
        }
    }
}
