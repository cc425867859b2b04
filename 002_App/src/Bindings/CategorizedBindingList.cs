/*
 * Presents a list of object instances to data binding, with columns built from an object
 * definition's properties. SetSource hooks the definition's root property group, and
 * UpdateDescriptors turns that group into descriptor slots in this order: a name slot,
 * uncategorized extra descriptors, an optional step type slot, one slot per source property
 * ordered by category, then categorized extras. RejigGetProps flattens the slots into the
 * collection that GetItemProperties hands to binding clients. When the root group raises
 * ListChanged, the handler rebuilds or patches slots and re-raises PropertyDescriptorAdded,
 * Changed or Deleted events. The descriptor classes at the end read the instance name, the
 * definition name and the unit selection from each ObjectInstance.
 */
namespace Bindings
{
    using AllocationModel;
    using ComponentExtensions;
    using LogExpressions;
    using ModelElements;
    using Properties2;
    using Dorvetec;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using Tables;

    internal sealed class CategorizedBindingList : BindingList<ObjectInstance>, ITypedList, Buffers.IBindingSource, IDisposable
    {
        /// <summary>
        /// Definition whose root property group supplies the columns and whose ListChanged event is
        /// subscribed; it is null until SetSource and again after Dispose.
        /// </summary>
        private ObjectDefinition m_bindingControl;
        private PropertyDescriptorCollection propDescriptorCollection;

        /// <summary>
        /// One slot per column source. A slot may hold zero, one or two descriptors, and empty
        /// slots keep each source property at a countable position.
        /// </summary>
        private readonly List<PropertyDescriptor[]> allDescriptors = new List<PropertyDescriptor[]>();
        /// <summary>
        /// Number of slots ahead of the first source property slot: 1 for the name, plus 1 for the
        /// step type and 1 per uncategorized extra descriptor.
        /// </summary>
        private int propertySlotOffset = 1;
        private readonly Storage.ObjectDefinition modelIDE;

        public CategorizedBindingList(Storage.ObjectDefinition ide)
        {
            modelIDE = ide;
            propDescriptorCollection = new PropertyDescriptorCollection(new PropertyDescriptor[0]);
        }

        /// <summary>
        /// Moves the subscription from the old definition to the new one before rebuilding, so only
        /// one root group drives this list; passing null clears all columns.
        /// </summary>
        public void SetSource(ObjectDefinition control)
        {
            if (m_bindingControl != null)
                m_bindingControl.GetRootPropertyGroup().ListChanged -= this.m_model_ListChanged;

            m_bindingControl = control;

            if (m_bindingControl != null)
                m_bindingControl.GetRootPropertyGroup().ListChanged += this.m_model_ListChanged;

            this.UpdateDescriptors();
        }

