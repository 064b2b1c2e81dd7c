using System.Collections.Generic;
using System.Linq;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets;
using CALVIVAN.Application.Models.ModelBase;

namespace CALVIVAN.Application.Models
{
    /// <summary>
    /// Credentials for scanning the selected discovery results (the settings window).
    /// </summary>
    public class StartScanCredentialsViewModel : ViewModel
    {
        private bool _useCurrentCredentials;

        public string Login { get; set; }

        public string Password { get; set; }

        public bool UseCurrentCredentials
        {
            get => _useCurrentCredentials;
            set
            {
                _useCurrentCredentials = value;
                RaisePropertyChanged(nameof(UseCurrentCredentials));
                Error = null;
            }
        }

        public IMainViewModel ParentViewModel => System.Windows.Application.Current.MainWindow.DataContext as IMainViewModel;

        /// <summary>
        /// The account of the running user suffices when every target is this computer.
        /// </summary>
        public void CheckIfCanUseCurrentCredentials(IEnumerable<DeploymentTarget> targets)
        {
            var list = targets.ToList();
            UseCurrentCredentials = list.Count > 0 && list.All(t => t.IsLocalComputer);
        }

        /// <summary>
        /// On OK: writes the credentials to the main view model, as the wizards' SelectPort step does.
        /// Returns false, with Error set, when they are incomplete.
        /// </summary>
        public bool Apply()
        {
            IMainViewModel parent = ParentViewModel;
            if (parent == null)
                return true;

            parent.Login = UseCurrentCredentials ? null : Login;
            parent.Password = UseCurrentCredentials ? null : Password;
            string errorMessage;
            if (UseCurrentCredentials || parent.ValidateCredentials(out errorMessage))
                return true;

            Error = errorMessage;
            return false;
        }
    }
}
