/*
 * Models rows of a property grid as a tree: each TreeItem holds a property's name, type, default
 * and current values, display flags and a parent link, from which FullPath and Ancestors are
 * derived. TreeItemList keeps every row in one flat list; FindOrAdd turns a slash-separated path
 * into a chain of category nodes, items whose ItemType is null, creating the missing ones. Reindex
 * gives each item a TreeItemSortKey and its position, then sorts the list so shallower items come
 * first. Index and sort key are set only by Reindex, so items added after its last call carry
 * defaults.
 */
using System;
using System.Collections.Generic;

namespace PropertyGrid
{
	/// <summary>
	/// Internal class that represents an item in the grid. This class contains several properties as well as a reference
	/// to the item's parent.
	/// </summary>
	class TreeItem
	{
		#region Public members
		/// <summary>
		/// For category nodes built by FindOrAdd this is the whole slash-joined path such as "A/B",
		/// while the display name holds only the last segment "B".
		/// </summary>
		public readonly string Name;
		/// <summary>
		/// Null for category nodes and for items built without a property definition; FindOrAdd and
		/// Reindex treat a null ItemType as marking a category.
		/// </summary>
		public readonly Type ItemType;
		public readonly object DefaultValue;
		public readonly object CurrentValue;

        readonly Dorvetec.PropertyGridFeel feel;
        string displayName;
        public readonly string Description;
        public PropertyGrid2.IGridItemPropertySource Binding;
        readonly string propertyIdentifier;
        TreeItem parent;
        bool isHidden;
        bool isLocked;
        bool isReadOnly;
        bool isVisible;
        PropertyGrid2.IGridPropertyItem validator;
        /// <summary>
        /// Set by TreeItemList.Reindex: index is the position before sorting and serves as the last
        /// tie-break, sort holds the computed key.
        /// </summary>
        int index;
        TreeItemSortKey sort;
        bool isDirty;
        bool isNew;
        bool isInherited;
        bool isActive = true;
		#endregion

		#region Construction
        /// <summary>
        /// Builds a category node: ItemType, values and validator stay null, and Description is
        /// kept as passed, null included.
        /// </summary>
        public static TreeItem Create(string itemName, string displayName, TreeItem itemParent, string description, bool isVisible)
        {
            return new TreeItem(itemName, displayName, itemParent, description, isVisible);
        }

        private TreeItem(string itemName, string displayName, TreeItem itemParent, string description, bool isVisible)
		{
			this.Name = itemName;
            this.displayName = displayName;
            this.parent = itemParent;
            this.Description = description;
            this.isVisible = isVisible;
		}

        public TreeItem(string itemName,
                  TreeItem itemParent, 
                  object requiredValue,
                  object originalValue, 
                  Dorvetec.PropertyGridFeel propertyFeel, 
                  string description,
                  PropertyGrid2.IGridPropertyItem hPropDef)
            : this(itemName, null, requiredValue, originalValue,
                         propertyFeel, null, description, hPropDef) // delegate to the below constructor
        {			
            // The delegated constructor takes an identifier instead of a parent, so the parent is
            // set here; it also receives null identifier and display name, so DisplayName falls
            // back to Name.
            this.parent = itemParent;
		}

        public TreeItem(string itemName,
                  string identifier,
                  object requiredValue,
                  object originalValue,
                  Dorvetec.PropertyGridFeel propertyFeel,
                  string itemDisplayName,
                  string description,
                  PropertyGrid2.IGridPropertyItem hPropDef) 
        {
            this.Name = itemName;
            // Without a property definition ItemType stays null, and FindOrAdd and Reindex will
            // treat the item as a category.
            if (hPropDef != null)
            {
                ItemType = hPropDef.PropertyType;
            }
            this.DefaultValue = requiredValue;
            this.CurrentValue = originalValue;
            feel = propertyFeel;
            this.Description = description != null ? description : string.Empty;
            displayName = itemDisplayName;
            Binding = null;
            propertyIdentifier = identifier;
            validator = hPropDef;
        }
        #endregion

        public string DisplayName
        {
            // A null or empty display name falls back to Name.
            get { return string.IsNullOrEmpty(displayName) ? this.Name : displayName; }
            set { displayName = value; }
        }

        public Dorvetec.PropertyGridFeel GridFeel()
        {
            return feel;
        }

