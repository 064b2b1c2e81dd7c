/*
 * Enumerable set of counters that notifies when it changes; ExternalEnumerator is a set-only
 * function that yields counters.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace CALVIVAN.Application.Models
{
    public interface IScanCounterCollection : IEnumerable<IScanCounter>, INotifyCollectionChanged
    {
        void AddToCollection(IScanCounter counter);
        void ResetCollection();
        System.Func<IEnumerable<IScanCounter>> ExternalEnumerator { set; }
    }
}
