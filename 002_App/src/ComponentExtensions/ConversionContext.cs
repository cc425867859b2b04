/*
 * Returns one shared instance for equal strings: the first string seen for each value is stored
 * and handed back for every later equal value. Null passes through unstored, and Count gives the
 * number of distinct strings held.
 */
namespace ComponentExtensions
{
    using System.Collections.Generic;

    internal class
    ConversionContext
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public string Intern(string value)
        {
            if (value == null)
            {
                return null;
            }

            string existing;

            // Each string maps to itself, so a lookup by value equality returns the first stored
            // reference.
            if (!this.strings.TryGetValue(value, out existing))
            {
                this.strings.Add(value, value);
                existing = value;
            }

            return existing;
        }

        public int Count => this.strings.Count;
    }
}
