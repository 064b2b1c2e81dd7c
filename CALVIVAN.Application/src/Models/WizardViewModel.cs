/*
 * Base view model for a multi-step wizard. SetSteps supplies the step names before the view loads.
 * On load, the first non-null name becomes the entry step. ChangeStepCommand takes a target index
 * and passes the move through the OnStepChanging hook. A target past the last step completes the
 * wizard, one below the entry step cancels it, and any other moves there and refreshes the Back,
 * Next and Finish flags. The credential properties rely on the main window's view model: when it
 * reports a current domain name, current credentials are forced.
 */
using System;
using Telerik.Windows.Controls;
using CALVIVAN.Application.Models.ModelBase;

namespace CALVIVAN.Application.Models
{
    public class WizardViewModel : ViewModel, IWizardStepViewModel
    {
        /// <summary>
        /// May contain null entries, and leading ones are skipped on load. It must be set before
        /// the view loads.
        /// </summary>
        protected string[] _steps;

        private bool _isNextEnabled;
        private bool _isBackEnabled;
        private bool _isFinishEnabled;
        private bool _isCancelEnabled;
        private int _currentStepIndex;
        /// <summary>
        /// Lowest step index the wizard can stay on. A move to any lower index cancels the wizard.
        /// </summary>
        protected int _entryIndex;
        private string _currentStep;

        private bool _useCurrentCredentials;
        private bool _useCurrentDomainForDeploy;

        private string _login;
        private string _password;

        public event EventHandler Completed;
        public event EventHandler Cancelled;

        public DelegateCommand ChangeStepCommand { get; private set; }

        /// <summary>
        /// Looked up on every read. It is null when the main window's DataContext is not an
        /// IMainViewModel.
        /// </summary>
        public IMainViewModel ParentViewModel => System.Windows.Application.Current.MainWindow.DataContext as IMainViewModel;

        /// <summary>
        /// Null entries count too, so completion happens at the full array length.
        /// </summary>
        public int StepsCount
        {
            get { return _steps.Length; }
        }

        public string CurrentStep
        {
            get { return _currentStep; }
            private set
            {
                _currentStep = value;
                RaisePropertyChanged("CurrentStep");
            }
        }

        public int CurrentStepIndex
        {
            get { return _currentStepIndex; }
            private set
            {
                _currentStepIndex = value;
                RaisePropertyChanged("CurrentStepIndex");
            }     
        }

        public bool IsNextEnabled
        {
            get { return _isNextEnabled; }
            protected set
            {
                _isNextEnabled = value;
                RaisePropertyChanged("IsNextEnabled");
            }
        }

        public bool IsBackEnabled
        {
            get { return _isBackEnabled; }
            protected set
            {
                _isBackEnabled = value;
                RaisePropertyChanged("IsBackEnabled");
            }
        }

        public bool IsFinishEnabled
        {
            get { return _isFinishEnabled; }
            protected set
            {
                _isFinishEnabled = value;
                RaisePropertyChanged("IsFinishEnabled");
            }
        }

        public bool IsCancelEnabled
        {
            get { return _isCancelEnabled; }
            protected set
            {
                _isCancelEnabled = value;
                RaisePropertyChanged("IsCancelEnabled");
            }
        }

        public virtual string NextName
        {
            get { return "Next"; }
        }

        public virtual WizardStepEnum Step
        {
            get { return WizardStepEnum.None; }
        }

        public void SetSteps(params string[] steps)
        {
            // The array reference is kept, not copied, so later changes to a passed array change
            // the steps.
            _steps = steps;
        }

        public WizardViewModel()
        {
            ChangeStepCommand = new DelegateCommand(InvokeChangeStep);
            
            // Cancel is enabled from the start. UpdateState sets the other buttons once the view
            // loads.
            IsCancelEnabled = true;
        }

        protected override void InvokeViewLoaded(object arg)
        {
            base.InvokeViewLoaded(arg);

            // Starting at -1 makes the first increment land on 0. The loop then passes over null
            // names: for {null, "A", "B"} it stops at index 1 with "A". At least one name must be
            // non-null.
            CurrentStepIndex = -1;

            do
            {
                CurrentStepIndex++;
                CurrentStep = _steps[CurrentStepIndex];
            } while (CurrentStep == null);

            // Every load resets the entry point, so reloading the view restarts at the first
            // non-null step.
            _entryIndex = CurrentStepIndex;

            UpdateState();
        }

