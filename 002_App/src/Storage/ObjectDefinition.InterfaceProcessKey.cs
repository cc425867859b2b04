namespace Storage
{
    using PropertyGrid;

    internal partial class ObjectDefinition
    {
        /// <summary>
        /// One interface process offered by AddProcessInfos: the member value (Index) and name of
        /// the interface process enum, and the object class whose processes it belongs to, which
        /// LookupProcess needs to find the process slot.
        /// </summary>
        protected sealed class InterfaceProcessKey : INamedIndexed
        {
            private readonly int index;
            private readonly string name;
            private readonly Dorvetec.ObjectClass objectClass;

            public InterfaceProcessKey(int index, string name, Dorvetec.ObjectClass objectClass)
            {
                this.index = index;
                this.name = name;
                this.objectClass = objectClass;
            }

            public string Name => name;

            public int Index => index;

            /// <summary>The object class of the interface the process belongs to.</summary>
            public Dorvetec.ObjectClass GetObjectClass() => objectClass;

            public override string ToString() => name;
        }
    }
}
