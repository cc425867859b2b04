/*
 * Turns a delegate-supplied list of items into ExpressionValue results for an ITableSource. Every
 * query calls the item getter again on the given run space and converts items with the converter
 * delegate, so nothing is cached between calls. A null list is treated as empty by every member.
 */
using System;
using System.Collections.Generic;
using Constraints;
using Expressions2;
using LogExpressions;

namespace Recording;

/// <summary>Exposes a list of items of an element run space as expression values.</summary>
internal sealed class ChoiceProvider<T> : ITableSource where T : class
{
    private readonly Func<ElementRunSpace, bool> _isValid;
    private readonly Func<ElementRunSpace, IReadOnlyList<T>> _getItems;
    private readonly Func<T, ExpressionValue> _toValue;
    private readonly string _name;
    private readonly Dorvetec.ExpressionResultType _resultTypeHint;
    private readonly Dorvetec.ElementIconIndex _iconIndex;

    public ChoiceProvider(
        string name,
        Dorvetec.ExpressionResultType resultTypeHint,
        Dorvetec.ElementIconIndex iconIndex,
        Func<ElementRunSpace, bool> isValid,
        Func<ElementRunSpace, IReadOnlyList<T>> getItems,
        Func<T, ExpressionValue> toValue)
    {
        _isValid = isValid;
        _getItems = getItems;
        _toValue = toValue;
        _name = name;
        _resultTypeHint = resultTypeHint;
        _iconIndex = iconIndex;
    }

    /// <summary>
    /// Same as the full constructor, with the icon fixed to ElementIconIndex.Activity.
    /// </summary>
    public ChoiceProvider(
        string name,
        Dorvetec.ExpressionResultType resultTypeHint,
        Func<ElementRunSpace, bool> isValid,
        Func<ElementRunSpace, IReadOnlyList<T>> getItems,
        Func<T, ExpressionValue> toValue)
        : this(name, resultTypeHint, Dorvetec.ElementIconIndex.Activity, isValid, getItems, toValue)
    {
    }

    public string Name => _name;

    public Dorvetec.ExpressionResultType ExpressionResultTypeHint => _resultTypeHint;

    public Dorvetec.ElementIconIndex ElementIconIndex => _iconIndex;

    /// <summary>
    /// This is a lazy iterator: _getItems runs only when enumeration starts, and runs again on each
    /// new enumeration. A null list yields nothing instead of throwing.
    /// </summary>
    public IEnumerable<ExpressionValue> GetItems(ElementRunSpace runSpace)
    {
        IReadOnlyList<T> items = _getItems(runSpace);
        if (items == null)
            yield break;

        foreach (T item in items)
            yield return _toValue(item);
    }

    public bool IsValid(ElementRunSpace runSpace) => _isValid(runSpace);

    /// <summary>
    /// Fetches the whole list just to read index 0. A null or empty list gives
    /// ExpressionValue.NothingValue instead of an exception.
    /// </summary>
    public ExpressionValue GetFirstItem(ElementRunSpace runSpace)
    {
        IReadOnlyList<T> items = _getItems(runSpace);
        if (items == null || items.Count <= 0)
            return ExpressionValue.NothingValue;
        return _toValue(items[0]);
    }

    /// <summary>
    /// Works like GetFirstItem but reads index Count - 1. For example, a three-item list yields the
    /// converted item at index 2.
    /// </summary>
    public ExpressionValue GetLastItem(ElementRunSpace runSpace)
    {
        IReadOnlyList<T> items = _getItems(runSpace);
        if (items == null || items.Count <= 0)
            return ExpressionValue.NothingValue;
        return _toValue(items[items.Count - 1]);
    }

    /// <summary>
    /// A null list counts as 0, which matches the empty cases above.
    /// </summary>
    public int GetItemCount(ElementRunSpace runSpace) => _getItems(runSpace)?.Count ?? 0;
}