        private void InvokeChangeStep(object arg)
        {
            // The argument must be a ChangeStepCommandContext, because the cast and the Step read
            // do not allow any other value.
            var commandContext = (ChangeStepCommandContext)arg;

            // The move happens only if OnStepChanging invokes the delegate. CurrentStep is passed
            // while it still holds the step being left.
            OnStepChanging(() =>
            {
                // With three steps and entry 0, target 3 completes, target -1 cancels and target 2
                // moves. Completing and cancelling leave the index unchanged and do not call
                // RaiseCompleted.
                if (commandContext.Step >= StepsCount)
                {
                    // The OnCompleted hook runs before the Completed subscribers.
                    OnCompleted();

                    if (Completed != null)
                        Completed(this, EventArgs.Empty);
                }
                else if (commandContext.Step < _entryIndex)
                {
                    OnCancelled();

                    if (Cancelled != null)
                        Cancelled(this, EventArgs.Empty);
                }
                else
                {
                    CurrentStepIndex = commandContext.Step;
                    // Unlike loading, null names are not skipped here.
                    CurrentStep = _steps[CurrentStepIndex];

                    UpdateState();

                    OnStepChanged();

                    // Signalled only after a real move, once the flags and OnStepChanged have run.
                    commandContext.RaiseCompleted();
                }
            }, CurrentStep, commandContext);
        }

        /// <summary>
        /// Null when there is no parent view model.
        /// </summary>
        protected string CurrentDomainName => ParentViewModel?.CurrentDomainName;
        public bool HasCurrentDomainName => !string.IsNullOrEmpty(CurrentDomainName);

        #region Credentials

        public bool UseCurrentCredentials
        {
            // Reads true whenever a current domain name exists, whatever the field holds.
            get { return _useCurrentCredentials || HasCurrentDomainName; }
            set
            {
                // Ignored when the value is unchanged or a domain name exists. Otherwise it also
                // sets the deploy flag, and Login and Password are raised because their getters
                // depend on that flag.
                if (UseCurrentCredentials == value || HasCurrentDomainName)
                    return;

                _useCurrentCredentials = value;
                _useCurrentDomainForDeploy = value;

                RaisePropertyChanged("UseCurrentCredentials");
                RaisePropertyChanged("UseCurrentDomainForDeploy");
                RaisePropertyChanged("Login");
                RaisePropertyChanged("Password");
            }
        }

        public bool UseCurrentDomainForDeploy
        {
            get
            {
                return _useCurrentDomainForDeploy;
            }

            set
            {
                // There is no equality check, so each set calls OnCredentialsChanged and raises
                // all three properties.
                _useCurrentDomainForDeploy = value;

                OnCredentialsChanged();

                RaisePropertyChanged("UseCurrentDomainForDeploy");
                RaisePropertyChanged("Login");
                RaisePropertyChanged("Password");
            }
        }

        public string Login
        {
            // Null while the current domain is used. The stored value is kept and appears again
            // when the flag is cleared.
            get { return UseCurrentDomainForDeploy ? null : _login; }
            set
            {
                _login = value;

                OnCredentialsChanged();

                RaisePropertyChanged("Login");
            }
        }

        public string Password
        {
            get { return UseCurrentDomainForDeploy ? null : _password; }
            set
            {
                _password = value;

                OnCredentialsChanged();

                RaisePropertyChanged("Password");
            }
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Runs after Login, Password or UseCurrentDomainForDeploy is set, before their
        /// notifications are raised.
        /// </summary>
        protected virtual void OnCredentialsChanged()
        {
        }
        protected virtual void UpdateState()
        {
            // A wizard with exactly one step offers only Finish. The first shown step (after any
            // leading null steps) offers no Back.
            if (CurrentStepIndex == _entryIndex && CurrentStepIndex == _steps.Length - 1)
            {
                IsBackEnabled = false;
                IsNextEnabled = false;
                IsFinishEnabled = true;
            }
            else if (CurrentStepIndex == _entryIndex)
            {
                IsBackEnabled = false;
                IsNextEnabled = true;
                IsFinishEnabled = false;
            }
            else if (CurrentStepIndex == _steps.Length - 1)
            {
                // With steps {A, B, C} and entry 0, index 2 gets Back and Finish, and index 1
                // falls through to the last branch with Back and Next.
                IsBackEnabled = true;
                IsNextEnabled = false;
                IsFinishEnabled = true;
            }
            else
            {
                IsBackEnabled = true;
                IsNextEnabled = true;
                IsFinishEnabled = false;
            }
        }

        /// <summary>
        /// The default proceeds at once. An override that never calls success leaves the wizard on
        /// its current step.
        /// </summary>
        protected virtual void OnStepChanging(System.Action success, string previousStep, ChangeStepCommandContext context)
        {
            success();
        }

        /// <summary>
        /// Called after the index, step and button flags are updated, and before the context is
        /// signalled.
        /// </summary>
        protected virtual void OnStepChanged()
        {
        }

        protected virtual void OnCompleted()
        {
        }

        protected virtual void OnCancelled()
        {
        }

        #endregion
    }
}
