using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using APTAT.Common.CompositionHelper;
using CALVIVAN.Application.Messages;
using CALVIVAN.Application.Models;
using CALVIVAN.Application.Views;

namespace CALVIVAN.Application
{
    /// <summary>
    /// The main window: commands, headers, counters and the page frame of MainViewModel; receives the
    /// scan messages and hosts the start-scan wizard and the file details.
    /// </summary>
    public partial class MainWindow : Window
    {
        private bool _closing;

        public MainWindow()
        {
            InitializeComponent();
        }

        private MainViewModel ViewModel => (MainViewModel)DataContext;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel;
            viewModel.CamCredentialsModel.Owner = this;
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            viewModel.ErrorOccurred += (s, a) => Dispatcher.BeginInvoke(new Action(() =>
                MessageBox.Show(this, a.Exception?.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error)));
            viewModel.ScanProcessCompleted += (s, a) => Dispatcher.BeginInvoke(new Action(() =>
                new ScanResultWindow { Owner = this, GetVisual = () => reports }.Show()));
            viewModel.ViewLoadedCommand.Execute(null);
            viewModel.OnLoadedCommand.Execute(null);
        }

        /// <summary>
        /// DataContextSwitcher and the previous-scans Uri change with PreviousScansViewModel, which
        /// is the only change announced.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(MainViewModel.PreviousScansViewModel))
                return;

            var old = switcher.DataContext as MainViewModel;
            BindingOperations.GetBindingExpression(switcher, DataContextProperty)?.UpdateTarget();
            BindingOperations.GetBindingExpression(frame, Frame.SourceProperty)?.UpdateTarget();
            var current = switcher.DataContext as MainViewModel;
            // The same page for the other view model: load it again so it binds to that one.
            if (old != current && old?.Uri == current?.Uri)
                frame.Refresh();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (_closing)
                return;

            // A running scan is stopped first (closing again afterwards exits); otherwise the
            // service finishes its work and the window closes. The close is queued: WPF refuses
            // Close() while this Closing handler runs.
            e.Cancel = true;
            ViewModel.OnAppClose(() => Dispatcher.BeginInvoke(new Action(() =>
            {
                _closing = true;
                Close();
            })));
        }

        [MessageReceiver]
        public void OnScanMessage(AppMessages.AppMessage<object> message)
        {
            if (message.Type == MessageTypes.StopScan)
            {
                message.Action(null);
            }
            else if (message.Type == MessageTypes.StartScan)
            {
                var view = new StartScanView();
                view.CancelClick += (s, e) => HideOverlay();
                view.FinishClick += (s, e) =>
                {
                    // Wrong ports keep the wizard open; good ones go to the engine before the scan.
                    if (!ViewModel.ValidatePorts(out var error))
                    {
                        MessageBox.Show(this, error, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    ViewModel.OnPortChanged(int.Parse(ViewModel.UdpPort), int.Parse(ViewModel.TcpPort));
                    HideOverlay();
                    message.Action(e.IsQuickScan);
                };
                ShowOverlay(view);
            }
        }

        /// <summary>
        /// Shows the details of the selected file (the view reads it from the storage).
        /// </summary>
        public void ShowThreatDetails()
        {
            var view = new ThreatDetailsView();
            view.BackClick += (s, e) => HideOverlay();
            ShowOverlay(view);
        }

        private void ShowOverlay(UIElement view)
        {
            overlay.Child = view;
            overlay.Visibility = Visibility.Visible;
        }

        private void HideOverlay()
        {
            overlay.Child = null;
            overlay.Visibility = Visibility.Collapsed;
        }

        private void OnLoginClick(object sender, RoutedEventArgs e)
        {
            ViewModel.ShowRegisterToValkyrieWindow();
        }

        private void OnLogOutClick(object sender, RoutedEventArgs e)
        {
            ViewModel.LogOut();
        }

                private void OnReportClick(object sender, RoutedEventArgs e)
        {
            ViewModel.SetReportKind((Services.ReportKind)((FrameworkElement)sender).Tag);
            new ReportWindow { Owner = this, DataContext = CompositionHelper.Instance.Resolve<ReportViewModel>() }.ShowDialog();
        }
    }
}
