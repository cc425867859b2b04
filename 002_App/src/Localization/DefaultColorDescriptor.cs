/*
 * A read-only property descriptor that is hidden from browsing and returns light cyan for any
 * component. It is named after a given property with "Color" appended. Setting and resetting do
 * nothing, and the value is never serialized.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using Bindings;

namespace Localization
{
    class DefaultColorDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// The suffix is appended to the given name, so "Status" becomes a descriptor named
        /// "StatusColor".
        /// </summary>
        internal DefaultColorDescriptor(string name) : base(name + "Color", null)
        {
        }

        protected override Attribute[] AttributeArray
        {
            get
            {
                // The getter builds a new array on every call and ignores what the setter stored,
                // so the descriptor always reports itself as hidden.
                return new Attribute[] { new BrowsableAttribute(false) };
            }
            set
            {
                base.AttributeArray = value;
            }
        }

        public override object GetValue(object context)
        {
            return Color.LightCyan;
        }

        public override Type PropertyType => typeof (Color);

        public override Type ComponentType => typeof (ObjectInstance);

        public override bool IsReadOnly => true;

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }
}
