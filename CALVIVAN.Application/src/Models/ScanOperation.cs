using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using APTAT.Core;
using APTAT.Core.Descent.Apt;
using APTAT.DeploymentCore.Directory;
using CALVIVAN.Application.Models.Apt;
using CALVIVAN.Application.Services;


namespace CALVIVAN.Application.Models
{
    /// <summary>
    /// Adds no members; it gives List&lt;IScanOperation&gt; the collection interface so it can be
    /// resolved by that interface.
    /// </summary>
    public class ScanOperationCollection : List<IScanOperation>, IScanOperationCollection
    {

    }

    /// <summary>
    /// Represents a single scan operation
    /// </summary>
    public class ScanOperation : IScanOperation
    {
        #region Properties

        /// <summary>
        /// Gets or sets abstract COmputers Scanned property.
        /// </summary>
        public int ComputersScanned
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets abstract Total Computers Scanned property.
        /// </summary>
        public int TotalComputersScanned
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets abstract Files Scanned property.
        /// </summary>
        public int FilesScanned
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Unknowns count
        /// </summary>
        public int UnknownsCount
        {
            get;
            set;
        }

        /// <summary>
        /// Get or sets Malicious count
        /// </summary>
        public int MaliciousCount
        {
            get;
            set;
        }

        /// <summary>
        /// Get or sets Not Analyzed count
        /// </summary>
        public int NotAnalyzedCount
        {
            get;
            set;
        }


        /// <summary>
        /// Get or sets Clean count
        /// </summary>
        public int CleanCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets In Analysis count
        /// </summary>
        public int InAnalysisCount
        {
            get;
            set;
        }



        /// <summary>
        /// Gets or sets abstract Operation Uid property.
        /// </summary>
        public Guid OperationUid
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets abstract Scan Method property.
        /// </summary>
        public ScanKind ScanMethod
        {
            get;
            set;
        }


        /// <summary>
        /// Get or sets Devices discover description
        /// </summary>
        public string DiscovererDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets abstract Started property.
        /// </summary>
        public DateTime Started
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets abstract Finished property.
        /// </summary>
        public DateTime? Finished
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets or sets abstract Is Failed property.
        /// </summary>
        public bool IsFailed
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets abstract Is Cancelled property.
        /// </summary>
        public bool IsCancelled
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is completed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is completed; otherwise, <c>false</c>.
        /// </value>
        public bool IsCompleted
        {
            // True unless the scan failed or was cancelled, even while Finished is still null.
            get
            {
                return !IsFailed && !IsCancelled;
            }
        }


