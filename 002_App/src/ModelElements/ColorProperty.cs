using System.Drawing;
using Bindings;
using ComponentExtensions;
using Dorvetec.Containers;
using Properties2;

namespace ModelElements
{
    /// <summary>
    /// Property whose value is a colour: a known colour name (such as "Green") or "r,g,b".
    /// Objects use it as their display colour in resource usage and transporter logs.
    /// </summary>
    [PropertyDefinitionName("ColorProperty")]
    internal class ColorProperty : PropertyDefinition
    {
        public ColorProperty(string name) : base(name)
        {
        }

        /// <summary>
        /// The colour of the default value; Color.Empty when it names none.
        /// </summary>
        public Color DefaultColor => ColorHelper.Parse(DefaultString?.Trim());

        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new Instance(this, row);
        }

        /// <summary>
        /// Value of a colour property in one row.
        /// </summary>
        internal sealed class Instance : PropertyInstance, IPartColorSource
        {
            public Instance(PropertyDefinition definition, TableRow row) : base(definition, row)
            {
            }

            /// <summary>
            /// The typed colour; the value does not depend on the run, so context and run space
            /// are not needed to read it.
            /// </summary>
            public Color GetColor(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace)
            {
                return ColorHelper.Parse(StringValue?.Trim());
            }
        }
    }
}
