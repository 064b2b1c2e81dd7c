/*
 * Code-behind that shows, saves and prints the report. On load it subscribes to ReportOpened and
 * then runs ViewLoadedCommand. When the event arrives, DocumentBytes is decoded as UTF-8 into the
 * WebBrowser, and save and print are enabled only if there are bytes. Save writes those bytes
 * unchanged to the chosen file.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using CALVIVAN.Application.Models;
using Microsoft.Win32;

namespace CALVIVAN.Application.Views
{
    /// <summary>
    /// Shows the report ReportViewModel builds (an HTML document) and saves or prints it.
    /// </summary>
    public partial class ReportWindow : Window
    {
        public ReportWindow()
        {
            InitializeComponent();
        }

        private ReportViewModel ViewModel => (ReportViewModel)DataContext;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Subscribing before the command runs means a ReportOpened raised while
            // ViewLoadedCommand executes is not missed.
            ViewModel.ReportOpened += OnReportOpened;
            ViewModel.ViewLoadedCommand.Execute(null);
        }

        /// <summary>
        /// Raised on the worker thread that built the report.
        /// </summary>
        private void OnReportOpened(object sender, EventArgs e)
        {
            // The browser and the buttons may only be touched on the UI thread, so the update is
            // queued to this window's dispatcher.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                browser.NavigateToString(Encoding.UTF8.GetString(ViewModel.DocumentBytes ?? new byte[0]));
                save.IsEnabled = print.IsEnabled = ViewModel.DocumentBytes != null;
            }));
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog { FileName = ViewModel.FileName, Filter = "HTML document|*.html;*.htm|All files|*.*" };
            if (dialog.ShowDialog(this) == true)
            {
                File.WriteAllBytes(dialog.FileName, ViewModel.DocumentBytes);
                ViewModel.OnSaveReportCompleted();
            }
        }

        private void OnPrintClick(object sender, RoutedEventArgs e)
        {
            // The browser's own print dialog.
            ((dynamic)browser.Document).execCommand("Print", true, null);
            ViewModel.OnPrintReportCompleted();
        }
    }
}