        private void UpdateDescriptors()
        {
            if (m_bindingControl != null)
            {
                // find category name indexes for ordering
                IEnumerable<string> categoryIndex = ((IEnumerable<PropertyGroup>)m_bindingControl.GetRootPropertyGroup().GetChildGroups()).Select(group => group.Name);
                // Extra category names rank after every child group name.
                var additionalCategories = m_bindingControl.AdditionalDisplayCategoriesInOrder;
                if (additionalCategories != null)
                    categoryIndex = categoryIndex.Concat(additionalCategories);
                // Maps each category name to its position, child groups first and then the
                // additional categories. ToDictionary throws if a name appears twice.
                var popCats = categoryIndex.Select((catName, i) => (CategoryStr: catName, Index: i)).ToDictionary(pair => pair.CategoryStr, pair => pair.Index);

                // create actual descriptors
                var objPropQuery = ((IEnumerable<PropertyDefinition>)m_bindingControl.GetRootPropertyGroup()).OrderBy(prop =>
                {
                    // Properties with no category, or with one not in the map, sort after all
                    // listed categories via int.MaxValue. OrderBy is stable, so ties keep source
                    // order.
                    var ret = int.MaxValue;
                    var categoryName = prop.CategoryName;
                    if (categoryName != null && popCats.TryGetValue(categoryName, out ret))
                        return ret;
                    return int.MaxValue;
                });

                var moreDesc = objPropQuery.Select(ObjectPropertyToPropertyDescriptor);

                // Rebuilds from scratch each time, so no descriptor from a previous source
                // survives.
                allDescriptors.Clear();
                allDescriptors.AddRange(moreDesc);

                // Slot 0 is always the instance name. The ListChanged handlers read the slot for
                // source property i at index i + propertySlotOffset of this list.
                allDescriptors.Insert(0, new PropertyDescriptor[] { new InstanceNameDescriptor() });
                propertySlotOffset = 1;
                // This is an exact type comparison, so subclasses of StepDefinition get no step
                // type column.
                if (m_bindingControl.GetType() == typeof(StepDefinition))
                {
                    allDescriptors.Insert(1, new PropertyDescriptor[] { new StepTypeDescriptor() });
                    propertySlotOffset++;
                }

                var additionalDescriptors = m_bindingControl.GetAdditionalPropertyDescriptors();

                if (additionalDescriptors != null)
                {
                    // Extras carrying a CategoryAttribute go to the end; the rest go right after
                    // the name slot.
                    var upFront = additionalDescriptors.Where(x => x.Attributes.OfType<CategoryAttribute>().Any());
                    var unimportant = additionalDescriptors.Where(x => x.Attributes.OfType<CategoryAttribute>().Any() == false);   //we want to put these props first in the control one way or another, so we can always see them

                    foreach (var ad in upFront)
                        allDescriptors.Add(new[] { ad });

                    // Inserting each at index 1 in reverse order leaves them in their original
                    // order. For example, extras A and B give Name, A, B, then Step Type if
                    // present, and propertySlotOffset ends at 3, or 4 with a step type.
                    foreach (var ad in unimportant.Reverse())
                    {
                        allDescriptors.Insert(1, new[] { ad });
                        propertySlotOffset++;
                    }
                }

                RejigGetProps();
            }
            else
            {
                // With no source, binding clients see an empty column set.
                propDescriptorCollection = new PropertyDescriptorCollection(null);
                allDescriptors.Clear();
            }
        }

        private void RejigGetProps()
        {
            // Flattens the slots in order; empty slots contribute nothing, so a descriptor's
            // flattened index can differ from its slot index.
            propDescriptorCollection = new PropertyDescriptorCollection(allDescriptors.Where(x => x.Any()).SelectMany(x => x).ToArray());
        }

        /// <summary>
        /// Returns the descriptors for one source property. It returns none when the property is
        /// hidden in the root group or is an entry point or excluded property. It returns two, a
        /// container column plus a units column, for a numeric property with a unit type and
        /// FormatDisplayNameWithUnits set. Otherwise it returns one container column. The numeric
        /// check runs before the entry point and excluded check.
        /// </summary>
        private PropertyDescriptor[] ObjectPropertyToPropertyDescriptor(PropertyDefinition op)
        {
            if (!op.IsVisibleIn(m_bindingControl.GetRootPropertyGroup()))
                return new PropertyDescriptor[] { };


            var cm = op as NumericProperty;
            if (cm != null && cm.GetUnitType() != NumericProperty.NumericPropertyUnitType.Unspecified && cm.FormatDisplayNameWithUnits)
                return new PropertyDescriptor[]
                                    {
                                    new ContainerPropertyDescriptor(op, op.Name, true, false, true),
                                    new ValueColumnDescriptor(cm, true, true)
                                    };

            if (op is EntryPointPropertyDefinition || op is ExcludedProperty)
                return new PropertyDescriptor[] { };

            return new PropertyDescriptor[]{
                                new ContainerPropertyDescriptor(op, op.Name, true, true, true)
                           };
        }

        /// <summary>
        /// Re-raises structural changes of the root property group as property descriptor events,
        /// so bound grids add, refresh or drop columns. Other change types are ignored.
        /// </summary>
        private void m_model_ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    // Rebuilds first so the slot for the new property exists before its
                    // descriptors are announced.
                    UpdateDescriptors();
                    if (allDescriptors.Count > 0 && e.NewIndex + propertySlotOffset < allDescriptors.Count)
                    {
                        foreach (PropertyDescriptor pd in allDescriptors[e.NewIndex + propertySlotOffset])
                            this.OnListChanged(new ListChangedEventArgs(
                                ListChangedType.PropertyDescriptorAdded,
                                pd));
                    }
                    break;
                case ListChangedType.ItemChanged:

