// Stand-in for Telerik UI for WPF (Telerik.Windows.Data): the filter descriptors RadTreeListView applies.
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;

namespace Telerik.Windows.Data
{
    public interface IFilterDescriptor
    {
        bool SatisfiesFilter(object dataItem);
    }

    /// <summary>Filters by an expression over T; the expression is compiled once when set.</summary>
    public class FilterDescriptor<T> : IFilterDescriptor
    {
        private Expression<Func<T, bool>> _expression;
        private Func<T, bool> _predicate;

        public Expression<Func<T, bool>> FilteringExpression
        {
            get { return _expression; }
            set
            {
                _expression = value;
                _predicate = value?.Compile();
            }
        }

        public bool SatisfiesFilter(object dataItem) => _predicate == null || (dataItem is T item && _predicate(item));
    }

    /// <summary>
    /// Descriptors of a data control. Every change, and Reset, tells the control to filter again;
    /// between SuspendNotifications and ResumeNotifications the changes are gathered into one.
    /// </summary>
    public class FilterDescriptorCollection : Collection<IFilterDescriptor>
    {
        private int _suspended;
        private bool _pending;

        internal event EventHandler Changed;

        public void SuspendNotifications() => _suspended++;

        public void ResumeNotifications()
        {
            if (_suspended > 0) _suspended--;
            if (_pending) Reset();
        }

        /// <summary>Asks the control to filter its rows again (the predicates may have changed).</summary>
        public void Reset()
        {
            _pending = _suspended > 0;
            if (!_pending) Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void InsertItem(int index, IFilterDescriptor item) { base.InsertItem(index, item); Reset(); }
        protected override void SetItem(int index, IFilterDescriptor item) { base.SetItem(index, item); Reset(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Reset(); }
        protected override void ClearItems() { base.ClearItems(); Reset(); }
    }
}
