/*
 * Provides scan counters that track a count and a selection flag and format their share of a total
 * as a percentage, plus a collection that stores nothing itself. Each counter reports changes
 * through PropertyChanged and through the optional SelectionChanged and CountChanged callbacks set
 * by its owner. The collection gets its items from the ExternalEnumerator delegate and only raises
 * change events when told to.
 */
namespace CALVIVAN.Application.Models {
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;

    public abstract class ScanCounter : IScanCounter {
        private int _count;
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public Action<IScanCounter> SelectionChanged { private get; set; }
        public Action<IScanCounter> CountChanged     { private get; set; }

        public int Count {
            get { return this._count; }
            set {
                // Dropping to zero while selected clears the selection first, so SelectionChanged
                // fires before the Count and Valid notifications and before CountChanged.
                if (this._count != value) {
                    this._count = value;

                    if (!this.Valid && this.IsSelected)
                        this.IsSelected = false;

                    this.RaisePropertyChanged("Count");
                    this.RaisePropertyChanged("Valid");
                    if (this.CountChanged != null)
                        this.CountChanged(this);
                }
            }
        }

        public bool IsSelected {
            get { return this._isSelected; }
            set {
                if (this._isSelected != value) {
                    this._isSelected = value;

                    this.RaisePropertyChanged("IsSelected");
                    if (this.SelectionChanged != null)
                        this.SelectionChanged(this);
                }
            }
        }

        public string Percentage { get; private set; }

        public bool Valid {
            get { return Count > 0; }
        }

        /// <summary>
        /// The base value of -1 is what OrderAsEnum casts unless a subclass overrides it.
        /// </summary>
        public virtual int Order {
            get { return -1; }
        }

        public virtual bool IsEnabled {
            get { return true; }
        }

        public CounterOrder OrderAsEnum {
            get => (CounterOrder) this.Order;
        }

        /// <summary>
        /// A total of zero or less leaves the last Percentage unchanged. For example, 3 of 3
        /// formats as "(100.00%)" and becomes "(100%)", while 1 of 3 stays "(33.33%)".
        /// </summary>
        public void UpdatePercentage(int total) {
            if (total > 0) {
                this.Percentage = $"({this.Count * 100.0 / total:0.00}%)"
                    .Replace(".00", string.Empty)
                    .Replace("0.00", "0.01");
                this.RaisePropertyChanged("Percentage");
            }
        }

        protected virtual void RaisePropertyChanged(string name) {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Enumeration and change events are separate: adding or resetting here raises the event but
    /// stores nothing, so the source behind ExternalEnumerator must already reflect the change.
    /// </summary>
    public class ScanCounterCollection : IScanCounterCollection {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public Func<IEnumerable<IScanCounter>> ExternalEnumerator { private get; set; }

        public IEnumerator<IScanCounter> GetEnumerator() {
            // If ExternalEnumerator is unset, this returns null instead of an empty enumerator.
            return ExternalEnumerator?.Invoke().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }

        public void AddToCollection(IScanCounter counter) {
            CollectionChanged?.Invoke(
                this,
                new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Add,
                    counter));
        }

        public void ResetCollection() {
            CollectionChanged?.Invoke(
                this,
                new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Reset));
        }
    }
}
