using System.Windows;
using System.Windows.Controls;
using CALVIVAN.Application.Models;

namespace CALVIVAN.Application
{
    /// <summary>
    /// The Active Directory wizard (StartScanDomainViewModel): domain, targets, credentials.
    /// </summary>
    public partial class StartScanByDomainView : UserControl
    {
        public StartScanByDomainView()
        {
            InitializeComponent();
        }

        private StartScanDomainViewModel ViewModel => (StartScanDomainViewModel)DataContext;

        private void OnDirectoryPasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.ActiveDirectoryPassword = ((PasswordBox)sender).Password;
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Password = ((PasswordBox)sender).Password;
        }

        /// <summary>
        /// Selecting a domain or unit loads its entries and expands it.
        /// </summary>
        private void OnNodeSelected(object sender, RoutedEventArgs e)
        {
            var node = (TreeViewItem)e.OriginalSource;
            if (node.DataContext is DirectoryItem item && item.Type != DirectoryItemType.Computer)
                ViewModel.ExpandCommand.Execute(new ExpandCommandContext { DirectoryItem = item, TreeItem = node, Completed = c => node.IsExpanded = true });
        }

        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            var box = (CheckBox)sender;
            (box.IsChecked == true ? ViewModel.CheckItemCommand : ViewModel.UncheckItemCommand).Execute(box.DataContext);
        }
    }
}
