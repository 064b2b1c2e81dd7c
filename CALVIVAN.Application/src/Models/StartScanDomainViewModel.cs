/*
 * Drives a three-step wizard for scanning an Active Directory domain: domain and credentials (or
 * the current domain), then directory targets, then port and deploy credentials. OnStepChanging
 * validates each forward move and calls the success callback only when the move may proceed. On
 * the domain step it loads the directory root and defers success to the root completion handler.
 * Each request carries an OperationContext tagged with this instance, so completion handlers
 * ignore results that belong to other view models. The handlers are attached on view load and
 * detached on unload.
 */
using System;
using System.Collections.Generic;
using APTAT.Common.CompositionHelper;
using APTAT.DeploymentCore.Directory;
using APTAT.DeploymentCore.Facade.Descent.Enums;
using Telerik.Windows.Controls;
using CALVIVAN.Application.Extensions;
using CALVIVAN.Application.Messages;
using CALVIVAN.Application.Models.ModelBase;
using CALVIVAN.Application.Services;
using System.Linq;
using SearchCriteria = APTAT.DeploymentCore.Facade.Descent.DataContracts.SearchCriteria;

namespace CALVIVAN.Application.Models
{
    [CreationPolicy(CreationPolicy.NonShared)]
    public class StartScanDomainViewModel : WizardViewModel
    {
        private ITargetsDiscoveryService _targetsDiscoveryService;
        private IStorageService _storage;

        public const string SelectDomain = "SelectDomain";
        public const string SelectTargets = "SelectTargets";
        public const string SelectPort = "SelectPort";

