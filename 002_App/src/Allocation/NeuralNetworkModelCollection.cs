/*
 * Keeps an ordered, bindable list of neural network models for one object definition and mirrors
 * each insert, removal and replacement into that owner with the same index. Name lookups scan in
 * list order and return the first match or null. Reading passes each child element to
 * NeuralNetworkModel.ReadXml with the owner, and writing emits only the models the owner itself
 * owns.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;
using GalteZa;
using Expressions2;
using Xml;
using PropertyGrid2;
using Buffers;
using Experimentation;
using Storage;
using Allocation;
using ComponentExtensions;
using Recording;

namespace Allocation
{
	internal class NeuralNetworkModelCollection: BindingList<NeuralNetworkModel>, INeuralNetworkModels
	{
		#region variables and constants
		private const string XmlElementName = "NeuralNetworkModels";
		private readonly ObjectDefinition owner;
		#endregion

		#region methods
		public NeuralNetworkModelCollection(ObjectDefinition whiteboard): base()
		{
			owner = whiteboard;
		}
		public ObjectDefinition Owner
		{
			get { return (owner); }
		}
		public NeuralNetworkModel FindByName(string name)
		{
			// Look up the model by name. Comparison is case-insensitive.
			foreach (NeuralNetworkModel v in this)
			{
				if (StringExtensions.IsSameIgnoreCaseAlt(v.Name, name))
				{
					return (v);
				}
			}
			return (null);
		}
		protected override void InsertItem(int index, NeuralNetworkModel item)
		{
			base.InsertItem(index, item);
			// Runs after the base insert, so the item already sits at index when the owner is told
			// about it.
			Owner.InsertNeuralNetwork(item, index);
		}
		protected override void RemoveItem(int index)
		{
			NeuralNetworkModel variable = this[index];
			// The RowChangedArgs notification is raised while the item is still in the list,
			// before the base removal and the owner update.
			this.OnListChanged(new RowChangedArgs(variable, index));
			base.RemoveItem(index);
			Owner.RemoveNeuralNetwork(variable);
		}
		public void ReplaceAt(int index, NeuralNetworkModel item)
		{
			NeuralNetworkModel oldItem = this[index];

			// Only make the assignment if the new value is different from the existing value.
			if ((object)oldItem != item)
			{
				// Assigning through the indexer replaces in place, so InsertItem and RemoveItem
				// are not invoked; the owner instead gets the old and new item in one
				// ReplaceNeuralNetwork call.
				this[index] = item;
				Owner.ReplaceNeuralNetwork(index, oldItem, item);
			}
		}
		#endregion

		#region indexer
		public GalteZa.INeuralNetworkModel this[string name]
		{
			get
			{
				// Unlike FindByName, this indexer rejects null and empty names before searching; a
				// name that matches nothing still returns null.
				if (name == null)
				{
					throw (new ArgumentNullException("name"));
				}
				if (name.Length == 0)
				{
					throw (new ArgumentException(NameValidator.EmptyNameMessage, "name"));
				}

				// Look up the model by name. Comparison is case-insensitive.
				foreach (NeuralNetworkModel v in this.Items)
				{
					if (StringExtensions.IsSameIgnoreCaseAlt(v.Name, name))
					{
						return (v);
					}
				}
				return (null);
			}
		}
		#endregion

		#region interfaces
		GalteZa.INeuralNetworkModel IDorvetecCollection<GalteZa.INeuralNetworkModel>.this[int index]
		{
			get { return this.Items[index]; }
		}
		IEnumerator<GalteZa.INeuralNetworkModel> IEnumerable<GalteZa.INeuralNetworkModel>.GetEnumerator()
		{
			return (new CastingEnumerator<NeuralNetworkModel, GalteZa.INeuralNetworkModel>(this.Items));
		}
		#endregion

		#region Serialization
		public bool ReadXml(XmlReader reader, XmlReadContext readerWriter)
		{
			return XmlFormatter.ReadSimpleElement(reader, XmlElementName, null,
				modelReader => (NeuralNetworkModel.ReadXml(reader, readerWriter, Owner) != null));
		}
		internal void WriteXml(XmlWriter writer, ItemsDocumentWriter readerWriter)
		{
			// An empty collection writes nothing, while a non-empty one always writes the wrapper
			// element, which stays empty if no model is owned by Owner.
			if (this.Count > 0)
			{
				writer.WriteStartElement(XmlElementName);
				foreach (NeuralNetworkModel v in this.Items)
				{
					// Only save the model if its owner is the collection owner.
					if (v.IsOwnedBy(Owner))
					{
						v.WriteXml(writer, readerWriter);
					}
				}
				writer.WriteEndElement();            
			}
		}
		#endregion
	}
}
