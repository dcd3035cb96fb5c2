using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The client program that runs the services (the GTK user interface on Linux).</summary>
    public abstract class BaseClient
    {
        protected BaseClient(string name)
        {
            Name = name ?? string.Empty;
        }

        public string Name { get; }
    }

    /// <summary>The start of the client program, which the services wait for (see ServiceMediator).</summary>
    public static class Application
    {
        public static event Action<BaseClient> ClientStarted;

        /// <summary>The client that has started (null before).</summary>
        public static BaseClient Client { get; private set; }

        /// <summary>Called by the client once its main window runs.</summary>
        public static void OnClientStarted(BaseClient client)
        {
            Client = client ?? throw new ArgumentNullException(nameof(client));
            ClientStarted?.Invoke(client);
        }
    }
}