        public string SourceKey()
        {
            return propertyIdentifier;
        }

		public bool IsVisible()
		{
			return this.isVisible;
		}

        public void SetVisible(bool value)
        {
            this.isVisible = value;
        }

        public bool IsHidden()
        {
            return isHidden;
        }

        public void SetHidden(bool value)
        {
            isHidden = value;
        }

        public bool IsLocked()
        {
            return isLocked;
        }

        public void SetLocked(bool value)
        {
            isLocked = value;
        }

        public bool IsReadOnly()
        {
            return isReadOnly;
        }

        public void SetReadOnly(bool value)
        {
            isReadOnly = value;
        }

        public TreeItem Parent()
        {
            return parent;
        }

        public void SetParent(TreeItem value)
        {
            parent = value;
        }

        public int Index()
        {
            return index;
        }

        public void SetIndex(int value)
        {
            index = value;
        }

        public TreeItemSortKey Sort()
        {
            return sort;
        }

        public void SetSort(TreeItemSortKey value)
        {
            sort = value;
        }

		public PropertyGrid2.IGridPropertyItem Validator()
		{
            return validator;
        }

        public void SetValidator(PropertyGrid2.IGridPropertyItem value)
        {
            validator = value;
        }
        
        public bool IsDirty()
        {
            return isDirty;
        }

        public void SetDirty(bool value)
        {
            isDirty = value;
        }

        public IEnumerable<TreeItem> Ancestors
        {
            get
            {
                // Yields parent, grandparent and so on up to the root, excluding this item,
                // walking the chain again on each enumeration.
                for (TreeItem node = this.Parent(); node != null; node = node.Parent())  // start at your parent and build up the paths
                {
                    yield return node;
                }
            }
        }

        public string ErrorText()
        {
            if (validator != null)
            {
                return this.validator.ErrorText;
            }

            return null;
        }

        public bool IsActive()
        {
            return isActive;
        }

        public void SetActive(bool value)
        {
            isActive = value;
        }

