using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Xunit;

// The program keeps its state in static classes (services, options, the current data source): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteDesktopManager.Tests.Program
{
    /// <summary>
    /// The program as Main starts it (services, options, default SQLite data source), with its settings and data in a
    /// temporary XDG folder and, instead of the GTK windows, a user interface that answers every call with a set or
    /// default value.
    /// </summary>
    public sealed class ProgramState : IDisposable
    {
        public static readonly Dictionary<string, object> Answers = new Dictionary<string, object>();

        /// <summary>The calls the user interface got (messages shown, panels asked for), in their order.</summary>
        public static readonly List<IMethodCallMessage> Calls = new List<IMethodCallMessage>();

        public ProgramState()
        {
            Folder = Path.Combine(Path.GetTempPath(), "rdm-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "data"));

            Daldevel.RemoteDesktopManager.Services.ServiceInitializer.Initialize();
            Daldevel.RemoteDesktopManager.ServiceInitializer.Initialize();
            ServiceMediator.DefaultInitialise();
            Answers["get_FrmMain"] = UIManager.FrmMain = (ILinuxMainForm)new UI(typeof(ILinuxMainForm)).GetTransparentProxy();
            ServiceContainer.Register(typeof(IUIService), new UI(typeof(IUIService)).GetTransparentProxy());

            OptionManager.LoadOptions();
            ConnectionManager.DataSource = DataSourceManager.GetDefaultDataSource();
            ConnectionManager.RefreshConnections();
        }

        public string Folder { get; }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        /// <summary>Adds entries as the add-entry window does: through ConnectionManager into the current data source.</summary>
        public static Connection[] Add(params Connection[] connections)
        {
            foreach (Connection connection in connections)
            {
                ConnectionManager.AddConnection(ConnectionManager.DataSource, connection, false);
            }

            return connections;
        }

        /// <summary>A username/password credential entry.</summary>
        public static Connection Credential(string userName, string password)
        {
            var credential = new Connection { ConnectionType = ConnectionType.Credential, Name = userName };
            credential.Credentials.CredentialType = CredentialResolverConnectionType.Default;
            credential.Credentials.UserName = userName;
            credential.Credentials.Password = password;
            return credential;
        }

        /// <summary>A private field of a window or view (one of its widgets), as a test sets or reads it.</summary>
        public static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// Runs work that shows modal GTK windows (each runs its own loop) and hands each window to answer once it is
        /// shown, in a loop of its own, so that answer may set fields and respond.
        /// </summary>
        public static void AnswerWindows(Action<Gtk.Window> answer, Action work)
        {
            Client.LayoutTests.Display.Ensure();
            Client.LayoutTests.GtkInit.Ensure();
            var shown = new List<Gtk.Window>();
            uint timer = GLib.Timeout.Add(20, () =>
            {
                foreach (Gtk.Window window in Gtk.Window.ListToplevels().Where(w => w.Visible && !shown.Contains(w)))
                {
                    shown.Add(window);
                    GLib.Timeout.Add(0, () =>
                    {
                        answer(window);
                        return false;
                    });
                }

                return true;
            });
            try
            {
                work();
            }
            finally
            {
                GLib.Source.Remove(timer);
            }
        }

        private sealed class UI : RealProxy
        {
            public UI(Type type) : base(type)
            {
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                lock (Calls)
                {
                    Calls.Add(call);
                }

                if (call.MethodName == "ShowWaitProgress" || call.MethodName == "Invoke")
                {
                    // The work shown with a wait message, or handed to the UI thread, runs.
                    call.Args.OfType<Action>().ToList().ForEach(action => action());
                }

                Type type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                object value;
                if (!Answers.TryGetValue(call.MethodName, out value))
                {
                    value = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                }
                else if (type == typeof(void))
                {
                    // A file panel hands its answer (the chosen file names) to its callback.
                    call.Args.OfType<Delegate>().Where(d => !(d is Action)).ToList().ForEach(d => d.DynamicInvoke(value));
                    value = null;
                }

                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }
    }

    [CollectionDefinition("Program")]
    public sealed class ProgramCollection : ICollectionFixture<ProgramState>
    {
    }
}
