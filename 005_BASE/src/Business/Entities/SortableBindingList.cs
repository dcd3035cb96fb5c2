/*
 * Keeps a binding list that sorts either by a property, when a bound control calls ApplySort, or
 * by a comparison given in code. Both sorts build a sorted copy, rebuild the underlying Items
 * through Reorder with notifications off, then raise one Reset. The sort state lives in isSorted,
 * sortDirection and sortProperty, and the *Core overrides report it back to the BindingList
 * machinery. AddRange also turns notifications off per item and then raises one reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A <see cref="BindingList{T}"/> that sorts: by a property (as bound lists ask through
    /// <see cref="IBindingList.ApplySort"/>) or by a comparison.
    /// </summary>
    [Serializable]
    public class SortableBindingList<T> : BindingList<T>
    {
        private bool isSorted;
        private ListSortDirection sortDirection;
        [NonSerialized]
        private PropertyDescriptor sortProperty;

        public SortableBindingList()
        {
        }

        /// <summary>
        /// A List&lt;T&gt; is wrapped as it is, so changes here also show in the caller's list. Any
        /// other IList, such as a fixed-size array that would reject Add, is first copied into a
        /// new List&lt;T&gt;.
        /// </summary>
        public SortableBindingList(IList<T> list)
            : base(list is List<T> ? list : new List<T>(list))
        {
        }

        protected override bool IsSortedCore => this.isSorted;

        protected override ListSortDirection SortDirectionCore => this.sortDirection;

        protected override PropertyDescriptor SortPropertyCore => this.sortProperty;

        protected override bool SupportsSortingCore => true;

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }

            // The caller's setting is saved and put back, so a caller that had already turned
            // events off keeps them off. The finally block restores it even when enumerating items
            // throws.
            bool raise = this.RaiseListChangedEvents;
            this.RaiseListChangedEvents = false;
            try
            {
                foreach (var item in items)
                {
                    this.Add(item);
                }
            }
            finally
            {
                this.RaiseListChangedEvents = raise;
            }

            // Raises one Reset in place of an ItemAdded per item.
            this.ResetBindings();
        }

        public void ForEach(Action<T> action)
        {
            // Enumerates a snapshot, so the action may add or remove items without breaking the
            // loop.
            foreach (var item in this.ToList())
            {
                action(item);
            }
        }

        public void Sort(Comparison<T> comparison)
        {
            // ToList runs before Reorder clears Items; a lazy query over Items would find it
            // empty. OrderBy is stable, so items that compare equal keep their relative order.
            this.Reorder(this.Items.ToList().OrderBy(i => i, Comparer<T>.Create(comparison)).ToList());
            this.isSorted = true;
            this.sortProperty = null;
            this.ResetBindings();
        }

        public void Sort(IComparer<T> comparer)
        {
            // A null comparer falls back to the default comparer of T.
            this.Sort((a, b) => (comparer ?? Comparer<T>.Default).Compare(a, b));
        }

        protected override void ApplySortCore(PropertyDescriptor property, ListSortDirection direction)
        {
            // Each item's property value is read through the descriptor and compared with
            // CompareValues, in either direction.
            var sorted = direction == ListSortDirection.Ascending
                ? this.Items.OrderBy(i => property.GetValue(i), Comparer<object>.Create(CompareValues)).ToList()
                : this.Items.OrderByDescending(i => property.GetValue(i), Comparer<object>.Create(CompareValues)).ToList();
            this.Reorder(sorted);
            this.sortProperty = property;
            this.sortDirection = direction;
            this.isSorted = true;
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
            this.isSorted = false;
            this.sortProperty = null;
        }

        /// <summary>
        /// Null sorts before any value, and two nulls are equal. Values of one IComparable type use
        /// CompareTo, so ints 10 and 9 give 1. Mixed or non-comparable types compare their text
        /// case-insensitively, so int 10 against string "9" compares "10" with "9" and gives a
        /// negative result.
        /// </summary>
        private static int CompareValues(object x, object y)
        {
            if (x == null)
            {
                return y == null ? 0 : -1;
            }

            if (y == null)
            {
                return 1;
            }

            if (x is IComparable comparable && x.GetType() == y.GetType())
            {
                return comparable.CompareTo(y);
            }

            return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Writes straight to Items, skipping BindingList's insert and remove handling, with events
        /// off; callers raise a single reset afterwards.
        /// </summary>
        private void Reorder(List<T> sorted)
        {
            bool raise = this.RaiseListChangedEvents;
            this.RaiseListChangedEvents = false;
            try
            {
                this.Items.Clear();
                foreach (var item in sorted)
                {
                    this.Items.Add(item);
                }
            }
            finally
            {
                this.RaiseListChangedEvents = raise;
            }
        }
    }
}
