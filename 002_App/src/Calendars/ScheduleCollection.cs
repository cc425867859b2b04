/*
 * Keeps one experiment's work schedules as an ordered, bindable list, and passes each insert,
 * removal, replacement and clear on to that experiment. Grids that bind through ITypedList see the
 * schedule's own properties, followed by one "Day N" column for each day of the longest schedule.
 * That column set is built on the first GetItemProperties call. It is then grown or trimmed after
 * inserts, removals, cancelled new rows and edits to Days or StartDate. When every schedule spans
 * seven days and all start on the same weekday, the day columns are labelled with weekday names
 * instead of numbers. Every list change also marks the experiment's work schedules as changed.
 */
using System.Collections;
using System.ComponentModel;
using System.Xml;
using GalteZa;

namespace Calendars;

internal class ScheduleCollection : BindingList<Experimentation.WorkSchedule>, IWorkSchedules, ITypedList, Buffers.IBindingSource
{
    /// <summary>
    /// The property descriptors of WorkSchedule itself, read once per type; day columns are
    /// everything after these in the column set.
    /// </summary>
    private static readonly PropertyDescriptorCollection staticProperties;

    /// <summary>
    /// The column set: the static properties followed by the day descriptors. It stays null until
    /// GetItemProperties first runs, after which resizeDayProperties adds and removes day columns
    /// at its end.
    /// </summary>
    private PropertyDescriptorCollection _properties;

    /// <summary>
    /// The experiment that owns these schedules; it is told of structural changes, becomes the
    /// owner of new items, and filters what WriteSchedules saves.
    /// </summary>
    private readonly Storage.ObjectDefinition experiment;

    internal ScheduleCollection(Storage.ObjectDefinition experiment)
    {
        this.experiment = experiment;
        this.AllowEdit = true;
        this.AllowNew = true;
        this.AllowRemove = true;
    }

