using System;
using System.Collections.Generic;
using Properties2;

namespace Storage
{
    /// <summary>
    /// Keeps the property values of placed objects across a change of their definition's base.
    /// On creation it takes, for each instance, the text of every property the old base
    /// declares; on Dispose it writes each saved text back to the property of the same name
    /// (names compare ignoring case) when the new base declares it too. Properties that only the
    /// old base had are dropped, and properties new to the new base keep their defaults.
    /// </summary>
    internal sealed class InheritedValueScope : IDisposable
    {
        private readonly ObjectDefinition newBase;

        private readonly List<KeyValuePair<IExportContext2, Dictionary<string, string>>> savedValues = new List<KeyValuePair<IExportContext2, Dictionary<string, string>>>();

        private bool disposed;

        public InheritedValueScope(ObjectDefinition oldBase, ObjectDefinition newBase, IEnumerable<IExportContext2> instances)
        {
            this.newBase = newBase;
            if (oldBase == null || instances == null)
            {
                return;
            }
            List<string> names = new List<string>();
            foreach (PropertyDefinition property in oldBase.GetRootPropertyGroup().GetProperties())
            {
                names.Add(property.Name);
            }
            foreach (IExportContext2 instance in instances)
            {
                if (instance == null || instance.PropertyValues == null)
                {
                    continue;
                }
                Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string name in names)
                {
                    string text = instance.PropertyValues.GetStringValue(name);
                    if (text != null)
                    {
                        values[name] = text;
                    }
                }
                savedValues.Add(new KeyValuePair<IExportContext2, Dictionary<string, string>>(instance, values));
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            if (newBase == null)
            {
                return;
            }
            HashSet<string> kept = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (PropertyDefinition property in newBase.GetRootPropertyGroup().GetProperties())
            {
                kept.Add(property.Name);
            }
            foreach (KeyValuePair<IExportContext2, Dictionary<string, string>> entry in savedValues)
            {
                if (entry.Key.PropertyValues == null)
                {
                    continue;
                }
                foreach (KeyValuePair<string, string> value in entry.Value)
                {
                    if (kept.Contains(value.Key))
                    {
                        entry.Key.PropertyValues.Set(value.Key, value.Value);
                    }
                }
            }
        }
    }
}
