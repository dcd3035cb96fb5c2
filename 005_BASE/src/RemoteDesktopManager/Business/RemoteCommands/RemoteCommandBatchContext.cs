using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Remote commands sent together for one entry: each is a command name and its parameter; the results come
    /// back in the same order once <see cref="ExecuteAll"/> (or the data source) ran them.
    /// </summary>
    public class RemoteCommandBatchContext
    {
        private readonly List<Command> commands = new List<Command>();

        public RemoteCommandBatchContext(ConnectionContext connectionContext)
        {
            this.ConnectionContext = connectionContext;
        }

        public ConnectionContext ConnectionContext { get; }

        public int Count => this.commands.Count;

        public void Add<U>(string commandName, U parameter, Action<object, Exception> onResult = null)
        {
            this.commands.Add(new Command(commandName, parameter, onResult));
        }

        /// <summary>Runs every command here, through <see cref="RemoteCommandDispatcher"/>, and hands each result (or error) to its callback.</summary>
        public void ExecuteAll()
        {
            foreach (var command in this.commands)
            {
                object result = null;
                Exception error = null;
                try
                {
                    result = RemoteCommandDispatcher.ExecuteCommand<object, object>(command.Name, this.ConnectionContext, command.Parameter, true);
                }
                catch (Exception e)
                {
                    error = e;
                }

                command.OnResult?.Invoke(result, error);
            }
        }

        private sealed class Command
        {
            public Command(string name, object parameter, Action<object, Exception> onResult)
            {
                this.Name = name;
                this.Parameter = parameter;
                this.OnResult = onResult;
            }

            public string Name { get; }

            public Action<object, Exception> OnResult { get; }

            public object Parameter { get; }
        }
    }
}
