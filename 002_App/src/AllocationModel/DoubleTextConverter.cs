/*
 * Type converter that turns blank or whitespace-only text into 0.0 and passes every other value to
 * the standard double conversion.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace AllocationModel
{
    internal class DoubleTextConverter : DoubleConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (String.IsNullOrWhiteSpace(value.ToString()))
                return 0.0;
            return base.ConvertFrom(context, culture, value);
        }
    }
}
