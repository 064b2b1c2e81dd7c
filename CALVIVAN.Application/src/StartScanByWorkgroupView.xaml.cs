/*
 * Code-behind for the workgroup wizard. Its password handler copies the box's text into the view
 * model, since PasswordBox.Password cannot be data-bound. Tree selection and check-box clicks go
 * to WizardTree with the view model's commands.
 */
using System.Windows;
using System.Windows.Controls;
using CALVIVAN.Application.Models;

namespace CALVIVAN.Application
{
    /// <summary>
    /// The workgroup wizard (StartScanWorkgroupViewModel): workgroup, targets, credentials.
    /// </summary>
    public partial class StartScanByWorkgroupView : UserControl
    {
        public StartScanByWorkgroupView()
        {
            InitializeComponent();
        }

        private StartScanWorkgroupViewModel ViewModel => (StartScanWorkgroupViewModel)DataContext;

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Password = ((PasswordBox)sender).Password;
        }

        /// <summary>
        /// Selecting a workgroup loads its computers and expands it.
        /// </summary>
        private void OnNodeSelected(object sender, RoutedEventArgs e)
        {
            // Any selected node goes to ExpandCommand; WizardTree marks it expanded only when the
            // command calls the context's Completed callback.
            WizardTree.Expand(ViewModel.ExpandCommand, e);
        }

        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            WizardTree.Check(ViewModel.CheckItemCommand, ViewModel.UncheckItemCommand, sender);
        }
    }
}
