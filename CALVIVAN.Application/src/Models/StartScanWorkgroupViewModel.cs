/*
 * Drives a three-step wizard for scanning workgroups: name a workgroup or enumerate all of them,
 * then pick targets, then pick a port and deploy credentials. OnStepChanging validates each
 * forward move. On the first step it either awaits an enumeration of workgroups or requests one
 * named workgroup, whose completion event resumes the move. Expanding a workgroup node loads its
 * members only while its child list is empty. OnGetWorkgroupCompleted fills either Items or the
 * expanded node, and uses the OperationContext UserState to ignore results meant for other
 * instances.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using APTAT.Common;
using APTAT.Common.CompositionHelper;
using APTAT.DeploymentCore.Directory;
using Telerik.Windows.Controls;
using CALVIVAN.Application.Extensions;
using CALVIVAN.Application.Messages;
using CALVIVAN.Application.Services;
using CALVIVAN.Application.Models.ModelBase;

namespace CALVIVAN.Application.Models
{
    [CreationPolicy(CreationPolicy.NonShared)]
    public class StartScanWorkgroupViewModel : WizardViewModel
    {
        public const string SelectWorkgroup = "SelectWorkgroup";
        public const string SelectTargets = "SelectTargets";
        public const string SelectPort = "SelectPort";

        private ITargetsDiscoveryService _targetsDiscoveryService;
        private IStorageService _storage;

        readonly ICollection<object> _checkedItems;

        /// <summary>
        /// Makes sure the first-load defaults and the current workgroup name are applied only once.
        /// </summary>
        private bool _useCurrentNameDetermined;
        /// <summary>
        /// Starts true, and is set true again on every view load, so the first forward move after
        /// loading always reloads the workgroups.
        /// </summary>
        private bool _workgroupCredentialsChanged = true;
        /// <summary>
        /// Starts true, so WorkgroupName reads as null until enumeration is turned off.
        /// </summary>
        private bool _enumerateWorkgroups = true;

        private System.Collections.ObjectModel.ObservableCollection<DirectoryItem> _items;

        public System.Collections.ObjectModel.ObservableCollection<DirectoryItem> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged("Items");
            }
        }

        public override WizardStepEnum Step
        {
            get { return WizardStepEnum.Workgroup; }
        }

        public DelegateCommand ExpandCommand { get; private set; }
        public DelegateCommand CheckItemCommand { get; private set; }
        public DelegateCommand UncheckItemCommand { get; private set; }
        private string _workgroupName;
        public string WorkgroupName
        {
            // Returns null while all workgroups are enumerated, so the validation and the named
            // request see no name.
            get { return EnumerateWorkgroups ? null : _workgroupName; }
            set
            {
                if (_workgroupName != value)
                    _workgroupCredentialsChanged = true;
                _workgroupName = value;
                RaisePropertyChanged("WorkgroupName");
            }
        }

        public bool EnumerateWorkgroups
        {
            get { return _enumerateWorkgroups; }
            // WorkgroupName is re-announced because its getter depends on this flag.
            set
            {
                if (_enumerateWorkgroups != value)
                    _workgroupCredentialsChanged = true;

                _enumerateWorkgroups = value;
                RaisePropertyChanged("EnumerateWorkgroups");
                RaisePropertyChanged("WorkgroupName");
            }
        }

        public StartScanWorkgroupViewModel(ITargetsDiscoveryService targetsDiscoveryService, IStorageService storage)
        {
            _targetsDiscoveryService = targetsDiscoveryService;
            _storage = storage;

            SetSteps(null, SelectWorkgroup, SelectTargets, SelectPort);

            ExpandCommand = new DelegateCommand(InvokeExpand);
            CheckItemCommand = new DelegateCommand(InvokeCheckItem);
            UncheckItemCommand = new DelegateCommand(InvokeUncheckItem);

            _checkedItems = new System.Collections.ObjectModel.Collection<object>();
        }

        /// <summary>
        /// The argument must be an ExpandCommandContext. Members are requested only for a node
        /// whose Items collection exists and is empty; a loaded node, a null node or one with null
        /// Items completes at once. A successful load completes through Success, and a failed one
        /// completes through Arg in OnGetWorkgroupCompleted.
        /// </summary>
        private void InvokeExpand(object arg)
        {
            ExpandCommandContext commandContext = (ExpandCommandContext)arg;

            DirectoryItem directoryModel = (DirectoryItem)commandContext.DirectoryItem;
            
            if (directoryModel != null &&
                directoryModel.Items != null &&
                !directoryModel.Items.Any())
                _targetsDiscoveryService.GetWorkgroup(directoryModel.Name,
                                                      directoryModel,
                                                      new OperationContext
                                                              {
                                                                  UserState = this, 
                                                                  Arg = commandContext,
                                                                  Success = () => commandContext.RaiseCompleted()
                                                              });
            else
                commandContext.RaiseCompleted();
        }

        private void InvokeCheckItem(object arg)
        {
            // Duplicates are kept, so an item checked twice needs two unchecks before it leaves
            // the collection.
            _checkedItems.Add(arg);
            var selecteble = arg as ISelectableItem;
            if (selecteble != null)
            {
                selecteble.IsSelected = true;
            }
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
        /// On the first load, deploy uses the current domain when one exists, and WorkgroupName is
        /// prefilled with the current workgroup. Every load then clears Password.
        /// </summary>
        protected override void InvokeViewLoaded(object arg)
        {
            base.InvokeViewLoaded(arg);

            if (!_useCurrentNameDetermined)
            {
                UseCurrentDomainForDeploy = HasCurrentDomainName;
                RaisePropertyChanged("UseCurrentCredentials");

                _useCurrentNameDetermined = true;

                GetCurrentWorkgroupName();
            }

            Password = null;

            _workgroupCredentialsChanged = true;
            // Detaching before attaching keeps one subscription even if the view loads twice
            // without unloading in between.
            _targetsDiscoveryService.GetWorkgroupCompleted -= OnGetWorkgroupCompleted;
            _targetsDiscoveryService.GetWorkgroupCompleted += OnGetWorkgroupCompleted;
        }

        protected override void InvokeViewUnloaded(object arg)
        {
            base.InvokeViewUnloaded(arg);
            _targetsDiscoveryService.GetWorkgroupCompleted -= OnGetWorkgroupCompleted;
            if (arg != null)//allow manual exit
                _checkedItems.Clear();
        }

        /// <summary>
        /// Returns null when the service reports an exception, so the caller treats a reported
        /// failure like an empty result; exceptions thrown by the task are left to TryAction.
        /// </summary>
        private async Task<GetDirectoryItemsEventArgs> GetWorkgroups()
        {
            GetDirectoryItemsEventArgs result = await _targetsDiscoveryService.GetWorkgroups(this);
            if (result.Exception != null)
            {
                return null;
            }

            return result;
        }

        private void GetCurrentWorkgroupName()
        {
            WorkgroupName = _targetsDiscoveryService.GetCurrentWorkgroupName();
        }

        /// <summary>
        /// Because this is async void, the enumeration branch returns to the caller at its first
        /// await, and the step move finishes later, when the base handler runs.
        /// </summary>
        protected override async void OnStepChanging(Action success, string previousStep, ChangeStepCommandContext context)
        {
            if(previousStep == SelectWorkgroup && context.IsForward(CurrentStepIndex))
            {
                Error = null;
                if (String.IsNullOrEmpty(WorkgroupName) && !EnumerateWorkgroups)
                {
                    Error = "Please specify Workgroup";
                    return;
                }

                if (_workgroupCredentialsChanged)
                {
                    IsBusy = true;
                    _checkedItems.Clear();

                    if (EnumerateWorkgroups)
                    {
                        // Reported or thrown enumeration failures both end as an empty list and
                        // the message "No Workgroups found". On success the move goes through the
                        // base handler rather than success, and only then is the changed flag
                        // cleared.
                        GetDirectoryItemsEventArgs groups = await TryAction(GetWorkgroups());
                        Items = new System.Collections.ObjectModel.ObservableCollection<DirectoryItem>(groups != null && groups.Items != null ? groups.Items : Enumerable.Empty<DirectoryItem>());
                        IsBusy = false;
                        if (Items.Any())
                        {
                            base.OnStepChanging(success, previousStep, context);
                            _workgroupCredentialsChanged = false;
                        }
                        else
                            Error = "No Workgroups found";
                    }
                    else
                    {
                        // A named workgroup is requested with no parent node, so
                        // OnGetWorkgroupCompleted replaces Items and calls success. The flag is
                        // cleared now and set back there if the request fails.
                        _targetsDiscoveryService.GetWorkgroup(WorkgroupName, null, new OperationContext { Success = success, UserState = this });
                        _workgroupCredentialsChanged = false;
                    }
                }
                else
                    success();
            }
            else if (previousStep == SelectTargets && context.IsForward(CurrentStepIndex))
            {
                // The checked list only gates by count; the stored targets come from the selection
                // state of Items below.
                if (_checkedItems == null || _checkedItems.Count == 0)
                {
                    Error = "Please select at least one item";
                    return;
                }
                else
                {
                    // If the tree selection holds no DirectoryItem, the checked list is reset so
                    // the count gate fails again.
                    DirectoryItem[] selectedWorkgroupItems = Items.GetSelectedItemsWithItemsPriority().OfType<DirectoryItem>().ToArray();

                    if (selectedWorkgroupItems.Length == 0)
                    {
                        Error = "Please select at least one item";
                        _checkedItems.Clear();
                        return;
                    }

                    // Only UseCurrentCredentials is set here; the deploy option keeps its current
                    // value.
                    CheckIfCanUseCurrentCredentials(selectedWorkgroupItems);

                    _storage.SetValue("CheckedDirectoryItems", selectedWorkgroupItems);
                    // Example: three selected computers under two LdapPath values give two keys,
                    // and those paths are passed on to build the description.
                    string workGroups = DevicesSourceDescription.GetNetworkDescription(
                                        selectedWorkgroupItems.GroupBy(i => i.LdapPath).Select(i => i.Key).Distinct().ToArray());
                    _storage.SetValue("DevicesSourceDescription", new DevicesSourceDescription { Type = ETargetsDiscovererType.Network, Description = workGroups });

                    success();
                }
            }
            else if (previousStep == SelectPort && context.IsForward(CurrentStepIndex))
            {
                // Deploy credentials go to the parent and are validated unless the current domain
                // is used for deploy; with no parent the move proceeds.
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
                if (context.IsBackward(CurrentStepIndex))
                {
                    Error = null;
                }

                base.OnStepChanging(success, previousStep, context);
            }
        }

        /// <summary>
        /// Any error left over is cleared after each completed step change.
        /// </summary>
        protected override void OnStepChanged()
        {
            Error = null;
        }

        private void CheckIfCanUseCurrentCredentials(DirectoryItem[] selectedItems)
        {
            UseCurrentCredentials = IsOnlyLocalComputer(selectedItems);
        }

        /// <summary>
        /// True only for one item that is a computer marked as the local computer; two or more
        /// items return false, and an empty array returns true.
        /// </summary>
        private bool IsOnlyLocalComputer(DirectoryItem[] selectedItems)
        {
            if (selectedItems.Length > 1)
                return false;

            foreach (var selectedItem in selectedItems)
            {
                if (selectedItem.Type != DirectoryItemType.Computer || !selectedItem.IsLocalComputer)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Results tagged for another instance are ignored. A null Parent comes from the
        /// named-workgroup request and replaces Items; otherwise the expanded node gets its
        /// children, sorted by name. Success then runs the stored callback, which resumes the step
        /// move or completes the expand.
        /// </summary>
        private void OnGetWorkgroupCompleted(object sender, GetDirectoryItemsEventArgs e)
        {
            OperationContext context = (OperationContext)e.UserState;
            if(context.UserState != this)
                return;

            IsBusy = false;

            if (e.Exception == null)
            {
                if (e.Parent == null)
                    Items = new System.Collections.ObjectModel.ObservableCollection<DirectoryItem>(from o in e.Items
                                                                                                   orderby o.Name
                                                                                                   select o);
                else
                    e.Parent.Items = new System.Collections.ObjectModel.ObservableCollection<DirectoryItem>(from o in e.Items
                                                                                                             orderby o.Name
                                                                                                             select o);
                Error = null;

                context.Success();
            }
            else
            {
                // Any failure shows the same message and marks the workgroup settings dirty, so
                // the next forward move requests them again.
                Error = "No Workgroups found";
                _workgroupCredentialsChanged = true;
                // A failed expand still completes, so its node does not keep waiting.
                (context.Arg as ExpandCommandContext)?.RaiseCompleted();
            }
        }

        /// <summary>
        /// Awaits the task and returns its result, or logs and returns null if awaiting throws; the
        /// class constraint lets null stand for failure.
        /// </summary>
        private async Task<T> TryAction<T>(Task<T> task) where T : class
        {
            T taskResult = null;
            try
            {
                taskResult = await task;
            }
            catch (Exception ex)
            {
                TryActionException(ex);
            }

            return taskResult;
        }

        private void TryActionException(Exception ex)
        {
            // The trace entry holds the exception type and message, then the stack trace on the
            // next line.
            LogHelper.Trace(System.Diagnostics.TraceEventType.Error,
                string.Format("TryAction error: {0} {1}{2}{3}",
                    ex.GetType(), 
                    ex.Message,
                    Environment.NewLine, 
                    ex.StackTrace));
        }
    }
}
