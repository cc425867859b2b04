namespace Storage
{
    using System;
    using System.Collections.Generic;
    using Bindings;
    using ModelElements;
    using Properties2;

    internal partial class ObjectDefinition
    {
        /// <summary>
        /// What CaptureDefaults records about a placed object so that RestoreDefaults can put the
        /// defaults back (and, given its own result, swap them again): the object's definition,
        /// the property defaults taken from the object, the instance values that overrode them,
        /// the node route rows per external node and the secondary context's own snapshot.
        /// </summary>
        private sealed class DefaultsSnapshot
        {
            private object secondaryDefaults;

            /// <summary>
            /// The definition of the captured object; node route rows are written back to it.
            /// </summary>
            public ObjectDefinition Definition;

            /// <summary>
            /// Each property definition with the default value it had before the capture.
            /// </summary>
            public readonly List<Tuple<PropertyDefinition, object>> PropertyDefaults = new List<Tuple<PropertyDefinition, object>>();

            /// <summary>
            /// Per property and instance: the instance's design value, the default design value
            /// and the value to restore.
            /// </summary>
            public readonly Dictionary<Tuple<PropertyDefinition, ObjectInstance>, Tuple<PropertyRowCollection, PropertyRowCollection, object>> InstanceOverrides = new Dictionary<Tuple<PropertyDefinition, ObjectInstance>, Tuple<PropertyRowCollection, PropertyRowCollection, object>>();

            /// <summary>
            /// Per external node: the route rows to write and the rows they replace.
            /// </summary>
            public readonly Dictionary<ExternalNodeElement, Tuple<PropertyRow[], PropertyRow[]>> NodeRouteDefaults = new Dictionary<ExternalNodeElement, Tuple<PropertyRow[], PropertyRow[]>>();

            /// <summary>
            /// The snapshot the secondary context returned, or null when it has none.
            /// </summary>
            public object GetSecondaryDefaults() => secondaryDefaults;

            public void SetSecondaryDefaults(object value) => secondaryDefaults = value;
        }
    }
}
