using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using GalteZa;
using Schedules;
using Localization;
using PropertyGrid;
using PropertyGrid2;
using Properties2;
using Xml;
using ComponentExtensions;
using Expressions2;

namespace Calendars
{
    /// <summary>
    /// Contains properties and methods related to lookup tables and their entries.
    /// </summary>
    internal class LookupTable : BindingList<LookupPoint>, IFunctionTable, IFunctionTableEntries, IDorvetecCollection<IFunctionTableEntry>, IEnumerable<IFunctionTableEntry>, System.Collections.IEnumerable, ITypedList, Dorvetec.IItemDescriptor, Dorvetec.IHasListData, IGridObject, INotifyPropertyChanged, IOwnedByBag, ISearchableItem
    {
        private const string XmlElementName = "UserFunction";

        private Storage.ObjectDefinition ownerDefinition;
        private string tableName;
        private string tableDescription;
        /// <summary>
        /// Holds the same points as the list, ordered by X, for Interpolate. It must be kept in
        /// step by OnListChanged.
        /// </summary>
        private List<LookupPoint> sortedPoints = new List<LookupPoint>();

        /// <summary>
        /// Constructor for lookup tables. 
        /// </summary>
        /// <param name="model">The owning definition.</param>
        public LookupTable(Storage.ObjectDefinition model)
        {
            ownerDefinition = model;

            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;

            // The starting name is made unique within the owner, so the Name setter's duplicate
            // check does not block the first rename.
            tableName = ownerDefinition.GetUniqueName("LookupTable");
        }

        #region Properties

        /// <summary>
        /// Gets the definition that owns this lookup table.
        /// </summary>
        /// <value> The owning definition. </value>
        public Storage.ObjectDefinition GetOwner()
        {
            return ownerDefinition;
        }

        /// <summary>
        /// Sets the definition that owns this lookup table.
        /// </summary>
        /// <param name="model">The owning definition.</param>
        public void SetOwner(Storage.ObjectDefinition model)
        {
            ownerDefinition = model;
        }

        /// <summary>
        /// Gets or sets the name of the lookup table. Empty names and names already in use are ignored.
        /// </summary>
        /// <value>The name of the lookup table.</value>
        public string Name
        {
            get { return tableName; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;

                // A name already found in the owner's collection is ignored without any error, so
                // a caller cannot tell that the rename failed.
                if (ownerDefinition.getObjectCollection().FindByName(value) != null)
                    return;

                string previousName = tableName;
                tableName = value;
                RaisePropertyChanged("Name");
                // Called after the field changes, with the old name, so the owner can re-key the
                // table under the new name.
                ownerDefinition.AddQueueItem(this, previousName);
            }
        }

        /// <summary>
        /// Gets or sets the description of the lookup table.
        /// </summary>
        /// <value>The description of the lookup table.</value>
        public string Description
        {
            get { return tableDescription; }
            set
            {
                tableDescription = value;
                RaisePropertyChanged("Description");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Raises the <see cref="E:ListChanged" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.ComponentModel.ListChangedEventArgs" /> that contains the event data.</param>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            // Points with equal X compare as equal, and List.Sort is not stable, so their relative
            // order after sorting is not fixed.
            Comparison<LookupPoint> comparison = (first, second) => first.X.CompareTo(second.X);
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    // An add only appends and re-sorts. A delete rebuilds the list because the
                    // removed item is no longer available from the event.
                    sortedPoints.Add(this[e.NewIndex]);
                    sortedPoints.Sort(comparison);
                    break;
                case ListChangedType.ItemDeleted:
                    sortedPoints = new List<LookupPoint>(this);
                    sortedPoints.Sort(comparison);
                    break;
                // Editing X on an existing point or replacing a point rebuilds and re-sorts. This
                // relies on the point raising PropertyChanged so that BindingList reports ItemChanged.
                case ListChangedType.ItemChanged:
                    sortedPoints = new List<LookupPoint>(this);
                    sortedPoints.Sort(comparison);
                    break;
                case ListChangedType.Reset:
                    sortedPoints = new List<LookupPoint>(this);
                    sortedPoints.Sort(comparison);
                    break;
                default:
                    break;
            }

            // The sorted copy is updated before listeners run, so handlers that call Interpolate
            // see current data.
            base.OnListChanged(e);

            if (ownerDefinition != null)
                ownerDefinition.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.Validation);
        }

        /// <summary>
        /// Calculates the value of Y given an argument of X.
        /// </summary>
        /// <param name="argument">The argument</param>
        /// <returns>Value of Y interpolated between table entries.</returns>
        public double Interpolate(double argument)
        {
            // nextY starts at 0. A single-point table returns its one Y through the first clamp
            // for any argument at or below its one X, and through the final return otherwise.
            double nextX, nextY=0;

            if (Count==0)
                return 0;

            // Values before and after current position
            // being calculated... initialize to
            // first entry.
            double previousX = sortedPoints[0].X;
            double previousY = sortedPoints[0].Fx;

            if (argument <= previousX)
                return previousY;

            int index;
            for (index = 1; index < Count; index++)
            {
                nextX = sortedPoints[index].X;
                nextY = sortedPoints[index].Fx;

                if (argument == nextX)
                    return nextY;

                if (argument < nextX)
                {
                    double span = nextX - previousX;
                    // With duplicate X values the span is zero, and the earlier Y is returned to
                    // avoid dividing by zero.
                    return span > 0 ? previousY + ((nextY - previousY) * (argument - previousX)) / (span) : previousY;
                }

                previousX = nextX;
                previousY = nextY;
            }

            // Use the last entry
            return previousY;
        }

