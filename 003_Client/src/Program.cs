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
        // and shows the main window (which loads the vault of that data source).
        private static void Start()
        {
            OptionManager.LoadOptions();
            ConnectionManager.DataSource = DataSourceManager.GetDefaultDataSource();

            new MainWindow().Show();

            // On a first start the options made by InitializeOptions (the local data source) are not saved while the
            // main form is not ready yet; write them now that it is.
            if (!System.IO.File.Exists(FileManager.CurrentOptionFileName))
                OptionManager.SaveOptions();
        }
    }
}
