using System;
using System.ComponentModel;

namespace Scheduling
{
    /// <summary>
    /// Column descriptor of a grid whose rows are TComponent records and whose cells hold
    /// TValue. Derived descriptors read and write the cell.
    /// </summary>
    abstract class DescriptorBase<TComponent, TValue> : PropertyDescriptor
    {
        protected DescriptorBase(string name, Attribute[] attributes)
            : base(name, attributes)
        {
        }

        public override Type ComponentType => typeof(TComponent);

        public override Type PropertyType => typeof(TValue);

        /// <summary>
        /// Editable unless a descriptor says otherwise.
        /// </summary>
        public override bool IsReadOnly => false;

        public override bool CanResetValue(object component) => false;

        /// <summary>
        /// CanResetValue is false, so there is no default to go back to.
        /// </summary>
        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component) => false;
    }
}
