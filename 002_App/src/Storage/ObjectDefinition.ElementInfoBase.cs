using System;

namespace Storage
{
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// Event data naming the element of the model that was added, removed, moved or changed.
        /// </summary>
        public class ElementInfoBase : EventArgs
        {
            private readonly IExportContext2 element;

            public ElementInfoBase(IExportContext2 element)
            {
                this.element = element;
            }

            public IExportContext2 Element()
            {
                return element;
            }
        }
    }
}
