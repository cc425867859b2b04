/*
 * A grid row whose value is typed as Enum but whose PropertyType reports the concrete enum type
 * given at construction instead of typeof(Enum).
 */
using System;
using Properties2;

namespace PropertyGrid2
{
    internal class EnumProperty : DelegatedProperty<Enum>
    {
        private readonly Type enumType;

        public EnumProperty(Func<Enum> getter, Action<Enum> setter, Func<string[]> displayedValuesNeeded, Type enumType) : base(getter, setter, displayedValuesNeeded)
        {
            this.enumType = enumType;
        }

        public override Type PropertyType
        {
            get
            {
                return this.enumType;
            }
        }
    }
}
