/*
 * Holds one default row for a repeat group as a map from property name to string value. Unit
 * choices are stored under the property name plus ".Units". A missing key means the property's own
 * default applies, and the grid setters store null whenever an entered value equals that default,
 * so the map keeps only real overrides. Each change made through SetValueFor notifies the owning
 * definition. The tuple is saved as a DefaultTuple element with one DefaultTupleEntry per key, and
 * it supplies property-grid items built from the definition's categories and properties.
 */
namespace Bindings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using Dorvetec;
    using Dorvetec.DorvetecEnums;
    using GalteZa;
    using ComponentExtensions;
    using Localization;
    using ModelElements;
    using Properties2;
    using PropertyGrid;
    using PropertyGrid2;
    using Storage;
    using Xml;
    using EnumProperty = Storage.EnumProperty;

    /// <summary>
    /// A single tuple of repeat row values that are used as non-calculated defaults for new tuples.
    /// </summary>
    class DefaultTuple : IGridObject, IRepeatGroupDefaultTuple
    {
        #region private fields
        /// <summary>
        /// The owning definition is notified on every SetValueFor call and supplies the categories
        /// and properties shown in the grid.
        /// </summary>
        private readonly RepeatingPropertyDefinition rgDef;
        /// <summary>
        /// Keys are property names, or names with a ".Units" suffix. A key that is absent falls
        /// back to the property's default.
        /// </summary>
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        #endregion

        #region Construction, serialization, deserialization
        private const string tupleElementName = "DefaultTuple";
        private const string propertyElementName = "DefaultTupleEntry";

        public DefaultTuple(RepeatingPropertyDefinition rgDef)
        {
            this.rgDef = rgDef;
        }

        /// <summary>
        /// Copies every entry into a new tuple that may belong to a different definition. The
        /// entries are written directly, so no change notification fires.
        /// </summary>
        public DefaultTuple(RepeatingPropertyDefinition rgDef, DefaultTuple src)
            : this(rgDef)
        {
            foreach (KeyValuePair<string, string> pair in src.values)
                this.values[pair.Key] = pair.Value;
        }

        public void SetValueFor(string propName, string value)
        {
            // Null removes the key, restoring the default. The notification fires even when the
            // key was already absent or the value is unchanged.
            if (value == null)
                this.values.Remove(propName);
            else
                this.values[propName] = value;
            this.rgDef.NotifyDefaultsChanged();
        }

        public string GetValueFor(string propName)
        {
            string value;
            // TryGetValue leaves the value null when the key is missing, so null always means "no
            // override".
            this.values.TryGetValue(propName, out value);
            return value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public IEnumerable<Tuple<string, string>> GetOrderedTuples()
        {
            // Entries are sorted by key with the default string comparer, so the output order does
            // not depend on insertion order.
            return from pair in this.values
                    orderby pair.Key
                    select Tuple.Create(pair.Key, pair.Value);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool HasValues()
        {
            return this.values.Count > 0;
        }

        /// <summary>
        /// Update internal structures when a property name is changed.
        /// Update corresponding .values key value.
        /// </summary>
        public void RenameKey(string oldName, string newName)
        {
            string oldValue;
            // If the new name already has a value, it is overwritten by the old one. No
            // notification is raised.
            if (this.values.TryGetValue(oldName, out oldValue))
            {
                this.values.Remove(oldName);
                this.values[newName] = oldValue;
            }
        }

        /// <summary>
        /// We want to save non-default entries only.  So if nothing non-default, don't write anything.  If non-default, write element, and all non-default.
        /// </summary>
        public void WriteXml(XmlWriter xtw, ItemsDocumentWriter isf)
        {
            // Entries are written in dictionary order, each with Name and Value attributes.
            if (this.values.Count > 0)
            {
                xtw.WriteStartElement(tupleElementName);
                foreach (KeyValuePair<string, string> pair in this.values)
                {
                    xtw.WriteStartElement(propertyElementName);
                    XmlFormatter.WriteAttributeIfNotEmpty(xtw, "Name", pair.Key);
                    XmlFormatter.WriteAttributeIfNotEmpty(xtw, "Value", pair.Value);
                    xtw.WriteEndElement();
                }
                xtw.WriteEndElement();
            }
        }

        /// <summary>
        /// Deserializes corresponding tupleElementName node.
        /// </summary>
        public bool ReadXml(XmlReader xr, XmlReadContext context)
        {
            // No attribute callback is given. Each child element is handed to ReadEntry.
            return XmlFormatter.ReadSimpleElement(xr, tupleElementName, null, this.ReadEntry);
        }

        /// <summary>
        /// Deserializes corresponding tupleElementName node.
        /// </summary>
        public static DefaultTuple ReadFrom(XmlReader xr, XmlReadContext context, RepeatingPropertyDefinition rgDef)
        {
            // Returns null when the reader is on a different element or no definition is given,
            // and DefaultTupleCollection then skips that child.
            if (xr.Name == tupleElementName && rgDef != null)
            {
                DefaultTuple obj = new DefaultTuple(rgDef);
                obj.ReadXml(xr, context);
                return obj;
            }
            return null;
        }
        #endregion

        #region Interface implementation
        public string GetGridObjectClassName()
        {
            return "Default Tuple Row";
        }

        public string GetGridObjectDescription()
        {
            return "A single default row of value for a repeat group";
        }

        public string GetGridObjectInstanceName()
        {
            return "Default Tuple Row";
        }

        private TreeItem[] GetPropertyItems(PropertyDefinition property, ContextFlags row)
        {
            // Enum properties get a drop-down edit whose choices come from the enum's value
            // source. All other properties get a plain text edit and possibly a units row.
            var enumProperty = property as EnumProperty;
            if (enumProperty != null)
            {
                var valueSource = new EnumValueSourceAdapter(enumProperty);
                return new TreeItem[]
                {
                    new TreeItem(
                        property.Name,
                        property.GetCategory(row),
                        this.GetValueFor(property.Name) ?? property.GetDefaultString(row),
                        property.GetDefaultString(row),
                        PropertyGridFeel.editlist,
                        property.GetDisplayName(row),
                        property.GetDescription(row, false),
                        new DelegatedProperty<string>(
                            () => this.GetValueFor(property.Name) ?? property.GetDefaultString(row),
                            value =>
                            {
                                var defValue = property.GetDefaultString(row);
                                // Entering the default value removes the override. For example,
                                // with default "10", entering "10" removes the key, while entering
                                // "12" stores "12".
                                if (value != null && value == defValue)
                                    value = null;
                                this.SetValueFor(property.Name, value);
                            },
                            () => valueSource.GetValuesUnder(null))
                    )
                };
            }

            var tableproperty = new TreeItem(
                property.Name,
                property.GetCategory(row),
                this.GetValueFor(property.Name) ?? property.GetDefaultString(row),
                property.GetDefaultString(row),
                PropertyGridFeel.edit,
                property.GetDisplayName(row),
                property.GetDescription(row, false),
                new DelegatedProperty<string>(
                    () => this.GetValueFor(property.Name) ?? property.GetDefaultString(row),
                     value =>
                    {
                        var defValue = property.GetDefaultString(row);
                        if (value != null && value == defValue)
                            value = null;
                        this.SetValueFor(property.Name, value);
                    })
            );

            TreeItem unitproperty = null;
            var prunit = property as NumericProperty;
            // A units row appears only for numeric properties whose unit type is neither the
            // enum's default value nor PropertyReferenced.
            if (prunit != null && prunit.GetUnitType() != default(NumericProperty.NumericPropertyUnitType) && prunit.GetUnitType() != NumericProperty.NumericPropertyUnitType.PropertyReferenced)
            {
                var units = prunit.GetBaseUnitType();
                // The unit override is kept under the property name plus ".Units". For example,
                // "Speed" stores its unit under "Speed.Units", and the shown and default values
                // fall back to the default unit name.
                unitproperty = new TreeItem(
                    ResourceStrings.Units(),
                    tableproperty,
                    this.GetValueFor(property.Name + ".Units") ?? UnitConversions.UnitName(units, prunit.GetDefaultUnitSubTypeFor(row)),
                    UnitConversions.UnitName(units, prunit.GetDefaultUnitSubTypeFor(row)),
                    PropertyGridFeel.list,
                    ResourceStrings.UnitsDescription(),
                    new DelegatedProperty<string>(
                        () => this.GetValueFor(property.Name + ".Units") ?? UnitConversions.UnitName(units, prunit.GetDefaultUnitSubTypeFor(row)),
                        value =>
                        {
                            if (value != null && value == UnitConversions.UnitName(units, prunit.GetDefaultUnitSubTypeFor(row)))
                                value = null;
                            this.SetValueFor(property.Name + ".Units", value);
                            // Besides the definition notification from SetValueFor, the property
                            // itself is told that its defaults changed.
                            property.NotifyDefaultsChanged();
                        },
                        null,
                        () => UnitConversions.UnitNames(units, null, UnitConversions.UnitNameStyle.Default))
                    );
            }

            if (unitproperty != null)
                return new TreeItem[] { tableproperty, unitproperty };
            return new TreeItem[] { tableproperty };
        }

        public TreeItemList GetGridPropertyItemList(TreeItemList list, ObjectDefinition definition)
        {
            #region Add list view item for each repeat column property
            // Category items are added first, so the property items added below can find their
            // parent group by name.
            foreach (var cprop in this.rgDef.Definitions.GetCategories())
            {
                TreeItem clistviewitem = null;
                if (cprop.ParentGroup() != null)
                    clistviewitem = list.FindOrAdd(cprop.ParentGroup().Name);
                list.Add(TreeItem.Create(cprop.Name, cprop.DisplayName(), clistviewitem, cprop.Description, cprop.InitiallyExpanded));
            }
            #endregion

            #region Find table value properties and add corresponding list view items
            foreach (var cprop in this.rgDef.Definitions.GetDefinitionCursor())
            {
                foreach (var prop in this.GetPropertyItems(cprop, this.rgDef.Definitions))
                {
                    if (prop == null)
                        continue;

                    if (cprop.ParentProperty != null)
                        prop.SetParent(list.Find(item => item.Name == cprop.ParentProperty.Name));
                    else
                    {
                        if (prop.SourceKey() != null)
                            prop.SetParent(list.FindOrAdd(prop.SourceKey()));
                        // A top-level item is marked new only when it found a parent through its
                        // source key.
                        prop.SetNew(prop.Parent() != null);
                    }

                    prop.SetVisible(cprop.Visible);
                    prop.SetLocked(cprop.IsLocked());
                    list.Add(prop);
                }
            }
            #endregion

            return list;
        }

        public override string ToString()
        {
            // Keys are listed in sorted order. For example, two overrides print as "Rate: '5';
            // Speed: '10'".
            if (this.values.Count == 0)
                return "[All default]";
            return string.Join("; ", this.values.OrderBy(kvp => kvp.Key).Select(kvp => kvp.Key + ": '" + kvp.Value + "'"));
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Deserializes corresponding propertyElementName node.
        /// </summary>
        private bool ReadEntry(XmlReader xr)
        {
            string name = null;
            string value = null;
            // The Name and Value attributes are captured into locals, and the element has no child
            // handler.
            var result = XmlFormatter.ReadSimpleElement(
                xr,
                propertyElementName,
                obj =>
                {
                    XmlFormatter.ReadBoolAttribute(obj, "Name", (string text) => name = text);
                    XmlFormatter.ReadBoolAttribute(obj, "Value", (string text) => value = text);
                },
                null
            );
            // An entry is stored only when the element was read and both attributes were found.
            // The result is returned either way.
            if (result)
                if (name != null && value != null)
                    this.values[name] = value; // Don't use SetValueFor here since its further update updates nothing that does not exist yet.
            return result;
        }
        #endregion
    }
}
