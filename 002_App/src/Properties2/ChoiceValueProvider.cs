/*
 * Lists the names of the changeover matrices a definition holds, sorted, with an optional null
 * choice placed first.
 */
using System.Collections.Generic;
using AllocationModel;
using Recording;
using Storage;

namespace Properties2;

internal class ChoiceValueProvider : IValueLookup
{
    private readonly string nullChoice;

    public ChoiceValueProvider(string nullChoice)
    {
        this.nullChoice = nullChoice;
    }

    public string[] GetValuesUnder(ObjectDefinition definition)
    {
        // With no definition there is no list at all, not even the null choice.
        if (definition == null)
        {
            return null;
        }

        List<string> names = new List<string>();
        foreach (ChangeoverMatrix matrix in definition.getRunSetup())
        {
            names.Add(matrix.Name);
        }

        // Sorted before the insert, so the null choice stays first whatever it contains.
        names.Sort();
        if (nullChoice != null)
        {
            names.Insert(0, nullChoice);
        }

        return names.ToArray();
    }
}
