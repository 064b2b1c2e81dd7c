using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using CALVIVAN.Application.Models;

namespace CALVIVAN.Application.Views.Scan
{
    /// <summary>
    /// Base of the two scan result pages: they show the view model of the main window's
    /// DataContextSwitcher (the previous scan when one is open).
    /// </summary>
    public class ScanResultsPage : Page
    {
        public ScanResultsPage()
        {
            DataContext = ((MainViewModel)System.Windows.Application.Current.MainWindow.DataContext).DataContextSwitcher;
        }

        protected void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var viewModel = (MainViewModel)DataContext;
            var item = e.NewValue as IThreatInfoItem;
            viewModel.SelectedItem = item;
            // SelectedItems refreshes SelectCommand, which enables the details button.
            viewModel.SelectedItems = item == null ? null : new List<IThreatInfoItem> { item };
        }

        protected void OnDetailsClick(object sender, RoutedEventArgs e)
        {
            ((MainWindow)System.Windows.Application.Current.MainWindow).ShowThreatDetails();
        }

        protected void OnLinkNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
