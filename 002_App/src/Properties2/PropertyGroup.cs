using System;

namespace Properties2
{
    /// <summary>
    /// Display category of a group of property definitions; a group may hang under a parent
    /// group in the property grid.
    /// </summary>
    internal class PropertyGroup
    {
        private string displayName;
        private PropertyGroup parentGroup;

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public bool InitiallyExpanded { get; set; }

        /// <summary>
        /// Shown name; falls back to Name when none was set.
        /// </summary>
        public string DisplayName()
        {
            return string.IsNullOrEmpty(displayName) ? Name : displayName;
        }

        public void SetDisplayName(string value)
        {
            displayName = value;
        }

        public PropertyGroup ParentGroup()
        {
            return parentGroup;
        }

        public void SetParentGroup(PropertyGroup value)
        {
            // A group can't be its own ancestor, or the grid would loop looking for the row.
            for (var group = value; group != null; group = group.parentGroup)
            {
                if (group == this)
                    throw new ArgumentException("A property group can't be its own parent.", nameof(value));
            }
            parentGroup = value;
        }

        public override string ToString() => Name;
    }
}
