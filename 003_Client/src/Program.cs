using System;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using CoreServiceInitializer = Daldevel.RemoteDesktopManager.Services.ServiceInitializer;
using ClientServiceInitializer = Daldevel.RemoteDesktopManager.ServiceInitializer;
using ServiceMediator = Daldevel.RemoteDesktopManager.Services.ServiceMediator;

namespace Client
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.Init();

            CoreServiceInitializer.Initialize();
            ClientServiceInitializer.Initialize();
            ServiceMediator.DefaultInitialise();

            new SplashScreenWindow(Start);
            Application.Run();
        }

        // Loads the options (on a first start they hold the local SQLite data source), opens the default data source
        // and shows the main window.
        private static void Start()
        {
            OptionManager.LoadOptions();
            ConnectionManager.DataSource = DataSourceManager.GetDefaultDataSource();

            new MainWindow().ShowAll();
        }
    }
}
