using System.Collections.Generic;

namespace Properties2
{
    /// <summary>
    /// Values offered for a list property (<see cref="Definitions.BehaviorProperty"/>): the
    /// visible captions of its list's rows when the list has captions, otherwise the value of each
    /// row, in list order. A value compiles to the index of its row.
    /// </summary>
    internal class ListValueProvider : AllocationModel.IValueLookup
    {
        private readonly Definitions.BehaviorProperty property;

        public ListValueProvider(Definitions.BehaviorProperty property)
        {
            this.property = property;
        }

        public string[] GetValuesUnder(Storage.ObjectDefinition definition)
        {
            var values = new List<string>();
            if (property.captions != null)
            {
                for (int i = 0; i < property.captions.Length; i++)
                {
                    // Hidden captions stay selectable by typing but are not offered.
                    if (property.captionVisible == null || i >= property.captionVisible.Length || property.captionVisible[i])
                        values.Add(property.captions[i]);
                }
                return values.ToArray();
            }
            ModelElements.ObjectList list = property.ListType();
            if (list == null)
                return values.ToArray();
            foreach (Bindings.TableRow row in list.GetRowTable().Rows)
                values.Add(row[0].StringValue);
            return values.ToArray();
        }
    }
}
