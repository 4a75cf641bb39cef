/*
 * Implements ICommand by running a stored Action. Whether it can run is a single flag rather than
 * a check per parameter, and the command parameter is ignored by both CanExecute and Execute.
 */
using System;
using System.Windows.Input;

namespace BrataNo.UserInterface.Controllers.Common
{
    public class CommandHandler : ICommand
    {
        #region Private Variables
        //Representation of the method to be executed when the command is invoked.
        private Action m_action;

        //Whether the command can currently be executed.
        private bool m_canExecute;

        #endregion //Private Variables

        #region Constructors

        public CommandHandler(Action action, bool canExecute)
        {
            m_action = action;
            m_canExecute = canExecute;
        }

        /// <summary>
        /// The command starts enabled.
        /// </summary>
        public CommandHandler(Action action) : this(action, true)
        {

        }

        #endregion //Constructors

        #region Public Methods
        public bool CanExecute(object parameter)
        {
            return m_canExecute;
        }

        /// <summary>
        /// Raises CanExecuteChanged only when the flag actually changes, so bound controls query
        /// CanExecute again; setting the same value twice raises nothing.
        /// </summary>
        public void SetCanExecute(bool canExecute)
        {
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

        /// <summary>
        /// Does not check m_canExecute itself, because WPF command sources call CanExecute before
        /// invoking.
        /// </summary>
        public void Execute(object parameter)
        {
            m_action();
        }
        #endregion //Public Methods
    }
}
