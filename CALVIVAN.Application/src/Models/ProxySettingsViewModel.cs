using APTAT.Common.CompositionHelper;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using CALVIVAN.Application.Views;


namespace CALVIVAN.Application.Models
{
    /// <summary>
    /// Proxy Settings View Model
    /// </summary>
    public class ProxySettingsViewModel : IProxySettingsViewModel
    {
        #region properties

        /// <summary>
        /// Get or Set the Proxy Login
        /// </summary>
        public string ProxyLogin
        {
            get;
            set;
        }

        /// <summary>
        /// Get or Set the Proxy Password
        /// </summary>
        public string ProxyPassword
        {
            get;
            set;
        }


        /// <summary>
        /// Gets proxy credentials
        /// </summary>
        /// <returns>Network Credential</returns>
        public NetworkCredential GetProxyCredentials()
        {
            bool retry = false;
            // The dialog is created on the UI thread, so this method can be called from a worker
            // thread and blocks until the dialog closes.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var win = new SettingsWindow();
                win.Owner = System.Windows.Application.Current.MainWindow;
                win.DataContext = this;
                win.ShowProxyCredentials = true;
                win.Header = "Proxy Credentials";
                // Closing without confirming returns null; otherwise the login and password bound
                // from the dialog are used.
                retry = win.ShowDialog().GetValueOrDefault();
            });
            if (!retry)
                return null;

            return new NetworkCredential(ProxyLogin, ProxyPassword);
        }

        #endregion
    }
}
