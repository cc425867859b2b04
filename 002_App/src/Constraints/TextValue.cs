/*
 * Wraps a string so it converts implicitly to and from string, and from double through ToString.
 */
namespace Constraints
{
    internal struct TextValue
    {
        private string text;

        public TextValue(string value)
        {
            text = value;
        }

        public static implicit operator string(TextValue value)
        {
            return value.text;
        }

        public static implicit operator TextValue(string value)
        {
            return new TextValue(value);
        }

        public static implicit operator TextValue(double value)
        {
            // ToString with no arguments formats the number using the current culture.
            return new TextValue(value.ToString());
        }
    }
}
