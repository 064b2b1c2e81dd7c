using System;
using System.ComponentModel;
using System.Windows;

namespace CALVIVAN.Application
{
    /// <summary>
    /// Asks for the e-mail address (CamCredentialViewModel) or opens the sign-in window through
    /// OnLicenseButtonClick. The main view model keeps one instance and hides it, so closing only hides it.
    /// </summary>
    public partial class CamCredentialsWindow : Window
    {
        public event EventHandler OnLicenseButtonClick;

        public CamCredentialsWindow()
        {
            InitializeComponent();
        }

        private void OnLicenseClick(object sender, RoutedEventArgs e)
        {
            OnLicenseButtonClick?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = true;
            Hide();
        }
    }
}
