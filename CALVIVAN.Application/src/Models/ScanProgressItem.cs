/*
 * Progress snapshot of one scan operation on one computer. It carries the stage, a message, the
 * percentage and counts of files by outcome.
 */
using System;
using APTAT.Core.Descent.Apt;
using CALVIVAN.Application.Models.ModelBase;

namespace CALVIVAN.Application.Models
{
    public class ScanProgressItem : DomainObject
    {
        public Guid ComputerGuid { get; set; }

        public ScanStage ScanStage { get; set; }

        public string StatusMessage { get; set; }

        public int TotalFilesCount { get; set; }

        public int UnknownFilesCount { get; set; }

        public int MalwareFilesCount { get; set; }

        public Guid OperationUid { get; set; }

        public int FailedToAnalyzeFilesCount { get; set; }

        /// <summary>
        /// Computed on each read, never stored: 3 files that failed analysis and 5 with no verdict
        /// report 8 lookups in progress.
        /// </summary>
        public int LookupInProgress => FailedToAnalyzeFilesCount + NoVerdictFilesCount;
        public int NoVerdictFilesCount { get; set; }
        public double ProgressPercentage { get; set; }
    }
}
