using System;
using System.Windows.Input;
using VelriBex.Ixmebex.ModbusConfigTool716.Core.Helper;

namespace VelriBex.Ixmebex.ModbusConfigTool716.App.UI.Commands
{
    /// <summary>
    /// A command that runs an action; it can always be executed.
    /// </summary>
    /// <seealso cref="ICommand" />
    public class BasicCommand : ICommand
    {
        private readonly Action execute;

        /// <summary>
        /// Initializes a new instance of the <see cref="BasicCommand"/> class.
        /// </summary>
        /// <param name="execute">The action to run.</param>
        /// <exception cref="ArgumentNullException"><paramref name="execute"/> is null.</exception>
        public BasicCommand(Action execute)
        {
            ArgumentChecker.CheckNull(execute, nameof(execute));
            this.execute = execute;
        }

        /// <summary>
        /// Never occurs, as the command can always be executed.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Returns true: the command can always be executed.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Runs the action.
        /// </summary>
        public void Execute(object parameter)
        {
            execute();
        }
    }
}
