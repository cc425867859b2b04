/*
 * Compares lists of string dictionaries so that list order matters but the order of pairs within
 * each dictionary does not, with a hash that follows the same rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Localization
{
    internal class ParameterListComparer : EqualityComparer<List<Dictionary<string, string>>>
    {
        public override bool Equals(
          List<Dictionary<string, string>> parameterList1,
          List<Dictionary<string, string>> parameterList2)
        {
            // The same reference, including two nulls, is equal.
            if (parameterList1 == parameterList2)
                return true;
            if (parameterList2 == null || parameterList1 == null || parameterList1.Count != parameterList2.Count)
                return false;
            for (int index = 0; index < parameterList1.Count; ++index)
            {
                // Dictionary keys are unique, so when the counts match and no pair of the first
                // dictionary is missing from the second, both hold exactly the same pairs. For
                // example, {a:1,b:2} and {b:2,a:1} match, while {a:1} and {a:2} do not.
                if (parameterList1[index].Count != parameterList2[index].Count || parameterList1[index].Except<KeyValuePair<string, string>>((IEnumerable<KeyValuePair<string, string>>) parameterList2[index]).Any<KeyValuePair<string, string>>())
                    return false;
            }
            return true;
        }

        public override int GetHashCode(List<Dictionary<string, string>> parameterList)
        {
            HashCode hashCode = new HashCode();
            foreach (Dictionary<string, string> dictionary in parameterList)
            {
                int dictionaryHash = 0;
                foreach (KeyValuePair<string, string> keyValuePair in dictionary)
                    dictionaryHash ^= System.HashCode.Combine<string, string>(keyValuePair.Key, keyValuePair.Value);
                hashCode.Add(dictionaryHash);
            }
            return hashCode.ToHashCode();
        }
    }
}
