/*
 * Record of one scan run: start time, counts of files, computers and verdict categories, cancel
 * and failure flags, scan method, device source and Valkyrie details.
 */
using APTAT.Core.Descent.Apt;
using APTAT.DeploymentCore.Directory;
using System;
using System.Runtime.Serialization;

namespace CALVIVAN.Application.Models
{
    public interface IScanOperation
    {
        /// <summary>
        /// IgnoreDataMember keeps Finished out of DataContract serialization, and the property has
        /// no setter.
        /// </summary>
        [IgnoreDataMember]
        DateTime? Finished { get; }

        int CleanCount { get; set; }

        IDevicesSourceDescription DevicesSourceDescription { get; set; }

        string DiscovererDescription { get; set; }

        int FilesScanned { get; set; }

        int InAnalysisCount { get; set; }

        bool IsCancelled { get; set; }

        bool IsFailed { get; set; }

        int MaliciousCount { get; set; }

        int NotAnalyzedCount { get; set; }

        Guid OperationUid { get; set; }

        ScanKind ScanMethod { get; set; }

        DateTime Started { get; set; }

        int ComputersScanned { get; set; }

        int TotalComputersScanned { get; set; }

        int UnknownsCount { get; set; }

        IValkyrieOperationInfo ValkyrieOperationInfo { get; set; }
    }
}
