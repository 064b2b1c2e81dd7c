/*
 * Turns the engine's stored scan operations into the application's scan and result models.
 * GetPreviousScans maps each stored operation to a summary whose per-verdict totals are sums of
 * Counts over its computers, and each summary defers loading per-computer details to
 * GetScanOperationDetailed through LoadDetailsFunc. Counts reuses ThreatInfoItem.GetFinalVerdict,
 * so a stored computer classifies files the same way a live row does. Every public method reloads
 * the operations from the store; nothing is cached.
 */
using System;
using System.Linq;
using APTAT.Core;
using APTAT.DeploymentCore.Directory;
using CALVIVAN.Application.Models;
using CALVIVAN.Application.Models.Apt;

namespace CALVIVAN.Application.Services
{
    /// <summary>
    /// Previous scans, their details and the e-mail addresses, read from the engine's scan store.
    /// A computer's file counts follow ThreatInfoItem's verdict rules over its stored bad files;
    /// the files not listed as bad are clean.
    /// </summary>
    public class DataService : IDataService
    {
        private readonly ScanStore _store;

        public DataService(ScanStore store)
        {
            _store = store;
        }

        /// <summary>
        /// A null or empty keyword returns every operation. Otherwise the keyword matches, ignoring
        /// case, as a substring of the source description, scan type, scan method or start time
        /// text; e.g. "net" matches a description containing "Network". The start time is turned
        /// into text in the current culture.
        /// </summary>
        public IScanOperation[] GetPreviousScans(string keyword)
        {
            return _store.LoadOperations()
                .Select(ToScanOperation)
                .Where(o => string.IsNullOrEmpty(keyword) ||
                            new[] { o.DiscovererDescription, o.ScanTypeStr, o.ScanMethodStr, o.Started.ToString() }
                                .Any(text => text != null && text.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0))
                .ToArray<IScanOperation>();
        }

        public IFatScanComputerResult[] GetScanOperationDetailed(Guid operationUid)
        {
            // An unknown operation id gives an empty array rather than null.
            var operation = _store.LoadOperations().FirstOrDefault(o => o.OperationUid == operationUid);
            if (operation == null)
                return new IFatScanComputerResult[0];

            return operation.Computers.Select(c =>
            {
                // Counts are computed per computer from its stored bad files, as in the summary.
                var counts = Counts(c);
                ScanStage stage;
                // Converts between the stored stage enum and ScanStage by member name; a name that
                // ScanStage lacks leaves stage at its default value.
                Enum.TryParse(c.ScanStage.ToString(), out stage);
                return new FatScanComputerResult
                {
                    TargetUid = c.TargetUid,
                    Name = c.Name,
                    IpAddress = c.IpAddress,
                    IsLocal = c.IsLocal,
                    IsOnline = c.IsOnline,
                    ScanStage = stage,
                    StatusMessage = c.StatusMessage,
                    TotalFilesCount = c.TotalFilesCount,
                    CleanFilesCount = counts[(int)CounterOrder.Clean],
                    MalwareFilesCount = counts[(int)CounterOrder.Malware],
                    UnknownFilesCount = counts[(int)CounterOrder.Unknown],
                    NotAnalyzedFilesCount = counts[(int)CounterOrder.NotAnalyzed],
                    InAnalysisFilesCount = counts[(int)CounterOrder.InProgress],
                    BadFiles = c.BadFiles.Select(f => new FatFileResult
                    {
                        Name = f.Path,
                        Path = f.Path,
                        Sha1 = f.Sha1,
                        Size = f.Size,
                        Product = f.Product,
                        Version = f.Version,
                        Copyright = f.Copyright,
                        Description = f.Description,
                        Signer = f.Signer,
                        Attributes = f.Attributes,
                        Created = f.Created,
                        Modified = f.Modified,
                        Accessed = f.Accessed,
                        Cloud = f.Cloud,
                        ValkyrieVerdictValue = f.ValkyrieVerdict,
                        MalwareProbabilityValue = f.MalwareProbability,
                        SkipReason = f.SkipReason,
                        OperationStatus = f.OperationStatus,
                        IsWhiteListed = f.IsWhiteListed
                    }).ToArray<IFatFileResult>()
                };
            }).ToArray<IFatScanComputerResult>();
        }

        /// <summary>
        /// Loads every operation just to test whether any exists.
        /// </summary>
        public bool HasPreviousScans()
        {
            return _store.LoadOperations().Length > 0;
        }

        public string GetEmails()
        {
            // Addresses are joined with commas and no spaces; an empty list gives an empty string.
            return string.Join(",", _store.LoadEmails());
        }

        private ScanOperation ToScanOperation(StoredOperation stored)
        {
            // Each computer's counts are computed once and reused for all five sums.
            var counts = stored.Computers.Select(Counts).ToArray();
            Func<CounterOrder, int> sum = order => counts.Sum(c => c[(int)order]);
            // ComputersScanned counts only computers that reached OperationCompleted, while
            // TotalComputersScanned is the stored total; LoadDetailsFunc reloads the store each
            // time it is called.
            return new ScanOperation
            {
                OperationUid = stored.OperationUid,
                Started = stored.Started,
                Finished = stored.Finished,
                ScanMethod = stored.ScanMethod,
                DevicesSourceDescription = new DevicesSourceDescription { Type = stored.SourceType, Description = stored.SourceDescription },
                DiscovererDescription = stored.SourceDescription,
                TotalComputersScanned = stored.TotalComputers,
                ComputersScanned = stored.Computers.Count(c => c.ScanStage == APTAT.Core.Descent.Apt.AptScanStage.OperationCompleted),
                IsFailed = stored.IsFailed,
                IsCancelled = stored.IsCancelled,
                FilesScanned = stored.Computers.Sum(c => c.TotalFilesCount),
                CleanCount = sum(CounterOrder.Clean),
                MaliciousCount = sum(CounterOrder.Malware),
                UnknownsCount = sum(CounterOrder.Unknown),
                NotAnalyzedCount = sum(CounterOrder.NotAnalyzed),
                InAnalysisCount = sum(CounterOrder.InProgress),
                ValkyrieOperationInfo = new ValkyrieOperationInfo(stored.ValkyrieApiKey, stored.ValkyrieScanId),
                LoadDetailsFunc = o => new ScanOperationResult(o, GetScanOperationDetailed(o.OperationUid))
            };
        }

        /// <summary>
        /// File counts of a stored computer, indexed by CounterOrder.
        /// </summary>
        private static int[] Counts(StoredComputerResult computer)
        {
            // Slots are filled by UiFinalVerdict value and read back by CounterOrder value, so the
            // two enums must give each verdict the same number, below 6.
            var counts = new int[6];
            foreach (var file in computer.BadFiles)
                counts[(int)ThreatInfoItem.GetFinalVerdict(file.Cloud, file.ValkyrieVerdict)]++;
            // Files not listed as bad are clean: total 200 with 5 listed bad files adds 195. The
            // clamp keeps a list longer than the total from subtracting.
            counts[(int)CounterOrder.Clean] += Math.Max(0, computer.TotalFilesCount - computer.BadFiles.Count);
            return counts;
        }
    }
}