                    // Unlike ItemAdded, this replaces only the changed slot rather than rebuilding
                    // every slot.
                    if (allDescriptors.Count > 0 && e.NewIndex + propertySlotOffset < allDescriptors.Count)
                    {
                        PropertyDescriptor[] oldPropDescs = allDescriptors[e.NewIndex + propertySlotOffset];
                        PropertyDescriptor[] newPropDescs =
                            ObjectPropertyToPropertyDescriptor(m_bindingControl.GetRootPropertyGroup()[e.NewIndex]);
                        allDescriptors[e.NewIndex + propertySlotOffset] = newPropDescs;
                        RejigGetProps();
                        // Equal counts raise Changed with each descriptor's position in the
                        // flattened collection. Otherwise only the surplus descriptors at the end
                        // of the longer array are announced, from last to first. For example, a
                        // slot going from two descriptors to one raises a single Deleted for the
                        // old units column.
                        if (oldPropDescs.Length == newPropDescs.Length)
                        {
                            foreach (var item in newPropDescs)
                                OnListChanged(new ListChangedEventArgs(
                                    ListChangedType.PropertyDescriptorChanged,
                                    propDescriptorCollection.IndexOf(item), item));
                        }
                        else if (oldPropDescs.Length > newPropDescs.Length)
                        {
                            for (int i = oldPropDescs.Length - 1; i >= newPropDescs.Length; i--)
                                OnListChanged(new ListChangedEventArgs(
                                    ListChangedType.PropertyDescriptorDeleted, oldPropDescs[i]));
                        }
                        else if (oldPropDescs.Length < newPropDescs.Length)
                        {
                            for (int i = newPropDescs.Length - 1; i >= oldPropDescs.Length; i--)
                                OnListChanged(new ListChangedEventArgs(
                                    ListChangedType.PropertyDescriptorAdded, newPropDescs[i]));
                        }
                    }
                    break;
                case ListChangedType.ItemDeleted:
                    // The old slot must be captured before UpdateDescriptors replaces the list
                    // contents, or the removed descriptors could not be reported.
                    PropertyDescriptor[] oldPropDescs1 = null;

                    if (allDescriptors.Count > 0 && e.NewIndex + propertySlotOffset < allDescriptors.Count)
                        oldPropDescs1 = allDescriptors[e.NewIndex + propertySlotOffset];

                    UpdateDescriptors();
                    if (oldPropDescs1 != null)
                    {
                        foreach (var pd in oldPropDescs1)
                            this.OnListChanged(new ListChangedEventArgs(
                                ListChangedType.PropertyDescriptorDeleted, pd));
                    }
                    break;
            }
        }

        #region ITypedList stuff
        /// <summary>
        /// Ignores listAccessors and returns the flattened top-level collection.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return propDescriptorCollection;
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }

        /// <summary>
        /// Supplies choice lists for a column. A name for which StripUnitsSuffix returns non-null
        /// is treated as a units column: the matching numeric property's column index locates the
        /// cell in the parent row, and a unitized cell yields its unit names, built with the
        /// model's currency settings. Any failed lookup on that path returns null; all other names
        /// go to the root property group.
        /// </summary>
        public IList GetValuesFor(string nameOfList, object parent)
        {
            var hasAttachedProps = UnitHelper.StripUnitsSuffix(nameOfList);

            if (hasAttachedProps != null)
            {
                var p = m_bindingControl.GetRootPropertyGroup().FindProperty(hasAttachedProps, FactoryFlag.Flag0) as NumericProperty;
                if (p != null)
                {
                    var indicatorLocParentRow = parent as ObjectInstance;

                    if (indicatorLocParentRow != null && p.ColumnIndex < indicatorLocParentRow.propertyGroup.Count)
                    {
                        var indicatorDictMatch = indicatorLocParentRow.propertyGroup[p.ColumnIndex] as UnitizedNumericProperty;
                        if (indicatorDictMatch != null)
                            return new List<string>(UnitConversions.UnitNames(indicatorDictMatch.GetUnitType(),
                            (ICurrencyFilterProvider)modelIDE.GetCurrencySettings(), UnitConversions.UnitNameStyle.Default));
                    }
                }
            }

            else
            {
                return m_bindingControl.GetRootPropertyGroup().GetValuesFor(nameOfList, modelIDE);
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Only detaches from the source; the descriptor list and collection stay as they were.
        /// </summary>
        public void Dispose()
        {
            if (m_bindingControl != null)
            {
                m_bindingControl.GetRootPropertyGroup().ListChanged -= this.m_model_ListChanged;
                m_bindingControl = null;
            }
        }
    }
}

