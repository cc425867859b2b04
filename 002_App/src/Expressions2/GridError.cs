using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Expressions2
{
    /// <summary>
    /// An error.
    /// </summary>
    internal class GridError : GalteZa.IError
    {
        /// <summary>
        /// The object the error applies to.
        /// </summary>
        private readonly PropertyGrid2.IGridObject targetObject;

        /// <summary>
        /// The grid control item used to build this error, if applicable.
        /// </summary>
        private PropertyGrid.TreeItem itemProperties;

        /// <summary>
        /// The object the error applies to, after shadow resolution, if applicable.
        /// </summary>
        private PropertyGrid2.IGridObject resolvedObject;

        /// <summary>
        /// Initializes a new instance of the <see cref="GridError" /> class.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="gridItemProperties">The control information.</param>
        internal GridError(PropertyGrid2.IGridObject obj, PropertyGrid.TreeItem gridItemProperties)
        {
            // The item is stored by reference and replaced by MergeItemProperties, so ErrorText
            // and PropertyValue read live state from it.
            this.targetObject = obj;
            this.itemProperties = gridItemProperties;
        }

        private GridError()
        {
        }

        /// <summary>
        /// Gets the type of the object.
        /// </summary>
        /// <value>The type of the object.</value>
        [DisplayName("Object Type")]
        public string ObjectType => (this.targetObject as IErrorListSource)?.ErrorListObjectType ?? this.targetObject.GetGridObjectClassName();

        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        /// <value>The name of the object.</value>
        [DisplayName("Object Name")]
        public string ObjectName => (this.targetObject as IErrorListSource)?.ErrorListObjectName ?? this.targetObject.GetGridObjectInstanceName();

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        /// <value>The name of the property.</value>
        [System.ComponentModel.Browsable(false)]
        public string PropertyName => this.itemProperties.Name;

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        /// <value>The name of the property.</value>
        [DisplayName("Property Name")]
        public string FullPropertyName
        {
            // The optional prefix joins with a dot, for example prefix "A" and display name "B"
            // give "A.B".
            get
            {
                if (this.targetObject is IErrorListSource errorListAware &&
                    errorListAware.PropertyNamePrefix != null)
                {
                    return string.Concat(errorListAware.PropertyNamePrefix, ".", this.itemProperties.DisplayName);
                }
                return this.itemProperties.DisplayName;
            }
        }

        /// <summary>
        /// Gets the property value.
        /// </summary>
        /// <value>The property value.</value>
        [DisplayName("Property Value")]
        public string PropertyValue
        {
            get
            {
                // A validator's current value takes precedence over the item's default value.
                object value = this.itemProperties.DefaultValue;
                if (this.itemProperties.Validator() != null)
                {
                    value = this.itemProperties.Validator().GetProperty();
                }
                return value?.ToString();
            }
        }

        /// <summary>
        /// Gets the error text.
        /// </summary>
        /// <value>The text of the error.</value>
        [DisplayName("Error Text")]
        public string ErrorText => this.itemProperties.ErrorText();

        /// <summary>
        /// Determines whether the specified object matches the error object or its resolved version.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="session">The session for resolving shadow objects, or <see langword="null" />.</param>
        /// <returns><see langword="true" /> if the specified object matches; otherwise, <see langword="false" />.</returns>
        internal bool MatchesObject(PropertyGrid2.IGridObject obj, App.Experiments.ModelSession session)
        {
            // Without a session, only the original object matches, even if a resolved object was
            // recorded.
            return ReferenceEquals(this.targetObject, obj) || session != null && ReferenceEquals(this.resolvedObject, obj);
        }

        /// <summary>
        /// Determines whether the specified subordinates contains the object or its resolved version.
        /// </summary>
        /// <param name="subordinates">The subordinates.</param>
        /// <param name="session">The session for resolving shadow objects, or <see langword="null" />.</param>
        /// <returns><see langword="true" /> if the set contains the object; otherwise, <see langword="false" />.</returns>
        internal bool MatchesAnyObject(System.Collections.Generic.HashSet<PropertyGrid2.IGridObject> subordinates, App.Experiments.ModelSession session)
        {
            // Without a session, the resolved object is ignored, as in MatchesObject.
            return subordinates.Contains(this.targetObject) ||
                session != null && subordinates.Contains(this.resolvedObject);
        }

        /// <summary>
        /// Determines whether the specified object and control information match the error.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="gridItemProperties">The control information.</param>
        /// <param name="session">The session for resolving shadow objects, or <see langword="null" />.</param>
        /// <returns><see langword="true" /> if the object and control information match;
        /// otherwise, <see langword="false" />.</returns>
        internal bool MatchesObjectAndItem(PropertyGrid2.IGridObject obj, PropertyGrid.TreeItem gridItemProperties, App.Experiments.ModelSession session)
        {
            return this.MatchesObject(obj, session) && this.itemProperties.Matches(gridItemProperties);
        }

        /// <summary>
        /// Updates the error utilizing the specified array of controls.
        /// </summary>
        /// <param name="controls">The controls.</param>
        internal void MergeItemProperties(PropertyGrid.TreeItemList controls)
        {
            // Only the first matching item is taken. Removing it from the list tells ProcessObject
            // that the item already has an error.
            for (int index = 0; index < controls.Count; index++)
            {
                PropertyGrid.TreeItem control = controls[index];
                if (this.itemProperties.Matches(control))
                {
                    this.itemProperties = control;
                    controls.RemoveAt(index);
                    break;
                }
            }
        }

        /// <summary>
        /// Resolves the shadow objects.
        /// </summary>
        /// <param name="session">The session for resolving shadows.</param>
        /// <returns><see langword="true"/> if there is no shadow object, <see langword="false"/> if there is.</returns>
        public bool TryResolveObject(App.Experiments.ModelSession session)
        {
            // Once a counterpart is found it is never recomputed, and later calls return false.
            if (this.resolvedObject == null)
            {
                // A null from session.A means no counterpart yet; the error stays unresolved.
                PropertyGrid2.IGridObject resolved = session.ResolveForView(this.targetObject);
                if (resolved != null)
                {
                    this.resolvedObject = resolved;
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the object the error applies to.
        /// </summary>
        /// <returns>The object, will be non-<see langword="null"/>.</returns>
        public PropertyGrid2.IGridObject GetObject()
        {
            return this.targetObject;
        }

        /// <summary>
        /// Gets the object the error applies to, after shadow resolution.
        /// </summary>
        /// <returns>The object, may be <see langword="null"/>.</returns>
        [System.ComponentModel.Browsable(false)]
        public PropertyGrid2.IGridObject ResolvedObject => this.resolvedObject;

        /// <summary>
        /// Gets the string value, for debugging purposes.
        /// </summary>
        /// <returns>String for debugging.</returns>
        public override string ToString()
        {
            return $"{this.ObjectName} ({this.ObjectType}) {this.PropertyName}: {this.PropertyValue} -- {this.ErrorText}";
        }
    }
}
