using System.ComponentModel;
using System.Windows;
using CALVIVAN.Application.Models;

namespace CALVIVAN.Application.Views
{
    /// <summary>
    /// Sign-in by account or licence key (ValkyrieRegistrationModel). The main view model keeps one
    /// instance and hides it, so closing only hides it.
    /// </summary>
    public partial class LoginLicenseWindow : Window
    {
        public LoginLicenseWindow()
        {
            InitializeComponent();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The model treats empty strings as "not entered"; starting from null its setters
            // would clear the first thing typed.
            if (e.NewValue is ValkyrieRegistrationModel model && model.LicenseId == null)
                model.LicenseId = string.Empty;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = true;
            Hide();
        }
    }
}
