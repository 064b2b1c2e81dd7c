using APTAT.Application.Services.EventArgs;
using APTAT.Common;
using APTAT.Common.CompositionHelper;
using APTAT.Core;
using APTAT.Core.CMC;
using APTAT.Core.CMC.Request;
using APTAT.Core.Descent.Apt;
using APTAT.Core.Valkyrie;
using APTAT.DeploymentCore;
using APTAT.DeploymentCore.Directory;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets;
using Telerik.Windows.Controls;
using CALVIVAN.Application.Attributes;
using CALVIVAN.Application.Extensions;
using CALVIVAN.Application.Helpers;
using CALVIVAN.Application.Messages;
using CALVIVAN.Application.Models.Apt;
using CALVIVAN.Application.Models.Directory;
using CALVIVAN.Application.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using ErrorEventArgs = APTAT.Application.Services.EventArgs.ErrorEventArgs;
using System.Text.RegularExpressions;
using System.Net;
using APTAT.COT.Login;
using CALVIVAN.Application.Models.ModelBase;
using CALVIVAN.Application.Views;
using System.Windows.Controls;

namespace CALVIVAN.Application.Models
{
    public sealed class MainViewModel : ViewModel, IMainViewModel
    {
        #region Fields

        private readonly IAptService _aptService;
        private readonly ITargetsDiscoveryService _targetsDiscoveryService;
        private readonly IStorageService _storage;
        /// <summary>
        /// Running file counters that IterateThroughScan adjusts through diffs; the headers, result
        /// flags and statistics messages read them.
        /// </summary>
        private readonly IScanCounterManager _scanCounterManager;
        private readonly IScanOperationsManager _scanOperationsManager;
        /// <summary>
        /// Calls IterateThroughScan while ScanActive; that handler stops the timer on entry and
        /// starts it again on exit.
        /// </summary>
        private readonly IScanTimer _scanTimer;
        private readonly IStatisticsService _statisticsService;

        private ObservableCollection<IThreatInfoItem> _files;
        private ObservableCollection<IThreatInfoItem> _computers;
        private bool _groupEnabled;
        private bool _groupByFiles;
        private bool _groupByComputers;
        private bool _isFailed;
        /// <summary>
        /// Set on the previous-scans instance when a search ran with a keyword, so that clearing
        /// the keyword repeats the search only in that case.
        /// </summary>
        private bool _isSearchInitiated;
        private bool _raisedHasUnknowns;
        /// <summary>
        /// Once RaisedHasMalwares is true, IterateThroughScan no longer recomputes either raised
        /// flag until a new scan or discovery resets them.
        /// </summary>
        private bool _raisedHasMalwares;
        private bool _isReportEnabled;
        private bool _isAutoDiscoveryInProgress;
        private bool _isAutoDiscoveryCompleted;
        private bool _cancelInProgress;
        /// <summary>
        /// True once an address was loaded at start or submitted; it decides whether the email
        /// statistic reports Added or Changed.
        /// </summary>
        private bool _hasEmail;
        private const string DefaultLogInTxt = "My Account";
        /// <summary>
        /// Gates OpenPreviousScansCommand. It is filled on a worker thread at load and checked
        /// again after a scan completes while it is still false.
        /// </summary>
        private bool _previousScansAvailable;
        private bool _valkyrieDetailsLinkAvailable;
        /// <summary>
        /// Three states: false when idle, null while directory items are being resolved before a
        /// scan, and true while a scan is being polled.
        /// </summary>
        private bool? _isScanInProgress = false;

        private List<IThreatInfoItem> _selectedItems = new List<IThreatInfoItem>();
        /// <summary>
        /// These three watermarks go to GetModifiedResultsForOperation so that each poll returns
        /// only computers and verdicts changed after them; null asks for everything and is set
        /// whenever a scan begins.
        /// </summary>
        private TimeSpan? _lastModifiesComputerDate;
        private DateTime? _lastModifiesFlsVerdictDate;
        private DateTime? _lastModifiesValkyrieVerdictDate;
        private IThreatInfoItem _selectedItem;
        /// <summary>
        /// Computers polled by IterateThroughScan. Offline targets stay in Computers but are left
        /// out here, so they never count towards Percentage.
        /// </summary>
        private IThreatInfoItem[] _onlineItems;
        /// <summary>
        /// Taken from ScanStarted and saved to storage under OperationGuid when the scan completes.
        /// </summary>
        private Guid _operationGuid;
        private int _scannedItemsCount;
        private double _percentage;
        private string _scanKeyword;
        private string _valkyrieDetailsLink;
        private string _tcpPort = "80";
        private string _udpPort = "53";
        private string _email = string.Empty;
        private string _camLicenseId;
        private string _camUserLogin;
        private string _camUserPassword;

        #endregion

        #region Events

        public event EventHandler ScanProcessCompleted;
        public event EventHandler<DomainEventArgs> ErrorOccurred;

        #endregion

        #region Properties

        #region Move Pane To LoginLicenseWindow

        private SolidColorBrush _Border2Brush;

        /// <summary>
        /// The two brush objects are created once in the constructor, and afterwards only their
        /// Color changes, swapped between InvokeStartAutoDiscovery and InvokeStartScan, so bindings
        /// keep the same instances.
        /// </summary>
        public SolidColorBrush Border2Brush
        {
            get => _Border2Brush;
            set
            {
                _Border2Brush = value;
                RaisePropertyChanged(nameof(Border2Brush));
            }
        }
        private SolidColorBrush _Border1Brush;

        public SolidColorBrush Border1Brush
        {
            get => _Border1Brush;
            set
            {
                _Border1Brush = value;
                RaisePropertyChanged(nameof(Border1Brush));
            }
        }
        #endregion
        #region UI properties


        private LoginLicenseWindow _LoginLicenseWindow;
        private CamCredentialViewModel _CamViewModel;
        private ValkyrieRegistrationModel _ValkyrieViewModel;
        private bool _LicenseLogin;
        private bool _logedIn;
        private bool _asGuest;
        private bool _IsCustomScan;

        public CamCredentialsWindow CamCredentialsModel { get; set; }

        /// <summary>
        /// True while InvokeSubmitEmail awaits the service; SubmitHeader, NotSubmitingEmail and the
        /// submit command's CanExecute all read it.
        /// </summary>
        public bool _submitingEmail { get; set; }

        public string CurrentDomainName { get; set; }

        public string CurrentUser { get; set; }

        /// <summary>
        /// Prefers the domain name when one was resolved in OnLoaded and otherwise falls back to
        /// the logged-in user.
        /// </summary>
        public string CurrentDomainNameContent => HasCurrentDomainName
            ? "Use Current Domain Credentials (" + CurrentDomainName + ")"
            : "Use Current User Credentials (" + CurrentUser + ")";

        public bool HasCurrentDomainName => !string.IsNullOrEmpty(CurrentDomainName);

        public string Login { get; set; }

        public string Password { get; set; }

        public ViewModel ParentViewModel => this;

        /// <summary>
        /// Set only on the instance that opened previous scans. It holds another MainViewModel
        /// resolved from the composition container, and it is null while the current scan is shown.
        /// </summary>
        public MainViewModel PreviousScansViewModel { get; private set; }

        /// <summary>
        /// Views bind through this, so they show the previous-scans instance when one is open and
        /// this instance otherwise.
        /// </summary>
        public MainViewModel DataContextSwitcher => PreviousScansViewModel ?? this;

        public WizardStepEnum CurrentStep { get; set; }

        /// <summary>
        /// The text is stored even when it is invalid. On error only a validation error is raised,
        /// and PropertyChanged fires only for a valid value, so ValidatePorts checks the stored
        /// text again later.
        /// </summary>
        public string TcpPort
        {
            get { return _tcpPort; }
            set
            {
                _tcpPort = value;
                bool error;
                var msg = value.ValidateTCP(out error);
                if (error)
                {
                    RaiseValidationError(nameof(TcpPort), msg);
                }
                else
                {
                    ClearError(nameof(TcpPort));
                    RaisePropertyChanged(nameof(TcpPort));
                }
            }
        }

        /// <summary>
        /// Same pattern as TcpPort, with the UDP rule.
        /// </summary>
        public string UdpPort
        {
            get { return _udpPort; }
            set
            {
                _udpPort = value;
                bool error;
                var msg = value.ValidateUDP(out error);
                if (error)
                {
                    RaiseValidationError(nameof(UdpPort), msg);
                }
                else
                {
                    ClearError(nameof(UdpPort));
                    RaisePropertyChanged(nameof(UdpPort));
                }
            }
        }

        public bool Loaded { get; set; }

        public bool ScanWasOnceStarted { get; set; }

        /// <summary>
        /// A null IsScanInProgress counts as running through GetValueOrDefault(true), so the
        /// directory-resolution phase already disables StartScanCommand.
        /// </summary>
        public bool IsAnyScanInProgress => IsScanInProgress.GetValueOrDefault(true) || IsAutoDiscoveryInProgress;

