using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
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

        /// <summary>
        /// Opens the link the view model gives at the moment of the click: a live scan gets its link
        /// after the page has loaded, and the view model announces no change of it.
        /// </summary>
        protected void OnLinkNavigate(object sender, RoutedEventArgs e)
        {
            var link = ((MainViewModel)DataContext).ValkyrieDetailsLink;
            if (!string.IsNullOrEmpty(link))
                Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
