/*
 * Ordered list of a definition's input parameters that passes each insert, removal and replacement
 * on to the owning ObjectDefinition and then renumbers sample indices. Each owned parameter's
 * index equals its list position, which FindSampleAccumulator depends on. Owned parameters are
 * written inside an InputParameters element and read back through InputParameter.CreateFromXml.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Buffers;
using ComponentExtensions;
using Properties2;
using Storage;
using Xml;

#pragma warning disable 108

namespace PropertyGrid
{
   internal class InputParameterList : BindingList<InputParameter>
   {
      private const string ElementName = "InputParameters";

      private readonly ObjectDefinition owner;

      public InputParameterList(ObjectDefinition definition)
      {
         owner = definition;
      }

      /// <summary>
      /// Example: for [a owned, b not owned, c owned], a gets 0 and c gets 2; b keeps its own index
      /// but still takes position 1.
      /// </summary>
      internal void UpdateIndices()
      {
         int index = 0;
         foreach (InputParameter parameter in this)
         {
            if (parameter.IsOwnedBy(owner))
            {
               parameter.SetSampleIndex(index);
            }
            index++;
         }
      }

      protected override void InsertItem(int index, InputParameter parameter)
      {
         // The base insert comes first, so the list already holds the item when the owner and the
         // renumbering see it.
         base.InsertItem(index, parameter);
         owner.InsertInputParameter(parameter, index);
         UpdateIndices();
      }

      protected override void RemoveItem(int index)
      {
         InputParameter parameter = base[index];
         // The change notice is raised while the item is still at its index, before it is removed.
         OnListChanged(new RowChangedArgs(parameter, index));
         base.RemoveItem(index);
         owner.RemoveInputParameter(parameter);
         UpdateIndices();
      }

      public void ReplaceItem(int index, InputParameter parameter)
      {
         InputParameter previous = base[index];
         // The owner is told only when the reference differs; indices are renumbered either way.
         if (previous != parameter)
         {
            base[index] = parameter;
            owner.ReplaceInputParameter(index, previous, parameter);
         }
         UpdateIndices();
      }

      internal InputParameter FindByName(string name)
      {
         return this.FirstOrDefault((InputParameter parameter) => StringExtensions.IsSameIgnoreCaseAlt(parameter.Name, name));
      }

      public IEnumerable<InputParameter> FilterByName(string name)
      {
         return this.Where((InputParameter parameter) => StringExtensions.IsSameIgnoreCaseAlt(name, parameter.Name));
      }

      internal void WriteXml(XmlWriter writer, ItemsDocumentWriter documentWriter)
      {
         // An empty list writes nothing; a non-empty one always writes the wrapper, even if no
         // parameter in it is owned.
         if (Count > 0)
         {
            writer.WriteStartElement(ElementName);
            foreach (InputParameter item in Items)
            {
               if (item.IsOwnedBy(owner))
               {
                  item.WriteXml(writer);
               }
            }
            writer.WriteEndElement();
         }
      }

      public bool ReadXml(XmlReader reader, XmlReadContext context)
      {
         // Each child element goes to CreateFromXml; the handler reports whether any parameter
         // kind recognized it.
         return XmlFormatter.ReadSimpleElement(reader, ElementName, null, (XmlFormatter.ReadBodyHandler)((XmlReader element) => InputParameter.CreateFromXml(reader, context, owner) != null));
      }
   }
}
