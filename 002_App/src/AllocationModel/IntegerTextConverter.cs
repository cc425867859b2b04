using System;
using System.ComponentModel;
using System.Globalization;

namespace AllocationModel
{
    /// <summary>
    /// Accepts two spellings beyond plain integers: blank text and "Infinity".
    /// </summary>
    internal class IntegerTextConverter : Int32Converter
    {
        /// <summary>
        /// Blank or whitespace text converts to 0, and "Infinity" to int.MaxValue (how an
        /// infinite integer value is written).
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value?.ToString();
            if (String.IsNullOrWhiteSpace(text))
                return 0;
            // Trimmed and case-insensitive, so " infinity " also gives int.MaxValue.
            if (String.Equals(text.Trim(), "Infinity", StringComparison.OrdinalIgnoreCase))
                return int.MaxValue;
            // Any other non-numeric text makes the base converter throw.
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only int.MaxValue is written as "Infinity", so it reads back unchanged. Everything
            // else goes to the base converter.
            if (destinationType == typeof(string) && value is int number && number == int.MaxValue)
                return "Infinity";
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