        public bool CancelInProgress
        {
            get { return _cancelInProgress; }
            set 
            {
                // The early return avoids re-raising the headers and queuing another command
                // refresh when nothing changed.
                if (_cancelInProgress == value)
                    return;
                _cancelInProgress = value;

                RaisePropertyChanged(nameof(Header));
                RaisePropertyChanged(nameof(ComputersHeader));
                // The refresh is posted to the dispatcher so it runs on the UI thread even when
                // the setter is called from a worker; it is skipped when no WPF Application
                // exists.
                if (System.Windows.Application.Current != null)
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        StopScanCommand.InvalidateCanExecute();
                    }));
            }
        }

        public bool IsScanCancelled { get; set; }

        public bool IsValkyrieError { get; set; }

        public bool IsScanFailed { get; set; }

        public bool? IsScanInProgress
        {
            get { return _isScanInProgress; }
            set
            {
                // There is no equality check, so every assignment re-raises all dependent headers
                // and rechecks both scan commands.
                _isScanInProgress = value;
                RaisePropertyChanged(nameof(IsScanInProgress));
                RaisePropertyChanged(nameof(IsAnyScanInProgress));
                RaisePropertyChanged(nameof(Header));
                RaisePropertyChanged(nameof(ComputersHeader));
                RaisePropertyChanged(nameof(MiddleHeader));
                if (System.Windows.Application.Current != null)
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        StartScanCommand.InvalidateCanExecute();
                        StopScanCommand.InvalidateCanExecute();
                    }));
            }
        }

        public bool IsAutoDiscoveryInProgress
        {
            get { return _isAutoDiscoveryInProgress; }
            set
            {
                _isAutoDiscoveryInProgress = value;
                RaisePropertyChanged(nameof(IsAutoDiscoveryInProgress));
                RaisePropertyChanged(nameof(IsAnyScanInProgress));
                RaisePropertyChanged(nameof(Header));
                RaisePropertyChanged(nameof(MiddleHeader));
            }
        }

        public bool IsAutoDiscoveryCompleted
        {
            get { return _isAutoDiscoveryCompleted; }
            set
            {
                _isAutoDiscoveryCompleted = value;
                // Completing discovery clears the in-progress flag and progress, detaches the
                // progress handler so late events are ignored, and sets SelectDiscoveryResults to
                // true when the user selected no result.
                if (value)
                {
                    IsAutoDiscoveryInProgress = false;
                    Percentage = 0;
                    _targetsDiscoveryService.DeploymentTargetsAutoResolving -= OnDeploymentTargetsAutoResolving;
                    if (!DiscoveryResults.Any(a => a.IsSelected)) this.Set(() => SelectDiscoveryResults, (bool?)true);
                }

                // Runs for true and false alike, because StartScanCommand's predicate depends on
                // IsAnyScanInProgress.
                StartScanCommand.InvalidateCanExecute();

                RaisePropertyChanged(nameof(IsAutoDiscoveryCompleted));
            }
        }

        public int ScannedItemsCount
        {
            get { return _scannedItemsCount; }
            set
            {
                _scannedItemsCount = value;
                RaisePropertyChanged(nameof(ScannedItemsCount));
            }
        }

        public int TotalItemsCount { get; set; }

        public bool RaisedHasMalwares
        {
            get { return _raisedHasMalwares; }
            set
            {
                _raisedHasMalwares = value;
                RaisePropertyChanged(nameof(RaisedHasMalwares));
            }
        }

        public bool RaisedHasUnknowns
        {
            get { return _raisedHasUnknowns; }
            set
            {
                _raisedHasUnknowns = value;
                RaisePropertyChanged(nameof(RaisedHasUnknowns));
            }
        }

        public bool ShowResult
        {
            get
            {
                // Hidden after a cancelled or failed scan. Otherwise it is shown unless unknowns
                // were raised and the counters now have neither unknown nor in-progress files.
                return !IsScanCancelled && !IsScanFailed && (!RaisedHasUnknowns ||
                    (_scanCounterManager.HasUnknowns || _scanCounterManager.HasInProgress));
            }
        }

        public bool NotRaisedHasMalwaresOrUnknowns => !RaisedHasMalwares && !RaisedHasUnknowns;

        public double Percentage
        {
            get { return _percentage; }
            set
            {
                _percentage = value;
                RaisePropertyChanged(nameof(Percentage));
                RaisePropertyChanged(nameof(Header));
                RaisePropertyChanged(nameof(ComputersHeader));
            }
        }

        public string ComputersHeader
        {
            get
            {
                // Shown only while scan progress lies in (0, 100] and nothing is being discovered,
                // cancelled or failed. Example: Total 12, ScannedItemsCount 3 and TotalItemsCount
                // 5 give a new line and then "(Files: 12 | Computers: 3 of 5)".
                if (!IsAutoDiscoveryInProgress &&
                    !CancelInProgress &&
                    !IsScanCancelled &&
                    !IsScanFailed &&
                    Percentage > 0 && Percentage <= 100)
                {
                    return $"{Environment.NewLine}" +
                           $"(Files: {_scanCounterManager.Total} | " +
                           $"Computers: {ScannedItemsCount} of {TotalItemsCount})";
                }

                return string.Empty;
            }
        }

        public string Header
        {
            get
            {
                var message = string.Empty;

                // The checks run in priority order: cancelling, directory resolution (null),
                // discovery, scanning, then the terminal states, so an earlier state hides every
                // later one.
                if (CancelInProgress)
                    return "Canceling...";

                if (IsScanInProgress == null)
                    return "Network Discovery is in progress...";

                if (IsAutoDiscoveryInProgress)
                {
                    // The shown percent is clamped to 1..99 so the running text never reads 0% or
                    // 100%. Math.Round rounds halves to even, so 0.4 shows 1 and 99.6 rounds to
                    // 100 and shows 99.
                    var bounds = Math.Min(Math.Max(Math.Round(Percentage), 1), 99);

                    message = $"{bounds}% Network Discovery is in progress...";
                    return message;
                }

                if(IsScanInProgress == true)
                {
                    // Exactly 0 and exactly 100 get their own wording. Any value between is
                    // clamped as for discovery, so 42.5 shows 42.
                    if (Percentage == 0)
                        message = "Starting Scan...";
                    else if (Percentage == 100)
                        message = "Finishing Scan...";
                    else
                    {
                        var bounds = Math.Min(Math.Max(Math.Round(Percentage), 1), 99);

                        message = $"{bounds}% Scan In Progress...";
                    }

                    return message;
                }

                // A cancel is also reported when any computer ended as canceled, which covers
                // previous scans rebuilt by MergeScanComputerResults.
                if (IsScanCancelled || Computers?.Any(a => a.ScanStage == ScanStage.OperationCanceled) == true)
                    return "Scan Canceled";

                if (IsScanFailed)
                    return "Scan Failed";

                // A finished scan leaves Percentage at 100, while finished discovery resets it to
                // 0; that is how the last two cases are told apart.
                if (Percentage > 0)
                    return "Scan Completed";

                return "Discovery Completed";
            }
        }

        public string MiddleHeader
        {
            get
            {
                var message = string.Empty;
                if (IsAutoDiscoveryInProgress)
                {
                    message = $"We are discovering your network and devices. " +
                              $"After that, we will search for Unknown malicious files. ";
                }
                // When both flags are true the scanning text replaces the discovery text, because
                // it is assigned second.
                if (IsScanInProgress == true)
                {
                    message = $"We are discovering and scanning targets. " +
                              $"Following scan analysis, we will classify all files as either “Trusted/Clean”,“Malicious” or “Unknown”. " +
                              $"Our detailed Threat Hunter Assessment (THAT) Report will be sent to the email address provided.";
                }

                return message;
            }
        }

        public string SubmitHeader => _submitingEmail ? "Please Wait..." : "Submit";

        public bool NotSubmitingEmail => !_submitingEmail;

        public bool IsDetailsEnabled => SelectedItem != null && !SelectedItem.IsComputer;

        /// <summary>
        /// Stop is offered only during an actual scan: not while directory items resolve (null) and
        /// not while a cancel is running.
        /// </summary>
        public bool IsGlobalStopEnabled => IsAnyScanInProgress && IsScanInProgress != null && !CancelInProgress;

        public bool IsReportEnabled
        {
            // Reports are offered only for the current scan. The getter returns false while a
            // previous-scans instance is open, even if the field is true.
            get { return _isReportEnabled && !CurrentScanAvailable; }
            set
            {
                _isReportEnabled = value;
                RaisePropertyChanged(nameof(IsReportEnabled));
            }
        }

        public IThreatInfoItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                // The selection is copied into storage under BadFile so that other screens can
                // read it; null clears the stored value.
                if (_selectedItem == null)
                {
                    _storage.SetValue("BadFile", null);
                }
                else
                {
                    _storage.SetValue("BadFile", _selectedItem);
                }
                
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        public List<IThreatInfoItem> SelectedItems
        {
            get { return _selectedItems; }
            set
            {
                // A null assignment becomes an empty list. Exactly one selected item also becomes
                // SelectedItem, while a multi-selection leaves SelectedItem unchanged.
                _selectedItems = value ?? new List<IThreatInfoItem>();
                if (_selectedItems.Count == 1) SelectedItem = _selectedItems[0];
                SelectCommand.InvalidateCanExecute();
            }
        }

        public string ValkyrieDetailsLink
        {
            get
            {
                // An explicit link, as set for previous scans, wins. When the field is null or
                // empty, the service's current link is read on every get.
                return string.IsNullOrEmpty(_valkyrieDetailsLink)
                    ? _aptService.GetValkyrieDetailsLink()
                    : _valkyrieDetailsLink;
            }
            set { _valkyrieDetailsLink = value; }
        }

        public bool ValkyrieDetailsLinkAvailable
        {
            get { return _valkyrieDetailsLinkAvailable; }
            set
            {
                // This check runs only when enabling. If every computer failed, was canceled or is
                // offline, the flag stays false. An empty Computers list also forces false, since
                // All is true for an empty sequence.
                if (value && Computers.All(
                        a => a.ScanStage == ScanStage.OperationFailed || a.ScanStage == ScanStage.OperationCanceled || !a.IsOnline))
                    value = false;

                _valkyrieDetailsLinkAvailable = value;
                RaisePropertyChanged(nameof(ValkyrieDetailsLinkAvailable));
            }
        }

        public ObservableCollection<DeploymentTarget> DiscoveryResults { get; set; }

        public ObservableCollection<IThreatInfoItem> Files
        {
            get { return _files; }
            set
            {
                _files = value;
                RaisePropertyChanged(nameof(Files));
            }
        }

        public ObservableCollection<IThreatInfoItem> Computers
        {
            get { return _computers; }
            set
            {
                _computers = value;
                RaisePropertyChanged(nameof(Computers));
            }
        }

        public IScanCounterCollection ScanCounters => _scanCounterManager.CounterCollection;

        public IScanOperationCollection ScanOperations => _scanOperationsManager.OperationCollection;

        public bool? FilterReset { get; set; }

        public int[] FilterOrders { get; set; }

        public bool IsQuickScan { get; set; }

        public bool GroupEnabled
        {
            get { return _groupEnabled; }
            set
            {
                _groupEnabled = value;
                RaisePropertyChanged(nameof(GroupEnabled));
            }
        }

        public bool GroupByFiles
        {
            get { return _groupByFiles; }
            set
            {
                // Setting either grouping to true switches the results page, clears the selection
                // and turns the other grouping off by writing its field directly. Setting false
                // clears only this flag, so both can end up false, as InvokeStartAutoDiscovery
                // does.
                if (value)
                {
                    this.Set(() => Uri, "/Views/Scan/ScanResultsWithFiles.xaml");
                    SelectedItem = null;
                    _groupByComputers = !value;
                }
                _groupByFiles = value;
                RaisePropertyChanged(nameof(GroupByFiles));
                RaisePropertyChanged(nameof(GroupByComputers));
                RaisePropertyChanged(nameof(GroupByWatermark));
            }
        }

        public bool GroupByComputers
        {
            get { return _groupByComputers; }
            set
            {
                if (value)
                {
                    // Unlike GroupByFiles, choosing computers also turns GroupEnabled on.
                    GroupEnabled = true;
                    this.Set(() => Uri, "/Views/Scan/ScanResultsWithComputers.xaml");
                    SelectedItem = null;
                    _groupByFiles = !value;
                }
                _groupByComputers = value;
                RaisePropertyChanged(nameof(GroupByFiles));
                RaisePropertyChanged(nameof(GroupByComputers));
                RaisePropertyChanged(nameof(GroupByWatermark));
            }
        }

        public string GroupByWatermark => !GroupByFiles ? "Search by Computers" : "Search by Files";

        public bool CurrentScanAvailable => PreviousScansViewModel != null;

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                RaisePropertyChanged(nameof(Email));
                // The submit command is rechecked because its predicate validates Email. The new
                // value is also pushed into the credentials view model's CamEmail when it differs.
                SubmitEmailCommand.InvalidateCanExecute();
                if(_CamViewModel.CamEmail != value)
                {
                    _CamViewModel.CamEmail = value;
                }
            }
        }

        public string Uri { get; set; } = "/Views/StartingPage.xaml";

        /// <summary>
        /// A tri-state value: false after a reset, true when discovery ends with nothing selected,
        /// and null once a new target arrives while it was true.
        /// </summary>
        public bool? SelectDiscoveryResults { get; set; } = false;

        public bool HideSubmitEmail { get; set; }

        public string ScanKeyword
        {
            get { return _scanKeyword; }
            set
            {
                _scanKeyword = value;
                RaisePropertyChanged(nameof(ScanKeyword));
                RaisePropertyChanged(nameof(HasScanKeyword));
            }
        }

        public bool HasScanKeyword => !string.IsNullOrEmpty(ScanKeyword);

        public bool LicenseLogin
        {
            get => _LicenseLogin;
            set
            {
                // Each of the three sign-in flags re-raises the derived LogOutImageVisibility,
                // LogInTxt and LoginStyle.
                _LicenseLogin = value;
                RaisePropertyChanged(nameof(LogOutImageVisibility));
                RaisePropertyChanged(nameof(LogInTxt));
                RaisePropertyChanged(nameof(LoginStyle));
            }
        }

        public bool LogedIn
        {
            get => _logedIn;
            set
            {
                _logedIn = value;
                RaisePropertyChanged(nameof(LogOutImageVisibility));
                RaisePropertyChanged(nameof(LogInTxt));
                RaisePropertyChanged(nameof(LoginStyle));
            }
        }

        public bool AsGuest
        {
            get => _asGuest;
            set
            {
                _asGuest = value;
                RaisePropertyChanged(nameof(LogOutImageVisibility));
                RaisePropertyChanged(nameof(LogInTxt));
                RaisePropertyChanged(nameof(LoginStyle));
            }
        }

        public string LogInTxt { get; set; }

        public Visibility LogOutImageVisibility
        {
            get
            {
                // Logout is visible when the user is signed in or a guest; LoginStyle picks the
                // matching style key under the same rule.
                if (LogedIn || AsGuest)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public string LoginStyle
        {
            get
            {
                if (LogedIn || AsGuest)
                    return "HeaderTextBlock";
                else
                    return "LoginTextBlock";
            }
        }

        /// <summary>
        /// ValkyrieClose reads this to decide how LogInTxt is filled, and CamViewModelOnGuest sets
        /// it to Guest.
        /// </summary>
        public LoginResults LoginResult { get; set; } = LoginResults.NotExistInDB;

        #endregion

        #region Commands

        public DelegateCommand OnLoadedCommand { get; private set; }
        public DelegateCommand StartScanCommand { get; private set; }
        public DelegateCommand StopScanCommand { get; private set; }
        public DelegateCommand SelectCommand { get; private set; }
        public DelegateCommand StopAutoDiscoveryCommand { get; private set; }
        public DelegateCommand StartScanWithDiscoveryResultsCommand { get; private set; }
        public DelegateCommand SubmitEmailCommand { get; set; }
        public DelegateCommand EditEmailCommand { get; private set; }
        public DelegateCommand StartAutoDiscoveryCommand { get; private set; }
        public DelegateCommand OpenPreviousScansCommand { get; private set; }
        public DelegateCommand OpenCurrentScanCommand { get; private set; }
        public DelegateCommand OpenPreviousScanDetailsCommand { get; private set; }
        public DelegateCommand SearchPreviousScansCommand { get; private set; }
        public DelegateCommand ClearScanKeywordCommand { get; private set; }

        private async void InitCommands()
        {
            OnLoadedCommand = new DelegateCommand(OnLoaded);
            // Start and stop do not act directly. They send a scan message that carries
            // InvokeStartScan or InvokeStopScan as the callback to run.
            StartScanCommand = new DelegateCommand(o =>
                                        AppMessages.ScanMessages.Send(MessageTypes.StartScan, InvokeStartScan),
                                        o => !IsAnyScanInProgress);
            StopScanCommand = new DelegateCommand(o =>
                                         AppMessages.ScanMessages.Send(MessageTypes.StopScan, InvokeStopScan),
                                         o => IsGlobalStopEnabled);
            // The execute action is empty. Only CanExecute has effect, and it is true when a file
            // rather than a computer is selected.
            SelectCommand = new DelegateCommand(o => { }, o => IsDetailsEnabled);
            // Enabled only for a valid Email while no submit is running; InvokeSubmitEmail
            // rechecks it around the await.
            SubmitEmailCommand = new DelegateCommand(InvokeSubmitEmail,
                                                 o => IsValidEmail(Email) && !_submitingEmail);
            EditEmailCommand = new DelegateCommand(o => this.Set(() => HideSubmitEmail, false));
            StopAutoDiscoveryCommand = new DelegateCommand(InvokeStopAutoDiscovery);
            // Requires at least one selected discovered target. Each target's SelectAction,
            // attached in OnDeploymentTargetsAutoResolving, triggers a recheck.
            StartScanWithDiscoveryResultsCommand = new DelegateCommand(InvokeScanWithDiscoveryResults,
                                                        o => DiscoveryResults != null &&
                                                        DiscoveryResults.Any(a => a.IsSelected));
            StartAutoDiscoveryCommand = new DelegateCommand(InvokeStartAutoDiscovery);
            OpenPreviousScansCommand = new DelegateCommand(InvokeOpenPreviousScans,
                                                        o => _previousScansAvailable);
            OpenCurrentScanCommand = new DelegateCommand(InvokeOpenCurrentScan);

            OpenPreviousScanDetailsCommand = new DelegateCommand(InvokeOpenPreviousScanDetails);

            SearchPreviousScansCommand = new DelegateCommand(InvokeSearchPreviousScans);
            ClearScanKeywordCommand = new DelegateCommand(InvokeCleanScanKeyword);
        }

        #endregion

        public MainViewModel(ITargetsDiscoveryService targetsDiscoveryService,
                             IAptService aptService,
                             IStorageService storage,
                             IScanCounterManager scanCounterManager,
                             IScanOperationsManager scanOperationsManager,
                             IScanTimer scanTimer,
                             IStatisticsService statisticsService)
        {
            _targetsDiscoveryService = targetsDiscoveryService;
            _aptService = aptService;
            _storage = storage;
            _scanCounterManager = scanCounterManager;
            _scanOperationsManager = scanOperationsManager;
            _scanTimer = scanTimer;
            _statisticsService = statisticsService;
            LogInTxt = DefaultLogInTxt;
            Border1Brush = new SolidColorBrush();
            Border2Brush = new SolidColorBrush();
            // Both dialogs are resolved from the composition container and get fresh view models
            // created here. Their events lead back to CamCredentialLicense, ValkyrieClose and
            // CamViewModelOnGuest.
            CamCredentialsModel = CompositionHelper.Instance.Resolve<CamCredentialsWindow>();
            _LoginLicenseWindow = CompositionHelper.Instance.Resolve<LoginLicenseWindow>();
            _CamViewModel = new CamCredentialViewModel();
            _ValkyrieViewModel = new ValkyrieRegistrationModel();
            CamCredentialsModel.DataContext = _CamViewModel;
            _LoginLicenseWindow.DataContext = _ValkyrieViewModel;
            CamCredentialsModel.OnLicenseButtonClick += CamCredentialLicense;
            _ValkyrieViewModel.OnRequestClose += ValkyrieClose;
            _CamViewModel.OnGuestButtonClick += CamViewModelOnGuest;

            // Runs last. A setter that rechecks a command would fail on a null command if it ran
            // before this call.
            InitCommands();
        }

        private void CamCredentialLicense(object sender, EventArgs e)
        {
            // Opens the licence dialog modally over the same owner as the credentials dialog.
            _LoginLicenseWindow.Owner = CamCredentialsModel.Owner;
            _LoginLicenseWindow.ShowDialog();
        }

        private void ValkyrieClose(object sender, EventArgs e)
        {
            // A Valid result updates the account text only if the stored credentials can be
            // applied. Licensed shows the licence id up to its first '-', so "AB-12-CD" gives
            // "AB", and a null id gives null. Both windows are hidden whatever the result.
            if (LoginResult == LoginResults.Valid)
            {
                if (SecurityCamCredentials.Instance.CanApplay)
                {
                    LogInTxt = SecurityCamCredentials.Instance.Login;
                    LogedIn = true;
                    AsGuest = false;
                }
            }
            else
            {
                if(LoginResult == LoginResults.Licensed)
                {
                    LogInTxt = (SecurityCamCredentials.Instance.LicenseID)?.Split('-').FirstOrDefault();
                    LogedIn = true;
                    AsGuest = false;
                }
            }
            CloseLoginLicenseWindow();
        }

        private void CamViewModelOnGuest(object sender, EventArgs e)
        {
            // Clears the stored credentials and shows the email as the account text. LogedIn
            // becomes true, and AsGuest is left as it was.
            SecurityCamCredentials.Reset();
            LoginResult = LoginResults.Guest;
            LogInTxt = Email;
            LogedIn = true;
            CloseCamLicenceWindow();
        }

        /// <summary>
        /// Drops the stored credentials as the guest choice does, so the sign-in dialog opens again.
        /// </summary>
        public void LogOut()
        {
            SecurityCamCredentials.Reset();
            LogInTxt = DefaultLogInTxt;
            LogedIn = false;
            AsGuest = false;
        }

        public void ShowRegisterToValkyrieWindow(bool isScanCompleted = false)
        {
            // The credentials dialog opens modally only when the user is neither signed in nor a
            // guest.
            if (!LogedIn && !AsGuest)
            {
                CamCredentialsModel.ShowDialog();
            }
        }

        private void CloseCamLicenceWindow()
        {
            // Hides the dialog instead of closing it. The instance stays in its field and is shown
            // again by later ShowDialog calls.
            CamCredentialsModel.Visibility = Visibility.Collapsed;
        }

        private void CloseLoginLicenseWindow()
        {
            // Hides both dialogs, since the licence dialog is opened over the credentials one.
            _LoginLicenseWindow.Visibility = Visibility.Collapsed;
            CamCredentialsModel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Filled only by a successful BeginValkyrieAnalysis.
        /// </summary>
        public string LoggedUserName => _camUserLogin;
        #endregion

        public bool BeginValkyrieAnalysis(NetworkCredential networkCredential = null)
        {
            var viewModel = CompositionHelper.Instance.Resolve<ValkyrieRegistrationModel>();

            // Returns false with no side effects when the registration model fails validation.
            // Otherwise the licence id, login and password are copied from the stored credentials
            // before the analysis starts with the scan Login, Password and the optional network
            // credential.
            if(viewModel.ValidateModel())
            {
                _camLicenseId = SecurityCamCredentials.Instance.LicenseID;
                _camUserLogin = SecurityCamCredentials.Instance.Login;
                _camUserPassword = SecurityCamCredentials.Instance.Password.ConvertToString();

                _aptService.BeginValkyrieAnalysis(Login, Password, _camLicenseId, _camUserLogin, _camUserPassword, networkCredential);

                return true;
            }
            return false; 
        }

        protected override void InvokeViewLoaded(object arg)
        {
            base.InvokeViewLoaded(arg);

            // Service events are attached when the view loads and detached in InvokeViewUnloaded,
            // so an unloaded instance, such as a released previous-scans one, stops reacting.
            _targetsDiscoveryService.DirectoryItemsResolved += OnDirectoryItemsResolved;

            _aptService.FatScanStarted += OnScanStarted;
            _aptService.FatScanCompleted += OnScanCompleted;
            _aptService.CancelScanStarted += OnCancelScanStarted;

            // The counter manager reports filter selections through this callback; FilterOrders
            // then drives FilterComputerByOrders and FilterFileByOrders.
            _scanCounterManager.SelectedOrdersChanged = orders => this.Set(() => FilterOrders, orders);

            // Every timer tick runs one polling pass.
            _scanTimer.ScanIterationHandler = IterateThroughScan;
        }

        protected override void InvokeViewUnloaded(object arg)
        {
            base.InvokeViewUnloaded(arg);

            _targetsDiscoveryService.DirectoryItemsResolved -= OnDirectoryItemsResolved;
            // Also detaches the discovery progress handler, which InvokeStartAutoDiscovery
            // attaches rather than the load step.
            _targetsDiscoveryService.DeploymentTargetsAutoResolving -= OnDeploymentTargetsAutoResolving;

            _aptService.FatScanStarted -= OnScanStarted;
            _aptService.FatScanCompleted -= OnScanCompleted;
            _aptService.CancelScanStarted -= OnCancelScanStarted;
        }

        private async void OnLoaded(object o)
        {
            // A null argument also writes the EULA version to the registry. Discovery starts
            // before the domain lookup is awaited, so progress is shown while the name resolves.
            this.Set(() => Loaded, true);

            AppMessages.CMCStatisticsMessages<IApplicationLaunchedRequest>.Send();

            InvokeLoadInitialData(o == null);

            InvokeStartAutoDiscovery(null);

            string name = await this.TryAction(GetCurrentDomainName());

            CurrentUser = _targetsDiscoveryService.GetLoggedInUser();
            // A failed lookup leaves the name null and the content falls back to the user name.
            // "DC=a,DC=b" becomes "a.b".
            CurrentDomainName = name?.Replace("DC=", "").Replace(",", ".");
            RaisePropertyChanged(nameof(CurrentDomainNameContent));
            RaisePropertyChanged(nameof(HasCurrentDomainName));
        }

        private void InvokeLoadInitialData(bool saveRegistry)
        {
            // Three independent background jobs: load a stored email and, if present, mark the
            // user signed in; check for previous scans; and optionally record the EULA version.
            // Each UI change is marshalled with Dispatcher.Invoke because the jobs run off the UI
            // thread.
            ThreadHelper.Instance.RunOnThread(new Action(() =>
            {
                var email = _scanOperationsManager.GetEmail();
                if (!string.IsNullOrEmpty(email))
                {
                    _aptService.InitEmail(new[] { email });
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        Email = email;
                        LogInTxt = Email;
                        LogedIn = true;
                        this.Set(() => HideSubmitEmail, true);
                        _hasEmail = true;
                    }));
                }
            }));

            ThreadHelper.Instance.RunOnThread(() =>
            {
                _previousScansAvailable = _scanOperationsManager.HasPreviousScans();
                System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() => OpenPreviousScansCommand.InvalidateCanExecute()));
            });

            if (saveRegistry)
                ThreadHelper.Instance.RunOnThread(new Action(() =>
                {
                    // The registry view follows the OS bitness, so the value lands in the native
                    // view even from a 32-bit process.
                    using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                        Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                    {
                        using (var key = baseKey.CreateSubKey(@"SOFTWARE\Alveza\THAT"))
                        {
                            var eulaVersion =
                                typeof(EULAVersionAttribute).Assembly.GetEULAVersionAttribute();
                            // Nothing is written when the assembly has no EULA version attribute.
                            if (eulaVersion != null)
                                key.SetValue("EULAVersion", eulaVersion);
                        }
                    }
                }));
        }

        private async Task<string> GetCurrentDomainName()
        {
            // An error reported inside the result becomes null. An exception thrown by the await
            // reaches TryAction in OnLoaded instead.
            var result = await _targetsDiscoveryService.GetCurrentDomainName();

            if (result.Exception != null)
            {
                return null;
            }

            return result.Name;
        }

        private void InvokeStartAutoDiscovery(object arg)
        {
            // Restarting discovery first stops any scan that is still polled. It then resets every
            // scan and grouping flag to its idle value, and attaches the progress handler only
            // after DiscoveryResults has been replaced.
            if (_scanTimer.ScanActive)
            {
                _scanTimer.Stop();
                _aptService.StopScan(new Guid[0]);
            }

            _scanCounterManager.Clear();

            // Here Border1 takes the first color and Border2 the second; InvokeStartScan swaps the
            // pair.
            Border1Brush.Color = Color.FromRgb(42, 128, 185);
            Border2Brush.Color = Color.FromRgb(116, 116, 127);

            this.Set(() => ScanWasOnceStarted, false);

            this.Set(() => SelectDiscoveryResults, (bool?)false);
            GroupEnabled = false;
            IsScanCancelled = false;
            IsScanFailed = false;
            _IsCustomScan = false;
            IsReportEnabled = false;
            RaisedHasUnknowns = false;
            RaisedHasMalwares = false;
            ValkyrieDetailsLinkAvailable = false;
            // Setting false skips the completion branch but still rechecks StartScanCommand.
            IsAutoDiscoveryCompleted = false;
            Percentage = 0;
            IsAutoDiscoveryInProgress = true;
            // Both groupings false leave Uri as it is; it is set to the discovery page below.
            GroupByComputers = false;
            GroupByFiles = false;
            Keyword = null;
            // A new collection is assigned instead of clearing the old one, so the view is rebound
            // through the explicit notification that follows.
            DiscoveryResults = new ObservableCollection<DeploymentTarget>();
            RaisePropertyChanged(nameof(DiscoveryResults));

            StartScanCommand.InvalidateCanExecute();
            StartScanWithDiscoveryResultsCommand.InvalidateCanExecute();

            this.Set(() => Uri, "/Views/DiscoveryResults.xaml");

            _targetsDiscoveryService.DeploymentTargetsAutoResolving += OnDeploymentTargetsAutoResolving;

            _targetsDiscoveryService.StartTargetsAutoDiscovery();
        }

        private void InvokeScanWithDiscoveryResults(object arg)
        {
            // The credentials dialog is seeded with the selected targets so it can decide whether
            // current credentials apply. The scan starts only when the dialog returns true.
            var viewModel = CompositionHelper.Instance.Resolve<StartScanCredentialsViewModel>();

            viewModel.ViewLoadedCommand.Execute(null);
            viewModel.CheckIfCanUseCurrentCredentials(
                DiscoveryResults.Where(a => a.IsSelected)
            );

            var settings = new SettingsWindow { Owner = System.Windows.Application.Current.MainWindow, DataContext = viewModel };
            settings.ShowCredentials = true;
            settings.ShowScanModes = true;
            settings.Header = "Scan Credentials";

            if (settings.ShowDialog() == true)
                StartScanWithDiscoveryResults();
        }

        private void StartScanWithDiscoveryResults()
        {
            // Always a quick scan of the selected discovered targets. The source is stored as IP
            // addresses, which OnScanStarted later reports as a manual trigger.
            _scanCounterManager.Clear();

            var computers = DiscoveryResults
                .Where(a => a.IsSelected)
                .Select(AddComputer)
                .ToArray();

            // The counts include offline targets, but only online ones are polled, and no scan is
            // begun when none is online.
            this.Set(() => TotalItemsCount, computers.Length);
            ScannedItemsCount = 0;
            _onlineItems = computers.Where(item => item.IsOnline).ToArray();
            Computers = new ObservableCollection<IThreatInfoItem>(computers);
            Files = new ObservableCollection<IThreatInfoItem>();
            GroupByComputers = true;
            this.Set(() => ScanWasOnceStarted, true);
            Keyword = null;
            if (_onlineItems.Length != 0)
            {
                var scanKind = ScanKind.Quick;
                IsQuickScan = true;
                var scanOptions = new ScanOptions(_tcpPort, _udpPort, scanKind, Login, Password, true);
                var devicesNames = DiscoveryResults.Where(a => a.IsSelected)
                                    .Select(a => a.IPAddress)
                                    .ToArray();
                _storage.SetValue("DevicesSourceDescription", new DevicesSourceDescription
                {
                    Type = ETargetsDiscovererType.IPAddresses,
                    Description = DevicesSourceDescription.GetNetworkDescription(devicesNames)
                });
                _lastModifiesComputerDate = null;

                scanOptions = new ScanOptions(_tcpPort, _udpPort, scanKind, Login, Password, true);
                scanOptions.CamLogin = SecurityCamCredentials.Instance.Login;
                scanOptions.CamPassword = SecurityCamCredentials.Instance.Password;
                scanOptions.CamLicenseID = SecurityCamCredentials.Instance.LicenseID;

                _aptService.BeginScan(
                            DiscoveryResults.Where(a => a.IsSelected).ToArray(),
                            _storage.GetValue<DevicesSourceDescription>("DevicesSourceDescription", false),
                            scanOptions);

                // The scan state is set after BeginScan and only if no scan is already marked
                // running. The operation id comes later through OnScanStarted.
                if (IsScanInProgress != true)
                {
                    _lastModifiesComputerDate = null;
                    IsScanInProgress = true;
                    IsScanCancelled = false;
                    IsScanFailed = false;
                    IsReportEnabled = false;
                    Percentage = 0;
                }
            }
        }

        private void InvokeStopAutoDiscovery(object arg)
        {
            // Marking completion first detaches the progress handler, so later progress events
            // cannot change the results. The statistic reports the targets found so far as
            // cancelled.
            IsAutoDiscoveryCompleted = true;

            _targetsDiscoveryService.StopTargetsAutoDiscovery();

            AppMessages.CMCStatisticsMessages<IAutoDiscoveryFinishedRequest>.Send(request =>
            {
                request.CountOfPotentiallyScanableDiscoveredComputers = DiscoveryResults.Count;
                request.DiscoveryStatus = DiscoveryStatus.Cancelled;
            });
        }

        private void OnDeploymentTargetsAutoResolving(object sender, DeploymentTargetResolvingEventArgs e)
        {
            // An error ends handling at once with a failed statistic, and progress is not updated.
            if (e.Error != null)
            {
                HandleNetworkConnectionError(e.Error);
                AppMessages.CMCStatisticsMessages<IAutoDiscoveryFinishedRequest>.Send(request =>
                {
                    request.CountOfPotentiallyScanableDiscoveredComputers = DiscoveryResults.Count;
                    request.DiscoveryStatus = DiscoveryStatus.Failed;
                });
                return;
            }

            // A local computer is accepted only while no local entry exists, so it appears once.
            // Every accepted target rechecks the scan command when its selection changes.
            if (e.Target != null &&
                (!e.Target.IsLocalComputer || DiscoveryResults.All(a => !a.IsLocalComputer)))
            {
                e.Target.SelectAction = _ =>
                {
                    StartScanWithDiscoveryResultsCommand.InvalidateCanExecute();
                };

                DiscoveryResults.Add(e.Target);

                _scanCounterManager.AddComputer();

                // A new target turns a fully checked select-all into the indeterminate null state.
                if (SelectDiscoveryResults == true)
                    this.Set(() => SelectDiscoveryResults, (bool?)null);

                StartScanWithDiscoveryResultsCommand.InvalidateCanExecute();
            }

            // Progress arrives as a fraction, so 0.25 gives 25. Events without a target still move
            // progress, and reaching 100 within 0.0001 completes discovery and sends the OK
            // statistic.
            Percentage = e.Progress * 100;

            if (Math.Abs(Percentage - 100) < 0.0001)
            {
                IsAutoDiscoveryCompleted = true;
                AppMessages.CMCStatisticsMessages<IAutoDiscoveryFinishedRequest>.Send(request =>
                {
                    request.CountOfPotentiallyScanableDiscoveredComputers = DiscoveryResults.Count;
                    request.DiscoveryStatus = DiscoveryStatus.OK;
                });
            }
        }

        private void InvokeOpenPreviousScans(object arg)
        {
            // With an open previous-scans instance and no keyword, the list is only shown again.
            // Otherwise the list loads on a worker with the keyword as a filter, and IsBusy stays
            // true until DispatcherOperationCompleted runs.
            if (PreviousScansViewModel != null && arg == null)
            {
                PreviousScansViewModel.GroupEnabled = false;
                PreviousScansViewModel.Uri = "/Views/Scan/PreviousScanResults.xaml";

                RaisePropertyChanged(nameof(PreviousScansViewModel));
            }
            else
            {
                IsBusy = true;

                var op = ThreadHelper.Instance.RunOnThreadDelayed(new Action(() => _scanOperationsManager.GetPreviousScans(arg as string)));
                op.Completed += DispatcherOperationCompleted;
                op.Priority = DispatcherPriority.Normal;
            }
        }

        private void InvokeSearchPreviousScans(object arg)
        {
            // Runs on the current-scan instance but reads and writes the previous-scans one.
            // Passing a non-null string forces the reload branch even for an empty keyword.
            PreviousScansViewModel._isSearchInitiated = PreviousScansViewModel.HasScanKeyword;
            InvokeOpenPreviousScans(PreviousScansViewModel.ScanKeyword ?? string.Empty);
        }

        private void InvokeCleanScanKeyword(object arg)
        {
            PreviousScansViewModel.ScanKeyword = null;
            // Clearing reloads only if the last search used a keyword; otherwise the list on
            // screen is already unfiltered.
            if (PreviousScansViewModel._isSearchInitiated) InvokeSearchPreviousScans(arg);
        }

        private void DispatcherOperationCompleted(object sender, EventArgs e)
        {
            // Shared completion handler for list loads and detail loads. The first completion
            // creates and loads the previous-scans instance. Later ones merge a returned scan
            // result, or just refresh ScanOperations when the operation produced nothing, as a
            // list load does.
            if (PreviousScansViewModel == null)
            {
                var viewModel = CompositionHelper.Instance.Resolve<MainViewModel>();
                viewModel.Uri = "/Views/Scan/PreviousScanResults.xaml";
                PreviousScansViewModel = viewModel;
                PreviousScansViewModel.ViewLoadedCommand.Execute(null);

                RaisePropertyChanged(nameof(PreviousScansViewModel));
                RaisePropertyChanged(nameof(CurrentScanAvailable));
                RaisePropertyChanged(nameof(IsReportEnabled));
            }
            else
            {
                var op = sender as DispatcherOperation;

                if (op?.Result != null)
                    MergeScanOperationResult(op.Result as IScanOperationResult);
                else RaisePropertyChanged(nameof(ScanOperations));
            }

            IsBusy = false;
        }

        private void InvokeOpenCurrentScan(object arg)
        {
            // Unloads the previous-scans instance so it drops its service subscriptions, then
            // releases it. The notifications switch DataContextSwitcher and the report flag back
            // to this instance.
            PreviousScansViewModel.ViewUnloadedCommand.Execute(null);
            PreviousScansViewModel = null;

            RaisePropertyChanged(nameof(PreviousScansViewModel));
            RaisePropertyChanged(nameof(CurrentScanAvailable));
            RaisePropertyChanged(nameof(IsReportEnabled));
        }

        private void InvokeOpenPreviousScanDetails(object arg)
        {
            var operation = arg as ScanOperation;

            // Only operations that carry a detail loader are opened. The loader runs off the UI
            // thread, and its result reaches MergeScanOperationResult through
            // DispatcherOperationCompleted.
            if (operation?.LoadDetailsFunc != null)
            {
                IsBusy = true;

                var op = ThreadHelper.Instance.RunOnThreadDelayed(() => operation.LoadDetailsFunc.Invoke(operation));
                op.Completed += DispatcherOperationCompleted;
                op.Priority = DispatcherPriority.Normal;
            }
        }

        private void MergeScanOperationResult(IScanOperationResult result)
        {
            // Counters are rebuilt as one diff applied to cleared counters, so they end up equal
            // to the stored totals of the operation.
            var diff = new ScanCounterDiff
            {
                MalwareDiff = result.ScanOperation.MaliciousCount,
                UnknownDiff = result.ScanOperation.UnknownsCount,
                NotAnalyzedDiff = result.ScanOperation.NotAnalyzedCount,
                InProgressDiff = result.ScanOperation.InAnalysisCount,
                CleanDiff = result.ScanOperation.CleanCount
            };

            // When this method runs on the UI thread, the queued work runs after it returns, so
            // RaisedHasUnknowns sees IsScanFailed and IsScanCancelled as they are set below.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                PreviousScansViewModel._scanCounterManager.Clear();

                PreviousScansViewModel._scanCounterManager.UpdateCounters(diff);

                PreviousScansViewModel.RaisedHasMalwares = PreviousScansViewModel._scanCounterManager.HasMalwares;

                if (!PreviousScansViewModel.RaisedHasMalwares)
                    PreviousScansViewModel.RaisedHasUnknowns =
                          PreviousScansViewModel._scanCounterManager.HasUnknowns
                        || PreviousScansViewModel._scanCounterManager.HasNotAnalyzed
                        || PreviousScansViewModel._scanCounterManager.HasInProgress
                        || PreviousScansViewModel.IsScanFailed
                        || PreviousScansViewModel.IsScanCancelled;
            }));

            PreviousScansViewModel.ScannedItemsCount = result.ScanOperation.ComputersScanned;
            PreviousScansViewModel.TotalItemsCount = result.ScanOperation.TotalComputersScanned;
            PreviousScansViewModel.IsScanCancelled = result.ScanOperation.IsCancelled;
            PreviousScansViewModel.IsScanFailed = result.ScanOperation.IsFailed;
            PreviousScansViewModel.ValkyrieDetailsLink = result.ScanOperation.ValkyrieOperationInfo?.DetailedLink;

            MergeScanComputerResults(result.ComputerResults);

            PreviousScansViewModel.Keyword = null;
            // Pinning Percentage at 100 makes the header show a finished state and leaves it
            // untouched by polling averages.
            PreviousScansViewModel.Percentage = 100;
            PreviousScansViewModel.GroupByComputers = true;
            PreviousScansViewModel.ValkyrieDetailsLinkAvailable = !string.IsNullOrEmpty(result.ScanOperation.ValkyrieOperationInfo?.DetailedLink);
        }

        private void MergeScanComputerResults(IFatScanComputerResult[] results)
        {
            // Each bad file yields two separate items. One is added under its computer. The other
            // goes to Files, where entries are merged by SHA-1 ignoring case and list child
            // computer items that point back through Parent. Example: the same SHA-1 on hosts A
            // and B gives one file entry with two computer children.
            var list = results.ToList();
            list.Sort(new ScanComputerResultComparer());

            PreviousScansViewModel.Computers = new ObservableCollection<IThreatInfoItem>();
            PreviousScansViewModel.Files = new ObservableCollection<IThreatInfoItem>();

            foreach (var computerResult in list)
            {
                // Stored computers are shown as finished, with both progress values fixed at 100.
                var item = new ThreatInfoItem
                {
                    IsComputer = true,
                    IsOnline = computerResult.IsOnline,
                    IsLocal = computerResult.IsLocal,
                    Name = computerResult.Name,
                    IpAddress = computerResult.IpAddress,
                    TotalFilesCount = computerResult.TotalFilesCount,
                    UnknownFilesCount = computerResult.UnknownFilesCount,
                    MalwareFilesCount = computerResult.MalwareFilesCount,
                    CleanFilesCount = computerResult.CleanFilesCount,
                    PendingFilesCount = computerResult.InAnalysisFilesCount,
                    NotAnalyzedFilesCount = computerResult.NotAnalyzedFilesCount,
                    ValkyrieProgressPercentage = 100,
                    RemoteScanningPercentage = 100,
                    ScanStage = computerResult.ScanStage,
                    StatusMessageSystem = computerResult.StatusMessage
                };

                foreach (var fatFileResult in computerResult.BadFiles)
                {
                    var badFileItem = new BadFileItem
                    {
                        Name = fatFileResult.Path,
                        Size = fatFileResult.Size,
                        Sha1 = fatFileResult.Sha1,
                        Product = fatFileResult.Product,

                        Accessed = fatFileResult.Accessed,
                        Copyright = fatFileResult.Copyright,
                        Description = fatFileResult.Description,
                        Created = fatFileResult.Created,
                        Modified = fatFileResult.Modified,
                        Cloud = fatFileResult.Cloud,
                        Version = fatFileResult.Version,
                        Signer = fatFileResult.Signer,
                        Attributes = fatFileResult.Attributes
                    };

                    Func<BadFileItem, IFatFileResult, ThreatInfoItem> createThreatInfoItem = (bfi, ffr) =>
                    {
                        var threatItem = new ThreatInfoItem(bfi);
                        // Verdict details are copied only when the file carries a verdict value.
                        if (ffr.ValkyrieVerdictValue != null)
                        {
                            threatItem.ValkyrieVerdict = ffr.ValkyrieVerdictValue.Value;
                            threatItem.OperationStatus = ffr.OperationStatus;
                            threatItem.MalwareProbabilityValue = ffr.MalwareProbabilityValue;
                            threatItem.SkipReason = ffr.SkipReason;
                            threatItem.IsWhiteListed = ffr.IsWhiteListed;
                        }

                        return threatItem;
                    };

                    var ti = createThreatInfoItem(badFileItem, fatFileResult);
                    // A canceled verdict on a file that needs checking marks the whole computer
                    // canceled, which Header then reports as Scan Canceled.
                    if (ti.ShouldCheckOnValkyrie && ti.ValkyrieVerdict == ValkyrieVerdict.Canceled)
                    {
                        item.ScanStage = ScanStage.OperationCanceled;
                        item.StatusMessageSystem = "Scan operation was canceled.";
                    }
                    item.AddFile(ti);

                    // A fresh item is built for the Files list instead of sharing the one added to
                    // the computer.
                    ti = createThreatInfoItem(badFileItem, fatFileResult);
                    var existingFileItem = PreviousScansViewModel.Files.FirstOrDefault(a
                        => string.Equals(a.BadFile.Sha1, ti.BadFile.Sha1, StringComparison.OrdinalIgnoreCase));

                    var computerItem = new ThreatInfoItem
                    {
                        IpAddress = computerResult.IpAddress,
                        ComputerGuid = computerResult.TargetUid,
                        Name = computerResult.Name,
                        ShortName = ti.Name,
                        IsComputer = true
                    };

                    if (existingFileItem != null)
                    {
                        computerItem.Parent = existingFileItem;
                        existingFileItem.Computers.Add(computerItem);
                    }
                    else
                    {
                        computerItem.Parent = ti;
                        ti.Computers = new ObservableCollection<IThreatInfoItem> { computerItem };
                        PreviousScansViewModel.Files.Add(ti);
                    }
                }

                PreviousScansViewModel.Computers.Add(item);
            }
        }

        private void InvokeStartScan(object arg)
        {
            // The argument must be a bool, true for a quick scan. Results and flags are reset,
            // then the checked directory items from storage are resolved asynchronously, and
            // OnDirectoryItemsResolved continues the start. With no checked deployment items
            // nothing more happens.
            this.IsQuickScan = (bool)arg;

            Border2Brush.Color = Color.FromRgb(42, 128, 185);
            Border1Brush.Color = Color.FromRgb(116, 116, 127);

            _scanCounterManager.Clear();

            this.Set(() => FilterReset, (bool?)null);

            Files = new ObservableCollection<IThreatInfoItem>();
            Computers = new ObservableCollection<IThreatInfoItem>();

            RaisedHasUnknowns = false;
            RaisedHasMalwares = false;
            ValkyrieDetailsLinkAvailable = false;
            _onlineItems = new IThreatInfoItem[0];
            SelectedItem = null;
            Percentage = 0;
            IsScanCancelled = false;
            IsScanFailed = false;
            IsReportEnabled = false;
            GroupByComputers = true;

            var checkedItems = _storage.GetValue<ICollection<object>>("CheckedDirectoryItems", true);

            if (checkedItems != null)
            {
                var array = checkedItems.OfType<DeploymentItem>().ToArray();

                if (array.Length > 0)
                {
                    IsBusy = true;
                    // Null marks the resolution phase: Header shows the discovery text and Stop
                    // stays disabled until the items resolve.
                    IsScanInProgress = null;
                    this.Set(() => ScanWasOnceStarted, true);
                    Keyword = null;
                    var viewModel = CompositionHelper.Instance.Resolve<StartScanDomainViewModel>();
                    // Directory credentials are passed only on the Domain wizard step, together
                    // with this instance.
                    _targetsDiscoveryService.ResolveDirectoryItems(array,
                                                                    CurrentStep == WizardStepEnum.Domain
                                                                        ? viewModel.ActiveDirectoryLogin
                                                                        : null,
                                                                    CurrentStep == WizardStepEnum.Domain
                                                                        ? viewModel.ActiveDirectoryPassword
                                                                        : null, this);
                }
            }
        }

        private void InvokeStopScan(object arg)
        {
            // Ignored when nothing is running. A Guid[] argument is passed on as the targets to
            // stop, and any other argument becomes an empty array.
            if (!IsAnyScanInProgress)
                return;

            var targets = arg != null && arg is Guid[] ? (Guid[])arg : new Guid[] { };
            _aptService.StopScan(targets);
        }

        /// <summary>
        /// Handler for the service's completion event. It only records an error; the end of a scan
        /// is detected by IterateThroughScan when Percentage reaches 100.
        /// </summary>
        private void OnScanCompleted(object sender, ErrorEventArgs e)
        {
            if (e.Error != null)
            {
                // An error only sets _isFailed here, until the next scan starts. The next polling
                // pass uses it to fail unfinished computers.
                _isFailed = true;
                ErrorOccurred?.Invoke(this, new DomainEventArgs(null, e.Error));
            }
        }

        private void OnScanCompleted()
        {
            // Runs once per scan, because it requires IsScanInProgress to be true and then sets it
            // false. A scan where no computer completed counts as failed.
            if (IsScanInProgress == true)
            {
                IsScanInProgress = false;

                _storage.SetValue("OperationGuid", _operationGuid);

                if (ScannedItemsCount == 0)
                {
                    IsScanFailed = true;

                    RaisePropertyChanged(nameof(Header));
                    RaisePropertyChanged(nameof(ComputersHeader));
                }

                // Reports are enabled when at least one computer completed or was canceled.
                IsReportEnabled = Computers.Any(a => a.ScanStage == ScanStage.OperationCompleted
                        || a.ScanStage == ScanStage.OperationCanceled);

                ValkyrieDetailsLinkAvailable = _aptService.GetValkyrieDetailsLink() != null;

                CancelInProgress = false;

                if (!_previousScansAvailable)
                {
                    _previousScansAvailable = _scanOperationsManager.HasPreviousScans();
                    OpenPreviousScansCommand.InvalidateCanExecute();
                }

                AppMessages.CMCStatisticsMessages<IScanFinishedRequest>.Send(request =>
                {
                    request.CountOfSuccessScans = ScannedItemsCount;
                    request.CountOfUnknownFiles = _scanCounterManager.UnknownsCount;
                    request.CountOfMaliciousFiles = _scanCounterManager.MalwaresCount;
                    request.CountOfFailedScans = _computers.Count(c => c.ScanStatusAsEnum == ScanStatusEnum.Failed);
                    // The statistic checks cancel before failure, so a cancelled scan with no
                    // completed computer is reported as cancelled.
                    if (IsScanCancelled)
                        request.ScanStatus = APTAT.Core.CMC.ScanStatus.Cancelled;
                    else if (IsScanFailed)
                        request.ScanStatus = APTAT.Core.CMC.ScanStatus.Failed;
                    else
                        request.ScanStatus = APTAT.Core.CMC.ScanStatus.Success;
                });

                ScanProcessCompleted?.Invoke(this, new DomainEventArgs());
            }
        }

        private IThreatInfoItem AddComputer(IComputer target)
        {
            var computerItem = new ThreatInfoItem(target);
            // Each status update flips FilterReset (null or false to true, true to false), so
            // bound views always see a changed value and filter again.
            computerItem.ScanStatusUpdated = () =>
                this.Set(() => FilterReset, (bool?)!FilterReset.GetValueOrDefault());

            return computerItem;
        }

        private void OnDirectoryItemsResolved(object sender, DirectoryItemsResolvedEventArgs e)
        {
            IsBusy = false;
            // The scan state leaves the null resolution phase here, before the error check.
            // HandleNetworkConnectionError sets it false again on failure.
            IsScanInProgress = true;

            if (e.Exception != null)
            {
                HandleNetworkConnectionError(e.Exception);
                return;
            }

            if (e.Items == null)
                return;

            var computers = e.Items.Select(AddComputer).ToArray();

            var itemLocal = computers.FirstOrDefault(item => item.IsLocal);

            // The order is the local computer first, then other online computers, then offline
            // ones; Union drops repeats. Example: [B offline, L local, C online] gives polled [L,
            // C] and Computers [L, C, B]. The local computer is polled even if it is not marked
            // online.
            if (itemLocal != null)
                _onlineItems = new[] { itemLocal }.Union(computers.Where(item => item.IsOnline && !item.IsLocal)).ToArray();
            else _onlineItems = computers.Where(item => item.IsOnline).ToArray();
            computers = _onlineItems.Union(computers.Where(item => !item.IsOnline)).ToArray();

            Computers = new ObservableCollection<IThreatInfoItem>(computers);
            this.Set(() => TotalItemsCount, computers.Length);
            ScannedItemsCount = 0;

            foreach (var computer in Computers)
            {
                if (!computer.IsOnline)
                {
                    computer.StatusMessageSystem = "This computer is not accessible.";
                }
            }

            // Quick or full follows IsQuickScan, but stored CustomScanOptions override both with a
            // folder list and the critical-areas setting, and mark the scan as custom for the
            // statistics.
            var scanKind = ScanKind.Quick;
            if (IsQuickScan)
            {
                scanKind = ScanKind.Quick;
            }
            else
            {
                scanKind = ScanKind.Full;
            }

            _IsCustomScan = false;

            ScanOptions scanOptions;
            if (_storage.ContainsKey("CustomScanOptions"))
            {
                var customScanOptions = _storage.GetValue<CustomScanOptions>("CustomScanOptions", true);
                _IsCustomScan = true;
                scanKind = ScanKind.Custom;

                scanOptions = new ScanOptions(_tcpPort, _udpPort,
                                              customScanOptions.FolderItems.Select(f => f.FullName).ToArray(),
                                              customScanOptions.ScanCriticalAreas,
                                              Login, Password, false);
            }
            else
            {
                scanOptions = new ScanOptions(_tcpPort, _udpPort, scanKind, Login, Password, false);
            }
            scanOptions.CamLogin = SecurityCamCredentials.Instance.Login;
            scanOptions.CamPassword = SecurityCamCredentials.Instance.Password;
            scanOptions.CamLicenseID = SecurityCamCredentials.Instance.LicenseID;

            _lastModifiesComputerDate = null;

            _aptService.BeginScan(
                            computers.Select(item => item.DeploymentTarget).ToArray(),
                            _storage.GetValue<DevicesSourceDescription>("DevicesSourceDescription", false),
                            scanOptions);

            // With no computer to poll, the scan is marked finished right after BeginScan.
            if (_onlineItems.Length == 0)
            {
                IsScanInProgress = false;
            }
        }

        private void OnScanStarted(object sender, ScanStartedEventArgs e)
        {
            // Resets the watermarks and counters and starts the timer, so the first pass asks for
            // everything of the new operation.
            _operationGuid = e.OperationUid;
            _lastModifiesComputerDate = null;
            // An error of an earlier scan does not fail this one.
            _isFailed = false;
            _scanCounterManager.Clear();
            _scanTimer.Start();

            AppMessages.CMCStatisticsMessages<IScanStartedRequest>.Send(request =>
            {
                request.TotalCountOfDiscoveredComputers = TotalItemsCount;
                request.CountOfScannedComputers = _onlineItems?.Length ?? 0;

                var devicesSourceDescription = _storage.GetValue<DevicesSourceDescription>("DevicesSourceDescription", false);
                ETargetsDiscovererTypeRequest targetsDiscovererTypeRequest;
                // The stored source type maps one to one onto the statistic value, and any other
                // type throws. Only an IP-address source counts as a manual trigger.
                switch (devicesSourceDescription.Type)
                {
                    case ETargetsDiscovererType.XMLFile:
                        targetsDiscovererTypeRequest = ETargetsDiscovererTypeRequest.FromXml;
                        break;
                    case ETargetsDiscovererType.CSVFile:
                        targetsDiscovererTypeRequest = ETargetsDiscovererTypeRequest.FromCsv;
                        break;
                    case ETargetsDiscovererType.ActiveDirectory:
                        targetsDiscovererTypeRequest = ETargetsDiscovererTypeRequest.ActiveDirectory;
                        break;
                    case ETargetsDiscovererType.PreviousScan:
                        targetsDiscovererTypeRequest = ETargetsDiscovererTypeRequest.PreviousScans;
                        break;
                    case ETargetsDiscovererType.IPAddresses:
                        targetsDiscovererTypeRequest = ETargetsDiscovererTypeRequest.IpAddresses;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("targetsDiscovererType");
                }
                request.ScanTarget = targetsDiscovererTypeRequest;

                var scanType = IsQuickScan ? APTAT.Core.CMC.ScanType.QuickScan : APTAT.Core.CMC.ScanType.FullScan;
                if (_IsCustomScan)
                    scanType = APTAT.Core.CMC.ScanType.CustomScan;

                request.ScanType = scanType;

                request.ScanTriggerType = devicesSourceDescription.Type == ETargetsDiscovererType.IPAddresses
                    ? APTAT.Core.CMC.ScanTriggerType.Manual
                    : APTAT.Core.CMC.ScanTriggerType.Scheduled;
            });
        }

        private void OnCancelScanStarted(object sender, CancelEventArgs e)
        {
            // Ignored when no scan is being polled. Otherwise the flags are set, and the next
            // IterateThroughScan moves unfinished computers to cancelling or canceled.
            if (_scanTimer.ScanActive)
            {
                CancelInProgress = true;
                IsScanCancelled = true;
                IsValkyrieError = e.IsProxyError;
            }
        }

        private void IterateThroughScan()
        {
            // One polling pass. The timer is stopped for the pass and restarted at the end, so
            // passes never overlap. Changed rows are applied to each polled computer, counters
            // change by one accumulated diff, Percentage becomes the mean progress, and the scan
            // completes when it reaches 100.
            if (!_scanTimer.ScanActive)
                return;

            _scanTimer.Stop();

            var result = _aptService.GetModifiedResultsForOperation(_operationGuid,
                                                                _lastModifiesComputerDate,
                                                                _lastModifiesFlsVerdictDate,
                                                                _lastModifiesValkyrieVerdictDate);

            // Keyed by target id. Each polled computer looks up its own row and finds none when
            // nothing changed for it.
            var computers = result.Computers.ToDictionary(c => c.TargetUid);
            var files = result.Files;

            if (files.Any())
            {
                // Max ignores null dates; when every date is null, the old watermark is kept.
                _lastModifiesValkyrieVerdictDate = files.Max(v => v.ValkyrieModifiedDate) ?? _lastModifiesValkyrieVerdictDate;
                _lastModifiesFlsVerdictDate = files.Max(v => v.FlsVerdictModifiedDate) ?? _lastModifiesFlsVerdictDate;
            }

            if (computers.Any())
            {
                _lastModifiesComputerDate = computers.Values.Max(c => c.Modified);
            }

            var scannedItemsCount = 0;
            var completedCount = 0;
            var totalProgressPercentage = 0D;

            IScanCounterDiff counterDiff = new ScanCounterDiff();

            foreach (var threatInfoItem in _onlineItems)
            {
                IScanResultItem scanResultItem = null;

                computers.TryGetValue(threatInfoItem.ComputerGuid, out scanResultItem);

                // Computers already in a terminal stage are no longer updated from computer rows.
                if (threatInfoItem.ScanStage != ScanStage.OperationFailed &&
                    threatInfoItem.ScanStage != ScanStage.OperationCompleted &&
                    threatInfoItem.ScanStage != ScanStage.OperationCanceled)
                {
                    if (scanResultItem != null)
                    {
                        if (scanResultItem.ScanStage == ScanStage.OperationCompleted)
                        {
                            // Files are attached only when the computer reports completion and has
                            // none yet, so later passes do not add them twice. As in
                            // MergeScanComputerResults, each bad file gets one item under the
                            // computer and one merged by SHA-1 into Files.
                            if (scanResultItem.BadFiles.Any() && threatInfoItem.Items.Count == 0)
                            {
                                foreach (var badFile in scanResultItem.BadFiles)
                                {
                                    var fileItem = new ThreatInfoItem(badFile);
                                    threatInfoItem.AddFile(fileItem);

                                    fileItem = new ThreatInfoItem(badFile);
                                    var existingFileItem = Files.FirstOrDefault(a
                                        => string.Equals(a.BadFile.Sha1, fileItem.BadFile.Sha1, StringComparison.OrdinalIgnoreCase));

                                    var computerItem = new ThreatInfoItem
                                    {
                                        IpAddress = threatInfoItem.IpAddress,
                                        ComputerGuid = threatInfoItem.ComputerGuid,
                                        Name = threatInfoItem.Name,
                                        ShortName = fileItem.Name,
                                        IsComputer = true
                                    };

                                    if (existingFileItem != null)
                                    {
                                        computerItem.Parent = existingFileItem;
                                        existingFileItem.Computers.Add(computerItem);
                                    }
                                    else
                                    {
                                        computerItem.Parent = fileItem;
                                        fileItem.Computers = new ObservableCollection<IThreatInfoItem> { computerItem };
                                        Files.Add(fileItem);
                                    }
                                }
                            }

                            threatInfoItem.RemoteScanCompleted();
                        }

                        // This computer's counter changes are added to counterDiff and applied
                        // after the loop.
                        threatInfoItem.UpdateCounters(scanResultItem, counterDiff);
                    }
                }


                if (threatInfoItem.ScanStage == ScanStage.OperationFailed ||
                    threatInfoItem.ScanStage == ScanStage.OperationCompleted ||
                    threatInfoItem.ScanStage == ScanStage.OperationCanceled)
                    ++scannedItemsCount;

                // Verdicts are pushed into each computer's files on every pass that returned any.
                if (result.Files.Any())
                    threatInfoItem.UpdateVerdictForFiles(result.Files, counterDiff);

                var percent = threatInfoItem.TotalProgressPercentage;

                // On cancel, an unfinished computer moves to cancelling if it is scanning and is
                // otherwise set canceled, and its file counts are subtracted. The diff so far,
                // including earlier computers' changes, is applied at once and restarted.
                if (IsScanCancelled && percent < 100 &&
					threatInfoItem.ScanStage != ScanStage.OperationCancelling &&
                    threatInfoItem.ScanStage != ScanStage.OperationCanceled)
                {
                    if (threatInfoItem.ScanStage == ScanStage.ScanInProgress)
                        threatInfoItem.ScanStage = ScanStage.OperationCancelling;
                    else
                        threatInfoItem.TrySetCancelledStatus(IsValkyrieError);

                    counterDiff.MalwareDiff += -1 * threatInfoItem.MalwareFilesCount;
                    counterDiff.CleanDiff += -1 * threatInfoItem.CleanFilesCount;
                    counterDiff.InProgressDiff += -1 * threatInfoItem.PendingFilesCount;
                    counterDiff.UnknownDiff += -1 * threatInfoItem.UnknownFilesCount;
                    counterDiff.NotAnalyzedDiff += -1 * threatInfoItem.NotAnalyzedFilesCount;

                    _scanCounterManager.UpdateCounters(counterDiff);
                    RaisedHasMalwares = _scanCounterManager.HasMalwares;
                    counterDiff = new ScanCounterDiff();
                }

                // After a scan error, any computer below 100 is set failed and its progress is
                // read again before it enters the average.
                if (_isFailed && percent < 100)
                {
                    threatInfoItem.TrySetFailedStatus();
                    percent = threatInfoItem.TotalProgressPercentage;
                }

                // Only computers that completed at 100 percent count as scanned; failed and
                // canceled ones do not.
                if (percent == 100 && threatInfoItem.ScanStage == ScanStage.OperationCompleted)
                    ++completedCount;

                totalProgressPercentage += percent;
            }

            // Once Percentage reaches 100 it is no longer recomputed. Example: three polled
            // computers at 100, 50 and 0 percent give 50.
            if (Math.Abs(Percentage - 100) > 0.0001 && _onlineItems.Length > 0)
                Percentage = totalProgressPercentage / _onlineItems.Length;

            // Files entries are separate objects merged by SHA-1, so they receive verdicts here,
            // apart from the items under computers.
            foreach (var verdict in result.Files)
            {
                var fileItems = Files
                    .Where(i => String.Equals(i.BadFile.Sha1, verdict.Sha1, StringComparison.OrdinalIgnoreCase))
                    .ToArray();

                foreach (var fileItem in fileItems)
                {
                    fileItem.UpdateFileVerdict(verdict);
                }
            }

            _scanCounterManager.UpdateCounters(counterDiff);

            // New malware or unknowns found after the scan finished are reported as a separate
            // statistic.
            if (IsScanInProgress == false && (counterDiff.MalwareDiff > 0 || counterDiff.NewUnknownFilesCount > 0))
            {
                AppMessages.CMCStatisticsMessages<IScanUpdatedRequest>.Send(request =>
                {
                    request.CountOfNewMaliciousFilesAfterTheScanWasFinished = counterDiff.MalwareDiff;
                    request.CountOfNewUnknownFilesAfterTheScanWasFinished = counterDiff.NewUnknownFilesCount;
                });
            }

            ScannedItemsCount = completedCount;
            // Malware, once raised, is not recomputed and clears the unknowns flag. Unknowns are
            // raised for unknown, not analyzed or pending files, or for a failed or canceled scan.
            if (!RaisedHasMalwares)
            {
                RaisedHasMalwares = _scanCounterManager.HasMalwares;
                if (!RaisedHasMalwares)
                    RaisedHasUnknowns =
                          _scanCounterManager.HasUnknowns
                        || _scanCounterManager.HasNotAnalyzed
                        || _scanCounterManager.HasInProgress
                        || IsScanFailed
                        || IsScanCancelled;
                else RaisedHasUnknowns = false;
            }
            // Completion is checked after this pass's counters are final. The timer restarts
            // afterwards, so verdicts keep updating after the scan is done.
            if (Math.Abs(Percentage - 100) < 0.0001)
            {
                OnScanCompleted();
            }

            _scanTimer.Start();
        }

        public Predicate<object> FilterPredicate
        {
            get
            {
                // There are three modes: grouped by computers, grouped by files, and otherwise the
                // discovery list of DeploymentTarget items matched by DNS name, name or IP. In the
                // grouped modes a child row is judged by its parent's name or IP, and in file
                // grouping also by its parent file's category.
                return item =>
                {
                    if (item == null)
                        return false;

                    if (GroupByComputers)
                    {
                        var ti = item as IThreatInfoItem;
                        return ti.IsComputer
                            ? FilterComputerByOrders(ti)
              && ti.NameAndIpAddress.ContainsString(Keyword)
                            : FilterFileByOrders(ti) && ti.Parent.NameAndIpAddress.ContainsString(Keyword);
                    }

                    if (GroupByFiles)
                    {
                        var ti = item as IThreatInfoItem;
                        return !ti.IsComputer
                            ? FilterFileByOrders(ti) && ti.NameAndIpAddress.ContainsString(Keyword)
                            : FilterFileByOrders(ti.Parent) && ti.Parent.NameAndIpAddress.ContainsString(Keyword);
                    }

                    var computer = item as DeploymentTarget;
                    return computer.DnsName.ContainsString(Keyword) ||
                           computer.Name.ContainsString(Keyword) ||
                           computer.IPAddress.ContainsString(Keyword);
                };
            }
        }

        private bool FilterComputerByOrders(IThreatInfoItem item)
        {
            // No selected orders means no filtering. Otherwise a computer passes if it has files
            // in any selected category, and NotAnalyzed matches only completed computers with
            // failed files. Example: orders [Malware, Unknown] keep a computer with one unknown
            // file.
            if (FilterOrders == null || !FilterOrders.Any())
                return true;

            var orders = FilterOrders.ToArray();
            foreach (var order in orders)
            {
                if ((item.HasClean && order == (int)CounterOrder.Clean)
                    || (item.HasMalwares && order == (int)CounterOrder.Malware)
                    || (item.HasUnknowns && order == (int)CounterOrder.Unknown)
                    || (item.HasFailed && item.ScanStage == ScanStage.OperationCompleted && order == (int)CounterOrder.NotAnalyzed)
                    || (item.HasPending && order == (int)CounterOrder.InProgress)
                    )
                {
                    return true;
                }
            }

            return false;
        }

        private bool FilterFileByOrders(IThreatInfoItem item)
        {
            // Same rule for a single file, using its own state flags instead of the computer's.
            if (FilterOrders == null || !FilterOrders.Any())
                return true;

            var orders = FilterOrders.ToArray();
            foreach (var order in orders)
            {
                if ((item.Clean && order == (int)CounterOrder.Clean)
                    || (item.IsMalware && order == (int)CounterOrder.Malware)
                    || (item.IsUnknown && order == (int)CounterOrder.Unknown)
                    || (item.Failed && order == (int)CounterOrder.NotAnalyzed)
                    || (item.Pending && order == (int)CounterOrder.InProgress)
                    )
                {
                    return true;
                }
            }

            return false;
        }

        public void OnPortChanged(int udpPort, int tcpPort)
        {
            _aptService.UpdateFlsPorts(udpPort, tcpPort);
        }

        public async void InvokeSubmitEmail(object arg)
        {
            // The busy flag is raised before the await and cleared after it, each time with
            // command and header refreshes.
            _submitingEmail = true;
            SubmitEmailCommand.InvalidateCanExecute();
            RaisePropertyChanged(nameof(SubmitHeader));
            RaisePropertyChanged(nameof(NotSubmitingEmail));
            var result = await _aptService.SubmitEmailAsync(Email.Split(',', ';'));
            if (result.IsSucceeded)
            {
                // On success the email becomes the account text when the registration model has
                // neither user name nor licence id, or has both and the email is non-empty. A
                // failure is reported through ErrorOccurred instead.
                if(_ValkyrieViewModel.UserName == string.Empty && _ValkyrieViewModel.LicenseId == string.Empty)
                {
                    LogInTxt = Email;
                    LogedIn = true;
                }
                if (Email != string.Empty && _ValkyrieViewModel.UserName != string.Empty && _ValkyrieViewModel.LicenseId != string.Empty)
                {
                    LogInTxt = Email;
                    LogedIn = true;
                }
                
                // Tells a first submission (Added) from a later one (Changed).
                if (_hasEmail)
                    AppMessages.CMCStatisticsMessages<IEmailActionRequest>.Send(request =>
                    {
                        request.EmailAction = EmailAction.Changed;
                    });
                else
                    AppMessages.CMCStatisticsMessages<IEmailActionRequest>.Send(request =>
                    {
                        request.EmailAction = EmailAction.Added;
                    });
                this.Set(() => HideSubmitEmail, true);
                _hasEmail = true;
            }
            else
                ErrorOccurred?.Invoke(this, new DomainEventArgs(null,
                    new InvalidOperationException(result.ErrorMessage)));
            _submitingEmail = false;
            this.SubmitEmailCommand.InvalidateCanExecute();
            RaisePropertyChanged(nameof(SubmitHeader));
            RaisePropertyChanged(nameof(NotSubmitingEmail));
        }

        public void SetReportKind(Services.ReportKind kind)
        {
            // Stored under ReportKind for the report screens to read.
            _storage.SetValue("ReportKind", kind);
        }

        public async void OnAppClose(Action action)
        {
            // During discovery, discovery is stopped and the close action runs at once. During a
            // scan only a stop is requested, and the action is not called here. When idle, the
            // service's closing work is awaited before the action runs.
            if (IsAnyScanInProgress)
            {
                if (IsAutoDiscoveryInProgress)
                {
                    InvokeStopAutoDiscovery(null);
                    action?.Invoke();
                }
                else InvokeStopScan(null);
            }
            else
            {
                IsBusy = true;
                await _aptService.OnAppClosing();
                action?.Invoke();
            }
        }

        private async Task<T> TryAction<T>(Task<T> task) where T : class
        {
            // Returns the task's result, or null when it throws. Directory connectivity failures
            // are swallowed with no log or event; any other exception is traced and reported
            // through ErrorOccurred.
            T taskResult = default(T);
            try
            {
                taskResult = await task;
            }
            catch (Exception ex)
            {
                var domainException = ex as DirectoryQueryException;
                if (domainException != null
                    && domainException.Error == DirectoryError.ConnectivityFailure)
                {
                }
                else
                {
                    TryActionException(ex);

                    ErrorOccurred?.Invoke(this, new DomainEventArgs(null, ex));
                }
            }
            return taskResult;
        }

        private void TryActionException(Exception ex)
        {
            LogHelper.Trace(System.Diagnostics.TraceEventType.Error,
                $"TryAction error: {ex.GetType()} {ex.Message}{Environment.NewLine}{ex.StackTrace}");
        }

        private void HandleNetworkConnectionError(Exception exception)
        {
            // Null does nothing. The fixed configuration message, found directly or among an
            // AggregateException's inner exceptions, stops discovery and is reported as "No
            // network connection"; other errors are reported as they are. Any error also clears
            // IsScanInProgress.
            if (exception != null)
            {
                string igmpMessage = "The setting 'SupportedDnsNames' in the application configuration file should contain at least one external (not loopback) address.";
                var ae = exception as AggregateException;

                if (exception.Message == igmpMessage || (ae != null && ae.InnerExceptions.Any(x => x.Message == igmpMessage)))
                {
                    InvokeStopAutoDiscovery(null);

                    ErrorOccurred?.Invoke(this, new DomainEventArgs { Exception = new InvalidOperationException("No network connection") });
                }
                else
                {
                    ErrorOccurred?.Invoke(this, new DomainEventArgs { Exception = exception });
                }

                IsScanInProgress = false;
            }
        }

        public bool ValidateCredentials(out string errorMessage)
        {
            errorMessage = null;
            // Login is checked before Password, and the first empty one sets the message.
            if (string.IsNullOrEmpty(Login))
            {
                errorMessage = "Please specify Login";
                return false;
            }
            if (string.IsNullOrEmpty(Password))
            {
                errorMessage = "Please specify Password";
                return false;
            }
            return true;
        }

        public bool ValidatePorts(out string errorMessage)
        {
            bool error;
            // TCP is checked first. When both ports are valid, errorMessage holds whatever the UDP
            // check returned.
            errorMessage = TcpPort.ValidateTCP(out error);
            if (error) return false;
            errorMessage = UdpPort.ValidateUDP(out error);
            if (error) return false;
            return true;
        }

        public bool IsValidEmail(string email)
        {
            // Null or empty is invalid. The pattern is anchored at both ends, so the whole text
            // must form one address, and matching ignores case.
            if (string.IsNullOrEmpty(email))
                return false;

            return Regex.IsMatch(email, "^(([^<>()[\\]\\\\.,;:\\s@\\\"]+(\\.[^<>()[\\]\\\\.,;:\\s@\\\"]+)*)|(\\\".+\\\"))@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\])|(([a-zA-Z\\-0-9]+\\.)+[a-zA-Z]{2,}))$", RegexOptions.IgnoreCase);
        }
    }
}