namespace AllocationModel
{
    using Bindings;
    using ComponentExtensions;
    using Localization;
    using ModelElements;
    using Scheduling;
    using Dorvetec;
    using Dorvetec.Containers;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Column showing each instance's name. Writes and resets do nothing, and components that are
    /// not ObjectInstance read as null.
    /// </summary>
    class InstanceNameDescriptor : DescriptorBase<ObjectInstance, string>
    {
        public InstanceNameDescriptor(Attribute[] attributes = null)
            : base("Instance Name", attributes)
        {
        }
        public override object GetValue(object component)
        {
            var als = component as ObjectInstance;
            if (als != null)
                return als.InstanceName;
            return null;
        }

        public override void SetValue(object component, object value)
        {
        }

        public override void ResetValue(object component)
        {
        }
    }

    /// <summary>
    /// Works like InstanceNameDescriptor but shows the instance's definition name; it is added only
    /// for StepDefinition sources.
    /// </summary>
    class StepTypeDescriptor : DescriptorBase<ObjectInstance, string>
    {
        public StepTypeDescriptor(Attribute[] attributes = null)
            : base("Step Type", attributes)
        {
        }
        public override object GetValue(object component)
        {
            var als = component as ObjectInstance;
            if (als != null)
                return als.DefinitionName;
            return null;
        }

        public override void SetValue(object component, object value)
        {
        }

        public override void ResetValue(object component)
        {
        }
    }



    /// <summary>
    /// Units column paired with a numeric property. It reads and writes the unit id stored in that
    /// property's cell of the instance row and shows the id as a unit name.
    /// </summary>
    class ValueColumnDescriptor : DescriptorBase<ObjectInstance, string>
    {
        private readonly NumericProperty propDeclCell;

        public ValueColumnDescriptor(NumericProperty obj, bool isReadOnly = false, bool neverHide = false)
            : base(UnitHelper.GetUnitsKey(obj), ValueColumnDescriptor.GetAtts(obj, isReadOnly, neverHide))
        {
            this.propDeclCell = obj;
        }
        /// <summary>
        /// The isReadOnly flag only decides whether UnitHelper adds a category attribute;
        /// IsReadOnly below still reports false.
        /// </summary>
        private static Attribute[] GetAtts(NumericProperty obj, bool isReadOnly, bool neverHide)
        {

            var atts = new List<Attribute>();
            atts.Add(new DisplayNameAttribute(ResourceStrings.Units()));
            atts.Add(new Dorvetec.Containers.SpecialEditorAttribute(FactoryCode.Code0));

            if (isReadOnly)
                UnitHelper.AddCategoryAttribute(obj, atts, neverHide);

            return atts.ToArray();
        }

        private TableRow GetEditCell(object o)
        {
            var als = o as ObjectInstance;
            if (als != null)
                return als.propertyGroup;
            return null;
        }

        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Reference cells show no unit. An out-of-range column index or a cell that is not
        /// unitized also gives null.
        /// </summary>
        public override object GetValue(object o)
        {
            var cells = this.GetEditCell(o);
            if (cells != null && propDeclCell.ColumnIndex < cells.Count)
            {
                var cell = cells[propDeclCell.ColumnIndex] as UnitizedNumericProperty;
                if (cell != null && cell.IsAReference() == false)
                    return UnitConversions.UnitName(cell.GetUnitType(), cell.GetIntegerValue());
            }

            return null;
        }

        /// <summary>
        /// Converts the chosen unit name back to an id with FindUnitId and stores it. Unlike
        /// GetValue, this does not skip reference cells, and an out-of-range column leaves the row
        /// unchanged.
        /// </summary>
        public override void SetValue(object o, object o1)
        {
            var cells = this.GetEditCell(o);
            if (cells != null && propDeclCell.ColumnIndex < cells.Count)
            {
                var cell = cells[propDeclCell.ColumnIndex] as UnitizedNumericProperty;
                if (cell != null)
                    cell.SetIntegerValue(UnitConversions.FindUnitId(cell.GetUnitType(), o1.ToString(), false));
            }

            return;
        }

        public override void ResetValue(object o)
        {
        }
    }
}
