/*
 * Holds a model event definition: a name, description, aliases and a public/private flag, kept in
 * an event collection that belongs to an element definition. Edits to Name, Description and the
 * flag go through NameChanged, which raises PropertyChanged and, when the owner's definition is a
 * Storage.ObjectDefinition, applies its Events change flag. Renames and alias edits also notify
 * the owning definition. The same object feeds the property grid through private delegated getters
 * and setters, the search view through key lookups, and XML. On load, CreateFromXml adds a
 * placeholder-named event to the collection and then lets LoadFromXml fill it in.
 */
namespace Recording {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using App.Collections;
    using App.Experiments;
    using Calendars;
    using ComponentExtensions;
    using Localization;
    using LogExpressions;
    using PeriodicStatistics;
    using Properties2;
    using PropertyGrid;
    using PropertyGrid2;
    using Schedules;
    using Xml;
    using Dorvetec;
    using GalteZa;
    using ElementDefinition = Hosting.ElementDefinition;

    internal class EventDefinition : IGridObject, IOwnedByBag, INotifyPropertyChanged, IItemDescriptor, IEventDefinition, ISearchableItem {
        private string name;
        /// <summary>
        /// Backing store for Description. It starts as an empty string rather than null, and
        /// SaveToXml omits it while it stays empty.
        /// </summary>
        private string consecuencesMade;
        /// <summary>
        /// GetIsPrivate returns this field and SetIsPrivate writes it, so the constructor argument
        /// of the same name sets the value that GetIsPrivate reports.
        /// </summary>
        private bool isPublic; // Default is false
        /// <summary>
        /// Null means no aliases. ParseAliases sets it back to null for blank input instead of
        /// storing an empty array.
        /// </summary>
        private string[] aliases;
        /// <summary>
        /// Position of this event's run space in ElementRunSpace.EventRunSpaces;
        /// EventDefinitionBinding.GetElementForRunSpace reads that array with this value.
        /// </summary>
        public int Index;
        public EventCollection Owner;


        public EventDefinition(string eventName, bool isPublic) {
            this.name = eventName;
            this.isPublic = isPublic;
            this.consecuencesMade = string.Empty;
        }

        public string Name {
            get { return this.name; }
            set {
                string oldName = this.name;
                this.name = value;
                // The change notice is raised before the owner is told, and the old name is kept
                // so that the owner can update anything keyed by it.
                NameChanged("Name");

                ElementDefinition ns = this.GetOwnerDefinition();
                if (ns != null)
                    ns.NotifyEventDefinitionRenamed(this, oldName);
            }
        }

        public string Description {
            get { return this.consecuencesMade; }
            set {
                this.consecuencesMade = value;
                NameChanged("Description");
            }
        }

        public bool GetIsPrivate() {
            return this.isPublic;
        }

        /// <summary>
        /// Every flag change goes through NameChanged, so the owning object definition is flagged
        /// for event changes even when the value is unchanged.
        /// </summary>
        public void SetIsPrivate(bool value) {
            this.isPublic = value;
            NameChanged("IsPrivate");
        }

       

        public EventDefinitionBinding CreateBinding(LogExpressions.ModelElement owner) {
            return new EventDefinitionBinding(this, owner);
        }

        /// <summary>
        /// Joins with ", ", which ParseAliases undoes by splitting on commas and trimming, so the
        /// text survives a save and reload.
        /// </summary>
        public string GetAliasesText() {
            if (this.aliases != null)
                return String.Join(", ", this.aliases);

            return null;
        }


        public void ParseAliases(string aliasString) {
            // Null, empty or whitespace-only input clears all aliases. Otherwise, for example, "A
            // , B" becomes ["A", "B"]. Empty pieces such as the middle of "A,,B" are kept as empty
            // strings.
            if (String.IsNullOrWhiteSpace(aliasString))
                this.aliases = null;
            else
                this.aliases = aliasString.Split(new char[] { ',' }).Select(z => z.Trim()).ToArray();

            // The owner is notified with the current name as both event and old name, so it can
            // refresh alias lookups without a rename having happened.
            ElementDefinition ns = this.GetOwnerDefinition();
            if (ns != null)
                ns.NotifyEventDefinitionRenamed(this, this.Name);
        }


