/*
 * Holds a repeating rate profile as a bindable list of RateInterval rows and uses it to look up
 * rates and to sample the time to the next event. IntervalSize and IntervalUnitType give each row
 * a length in base time units, and NumberOfIntervals sets the row count. The cycle is their
 * product, and every one of these setters recomputes the cached lengths. Row changes pass through
 * OnListChanged, which refreshes the positive-rate flag that SampleTimeToEvent checks first, and
 * each change asks the owning definition to revalidate. The table also supplies property grid
 * rows, XML reading and writing, and search values.
 */
namespace Calendars
{
    using App.Experiments;
    using ComponentExtensions;
    using Expressions2;
    using Localization;
    using Properties2;
    using PropertyGrid;
    using PropertyGrid2;
    using Schedules;
    using Dorvetec.DorvetecEnums;
    using GalteZa;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Xml;
    using Xml;

    /// <summary>
    /// In this class, only the NumberOfIntervals setter and the restore path in
    /// NumberOfIntervalsProperty open adding and removing, and only briefly, so the row count stays
    /// tied to numberOfIntervals.
    /// </summary>
    internal class RateTable : BindingList<RateInterval>, IRateTable, IRateTableIntervals, IDorvetecCollection<IRateTableInterval>, IEnumerable<IRateTableInterval>, System.Collections.IEnumerable, ITypedList, Dorvetec.IItemDescriptor, Dorvetec.IHasListData, IGridObject, INotifyPropertyChanged, IOwnedByBag, ISearchableItem
    {
        /// <summary>
        /// The owner must be non-null here because the unique default name comes from it. Size and
        /// unit are set before the count, so intervalLength is already known when the 24 default
        /// rows are created, and cycleLength ends as intervalLength times 24.
        /// </summary>
        public RateTable(Storage.ObjectDefinition owner)
        {
            this.owner = owner;
            this.AllowNew = false;
            this.AllowEdit = true;
            this.AllowRemove = false;
            this.name = this.owner.GetUniqueName(ElementName);
            this.IntervalSize = DefaultIntervalSize;
            this.IntervalUnitType = DefaultIntervalUnit;
            this.NumberOfIntervals = DefaultNumberOfIntervals;
        }

        public Storage.ObjectDefinition GetOwner()
        {
            return this.owner;
        }