        public bool Matches(TreeItem other)
        {
            if (other != null)
            {
                // Two items match when their display-name paths agree under IsSameIgnoreCaseAlt,
                // or when both validators are IPropertyResolver and Resolve returns the same
                // instance; the object casts force reference comparison, and two null results also
                // match. A null other never matches.
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(this.FullPath, other.FullPath))
                {
                    return true;
                }

                PropertyGrid2.IPropertyResolver thisPropDef = this.Validator() as PropertyGrid2.IPropertyResolver;
                PropertyGrid2.IPropertyResolver otherPropDef = other.Validator() as PropertyGrid2.IPropertyResolver;
                if (thisPropDef != null && otherPropDef != null)
                {
                    if ((object)thisPropDef.Resolve() == (object)otherPropDef.Resolve()) // same underlying object  
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public string FullPath
        {
            get
            {
                // Prepends each ancestor's DisplayName with a backslash, so root "A", child "B"
                // and this item "C" give "A\B\C"; the path is rebuilt on every call.
                string pathName = this.DisplayName;
                for (TreeItem node = this.Parent(); node != null; node = node.Parent()) 
                {
                    pathName = node.DisplayName + "\\" + pathName;
                }
                return pathName;
            }
        }

		public bool IsValueUnchanged()
		{
            // Two nulls count as unchanged and exactly one null as changed; otherwise
            // CurrentValue's Equals decides, so boxed numbers compare by value.
            if ((this.CurrentValue == null) && (this.DefaultValue == null))
                return true;
            else
                return (this.CurrentValue != null) && (this.DefaultValue != null) && this.CurrentValue.Equals(this.DefaultValue);
		}

        public bool IsNew()
        {
            return isNew;
        }

        public void SetNew(bool value)
        {
            isNew = value;
        }

        public bool IsInherited()
        {
            return isInherited;
        }

        public void SetInherited(bool value)
        {
            isInherited = value;
        }
    }

    /// <summary>
    /// This is the internal class for a list of all items.
    /// </summary>
    class TreeItemList : List<TreeItem>
    {
        public TreeItemList()
            : base()
        {}   

        public TreeItem FindOrAdd(string identifier)
        {
            // Empty segments are dropped, so "/A//B/" is handled like "A/B"; an identifier with no
            // segments throws InvalidOperationException, and a null one fails at Split.
            string[] items = identifier.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (items.Length == 0)
            {
                throw new InvalidOperationException();
            }

            TreeItem id = null;
            string soFarPath = string.Empty;
            TreeItem parent = null;
            foreach (string item in items)
            {
                // soFarPath holds the path through this segment: "A/B" on an empty list creates A
                // (Name "A") and B (Name "A/B", parent A) and returns B, while a second call finds
                // both and adds nothing.
                soFarPath += item;
                // Only category nodes are reused: the predicate needs an exact, case-sensitive
                // Name match and a null ItemType, so a property item with the same Name is passed
                // over. Find scans the whole list for every segment.
                id = this.Find(TreeItemList.IdenfitiferStringMatches(soFarPath));

                if (id == null) // didn't find this name, so create it
                {
                    id = TreeItem.Create(soFarPath, item, parent, null, true);
                    this.Add(id);
                }
                parent = id;
                soFarPath = soFarPath + "/";
            }

            return id; // this will be the child of the "prefix" items
        }

        static Predicate<TreeItem> IdenfitiferStringMatches(string path)
        {
            return delegate(TreeItem idenfifier)
                 {
                     return (idenfifier.Name == path) && (idenfifier.ItemType == null);
                 };
        }

        public void Reindex()
        {
            // Positions are recorded before sorting because List.Sort is not stable; the comparer
            // falls back to this index so items with equal keys keep their current order.
            for (int i = 0; i < Count; i++) // record the original index in the list as the position is altered by sort
            {
                TreeItem id = this[i];
                id.SetIndex(i);

                //compute the depth of the item
                int depthOfId = 0;
                // Counts ancestors; afterwards itemUntilRoot is the root, or the item itself when
                // it has no parent.
                TreeItem itemUntilRoot = id;
                while (itemUntilRoot.Parent() != null)
                {
                    depthOfId++;
                    itemUntilRoot = itemUntilRoot.Parent();
                }

                // Categories get 1, so in the ascending sort they follow the property items at the
                // same depth.
                int isNamespace = (id.ItemType == null) ? 1 : 0;
                int itemAddinoOrder = 0;
                // Rank applies only to categories and depends on the root's Name: 0 for other
                // roots, 1 under the primary root category, 2 under the secondary one, so at equal
                // depth categories under other roots come first.
                if (id.ItemType == null && ComponentExtensions.StringExtensions.IsSameIgnoreCase(itemUntilRoot.Name, Localization.ResourceStrings.PrimaryRootCategoryName()))
                {
                    itemAddinoOrder = 1;
                }

                if (id.ItemType == null && ComponentExtensions.StringExtensions.IsSameIgnoreCase(itemUntilRoot.Name, Localization.ResourceStrings.SecondaryRootCategoryName()))
                {
                    itemAddinoOrder = 2;
                }

                id.SetSort(new TreeItemSortKey(depthOfId, isNamespace, itemAddinoOrder));
            }

            // Ordering is by depth first, so every top-level item precedes every second-level one,
            // then by category flag, then rank, then pre-sort index.
            this.Sort(delegate(TreeItem x, TreeItem y)
                      {
                          int valueToReturn;
                          valueToReturn = x.Sort().Depth.CompareTo(y.Sort().Depth);
                          if (valueToReturn != 0)
                          {
                              return valueToReturn;
                          }

                          valueToReturn = x.Sort().IsNamespace.CompareTo(y.Sort().IsNamespace);
                          if (valueToReturn != 0)
                          {
                              return valueToReturn;
                          }

                          valueToReturn = x.Sort().Rank.CompareTo(y.Sort().Rank);
                          if (valueToReturn != 0)
                          {
                              return valueToReturn;
                          }

                          return x.Index().CompareTo(y.Index()); // maintain the order so we don't get a soup
                      });
        }
    }

    /// <summary>
    /// Sorting order for the items in the grid.
    /// </summary>
    struct TreeItemSortKey
    {
        /// <summary>
        /// Depth is the ancestor count, IsNamespace is 0 or 1 and Rank is 0, 1 or 2; Reindex
        /// compares all three ascending in that order.
        /// </summary>
        public readonly int Depth;
        public readonly int IsNamespace;
        public readonly int Rank;

        public TreeItemSortKey(int depthOfItem, int isNamespace, int itemKind)
        {
            Depth = depthOfItem;
            IsNamespace = isNamespace;
            Rank = itemKind;
        }
    }
}
