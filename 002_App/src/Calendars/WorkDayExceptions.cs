/*
 * A bindable list of work day exceptions that reports insertions, removals and clears to its
 * object definition, and tells an optional owning work schedule about every list change. New items
 * are built from the same definition and schedule the list holds. It also gives a property grid
 * the item properties and a list of selectable day names, writes and reads its items as one
 * DayExceptions XML element, and serves the collection interfaces by forwarding to the BindingList
 * members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Buffers;
using Experimentation;
using PropertyGrid2;
using GalteZa;
using Storage;
using Xml;

namespace Calendars;

internal partial class WorkDayExceptions : BindingList<WorkDayException>, IWorkDayExceptions, ITypedList, IBindingSource {
    /// <summary>
    /// Used by every insert, remove and clear, and passed to new items, so it must not be null once
    /// the list is used.
    /// </summary>
    private ObjectDefinition objectDefinition;
    // The work schedule that owns the list; null for lists of a definition itself.
    private WorkSchedule owningSchedule;

    internal WorkDayExceptions(ObjectDefinition u, WorkSchedule schedule)
    {
        objectDefinition = u;
        owningSchedule = schedule;

        // restore default settings.
        AllowEdit = true;
        AllowNew = true;
        AllowRemove = true;
    }

    public WorkDayExceptions(ObjectDefinition u) : this(u, null)
    { }

    /// <summary>
    /// Runs when AddNew is called; adding through Add sends the item through InsertItem, so the
    /// definition hears about it.
    /// </summary>
    protected override object AddNewCore()
    {
        var a = new WorkDayException(objectDefinition, owningSchedule);
        Add(a);
        return a;
    }

    protected override void InsertItem(int index, WorkDayException item)
    {
        base.InsertItem(index, item);

        // hook the item's changed event to ours
        objectDefinition.OnWorkDayExceptionAdded(item);
    }

    protected override void RemoveItem(int index)
    {
        // Read the item before removing it, because afterwards the index no longer points to it.
        var g = this[index];
        base.RemoveItem(index);

        // unhook the item's changed event
        objectDefinition.OnWorkDayExceptionRemoved(g);
    }

    protected override void ClearItems()
    {
        // unhook the item's changed event on all items
        var a = Items.ToArray();
        base.ClearItems();
        foreach (var b in a) {
            objectDefinition.OnWorkDayExceptionRemoved(b);
        }
    }

    protected override void OnListChanged(ListChangedEventArgs e)
    {
        base.OnListChanged(e);
        // notify the owning schedule
        if (owningSchedule != null) // the owning schedule may be null
        {
            // Runs for every ListChanged event, including the reset raised by clearing, and passes
            // the whole list.
            owningSchedule.OnWorkDayExceptionsChanged(this);
        }
    }

    public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
    {
        return TypeDescriptor.GetProperties(typeof(WorkDayException));
    }

    public string GetListName(PropertyDescriptor[] listAccessors)
    {
        return "Fruit Loops";
    }


    /// <summary>
    /// Ignores both arguments and builds the choices from the experiment setup's days, e.g. days
    /// Mon and Tue give "(None)", Mon, Tue.
    /// </summary>
    public IList GetValuesFor(string propertyName, object destination)
    {
        var l = new List<string>(objectDefinition.getExperimentSetup().GetDays().Select(p => p.Name));

        // None is also a valid value to select
        l.Insert(0, "(None)");
        return l;
    }

    internal void WriteXml(XmlWriter xmlWriter)
    {
        // An empty list writes nothing at all, not even an empty element.
        if (Count == 0)
        {
            return;
        }

        xmlWriter.WriteStartElement("DayExceptions");
        foreach (WorkDayException a in this)
        {
            a.WriteXml(xmlWriter);
        }

        xmlWriter.WriteEndElement();
    }

    internal bool ReadXml(XmlReader xmlReader, XmlReadContext bL, ObjectDefinition u, IGridObject hM)
    {
        return XmlFormatter.ReadSimpleElement(xmlReader, "DayExceptions", null, (XmlReader _) => {
            // A null result adds nothing and returns false to the formatter.
            var a = WorkDayException.ReadFrom(xmlReader, bL, u, hM);

            if (a != null)
            {
                Add(a);
                return true;
            }

            return false;
        });
    }
    #region IWorkDayExceptions Members

    IWorkDayException IDorvetecCollection<IWorkDayException>.this[int index] {
        get {
            return Items[index];
        }
    }

    IEnumerator<IWorkDayException> IEnumerable<IWorkDayException>.GetEnumerator()
    {
        return Items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return Items.GetEnumerator();
    }

    public IWorkDayException Create()
    {
        // Goes through AddNewCore, so the new item is already in the list when returned; this
        // needs AllowNew to stay true.
        return AddNew();
    }

    void IMutableDorvetecCollection<IWorkDayException>.RemoveAt(int index)
    {
        RemoveAt(index);
    }

    void IMutableDorvetecCollection<IWorkDayException>.RemoveRange(int index, int count)
    {
        if (index < 0) {
            throw new ArgumentOutOfRangeException("index");
        }

        if (count < 0) {
            throw new ArgumentOutOfRangeException("count");
        }

        // Checked before any removal, so a bad range leaves the list unchanged.
        if (index + count > Count) {
            throw new ArgumentException("index and count do not denote a valid range within the collection");
        }

        // Later items shift down after each removal, so the same index is removed count times,
        // e.g. index 1, count 2 on four items removes the second and third.
        for (var i = 0; i < count; ++i) {
            RemoveAt(index);
        }
    }

    public bool Remove(IWorkDayException workDayException)
    {
        if (workDayException == null) {
            throw new ArgumentNullException();
        }

        // Only this list's own item type can be removed; other implementations throw instead of
        // returning false.
        var day = workDayException as WorkDayException;

        if (day == null) {
            throw new InvalidOperationException();
        }

        return base.Remove(day);
    }
    #endregion
}
