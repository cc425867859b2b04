using Xml;

namespace Storage
{
    /// <summary>
    /// Hooks that map what older files hold onto the current schema while a definition is read.
    /// Definitions that renamed interface processes or property values override them; a
    /// definition derived from another applies the fixups of the definition it derives from.
    /// </summary>
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// Renames an interface process reference read from an older file (display name and
        /// name) to its current name.
        /// </summary>
        internal virtual void DoInterfaceProcessNameFixup(XmlReadContext readContext, ref string displayName, ref string name)
        {
            if (ParentFacility != null && !ReferenceEquals(ParentFacility, this))
            {
                ParentFacility.DoInterfaceProcessNameFixup(readContext, ref displayName, ref name);
            }
        }

        /// <summary>
        /// Rewrites a property value (an expression text) read from an older file to refer to
        /// current names; the value comes back unchanged when nothing applies.
        /// </summary>
        internal virtual string GetPropertyValueFixup(XmlReadContext readContext, string value)
        {
            if (ParentFacility != null && !ReferenceEquals(ParentFacility, this))
            {
                return ParentFacility.GetPropertyValueFixup(readContext, value);
            }
            return value;
        }

        /// <summary>
        /// Runs once the whole definition is read, with the read context of its file, so a
        /// definition can drop or convert schema items that older file versions still carry.
        /// A definition without such items has nothing to upgrade.
        /// </summary>
        public virtual void DoVersionUpgradeAfterReadFromXML(XmlReadContext context)
        {
        }
    }
}
