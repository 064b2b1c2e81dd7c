/*
 * Result of a scan for one target computer. It holds the stage, the status message, the
 * percentage, counts of files by verdict and the flagged files themselves.
 */
using APTAT.Core.Descent.Apt;
using System;
using CALVIVAN.Application.Models.ModelBase;

namespace CALVIVAN.Application.Models
{
    public class ScanResultItem : IScanResultItem
    {
        public Guid TargetUid { get; set; }

        public int TotalFilesCount { get; set; }

        public int UnknownFilesCount { get; set; }

        /// <summary>
        /// Items are exposed through the IBadFileItem interface, so any implementation can be
        /// stored here.
        /// </summary>
        public IBadFileItem[] BadFiles { get; set; }

        public ScanStage ScanStage { get; set; }

        public TimeSpan Modified { get; set; }

        public string StatusMessage { get; set; }

        public int FailedToAnalyzeFilesCount { get; set; }

        public int NoVerdictFilesCount { get; set; }

        public int MalwareFilesCount { get; set; }
        public double Percentage { get; set; }
        public int CleanFilesCount { get; set; }
    }
}
