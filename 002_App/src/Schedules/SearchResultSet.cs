namespace Schedules;

using System.Collections.Generic;
using App.Experiments;

/// <summary>
/// The searchable values of a project: each item submits the keys under which it can be found
/// (its name, its description and keys of its own), and a search reads the item's value for each
/// key. Keys are compared by reference, so items use the shared NameKey and DescriptionKey objects
/// for their name and description.
/// </summary>
internal class SearchResultSet : ISearchItemReceiver
{
    /// <summary>Key of an item's name.</summary>
    public static readonly object NameKey = "Name";

    /// <summary>Key of an item's description.</summary>
    public static readonly object DescriptionKey = "Description";

    private readonly List<Entry> entries = new List<Entry>();

    /// <summary>One searchable value: the item, the key of the value and the model it belongs to.</summary>
    internal sealed class Entry
    {
        public Entry(ISearchableItem source, object key, ModelSession session)
        {
            Source = source;
            Key = key;
            Session = session;
        }

        public ISearchableItem Source { get; }

        public object Key { get; }

        public ModelSession Session { get; internal set; }

        /// <summary>The value as it is now; an item's values are read at search time.</summary>
        public string Value => Source.SearchableValueFor(Key);
    }

    public IReadOnlyList<Entry> Entries => entries;

    /// <summary>
    /// Adds the item's value for the key. An item submitted again for the same key keeps one entry,
    /// moved to the given model.
    /// </summary>
    public void SetSearchItem(ISearchableItem source, object objectToSearch, ModelSession errorReporter)
    {
        foreach (Entry entry in entries)
        {
            if (ReferenceEquals(entry.Source, source) && ReferenceEquals(entry.Key, objectToSearch))
            {
                entry.Session = errorReporter;
                return;
            }
        }
        entries.Add(new Entry(source, objectToSearch, errorReporter));
    }

    /// <summary>Removes every value the item submitted, e.g. when it is deleted.</summary>
    public void RemoveObjectItems(ISearchableItem source)
    {
        entries.RemoveAll(entry => ReferenceEquals(entry.Source, source));
    }
}