        public void SetOwner(Storage.ObjectDefinition owner)
        {
            this.owner = owner;
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                // An empty name, or a name that the owner's FindByName already resolves (including
                // this table's own current name), is dropped silently without raising any error.
                if (this.owner.GetBehaviorHelper().FindByName(value) != null)
                {
                    return;
                }
                // The old name is kept so that AddResourceItem receives both the table and the
                // name it was known by before.
                string oldName = this.name;
                this.name = value;
                this.OnPropertyChanged("Name");
                Storage.ObjectDefinition owner = this.owner;
                if (owner != null)
                {
                    owner.AddResourceItem(this, oldName);
                }
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
                this.OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Reads the run start time from the owning definition's coordinator, so it needs an owner.
        /// </summary>
        internal DateTime GetModelStartTime()
        {
            return this.owner.Coordinator.GetRunSettings().StartTime;
        }

        [DefaultValue(1)]
        public double IntervalSize
        {
            get
            {
                return this.intervalSize;
            }
            set
            {
                // Zero or negative sizes are ignored, and the old size remains.
                if (value <= 0.0)
                {
                    return;
                }
                this.intervalSize = value;
                // intervalLength is the size converted to base time units for the current unit,
                // and cycleLength is that length times the row count. For example, a base-unit
                // length of 0.5 with 24 rows gives a cycle of 12. GetRateAt and SampleTimeToEvent
                // read only these cached values.
                this.intervalLength = ComponentExtensions.UnitConversions.ToBaseUnits(UnitType.Time, this.intervalUnit, null, this.intervalSize);
                this.cycleLength = this.intervalLength * this.numberOfIntervals;
                this.OnPropertyChanged("IntervalSize");
                // ResetBindings makes bound views refresh every row, since changing the size
                // touches no row and so raises no per-item event.
                this.ResetBindings();
            }
        }

        [DefaultValue(0), DisplayName("Time Units")]
        public int IntervalUnitType
        {
            get
            {
                return this.intervalUnit;
            }
            set
            {
                // No range check is made here; the unit id goes straight to the conversion, and
                // both cached lengths are recomputed as in the size setter.
                this.intervalUnit = value;
                this.intervalLength = ComponentExtensions.UnitConversions.ToBaseUnits(UnitType.Time, this.intervalUnit, null, this.intervalSize);
                this.cycleLength = this.intervalLength * this.numberOfIntervals;
                this.OnPropertyChanged("IntervalUnitSubType");
                this.ResetBindings();
            }
        }

        [DefaultValue(0x18)]
        public int NumberOfIntervals
        {
            get
            {
                return this.numberOfIntervals;
            }
            set
            {
                // Counts below 1 are ignored, so this setter cannot take the table below one row.
                if (value < 1)
                {
                    return;
                }
                // BindingList refuses RemoveAt while AllowRemove is false, so both flags are
                // opened for the resize and closed again in finally, even if a row operation
                // throws.
                this.AllowNew = true;
                this.AllowRemove = true;
                try
                {
                    // Shrinking drops rows from the end, and growing appends fresh rows through
                    // AddNew, which calls AddNewCore; surviving rows keep their rates. Going from
                    // 24 to 12 removes indices 23 down to 12, and each removal raises its own
                    // list-changed event.
                    while (this.Count > value)
                    {
                        this.RemoveAt(this.Count - 1);
                    }
                    while (this.Count < value)
                    {
                        this.AddNew();
                    }
                }
                finally
                {
                    this.AllowNew = false;
                    this.AllowRemove = false;
                }
                // The field is updated only after the rows match the new count, and cycleLength is
                // recomputed from the existing intervalLength.
                this.numberOfIntervals = value;
                this.cycleLength = this.intervalLength * this.numberOfIntervals;
                this.OnPropertyChanged("NumberOfIntervals");
            }
        }

        /// <summary>
        /// Runs on every list change, including each add and remove made while resizing. It rescans
        /// the rows and stops at the first rate above zero, so hasPositiveRate is true exactly when
        /// some row's rate is positive. It then asks the owner to revalidate.
        /// </summary>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            base.OnListChanged(e);
            this.hasPositiveRate = false;
            foreach (RateInterval interval in this)
            {
                if (interval.Rate > 0.0)
                {
                    this.hasPositiveRate = true;
                    break;
                }
            }
            Storage.ObjectDefinition owner = this.owner;
            if (owner != null)
            {
                owner.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.Validation);
            }
        }

        /// <summary>
        /// Folds time into one cycle as time minus floor(time / cycleLength) times cycleLength,
        /// then truncates offset / intervalLength to a row index. With one-unit rows and 24 rows,
        /// time 50 gives offset 2 and row 2, and time -1 gives offset 23 and row 23, so negative
        /// times wrap too. A zero cycleLength gives a rate of 0.
        /// </summary>
        public double GetRateAt(double time)
        {
            if (this.cycleLength == 0.0)
            {
                return 0.0;
            }
            return base[(int) ((time - (System.Math.Floor(time / this.cycleLength) * this.cycleLength)) / this.intervalLength)].Rate;
        }

