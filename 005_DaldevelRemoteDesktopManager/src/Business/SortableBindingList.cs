using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A binding list that a grid can sort by one of the item properties.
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

        public SortableBindingList(IEnumerable<T> items)
            : base(items == null ? new List<T>() : items.ToList())
        {
        }

        protected override bool SupportsSortingCore => true;

        protected override bool IsSortedCore => isSorted;

        protected override ListSortDirection SortDirectionCore => sortDirection;

        protected override PropertyDescriptor SortPropertyCore => sortProperty;

        protected override void ApplySortCore(PropertyDescriptor property, ListSortDirection direction)
        {
            var items = Items as List<T>;
            if (items == null)
            {
                return;
            }

            Comparison<T> comparison = (x, y) => Compare(property.GetValue(x), property.GetValue(y));
            items.Sort(direction == ListSortDirection.Ascending ? comparison : (x, y) => comparison(y, x));

            sortProperty = property;
            sortDirection = direction;
            isSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
            isSorted = false;
            sortProperty = null;
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public void ForEach(Action<T> action)
        {
            foreach (var item in Items)
            {
                action(item);
            }
        }

        public void Sort(Comparison<T> comparison)
        {
            var items = Items as List<T>;
            if (items == null)
            {
                return;
            }

            items.Sort(comparison);
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        private static int Compare(object x, object y)
        {
            if (x == null)
            {
                return y == null ? 0 : -1;
            }

            if (y == null)
            {
                return 1;
            }

            var comparable = x as IComparable;
            if (comparable != null)
            {
                return comparable.CompareTo(y);
            }

            return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture);
        }
    }
}
