/*
 * Code-behind for the domain wizard. PasswordBox.Password cannot be data-bound, so two handlers
 * copy each box's text into the view model on every change: one for the directory account and one
 * for the scan account. Tree selection and check-box clicks go to WizardTree along with the view
 * model's commands.
 */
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
            // Computer entries are not expanded, and neither is a node whose data is not a
            // DirectoryItem; only domains and units go to ExpandCommand.
            if (((FrameworkElement)e.OriginalSource).DataContext is DirectoryItem item && item.Type != DirectoryItemType.Computer)
                WizardTree.Expand(ViewModel.ExpandCommand, e);
        }

        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            WizardTree.Check(ViewModel.CheckItemCommand, ViewModel.UncheckItemCommand, sender);
        }
    }
}
