/*
 * Drives a sign-in dialog that accepts either a username and password or a licence id. The OK
 * command validates the fields, marks the model busy and starts one of two BackgroundWorkers: with
 * an empty licence id the login worker, which waits on LoginHelper.Login, otherwise the credential
 * worker, which checks the licence id. Each completion handler writes the outcome to LoginResult
 * on the main window's view model, sets ErrorMessage, raises OnRequestClose on success and clears
 * IsBusy. The property setters keep the two entry modes exclusive.
 */
using APTAT.COT.Login;

using System;
using System.ComponentModel;
using System.Windows;

using APTAT.Common.CompositionHelper;
using APTAT.Core;
using CALVIVAN.Application.Properties;
using CALVIVAN.Application.Views;
using CALVIVAN.Application.Models.ModelBase;
using System.Threading.Tasks;


namespace CALVIVAN.Application.Models
{
    [CreationPolicy(APTAT.Common.CompositionHelper.CreationPolicy.NonGlobal)]
    public class ValkyrieRegistrationModel : ViewModel
    {
        #region Variables

        private string _licenseId;
        private string _userName;
        private string _passwordBuffer;
        private string _errorMessage;

        #endregion

        #region Public Methods

        public event System.EventHandler OnRequestClose;

        /// <summary>
        /// Each execution calls Onclick; the command has no can-execute check, so repeated clicks
        /// all reach the workers.
        /// </summary>
        public Telerik.Windows.Controls.DelegateCommand OkCommand { get; private set; }

        public event System.EventHandler OnOkButtonClick;

        #endregion

        #region Construction

        private System.ComponentModel.BackgroundWorker _loginWorker = new BackgroundWorker();
        private System.ComponentModel.BackgroundWorker _CredWorker = new BackgroundWorker();
        private bool _LoginVisiblity = true;
        private bool _LicenseVisiblity = true;

        /// <summary>
        /// Wires each worker's work and completion handlers once per instance, so the same worker
        /// is restarted for later attempts.
        /// </summary>
        public ValkyrieRegistrationModel()
        {
            _loginWorker.DoWork += _loginWorker_DoWork;
            _loginWorker.RunWorkerCompleted += _loginWorker_Completed;

            _CredWorker.DoWork += CamCred_DoWork;
            _CredWorker.RunWorkerCompleted += CamCred_Completed;

            OkCommand = new Telerik.Windows.Controls.DelegateCommand(o =>
            {
                Onclick();
            });
        }

        #endregion

        #region Private Methods

        private void Onclick()
        {
            // Set before validation so that, if validation fails, LoginResult already reports
            // missing credentials; the workers overwrite it on a completed attempt.
            ParentViewModel.LoginResult = LoginResults.NoEmptyCredentials;

            if (ValidateModel())
            {
                // IsBusy is cleared again by the completion handlers.
                IsBusy = true;
                SecurityCamCredentials credentials = SecurityCamCredentials.SetCredentials(UserName, Password, LicenseId);
                // An empty or whitespace-only licence id selects account login; any other value
                // selects the licence check, which uses only the licence id.
                if (string.IsNullOrWhiteSpace(LicenseId))
                {
                    if (credentials.CanApplay)
                    {
                        _loginWorker.RunWorkerAsync(credentials);
                    }
                }
                else
                {
                    try
                    {
                        // RunWorkerAsync throws if the worker is still busy from an earlier click;
                        // that is reported as NoConnection through HandleLoginErrors.
                        _CredWorker.RunWorkerAsync(credentials);
                    }
                    catch (Exception x)
                    {
                        ParentViewModel.LoginResult = LoginResults.NoConnection;
                        HandleLoginErrors();
                    }
                }
            }         
        }

        /// <summary>
        /// Runs after CamCred_DoWork; e.Result holds its tuple of a success flag and a message. On
        /// failure the message from the check is shown as is, because HandleLoginErrors is not
        /// called on this path.
        /// </summary>
        private void CamCred_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            Tuple<bool, string> loginResultTask = (Tuple<bool, string>)e.Result;
            if (loginResultTask.Item1 == false)
             {
                 ParentViewModel.LoginResult = LoginResults.Fail;
                 ErrorMessage = loginResultTask.Item2;
             }
            else
            {
                ParentViewModel.LoginResult = LoginResults.SaveSecurityCamCredentials;
                OnRequestClose?.Invoke(this, e);
            }

            IsBusy = false;
        }

        private void _loginWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Reading e.Result rethrows a failure of the worker, and reading Result any failure
                // of the login task; the outer catch turns both into NoConnection.
                System.Threading.Tasks.Task<LoginResults> loginResultTask = (System.Threading.Tasks.Task<LoginResults>)e.Result;
                ParentViewModel.LoginResult = loginResultTask.Result;

