/*
 * Code-behind for one credentials dialog that serves two purposes. The caller sets the write-only
 * Show properties to choose which sections are visible, and sets Header, which becomes both the
 * window title and the header text. The password box feeds whichever view model is the
 * DataContext. OK closes the dialog with a true result unless the scan credentials fail Apply.
 */
using System.Windows;
using System.Windows.Controls;
using CALVIVAN.Application.Models;

namespace CALVIVAN.Application.Views
{
    /// <summary>
    /// Asks for credentials: the scan credentials and scan mode (StartScanCredentialsViewModel) or the
    /// proxy credentials (ProxySettingsViewModel). OK sets DialogResult to true.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }

        public string Header
        {
            set { Title = header.Text = value; }
        }

        public bool ShowCredentials
        {
            set { credentials.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool ShowScanModes
        {
            set { scanModes.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool ShowProxyCredentials
        {
            set { proxyCredentials.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var password = ((PasswordBox)sender).Password;
            // With any other DataContext type, the typed password is ignored.
            if (DataContext is StartScanCredentialsViewModel scanCredentials)
                scanCredentials.Password = password;
            else if (DataContext is ProxySettingsViewModel proxy)
                proxy.ProxyPassword = password;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // When Apply returns false the dialog stays open; proxy settings close without such a
            // check.
            if (DataContext is StartScanCredentialsViewModel scanCredentials && !scanCredentials.Apply())
                return;

            DialogResult = true;
        }
    }
}