        /// <summary>
        /// Gets a value indicating whether this instance has malwares
        /// </summary>
        public bool HasMalwares
        {
            get
            {
                return MaliciousCount > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has unknowns
        /// </summary>
        public bool HasUnknowns
        {
            // The Has flags are exclusive in priority order: malware, then unknown, then pending,
            // then failed, so at most one is true.
            get
            {
                return !HasMalwares && UnknownsCount > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has failed
        /// </summary>
        public bool HasFailed
        {
            get
            {
                // For example, with 0 malicious, 0 unknown, 0 in analysis and 3 not analysed, only
                // HasFailed is true.
                return !HasMalwares && !HasUnknowns && !HasPending && NotAnalyzedCount > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has unknowns in distribution progress
        /// </summary>
        public bool HasPending
        {
            get
            {
                return !HasMalwares && !HasUnknowns && InAnalysisCount > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has malwares, unknowns or failed
        /// </summary>
        public bool HasBadFiles
        {
            get
            {
                return HasMalwares || HasUnknowns || HasFailed || HasPending;
            }
        }


        /// <summary>
        /// Gets or sets Scan Header.
        /// </summary>
        public string ScanHeader
        {
            get
            {
                // Cancellation takes precedence over failure when both flags are set.
                if (IsCancelled)
                {
                    if (ComputersScanned == 0)
                        return "Scan Canceled.";
                    else
                        return string.Format("Scan Canceled. Computers scanned: {0}.", ComputersScanned);
                }
                else
                    if (IsFailed)
                    return "Scan Failed.";
                else
                    return string.Format("Computers scanned: {0}.", ComputersScanned);
            }
        }

        /// <summary>
        /// Gets or sets Scan Header2
        /// </summary>
        public string ScanHeader2
        {
            get
            {
                // The file summary headers are empty unless both computers and files were scanned.
                if (ComputersScanned == 0 || FilesScanned == 0)
                    return string.Empty;
                else
                {
                    return string.Format("Total files scanned: {0}. Unknown: {1}. ", FilesScanned, UnknownsCount);
                }
            }
        }

        /// <summary>
        /// Gets or sets Scan Header2
        /// </summary>
        public string ScanHeader2Full
        {
            get
            {
                if (ComputersScanned == 0 || FilesScanned == 0)
                    return string.Empty;
                else
                {
                    // For example, 10 files, 2 unknown, 1 malicious and 3 in analysis give "Total
                    // files scanned: 10. Unknown: 2. Malicious: 1. In Analysis: 3. ".
                    string header2 = string.Format("Total files scanned: {0}. Unknown: {1}. Malicious: {2}. ", FilesScanned, UnknownsCount, MaliciousCount);

                    if (InAnalysisCount > 0)
                        header2 += string.Format("In Analysis: {0}. ", InAnalysisCount);
                    if (NotAnalyzedCount > 0)
                        header2 += string.Format("Not Analyzed: {0}. ", NotAnalyzedCount);

                    return header2;
                }
            }
        }

        /// <summary>
        /// Gets or sets Scan Header3
        /// </summary>
        public string ScanHeader3
        {
            get
            {
                if (ComputersScanned == 0 || FilesScanned == 0)
                    return string.Empty;
                else
                {
                    return string.Format("Malicious: {0}. ", MaliciousCount);
                }
            }
        }

        /// <summary>
        /// Gets or sets Scan Header4
        /// </summary>
        public string ScanHeader4
        {
            get
            {
                if (ComputersScanned == 0 || FilesScanned == 0)
                    return string.Empty;
                else
                {
                    // May still be empty when nothing is in analysis and nothing is unanalysed.
                    string header4 = String.Empty;

                    if (InAnalysisCount > 0)
                        header4 += string.Format("In Analysis: {0}. ", InAnalysisCount);
                    if (NotAnalyzedCount > 0)
                        header4 += string.Format("Not Analyzed: {0}. ", NotAnalyzedCount);

                    return header4;
                }
            }
        }


        /// <summary>
        /// Gets devices discoverer description
        /// </summary>
        public IDevicesSourceDescription DevicesSourceDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets scan targets type description
        /// </summary>
        public string ScanTypeStr
        {
            get
            {
                // Throws if DevicesSourceDescription is null; unlisted source types give an empty
                // string.
                switch (this.DevicesSourceDescription.Type)
                {
                    case ETargetsDiscovererType.ActiveDirectory:
                        return "Active Directory";
                    case ETargetsDiscovererType.Workgroup:
                        return "Workgroup";
                    case ETargetsDiscovererType.PrivateIp:
                        return "Network Addresses";
                    case ETargetsDiscovererType.LocalMachine:
                        return "Local Computer";
                    case ETargetsDiscovererType.AutoDiscoveryAptAgentEnabled:
                        return "Auto Discovery";
                    default:
                        return string.Empty;
                }
            }
        }

        public string ScanMethodStr
        {
            get
            {
                switch (ScanMethod)
                {
                    case ScanKind.Custom:
                        return "Custom Scan";

                    case ScanKind.Full:
                        return "Full Scan";

                    case ScanKind.Quick:
                        return "Quick Scan";

                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has items
        /// </summary>
        public bool HasItems
        {
            get
            {
                return false;
            }
        }

        public IValkyrieOperationInfo ValkyrieOperationInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether details link is available
        /// </summary>
        public bool ValkyrieDetailsLinkAvailable
        {
            get
            {
                // A link is offered only when one was resolved and at least one computer was
                // scanned.
                return ValkyrieOperationInfo != null && !string.IsNullOrEmpty(ValkyrieOperationInfo.DetailedLink) && ComputersScanned > 0;
            }
        }

        public Func<IScanOperation, IScanOperationResult> LoadDetailsFunc
        {
            get;
            set;
        }
        #endregion
    }
}
