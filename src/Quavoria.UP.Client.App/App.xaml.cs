using Quavoria.Project;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.App.Models;
using Quavoria.UP.Client.App.ViewModels;
using System.Windows;

namespace Quavoria.UP.Client.App
{
    public partial class App : Application
    {
        public static AppConfig Config { get; set; }

        /// <summary>
        /// Order matters: the config names the persistence store, the workspace loads its models
        /// from that store, and the main window's view model reads the workspace.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Config = TheAppConfigManager.GetAppConfig();
            // The process-wide persistence type follows the config, so the file store is written
            // to its medium on closing.
            ApplicationFile.PersistanceConnectionType = Config.LocalPersistanceType.ToString();

            IUser user = Config.GetUser();
            var osc = new ObjectSerializerContext(Config.LocalPersistanceType, Config.GetConnectionString(), ApplicationType.AnalysisToolbox.ToString(), user.GetUserName());
            AppWorkspace.Initialize(osc, user, Config);

            MainWindow = new MainWindow() { DataContext = new MainWindowViewModel() };
            MainWindow.Show();
        }
    }
}
