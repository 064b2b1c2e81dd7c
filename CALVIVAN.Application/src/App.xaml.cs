/*
 * Starts the program in three stages. It picks and creates the data folder, registers shared
 * instances and types in the composition container, and then shows the main window with its view
 * model resolved from that container. AptService, TargetsDiscoveryService and DataService are
 * resolved only after the instances above them are registered, so they can receive those as
 * dependencies. The statistics service and the main window also receive published messages through
 * MessageManager. Unhandled dispatcher exceptions are shown in a message box and marked handled.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using APTAT.Common.CompositionHelper;
using APTAT.Core;
using APTAT.Core.CamLicense;
using APTAT.DeploymentCore;
using CALVIVAN.Application.Messages;
using CALVIVAN.Application.Models;
using CALVIVAN.Application.Properties;
using CALVIVAN.Application.Providers;
using CALVIVAN.Application.Services;
using Valkyrie.WebApiProvider;

namespace CALVIVAN.Application
{
    /// <summary>
    /// The start: registers the engine stand-ins and the program's services, then shows the main window.
    /// </summary>
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // An empty or null DataFolder setting falls back to a Security folder under the user's
            // local application data.
            var dataFolder = string.IsNullOrEmpty(Settings.Default.DataFolder)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Security")
                : Settings.Default.DataFolder;
            // CreateDirectory does nothing when the folder already exists, so later starts reuse
            // it.
            Directory.CreateDirectory(dataFolder);

            var composition = CompositionHelper.Instance;
            var provider = new ValkyrieWebApiProvider();
            // new Uri throws when the ValkyrieUrl setting is null or not an absolute URI, which
            // stops the startup.
            provider.SetBaseUri(new Uri(Settings.Default.ValkyrieUrl));
            composition.RegisterInstance<IAptAtManager>(new AptAtManager(provider, dataFolder));
            composition.RegisterInstance(new ScanStore(dataFolder));
            composition.RegisterInstance<ITargetsManager>(new TargetsManager(Settings.Default.DirectoryDataFile));
            composition.RegisterInstance<INetworkObserver>(new NetworkObserver());
            var machineKeyProvider = new MachineKeyProvider();
            composition.RegisterInstance<ICamLicenseProvider>(new CamLicenseProviderCALVIVAN(machineKeyProvider));
            composition.RegisterInstance<IProxySettingsViewModel>(new ProxySettingsViewModel());
            composition.RegisterInstance<IStorageService>(new StorageService());
            // Resolve builds these through the container, so the instances they need must be
            // registered above this line.
            composition.RegisterInstance<IAptService>(composition.Resolve<AptService>());
            composition.RegisterInstance<ITargetsDiscoveryService>(composition.Resolve<TargetsDiscoveryService>());
            composition.RegisterInstance<IDataService>(composition.Resolve<DataService>());
            var statistics = new StatisticsService();
            composition.RegisterInstance<IStatisticsService>(statistics);
            // Registering it with MessageManager lets its [MessageReceiver] methods get published
            // messages.
            MessageManager.Instance.Register(statistics);
            composition.RegisterInstance<IFileBrowserService>(new FileBrowserService());

            // These are registered as types rather than instances, so the container builds them
            // when they are resolved.
            composition.RegisterType<IScanCounterFactory, ScanCounterFactory>();
            composition.RegisterType<IScanCounterManager, ScanCounterManager>();
            composition.RegisterType<IScanTimer, ScanTimer>();
            composition.RegisterType<IScanOperationsManager, ScanOperationsManager>();
            composition.RegisterType<IScanOperationCollection, ScanOperationCollection>();

            // The view model builds the sign-in windows, so the main window is named explicitly.
            var mainWindow = new MainWindow { DataContext = composition.Resolve<MainViewModel>() };
            // Setting Application.MainWindow matters because StartScanCredentialsViewModel reads
            // it to find the main view model.
            MainWindow = mainWindow;
            MessageManager.Instance.Register(mainWindow);
            mainWindow.Show();
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message, "Security", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps the application running after the message box
            // closes.
            e.Handled = true;
        }
    }
}
