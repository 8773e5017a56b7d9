using System;
using System.Threading.Tasks;

namespace VelriBex.Ixmebex.ModbusConfigTool716.App.UI.Commands
{
    /// <summary>
    /// A command that starts an asynchronous task and awaits it on the calling (user interface)
    /// thread; it can always be executed.
    /// </summary>
    /// <seealso cref="BasicCommand" />
    public class AsyncCommand : BasicCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncCommand"/> class.
        /// </summary>
        /// <param name="execute">The method that starts the task.</param>
        public AsyncCommand(Func<Task> execute)
            : base(async () => await execute())
        {
        }
    }
}