        /// <summary>
        /// Each stored alias is compared to the argument with StringExtensions.IsSameIgnoreCaseAlt.
        /// The result is false when no aliases are set.
        /// </summary>
        public bool HasAlias(string alias) {
            if (this.aliases != null) {
                foreach (string aliasString in this.aliases) {
                    if (StringExtensions.IsSameIgnoreCaseAlt(aliasString, alias))
                        return true;
                }
            }
            return false;
        }

        
        private ElementDefinition GetOwnerDefinition() {
            if (Owner != null)
                return Owner.Definition;

            return null;
        }

        /// <summary>
        /// Shared by Name, Description and SetIsPrivate. Despite its name, it runs for every
        /// property change, not only renames.
        /// </summary>
        private void NameChanged(string propertyName) {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            if (this.Owner != null && this.Owner.Definition != null && this.Owner.Definition is Storage.ObjectDefinition) {
                ((Storage.ObjectDefinition)this.Owner.Definition).ApplyChanges(Storage.ObjectDefinition.ChangeFlags.Events);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region IObjectDefinition members
        public object Item {
            get { return this; }
        }

        public string Group {
            get { return ResourceStrings.EventClassNamePluralForm(); }
        }

        public int GroupImportance {
            get { return 0; }
        }
        public string DisplayName {
            get { return this.Name; }
        }

        public string ObjectType {
            get { return "Event"; }
        }

        public string Category {
            get { return null; }
        }

        public int IconIndex {
            get { return 8; }
        }

        public Image Icon {
            get { return null; }
        }

        public int StateIconIndex {
            get { return 0; }
        }

        public string Summary {
            get { return null; }
        }
        #endregion

        #region IRenameable members
        public void Rename(string newName) {
            this.Name = newName;
        }

        /// <summary>
        /// On any false return the validators are expected to fill errorMsg through the ref
        /// parameter.
        /// </summary>
        public bool CanRenameTo(string newName, ref string errorMsg) {
            if (!NameValidator.IsValidName(newName, ref errorMsg))
                return false;

            // A new name that matches the current one under IsSameIgnoreCaseAlt skips the
            // uniqueness checks, so changing only letter case passes once NameValidator accepts
            // it.
            if (!StringExtensions.IsSameIgnoreCaseAlt(newName, this.Name)) {
                if (GetOwnerDefinition() != null && !GetOwnerDefinition().IsValidIdentifier(newName, ref errorMsg))
                    return false;

                // This second check runs only when the owner's definition is a
                // Storage.ObjectDefinition and applies that type's own IsValidIdentifier.
                Storage.ObjectDefinition model = null;
                if (this.Owner != null) {
                    model = this.Owner.Definition as Storage.ObjectDefinition;
                }

                if ((model != null) && (model.IsValidIdentifier(newName, ref errorMsg) == false)) {
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region IGridObject members
        public string GetGridObjectClassName() {
            return ResourceStrings.EventClassName();
        }

        public string GetGridObjectDescription() {
            return ResourceStrings.EventClassDescription();
        }

        public string GetGridObjectInstanceName() {
            return this.Name;
        }

        public TreeItemList GetGridPropertyItemList(TreeItemList list, Bindings.ObjectDefinition context) {
            // Both group items are added to the list before the property items that name a group
            // as their parent.
            TreeItem namingGroup = TreeItem.Create(ResourceStrings.NamingCategoryName(), null, null, null, true);
            TreeItem descriptiveGroup = TreeItem.Create(ResourceStrings.DescriptiveCategoryName(), null, null, null, true);

            // Add the groups first
            list.Add(namingGroup);
            list.Add(descriptiveGroup);

            // The Name item routes edits through SetName, and therefore the Name setter and its
            // owner notice, and validates them with CanRenameTo.
            list.Add(new TreeItem(ResourceStrings.EventPropertyNameName(), namingGroup, this.Name, null, Dorvetec.PropertyGridFeel.none, ResourceStrings.EventPropertyDescriptionName(),
                new DelegatedProperty<string>(GetName, SetName, CanRenameTo, null, null, null, null, null, null)));
            list.Add(new TreeItem(ResourceStrings.EventPropertyNameDescription(), namingGroup, this.Description, string.Empty, Dorvetec.PropertyGridFeel.multilineedit, ResourceStrings.EventPropertyDescriptionDescription(),
                new DelegatedProperty<string>(GetDescription, SetDescription, null, null, null, null, null, null, null)));
            // The grid shows the inverse of GetIsPrivate with a default of true, and GetIsPublic
            // and SetIsPublic invert the value in both directions.
            list.Add(new TreeItem(ResourceStrings.EventPropertyNamePublic(), namingGroup, !GetIsPrivate(), true, Dorvetec.PropertyGridFeel.none, ResourceStrings.EventPropertyDescriptionPublic(),
                new DelegatedProperty<bool>(GetIsPublic, SetIsPublic, () => new string[] { "True", "False" })));

            return list;
        }
        #endregion

        #region IGridOwned members
        public bool IsOwnedBy(Bindings.ObjectDefinition owner) {
            ElementDefinition nsOwner = owner as ElementDefinition;
            // True only when owner is an ElementDefinition whose event collection is the very same
            // instance as Owner.
            return (nsOwner != null && (this.Owner) == nsOwner.GetEvents());
        }
        #endregion

        #region IXmlPersistable members
        string GalteZa.IEventDefinition.Description {
            get { return this.Description; }
            set { this.Description = value; }
        }


        /// <summary>
        /// Persist this event to the given XML writer.
        /// </summary>
        /// <param name="writer"></param>
        public void SaveToXml(XmlWriter writer) {
            writer.WriteStartElement("Event");

            XmlFormatter.WriteAttribute(writer, "Name", this.Name);
            // Each optional attribute is written only when it differs from what loading would
            // leave in place, which keeps files short.
            if (this.GetAliasesText() != null)
                XmlFormatter.WriteAttributeIfNotEmpty(writer, "Aliases", this.GetAliasesText());
            if (!String.IsNullOrEmpty(this.Description))
                XmlFormatter.WriteAttribute(writer, "Description", this.Description);
            // A true GetIsPrivate is written as Public="False", which LoadFromXml reads back
            // through SetIsPrivate(!value).
            if (this.GetIsPrivate())
                XmlFormatter.WriteAttribute(writer, "Public", "False");

            writer.WriteEndElement();
        }


        /// <summary>
        /// Read properties from the current element.  This is much like ReadXml() except we are given
        /// the reference to the XmlReader to use because this object doesn't control that.
        /// </summary>
        /// <param name="reader">Reader stream to use.</param>
        /// <param name="context">The deserialize context.</param>
        public void LoadFromXml(XmlReader reader, XmlReadContext context) {
            XmlFormatter.ReadSimpleElement(reader, "Event", delegate (XmlReader eventReader) {
                // Read the event name from the file, but only set it after the containing event
                // has been added to the collection, which will guarantee that it's unique.
                // The only exception is ImportFile which can import multiple events with the same name, and tolerate renaming
                string eventName = eventReader.GetAttribute("Name");
                // A missing Name attribute, or one equal to the current name ignoring case, leaves
                // the name alone, so an unchanged name raises no rename notice.
                if (!String.IsNullOrEmpty(eventName) && !StringExtensions.IsSameIgnoreCaseAlt(eventName, this.Name)) {
                    // In import mode with an owner, the owner's GetUniqueName picks the name, so a
                    // clash yields a different name instead of a duplicate.
                    if (context.GetImportMode() == XmlReadContext.ImportMode.Import && this.GetOwnerDefinition() != null)
                        this.Name = this.GetOwnerDefinition().GetUniqueName(eventName, false);
                    else
                        this.Name = eventName;
                }

                XmlFormatter.ReadBoolAttribute(reader, "Aliases", delegate (String aliasString) {
                    this.ParseAliases(aliasString);
                });

                string eventDescription = eventReader.GetAttribute("Description");
                // An empty or missing Description leaves the current value, which is an empty
                // string for events made by CreateFromXml.
                if (!String.IsNullOrEmpty(eventDescription))
                    this.Description = eventDescription;

                // An absent Public attribute leaves the flag unchanged. Public="False" sets
                // GetIsPrivate to true.
                XmlFormatter.ReadBoolAttribute(eventReader, "Public", delegate (Boolean value) {
                    this.SetIsPrivate(!value);
                });
            }, null);
        }

        /// <summary>
        /// Read properties from the current element.  This is much like ReadXml() except we are given
        /// the reference to the XmlReader to use because this object doesn't control that.
        /// </summary>
        /// <param name="reader">Reader stream to use.</param>
        /// <param name="context">The deserialize context.</param>
        /// <param name="ns">The namespace for the event. </param>
        public static EventDefinition CreateFromXml(XmlReader reader, XmlReadContext context, ElementDefinition ns) {
            EventDefinition evt = null;
            // Returns null, adding nothing to ns, when the reader is not positioned on an Event
            // element.
            if (reader.Name == "Event") {
                // The placeholder name is replaced by LoadFromXml whenever the file supplies a
                // Name that differs from it under IsSameIgnoreCaseAlt.
                evt = new EventDefinition("__TEMP_EVENT___", false);
                ns.GetEvents().AddEvent(evt);
                evt.LoadFromXml(reader, context);

            }
            return evt;
        }
        #endregion IXmlPersistable members

        public string ProjectItemName() {
            // Returns the project name when the owner is a Storage.ObjectDefinition with a
            // coordinator and a project. Otherwise it returns the owner definition's own name, and
            // null when there is no owner.
            if (GetOwnerDefinition() != null) {
                Storage.ObjectDefinition model = GetOwnerDefinition() as Storage.ObjectDefinition;
                if (model != null && model.Coordinator?.Project != null) {
                    return model.Coordinator.Project.Name;
                }
                else {
                    return GetOwnerDefinition().Name;
                }
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Get Item Name
        /// </summary>
        /// <returns></returns>
        public string ItemName() {
            return this.Name;
        }

        /// <summary>
        /// Get Item Type Name
        /// </summary>
        /// <returns></returns>
        public string ItemTypeName() {
            return GetGridObjectClassName();
        }

        /// <summary>
        /// Get Name for searching process property
        /// </summary>
        /// <param name="propertyKey"></param>
        /// <returns></returns>

        public string GetNameForKey(object propertyKey) {
            // Keys are compared by reference, because the parameter is typed object. Only the two
            // SearchResultSet keys are recognized, and any other key gives null.
            if (propertyKey == SearchResultSet.NameKey)
                return "Name";
            else if (propertyKey == SearchResultSet.DescriptionKey)
                return "Description";
            else
                return null;
        }

        /// Get Display Name For Search Key

        public string GetDisplayNameForKey(object propertyKey) {
            if (propertyKey == SearchResultSet.NameKey)
                return "Name";
            else if (propertyKey == SearchResultSet.DescriptionKey)
                return "Description";
            else
                return null;
        }

        /// <summary>
        /// Get Searchable Value
        /// </summary>
        /// <param name="propertyKey"></param>
        /// <returns></returns>
        public string SearchableValueFor(object propertyKey) {
            // Returns the live values, so a search reads the current Name and Description at the
            // time of the call.
            if (propertyKey == SearchResultSet.NameKey)
                return this.Name;
            else if (propertyKey == SearchResultSet.DescriptionKey)
                return this.Description;
            else
                return null;
        }

        /// <summary>
        /// Submit To Search
        /// </summary>
        /// <param name="view"></param>
        /// <param name="options"></param>
        public void SubmitToSearch(ISearchItemReceiver view, ModelSession options) {
            view.SetSearchItem(this, SearchResultSet.NameKey, options);
            // Name is always offered to the search view, but Description only when this event
            // belongs to the session's current object definition, as decided by IsOwnedBy.
            if (this.IsOwnedBy(options.GetObjectDefinition()))
                view.SetSearchItem(this, SearchResultSet.DescriptionKey, options);
        }

        private string GetName() {
            return this.Name;
        }

        private void SetName(string value) {
            this.Name = value;
        }

        private string GetDescription() {
            return this.Description;
        }

        private void SetDescription(string value) {
            this.Description = value;
        }

        /// <summary>
        /// Inverts the stored flag so that the grid edits a Public value while the object stores
        /// GetIsPrivate.
        /// </summary>
        private bool GetIsPublic() {
            return !this.GetIsPrivate();
        }

        private void SetIsPublic(bool value) {
            this.SetIsPrivate(!value);
        }
    }
}