        /// <summary>
        /// Returns how long after currentTime the next event falls under the profile scaled by
        /// rateMultiplier. It returns positive infinity when no row rate is positive, the cycle is
        /// zero or the multiplier is zero. In random mode it turns uniformRandom into a target of
        /// integrated rate and walks forward row by row, subtracting each row's rate times its
        /// remaining time until the target fits inside one row. Deterministic mode ignores the draw
        /// and uses 1/rate in the first row that qualifies.
        /// </summary>
        public double SampleTimeToEvent(double uniformRandom, double currentTime, double rateMultiplier, bool deterministic)
        {
            if (!this.hasPositiveRate || (this.cycleLength == 0.0) || (rateMultiplier == 0.0))
            {
                return double.PositiveInfinity;
            }
            // cycleOffset, index and remaining place currentTime inside its row; remaining is the
            // time left until that row ends.
            double cycleOffset = currentTime - (System.Math.Floor(currentTime / this.cycleLength) * this.cycleLength);
            int index = (int) (cycleOffset / this.intervalLength);
            double remaining = ((index + 1) * this.intervalLength) - cycleOffset;
            double rate = base[index].Rate * rateMultiplier;
            // Wrapping uses the actual number of rows in the list, not numberOfIntervals.
            int lastIndex = this.Items.Count - 1;
            // -ln(U) turns a uniform draw into a unit exponential amount of integrated rate to
            // consume. A U of 1 gives 0, and random mode then returns 0 at once.
            double target = -System.Math.Log(uniformRandom);
            double elapsed = 0.0;
            // The non-short-circuit OR keeps deterministic mode looping regardless of target, so
            // that mode leaves only through a return.
            while ((target > 0.0) | deterministic)
            {
                // A row with no positive rate is skipped whole, and so is a row in deterministic
                // mode whose remaining time is under half its mean gap 1/rate. Its remaining time
                // is added, and the next row starts at its full length.
                if ((rate <= 0.0) || (deterministic && (remaining < ((1.0 / rate) / 2.0))))
                {
                    elapsed += remaining;
                    if (++index > lastIndex)
                    {
                        index = 0;
                    }
                    remaining = this.intervalLength;
                    rate = base[index].Rate * rateMultiplier;
                }
                else
                {
                    // With one-unit rows of rates 0 and 4 and currentTime 0.5, row 0 is skipped
                    // (elapsed 0.5). Row 1 has remaining 1, which is not below 0.125, so 0.5 +
                    // 0.25 = 0.75 is returned.
                    if (deterministic)
                    {
                        elapsed += 1.0 / rate;
                        return elapsed;
                    }
                    // intervalMass is the integrated rate left in this row. Take target 3,
                    // currentTime 0.5 and one-unit rows with rates 2, 1 and 5. Row 0 gives 1
                    // (target 2, elapsed 0.5) and row 1 gives 1 (target 1, elapsed 1.5). Row 2
                    // gives 5, which covers the target, so 1.5 + 1/5 = 1.7 is returned.
                    double intervalMass = remaining * rate;
                    if (intervalMass < target)
                    {
                        target -= intervalMass;
                        elapsed += remaining;
                        if (++index > lastIndex)
                        {
                            index = 0;
                        }
                        remaining = this.intervalLength;
                        rate = base[index].Rate * rateMultiplier;
                    }
                    else
                    {
                        // The event lands inside this row, target / rate after the point where the
                        // walk entered it.
                        elapsed += target / rate;
                        return elapsed;
                    }
                }
            }
            // Reached only in random mode when the starting target is not above zero, such as for
            // uniformRandom of 1, so elapsed is 0.
            return elapsed;
        }

        /// <summary>
        /// Each new row is built with this table and its position, which is the current count, so
        /// rows appended by the NumberOfIntervals setter get indices 0, 1, 2 in order.
        /// </summary>
        protected override object AddNewCore()
        {
            RateInterval item = new RateInterval(this, this.Count);
            this.Add(item);
            return item;
        }