                // TwoFactorAuthValidate means a code is needed: a modal PopUpWindow collects it,
                // then the result of checking that code replaces LoginResult, with any failure of
                // the check reported as NoConnection.
                if (ParentViewModel.LoginResult == LoginResults.TwoFactorAuthValidate)
                {
                    PopUpWindow win = new PopUpWindow();
                    win.Topmost = true;
                    win.ShowDialog();
                    string code = win.GetCode();
                    Task<LoginResults> loginResultTask2 = LoginHelper.CheckTwoFactorAuth(code);
                    win.Close();
                    win = null;
                    win = new PopUpWindow();
                    try
                    {
                        loginResultTask2.Wait();
                        ParentViewModel.LoginResult = loginResultTask2.Result;
                    }
                    catch (Exception ex2)
                    {
                        ParentViewModel.LoginResult = LoginResults.NoConnection;
                    }
                }
            }
            catch (Exception ex)
            {
                ParentViewModel.LoginResult = LoginResults.NoConnection;
            }

            // Runs for every outcome on this path, so ErrorMessage follows the final LoginResult;
            // SccessLogin leaves it as it was.
            HandleLoginErrors();

            // Only these two results close the dialog; all others keep it open with the message
            // set above.
            if (ParentViewModel.LoginResult == LoginResults.SccessLogin || ParentViewModel.LoginResult == LoginResults.SaveSecurityCamCredentials)
            {
                OnRequestClose?.Invoke(this, System.EventArgs.Empty);
            }

            IsBusy = false;
        }

        #region Properties

        /// <summary>
        /// Gets the main window's view model
        /// </summary>
        public CALVIVAN.Application.Models.ModelBase.IMainViewModel ParentViewModel
        {
            get
            {
                // Read fresh on each access from the main window's DataContext; the as-cast yields
                // null if that context is not an IMainViewModel.
                return System.Windows.Application.Current.MainWindow.DataContext as CALVIVAN.Application.Models.ModelBase.IMainViewModel;
            }
        }

        #endregion Properties
                  
        /// <summary>
        /// Runs on the worker thread. It copies the current LicenseId into the credentials and
        /// sends it, with the application name from settings and the entry assembly's version
        /// string, to LoginHelper.CheckCamLicenseID; the returned tuple becomes e.Result.
        /// </summary>
        private void CamCred_DoWork(object sender, DoWorkEventArgs e)
        {
            var credentials = (SecurityCamCredentials)e.Argument;
            credentials.LicenseID = LicenseId;
            string version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            Tuple<bool, string> taskLoginResults = LoginHelper.CheckCamLicenseID(credentials.LicenseID, Settings.Default.applicationName, version);
            e.Result = taskLoginResults;
        }
      
        /// <summary>
        /// Waiting here keeps the blocking call off the UI thread; if the login task fails, Wait
        /// throws, the worker records the error, and reading e.Result in _loginWorker_Completed
        /// rethrows it.
        /// </summary>
        private void _loginWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var credentials = (SecurityCamCredentials)e.Argument;
            Task<LoginResults> taskLoginResults = LoginHelper.Login(credentials);
            taskLoginResults.Wait();
            e.Result = taskLoginResults;
        }

        /// <summary>
        /// Maps LoginResult to the dialog's error text. SccessLogin leaves ErrorMessage untouched,
        /// and any value without a case, such as Fail or SaveSecurityCamCredentials, gets the
        /// generic message.
        /// </summary>
        private void HandleLoginErrors()
        {
            switch (ParentViewModel.LoginResult)
            {
                case LoginResults.SccessLogin:
                    break;
                case LoginResults.BadCredentials:
                    this.ErrorMessage = string.Format("Provided username or password is incorrect.");
                    break;
                case LoginResults.NoTwoFactorAuthProvided:
                    this.ErrorMessage = string.Format("Provided 2FA authentication code is not valid.");
                    break;
                case LoginResults.OneTimePasswordNotConfigured:
                    this.ErrorMessage = string.Format("One-Time Password verification is not configured for your account. Please visit Alveza to configure it.");
                    break;
                case LoginResults.NoEmptyCredentials:
                    this.ErrorMessage = string.Format("Please make sure you fill out all the mandatory fields.");
                    break;
                case LoginResults.AlreadyLoggedIn:
                    this.ErrorMessage = string.Format("You are already logged in. Please log out to log in under different credentials.");
                    break;
                case LoginResults.AccountIsNotActive:
                    this.ErrorMessage = string.Format("User not found. Please make sure you are entering the correct credentials.");
                    break;
                case LoginResults.NoConnection:
                    this.ErrorMessage = string.Format("Failed to sign in. Please check your network connection and try again.");                    
                    break;
                default:
                    this.ErrorMessage = string.Format("Something goes wrong");
                    break;
            }

        }

        protected override void RaisePropertyChanged(string name)
        {
            base.RaisePropertyChanged(name);
        }

        /// <summary>
        /// Determines whether login control buttons are visible
        /// </summary>
        public bool LoginVisiblity
        {
            get
            {
                return _LoginVisiblity;
            }
            set
            {
                _LoginVisiblity = value;
                RaisePropertyChanged("LoginVisiblity");
            }
        }

        /// <summary>
        /// Determines whether license control buttons are visible
        /// </summary>
        public bool LicenseVisiblity
        {
            get
            {
                return _LicenseVisiblity;
            }
            set
            {
                _LicenseVisiblity = value;
                RaisePropertyChanged("LicenseVisiblity");
            }
        }


        /// <summary>
        /// Called when an account field is edited. A null key also differs from string.Empty, so it
        /// is set to empty, which runs the LicenseId setter and shows the login controls.
        /// </summary>
        private void SetLicenseText()
        {
            if (LicenseId != string.Empty)
            {
                LicenseId = string.Empty;
            }
        }


        public string LicenseId
        {
            get
            {
                return _licenseId;
            }

            // Setting a licence key clears the username and password (clearing the key keeps them),
            // and the account controls are shown only while the key is empty.
            set
            {
                if (!string.IsNullOrEmpty(value) && UserName != string.Empty)
                {
                    UserName = string.Empty;
                }

                if (!string.IsNullOrEmpty(value) && PasswordBuffer != string.Empty)
                {
                    PasswordBuffer = string.Empty;
                }

                // A null value is not string.Empty, so it hides the login controls while clearing
                // nothing.
                if (value == string.Empty)
                {
                    LoginVisiblity = true;
                }
                else
                {
                    LoginVisiblity = false;
                }

                // Stored only after the clearing steps: clearing UserName runs SetLicenseText,
                // which would reset a key already stored here back to empty.
                _licenseId = value;

                RaisePropertyChanged("LicenseId");
                // Each edit clears any earlier error text.
                ErrorMessage = null;
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
                SetLicenseText();

                RaisePropertyChanged("UserName");
                ErrorMessage = null;
            }
        }

        /// <summary>
        /// Holds the real password; PasswordBuffer's setter rebuilds it, and it raises no change
        /// notification.
        /// </summary>
        public string Password { get; set; }

        public string PasswordBuffer
        {
            get
            {
                return _passwordBuffer;
            }
            // The bound text is shown masked; the asterisks left keep as many characters of
            // Password, and typed non-asterisk characters are appended to them.
            set
            {
                _passwordBuffer = value;
                SetLicenseText();
                // An emptied box resets Password to null, which ValidatePassword then rejects
                // unless a licence id is set.
                if (System.String.IsNullOrEmpty(_passwordBuffer))
                    Password = null;
                else
                {
                    // For example, if Password is "ab" and the box holds "**c", Password becomes
                    // "abc" and the box shows "***"; "c" typed over the selected "**" gives "c".
                    Password = Password?.Substring(0, Math.Min(Password.Length, _passwordBuffer.Length - _passwordBuffer.Replace("*", "").Length));
                    for (int i = 0; i < _passwordBuffer.Length; i++)
                        if (_passwordBuffer[i] != '*')
                        {
                            if (System.String.IsNullOrEmpty(Password))
                                Password = System.String.Empty;
                            Password += _passwordBuffer[i].ToString();
                        }
                    if (Password.Length > _passwordBuffer.Length)
                        Password = Password.Substring(0, _passwordBuffer.Length);
                    _passwordBuffer = System.String.Empty;
                    for (int i = 0; i < Password.Length; i++)
                        _passwordBuffer += @"*";
                }

                RaisePropertyChanged("PasswordBuffer");
                ErrorMessage = null;
            }
        }

       
        /// <summary>
        /// Setting it, even to the same value, raises a change notification so the dialog's error
        /// text updates.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }

        #endregion

        #region Validation

        #region properties

        /// <summary>
        /// Returns the error text for one property name, or null when that property is valid or the
        /// name is not one of the three checked.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                if (columnName == "UserName")
                {
                    if (!ValidateUserName())
                        result = "User Name is required.";
                }

                if (columnName == "Password")
                {
                    if (!ValidatePassword())
                        result = "Password is required.";
                }

                if (columnName == "LicenseId")
                {
                    if (!ValidateLicenseId())
                        result = "Given license id is invalid.";
                }
                return result;
            }
        }
       
        /// <summary>
        /// UserName and Password are required only while no licence id is entered.
        /// </summary>
        private bool ValidateUserName()
        {
            if (!String.IsNullOrEmpty(LicenseId))
                return true;
            return !String.IsNullOrEmpty(UserName);
        }
       
        private bool ValidatePassword()
        {
            if (!string.IsNullOrEmpty(LicenseId))
                return true;
            return !String.IsNullOrEmpty(Password);
        }
       
        /// <summary>
        /// Passes when both account fields are filled; otherwise the key must be non-empty and
        /// exactly 36 characters, so a 35-character key fails.
        /// </summary>
        private bool ValidateLicenseId()
        {
            if (!String.IsNullOrEmpty(UserName) && !String.IsNullOrEmpty(Password))
                return true;

            return !String.IsNullOrEmpty(LicenseId) && LicenseId.Length == 36;
        }

        public bool ValidateModel()
        {
            // The first message found, checking UserName, Password then LicenseId, is shown; with
            // every field empty, UserName fails first and "User Name is required." appears.
            // Returns true only when all three checks pass.
            ErrorMessage = this[nameof(UserName)] ?? this[nameof(Password)] ?? this[nameof(LicenseId)];

            return ErrorMessage == null;
        }

        #endregion

        #endregion
    }
}
