/*
 * Holds per-category scan count differences and defines one ScanCounter subtype per result
 * category. ScanCounterDiff is a plain set of integer deltas for clean, malware, unknown,
 * not-analyzed and in-progress files, plus a count of new unknown files. Each counter subclass
 * takes its Order from the matching CounterOrder value, and all but ComputersCounter override
 * ToString with a fixed name string. ComputersCounter instead overrides IsEnabled to false.
 */
namespace CALVIVAN.Application.Models
{
    /// <summary>
    /// Represents Scan Counter Diff
    /// </summary>
    public class ScanCounterDiff : IScanCounterDiff
    {
        #region Properties

        /// <summary>
        /// Gets or sets Clean Diff
        /// </summary>
        public int CleanDiff
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Malware Diff
        /// </summary>
        public int MalwareDiff
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Unknown Diff
        /// </summary>
        public int UnknownDiff
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Not Analyzed Diff
        /// </summary>
        public int NotAnalyzedDiff
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets In Progress Diff
        /// </summary>
        public int InProgressDiff
        {
            get;
            set;
        }

        /// <summary>
        /// Get or sets New Unknown Files Count.
        /// </summary>
        public int NewUnknownFilesCount
        {
            get;
            set;
        }

        #endregion
    }
}

namespace CALVIVAN.Application.Models
{
    /// <summary>
    /// Counts computers rather than files, and keeps the base ToString, so it has no fixed name
    /// string like the file counters.
    /// </summary>
    public class ComputersCounter : ScanCounter
    {
        #region Properties

        /// <summary>
        /// Order is the CounterOrder enum value cast to int, so the counters' relative position
        /// follows that enum's values.
        /// </summary>
        public override int Order
        {
            get
            {
                return (int)CounterOrder.Computer;
            }
        }
        /// <summary>
        /// Always false, whatever the counter holds; the file counters inherit IsEnabled from
        /// ScanCounter instead.
        /// </summary>
        public override bool IsEnabled
        {
            get
            {
                return false;
            }
        }
        #endregion
    }

}
namespace CALVIVAN.Application.Models
{
    public class CleanCounter : ScanCounter
    {
        #region Properties

        public override int Order
        {
            get
            {
                return (int)CounterOrder.Clean;
            }
        }

        /// <summary>
        /// Returns a constant name string; each file counter returns a different one, so anything
        /// matched on ToString can tell the types apart.
        /// </summary>
        public override string ToString()
        {
            return "CleanCounterListItem";
        }

        #endregion
    }
}
namespace CALVIVAN.Application.Models
{
    public class MalwareCounter : ScanCounter
    {
        #region Properties

        public override int Order
        {
            get
            {
                return (int)CounterOrder.Malware;
            }
        }

        public override string ToString()
        {
            return "MalwareCounterListItem";
        }

        #endregion
    }
}
namespace CALVIVAN.Application.Models
{
    public class UnknownCounter : ScanCounter
    {
        #region Properties

        public override int Order
        {
            get
            {
                return (int)CounterOrder.Unknown;
            }
        }


        public override string ToString()
        {
            return "UnknownCounterListItem";
        }
        #endregion
    }
}
namespace CALVIVAN.Application.Models
{
    public class NotAnalyzedCounter : ScanCounter
    {
        #region Properties

        public override int Order
        {
            get
            {
                return (int)CounterOrder.NotAnalyzed;
            }
        }


        public override string ToString()
        {
            return "NotAnalyzedCounterListItem";
        }

        #endregion
    }
}
namespace CALVIVAN.Application.Models
{
    public class InProgressCounter : ScanCounter
    {
        #region Properties

        public override int Order
        {
            get
            {
                return (int)CounterOrder.InProgress;
            }
        }


        /// <summary>
        /// The returned name uses the in-analysis wording of ScanOperation.InAnalysisCount, not the
        /// class name, so matching code must use this exact text.
        /// </summary>
        public override string ToString()
        {
            return "InAnalysisCounterListItem";
        }

        #endregion
    }
}
