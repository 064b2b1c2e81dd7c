/*
 * Keeps the counters of a scan result, one per CounterOrder value, indexed by that value.
 * UpdateCounters applies verdict deltas and then recomputes each percentage against the file
 * total. AddComputer counts computers apart from that total. Clear replaces every counter and
 * rewires their selection callbacks to report the selected orders.
 */
using System;
using System.Linq;

namespace CALVIVAN.Application.Models
{
    /// <summary>
    /// Keeps one counter per CounterOrder (computers and the five file verdicts). Total is the number
    /// of files; percentages are shares of it. Clear builds fresh counters and drops the selection.
    /// </summary>
    public class ScanCounterManager : IScanCounterManager
    {
        private readonly IScanCounterFactory _factory;
        private readonly ScanCounterCollection _collection = new ScanCounterCollection();
        private IScanCounter[] _counters;
        private Action<int[]> _selectedOrdersChanged;

        public ScanCounterManager(IScanCounterFactory factory)
        {
            _factory = factory;
            // The collection enumerates whatever array _counters holds when it is read, so the new
            // array built by Clear shows without re-pointing the collection.
            _collection.ExternalEnumerator = () => _counters;
            // This runs before SelectedOrdersChanged can be set, so its notification reaches no
            // listener.
            Clear();
        }

        public IScanCounterCollection CounterCollection => _collection;

        public Action<int[]> SelectedOrdersChanged
        {
            set { _selectedOrdersChanged = value; }
        }

        /// <summary>
        /// Computers are left out of the total; with Clean 3, Malware 1 and Computer 2, Total is 4.
        /// </summary>
        public int Total => _counters.Where(c => c.OrderAsEnum != CounterOrder.Computer).Sum(c => c.Count);

        public bool HasClean => this[CounterOrder.Clean].Valid;

        public bool HasMalwares => this[CounterOrder.Malware].Valid;

        public bool HasUnknowns => this[CounterOrder.Unknown].Valid;

        public bool HasNotAnalyzed => this[CounterOrder.NotAnalyzed].Valid;

        public bool HasInProgress => this[CounterOrder.InProgress].Valid;

        public int MalwaresCount => this[CounterOrder.Malware].Count;

        public int UnknownsCount => this[CounterOrder.Unknown].Count;

        /// <summary>
        /// Indexing by the enum's numeric value assumes CounterOrder values run 0, 1, 2 and so on
        /// without gaps, matching the order Clear builds them in.
        /// </summary>
        private IScanCounter this[CounterOrder order] => _counters[(int)order];

        public void AddComputer()
        {
            this[CounterOrder.Computer].Count++;
        }

        public void UpdateCounters(IScanCounterDiff diff)
        {
            Add(CounterOrder.Clean, diff.CleanDiff);
            Add(CounterOrder.Malware, diff.MalwareDiff);
            Add(CounterOrder.Unknown, diff.UnknownDiff);
            Add(CounterOrder.NotAnalyzed, diff.NotAnalyzedDiff);
            Add(CounterOrder.InProgress, diff.InProgressDiff);

            // The total is taken after all five deltas are applied, so every counter's
            // UpdatePercentage gets the same final total.
            var total = Total;
            foreach (var counter in _counters.Where(c => c.OrderAsEnum != CounterOrder.Computer))
                counter.UpdatePercentage(total);
        }

        public void Clear()
        {
            _counters = Enum.GetValues(typeof(CounterOrder)).Cast<CounterOrder>()
                .Select(_factory.CreateCounterByCounterOrder).ToArray();
            foreach (var counter in _counters)
                counter.SelectionChanged = _ => _selectedOrdersChanged?.Invoke(SelectedOrders());

            _collection.ResetCollection();
            // Reports the selection of the fresh counters at once.
            _selectedOrdersChanged?.Invoke(SelectedOrders());
        }

        private int[] SelectedOrders()
        {
            return _counters.Where(c => c.IsSelected).Select(c => c.Order).ToArray();
        }

        private void Add(CounterOrder order, int diff)
        {
            // Never below zero, whatever the order of the changes.
            this[order].Count = Math.Max(0, this[order].Count + diff);
        }
    }
}
