/*
 * Presents several grid objects as a single object in a property grid, showing only the properties
 * and categories they share. GetGridPropertyItemList collects each object's item list.
 * MergeItemLists groups those entries by full path, and MergeGroup turns each group into one
 * TreeItem, creating parent categories before their children. The results are then ordered by
 * their earliest position in any source list. Shared properties are backed by CompositeProperty,
 * which writes to every underlying property and reads a value back only when all agree. The same
 * merge is reused for nested property lists.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Expressions2;
using Localization;
using PropertyGrid;
using PropertyGrid2;
namespace Bindings
{
    /// <summary>
    /// Holds the wrapped objects and, after GetGridPropertyItemList runs, the last merged item
    /// list; property-change subscriptions are passed straight through to the wrapped objects.
    /// </summary>
    class GridObjectGroup : IGridObject, IReferencedObjects, INotifyPropertyChanged
    {
        /// <summary>
        /// Matches the signature of GetGridPropertyItemList, so the group and composite properties
        /// can feed any mix of objects and providers into MergeItemLists.
        /// </summary>
        delegate TreeItemList PropertyItemListFactory(TreeItemList items, ObjectDefinition definition);
        /// <summary>
        /// Pairs a tree item with its position in the list it came from; that position later
        /// decides the order of the merged list.
        /// </summary>
        private struct IndexedItem
        {
            public int Index;
            public TreeItem Item;
            /// <summary>
            /// Empty is the "dropped" result of MergeGroup; both fields are checked so a real item
            /// at index -1 is not mistaken for it.
            /// </summary>
            public bool IsEmpty() { return Index == -1 && Item == null; }
            public static readonly IndexedItem Empty = new IndexedItem { Index = -1, Item = null };
        }
        /// <summary>
        /// Two entries count as equal when their display names match, and the hash uses the same
        /// name so the two methods stay consistent.
        /// </summary>
        class ItemEqualityComparer : IEqualityComparer<IndexedItem>
        {
            public bool Equals(IndexedItem first, IndexedItem second) { return first.Item.DisplayName == second.Item.DisplayName; }
            public int GetHashCode(IndexedItem item) { return item.Item.DisplayName.GetHashCode(); }
        }
        /// <summary>
        /// Gathers every entry that shares one full path across all source lists; Category keeps
        /// the display name of the first entry seen.
        /// </summary>
        class CategoryGroup
        {
            public readonly string Category;
            public readonly List<IndexedItem> Items = new List<IndexedItem>();
            public CategoryGroup(string category) { Category = category; }
        }

        IGridObject[] objects;
        TreeItemList itemList;
        /// <summary>
        /// Stands in for "no parent" so that root-level items can agree on a category, since a null
        /// from SingleValueOrDefault already means the objects disagree.
        /// </summary>
        private const string NoCategoryKey = "______NO_CATEGORY_____";

        public GridObjectGroup(IGridObject[] objects)
        {
            this.objects = objects;
        }
        public string GetGridObjectClassName()
        {
            return ResourceStrings.MultipleObjectClassName();
        }
        public string GetGridObjectDescription()
        {
            return ResourceStrings.MultipleObjectDescription();
        }
        public string GetGridObjectInstanceName()
        {
            List<string> names = new List<string>();
            foreach (IGridObject gridObject in objects)
                names.Add(gridObject.GetGridObjectInstanceName());
            // Joins each object's instance name in array order, e.g. "a", "b" gives "a,b".
            return string.Join(",", names.ToArray());
        }
        /// <summary>
        /// Merges the lists produced by the factories, keeping an entry only when its path occurs
        /// objectCount times; the surviving items are appended to target, which is also returned.
        /// </summary>
        private static TreeItemList MergeItemLists(TreeItemList target, ObjectDefinition definition, List<PropertyItemListFactory> factories, int objectCount)
        {
            Dictionary<string, CategoryGroup> groups = new Dictionary<string, CategoryGroup>();
            foreach (PropertyItemListFactory factory in factories)
            {
                TreeItemList list = new TreeItemList();
                // Each factory fills a fresh list, so the indices recorded below are positions
                // within that one source list.
                factory(list, definition);
                for (int index = 0; index < list.Count; ++index)
                {
                    TreeItem item = list[index];
                    CategoryGroup group = null;
                    // Groups by FullPath rather than DisplayName, so equal names under different
                    // categories stay separate.
                    if (!groups.TryGetValue(item.FullPath, out group))
                    {
                        group = new CategoryGroup(item.DisplayName);
                        groups[item.FullPath] = group;
                    }
                    group.Items.Add(new IndexedItem { Index = index, Item = item });
                }
            }
            List<IndexedItem> merged = new List<IndexedItem>();
            // Ordering by path usually puts a category such as "A" before "A\B", so a parent is
            // normally merged before its children; MergeGroup also builds a missing parent itself.
            foreach (KeyValuePair<string, CategoryGroup> pair in groups.OrderBy(entry => entry.Key))
            {
                CategoryGroup group = pair.Value;
                IndexedItem result = MergeGroup(group.Category, group.Items, groups, merged, objectCount);
                if (!result.IsEmpty())
                    merged.Add(result);
            }
            // Restores list order using each item's lowest source index; e.g. an item at positions
            // 3 and 1 in two objects sorts as 1.
            merged.Sort((left, right) => left.Index.CompareTo(right.Index));
            foreach (IndexedItem entry in merged)
            {
                target.Add(entry.Item);
            }
            return target;
        }

        /// <summary>
        /// Stores the merged list in itemList as well as copying it into target.
        /// </summary>
        public TreeItemList GetGridPropertyItemList(TreeItemList target, ObjectDefinition definition)
        {
            List<PropertyItemListFactory> factories = new List<PropertyItemListFactory>();
            foreach (IGridObject gridObject in objects)
            {
                factories.Add(gridObject.GetGridPropertyItemList);
            }
            itemList = new TreeItemList();
            MergeItemLists(itemList, definition, factories, objects.Length);
            foreach (TreeItem item in itemList)
                target.Add(item);
            return target;
        }
        /// <summary>
        /// Returns the merged item for one path group, or Empty if the group must be left out. The
        /// group is dropped when it lacks one entry per object, mixes properties and categories,
        /// has disagreeing parents or property types, or has a parent that cannot be merged. A
        /// missing parent is merged recursively and appended to merged as a side effect.
        /// </summary>
        private static IndexedItem MergeGroup(string displayName, List<IndexedItem> items, Dictionary<string, CategoryGroup> groups, List<IndexedItem> merged, int objectCount)
        {
            // With three objects, a path reported by only two of them gives two entries and is
            // dropped.
            if (items.Count == objectCount)
            {
                // A non-null Validator marks a property entry and a null one marks a category; the
                // group must be all one kind.
                bool allBound = items.All(item => item.Item.Validator() != null);
                bool allUnbound = items.All(item => item.Item.Validator() == null);
                if (allBound | allUnbound)
                {
                    IGridPropertyItem property = null;
                    if (allBound)
                        property = new CompositeProperty(items.ConvertAll(item => item.Item.Validator()));
                    // Gives the shared parent path, NoCategoryKey when none of the entries has a
                    // parent, or null when the parents differ.
                    string categoryName = SequenceHelper.SingleValueOrDefault<string, IndexedItem>(items, item => item.Item.Parent() == null ? NoCategoryKey : item.Item.Parent().FullPath);
                    if (categoryName != null)
                    {
                        // A composite whose objects report different property types yields a null
                        // PropertyType and is dropped, because one editor cannot serve several
                        // types.
                        if (property == null || property.PropertyType != null)
                        {
                            TreeItem parent = null;
                            if (categoryName != NoCategoryKey)
                            {
                                // Reuses a parent that has already been merged, so every child
                                // hangs under the same TreeItem instance.
                                int parentIndex = merged.FindIndex(item => item.Item.FullPath == categoryName);
                                if (parentIndex != -1)
                                    parent = merged[parentIndex].Item;
                                else
                                {
                                    CategoryGroup group = null;
                                    if (groups.TryGetValue(categoryName, out group))
                                    {
                                        // The parent's display name is the last segment of its
                                        // backslash-separated path, e.g. "General\Layout" gives
                                        // "Layout".
                                        string[] parts = categoryName.Split('\\');
                                        IndexedItem parentItem = MergeGroup(parts[parts.Length - 1], group.Items, groups, merged, objectCount);
                                        // A child is never shown without its parent; if the parent
                                        // category is not shared, the child is dropped too.
                                        if (parentItem.IsEmpty())
                                            return IndexedItem.Empty;
                                        merged.Add(parentItem);
                                        parent = parentItem.Item;
                                    }
                                    else
                                        return IndexedItem.Empty;
                                }
                            }
                            // Uses the earliest position among the objects, which is what the
                            // final sort in MergeItemLists relies on.
                            int index = items.Select(item => item.Index).Min();
                            TreeItem result = null;
                            // Category nodes carry only a name, parent and shared description;
                            // property nodes also take the agreed default value, current value,
                            // grid feel and the composite property.
                            if (property == null)
                                result = TreeItem.Create(displayName, null, parent, SequenceHelper.SingleValueOrDefault<string, IndexedItem>(items, item => item.Item.Description), false);
                            else
                                result = new TreeItem(displayName, parent,
                                    SequenceHelper.SingleValueOrDefault<object, IndexedItem>(items, item => item.Item.DefaultValue),
                                    SequenceHelper.SingleValueOrDefault<object, IndexedItem>(items, item => item.Item.CurrentValue),
                                    SequenceHelper.SingleValueOrDefault<Dorvetec.PropertyGridFeel, IndexedItem>(items, item => item.Item.GridFeel()),
                                    SequenceHelper.SingleValueOrDefault<string, IndexedItem>(items, item => item.Item.Description),
                                    property);
                            // Each flag keeps its value only when all objects agree; otherwise it
                            // falls back to SingleValueOrDefault's default, which is true for read-only.
                            result.SetVisible(SequenceHelper.SingleValueOrDefault<bool, IndexedItem>(items, item => item.Item.IsVisible()));
                            result.SetHidden(SequenceHelper.SingleValueOrDefault<bool, IndexedItem>(items, item => item.Item.IsHidden()));
                            result.SetReadOnly(SequenceHelper.SingleValueOrDefault<bool, IndexedItem>(items, item => item.Item.IsReadOnly(), true));
                            result.SetInherited(SequenceHelper.SingleValueOrDefault<bool, IndexedItem>(items, item => item.Item.IsInherited()));
                            result.SetNew(SequenceHelper.SingleValueOrDefault<bool, IndexedItem>(items, item => item.Item.IsNew()));
                            return new IndexedItem { Item = result, Index = index };
                        }
                    }
                }
            }
            return IndexedItem.Empty;
        }
        public IEnumerable<IGridObject> ReferencedObjects
        {
            // Returns a copy, so changing the returned list does not change the group's objects.
            get { return new List<IGridObject>(objects); }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Subscribes the handler to every wrapped object that implements
            // INotifyPropertyChanged; objects that do not implement it are skipped.
            add
            {
                foreach (IGridObject gridObject in objects)
                {
                    INotifyPropertyChanged notifier = gridObject as INotifyPropertyChanged;
                    if (notifier != null)
                        notifier.PropertyChanged += value;
                }
            }
            // Mirrors add so the same handler is detached from the same objects.
            remove
            {
                foreach (IGridObject gridObject in objects)
                {
                    INotifyPropertyChanged notifier = gridObject as INotifyPropertyChanged;
                    if (notifier != null)
                        notifier.PropertyChanged -= value;
                }
            }
        }

        /// <summary>
        /// Stands for one property shared by several objects. Setters and enable flags go to every
        /// inner property. Getters return the shared value or a fixed fallback when the inner
        /// properties differ.
        /// </summary>
        private class CompositeProperty : IGridPropertyItem, IGridPropertyItemProvider, IRestorableProperty
        {
            private IEnumerable<IGridPropertyItem> properties;
            public CompositeProperty(IEnumerable<IGridPropertyItem> properties) { this.properties = properties; }
            /// <summary>
            /// Writes the same value to each inner property in order; there is no rollback if one
            /// of them fails.
            /// </summary>
            public void SetProperty(object value)
            {
                foreach (IGridPropertyItem property in properties)
                    property.SetProperty(value);
            }
            /// <summary>
            /// Returns the value only when all inner properties agree, otherwise the default for
            /// object.
            /// </summary>
            public object GetProperty()
            {
                return SequenceHelper.SingleValueOrDefault<object, IGridPropertyItem>(properties, property => property.GetProperty());
            }
            /// <summary>
            /// Stops at the first inner property whose validator rejects the value and passes back
            /// that property's message; properties without validators are not asked.
            /// </summary>
            public bool ValidateProperty(object value, ref string error)
            {
                foreach (IGridPropertyItem property in properties)
                {
                    if (property.HasValidator())
                    {
                        string message = null;
                        if (!property.ValidateProperty(value, ref message))
                        {
                            error = message;
                            return false;
                        }
                    }
                }
                return true;
            }
            /// <summary>
            /// True if any inner property validates, which matches ValidateProperty consulting only
            /// those properties.
            /// </summary>
            public bool HasValidator()
            {
                foreach (IGridPropertyItem property in properties)
                    if (property.HasValidator())
                        return true;
                return false;
            }
            /// <summary>
            /// Null when the inner types differ; MergeGroup drops such composites.
            /// </summary>
            public Type PropertyType { get { return SequenceHelper.SingleValueOrDefault<Type, IGridPropertyItem>(properties, property => property.PropertyType); } }
            /// <summary>
            /// Visible only if every inner property is visible.
            /// </summary>
            public bool IsVisible()
            {
                foreach (IGridPropertyItem property in properties)
                    if (!property.IsVisible())
                        return false;
                return true;
            }
            /// <summary>
            /// Enabled only if every inner property is enabled.
            /// </summary>
            public bool IsEnabled()
            {
                foreach (IGridPropertyItem property in properties)
                    if (!property.IsEnabled())
                        return false;
                return true;
            }
            public void SetEnabled(bool enabled)
            {
                foreach (IGridPropertyItem property in properties)
                    property.SetEnabled(enabled);
            }
            public System.Drawing.Color GetColor()
            {
                // Returns Color.Empty when the colours differ.
                return SequenceHelper.SingleValueOrDefault<System.Drawing.Color, IGridPropertyItem>(properties, property => property.GetColor(), System.Drawing.Color.Empty);
            }
            public int ImageIndex()
            {
                // Returns -1 when the image indices differ.
                return SequenceHelper.SingleValueOrDefault<int, IGridPropertyItem>(properties, property => property.ImageIndex(), -1);
            }
            /// <summary>
            /// Offers only values that every inner property offers, e.g. {A,B,C} and {B,C,D} give
            /// {B,C}. Any property returning null, or an empty intersection, yields null.
            /// </summary>
            public string[] DisplayedValuesNeeded()
            {
                IEnumerable<string> common = null;
                foreach (IGridPropertyItem property in properties)
                {
                    string[] values = property.DisplayedValuesNeeded();
                    if (values != null)
                    {
                        if (common == null)
                            common = values;
                        else
                            common = common.Intersect(values);
                    }
                    else
                        return null;
                }
                // Intersect is evaluated lazily, so the chained intersections only run here;
                // repeated values come back once.
                return common != null && common.Any() ? common.ToArray() : null;
            }
            public string ErrorText
            {
                get
                {
                    // Reports one generic message if any inner property has an error, without
                    // saying which one.
                    foreach (IGridPropertyItem property in properties)
                        if (property.ErrorText != null)
                            return ResourceStrings.ErrorOneOrMorePropertiesInError();
                    return null;
                }
            }
            public IGridObjectCollection GetChildren()
            {
                return null;
            }
            /// <summary>
            /// Merges the inner properties' child lists like top-level objects, so a child item
            /// shows only if every inner property provides it. Returns null unless all inner
            /// properties are providers.
            /// </summary>
            public TreeItemList GetGridPropertyItemList(TreeItemList target, ObjectDefinition definition)
            {
                if (properties.All(property => property is IGridPropertyItemProvider))
                {
                    List<PropertyItemListFactory> factories = new List<PropertyItemListFactory>();
                    int count = 0;
                    foreach (IGridPropertyItem property in properties)
                    {
                        factories.Add((property as IGridPropertyItemProvider).GetGridPropertyItemList);
                        ++count;
                    }
                    return GridObjectGroup.MergeItemLists(target, definition, factories, count);
                }
                return null;
            }
            /// <summary>
            /// Without state, sets value on every inner property and returns the previous values as
            /// an array of SavedPropertyState. Given that array back, it ignores value and restores
            /// each property to its saved value in the same order. The returned array can then undo
            /// the restore.
            /// </summary>
            public object SetRestorableProperty(object value, object state)
            {
                List<SavedPropertyState> saved = new List<SavedPropertyState>();
                if (state != null)
                {
                    SavedPropertyState[] states = state as SavedPropertyState[];
                    // State that is not a SavedPropertyState array leaves the properties unchanged
                    // and gives an empty result.
                    if (states != null)
                    {
                        int index = 0;
                        foreach (IGridPropertyItem property in properties)
                        {
                            // Stops when the saved states run out, so any remaining properties are
                            // left unchanged.
                            if (index >= states.Length)
                                break;
                            saved.Add(SetAndSave(property, states[index].PreviousValue, states[index].ChildState));
                            ++index;
                        }
                    }
                }
                else
                {
                    foreach (IGridPropertyItem property in properties)
                        saved.Add(SetAndSave(property, value, null));
                }
                return saved.ToArray();
            }
            /// <summary>
            /// Reads the previous value before writing. Restorable properties get their own child
            /// state, so nested composites can undo their inner values too.
            /// </summary>
            private SavedPropertyState SetAndSave(IGridPropertyItem property, object value, object state)
            {
                IRestorableProperty restorable = property as IRestorableProperty;
                if (restorable != null)
                {
                    object previous = property.GetProperty();
                    object childState = restorable.SetRestorableProperty(value, state);
                    return new SavedPropertyState(previous, childState);
                }
                else
                {
                    object previous = property.GetProperty();
                    property.SetProperty(value);
                    return new SavedPropertyState(previous, null);
                }
            }
            /// <summary>
            /// Stores one inner property's value before a write, plus any state its own
            /// SetRestorableProperty returned.
            /// </summary>
            private struct SavedPropertyState
            {
                public readonly object PreviousValue;
                public readonly object ChildState;
                public SavedPropertyState(object previousValue, object childState)
                {
                    PreviousValue = previousValue;
                    ChildState = childState;
                }
            }
        }
    }
}