    /// <summary>
    /// Scans in list order and returns the first match, or null when nothing matches, including on
    /// an empty list.
    /// </summary>
    internal Experimentation.WorkSchedule Find(Predicate<Experimentation.WorkSchedule> predicate)
    {
        foreach (var item in this)
        {
            if (predicate(item))
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Backs AddNew: builds an undoable schedule tied to this experiment and collection, then
    /// appends it through Add, so InsertItem's column resize and experiment notification run for it
    /// too.
    /// </summary>
    protected override object AddNewCore()
    {
        var newItem = new Experimentation.WorkSchedule(
                experiment,
                this,
                undoable: true
            );
        Add(newItem);
        return newItem;
    }

    protected override void InsertItem(int index, Experimentation.WorkSchedule item)
    {
        base.InsertItem(index, item);

        // The base insert runs first so that Items already holds the new schedule when the column
        // count is recomputed from each schedule's Days.
        this.resizeDayProperties();
        experiment.InsertSeriesAt(item, index);
    }

    protected override void RemoveItem(int index)
    {
        // The schedule is captured and announced with RowChangedArgs before the base removal,
        // while the row is still in the list; the same reference is later handed to the
        // experiment.
        var workSchedule = this[index];
        var e = new Buffers.RowChangedArgs(workSchedule, index);
        OnListChanged(e);

        base.RemoveItem(index);

        resizeDayProperties();
        experiment.NotifySeriesRemoved(workSchedule);
    }

    protected override void ClearItems()
    {
        // The snapshot is needed because base.ClearItems empties Items; each former schedule is
        // then reported to the experiment as removed.
        var workSchedules = this.Items.ToArray();

        base.ClearItems();

        foreach (var workSchedule in workSchedules)
        {
            experiment.NotifySeriesRemoved(workSchedule);
        }
    }

    public void ReplaceAt(int index, Experimentation.WorkSchedule item)
    {
        var oldItem = this[index];
        // If the same instance is passed, nothing happens: no event and no experiment call.
        if (!object.ReferenceEquals(oldItem, item))
        {
            // Setting through the indexer raises the BindingList item-changed event before the
            // experiment swaps its series.
            this[index] = item;
            experiment.ReplaceSeries(index, oldItem, item);
        }
    }

    protected override void OnListChanged(ListChangedEventArgs e)
    {
        // Only edits to Days or StartDate can change the number of day columns or their weekday
        // labels, so only those edits trigger a resize.
        if (e.PropertyDescriptor != null)
        {
            if (e.PropertyDescriptor.Name == "Days" || e.PropertyDescriptor.Name == "StartDate")
            {
                resizeDayProperties();
            }
        }
        base.OnListChanged(e);
        // This runs for every list change, including the descriptor add, delete and change events
        // raised while resizing and relabelling, so one resize can mark the experiment as changed
        // several times.
        experiment.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.WorkSchedules);
    }

    #region Days Item Descriptors

    static ScheduleCollection()
    {
        staticProperties = TypeDescriptor.GetProperties(typeof(Experimentation.WorkSchedule));
    }

    private void resizeDayProperties()
    {
        // An empty list counts as seven days for both max and min, which gives the weekly layout.
        var max = this.Count > 0 ? this.Items.Max(h => h.Days) : 7;
        var min = this.Count > 0 ? this.Items.Min(h => h.Days) : 7;
        var descriptors = GetItemProperties([]);
        // The number of day columns already present; for example, 5 static properties and 12
        // descriptors give 7 day columns.
        var newCount = descriptors.Count - staticProperties.Count;

        if (_properties == null)
        {
            return;
        }

        // Example: with 7 day columns and a longest schedule of 10 days, this adds Day 8, Day 9
        // and Day 10 with indices 7 to 9, each announced by PropertyDescriptorAdded.
        if (newCount < max)
        {
            for (; newCount < max; ++newCount)
            {
                PropertyDescriptor disp = new Schedules.DayPatternPropertyDescriptor("Day " + (newCount + 1), newCount);
                _properties.Add(disp);
                OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, newCount, disp));
            }
        }
        else if (newCount > max)
        {
            // Removes from the end, so the highest days go first; with 10 columns and a max of 7,
            // Day 10, Day 9 and Day 8 are dropped.
            for (; newCount > max; --newCount)
            {
                var newIndex = _properties.Count - 1;
                var disp = _properties[newIndex];
                _properties.RemoveAt(newIndex);
                OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, newIndex, disp));
            }
        }

        // Labels are refreshed after the count changes, because max and min decide between weekday
        // and numbered labels.
        ResetDayLabels(descriptors, max, min);
    }

    public override void CancelNew(int itemIndex)
    {
        // The cancelled row may have been the schedule with the most days, so the column count is
        // recomputed after the base removes it.
        base.CancelNew(itemIndex);

        this.resizeDayProperties();
    }

    /// <summary>
    /// Looks up a column by descriptor name and returns its day index; a missing name or a non-day
    /// property gives -1.
    /// </summary>
    internal int GetDayColumnIndex(string headingText)
    {
        if (GetItemProperties([])[headingText] is Schedules.DayPatternPropertyDescriptor disp)
        {
            return disp.GetIndex();
        }

        return -1;
    }

    internal string GetDayName(int day)
    {
        var descriptors = GetItemProperties([]);
        // The day is zero-based among the day columns, so it is shifted past the static
        // properties; any index outside the collection, negative included, gives an empty string.
        day += staticProperties.Count;
        if (day < 0 || day >= descriptors.Count)
        {
            return string.Empty;
        }

        return descriptors[day].Name;
    }

    /// <summary>
    /// Returns the weekday that all start dates share, null when any two differ, and Monday for an
    /// empty list.
    /// </summary>
    private DayOfWeek? GetMinStartDayOfWeek()
    {
        if (this.Items.Count == 0)
        {
            return DayOfWeek.Monday;
        }

        var minDay = this.Items[0].StartDate.DayOfWeek;
        for (var i = 1; i < this.Items.Count; i++)
        {
            if (this.Items[i].StartDate.DayOfWeek != minDay)
            {
                return null;
            }
        }
        return minDay;
    }

    private void ResetDayLabels(PropertyDescriptorCollection descriptors, int max, int min)
    {
        var firstCustomPropertyIndex = staticProperties.Count;

        // Weekday labels apply only when every schedule is exactly seven days long and all share a
        // start weekday; otherwise control falls through to numbered labels.
        if (max == 7 && min == 7)
        {
            var dow = GetMinStartDayOfWeek();
            if (dow != null)
            {
                while (firstCustomPropertyIndex < descriptors.Count)
                {
                    var descriptor = descriptors[firstCustomPropertyIndex++];
                    if (descriptor.Attributes[typeof(Schedules.MutableDisplayNameAttribute)] is Schedules.MutableDisplayNameAttribute displayNameAttribute)
                    {
                        // The enum name, such as "Wednesday", becomes the label.
                        var desiredDisplayName = dow.ToString()!;
                        if (displayNameAttribute.DisplayName != desiredDisplayName)
                        {
                            displayNameAttribute.SetDisplayName(dow.ToString()!);
                            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, firstCustomPropertyIndex, descriptor));
                        }
                        // Wraps through the week: Saturday (6) gives (6 + 1) % 7 = 0, which is
                        // Sunday.
                        int nextDow = ((int)dow.Value + 1) % 7;
                        dow = (DayOfWeek)nextDow;
                    }
                }
                return;
            }
        }

        while (firstCustomPropertyIndex < descriptors.Count)
        {
            var descriptor = descriptors[firstCustomPropertyIndex++];
            if (descriptor.Attributes[typeof(Schedules.MutableDisplayNameAttribute)] is Schedules.MutableDisplayNameAttribute displayNameAttribute)
            {
                // The index has already been advanced, so with 5 static properties the descriptor
                // at index 5 leaves it at 6 and is labelled "Day 1".
                var desiredDisplayName = "Day " + (firstCustomPropertyIndex - staticProperties.Count);
                // The change event is raised only when a label actually differs from its current
                // text.
                if (displayNameAttribute.DisplayName != desiredDisplayName)
                {
                    displayNameAttribute.SetDisplayName(desiredDisplayName);
                    OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, firstCustomPropertyIndex, descriptor));
                }
            }
        }

    }

    public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
    {
        // The list accessors are not consulted; the set is built once, and later changes go
        // through resizeDayProperties.
        if (_properties == null)
        {
            _properties = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor prop in staticProperties)
            {
                _properties.Add(prop);
            }

            var max = this.Count > 0 ? this.Items.Max(h => h.Days) : 7;
            // min is used only to choose the labelling style; the column count comes from max.
            var min = this.Count > 0 ? this.Items.Min(h => h.Days) : 7;

            for (int i = 0; i < max; ++i)
            {
                PropertyDescriptor disp = new Schedules.DayPatternPropertyDescriptor("Day " + (i + 1), i);
                _properties.Add(disp);
            }

            ResetDayLabels(_properties, max, min);
        }

        return _properties;
    }

    public string GetListName(PropertyDescriptor[] listAccessors) => "Hamburgers";

    public IList GetValuesFor(string propertyName, object item)
    {
        // The offered values are "(None)" followed by the names of the days in the experiment
        // setup, in that order.
        List<string> standardValues = new(this.experiment.getExperimentSetup().GetDays().Select(h => h.Name));
        standardValues.Insert(0, "(None)");
        return standardValues;
    }

    #endregion

    #region XML Persistence

    internal void WriteSchedules(XmlWriter xmlWriter)
    {
        // An empty collection writes no Schedules element at all.
        if (this.Count == 0)
        {
            return;
        }

        xmlWriter.WriteStartElement("Schedules");
        foreach (var item in this)
        {
            // Schedules not owned by this experiment stay in the list but are left out of the XML.
            if (item.IsOwnedBy(experiment))
            {
                item.WriteXml(xmlWriter);
            }
        }
        xmlWriter.WriteEndElement();
    }

    internal bool ReadSchedules(XmlReader xmlReader, Xml.XmlReadContext cache, Storage.ObjectDefinition experiment)
    {
        // Each child element is parsed with the experiment passed in as an argument, not the
        // field. Each parsed schedule goes through Add, and so through InsertItem; a null result
        // is not added and makes the callback return false.
        return global::Xml.XmlFormatter.ReadSimpleElement(xmlReader, "Schedules", null,
                (xmlReader) =>
                {
                    var item = Experimentation.WorkSchedule.ReadSchedule(xmlReader, cache, experiment, this);
                    if (item != null)
                    {
                        this.Add(item);
                        return true;
                    }
                    return false;
                });
    }

    #endregion

    #region IWorkSchedules

    IWorkSchedule? INamedDorvetecCollection<IWorkSchedule>.this[string name]
    {
        get
        {
            // A null name throws ArgumentNullException and an empty name throws ArgumentException;
            // otherwise this returns the first schedule whose name matches by IsSameIgnoreCaseAlt,
            // or null.
            if (name == null) throw new System.ArgumentNullException(nameof(name));
            if (name.Length == 0)
            {
                throw new ArgumentException(Xml.NameValidator.EmptyNameMessage, nameof(name));
            }
            return this.Items.FirstOrDefault(h =>
                ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(
                    h.Name,
                    name
                    )
                );
        }
    }

    IWorkSchedule IDorvetecCollection<IWorkSchedule>.this[Int32 index]
        => this.Items[index];

    IEnumerator<IWorkSchedule> IEnumerable<IWorkSchedule>.GetEnumerator()
        => this.Items.GetEnumerator();

    /// <summary>
    /// Creates a new <see cref="IWorkSchedule"/>. If name is null or empty,
    /// the new work schedule keeps its default name.
    /// </summary>
    /// <param name="name">
    /// The name of the work schedule.
    /// </param>
    /// <returns>The new work schedule.</returns>
    /// <exception cref="ArgumentException">
    /// If the name is invalid or a work schedule already exists with the specified name.
    /// </exception>
    public IWorkSchedule Create(string name)
    {
        // The name is validated and checked for duplicates before anything is created, so a
        // rejected name leaves the collection untouched.
        if (!string.IsNullOrEmpty(name))
        {
            var msg = string.Empty;
            if (!Xml.NameValidator.IsValidName(name, ref msg))
            {
                throw new ArgumentException(msg);
            }

            if (((INamedDorvetecCollection<IWorkSchedule>)this)[name] != null)
            {
                throw new ArgumentException(string.Format(Localization.ResourceStrings.ErrorRenamingWorkScheduleToExistingName(), name));
            }
        }

        // AddNew goes through AddNewCore, so the schedule is already in the list and the
        // experiment before it is renamed.
        Experimentation.WorkSchedule ws = this.AddNew();
        if (!string.IsNullOrEmpty(name))
        {
            ws.Name = name;
        }

        return ws;
    }

    /// <summary>
    /// Creates a new <see cref="IWorkSchedule"/>.
    /// </summary>
    /// <returns>The new work schedule.</returns>
    public IWorkSchedule Create()
        => this.AddNew();

    /// <summary>
    /// Deletes the schedule.
    /// </summary>
    public bool Remove(IWorkSchedule workSchedule)
    {
        if (workSchedule == null) throw new System.ArgumentNullException(nameof(workSchedule));

        // Only the concrete schedule type can be in this list; other implementations throw instead
        // of returning false, and base.Remove returns false when the item is absent.
        if (workSchedule is Experimentation.WorkSchedule item)
        {
            return base.Remove(item);
        }
        throw new InvalidOperationException(); // not the right type...
    }

    void IMutableDorvetecCollection<IWorkSchedule>.RemoveAt(int index)
    {
        this.RemoveAt(index);
    }

    void IMutableDorvetecCollection<IWorkSchedule>.RemoveRange(int index, int count)
    {
        if (index < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        if (count < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(count));
        }

        // Example: with Count 5, index 3 and count 2, items 3 and 4 are removed; index 3 with
        // count 3 throws.
        if ((index + count) > this.Count)
        {
            throw new ArgumentException("index and count do not denote a valid range within the collection");
        }

        // Removing at the same index each time works because later items shift down; each removal
        // goes through RemoveItem and notifies the experiment.
        for (Int32 i = 0; i < count; ++i)
        {
            this.RemoveAt(index);
        }
    }

    #endregion

}