        /// <summary>
        /// Root items of the directory tree, replaced by OnGetDirectoryRootCompleted after a
        /// successful root load.
        /// </summary>
        private DirectoryItem[] _items;
        public DirectoryItem[] Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged("Items");
            }
        }

        /// <summary>
        /// Holds every item checked through CheckItemCommand. It only gates the targets step by its
        /// count; the items actually stored are read from the selection state of Items.
        /// </summary>
        readonly ICollection<object> _checkedItems;

        /// <summary>
        /// Filled from CurrentDomainName on view load when a current domain exists, and returned by
        /// CurrentDomainController while UseCurrentCredentials is true.
        /// </summary>
        private string _defaultDomainName;

        /// <summary>
        /// Name stored as the device source description. It reads the raw entered controller field
        /// rather than the DomainController property, so it keeps the typed value even while the
        /// current-domain option hides it.
        /// </summary>
        public string CurrentDomainController
        {
            get { return UseCurrentCredentials ? _defaultDomainName : _domainController; }
        }

        private string _domainController;
        public string DomainController
        {
            // Like ActiveDirectoryLogin and ActiveDirectoryPassword, this returns null while the
            // current domain is used, so the discovery service gets no explicit value; the setter
            // still keeps what was typed.
            get { return UseCurrentDomainForActiveDirectory ? null : _domainController; }
            set
            {
                // Any real change marks the credentials dirty, so the next forward move from the
                // domain step reloads the directory root.
                if (_domainController != value)
                    _domainCredentialsChanged = true;
                _domainController = value;
                RaisePropertyChanged("DomainController");
            }
        }

        private string _activeDirectoryLogin;
        public string ActiveDirectoryLogin
        {
            get { return UseCurrentDomainForActiveDirectory ? null : _activeDirectoryLogin; }
            set
            {
                if (_activeDirectoryLogin != value)
                    _domainCredentialsChanged = true;
                _activeDirectoryLogin = value;
                RaisePropertyChanged("ActiveDirectoryLogin");
            }
        }

        private string _activeDirectoryPassword;
        public string ActiveDirectoryPassword
        {
            get { return UseCurrentDomainForActiveDirectory ? null : _activeDirectoryPassword; }
            set
            {
                if (_activeDirectoryPassword != value)
                    _domainCredentialsChanged = true;
                _activeDirectoryPassword = value;
                RaisePropertyChanged("ActiveDirectoryPassword");
            }
        }

        private bool _useCurrentDomainForActiveDirectory;
        public bool UseCurrentDomainForActiveDirectory
        {
            get { return _useCurrentDomainForActiveDirectory; }
            set
            {
                // Switching the option also marks credentials dirty, and the three properties
                // below are re-announced because their getters depend on this flag.
                if (_useCurrentDomainForActiveDirectory != value)
                    _domainCredentialsChanged = true;
                _useCurrentDomainForActiveDirectory = value;
                RaisePropertyChanged("UseCurrentDomainForActiveDirectory");
                RaisePropertyChanged("DomainController");
                RaisePropertyChanged("ActiveDirectoryLogin");
                RaisePropertyChanged("ActiveDirectoryPassword");
            }
        }

        public override WizardStepEnum Step
        {
            get { return WizardStepEnum.Domain; }
        }

        public DelegateCommand ExpandCommand { get; private set; }
        public DelegateCommand CheckItemCommand { get; private set; }
        public DelegateCommand UncheckItemCommand { get; private set; }

        /// <summary>
        /// Starts true so the first forward move from the domain step always loads the root.
        /// </summary>
        private bool _domainCredentialsChanged = true;

        /// <summary>
        /// Makes sure the current-domain defaults are applied only on the first view load.
        /// </summary>
        private bool _useCurrentNameDetermined;

        /// <summary>
        /// Becomes true once deploy credentials change outside a locked section; from then on the
        /// targets step stops copying AD credentials into Login and Password.
        /// </summary>
        private bool _credentialsDetermined;
        /// <summary>
        /// Set around assignments made by this class, so that OnCredentialsChanged ignores changes
        /// made while it is raised.
        /// </summary>
        private bool _credentialsDeterminationLocked;

        public StartScanDomainViewModel(ITargetsDiscoveryService targetsDiscoveryService, IStorageService storage)
        {
            _targetsDiscoveryService = targetsDiscoveryService;
            _storage = storage;

            SetSteps(null, SelectDomain, SelectTargets, SelectPort);

            ExpandCommand = new DelegateCommand(InvokeExpand);
            CheckItemCommand = new DelegateCommand(InvokeCheckItem);
            UncheckItemCommand = new DelegateCommand(InvokeUncheckItem);

            _checkedItems = new System.Collections.ObjectModel.Collection<object>();
        }

        /// <summary>
        /// The argument must be an ExpandCommandContext, or the cast throws. Children are requested
        /// with the current credential values, and the context goes along as Arg so
        /// OnGetDirectoryItemsCompleted can complete the expand.
        /// </summary>
        private void InvokeExpand(object arg)
        {
            ExpandCommandContext commandContext = (ExpandCommandContext)arg;
            _targetsDiscoveryService.GetDirectoryItems(DomainController,
                                                       ActiveDirectoryLogin,
                                                       ActiveDirectoryPassword,
                                                       (DirectoryItem) commandContext.DirectoryItem,
                                                       new OperationContext { UserState = this, Arg = commandContext});
        }

        private void InvokeCheckItem(object arg)
        {
            // A Collection keeps duplicates, so an item checked twice needs two unchecks before it
            // leaves the collection.
            _checkedItems.Add(arg);
            var selecteble = arg as ISelectableItem;
            if (selecteble != null)
            {
                selecteble.IsSelected = true;
            }
            // Clears a previous "select at least one item" message once something is checked.
            Error = null;
        }

        private void InvokeUncheckItem(object arg)
        {
            _checkedItems.Remove(arg);

            var selecteble = arg as ISelectableItem;
            if (selecteble != null)
            {
                selecteble.IsSelected = false;
            }
        }

        /// <summary>
        /// Each forward branch either sets Error and returns without calling success, or calls
        /// success now or later from a completion handler. Backward and other moves fall through to
        /// the base handling.
        /// </summary>
        protected override void OnStepChanging(Action success, string previousStep, ChangeStepCommandContext context)
        {
            if (previousStep == SelectDomain && context.IsForward(CurrentStepIndex))
            {
                // The getters already return null while the current domain is used, so each check
                // also tests the flag. Checks run in order, and only the first missing field is
                // reported.
                if (String.IsNullOrEmpty(DomainController) && !UseCurrentDomainForActiveDirectory)
                {
                    Error = "Please specify Domain Name";
                    return;
                }

                if (String.IsNullOrEmpty(ActiveDirectoryLogin) && !UseCurrentDomainForActiveDirectory)
                {
                    Error = "Please specify Domain Administrator";
                    return;
                }

                if (String.IsNullOrEmpty(ActiveDirectoryPassword) && !UseCurrentDomainForActiveDirectory)
                {
                    Error = "Please specify Password";
                    return;
                }

                // A new root load happens only after the domain or credentials changed. Checked
                // items are dropped because they belonged to the old tree, and success is handed
                // to OnGetDirectoryRootCompleted through the context.
                if (_domainCredentialsChanged)
                {
                    IsBusy = true;
                    _checkedItems.Clear();
                    _targetsDiscoveryService.GetDirectoryRoot(DomainController,
                                                              ActiveDirectoryLogin,
                                                              ActiveDirectoryPassword,
                                                              new OperationContext { UserState = this, Success = success });
                    // The flag is cleared as soon as the request is sent; the completion handler
                    // sets it back on failure, so a retry reloads the root.
                    _domainCredentialsChanged = false;
                }
                else
                    success();
            }
            else if (previousStep == SelectTargets && context.IsForward(CurrentStepIndex))
            {
                if (_checkedItems == null || _checkedItems.Count == 0)
                {
                    Error = "Please select at least one item";
                    return;
                }
                else
                {
                    // Stored targets are taken from the tree's selection through
                    // GetSelectedItemsWithItemsPriority, keeping only DirectoryItem instances. If
                    // none remain, the checked list is reset so the count gate fails again.
                    DirectoryItem[] selectedDirectoryItems = Items.GetSelectedItemsWithItemsPriority().OfType<DirectoryItem>().ToArray();
                    if(selectedDirectoryItems.Length == 0)
                    {
                        Error = "Please select at least one item";
                        _checkedItems.Clear();
                        return;
                    }
                    // Runs before the description is stored, because it sets
                    // UseCurrentCredentials, which decides what CurrentDomainController returns.
                    bool isCurrentCredentials = CheckIfCanUseCurrentCredentials(selectedDirectoryItems);
                    _storage.SetValue("CheckedDirectoryItems", selectedDirectoryItems);
                    _storage.SetValue("DevicesSourceDescription", new DevicesSourceDescription { Type = ETargetsDiscovererType.Domain, Description = CurrentDomainController});

                    // AD credentials are copied into the deploy credentials only until the user
                    // has changed those. With explicit AD credentials, deploy-as-current is turned
                    // off unless only the local computer is selected. With the current domain it
                    // is turned on; the local-computer case already turned it on in
                    // CheckIfCanUseCurrentCredentials.
                    if(!_credentialsDetermined)
                    {
                        _credentialsDeterminationLocked = true;
                        if(!UseCurrentDomainForActiveDirectory)
                        {
                            if (!isCurrentCredentials) UseCurrentDomainForDeploy = false;
                            Login = ActiveDirectoryLogin;
                            Password = ActiveDirectoryPassword;
                        }
                        else if (!isCurrentCredentials) UseCurrentDomainForDeploy = true;

                        _credentialsDeterminationLocked = false;
                    }

                    success();
                }
            }
            else if (previousStep == SelectPort && context.IsForward(CurrentStepIndex))
            {
                // Deploy credentials go to the parent. Validation is skipped when the current
                // domain is used for deploy, and its message becomes Error when it fails; with no
                // parent the move simply proceeds.
                IMainViewModel parent = ParentViewModel;
                if (parent != null)
                {
                    parent.Login = Login;
                    parent.Password = Password;
                    string errorMessage;
                    if (UseCurrentDomainForDeploy || parent.ValidateCredentials(out errorMessage))
                    {
                        success();
                    }
                    else
                        Error = errorMessage;
                }
                else
                {
                    success();
                }
            }
            else
            {
                // Moving back clears any error before the base handling runs.
                if (context.IsBackward(CurrentStepIndex))
                {
                    Error = null;
                }

                base.OnStepChanging(success, previousStep, context);
            }
        }

        /// <summary>
        /// Only credential changes made outside a locked section count as the user's own choice.
        /// </summary>
        protected override void OnCredentialsChanged()
        {
            if(!_credentialsDeterminationLocked)
                _credentialsDetermined = true;
        }

        /// <summary>
        /// Example: a single selected item that is the local computer gives true, which turns on
        /// both UseCurrentCredentials and UseCurrentDomainForDeploy. Any other selection sets
        /// UseCurrentCredentials to false and leaves the deploy option as it was.
        /// </summary>
        private bool CheckIfCanUseCurrentCredentials(DirectoryItem[] selectedItems)
        {
            bool canUseCurrentCredentials = IsOnlyLocalComputer(selectedItems);
            UseCurrentCredentials = canUseCurrentCredentials;

            if(canUseCurrentCredentials)
            {
                _credentialsDeterminationLocked = true;
                UseCurrentDomainForDeploy = true;
                _credentialsDeterminationLocked = false;
            }
            return canUseCurrentCredentials;
        }

        /// <summary>
        /// True only for one item that is a computer marked as the local computer; two or more
        /// items return false at once. An empty array returns true because the loop never runs.
        /// </summary>
        private bool IsOnlyLocalComputer(DirectoryItem[] selectedItems)
        {
            if (selectedItems.Length > 1)
                return false;

            foreach (var selectedItem in selectedItems)
            {
                if(selectedItem.Type != DirectoryItemType.Computer || !selectedItem.IsLocalComputer)
                    return false;
            }
            return true;
        }

        protected override void OnStepChanged()
        {
            
        }

        /// <summary>
        /// Credential assignments here happen while the lock is raised, so they are not taken as
        /// user choices.
        /// </summary>
        protected override void InvokeViewLoaded(object arg)
        {
            base.InvokeViewLoaded(arg);
            _credentialsDeterminationLocked = true;
            if(!_useCurrentNameDetermined)
            {
                // On the first load, both current-domain options follow HasCurrentDomainName.
                // Setting the AD option to a new value also marks the domain credentials dirty.
                UseCurrentDomainForDeploy = UseCurrentDomainForActiveDirectory = HasCurrentDomainName;
                RaisePropertyChanged("UseCurrentCredentials");

                _useCurrentNameDetermined = true;
            }

            if(HasCurrentDomainName)
                _defaultDomainName = CurrentDomainName;

            // Passwords are cleared on every load; the AD password setter marks credentials dirty
            // only if a password was set before.
            ActiveDirectoryPassword = null;
            Password = null;
            _credentialsDeterminationLocked = false;
            // Completion handlers are attached for the time the view is loaded and removed again
            // in InvokeViewUnloaded.
            _targetsDiscoveryService.GetDirectoryItemsCompleted += OnGetDirectoryItemsCompleted;
            _targetsDiscoveryService.GetDirectoryRootCompleted += OnGetDirectoryRootCompleted;
        }

        protected override void InvokeViewUnloaded(object arg)
        {
            base.InvokeViewUnloaded(arg);
            _targetsDiscoveryService.GetDirectoryItemsCompleted -= OnGetDirectoryItemsCompleted;
            _targetsDiscoveryService.GetDirectoryRootCompleted -= OnGetDirectoryRootCompleted;

            if (arg != null)//allow manual exit
                _checkedItems.Clear();
        }

        /// <summary>
        /// Results tagged for another instance are ignored. On success, only the first root item's
        /// name is rewritten, for example "DC=corp,DC=local" becomes "corp,local" and then
        /// "corp.local", and the deferred step move resumes through context.Success. On failure,
        /// the message is shown and credentials are marked dirty so the next attempt reloads.
        /// </summary>
        private void OnGetDirectoryRootCompleted(object sender, GetDirectoryItemsEventArgs e)
        {
            OperationContext context = (OperationContext)e.UserState;
            if (context.UserState != this)
                return;

            IsBusy = false;
            if (e.Exception == null)
            {
                // An empty or null result keeps the previous Items, yet the step move still
                // proceeds.
                if (e.Items != null && e.Items.Length != 0)
                {
                    e.Items[0].Name = e.Items[0].Name.Replace("DC=", "").Replace(",", ".");
                    Items = e.Items;
                }
                Error = null;

                context.Success();
            }
            else
            {
                Error = e.Exception.Message;
                _domainCredentialsChanged = true;
            }
        }

        /// <summary>
        /// Fills the expanded node with its children sorted by name. On failure, the node gets an
        /// empty collection and the error is shown. In both cases the expand context, when Arg
        /// holds one, is completed so the node stops waiting.
        /// </summary>
        private void OnGetDirectoryItemsCompleted(object sender, GetDirectoryItemsEventArgs e)
        {
            OperationContext context = (OperationContext)e.UserState;
            if (context.UserState != this)
                return;

            if (e.Exception == null)
            {
                e.Parent.Items = new System.Collections.ObjectModel.ObservableCollection<DirectoryItem>(from o in e.Items
                                                                                                               orderby o.Name
                                                                                                               select o);
            }
            else
            {
                e.Parent.Items = new System.Collections.ObjectModel.ObservableCollection<DirectoryItem>();
                Error = e.Exception.Message;
            }
            ExpandCommandContext directoryContext = context.Arg as ExpandCommandContext;
            if(directoryContext != null)
            {
                directoryContext.RaiseCompleted();
            }
        }
    }
}
