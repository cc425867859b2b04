/*
 * A subclass of ElementRunSpace that adds nothing; its constructor only passes parent space, run
 * and element to the base.
 */
#nullable enable

namespace Storage;

using App.Experiments;
using LogExpressions;

internal class IModelScope : ElementRunSpace
{
    public IModelScope(ObjectRunSpace parentSpace, ModelRun run, ModelElement element) : base(parentSpace, run, element)
    {
    }
}
