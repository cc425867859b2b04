/*
 * Binds a grid row to a PropertyInstance. Value reads and writes still go through the delegates
 * passed to the base class, while visibility, error text, image index, list values and children
 * are answered from the instance. Reference values come from an optional delegate, and
 * IPropertyResolver.Resolve hands out the instance to code that needs the underlying property.
 */
using System;
using PropertyGrid2;
using Bindings;
using ModelElements;
using Storage;
using Tables;

namespace Properties2
{
    internal class ReferenceProperty<T0> : DelegatedProperty<T0>, IPropertyResolver, IParentReferenceSource
    {
        private readonly PropertyInstance property;

        private readonly Func<ReferenceValue[]> referenceValuesFunc;

        public ReferenceProperty(PropertyInstance property, Func<T0> getter, Action<T0> setter, Func<string[]> displayedValuesNeeded, Func<ReferenceValue[]> referenceValuesNeeded) : base(getter, setter, displayedValuesNeeded)
        {
            this.property = property;
            this.referenceValuesFunc = referenceValuesNeeded;
        }

        /// <summary>
        /// No list or reference-value delegate here, so DisplayedValuesNeeded falls back to the
        /// property's list values and ReferenceValuesNeeded returns null.
        /// </summary>
        public ReferenceProperty(PropertyInstance property, Func<T0> getter, Action<T0> setter) : base(getter, setter, null, null, null, null, null, null, null)
        {
            this.property = property;
        }

        public override bool IsVisible()
        {
            // A hidden value hides the row regardless of any context condition.
            if (!this.property.IsVisible())
            {
                return false;
            }
            // With no owning row the null-conditional leaves condition null, so the property's own
            // IsVisible alone decides.
            ContextFlags condition = this.property.OwningRow?.Accessor;
            // No condition means visible; otherwise the condition is tested against GetDefinition().
            return condition == null || this.property.GetDefinition().IsVisibleIn(condition);
        }

        public override bool IsEnabled()
        {
            // Always editable; the base enabled delegate is not consulted.
            return true;
        }

        public override int ImageIndex()
        {
            // Checks run in order and the first match wins, so a reference returns 0 even if it
            // also has a resolved row or an expression.
            if (this.property.IsAReference())
            {
                return 0;
            }
            object instance = this.property;
            if (instance is IReferenceSupport referenceSupport && referenceSupport.GetResolvedRow() != null)
            {
                return 1;
            }
            if (instance is NumericExpression expression && expression.HasExpression())
            {
                return 2;
            }
            return -1;
        }

        public override string ErrorText
        {
            get
            {
                // The error text is shown only when GetOwningModel() is set and the value is visible.
                if (this.property.GetOwningModel() != null && this.property.IsVisible())
                {
                    return this.property.ErrorText;
                }
                return null;
            }
        }

        public override string[] DisplayedValuesNeeded()
        {
            // Delegate-supplied values take priority; the property's own list is used only when
            // the delegate is absent or returns null.
            string[] text = base.DisplayedValuesNeeded();
            if (text == null)
            {
                text = this.property.GetListValues();
            }
            return text;
        }

        public override IGridObjectCollection GetChildren()
        {
            object instance = this.property;
            // Only repeat groups have children, and each call wraps the group in a new
            // RepeatCollection.
            if (instance is RepeatGroup repeatGroup)
            {
                return new RepeatCollection(repeatGroup);
            }
            return null;
        }

        /// <summary>
        /// Hides the base GetShowErrors for calls made through this type and returns the wrapped
        /// instance instead of the flag; calls through a DelegatedProperty reference still reach
        /// the base method.
        /// </summary>
        protected PropertyInstance GetShowErrors()
        {
            return this.property;
        }

        public bool CanReferenceParent
        {
            get
            {
                // Read from the property's definition on every access.
                return this.property.GetDefinition().CanReferenceInputParameter;
            }
        }

        PropertyInstance IPropertyResolver.Resolve()
        {
            return this.property;
        }

        /// <summary>
        /// Null when the short constructor was used or the delegate is absent.
        /// </summary>
        public virtual ReferenceValue[] ReferenceValuesNeeded()
        {
            if (this.referenceValuesFunc == null)
            {
                return null;
            }
            return this.referenceValuesFunc();
        }
    }
}
