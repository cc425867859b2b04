/*
 * Shared base for add-in property descriptions. Name and value type are fixed at construction,
 * display name and description may change, and the default value is type-checked on assignment.
 * Subclasses choose the value type and an initial default, and may override whether values should
 * be encrypted.
 */
using System;

namespace ModelHelpers
{
    internal abstract class AddInPropertyBase : GalteZa.Extensions.IAddInProperty
    {
        private readonly string _name;
        private readonly Type _valueType;

        private string _displayName;
        private string _description;

        private object _defaultValue = null;


        public AddInPropertyBase(string name, Type valueType, object defaultValue)
        {
            _name = name;
            _valueType = valueType;
            // The constructor stores the default without the type check that the DefaultValue
            // setter applies.
            _defaultValue = defaultValue;
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public Type GetValueType()
        {
            return _valueType;
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        public virtual bool ValueShouldBeEncrypted
        {
            get
            {
                return false;
            }
        }

        public object DefaultValue
        {
            get
            {
                return _defaultValue;
            }
            set
            {
                object value2 = value;
                // The int-to-double conversion is applied to the local copy, which is checked
                // below and then stored.
                if (value2 != null && this.GetValueType() == typeof(double) && value2.GetType() == typeof(int))
                {
                    value2 = (double)((int)value2);
                }
                // Requires an exact type match after coercion, so null passes and 5 on a double
                // property becomes 5.0, while a long or a string throws ArgumentException.
                if (value2 != null && value2.GetType() != this.GetValueType())
                {
                    throw new ArgumentException(string.Format("Value is not of type '{0}'", this.GetValueType()), "Value");
                }
                _defaultValue = value2;
            }
        }
    }
}
