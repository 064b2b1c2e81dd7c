/*
 * Drives the local-scan wizard, made of a SelectPort step, whose Finish scans the local machine,
 * and an optional SelectTargets step for choosing folders to scan. Folder trees come from the
 * file-browser service. Each completion handler ignores results whose operation context does not
 * carry this view model as its UserState. Finishing from the first step, or going forward from
 * folder selection, starts discovery of localhost. Those moves complete only when
 * OnGetByIpAddressesCompleted calls the success callback passed in the operation context. Handlers
 * are attached when the view loads and detached when it unloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using APTAT.DeploymentCore.Directory;
using Telerik.Windows.Controls;
using CALVIVAN.Application.Models.Apt;
using CALVIVAN.Application.Models.ModelBase;
using CALVIVAN.Application.Services;

namespace CALVIVAN.Application.Models
{
    public class StartScanLocalViewModel : WizardViewModel
    {
        private readonly ITargetsDiscoveryService _targetsDiscoveryService;
        private readonly IFileBrowserService _fileBrowserService;
        private readonly IStorageService _storage;
        private ObservableCollection<FolderItem> _items;
        /// <summary>
        /// Records the items passed to the check and uncheck commands. Only its count is read, as a
        /// quick test before the tree walk.
        /// </summary>
        private readonly ICollection<object> _checkedItems;
        private bool _scanCriticalAreas;

        public bool ScanCriticalAreas
        {
            get => _scanCriticalAreas;
            set
            {
                _scanCriticalAreas = value;
                RaisePropertyChanged(nameof(ScanCriticalAreas));
            }
        }

        public override WizardStepEnum Step => WizardStepEnum.Local;
        public DelegateCommand ExpandCommand { get; private set; }
        public DelegateCommand CheckItemCommand { get; private set; }
        public DelegateCommand UncheckItemCommand { get; private set; }

        public StartScanLocalViewModel(ITargetsDiscoveryService targetsDiscoveryService, IStorageService storage,
            IFileBrowserService fileBrowserService)
        {
            _fileBrowserService = fileBrowserService;
            _targetsDiscoveryService = targetsDiscoveryService;
            _storage = storage;
            // The step order is SelectPort, then SelectTargets. The Finish path shortens this
            // list, and the discovery completion restores it.
            SetSteps(null, SelectPort, SelectTargets);
            ExpandCommand = new DelegateCommand(InvokeExpand);
            CheckItemCommand = new DelegateCommand(InvokeCheckItem);
            UncheckItemCommand = new DelegateCommand(InvokeUncheckItem);
            _checkedItems = new Collection<object>();
        }

        public ObservableCollection<FolderItem> Items
        {
            get => _items;
            set
            {
                _items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }
        public const string SelectTargets = nameof(SelectTargets);
        public const string SelectPort = nameof(SelectPort);

        private void InvokeExpand(object arg)
        {
            var commandContext = (ExpandCommandContext)arg;
            var treeItem = (FolderItem)commandContext.DirectoryItem;
            // The command's RaiseCompleted is the success callback, so the tree finishes expanding
            // once OnGetAvailableDrivesCompleted has attached the children.
            _fileBrowserService.GetFolders(treeItem, new OperationContext
            {
                UserState = this,
                Success = () => commandContext.RaiseCompleted()
            });
        }

        private void InvokeCheckItem(object arg)
        {
            _checkedItems.Add(arg);
            var item = arg as ISelectableItem;
            if (item != null) item.IsSelected = true;

            // Clears the "Select at least one folder" message as soon as something is checked.
            Error = null;
        }

        private void InvokeUncheckItem(object arg)
        {
            _checkedItems.Remove(arg);
            var item = arg as ISelectableItem;
            if (item != null) item.IsSelected = false;
        }

        /// <summary>
        /// Walks each root depth-first with an explicit stack and collects the topmost checked
        /// folders. A node whose IsSelected is true is taken and its subtree skipped; false or null
        /// (partly checked) nodes are descended. Only children already loaded into Items are seen.
        /// For example, an unchecked C:\ with a checked C:\Users yields C:\Users alone, not its
        /// subfolders.
        /// </summary>
        public FolderItem[] GetCheckedFolderItems()
        {
            var items = new List<FolderItem>();
            var candidates = new Stack<FolderItem>();
            foreach (var item in Items)
            {
                var current = item;
                for (; ; )
                {
                    var checkChild = true;
                    if (current.IsSelected == true)
                    {
                        items.Add(current);
                        checkChild = false;
                    }
                    if (checkChild)
                    {
                        // A checked child is collected at once and never pushed, so its
                        // descendants are not visited.
                        foreach (var folderItem in (current.Items ?? Enumerable.Empty<FolderItem>()))
                        {
                            if (folderItem.IsSelected == true)
                                items.Add(folderItem);
                            else
                                candidates.Push(folderItem);
                        }
                    }
                    // The stack is drained before the next root, so it is empty whenever a new
                    // root starts.
                    if (candidates.Any()) current = candidates.Pop();
                    else break;
                }
            }
            return items.ToArray();
        }

        protected override void OnStepChanging(System.Action success, string previousStep,
            ChangeStepCommandContext context)
        {
            // Going forward from the first step: Next moves on to folder selection through the
            // base wizard, while Finish scans the whole local machine.
            if (previousStep == SelectPort && context.IsForward(CurrentStepIndex))
            {
                System.Action mainPageMethod = () =>
                {
                    Error = null;
                    if (context.IsNext)
                        base.OnStepChanging(success, previousStep, context);
                    else
                    {
                        IsBusy = true;
                        // Drops SelectTargets so the first step is the only one;
                        // OnGetByIpAddressesCompleted adds it back.
                        SetSteps(null, SelectPort);
                        // Localhost is sent as a DNS name, and success is only called from the
                        // completion handler once discovery succeeds.
                        _targetsDiscoveryService.GetByIpAddresses(
                            new List<IpAddressWrapper> { new IpAddressWrapper { Text = "localhost", IsDnsName = true } },
                            null, new OperationContext { Success = success, UserState = this });
                    }
                };
                mainPageMethod();
            }
            else if (previousStep == SelectTargets && context.IsForward(CurrentStepIndex))
            {
                // The command record is only a first test; the tree walk below decides.
                if (_checkedItems == null || _checkedItems.Count == 0)
                {
                    Error = "Select at least one folder to scan";
                    return;
                }
                var checkedItems = GetCheckedFolderItems();
                if (checkedItems.Length == 0)
                {
                    Error = "Select at least one folder to scan";
                    // The record says something was checked, but the tree holds no checked folder,
                    // so the stale entries are dropped.
                    _checkedItems.Clear();
                    return;
                }
                IsBusy = true;
                // The chosen folders and the critical-areas flag are stored under
                // CustomScanOptions before discovery starts.
                _storage.SetValue("CustomScanOptions", new CustomScanOptions(checkedItems, _scanCriticalAreas));

                _targetsDiscoveryService.GetByIpAddresses(new List<IpAddressWrapper>() { new IpAddressWrapper { Text = "localhost", IsDnsName = true } },
                    null, new OperationContext
                    {
                        Success = success,
                        UserState = this
                    });
            }
            else
            {
                // Going back clears any step error before the base wizard moves.
                if (context.IsBackward(CurrentStepIndex))
                    Error = null;
                base.OnStepChanging(success, previousStep, context);
            }
        }

        protected override void OnStepChanged()
        {
        }
        private bool _availableDrivesCollected;

        protected override void InvokeViewLoaded(object arg)
        {
            base.InvokeViewLoaded(arg);
            // Drives are requested only on the first load; later loads keep the existing tree and
            // its checks.
            if (!_availableDrivesCollected)
            {
                _fileBrowserService.GetAvailableDrives(new OperationContext { UserState = this });
                _availableDrivesCollected = true;
            }
            // Removing each handler before adding it keeps one subscription per event, however
            // often the view loads.
            _targetsDiscoveryService.GetByIpAddressesCompleted -= OnGetByIpAddressesCompleted;
            _targetsDiscoveryService.GetByIpAddressesCompleted += OnGetByIpAddressesCompleted;
            _fileBrowserService.GetAvailableDrivesCompleted -= OnGetAvailableDrivesCompleted;
            _fileBrowserService.GetAvailableDrivesCompleted += OnGetAvailableDrivesCompleted;
            // Folder expansions complete through the same handler and are told apart by e.Parent.
            _fileBrowserService.GetFoldersCompleted -= OnGetAvailableDrivesCompleted;
            _fileBrowserService.GetFoldersCompleted += OnGetAvailableDrivesCompleted;
        }

        private void OnGetAvailableDrivesCompleted(object sender, GetFoldersEventArgs e)
        {
            var opContext = (OperationContext)e.UserState;
            // Every request from this class sets UserState to this, so results for other
            // requesters return here untouched.
            if (!ReferenceEquals(opContext.UserState, this)) return;
            IsBusy = false;
            if (e.Exception == null)
            {
                // A null parent means the drive list, which replaces the roots; otherwise the
                // children go under the expanded folder.
                if (e.Parent == null)
                    Items = new ObservableCollection<FolderItem>(e.Items);
                else
                    e.Parent.Items = new ObservableCollection<FolderItem>(e.Items);
                opContext.Success?.Invoke();
            }

            else
            {
                Error = e.Exception.Message;
                // Success also runs on failure, so a pending expand still completes.
                opContext.Success?.Invoke();
            }
        }

        protected override void InvokeViewUnloaded(object arg)
        {
            base.InvokeViewUnloaded(arg);
            _targetsDiscoveryService.GetByIpAddressesCompleted -= OnGetByIpAddressesCompleted;
            _fileBrowserService.GetAvailableDrivesCompleted -= OnGetAvailableDrivesCompleted;
            _fileBrowserService.GetFoldersCompleted -= OnGetAvailableDrivesCompleted;
            // Checked items are cleared only when an argument is passed; a null argument keeps
            // them.
            if (arg != null)
                _checkedItems.Clear();
        }

        protected override void UpdateState()
        {
            // The first shown step alone offers only Finish; with folder selection after it, it
            // also offers Next (Custom Scan).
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
                IsFinishEnabled = true;
            }
            else if (CurrentStepIndex == _steps.Length - 1)
            {
                // On SelectTargets, the last step, Next becomes the Scan button and Finish is off.
                IsBackEnabled = true;
                IsNextEnabled = true;
                IsFinishEnabled = false;
            }
            else
            {
                // Any other step may only go back.
                IsBackEnabled = true;
                IsNextEnabled = false;
                IsFinishEnabled = false;
            }
            // NextName depends on the current step, so it is re-announced after every state
            // update.
            RaisePropertyChanged(nameof(NextName));
        }

        /// <summary>
        /// Shows "Scan" on the last step and "Custom Scan" before it.
        /// </summary>
        public override string NextName => CurrentStepIndex == _steps.Length - 1 ? "Scan" : "Custom Scan";

        public string ComputerName => Environment.MachineName;

        private void OnGetByIpAddressesCompleted(object sender, GetByIpAddressEventArgs e)
        {
            var opContext = (OperationContext)e.UserState;
            if (!ReferenceEquals(opContext.UserState, this)) return;

            IsBusy = false;
            if (e.Exception == null)
            {
                // Discovered devices are sorted by name before they are stored.
                var items = new
                    Collection<object>(e.Items.OrderBy(o => o.Name).ToArray());
                _storage.SetValue("CheckedDirectoryItems", items);
                var mainPageViewModel = ParentViewModel;
                if (mainPageViewModel != null)
                {
                    // Login and password on the parent view model are cleared for the local scan.
                    mainPageViewModel.Login = null;
                    mainPageViewModel.Password = null;
                    _storage.SetValue("DevicesSourceDescription", new DevicesSourceDescription
                    {
                        Type = ETargetsDiscovererType.LocalScan,
                        Description =
                            DevicesSourceDescription.GetNetworkDescription(new[] { "localhost" })
                    });
                }

                // Success comes from OnStepChanging and lets the wizard move on; on error it is
                // not called and the step stays.
                opContext.Success();
            }

            else
            {
                Error = e.Exception.Message;
            }
            // Restores both steps in either outcome, undoing the shortened list from the Finish
            // path.
            SetSteps(null, SelectPort, SelectTargets);
        }
    }

    /// <summary>
    /// One node of the folder tree. IsSelected is tri-state, and only true counts as checked in
    /// GetCheckedFolderItems.
    /// </summary>
    public class FolderItem : DomainObject, ISelectableTreeItem<FolderItem>, ISelectableItem
    {
        private ObservableCollection<FolderItem> _items;

        public FolderItem(string fullName, bool isFolder)
        {
            IsFolder = isFolder;
            _fullName = fullName;
            // For folders, Name is the last path part, so C:\Users\Public gives Public. Otherwise
            // Name is the full text and FullName drops trailing backslashes, so C:\ has Name C:\
            // and FullName C:.
            Name = isFolder ? Path.GetFileName(FullName) : _fullName;
        }

        public bool? IsSelected { get; set; }
        public string FullName => IsFolder ? _fullName : _fullName.TrimEnd('\\');
        public string Name { get; }
        public FolderItem Parent { get; set; }
        public bool IsFolder { get; }
        public ObservableCollection<FolderItem> Items
        {
            get => _items;
            set
            {
                _items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        public override string ToString()
        {
            return FullName;
        }

        private readonly string _fullName;
    }
}
