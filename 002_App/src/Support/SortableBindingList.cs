/*
 * Adds in-place sorting to BindingList: ApplySortCore sorts the underlying list by one property
 * descriptor through CompareDirected and CompareValues, then raises a Reset change so bound
 * controls reload every row. The sort state is only kept in fields; RemoveSortCore clears it but
 * leaves the items in their sorted order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Support
{
  internal class SortableBindingList<T> : BindingList<T> where T : class
  {
    private bool isSorted;

    private ListSortDirection sortDirection;

    private PropertyDescriptor? sortProperty;

    protected override bool SupportsSortingCore => true;

    protected override bool IsSortedCore => this.isSorted;

    protected override ListSortDirection SortDirectionCore => this.sortDirection;

    protected override PropertyDescriptor? SortPropertyCore => this.sortProperty;

    protected override void RemoveSortCore()
    {
      this.sortDirection = ListSortDirection.Ascending;
      this.sortProperty = (PropertyDescriptor) null;
      this.isSorted = false;
    }

    protected override void ApplySortCore(PropertyDescriptor property, ListSortDirection direction)
    {
      this.sortProperty = property;
      this.sortDirection = direction;
      // Property and direction are stored before this check, so when the items are not a List<T>
      // the state changes but nothing is sorted and isSorted keeps its old value.
      if (!(this.Items is List<T> items))
        return;
      items.Sort(new Comparison<T>(this.CompareDirected));
      this.isSorted = true;
      this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
    }

    private int CompareDirected(T left, T right)
    {
      int result = this.CompareValues(left, right);
      if (this.sortDirection == ListSortDirection.Descending)
        result = -result;
      return result;
    }

    [SuppressMessage("Naming", "CA1720:Identifier contains type name", Justification = "Must match the many base implementations")]
    [SuppressMessage("Critical Code Smell", "S3358:Ternary operators should not be nested", Justification = "Workaround for bug in analyzer")]
    private int CompareValues(T left, T right)
    {
      // A null item or null property value sorts before any non-null value in ascending order;
      // values that are not IComparable and differ are compared by their ToString text.
      object leftValue = (object) left == null ? (object) null : this.sortProperty?.GetValue((object) left);
      object rightValue = (object) right == null ? (object) null : this.sortProperty?.GetValue((object) right);
      if (leftValue == null)
        return rightValue == null ? 0 : -1;
      return rightValue == null ? 1 : (leftValue is IComparable ? ((IComparable) leftValue).CompareTo(rightValue) : (leftValue.Equals(rightValue) ? 0 : string.Compare(leftValue.ToString(), rightValue.ToString())));
    }
  }
}
