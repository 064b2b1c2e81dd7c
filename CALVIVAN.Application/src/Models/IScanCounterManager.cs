/*
 * Owns the counter collection, which AddComputer, UpdateCounters with an IScanCounterDiff, and
 * Clear change. Read-only totals and Has flags summarize it, and SelectedOrdersChanged is a
 * set-only callback that takes an int array.
 */
namespace CALVIVAN.Application.Models
{
    using System;

    public interface IScanCounterManager
    {
        void AddComputer();
        void UpdateCounters(IScanCounterDiff scanCounterDiff);
        void Clear();

        IScanCounterCollection CounterCollection { get; }
        int Total { get; }
        bool HasClean { get; }
        bool HasMalwares { get; }
        bool HasUnknowns { get; }
        bool HasNotAnalyzed { get; }
        bool HasInProgress { get; }
        int MalwaresCount { get; }
        int UnknownsCount { get; }
        Action<int[]> SelectedOrdersChanged { set; }
    }
}
