namespace Bindings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using AllocationModel;
    using Dorvetec;
    using Dorvetec.Containers;
    using Expressions2;
    using ModelElements;
    using Properties2;
    using Xml;

    /// <summary>
    /// Ordered group of property definitions owned by an object definition, or by a repeating
    /// property whose rows it describes, together with the display categories of its properties.
    /// </summary>
    internal class ContextFlags : GalteZa.IPropertyDefinitions, GalteZa.ITableColumns
    {
        private readonly List<PropertyDefinition> definitions = new List<PropertyDefinition>();
        private readonly List<PropertyGroup> categories = new List<PropertyGroup>();
        private readonly Dictionary<PropertyDefinition, PropertyBagNode> nodes = new Dictionary<PropertyDefinition, PropertyBagNode>();
        private ContextFlags parentGroup;
        private readonly RepeatingPropertyDefinition parentProperty;
        private ObjectDefinition owner;

        public ContextFlags(ObjectDefinition owner, RepeatingPropertyDefinition parentProperty)
        {
            this.owner = owner;
            this.parentProperty = parentProperty;
        }

        #region Owner
        /// <summary>
        /// The definition that declared this group; changes are applied there.
        /// </summary>
        public ObjectDefinition Owner => owner;

        public void SetOwner(ObjectDefinition value) => owner = value;

        /// <summary>
        /// The group of the definition this one derives from; settings not made here are taken
        /// from it.
        /// </summary>
        public ContextFlags ParentGroup => parentGroup;

        public void SetParentGroup(ContextFlags value)
        {
            for (var group = value; group != null; group = group.parentGroup)
            {
                if (group == this)
                    throw new ArgumentException("A group can't derive from itself.", nameof(value));
            }
            parentGroup = value;
        }

        /// <summary>
        /// The repeating property whose rows this group describes; null for an object's root group.
        /// </summary>
        public RepeatingPropertyDefinition ParentProperty => parentProperty;

        public PropertyGroupClass GroupKey => parentProperty == null ? PropertyGroupClass.Main : PropertyGroupClass.DataSet;

        /// <summary>
        /// Whether a change of this group reaches the definitions derived from its owner.
        /// </summary>
        public bool ReachesDependentModels() => owner is Hosting.ElementDefinition;

        /// <summary>
        /// Closes a change of the group: the views of the group are told once the owner and its
        /// children have been updated.
        /// </summary>
        public void NotifyChanged()
        {
            if (updateDepth > 0)
            {
                changedWhileUpdating = true;
                return;
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// An instance built from this group went away (an object of the owner was removed from
        /// its model, or a row of a repeat group is being removed): the views of the group are
        /// told, as for a change of the group (held back while an update scope is open).
        /// </summary>
        public void NotifyInstanceRemoved()
        {
            NotifyChanged();
        }

        private int updateDepth;
        private bool changedWhileUpdating;

        /// <summary>
        /// Holds back <see cref="Changed"/> until the returned scope is disposed (scopes nest);
        /// it is then raised once if anything changed meanwhile.
        /// </summary>
        public IDisposable BeginUpdate()
        {
            updateDepth++;
            return new UpdateScope(this);
        }

        private void EndUpdate()
        {
            if (updateDepth == 0)
                return;
            updateDepth--;
            if (updateDepth == 0 && changedWhileUpdating)
            {
                changedWhileUpdating = false;
                NotifyChanged();
            }
        }

        private sealed class UpdateScope : IDisposable
        {
            private ContextFlags group;

            public UpdateScope(ContextFlags group)
            {
                this.group = group;
            }

            public void Dispose()
            {
                // A second Dispose does nothing.
                group?.EndUpdate();
                group = null;
            }
        }

        public event EventHandler Changed;
        #endregion

        #region Definitions
        public int Count => definitions.Count;

        public PropertyDefinition this[int index] => definitions[index];

        /// <summary>
        /// Walks the definitions in order; callers use it in foreach, as a List enumerator, or as
        /// a disposable cursor.
        /// </summary>
        public DefinitionCursor GetDefinitionCursor() => new DefinitionCursor(definitions);

        public List<PropertyDefinition> GetPropertyList() => definitions;

        public IEnumerable<PropertyDefinition> GetProperties() => definitions;

        public List<PropertyDefinition>.Enumerator GetDefinitionEnumerator() => definitions.GetEnumerator();

        public void ForEachDefinition(Action<PropertyDefinition> action)
        {
            foreach (var definition in definitions.ToArray())
                action(definition);
        }

        public int IndexOf(PropertyDefinition definition) => definitions.IndexOf(definition);

        public void Add(PropertyDefinition definition) => Insert(definitions.Count, definition);

        /// <summary>
        /// Inserts the definition, renumbers the ones after it and tells the owner.
        /// </summary>
        public void Insert(int index, PropertyDefinition definition)
        {
            definitions.Insert(index, definition);
            Renumber(index);
            if (owner != null)
                owner.NotifyPropertyInserted(this, definition, index, null);
            // Model definitions end the change themselves; for any other owner it ends here.
            if (!(owner is Storage.ObjectDefinition))
                NotifyChanged();
            ListChanged?.Invoke(this, new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemAdded, index));
        }

        public void RemoveAt(int index)
        {
            var definition = definitions[index];
            definitions.RemoveAt(index);
            Renumber(index);
            definition.SetGroup(null, -1);
            if (owner != null)
                owner.NotifyPropertyRemoved(this, definition, index, null);
            // Model definitions end the change themselves; for any other owner it ends here.
            if (!(owner is Storage.ObjectDefinition))
                NotifyChanged();
            ListChanged?.Invoke(this, new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemDeleted, index));
        }

        /// <summary>Removes every definition, last first, each with the usual notifications.</summary>
        public void Clear()
        {
            using (BeginUpdate())
            {
                for (int i = definitions.Count - 1; i >= 0; i--)
                    RemoveAt(i);
            }
        }

        public bool Remove(PropertyDefinition definition)
        {
            var index = definitions.IndexOf(definition);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        /// <summary>
        /// Puts a new definition in the place of the one at index; values is the map of rows to
        /// the values they held, or null.
        /// </summary>
        public void Replace(int index, PropertyDefinition definition, Dictionary<TableRow, PropertyGrid.IStringValueSource> values)
        {
            var old = definitions[index];
            definitions[index] = definition;
            definition.SetGroup(this, index);
            old.SetGroup(null, -1);
            if (owner != null)
                owner.NotifyPropertyReplaced(this, index, old, definition, new PropertyDefinition.PropertyChangeKind(values));
            // Model definitions end the change themselves; for any other owner it ends here.
            if (!(owner is Storage.ObjectDefinition))
                NotifyChanged();
        }

        public void Move(int fromIndex, int toIndex)
        {
            var definition = definitions[fromIndex];
            definitions.RemoveAt(fromIndex);
            definitions.Insert(toIndex, definition);
            Renumber(Math.Min(fromIndex, toIndex));
            owner?.NotifyPropertyMoved(this, fromIndex, toIndex);
            ListChanged?.Invoke(this, new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemMoved, toIndex, fromIndex));
        }

        // A definition that another group owns (a model's property listed in its experiment)
        // keeps its own group and position.
        private void Renumber(int from)
        {
            for (int i = from; i < definitions.Count; i++)
                if (definitions[i].Group == null || definitions[i].Group == this)
                    definitions[i].SetGroup(this, i);
        }

        /// <summary>
        /// Finds a definition by name, ignoring case; Flag1 also looks in the groups of repeating
        /// properties.
        /// </summary>
        public PropertyDefinition FindProperty(string name, FactoryFlag flag)
        {
            return FindMatchingProperty(definition => string.Equals(definition.Name, name, StringComparison.OrdinalIgnoreCase), flag);
        }

        public PropertyDefinition FindMatchingProperty(Predicate<PropertyDefinition> match, FactoryFlag flag)
        {
            foreach (var definition in definitions)
            {
                if (match(definition))
                    return definition;
            }
            if (flag == FactoryFlag.Flag1)
            {
                foreach (var repeating in definitions.OfType<RepeatingPropertyDefinition>())
                {
                    var found = repeating.Definitions.FindMatchingProperty(match, flag);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        public IEnumerable<PropertyDefinition> FindPropertiesNamed(string name)
        {
            foreach (var definition in definitions)
            {
                if (string.Equals(definition.Name, name, StringComparison.OrdinalIgnoreCase))
                    yield return definition;
                if (definition is RepeatingPropertyDefinition repeating)
                {
                    foreach (var inner in repeating.Definitions.FindPropertiesNamed(name))
                        yield return inner;
                }
            }
        }

        public IAutoCompleteProvider FindAutoCompleteObject(string name, FactoryFlag flag) => FindProperty(name, flag);

        /// <summary>
        /// The named definition when it is of type T, otherwise null.
        /// </summary>
        public T FindPropertyOfType<T>(string name) where T : PropertyDefinition => FindProperty(name, FactoryFlag.Flag0) as T;

        /// <summary>
        /// The choices a grid offers for the named property: the names its value provider lists
        /// for the model given as <paramref name="item"/> (the group's owner when that is no
        /// model), or null when it offers none.
        /// </summary>
        public System.Collections.IList GetValuesFor(string propertyName, object item)
        {
            var definition = FindProperty(propertyName, FactoryFlag.Flag0);
            var values = definition?.ValueProvider?.GetValuesUnder(item as Storage.ObjectDefinition ?? owner as Storage.ObjectDefinition);
            return values;
        }

        /// <summary>
        /// Puts a definition back at index together with the values rows held for it (undo of a
        /// removal).
        /// </summary>
        public void InsertWithValues(int index, PropertyDefinition definition, Dictionary<TableRow, PropertyGrid.IStringValueSource> values)
        {
            definitions.Insert(index, definition);
            Renumber(index);
            if (owner != null)
                owner.NotifyPropertyInserted(this, definition, index, values);
            if (!(owner is Storage.ObjectDefinition))
                NotifyChanged();
            ListChanged?.Invoke(this, new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemAdded, index));
        }

        /// <summary>
        /// Removes the definition at index; values receives what the rows held, for undo.
        /// </summary>
        public void RemoveWithValues(int index, Dictionary<TableRow, PropertyGrid.IStringValueSource> values, bool notifyDefinition)
        {
            var definition = definitions[index];
            definitions.RemoveAt(index);
            Renumber(index);
            definition.SetGroup(null, -1);
            if (owner != null)
                owner.NotifyPropertyRemoved(this, definition, index, values);
            if (!(owner is Storage.ObjectDefinition))
                NotifyChanged();
            if (notifyDefinition)
                definition.NotifyPropertyRemoved();
            ListChanged?.Invoke(this, new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemDeleted, index));
        }

        /// <summary>
        /// Raised when definitions are added, removed or moved.
        /// </summary>
        public event System.ComponentModel.ListChangedEventHandler ListChanged;

        /// <summary>
        /// Puts every instance of the owner back to the property's default value.
        /// </summary>
        public void ResetValues(PropertyDefinition property)
        {
            if (owner == null || property == null)
                return;
            foreach (var instance in owner.GetInstances())
            {
                var value = instance.propertyGroup?.Find(candidate => candidate.GetDefinition() == property, FactoryFlag.Flag1);
                if (value != null)
                    value.StringValue = property.DefaultString;
            }
        }

        /// <summary>
        /// An element reference property changed the kind of element it refers to: the owner
        /// recompiles what depends on it. Returns the old and new kinds, so an undo can swap back.
        /// </summary>
        public object NotifyReferenceTypeChanged(PropertyDefinition property, object oldType, object newType, object restoreState)
        {
            owner?.NotifyPropertyCompileOptionsChanged(this, property);
            return Tuple.Create(oldType, newType, restoreState);
        }

        public void OnDefaultUnitSubTypeChanged(NumericProperty property, ContextFlags group, int oldSubType, int newSubType)
        {
            owner?.NotifyNumericPropertyDefaultUnitSubTypeChanged(property, group, newSubType, oldSubType);
        }

        /// <summary>
        /// A setting of <paramref name="property"/> that its values depend on changed (the
        /// object type it refers to, for example): the owner recompiles what depends on the
        /// property and the views of the group are told.
        /// </summary>
        public void RaiseDefinitionChanged(ContextFlags group, PropertyDefinition property)
        {
            owner?.NotifyPropertyCompileOptionsChanged(group ?? this, property);
            RaiseItemChanged(property);
        }

        /// <summary>
        /// A setting of <paramref name="property"/> shown in the grid changed; its row is
        /// refreshed.
        /// </summary>
        public void RaiseValueChanged(ContextFlags group, PropertyDefinition property)
        {
            RaiseItemChanged(property);
        }

        /// <summary>
        /// The rows <paramref name="property"/> shows changed (a setting hides or shows others):
        /// the views of the group lay themselves out again.
        /// </summary>
        public void RaiseLayoutChanged(PropertyDefinition property)
        {
            NotifyChanged();
        }

        private void RaiseItemChanged(PropertyDefinition property)
        {
            int index = definitions.IndexOf(property);
            if (index >= 0)
                ListChanged?.Invoke(this, new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemChanged, index));
            NotifyChanged();
        }

        /// <summary>
        /// A setting of <paramref name="property"/> that decides the objects its values create
        /// changed from <paramref name="previous"/> to <paramref name="current"/>: the owner
        /// recompiles what depends on the property, and the change is returned so an undo can
        /// set the previous setting back (the shape <see cref="NotifyReferenceTypeChanged"/>
        /// returns).
        /// </summary>
        public object RecordChange(PropertyDefinition property, ContextFlags group, object previous, object current, object restoreState)
        {
            owner?.NotifyPropertyCompileOptionsChanged(group ?? this, property);
            RaiseItemChanged(property);
            return Tuple.Create(previous, current, restoreState);
        }

        /// <summary>As <see cref="RecordChange"/>, for the initial location of created objects.</summary>
        public object RecordLocationChange(PropertyDefinition property, ContextFlags group, object previous, object current, object restoreState) => RecordChange(property, group, previous, current, restoreState);

        /// <summary>As <see cref="RecordChange"/>, for the initial orientation of created objects.</summary>
        public object RecordOrientationChange(PropertyDefinition property, ContextFlags group, object previous, object current, object restoreState) => RecordChange(property, group, previous, current, restoreState);

        /// <summary>As <see cref="RecordChange"/>, for the initial size of created objects.</summary>
        public object RecordSizeChange(PropertyDefinition property, ContextFlags group, object previous, object current, object restoreState) => RecordChange(property, group, previous, current, restoreState);

        /// <summary>As <see cref="RecordChange"/>, for the link vertices of created objects.</summary>
        public object RecordVertexChange(PropertyDefinition property, ContextFlags group, object previous, object current, object restoreState) => RecordChange(property, group, previous, current, restoreState);

        /// <summary>As <see cref="RecordChange"/>, for the node names of created links.</summary>
        public object RecordNodeNameChange(PropertyDefinition property, ContextFlags group, object previous, object current, object restoreState) => RecordChange(property, group, previous, current, restoreState);

        #endregion

        /// <summary>
        /// Cursor over a list of definitions that is also enumerable and converts to the list's
        /// own enumerator.
        /// </summary>
        public sealed class DefinitionCursor : IEnumerator<PropertyDefinition>, IEnumerable<PropertyDefinition>
        {
            private readonly List<PropertyDefinition> list;
            private int position = -1;

            public DefinitionCursor(List<PropertyDefinition> list)
            {
                this.list = list;
            }

            public PropertyDefinition Current => position >= 0 && position < list.Count ? list[position] : null;

            object System.Collections.IEnumerator.Current => Current;

            public bool MoveNext() => ++position < list.Count;

            public void Reset() => position = -1;

            public void Dispose()
            {
            }

            public IEnumerator<PropertyDefinition> GetEnumerator() => new DefinitionCursor(list);

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

            public static implicit operator List<PropertyDefinition>.Enumerator(DefinitionCursor cursor) => cursor.list.GetEnumerator();
        }

        #region Property nodes
        /// <summary>
        /// Per-property settings of this group, made on first use.
        /// </summary>
        public NodeTable PropertyNodes => new NodeTable(this);

        public PropertyBagNode FindNode(PropertyDefinition property)
        {
            return property != null && nodes.TryGetValue(property, out var node) ? node : null;
        }

        /// <summary>
        /// Hands each per-property settings node made so far to the action.
        /// </summary>
        public void ForEachNode(Action<PropertyBagNode> action)
        {
            foreach (PropertyBagNode node in new List<PropertyBagNode>(nodes.Values))
            {
                action(node);
            }
        }

        public PropertyBagNode GetOrCreateNode(PropertyDefinition property)
        {
            if (!nodes.TryGetValue(property, out var node))
            {
                node = new PropertyBagNode(this, property);
                nodes[property] = node;
            }
            return node;
        }

        /// <summary>
        /// Indexer view over the nodes of a group.
        /// </summary>
        public readonly struct NodeTable
        {
            private readonly ContextFlags group;

            public NodeTable(ContextFlags group)
            {
                this.group = group;
            }

            public PropertyBagNode this[PropertyDefinition property] => group.GetOrCreateNode(property);
        }
        #endregion

        #region API
        GalteZa.IPropertyDefinition GalteZa.IPropertyDefinitions.AddExpressionProperty(string name, string defaultValue)
        {
            var property = new Storage.ExpressionProperty(name) { DefaultString = defaultValue ?? string.Empty };
            Add(property);
            return property;
        }

        GalteZa.IEnumPropertyDefinition GalteZa.IPropertyDefinitions.AddEnumProperty(string name, Type enumType)
        {
            var property = new Storage.EnumProperty(name, enumType);
            Add(property);
            return property;
        }

        GalteZa.IPropertyDefinition GalteZa.IPropertyDefinitions.AddObjectInstanceReferenceProperty(string name)
        {
            var property = new ObjectReferenceProperty(name);
            Add(property);
            return property;
        }

        GalteZa.ITableColumn GalteZa.IDorvetecCollection<GalteZa.ITableColumn>.this[int index] => definitions[index];

        GalteZa.ITableColumn GalteZa.INamedDorvetecCollection<GalteZa.ITableColumn>.this[string name] => FindProperty(name, FactoryFlag.Flag0);

        IEnumerator<GalteZa.ITableColumn> IEnumerable<GalteZa.ITableColumn>.GetEnumerator() => definitions.Cast<GalteZa.ITableColumn>().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => definitions.GetEnumerator();
        #endregion

        #region Categories
        /// <summary>
        /// The display categories of the group, in the order they were added.
        /// </summary>
        public IEnumerable<PropertyGroup> GetChildGroups() => categories;

        /// <summary>
        /// The live list of display categories, in the order the grid shows them.
        /// </summary>
        public List<PropertyGroup> GetCategories() => categories;

        public void AddGroup(PropertyGroup category)
        {
            if (!categories.Contains(category))
                categories.Add(category);
        }
        #endregion

        #region Xml
        /// <summary>
        /// Writes the definitions that pass the filter; ownedOnly skips those another definition
        /// declared.
        /// </summary>
        public void WriteXml(XmlWriter writer, ItemsDocumentWriter documentWriter, Func<PropertyDefinition, bool> filter, bool ownedOnly)
        {
            writer.WriteStartElement("Properties");
            foreach (var definition in definitions)
            {
                if (filter != null && !filter(definition))
                    continue;
                if (ownedOnly && !definition.IsOwnedBy(owner))
                    continue;
                definition.WriteToXml(writer, documentWriter, this);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a Properties element; each child element names the kind of definition through
        /// its PropertyDefinitionName attribute, a name its PropertyDefinitionFactory lists or its
        /// class name. Returns false when the reader does not stand on a Properties element.
        /// </summary>
        public bool ReadXml(XmlReader reader, XmlReadContext readContext, INameValidator nameValidator, bool replaceExisting)
        {
            if (reader.NodeType != XmlNodeType.Element || reader.Name != "Properties")
                return false;
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return true;
            }
            reader.Read();
            while (reader.NodeType != XmlNodeType.EndElement && !reader.EOF)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }
                var name = reader.GetAttribute("Name");
                var existing = name != null ? FindProperty(name, FactoryFlag.Flag0) : null;
                var type = FindDefinitionType(reader.Name);
                if (type == null)
                {
                    reader.Skip();
                    continue;
                }
                if (existing != null && existing.GetType() == type)
                {
                    existing.ReadXml(reader, readContext, this, nameValidator);
                    continue;
                }
                var definition = CreateDefinition(reader.Name, type, name);
                if (definition == null)
                {
                    reader.Skip();
                    continue;
                }
                // Its kind's attributes look up the group's owner while they are read.
                definition.SetGroup(this, -1);
                definition.ReadXml(reader, readContext, this, nameValidator);
                if (existing != null && replaceExisting)
                {
                    Replace(definitions.IndexOf(existing), definition, null);
                }
                else
                {
                    Add(definition);
                }
            }
            reader.ReadEndElement();
            return true;
        }

        private static Dictionary<string, Type> definitionTypes;

        private static Dictionary<string, Func<string, PropertyDefinition>> definitionCreators;

        private static Type FindDefinitionType(string xmlName)
        {
            var types = definitionTypes;
            if (types == null)
            {
                types = new Dictionary<string, Type>(StringComparer.Ordinal);
                var creators = new Dictionary<string, Func<string, PropertyDefinition>>(StringComparer.Ordinal);
                foreach (var type in typeof(PropertyDefinition).Assembly.GetTypes())
                {
                    if (type.IsAbstract || !typeof(PropertyDefinition).IsAssignableFrom(type))
                        continue;
                    var attribute = (PropertyDefinitionNameAttribute)Attribute.GetCustomAttribute(type, typeof(PropertyDefinitionNameAttribute), false);
                    types[attribute != null ? attribute.Name : type.Name] = type;
                    // A kind written under several names (RealProperty, IntegerProperty, ...)
                    // lists them in its factory.
                    var factory = (PropertyDefinitionFactoryAttribute)Attribute.GetCustomAttribute(type, typeof(PropertyDefinitionFactoryAttribute), false);
                    if (factory == null)
                        continue;
                    foreach (var entry in ((IFactoryList)Activator.CreateInstance(factory.FactoryType)).Factories)
                    {
                        types[entry.EntryName] = type;
                        creators[entry.EntryName] = entry.EntryCreator;
                    }
                }
                definitionCreators = creators;
                definitionTypes = types;
            }
            types.TryGetValue(xmlName, out var found);
            return found;
        }

        private static PropertyDefinition CreateDefinition(string xmlName, Type type, string name)
        {
            if (definitionCreators.TryGetValue(xmlName, out var creator))
                return creator(name);
            var constructor = type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
            return constructor?.Invoke(new object[] { name }) as PropertyDefinition;
        }
        #endregion
    }
}
