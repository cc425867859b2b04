/*
 * Presents one slot of caller-owned string and flag arrays as a grid row. It reads and writes
 * values[index] and enabledFlags[index] directly, so the arrays are changed in place.
 */
using Properties2;

namespace PropertyGrid
{
    internal class ArrayElementProperty : DelegatedProperty<string>
    {
        private readonly string[] values;

        private readonly bool[] enabledFlags;

        private readonly int index;

        /// <summary>
        /// The default getter and setter only satisfy the base constructor; the overrides below
        /// never call them.
        /// </summary>
        internal ArrayElementProperty(string[] values, bool[] enabledFlags, int index) : base(DelegatedProperty<string>.DefaultGetter, DelegatedProperty<string>.DefaultSetter, null, null, null, null, null, null, null)
        {
            this.values = values;
            this.enabledFlags = enabledFlags;
            this.index = index;
        }

        protected override string GetPropertyValue()
        {
            // index must lie within both arrays, or these reads and writes throw
            // IndexOutOfRangeException.
            return this.values[this.index];
        }

        protected override void SetPropertyValue(string value)
        {
            this.values[this.index] = value;
        }

        /// <summary>
        /// Unlike the base class, SetEnabled takes effect here by writing the flag that IsEnabled
        /// reads.
        /// </summary>
        protected override void SetEnabledValue(bool enabled)
        {
            this.enabledFlags[this.index] = enabled;
        }

        public override bool IsEnabled()
        {
            return this.enabledFlags[this.index];
        }
    }
}
