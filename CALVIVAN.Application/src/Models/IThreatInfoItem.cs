/*
 * Node of the threat tree, where one type stands for either a computer or a file and IsComputer
 * tells the two apart. Parent, Items and Computers link the nodes, and a file node also exposes
 * its BadFile. Counts, verdict flags, progress values and status describe each node. The methods
 * apply new scan progress and file verdicts to a node and move it between connecting, failed,
 * cancelled and completed states. UpdateCounters and UpdateVerdictForFiles also take an
 * IScanCounterDiff, the type that IScanCounterManager.UpdateCounters accepts.
 */
using APTAT.Application.Models.Apt;
using APTAT.Core.Descent.Apt;
using APTAT.Core.Valkyrie;
using APTAT.DeploymentCore;
using System;
using System.Collections.ObjectModel;

namespace CALVIVAN.Application.Models
{
    public interface IThreatInfoItem
    {
        bool IsComputer { get; set; }

        IBadFileItem BadFile { get; }

        bool Clean { get; }

        int CleanFilesCount { get; set; }

        Guid ComputerGuid { get; set; }

        Collection<IThreatInfoItem> Computers { get; set; }

        int DistinctUnknownFilesCount { get; }

        bool Failed { get; }

        UiFinalVerdict FinalVerdict { get; }

        bool HasBadFiles { get; }

        bool HasClean { get; }

        bool HasFailed { get; }

        bool HasMalwares { get; }

        bool HasPending { get; }

        bool HasUnknowns { get; }

        string InstancesCount { get; }

        string IpAddress { get; set; }

        bool IsLocal { get; set; }

        bool IsMalware { get; }

        bool IsOnline { get; set; }

        bool IsUnknown { get; }

        bool IsWhiteListed { get; set; }

        ObservableCollection<IThreatInfoItem> Items { get; }

        string LdapPath { get; set; }

        int MalwareFilesCount { get; set; }

        string MalwareProbability { get; }

        float? MalwareProbabilityValue { get; set; }

        string Name { get; set; }

        string NameAndIpAddress { get; }

        string NameAndIpAddressSorting { get; }

        int NotAnalyzedFilesCount { get; }

        string OperationStatus { get; set; }

        bool Pending { get; }

        int PendingFilesCount { get; set; }

        IThreatInfoItem Parent { get; set; }

        bool ScanCompleted { get; }

        ScanStage ScanStage { get; set; }

        ScanStatus ScanStatus { get; }

        ScanStatusEnum ScanStatusAsEnum { get; }

        string ShortName { get; set; }

        /// <summary>
        /// ShouldCheckOnValkyrie and FilesToCheckOnValkyrie are read-only, so the implementation
        /// decides which files go to Valkyrie.
        /// </summary>
        bool ShouldCheckOnValkyrie { get; }

        long Size { get; set; }

        string SizeSorting { get; set; }

        string SizeString { get; set; }

        string SkipReason { get; set; }

        string StatusMessage { get; }

        string StatusMessageSystem { get; set; }

        int TotalFilesCount { get; }

        double TotalProgressPercentage { get; }

        int UnknownFilesCount { get; set; }

        double ValkyrieProgressPercentage { get; set; }

        ValkyrieVerdict ValkyrieVerdict { get; set; }

        string VerdictString { get; }

        IComputer DeploymentTarget { get; }

        IThreatInfoItem[] FilesToCheckOnValkyrie { get; }

        void AddFile(IThreatInfoItem item);

        void RemoteScanCompleted();

        void RestoreConnectingState();

        /// <summary>
        /// Declaring ToString here makes it part of the interface, although every object already
        /// inherits it from Object.
        /// </summary>
        string ToString();

        void TrySetFailedStatus();

        void UpdateCounters(IScanResultItem scanProgress, IScanCounterDiff counterDiff);

        /// <summary>
        /// Of the two overloads, the context one returns a bool and the CloudVerdict one returns
        /// nothing.
        /// </summary>
        bool UpdateFileVerdict(IFileVerdictContext fileVerdictContext);

        void UpdateFileVerdict(CloudVerdict verdict);

        void UpdateVerdictForFiles(IFileVerdictContext[] fileVerdictContext, IScanCounterDiff scanCounterDiff);

        /// <summary>
        /// The bool argument marks whether the cancellation comes from a Valkyrie error.
        /// </summary>
        void TrySetCancelledStatus(bool isValkyrieError);
	}
}
