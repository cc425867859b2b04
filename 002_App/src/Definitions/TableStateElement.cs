namespace Definitions
{
    using System.Linq;

    using LogExpressions;
    using Storage;

    using App.Experiments;

    using Bindings;
    using DorvetecEnums = Dorvetec.DorvetecEnums;

    /// <summary>
    /// This is the actual state in the class.  Listed here to seperate this from the element
    /// Element class.
    /// </summary>
    internal class TableStateElement : ModelElement
    {
        /// <summary>
        /// Scope is passed through unchanged; the definition always supplies Private.
        /// </summary>
        public TableStateElement(TableStateDefinition y, string z, DorvetecEnums.ElementScope aa) : base(y, z, aa)
        {
        }

        public override LogExpressions.ElementRunSpace CreateElementRunSpace(ObjectRunSpace y, ModelRun z)
        {
            return new ElementRunSpace(y, z, this);
        }

        public override int IconIndex
        {
            get
            {
                // A value of -1 means no icon is shown for this element.
                return -1;
            }
        }
    }
}