        #endregion


        #region IBindingList Members

        /// <inheritdoc/>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return TypeDescriptor.GetProperties(typeof(LookupPoint));
        }

        /// <inheritdoc/>
        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return "FunctionEntries";
        }
        #endregion

        #region IItemDescriptor Members

        /// <inheritdoc/>
        public object Item
            => this;
        /// <inheritdoc/>
        public string Group
            => "Lookup Tables";
        /// <inheritdoc/>
        public int GroupImportance
            => 0;
        /// <inheritdoc/>
        public string DisplayName
            => Name;
        /// <inheritdoc/>
        public string ObjectType
            => ResourceStrings.LookupTableName();
        /// <inheritdoc/>
        public string Category
            => null;
        /// <inheritdoc/>
        public int IconIndex
            => 0;
        /// <inheritdoc/>
        public System.Drawing.Image Icon
            => null;
        /// <inheritdoc/>
        public int StateIconIndex
            => 0;

        /// <inheritdoc/>
        public string Summary
            => null;

        /// <inheritdoc/>
        public void Rename(string newName)
        {
            Name = newName;
        }

        /// <inheritdoc/>
        public bool CanRenameTo(string newName, ref string failureReason)
        {
            // First check if it is a valid identifier
            if (!NameValidator.IsValidName(newName, ref failureReason))
                return false;

            // Renaming to the same name in a different case skips the owner conflict check,
            // because the table itself would otherwise count as the conflict.
            if (!StringExtensions.IsSameIgnoreCaseAlt(newName, Name))
                //Second, check if this name conflicts with something else in the owner
                if (!ownerDefinition.IsValidIdentifier(newName, ref failureReason))
                    return false;

            //Otherwise, return true to indicate it can rename to this new name.
            return true;
        }

        /// <inheritdoc/>
        public IBindingList ListData
            => this;


        /// <summary>
        /// Gets whether the list of data is read-only. Always false.
        /// </summary>
        public bool IsReadOnly
            => false;
        #endregion

        #region IHasGridData
        /// <inheritdoc/>
        public string GetGridObjectClassName()
            => ResourceStrings.LookupTableName();

        /// <inheritdoc/>
        public string GetGridObjectDescription()
            => ResourceStrings.LookupTableDesc();

        /// <inheritdoc/>
        public string GetGridObjectInstanceName()
        {
            return Name;
        }

        /// <inheritdoc/>
        public TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition owner)
        {
            TreeItem categoryItem = items.FindOrAdd(ResourceStrings.CategoryName_General);

            items.Add(new TreeItem(ResourceStrings.InstanceNamePropertyName(), categoryItem, Name, null,
                Dorvetec.PropertyGridFeel.none, ResourceStrings.InstanceNamePropertyDescription(),
                new DelegatedProperty<string>(() => Name, value => Name = value, CanRenameTo)));
            items.Add(new TreeItem(ResourceStrings.InstanceDescriptionPropertyName(), categoryItem, Description, string.Empty,
                Dorvetec.PropertyGridFeel.multilineedit, ResourceStrings.InstanceDescriptionPropertyDescription(),
                new DelegatedProperty<string>(() => Description, value => Description = value)));

            return items;
        }

        /// <summary>
        ///Handles property changed event notification
        /// </summary>
        /// <param name='propertyName'>Name of the changed property.</param>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            if (ownerDefinition != null)
                ownerDefinition.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.Validation);
        }

        /// <summary>
        ///Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc/>
        public bool IsOwnedBy(Bindings.ObjectDefinition owner)
        {
            return ReferenceEquals(ownerDefinition, owner);
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Writes the lookup table to the specified XML writer
        /// </summary>
        /// <param name="writer">The writer being used to serialize the lookup table.</param>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(XmlElementName);

            XmlFormatter.WriteAttribute(writer, "Name", Name);
            if (!String.IsNullOrEmpty(Description))
            {
                XmlFormatter.WriteAttribute(writer, "Description", Description);
            }

            foreach (LookupPoint entry in this)
            {
                writer.WriteStartElement("Entry");
                // Invariant culture keeps the decimal separator fixed, so files read back the same
                // on any machine locale.
                XmlFormatter.WriteAttribute(writer, "Argument", entry.X.ToString(CultureInfo.InvariantCulture));
                XmlFormatter.WriteAttribute(writer, "Value", entry.Fx.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the lookup table from an XML reader
        /// </summary>
        /// <param name="reader">The XmlReader stream from which the lookup table is read.</param>
        /// <param name="context">The context in which the lookup table is read.</param>
        public bool ReadXml(System.Xml.XmlReader reader, XmlReadContext context)
        {
            return XmlFormatter.ReadSimpleElement(reader, XmlElementName, 
                elementReader =>
                {
                    string name = elementReader.GetAttribute("Name");
                    // A name that matches the current one, ignoring case, leaves the name as it
                    // is. In that import mode the name is made unique first, because the Name
                    // setter would otherwise drop a name that is already taken.
                    if (!string.IsNullOrEmpty(name) && !StringExtensions.IsSameIgnoreCaseAlt(name, Name))
                    {
                        if (GetOwner() != null && context.GetImportMode() == XmlReadContext.ImportMode.Paste)
                            Name = GetOwner().GetUniqueName(name, false);
                        else
                            Name = name;
                    }
                    
                    string description = elementReader.GetAttribute("Description");
                    if (!string.IsNullOrEmpty(description))
                    {
                        Description = description;
                    }
                },
                elementReader => XmlFormatter.ReadSimpleElement(elementReader, "Entry",
                              entryReader =>
                              {
                                  string xArgumentAttribute = entryReader.GetAttribute("Argument");
                                  string fxAttribute = entryReader.GetAttribute("Value");
                                  // Entries with a missing or unparsable argument or value are
                                  // skipped without an error rather than stopping the read.
                                  if (!string.IsNullOrEmpty(xArgumentAttribute) && !string.IsNullOrEmpty(fxAttribute))
                                  {
                                      if (double.TryParse(xArgumentAttribute, NumberStyles.Any, CultureInfo.InvariantCulture, out double xArg) &&
                                          double.TryParse(fxAttribute, NumberStyles.Any, CultureInfo.InvariantCulture, out double fx))
                                      {
                                          // Each Add raises ItemAdded, so a table of n entries
                                          // re-sorts n times while it loads.
                                          Add(new LookupPoint { X = xArg, Fx = fx });
                                      }
                                  }
                              }, null));
        }

        /// <summary>
        /// Reads a lookup table from a stream.
        /// </summary>
        /// <param name="reader">The XmlReader stream from which the lookup table is read.</param>
        /// <param name="context">The context in which the lookup table is read.</param>
        /// <param name="model">The definition this lookup table is being read into.</param>
        /// <returns>A lookup table with the values specified in the serialized stream.  Returns null if the Xml element passed in is not a lookup table element.</returns>
        public static LookupTable ReadLookupTable(System.Xml.XmlReader reader, XmlReadContext context, Storage.ObjectDefinition model)
        {
            if (reader.Name == XmlElementName)
            {
                // AddNew registers the table with the model before it is read, so its name
                // uniqueness is checked against the other tables.
                LookupTable table = model.getObjectCollection().AddNew();
                table.ReadXml(reader, context);
                return table;
            }

            return null;
        }

        #endregion

        #region IFunctionTable Members

        /// <inheritdoc/>
        public IFunctionTableEntries Entries
            => this;

        IFunctionTableEntry IDorvetecCollection<IFunctionTableEntry>.this[int index]
            => Items[index];

        IEnumerator<IFunctionTableEntry> IEnumerable<IFunctionTableEntry>.GetEnumerator()
        {
            return new CastingEnumerator<LookupPoint, IFunctionTableEntry>(Items);
        }
        #endregion

        #region Search

        /// <inheritdoc/>
        public string ProjectItemName()
        {
            return ownerDefinition.Coordinator.Name;
        }

        /// <inheritdoc/>
        public string ItemName()
        {
            return Name;
        }

        /// <inheritdoc/>
        public string ItemTypeName()
        {
            return GetGridObjectClassName();
        }

        /// <inheritdoc/>
        public string GetNameForKey(object key)
        {
            if (key == SearchResultSet.NameKey)
                return "Name";
            if (key == SearchResultSet.DescriptionKey)
                return "Description";
            return null;
        }

        /// <inheritdoc/>
        public string GetDisplayNameForKey(object key)
        {
            if (key == SearchResultSet.NameKey)
                return "Name";
            if (key == SearchResultSet.DescriptionKey)
                return "Description";
            return null;
        }

        /// <inheritdoc/>
        public string SearchableValueFor(object key)
        {
            if (key == SearchResultSet.NameKey)
                return Name;
            if (key == SearchResultSet.DescriptionKey)
                return Description;
            return null;
        }

        /// <inheritdoc/>
        public void SubmitToSearch(ISearchItemReceiver receiver, App.Experiments.ModelSession session)
        {
            receiver.SetSearchItem(this, SearchResultSet.NameKey, session);
            // The description is offered to search only when the table belongs to the session's
            // definition; the name is always offered.
            if (IsOwnedBy(session.GetObjectDefinition()))
                receiver.SetSearchItem(this, SearchResultSet.DescriptionKey, session);
        }

        #endregion

        private class PointEqualityComparer : IEqualityComparer<LookupPoint>
        {
            public bool Equals(LookupPoint x, LookupPoint y)
            {
                return x.X == y.X && x.Fx == y.Fx;
            }

            public int GetHashCode(LookupPoint obj)
            {
                return obj.X.GetHashCode() ^ obj.Fx.GetHashCode();
            }
        }
    }
}
