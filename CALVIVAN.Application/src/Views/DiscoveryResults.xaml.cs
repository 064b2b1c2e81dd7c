using System.Windows;
using System.Windows.Controls;
using CALVIVAN.Application.Models;

namespace CALVIVAN.Application.Views
{
    /// <summary>
    /// The targets found by the automatic discovery (MainViewModel.DiscoveryResults).
    /// </summary>
    public partial class DiscoveryResults : Page
    {
        public DiscoveryResults()
        {
            InitializeComponent();
            // A page in a frame does not inherit the window's DataContext.
            DataContext = System.Windows.Application.Current.MainWindow.DataContext;
        }

        /// <summary>
        /// "Select all" (also set by the view model when the discovery ends) checks or clears every target.
        /// </summary>
        private void OnSelectAllChanged(object sender, RoutedEventArgs e)
        {
            var viewModel = (MainViewModel)DataContext;
            var value = ((CheckBox)sender).IsChecked;
            if (value == null || viewModel.DiscoveryResults == null)
                return;

            foreach (var target in viewModel.DiscoveryResults)
                target.IsSelected = value.Value;
            targets.Items.Refresh();
        }
    }
}