        /// <summary>
        /// Grid binding takes its columns from RateInterval's properties, not from the table's own
        /// type.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return System.ComponentModel.TypeDescriptor.GetProperties(typeof(RateInterval));
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return "RateTableEntry";
        }

        /// <summary>
        /// Item returns the table itself. The members down to Summary are fixed display values, and
        /// only Group (localized) and DisplayName (following Name) vary.
        /// </summary>
        public object Item
        {
            get
            {
                return this;
            }
        }

        public string Group
        {
            get
            {
                return ResourceStrings.RateTableClassNamePluralForm();
            }
        }

        public int GroupImportance
        {
            get
            {
                return 0;
            }
        }

        public string DisplayName
        {
            get
            {
                return this.Name;
            }
        }

        public string ObjectType
        {
            get
            {
                return "Rate Table";
            }
        }

        public string Category
        {
            get
            {
                return null;
            }
        }

        public int IconIndex
        {
            get
            {
                return 0;
            }
        }

        public System.Drawing.Image Icon
        {
            get
            {
                return null;
            }
        }

        public int StateIconIndex
        {
            get
            {
                return 0;
            }
        }

        public string Summary
        {
            get
            {
                return null;
            }
        }

        public void Rename(string newName)
        {
            this.Name = newName;
        }

        /// <summary>
        /// The name must pass the syntax check first. A name equal to the current one ignoring case
        /// is then accepted without asking the owner, so a case-only rename skips the owner's
        /// identifier check; any other name must be a valid identifier for the owner.
        /// </summary>
        public bool CanRenameTo(string newName, ref string error)
        {
            return NameValidator.IsValidName(newName, ref error) && (StringExtensions.IsSameIgnoreCaseAlt(this.Name, newName) || this.owner.IsValidIdentifier(newName, ref error));
        }

        public IBindingList ListData
        {
            get
            {
                return this;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public string GetGridObjectClassName()
        {
            return ResourceStrings.RateTableName();
        }

        public string GetGridObjectDescription()
        {
            return ResourceStrings.RateTableDesc();
        }

        public string GetGridObjectInstanceName()
        {
            return this.Name;
        }

        /// <summary>
        /// Builds the grid rows: name and description under General, then interval size under Basic
        /// Logic with the unit list nested beneath it, and the interval count. Each row reads and
        /// writes through the same setters used elsewhere, so grid edits get the same silent
        /// rejection of bad values. The count row uses NumberOfIntervalsProperty so that rows
        /// removed by a shrink can be handed back.
        /// </summary>
        public TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition definition)
        {
            TreeItem generalCategory = items.FindOrAdd(ResourceStrings.CategoryName_General);
            TreeItem rateTableCategory = items.FindOrAdd(ResourceStrings.CategoryName_BasicLogic);
            items.Add(new TreeItem(ResourceStrings.InstanceNamePropertyName(), generalCategory, this.Name, null, Dorvetec.PropertyGridFeel.none, ResourceStrings.InstanceNamePropertyDescription(), new DelegatedProperty<string>(new Func<string>(this.GetNameValue), new Action<string>(this.SetNameValue), new NameValidatorHandler<string>(this.CanRenameTo), null, null, null, null, null, null)));
            items.Add(new TreeItem(ResourceStrings.InstanceDescriptionPropertyName(), generalCategory, this.Description, string.Empty, Dorvetec.PropertyGridFeel.multilineedit, ResourceStrings.InstanceDescriptionPropertyDescription(), new DelegatedProperty<string>(new Func<string>(this.GetDescriptionValue), new Action<string>(this.SetDescriptionValue), null, null, null, null, null, null, null)));
            TreeItem intervalSizeItem = new TreeItem(ResourceStrings.RateTableIntervalSize(), rateTableCategory, this.IntervalSize, 1, Dorvetec.PropertyGridFeel.none, ResourceStrings.RateTableIntervalSizeDesc(), new DelegatedProperty<double>(new Func<double>(this.GetIntervalSizeValue), new Action<double>(this.SetIntervalSizeValue), null, null, null, null, null, null, null));
            items.Add(intervalSizeItem);
            // The unit row's parent is intervalSizeItem, not the category. Its value is a unit
            // name, which SetUnitName maps back to an id.
            TreeItem unitsItem = new TreeItem(ResourceStrings.Units(), intervalSizeItem, ComponentExtensions.UnitConversions.UnitName(UnitType.Time, this.IntervalUnitType), ComponentExtensions.UnitConversions.UnitName(UnitType.Time, 0), Dorvetec.PropertyGridFeel.list, ResourceStrings.UnitsDescription(), new DelegatedProperty<string>(new Func<string>(this.GetUnitName), new Action<string>(this.SetUnitName), new Func<string[]>(this.GetUnitNames)));
            items.Add(unitsItem);
            items.Add(new TreeItem(ResourceStrings.RateTableNumberOfIntervals(), rateTableCategory, this.NumberOfIntervals, DefaultNumberOfIntervals, Dorvetec.PropertyGridFeel.none, ResourceStrings.RateTableNumberOfIntervalsDesc(), new RateTable.NumberOfIntervalsProperty(this)));
            return items;
        }

        /// <summary>
        /// Raises PropertyChanged first, then asks the owner, if there is one, to revalidate, as
        /// OnListChanged does for row changes.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            Storage.ObjectDefinition owner = this.owner;
            if (owner != null)
            {
                owner.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.Validation);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Ownership is reference identity, not name equality.
        /// </summary>
        public bool IsOwnedBy(Bindings.ObjectDefinition definition)
        {
            return object.ReferenceEquals(this.owner, definition);
        }

        /// <summary>
        /// Writes one RateTable element with the name, the description only when it is non-empty,
        /// size and count as invariant-culture numbers, and the unit as its name. One Interval
        /// child per row follows, each with its rate as Value. ReadXml reads the same shape back.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(ElementName);
            XmlFormatter.WriteAttribute(writer, "Name", this.Name);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Description", this.Description);
            XmlFormatter.WriteAttribute(writer, "IntervalSize", this.IntervalSize.ToString(CultureInfo.InvariantCulture));
            XmlFormatter.WriteAttribute(writer, "IntervalType", ComponentExtensions.UnitConversions.UnitName(UnitType.Time, this.IntervalUnitType));
            XmlFormatter.WriteAttribute(writer, "NumberIntervals", this.NumberOfIntervals.ToString(CultureInfo.InvariantCulture));
            foreach (RateInterval interval in this)
            {
                writer.WriteStartElement("Interval");
                XmlFormatter.WriteAttribute(writer, "Value", interval.Rate.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Applies the attributes through the table's own setters, so invalid values are dropped
        /// just as they are there. It then copies each Interval child's Value onto the row at the
        /// same position.
        /// </summary>
        public void ReadXml(XmlReader reader, XmlReadContext context)
        {
            int intervalIndex = 0;
            XmlFormatter.ReadAttributesHandler readAttributes = new XmlFormatter.ReadAttributesHandler(attributes =>
            {
                // A name equal to the current one ignoring case is left alone. When pasting into
                // an owner, the name is first made unique; otherwise it goes through the Name
                // setter, which keeps the current name if the owner already has the new one.
                string nameAttribute = attributes.GetAttribute("Name");
                if (!string.IsNullOrEmpty(nameAttribute) && !StringExtensions.IsSameIgnoreCaseAlt(this.Name, nameAttribute))
                {
                    if ((context.GetImportMode() == XmlReadContext.ImportMode.Paste) && (this.GetOwner() != null))
                    {
                        this.Name = this.GetOwner().GetUniqueName(nameAttribute, false);
                    }
                    else
                    {
                        this.Name = nameAttribute;
                    }
                }
                XmlFormatter.ReadBoolAttribute(reader, "Description", new Action<string>(text => this.Description = text));
                string intervalTypeAttribute = attributes.GetAttribute("IntervalType");
                if (!string.IsNullOrEmpty(intervalTypeAttribute))
                {
                    this.IntervalUnitType = ComponentExtensions.UnitConversions.FindUnitId(UnitType.Time, intervalTypeAttribute, false);
                }
                string intervalSizeAttribute = attributes.GetAttribute("IntervalSize");
                if (!string.IsNullOrEmpty(intervalSizeAttribute))
                {
                    double size;
                    if (double.TryParse(intervalSizeAttribute, NumberStyles.Any, CultureInfo.InvariantCulture, out size))
                    {
                        this.IntervalSize = size;
                    }
                }
                // NumberIntervals is applied during the attribute pass, so the rows already exist
                // when the Interval children are matched by position.
                string numberIntervalsAttribute = attributes.GetAttribute("NumberIntervals");
                if (!string.IsNullOrEmpty(numberIntervalsAttribute))
                {
                    int count;
                    if (int.TryParse(numberIntervalsAttribute, NumberStyles.Any, CultureInfo.InvariantCulture, out count))
                    {
                        this.NumberOfIntervals = count;
                    }
                }
            });
            XmlFormatter.ReadAttributesHandler readInterval = new XmlFormatter.ReadAttributesHandler(intervalAttributes =>
            {
                string valueAttribute = intervalAttributes.GetAttribute("Value");
                if (!string.IsNullOrEmpty(valueAttribute))
                {
                    double rate;
                    // Children beyond the row count are ignored, and a missing or unparseable
                    // Value leaves that row's rate as it was.
                    if (double.TryParse(valueAttribute, NumberStyles.Any, CultureInfo.InvariantCulture, out rate) && (intervalIndex < this.Count))
                    {
                        this[intervalIndex].Rate = rate;
                    }
                }
                // The position advances for every Interval element, even a skipped one, so later
                // values stay aligned with their rows.
                intervalIndex++;
            });
            // The body handler reads the Interval children of the RateTable element and passes
            // each one to readInterval.
            XmlFormatter.ReadSimpleElement(reader, ElementName, readAttributes, new XmlFormatter.ReadBodyHandler(body => XmlFormatter.ReadSimpleElement(reader, "Interval", readInterval, null)));
        }

        /// <summary>
        /// Acts only when the reader is on a RateTable element; the table is created through the
        /// owner's AddNew before its XML is read. Any other element returns null.
        /// </summary>
        public static RateTable ReadRateTable(XmlReader reader, XmlReadContext context, Storage.ObjectDefinition owner)
        {
            if (reader.Name == ElementName)
            {
                RateTable table = owner.GetBehaviorHelper().AddNew();
                table.ReadXml(reader, context);
                return table;
            }
            return null;
        }

        /// <summary>
        /// Casts between the TimeUnit enum and the stored int id without checking that the value is
        /// defined.
        /// </summary>
        public TimeUnit IntervalSizeUnit
        {
            get
            {
                return (TimeUnit) this.IntervalUnitType;
            }
            set
            {
                this.IntervalUnitType = (int) value;
            }
        }

        public IRateTableIntervals Intervals
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// These explicit members expose the rows as IRateTableInterval by wrapping the underlying
        /// Items list.
        /// </summary>
        IRateTableInterval IDorvetecCollection<IRateTableInterval>.this[int index]
        {
            get
            {
                return this.Items[index];
            }
        }

        IEnumerator<IRateTableInterval> IEnumerable<IRateTableInterval>.GetEnumerator()
        {
            return new CastingEnumerator<RateInterval, IRateTableInterval>(this.Items);
        }

        public string ProjectItemName()
        {
            return this.owner.Coordinator.Name;
        }

        public string ItemName()
        {
            return this.Name;
        }

        public string ItemTypeName()
        {
            return this.GetGridObjectClassName();
        }

        /// <summary>
        /// Keys are compared by reference because the parameter is object. Only the SearchResultSet
        /// key objects and the two static key fields match, not other strings with the same text.
        /// </summary>
        public string GetNameForKey(object key)
        {
            if (key == SearchResultSet.NameKey)
            {
                return "Name";
            }
            if (key == SearchResultSet.DescriptionKey)
            {
                return "Description";
            }
            if (key == RateTable.IntervalSizeKey)
            {
                return "IntervalSize";
            }
            if (key != RateTable.NumberOfIntervalsKey)
            {
                return null;
            }
            return "NumberOfIntervals";
        }

        /// <summary>
        /// These display names are fixed English text, unlike the localized class name.
        /// </summary>
        public string GetDisplayNameForKey(object key)
        {
            if (key == SearchResultSet.NameKey)
            {
                return "Name";
            }
            if (key == SearchResultSet.DescriptionKey)
            {
                return "Description";
            }
            if (key == RateTable.IntervalSizeKey)
            {
                return "Interval Size";
            }
            if (key != RateTable.NumberOfIntervalsKey)
            {
                return null;
            }
            return "Number Of Intervals";
        }

        /// <summary>
        /// Size and count are formatted with the current culture here, unlike the invariant culture
        /// used for XML.
        /// </summary>
        public string SearchableValueFor(object key)
        {
            if (key == SearchResultSet.NameKey)
            {
                return this.Name;
            }
            if (key == SearchResultSet.DescriptionKey)
            {
                return this.Description;
            }
            if (key == RateTable.IntervalSizeKey)
            {
                return this.IntervalSize.ToString();
            }
            if (key != RateTable.NumberOfIntervalsKey)
            {
                return null;
            }
            return this.NumberOfIntervals.ToString();
        }

        /// <summary>
        /// Name, interval size and count are always submitted; the description is submitted only
        /// when this table belongs to the session's definition.
        /// </summary>
        public void SubmitToSearch(ISearchItemReceiver receiver, ModelSession session)
        {
            receiver.SetSearchItem(this, SearchResultSet.NameKey, session);
            if (this.IsOwnedBy(session.GetObjectDefinition()))
            {
                receiver.SetSearchItem(this, SearchResultSet.DescriptionKey, session);
            }
            receiver.SetSearchItem(this, RateTable.IntervalSizeKey, session);
            receiver.SetSearchItem(this, RateTable.NumberOfIntervalsKey, session);
        }

        /// <summary>
        /// SubmitToSearch passes these same instances back into the lookup methods, which match
        /// them by identity.
        /// </summary>
        private static object IntervalSizeKey = "IntervalSize";
        private static object NumberOfIntervalsKey = "NumberOfIntervals";

        /// <summary>
        /// These small accessors adapt the properties to the delegates that the grid rows built in
        /// GetGridPropertyItemList call.
        /// </summary>
        private string GetNameValue()
        {
            return this.Name;
        }

        private void SetNameValue(string value)
        {
            this.Name = value;
        }

        private string GetDescriptionValue()
        {
            return this.Description;
        }

        private void SetDescriptionValue(string value)
        {
            this.Description = value;
        }

        private double GetIntervalSizeValue()
        {
            return this.IntervalSize;
        }

        private void SetIntervalSizeValue(double value)
        {
            this.IntervalSize = value;
        }

        private string GetUnitName()
        {
            return ComponentExtensions.UnitConversions.UnitName(UnitType.Time, this.IntervalUnitType);
        }

        /// <summary>
        /// The unit name chosen in the grid is mapped back to an id and applied through the
        /// IntervalUnitType setter.
        /// </summary>
        private void SetUnitName(string value)
        {
            this.IntervalUnitType = ComponentExtensions.UnitConversions.FindUnitId(UnitType.Time, value, false);
        }

        private string[] GetUnitNames()
        {
            // Passes the owner's currency settings to the name list, so this needs an owner.
            return ComponentExtensions.UnitConversions.UnitNames(UnitType.Time, (ICurrencyFilterProvider) this.GetOwner().GetCurrencySettings(), ComponentExtensions.UnitConversions.UnitNameStyle.Default);
        }

        /// <summary>
        /// Defaults applied by the constructor: size 1, unit id 0 and 24 rows.
        /// </summary>
        private const int DefaultIntervalSize = 1;
        private const int DefaultIntervalUnit = 0;
        private const int DefaultNumberOfIntervals = 0x18;
        /// <summary>
        /// hasPositiveRate is refreshed by OnListChanged and read by SampleTimeToEvent.
        /// intervalLength and cycleLength are caches recomputed by the size, unit and count
        /// setters, with cycleLength equal to intervalLength times numberOfIntervals.
        /// </summary>
        private bool hasPositiveRate;
        private double intervalLength;
        private double cycleLength;
        private Storage.ObjectDefinition owner;
        private string name;
        private string description;
        private double intervalSize;
        private int intervalUnit;
        private int numberOfIntervals;
        private const string ElementName = "RateTable";

        /// <summary>
        /// Grid property for the interval count that can also return and accept the rows a shrink
        /// removes, so a later change can bring those rows back with their old rates.
        /// </summary>
        private sealed class NumberOfIntervalsProperty : DelegatedProperty<int>, IRestorableProperty
        {
            private readonly RateTable rateTable;

            public NumberOfIntervalsProperty(RateTable table) : base(null, null, null, null, null, null, null, null, null)
            {
                this.rateTable = table;
            }

            protected override int GetPropertyValue()
            {
                return this.rateTable.NumberOfIntervals;
            }

            protected override void SetPropertyValue(int value)
            {
                this.rateTable.NumberOfIntervals = value;
            }

            /// <summary>
            /// Before shrinking to a valid smaller count, the rows about to be dropped are saved
            /// and returned; growing or an invalid count returns null. When restoreData holds such
            /// an array, the rows newly added by the resize are swapped for the saved ones in
            /// order. For example, 24 to 20 returns rows 20 to 23, and setting 24 again with that
            /// array grows the table from 20 and puts those four objects back at 20 to 23.
            /// </summary>
            public object SetRestorableProperty(object value, object restoreData)
            {
                RateInterval[] removedIntervals = null;
                int newCount = (int) value;
                if ((newCount >= 1) && (this.rateTable.Count > newCount))
                {
                    removedIntervals = new RateInterval[this.rateTable.Count - newCount];
                    for (int i = newCount; i < this.rateTable.Count; i++)
                    {
                        removedIntervals[i - newCount] = this.rateTable[i];
                    }
                }
                int oldCount = this.rateTable.Count;
                this.rateTable.NumberOfIntervals = newCount;
                if (restoreData is RateInterval[])
                {
                    // The resize closed the list again, so adding and removing are reopened for
                    // the swap.
                    this.rateTable.AllowNew = true;
                    this.rateTable.AllowRemove = true;
                    try
                    {
                        for (int j = oldCount; j < this.rateTable.Count; j++)
                        {
                            this.rateTable.RemoveAt(j);
                            this.rateTable.Insert(j, ((RateInterval[]) restoreData)[j - oldCount]);
                        }
                    }
                    finally
                    {
                        this.rateTable.AllowNew = false;
                        this.rateTable.AllowRemove = false;
                    }
                }
                return removedIntervals;
            }
        }
    }
}
