/*
 * Code-behind for the address wizard: PasswordBox.Password cannot be data-bound, so its one
 * handler copies the box's text into the view model on every change.
 */
using System.Windows;
using System.Windows.Controls;
using CALVIVAN.Application.Models;

namespace CALVIVAN.Application
{
    /// <summary>
    /// The network addresses wizard (StartScanByIpViewModel): addresses, then credentials.
    /// </summary>
    public partial class StartScanByIpView : UserControl
    {
        public StartScanByIpView()
        {
            InitializeComponent();
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((StartScanByIpViewModel)DataContext).Password = ((PasswordBox)sender).Password;
        }
    }
}
