using AllocationModel;
using Definitions;
using Storage;
using System;
using System.Collections.Generic;

namespace ValueProviders
{
    internal class TokenClassValueProvider : IValueLookup
    {
        private String NullString;

        public TokenClassValueProvider(String NullString)
        {
            this.NullString = NullString;
        }

        /// <summary>
        /// Returns a list of values that can be specified to resolve a user
        /// reference under the root model object.
        /// </summary>
        /// <param name="root">The root model.</param>
        /// <returns>The token class names, the default token class first.</returns>
        public String[] GetValuesUnder(ObjectDefinition root)
        {
            // Null rather than an empty array when there is no root model.
            if (root == null) { return null; }

            var result = new List<String>();

            foreach (TokenDefinition definition in root.GetTokenDefinitions())
            {
                result.Add(definition.Name);
            }
            // Sorted first so the default name inserted at index 0 stays first and is not sorted
            // among the others.
            result.Sort();
            result.Insert(0, TokenDefinition.DefaultTokenTypeName);
            return result.ToArray();
        }
    }
}
