/*
 * Keeps one results row, either a computer or one of its bad files, and derives its verdict,
 * counters, status text and progress from values pushed in by the update methods. A computer row
 * owns file rows in Items through AddFile. Until RemoteScanCompleted sets _filesKnown, its
 * counters come from scan progress in UpdateCounters; afterwards Recount rebuilds them from the
 * file rows' FinalVerdict. Count changes pass through SetCounts into a caller-supplied
 * IScanCounterDiff, so a caller can keep totals over many computers. Most updates end in Changed,
 * which refreshes all bindings and fires ScanStatusUpdated only when ScanStatusAsEnum has moved to
 * a new value.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using APTAT.Application.Models.Apt;
using APTAT.Core.Descent.Apt;
using APTAT.Core.Valkyrie;
using APTAT.DeploymentCore;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets;

namespace CALVIVAN.Application.Models
{
    /// <summary>
    /// A row of the results: a computer (Items are its bad files) or a file (Computers are the
    /// computers it was found on).
    /// A file's verdict: a malware or clean cloud verdict decides; otherwise the cloud analysis
    /// decides (clean; malware or potentially unwanted: malware; failed or canceled: not analysed;
    /// in progress), and without an analysis verdict the file is unknown.
    /// A computer's counts follow its scan progress until the scan of it completes; from then on
    /// its files decide them (files not listed as bad are clean). Every change of the counts is
    /// added to the diff given, except while the computer is cancelling or canceled (its counts
    /// were taken off the totals then).
    /// Progress: remote scan 80%, cloud analysis of its files 20%; a failed or canceled computer
    /// is at 100%.
    /// </summary>
    public class ThreatInfoItem : IThreatInfoItem, INotifyPropertyChanged
    {
        /// <summary>
        /// VerdictString indexes this array by the integer value of FinalVerdict, so the entries
        /// must stay in the order of UiFinalVerdict's values; slot 0 gives null.
        /// </summary>
        private static readonly string[] VerdictStrings = { null, "Clean", "Malicious", "Unknown", "Not Analyzed", "In Analysis" };

        private ScanStage _scanStage;
        private string _statusMessageSystem;
        /// <summary>
        /// Null means no analysis result has arrived yet. GetFinalVerdict and ShouldCheckOnValkyrie
        /// need that distinction, while the public ValkyrieVerdict property reports null as
        /// Unknown.
        /// </summary>
        private ValkyrieVerdict? _valkyrieVerdict;
        /// <summary>
        /// Set only by RemoteScanCompleted and never cleared. It switches UpdateCounters from the
        /// progress figures to Recount over Items, and Recount does nothing while it is false.
        /// </summary>
        private bool _filesKnown;
        /// <summary>
        /// Status seen at the last Changed call, so ScanStatusUpdated fires on transitions only
        /// rather than on every update.
        /// </summary>
        private ScanStatusEnum _lastStatus;

        /// <summary>
        /// Raised with an empty property name, which tells bindings that every property may have
        /// changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Leaves BadFile null and every counter at zero, so FinalVerdict takes the counter path
        /// and reports Clean.
        /// </summary>
        public ThreatInfoItem()
        {
        }

        /// <summary>
        /// Builds a file row; badFile is dereferenced at once, so it must not be null, and
        /// IsComputer stays false.
        /// </summary>
        public ThreatInfoItem(IBadFileItem badFile)
        {
            BadFile = badFile;
            Name = badFile.Name;
            // Keeps only the last path segment for display, e.g. a name ending in \Temp\a.exe
            // gives a.exe.
            ShortName = Path.GetFileName(badFile.Name);
            Size = badFile.Size;
            SizeString = badFile.FileSizeFormatted;
            SizeSorting = badFile.SizeSorting;
        }

        /// <summary>
        /// Builds a computer row; the scan stage starts at Pending and the counters stay at zero
        /// until UpdateCounters runs.
        /// </summary>
        public ThreatInfoItem(IComputer target)
        {
            DeploymentTarget = target;
            IsComputer = true;
            // Only a DeploymentTarget supplies identity; any other IComputer leaves Name null and
            // IsOnline false, which makes ScanStatusAsEnum report Offline.
            var computer = target as DeploymentTarget;
            if (computer != null)
            {
                // Falls back to the DNS name and then the IP address, so a computer known only by
                // its address is named by it.
                Name = computer.Name ?? computer.DnsName ?? computer.IPAddress;
                ShortName = Name;
                IpAddress = computer.IPAddress;
                ComputerGuid = computer.Uid;
                IsOnline = computer.IsOnline;
                IsLocal = computer.IsLocalComputer;
            }
            _scanStage = ScanStage.Pending;
            // Seeds the last status so the first Changed compares against the real starting
            // status: Offline for a computer that is not online, otherwise InProgress because
            // progress is still 0.
            _lastStatus = ScanStatusAsEnum;
        }

        #region Identity

        public bool IsComputer { get; set; }

        public IBadFileItem BadFile { get; }

        public IComputer DeploymentTarget { get; }

        public Guid ComputerGuid { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public string IpAddress { get; set; }

        public bool IsLocal { get; set; }

        public bool IsOnline { get; set; }

        public string LdapPath { get; set; }

        public long Size { get; set; }

        public string SizeString { get; set; }

        public string SizeSorting { get; set; }

        /// <summary>
        /// Set by AddFile to the owning computer row.
        /// </summary>
        public IThreatInfoItem Parent { get; set; }

        /// <summary>
        /// File rows of a computer row; file rows keep this empty, so their FilesToCheckOnValkyrie
        /// is empty too.
        /// </summary>
        public ObservableCollection<IThreatInfoItem> Items { get; } = new ObservableCollection<IThreatInfoItem>();

        /// <summary>
        /// For a file row, the computer rows it was found on; it may stay null, which
        /// InstancesCount reads as 0.
        /// </summary>
        public Collection<IThreatInfoItem> Computers { get; set; }

        /// <summary>
        /// The address is appended only for computers whose address differs from the name: a
        /// computer named PC1 with a separate address reads "PC1 (address)", while one named by its
        /// address shows it once.
        /// </summary>
        public string NameAndIpAddress => !IsComputer || string.IsNullOrEmpty(IpAddress) || IpAddress == Name
            ? Name
            : $"{Name} ({IpAddress})";

        /// <summary>
        /// Lower-cased copy for case-insensitive sorting; null when the name is null.
        /// </summary>
        public string NameAndIpAddressSorting => NameAndIpAddress?.ToLowerInvariant();

        /// <summary>
        /// A computer row counts its bad files, a file row the computers holding it.
        /// </summary>
        public string InstancesCount => (IsComputer ? Items.Count : Computers?.Count ?? 0).ToString();

        public override string ToString()
        {
            return NameAndIpAddress;
        }

        #endregion

        #region Counters and progress

        /// <summary>
        /// Taken from scan progress on every UpdateCounters call; after the remote scan it is also
        /// the base from which Recount derives the clean count.
        /// </summary>
        public int TotalFilesCount { get; set; }

        /// <summary>
        /// The counters are written together by SetCounts; setting them directly raises no change
        /// notification and adds nothing to any diff.
        /// </summary>
        public int CleanFilesCount { get; set; }

        public int MalwareFilesCount { get; set; }

        public int UnknownFilesCount { get; set; }

        public int NotAnalyzedFilesCount { get; set; }

        public int PendingFilesCount { get; set; }

        /// <summary>
        /// Counts unknown file rows by SHA-1, ignoring case, so the same file found in two folders
        /// counts once: three unknown rows with two distinct hashes give 2.
        /// </summary>
        public int DistinctUnknownFilesCount => Items.Where(i => i.IsUnknown)
            .Select(i => i.BadFile.Sha1).Distinct(StringComparer.OrdinalIgnoreCase).Count();

        /// <summary>
        /// Remote scan progress in percent, copied from scan progress until RemoteScanCompleted
        /// fixes it at 100.
        /// </summary>
        public double RemoteScanningPercentage { get; set; }

        /// <summary>
        /// Share of file rows whose analysis is settled, in percent, computed by Recount;
        /// TrySetFailedStatus can force it to 100.
        /// </summary>
        public double ValkyrieProgressPercentage { get; set; }

        /// <summary>
        /// Weighted 4 to 1: remote scan at 100 and analysis at 50 give (400 + 50) / 5 = 90. A
        /// failed or canceled operation reports 100, which makes ScanCompleted true.
        /// </summary>
        public double TotalProgressPercentage =>
            ScanStage == ScanStage.OperationFailed || ScanStage == ScanStage.OperationCanceled
                ? 100
                : (RemoteScanningPercentage * 4 + ValkyrieProgressPercentage) / 5;

        /// <summary>
        /// The setter raises Changed even when the value is unchanged, so several methods write the
        /// status text field first and let this setter publish both.
        /// </summary>
        public ScanStage ScanStage
        {
            get { return _scanStage; }
            set
            {
                _scanStage = value;
                Changed();
            }
        }

        public string StatusMessageSystem
        {
            get { return _statusMessageSystem; }
            set
            {
                _statusMessageSystem = value;
                Changed();
            }
        }

        /// <summary>
        /// Without a system message, the text is the Description of the DisplayAttribute on the
        /// current ScanStage member, read by reflection; a member without that attribute gives
        /// null.
        /// </summary>
        public string StatusMessage => string.IsNullOrEmpty(StatusMessageSystem)
            ? typeof(ScanStage).GetField(ScanStage.ToString())?.GetCustomAttribute<DisplayAttribute>()?.Description
            : StatusMessageSystem;

        /// <summary>
        /// Reaches 100 only when both remote scan and analysis are at 100, or when the operation
        /// failed or was canceled.
        /// </summary>
        public bool ScanCompleted => TotalProgressPercentage >= 100;

        /// <summary>
        /// The checks run in order, so a file row is always Child and an offline computer is
        /// Offline whatever its stage. Completed needs both the OperationCompleted stage and full
        /// progress, so a scanned computer whose files are still in analysis stays InProgress.
        /// </summary>
        public ScanStatusEnum ScanStatusAsEnum
        {
            get
            {
                if (!IsComputer)
                    return ScanStatusEnum.Child;
                if (!IsOnline)
                    return ScanStatusEnum.Offline;
                if (ScanStage == ScanStage.OperationFailed || ScanStage == ScanStage.ScanFailed)
                    return ScanStatusEnum.Failed;
                if (ScanStage == ScanStage.OperationCanceled)
                    return ScanStatusEnum.Canceled;
                return ScanStage == ScanStage.OperationCompleted && ScanCompleted
                    ? ScanStatusEnum.Completed
                    : ScanStatusEnum.InProgress;
            }
        }

        /// <summary>
        /// A new ScanStatus is built on each read.
        /// </summary>
        public ScanStatus ScanStatus => new ScanStatus(ScanStatusAsEnum);

        /// <summary>
        /// Called whenever ScanStatusAsEnum changes.
        /// </summary>
        public Action ScanStatusUpdated { private get; set; }

        #endregion

        #region Verdicts

        /// <summary>
        /// The setter stores the value without raising Changed or recounting the parent.
        /// </summary>
        public ValkyrieVerdict ValkyrieVerdict
        {
            get { return _valkyrieVerdict ?? ValkyrieVerdict.Unknown; }
            set { _valkyrieVerdict = value; }
        }

        public float? MalwareProbabilityValue { get; set; }

        /// <summary>
        /// The value is on a 0 to 100 scale: dividing by 100 and then formatting with P, which
        /// multiplies by 100 again, turns 87.5 into 87.50 % in the current culture's format. Null
        /// gives an empty string.
        /// </summary>
        public string MalwareProbability => MalwareProbabilityValue == null
            ? string.Empty
            : (MalwareProbabilityValue.Value / 100f).ToString("P");

        public string OperationStatus { get; set; }

        public string SkipReason { get; set; }

        public bool IsWhiteListed { get; set; }

        /// <summary>
        /// A computer's verdict is its worst file verdict.
        /// </summary>
        public UiFinalVerdict FinalVerdict
        {
            // A file row decides by its own cloud and analysis verdicts. A computer row ranks its
            // counters: malware first, then unknown, in progress and not analysed, and clean only
            // when all of those are zero. For example, pending 2 and not analysed 1 give
            // InProgress.
            get
            {
                // Passes the raw field, not the ValkyrieVerdict property, so a missing analysis
                // still reaches the switch as null.
                if (BadFile != null)
                    return GetFinalVerdict(BadFile.Cloud, _valkyrieVerdict);
                return MalwareFilesCount > 0 ? UiFinalVerdict.Malware
                    : UnknownFilesCount > 0 ? UiFinalVerdict.Unknown
                    : PendingFilesCount > 0 ? UiFinalVerdict.InProgress
                    : NotAnalyzedFilesCount > 0 ? UiFinalVerdict.NotAnalyzed
                    : UiFinalVerdict.Clean;
            }
        }

        public string VerdictString => VerdictStrings[(int)FinalVerdict];

        public bool Clean => FinalVerdict == UiFinalVerdict.Clean;

        public bool IsMalware => FinalVerdict == UiFinalVerdict.Malware;

        public bool IsUnknown => FinalVerdict == UiFinalVerdict.Unknown;

        /// <summary>
        /// Failed here means the verdict is NotAnalyzed, not that the scan of a computer failed.
        /// </summary>
        public bool Failed => FinalVerdict == UiFinalVerdict.NotAnalyzed;

        public bool Pending => FinalVerdict == UiFinalVerdict.InProgress;

        /// <summary>
        /// Computer rows answer from their counters, file rows from their own verdict.
        /// </summary>
        public bool HasClean => IsComputer ? CleanFilesCount > 0 : Clean;

        public bool HasMalwares => IsComputer ? MalwareFilesCount > 0 : IsMalware;

        public bool HasUnknowns => IsComputer ? UnknownFilesCount > 0 : IsUnknown;

        public bool HasFailed => IsComputer ? NotAnalyzedFilesCount > 0 : Failed;

        public bool HasPending => IsComputer ? PendingFilesCount > 0 : Pending;

        /// <summary>
        /// Clean files never count as bad.
        /// </summary>
        public bool HasBadFiles => HasMalwares || HasUnknowns || HasFailed || HasPending;

        /// <summary>
        /// A file without a clean or malware cloud verdict whose analysis has not given one
        /// (none yet, in progress or canceled).
        /// </summary>
        public bool ShouldCheckOnValkyrie => BadFile != null &&
            BadFile.Cloud != CloudVerdict.Clean && BadFile.Cloud != CloudVerdict.Black_Zone_Malware &&
            (_valkyrieVerdict == null || _valkyrieVerdict == ValkyrieVerdict.InProgress || _valkyrieVerdict == ValkyrieVerdict.Canceled);

        /// <summary>
        /// Only meaningful on a computer row; the result is a snapshot array.
        /// </summary>
        public IThreatInfoItem[] FilesToCheckOnValkyrie => Items.Where(i => i.ShouldCheckOnValkyrie).ToArray();

        /// <summary>
        /// Also used by DataService for stored files, so live and stored counts classify files
        /// alike. A decisive cloud verdict wins over any analysis verdict: cloud Clean with
        /// analysis Malware gives Clean.
        /// </summary>
        public static UiFinalVerdict GetFinalVerdict(CloudVerdict cloud, ValkyrieVerdict? valkyrieVerdict)
        {
            if (cloud == CloudVerdict.Black_Zone_Malware)
                return UiFinalVerdict.Malware;
            if (cloud == CloudVerdict.Clean)
                return UiFinalVerdict.Clean;
            // A null analysis verdict, or any value not listed, falls to the default case and
            // gives Unknown.
            switch (valkyrieVerdict)
            {
                case ValkyrieVerdict.Clean:
                    return UiFinalVerdict.Clean;
                case ValkyrieVerdict.Malware:
                case ValkyrieVerdict.PotentiallyUnwanted:
                    return UiFinalVerdict.Malware;
                case ValkyrieVerdict.Failed:
                case ValkyrieVerdict.Canceled:
                    return UiFinalVerdict.NotAnalyzed;
                case ValkyrieVerdict.InProgress:
                    return UiFinalVerdict.InProgress;
                default:
                    return UiFinalVerdict.Unknown;
            }
        }

        #endregion

        #region Updates

        /// <summary>
        /// Sets the back-reference before adding, so collection-change handlers already see Parent;
        /// the counters are not recounted here.
        /// </summary>
        public void AddFile(IThreatInfoItem item)
        {
            item.Parent = this;
            Items.Add(item);
        }

        /// <summary>
        /// The scan of this computer completed and its bad files were added.
        /// </summary>
        public void RemoteScanCompleted()
        {
            // From now on UpdateCounters recounts from Items. The counts themselves change only at
            // the next Recount, which runs from UpdateCounters or UpdateVerdictForFiles.
            _filesKnown = true;
            RemoteScanningPercentage = 100;
            Changed();
        }

        public void RestoreConnectingState()
        {
            // Clearing the field makes StatusMessage fall back to the Connecting stage
            // description; the ScanStage setter then publishes both changes.
            _statusMessageSystem = null;
            ScanStage = ScanStage.Connecting;
        }

        public void UpdateCounters(IScanResultItem scanProgress, IScanCounterDiff counterDiff)
        {
            // Taken in both phases, so Recount's clean figure uses the latest total.
            TotalFilesCount = scanProgress.TotalFilesCount;
            if (_filesKnown)
                Recount(counterDiff);
            else
            {
                // Before the file list is known, files not yet classed by the scan count as
                // unknown and none as pending. Total 100 with 90 clean, 2 malware and 3 failed
                // gives 5 unknown; the result is clamped at 0 if the parts exceed the total.
                RemoteScanningPercentage = scanProgress.Percentage;
                var known = scanProgress.CleanFilesCount + scanProgress.MalwareFilesCount + scanProgress.FailedToAnalyzeFilesCount;
                SetCounts(scanProgress.CleanFilesCount, scanProgress.MalwareFilesCount,
                          Math.Max(0, scanProgress.TotalFilesCount - known), scanProgress.FailedToAnalyzeFilesCount, 0, counterDiff);
            }

            // An empty message keeps the previous system message rather than clearing it.
            if (!string.IsNullOrEmpty(scanProgress.StatusMessage))
                _statusMessageSystem = scanProgress.StatusMessage;
            // Set last so its Changed covers the new counts and message; SetCounts above therefore
            // made its diff decision with the stage from before this call.
            ScanStage = scanProgress.ScanStage;
        }

        public bool UpdateFileVerdict(IFileVerdictContext fileVerdictContext)
        {
            // Rejects computer rows and other files; hashes are compared without regard to case.
            if (BadFile == null || !string.Equals(BadFile.Sha1, fileVerdictContext.Sha1, StringComparison.OrdinalIgnoreCase))
                return false;

            // A missing cloud verdict leaves the current one in place.
            if (fileVerdictContext.FlsVerdict != null)
                BadFile.Cloud = fileVerdictContext.FlsVerdict.Value;
            var result = fileVerdictContext.ValkyrieAnalysisResult;
            // Without an analysis result, the earlier analysis fields are kept.
            if (result != null)
            {
                _valkyrieVerdict = result.Verdict;
                MalwareProbabilityValue = result.MalwareProbability;
                SkipReason = result.SkipReason;
                OperationStatus = result.OperationStatus;
                IsWhiteListed = result.IsWhiteListed;
            }
            // Changed fires and true is returned on any hash match, even when no value actually
            // changed.
            Changed();
            return true;
        }

        /// <summary>
        /// On a computer row only Changed runs.
        /// </summary>
        public void UpdateFileVerdict(CloudVerdict verdict)
        {
            if (BadFile != null)
                BadFile.Cloud = verdict;
            Changed();
        }

        public void UpdateVerdictForFiles(IFileVerdictContext[] fileVerdictContext, IScanCounterDiff scanCounterDiff)
        {
            // Groups the incoming verdicts by hash, ignoring case. A file with no entry gets an
            // empty group, and several entries for one hash are applied in order, so the last
            // analysis result wins.
            var bySha1 = fileVerdictContext.ToLookup(c => c.Sha1, StringComparer.OrdinalIgnoreCase);
            var changed = false;
            // Every file row must carry a BadFile, since its hash is read here.
            foreach (var file in Items)
                foreach (var context in bySha1[file.BadFile.Sha1])
                    changed |= file.UpdateFileVerdict(context);
            // Recount returns at once before RemoteScanCompleted, so verdicts that arrive early
            // update the file rows but not the computer's counters until a later recount.
            if (changed)
                Recount(scanCounterDiff);
        }

        /// <summary>
        /// The scan ended with an error: an unfinished computer fails; a scanned one keeps its
        /// files' verdicts and its analysis counts as done.
        /// </summary>
        public void TrySetFailedStatus()
        {
            // A computer whose remote scan finished keeps its verdicts and has its analysis
            // treated as done, so total progress can reach 100; a computer that already failed or
            // was canceled is left alone.
            if (ScanStage == ScanStage.OperationCompleted)
            {
                ValkyrieProgressPercentage = 100;
                Changed();
            }
            else if (ScanStage != ScanStage.OperationFailed && ScanStage != ScanStage.OperationCanceled)
            {
                // Written to the field so the single Changed from the ScanStage setter below
                // publishes message and stage together.
                _statusMessageSystem = "Scan operation failed.";
                ScanStage = ScanStage.OperationFailed;
            }
        }

        /// <summary>
        /// Cancels a computer not yet at 100%; its counts are left as they are.
        /// </summary>
        public void TrySetCancelledStatus(bool isValkyrieError)
        {
            // Also covers failed and canceled computers, whose progress already reads 100, so
            // repeated calls change nothing.
            if (ScanCompleted)
                return;
            _statusMessageSystem = isValkyrieError
                ? "Scan operation was canceled: the proxy server refused the credentials."
                : "Scan operation was canceled.";
            ScanStage = ScanStage.OperationCanceled;
        }

        /// <summary>
        /// Rebuilds the counters from the file rows and derives analysis progress as the share of
        /// rows that no longer need checking or whose analysis was canceled: 4 rows with one still
        /// awaiting analysis give 75, and no rows give 100.
        /// </summary>
        private void Recount(IScanCounterDiff diff)
        {
            if (!_filesKnown)
                return;
            // Each row's FinalVerdict is read once into a snapshot used for all the counts.
            var verdicts = Items.Select(i => i.FinalVerdict).ToArray();
            Func<UiFinalVerdict, int> count = v => verdicts.Count(x => x == v);
            // Files not listed as bad count as clean: total 50 with 4 rows (1 clean, 2 malware, 1
            // in progress) gives clean 46 + 1 = 47, malware 2 and in progress 1.
            SetCounts(Math.Max(0, TotalFilesCount - verdicts.Length) + count(UiFinalVerdict.Clean),
                      count(UiFinalVerdict.Malware), count(UiFinalVerdict.Unknown),
                      count(UiFinalVerdict.NotAnalyzed), count(UiFinalVerdict.InProgress), diff);

            // Progress of the analysis only grows.
            if (ValkyrieProgressPercentage < 100)
                ValkyrieProgressPercentage = verdicts.Length == 0
                    ? 100
                    : 100.0 * Items.Count(i => !i.ShouldCheckOnValkyrie || i.ValkyrieVerdict == ValkyrieVerdict.Canceled) / verdicts.Length;
            Changed();
        }

        /// <summary>
        /// Adds the difference between new and old values to the diff before overwriting them, so
        /// the diff must be updated before the assignments. The counters themselves are always
        /// overwritten, even when the diff is skipped.
        /// </summary>
        private void SetCounts(int clean, int malware, int unknown, int notAnalyzed, int pending, IScanCounterDiff diff)
        {
            // A null diff, or a computer that is cancelling or canceled, leaves the totals
            // untouched.
            if (diff != null && ScanStage != ScanStage.OperationCancelling && ScanStage != ScanStage.OperationCanceled)
            {
                diff.CleanDiff += clean - CleanFilesCount;
                diff.MalwareDiff += malware - MalwareFilesCount;
                diff.UnknownDiff += unknown - UnknownFilesCount;
                // Counts only growth of unknowns: going from 3 to 5 adds 2, while going from 5 to
                // 3 adds 0 here and gives UnknownDiff -2.
                diff.NewUnknownFilesCount += Math.Max(0, unknown - UnknownFilesCount);
                diff.NotAnalyzedDiff += notAnalyzed - NotAnalyzedFilesCount;
                diff.InProgressDiff += pending - PendingFilesCount;
            }
            CleanFilesCount = clean;
            MalwareFilesCount = malware;
            UnknownFilesCount = unknown;
            NotAnalyzedFilesCount = notAnalyzed;
            PendingFilesCount = pending;
        }

        /// <summary>
        /// Notifies first, then compares the derived status with the last one seen and calls
        /// ScanStatusUpdated only on a change.
        /// </summary>
        private void Changed()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            var status = ScanStatusAsEnum;
            if (status != _lastStatus)
            {
                _lastStatus = status;
                ScanStatusUpdated?.Invoke();
            }
        }

        #endregion
    }
}
