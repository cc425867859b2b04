/*
 * Supplies a property's value choices: one "Infinity" entry when built with true, otherwise an
 * empty array; the root argument is never consulted.
 */
namespace Properties2
{
    using AllocationModel;
    using System.Collections.Generic;
    using Storage;

    internal class InfinityValueProvider : IValueLookup
    {
        #region hasInfinity
        private bool hasInfinity;
        #endregion

        #region Constructor
        public InfinityValueProvider(bool hasInfinity)
        {
            this.hasInfinity = hasInfinity;
        }
        #endregion

        #region GetValuesUnder
        public string[] GetValuesUnder(ObjectDefinition root)
        {
            var list = new List<string>();

            if (this.hasInfinity)
            {
                // The same text CompileValue accepts ignoring case and SetNativeObject stores for
                // infinity.
                list.Insert(0, "Infinity");
            }

            return list.ToArray();
        }
        #endregion
    }
}
