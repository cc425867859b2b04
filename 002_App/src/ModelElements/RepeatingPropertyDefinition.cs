/*
 * Defines a repeat-group property: its value is a list of rows, and each row holds values for a
 * nested set of property definitions. Default rows are kept as DefaultTuple lists per property
 * group, and the repeat group reads them from and writes them to XML, shows them in the property
 * grid and resolves tokens at run time. LoadDefaultValueFrom and RestoreDefaultValue swap tuple
 * lists and return reversible tokens, so undo and redo are repeated calls with the returned value.
 * ListDefinitionSynchronizer keeps a root property group aligned index-for-index with a
 * RepeatGroup's rows by handling ListChanged, and uses nesting counters to mute that handler while
 * its own or staged edits run. RepeatGroupGridItems adapts one tuple list to the grid collection
 * interface and forwards the definition's rename and removal as collection events.
 */
using Localization;
using Bindings;
using PropertyGrid2;
using ComponentExtensions;
using Properties2;
using ModelElements;
using Tables;
using System;
using System.Xml;
using Expressions2;
using AllocationModel;
using Xml;
using System.Linq;
using System.Collections.Generic;
using Dorvetec.Containers;
using GalteZa;
using Dorvetec;
using LogExpressions;
using Storage;
using Textures;
using System.ComponentModel;
using Calendars;
using Support;
using Constraints;
using PropertyGrid;
using ExecutionContext = Calendars.ExecutionContext;

namespace ModelElements
{
	/// <summary>
	/// Nested definitions live in Definitions, and the default rows live in DefaultTuples or in
	/// per-group PropertyBagNode lists.
	/// </summary>
	[PropertyDefinitionName("RepeatingProperty")]
	class RepeatingPropertyDefinition : PropertyDefinition, IRepeatGroupPropertyDefinition
	{
		/// <summary>
		/// Built in the constructor with the owner and this definition as parent, and exposed
		/// through PropertyDefinitions under the interface type.
		/// </summary>
		public ContextFlags Definitions;
		public IPropertyDefinitions PropertyDefinitions
		{
			get
			{
				return Definitions;
			}
		}

		/// <summary>
		/// Visits only the nested definitions whose IsOwnedBy matches the group's current Owner and
		/// skips the rest.
		/// </summary>
		public void ForEachOwnedDefinition(System.Action<PropertyDefinition> action)
		{
			Definitions.ForEachDefinition(delegate(PropertyDefinition definition)
			{
				if (definition.IsOwnedBy(Definitions.Owner))
				{
					action(definition);
				}
			});
		}

		/// <summary>
		/// Definition-level default rows, used when the property group is ParentGroup or when no
		/// group node supplies a list.
		/// </summary>
		DefaultTupleCollection defaultTuples;

		bool expandedByDefault;

		/// <summary>
		/// Whether the rows of this repeat group are shown expanded in the property grid when it opens.
		/// </summary>
		public bool IsExpandedByDefault()
		{
			return expandedByDefault;
		}

		/// <summary>
		/// Changed is raised with the property name so that grid and model listeners see the new
		/// flag.
		/// </summary>
		public void SetExpandedByDefault(bool value)
		{
			expandedByDefault = value;
			Changed("ExpandedByDefault", null);
		}

		/// <summary>
		/// Both collections receive this definition as their parent, so they exist before any XML
		/// read or grid call.
		/// </summary>
		public RepeatingPropertyDefinition(string name, Bindings.ObjectDefinition owner)
			: base(name)
		{
			DefaultTuples = new DefaultTupleCollection(this);
			Definitions = new ContextFlags(owner, this);

		}

		/// <summary>
		/// Only the nested group is re-owned, and ForEachOwnedDefinition filters against this new
		/// owner afterwards.
		/// </summary>
		public void SetOwner(Bindings.ObjectDefinition owner)
		{
			Definitions.SetOwner(owner);

		}

		/// <summary>
		/// Every table row gets its own RepeatGroup value bound to this definition.
		/// </summary>
		public override PropertyInstance CreateInstance(TableRow row)
		{
			return new RepeatGroup(this, row);

		}

		public override string GetGridObjectClassName()
		{
			return ResourceStrings.RepeatingPropertyClassName();

		}

		public override string GetGridObjectDescription()
		{
			return ResourceStrings.RepeatingPropertyClassDescription();

		}

		/// <summary>
		/// Shows the row count through a localized format. A null tuple list counts as 0.
		/// </summary>
		string GetDefaultTuplesText(ContextFlags propertyGroup)
		{
			return string.Format(ResourceStrings.RepeatGroupValueFormat(), GetTupleList(propertyGroup)?.Count ?? 0);
		}

		/// <summary>
		/// Adds a read-only button item that shows the tuple count and opens RepeatGroupGridItems
		/// over the group's list. It also adds a child list item for the use-zero-tuples flag. The
		/// text setter is a no-op, so the count can only change through the opened collection.
		/// </summary>
		public override TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition objectDefinition)
		{
			TreeItemList result = this.BuildGridPropertyItemList(items, objectDefinition);

			// With no object definition, the group is null, and every later GetTupleList call
			// receives null.
			ContextFlags propertyGroup;
			if (objectDefinition != null)
				propertyGroup = objectDefinition.GetPropertyGroupDefinition(Group.GroupKey);
			else
				propertyGroup = null;

			TreeItem category = items.FindOrAdd(ResourceStrings.CategoryName_Value);
			TreeItem defaultTuplesItem = new TreeItem(ResourceStrings.PropertyDefaultTuples(), category, GetDefaultTuplesText(propertyGroup), GetDefaultTuplesText(propertyGroup), PropertyGridFeel.button, ResourceStrings.PropertyDefaultTuplesDescription(), new DelegatedProperty<string>(() => GetDefaultTuplesText(propertyGroup), 
			(string text) => { }, () => new RepeatGroupGridItems(this, GetTupleList(propertyGroup))));

			defaultTuplesItem.SetReadOnly(true);
		 	// Each getter and setter calls GetTupleList again instead of caching the list, so it
		 	// follows whichever list the group holds at that moment. The one predicate passed is
		 	// true only when that list exists and is empty.
		 	TreeItem useZeroTuplesItem = new TreeItem(ResourceStrings.PropertyUseZeroTuplesWhenInstantiatingName(), defaultTuplesItem, GetTupleList(propertyGroup)?.GetUseZeroTuples() ?? false, false, PropertyGridFeel.list, ResourceStrings.PropertyUseZeroTuplesWhenInstantiatingDescription(), new DelegatedProperty<bool>(() => GetTupleList(propertyGroup)?.GetUseZeroTuples() ?? false, delegate(bool useZeroTuples)
			{
				GetTupleList(propertyGroup)?.SetUseZeroTuples(useZeroTuples);
			}, null, null, null, () => GetTupleList(propertyGroup) != null && GetTupleList(propertyGroup).Count == 0, null, null, null));
			useZeroTuplesItem.SetReadOnly(true);

			// The flag item is added to the top-level items even though its parent is
			// defaultTuplesItem.
			items.Add(useZeroTuplesItem);

			// The default-tuples item is placed directly after the default-value item, found by
			// its localized display name.
			int index = CollectionHelper.FindIndex<TreeItem>(items, item => item.DisplayName == ResourceStrings.PropertyDefaultValueName());


			items.Insert(index + 1, defaultTuplesItem);

			return result;

		}



		public override int IconIndex
		{
			get
			{
				return 7;

			}
		}

		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;

				using (List<PropertyDefinition>.Enumerator enumerator = Definitions.GetDefinitionEnumerator())
				{
					while (enumerator.MoveNext())
					{
						enumerator.Current.SetParentName(value);
					}
				}
			}

		}

		/// <summary>
		/// Order: base body, then nested definitions, then default tuples. ReadXmlBody checks
		/// readers in the same order.
		/// </summary>
		protected override void WriteXmlBody(System.Xml.XmlWriter
			writer, ItemsDocumentWriter context)
		{
			base.WriteXmlBody(writer, context);

			Definitions.WriteXml(writer, context, (Func<PropertyDefinition, bool>)null, false);
			DefaultTuples.WriteXml(writer, context);
		}

		protected override bool ReadXmlBody(System.Xml.XmlReader
			reader, XmlReadContext context, INameValidator nameValidator)
		{
			// Each reader tries to consume the current element, and the first that claims it ends
			// the call. False means no part recognised it.
			if (base.ReadXmlBody(reader, context, nameValidator))
			{
				return true;
			}
			if (Definitions.ReadXml(reader, context, nameValidator, true))
			{
				return true;
			}
			if (DefaultTuples.ReadXml(reader, context, this))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Looks up this property's value by PropertyIndex in the run space's element definition. A
		/// value that is not a RepeatGroup yields a key with both parts null.
		/// </summary>
		public ResolutionKey ResolveToken(ExecutionContext tokenRunSpace, ObjectRunSpace
			runSpace)
		{
			RepeatGroup repeatingPropertyValue = runSpace.ElementDefinition.PropertyValues[PropertyIndex] as RepeatGroup;
			if (repeatingPropertyValue != null)
			{
				return repeatingPropertyValue.Resolve(tokenRunSpace, runSpace);
			}


			return new ResolutionKey(null, null);

		}

		/// <summary>
		/// With a token run space, the row index is resolved through table-row references. These
		/// come from the PopulationAgent when the associated run space is one, otherwise from the
		/// token run space itself. Without one, the RepeatGroup value is evaluated against the
		/// parent run space, and a value that is not a RepeatGroup gives 0.0.
		/// </summary>
		internal double EvaluateToken(ExecutionContext tokenRunSpace, ObjectRunSpace runSpace)
		{
			if (tokenRunSpace != null)
			{
				PopulationAgent agent = tokenRunSpace.AssociatedObjectRunSpace as PopulationAgent;
				if (agent != null)
				{
					return agent.tableRowReferences.ResolveTableIndex(this, tokenRunSpace, runSpace);
				}
				return tokenRunSpace.GetTableRowReferences().ResolveTableIndex(this, tokenRunSpace, runSpace);
			}
			RepeatGroup repeatingPropertyValue = runSpace.ElementDefinition.PropertyValues[PropertyIndex] as RepeatGroup;
			if (repeatingPropertyValue != null)
			{
				return repeatingPropertyValue.Evaluate(null, runSpace.ParentRunSpace, null);
			}
			return 0.0;
		}

		public override void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, Storage.ObjectDefinition
			context)
		{
			// Unless tables are requested, each nested definition visible in Definitions is
			// offered as a preferred, marked property choice ahead of the base choices.
			if (!options.HasFlag(AutoCompleteOptions.IncludeTables))
			{
				using (List<PropertyDefinition>.Enumerator enumerator = Definitions.GetDefinitionEnumerator())
				{
					while (enumerator.MoveNext())
					{
						PropertyDefinition item = enumerator.Current;
						if (item.IsVisibleIn(Definitions))
						{
							AutoCompleteChoice choice = new AutoCompleteChoice(item.Name, AutoCompleteChoiceType.Property, 0, item.Description, null);
							choice.SetPreferred(true);
							choice.SetMarked(true);
							choices.Add(choice);
						}
					}
				}
			}
			base.GetAutoCompleteChoices(choices, options, context);
		}

		/// <summary>
		/// Searches only the nested definitions. The flags and context are not used.
		/// </summary>
		public override IAutoCompleteProvider GetAutoCompleteObject(string name, AutoCompleteOptions flags, Storage.ObjectDefinition context)
		{
			return Definitions.FindAutoCompleteObject(name, FactoryFlag.Flag0);
		}

		public override System.Type NativeObjectType
		{
			get { return typeof(RowBindingList); }
		}

		internal DefaultTupleCollection DefaultTuples
		{
			get
			{
				return defaultTuples;
			}
			set
			{
				defaultTuples = value;
			}
		}

		/// <summary>
		/// Renames the key oldName to the definition's current name in every tuple of the group's
		/// list, so call it after the rename has taken effect.
		/// </summary>
		public void SetTupleValue(PropertyDefinition definition, string oldName, ContextFlags propertyGroup)
		{
			foreach (DefaultTuple tuple in GetTupleList(propertyGroup))
			{
				tuple.RenameKey(oldName, definition.Name);
			}
		}

		/// <summary>
		/// Writes one row with this property's name and the given value. It then writes each
		/// tuple's ordered name/value pairs under an indexed prefix: with Name "Items" and two
		/// tuples, the prefixes are "Items[0]" and "Items[1]". Tuples come from GetTuples, so
		/// values inherited from parent nodes are exported too.
		/// </summary>
		public void ExportGroupValues(ContextFlags propertyGroup, PropertyRowCollection rows, string value)
		{
			DefaultTupleCollection tuples = this.GetTuples(propertyGroup);
			PropertyRow row = rows.AddNew() as PropertyRow;
			if (row != null)
			{
				row.SetName(Name);
				row.CellValue = value;
			}
			if (tuples != null)
			{
				int num = 0;
				foreach (DefaultTuple item in tuples)
				{
					foreach (System.Tuple<string, string> item2 in item.GetOrderedTuples())
					{
						PropertyDefinition.ExportValue(rows, $"{string.Empty}{Name}[{num}]", item2.Item1, item2.Item2);
					}
					num++;
				}
			}
		}

		public DefaultTupleCollection GetTuples(ContextFlags propertyGroup)
		{
			PropertyBagNode node;
			return this.FindTuples(propertyGroup, out node);
		}

		/// <summary>
		/// Walks from the group's node up through its parents. The first list that is non-empty or
		/// flagged use-zero-tuples wins, and an empty unflagged list falls through. If none
		/// matches, DefaultTuples is returned and node ends up null.
		/// </summary>
		public DefaultTupleCollection FindTuples(ContextFlags propertyGroup, out PropertyBagNode node)
		{
			node = this.GetPropertyNode(PropertyIndex, propertyGroup);

			while (node != null)
			{
				if (node.GetDefaultTuples() != null)
				{
					if (node.GetDefaultTuples().Count > 0 || node.GetDefaultTuples().GetUseZeroTuples())
					{
						return node.GetDefaultTuples();
					}
				}
				node = node.GetParent();
			}
			return DefaultTuples;
		}

		/// <summary>
		/// Unlike FindTuples, this does not inherit. The owning group uses DefaultTuples, and any
		/// other group gets its node's own list, even an empty one, whatever GetDefaultTuples
		/// returns. DefaultTuples is used only when the group has no node.
		/// </summary>
		public DefaultTupleCollection GetTupleList(ContextFlags propertyGroup)
		{
			if (propertyGroup == ParentGroup)
			{
				return DefaultTuples;
			}
			PropertyBagNode node = this.GetPropertyNode(PropertyIndex, propertyGroup);
			if (node != null)
			{
				return node.GetDefaultTuples();
			}
			return DefaultTuples;
		}

		/// <summary>
		/// Replaces the group's tuple list with one tuple per row of the instance. It returns an
		/// undo token (previous tuples, new tuples, group, base default value, previous use-zero
		/// flag) for RestoreDefaultValue. An instance that is not a RepeatGroup returns only the
		/// base value.
		/// </summary>
		public override object LoadDefaultValueFrom(PropertyInstance instance, ContextFlags propertyGroup)
		{
			object defaultValue = base.LoadDefaultValueFrom(instance, propertyGroup);

			DefaultTuple[] previousTuples = null;
			DefaultTuple[] newTuples = null;

			RepeatGroup propertyValue = instance as RepeatGroup;
			if (propertyValue != null)
			{
				IEnumerable<DefaultTuple> enumerable = propertyValue.Rows.OfType<TableRow>().Select(CreateDefaultTuple);
				DefaultTupleCollection tupleList = this.GetTupleList(propertyGroup);
				// The previous entries are copied before Clear so the token can put them back.
				previousTuples = Enumerable.ToArray<DefaultTuple>(tupleList.OfType<DefaultTuple>());
				newTuples = Enumerable.ToArray(enumerable);

				tupleList.Clear();
				foreach (DefaultTuple tuple in enumerable)
				{
					tupleList.Add(tuple);
				}
				bool useZeroTuples = tupleList.GetUseZeroTuples();
				// With no rows, the flag is set so FindTuples treats the empty list as a
				// deliberate default rather than falling through to a parent.
				if (!Enumerable.Any<DefaultTuple>(enumerable))
				{
					tupleList.SetUseZeroTuples(true);
				}
				return Tuple.Create<DefaultTuple[], DefaultTuple[], ContextFlags, object, bool>(previousTuples, newTuples, propertyGroup, defaultValue, useZeroTuples);
			}
			return defaultValue;
		}

		/// <summary>
		/// Restores the previous tuples and flag, then the base default. The returned token has the
		/// two tuple arrays swapped and holds the flag as it stood before this call, so passing it
		/// back re-applies the newer tuples. An argument that is not such a token gives null.
		/// </summary>
		public override object RestoreDefaultValue(object possibleTuple)
		{
			Tuple<DefaultTuple[], DefaultTuple[], ContextFlags, object, bool> tuple = possibleTuple as Tuple<DefaultTuple[], DefaultTuple[], ContextFlags, object, bool>;
			if (tuple != null)
			{
				DefaultTuple[] previousTuples = tuple.Item1;
				DefaultTuple[] newTuples = tuple.Item2;
				ContextFlags propertyGroup = tuple.Item3;
				object defaultValue = tuple.Item4;
				bool useZeroTuples = tuple.Item5;

				DefaultTupleCollection tupleList = this.GetTupleList(propertyGroup);

				tupleList.Clear();
				if (previousTuples != null)
				{
					foreach (DefaultTuple previousTuple in previousTuples)
					{
						tupleList.Add(previousTuple);
					}
				}
				bool result = tupleList.GetUseZeroTuples();

				tupleList.SetUseZeroTuples(useZeroTuples);

				defaultValue = base.RestoreDefaultValue(defaultValue);
				return Tuple.Create<DefaultTuple[], DefaultTuple[], ContextFlags, object, bool>(newTuples, previousTuples, propertyGroup, defaultValue, result);
			}
			return null;
		}

		/// <summary>
		/// RepeatGroupGridItems forwards this event as its Deleted event.
		/// </summary>
		public override void NotifyPropertyRemoved()
		{
			this.PropertyRemoved?.Invoke(this, EventArgs.Empty);
		}

		public event System.EventHandler PropertyRemoved;

		/// <summary>
		/// Callers passing a group that is not a ContextFlags reach GetTupleList with null.
		/// </summary>
		public IRepeatGroupDefaultTuples GetDefaultTuples(IPropertyDefinitions propDefs)
		{
			return this.GetTupleList(propDefs as ContextFlags);


		}



		/// <summary>
		/// Each property instance in the row writes its initial value into a temporary row
		/// collection with an empty prefix. Every resulting name/value pair is then stored on the
		/// new tuple.
		/// </summary>
		private DefaultTuple CreateDefaultTuple(TableRow row)
		{
			DefaultTuple tuple = new DefaultTuple(this);
			PropertyRowCollection rows = new PropertyRowCollection(null, true, null, null);
			using (List<PropertyInstance>.Enumerator enumerator = row.GetPropertyInstances().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.LoadInitialPropertyValue(rows, string.Empty, PropertyInstance.InstanceDefaults.Default);
				}
			}
			foreach (PropertyRow item2 in rows.GetRowsView())
			{
				tuple.SetValueFor(item2.GetName(), item2.CellValue);

			}
			return tuple;

		}
	}
}
namespace ModelElements
{
	/// <summary>
	/// Keeps root-group definition i paired with row i of the RepeatGroup. Subclasses decide how a
	/// definition is made and updated from a row and when a row needs a different definition type.
	/// </summary>
	abstract class ListDefinitionSynchronizer : Bindings.ObjectDefinition
	{
		private readonly RepeatGroup repeatGroup;
		/// <summary>
		/// Each counter mutes one ListChanged case (add, remove, change) while the synchronizer
		/// makes its own edits or waits for a staged one to finish.
		/// </summary>
		private NestingCounter addSuppression = new NestingCounter(null);
		private NestingCounter removeSuppression = new NestingCounter(null);

		/// <summary>
		/// Set by StageSnapshot and handed out exactly once by TakePendingSnapshot.
		/// </summary>
		private object pendingSnapshot;

		private NestingCounter changeSuppression = new NestingCounter(null);
		protected abstract PropertyDefinition CreateDefinition(TableRow aggregatedElement);
		protected abstract void UpdateDefinition(PropertyDefinition definition, TableRow aggregatedElement);
		protected abstract bool NeedsDifferentType(TableRow datum, PropertyDefinition definition);

		public ListDefinitionSynchronizer(string name, RepeatGroup aggregator, ServiceContainer node)
			: base(name, node)
		{
			repeatGroup = aggregator;
			repeatGroup.Rows.ListChanged += new System.ComponentModel.ListChangedEventHandler(OnRowsListChanged);
		}
		/// <summary>
		/// Mirrors row changes by index: an added row inserts a new definition, a changed row
		/// updates its definition, and a deleted row removes it. Other change types are ignored.
		/// </summary>
		private void OnRowsListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
		{
			switch (e.ListChangedType)
			{
				case System.ComponentModel.ListChangedType.ItemAdded:
					{
						if (!addSuppression.IsActive)
						{
							PropertyDefinition definition = this.CreateDefinition(repeatGroup.Rows[e.NewIndex]);
							GetRootPropertyGroup().Insert(e.NewIndex, definition);
						}

						break;
					}
				case System.ComponentModel.ListChangedType.ItemChanged:
					{
						if (!changeSuppression.IsActive)
						{
							this.UpdateDefinition(GetRootPropertyGroup()[e.NewIndex], repeatGroup.Rows[e.NewIndex]);
						}

						break;
					}
				case System.ComponentModel.ListChangedType.ItemDeleted:
					{
						if (!removeSuppression.IsActive)
						{
							GetRootPropertyGroup().RemoveAt(e.NewIndex);
						}

						break;
					}
			}
		}

	/// <summary>
	/// With no snapshot, it acts only if the row needs a different definition type. In that case it
	/// removes the old definition with its values, inserts a freshly created one, copies the saved
	/// values into the new slot of each row and returns the snapshot. With a snapshot, it captures
	/// the current definition and reinserts the snapshot's one, returning the capture, so
	/// alternating calls swap them back and forth.
	/// </summary>
	internal object ReplaceValue(int index, object snapshotObject)
	{
		if (snapshotObject == null)
		{
			if (this.NeedsDifferentType(this.repeatGroup.Rows[index], this.GetRootPropertyGroup()[index]))
			{
				RepeatGroupSnapshot snapshot = null;
				using (this.removeSuppression.CreateScope())
				{
					snapshot = this.CaptureSnapshot(index);
				}
				using (this.addSuppression.CreateScope())
				{
					PropertyDefinition definition = this.CreateDefinition(this.repeatGroup.Rows[index]);
					this.GetRootPropertyGroup().Insert(index, definition);
					foreach (System.Collections.Generic.KeyValuePair<TableRow, IStringValueSource> keyValuePair in snapshot.values)
					{
						// Each TableRow is indexed by definition position, so this writes the
						// saved string value into the new definition's cell.
						keyValuePair.Key[index].StringValue = keyValuePair.Value.PropertyStringValue;
					}
				}
				return snapshot;
			}
			return null;
		}
		RepeatGroupSnapshot snapshotValue = snapshotObject as RepeatGroupSnapshot;
		if (snapshotValue == null)
		{
			return null;
		}
		object result = null;
		using (this.removeSuppression.CreateScope())
		{
			result = this.CaptureSnapshot(index);
		}
		using (this.addSuppression.CreateScope())
		{
			this.GetRootPropertyGroup().InsertWithValues(snapshotValue.index, snapshotValue.definition, snapshotValue.values);
		}
		return result;
	}
	/// <summary>
	/// addSuppression stays entered until CommitAdd, so any ItemAdded raised in between does not
	/// insert a second definition.
	/// </summary>
	internal void RestoreSnapshot(object snapshotObject)
	{
		RepeatGroupSnapshot snapshotValue = snapshotObject as RepeatGroupSnapshot;
		if (snapshotValue != null)
		{
			this.addSuppression.Enter();
			this.GetRootPropertyGroup().InsertWithValues(snapshotValue.index, snapshotValue.definition, snapshotValue.values);
		}
	}
	/// <summary>
	/// Exits only when active, so an unmatched call does nothing. It always returns null.
	/// </summary>
	internal object CommitAdd()
	{
		if (this.addSuppression.IsActive)
		{
			this.addSuppression.Exit();
		}
		return null;
	}
	/// <summary>
	/// Removes the definition at index, collecting each row's value for it into a dictionary, and
	/// returns both with the index.
	/// </summary>
	private RepeatGroupSnapshot CaptureSnapshot(int index)
	{
		System.Collections.Generic.Dictionary<TableRow, IStringValueSource> values = new System.Collections.Generic.Dictionary<TableRow, IStringValueSource>();
		PropertyDefinition definition = this.GetRootPropertyGroup()[index];
		this.GetRootPropertyGroup().RemoveWithValues(index, values, false);
		return new RepeatGroupSnapshot(index, definition, values);
	}
	/// <summary>
	/// Removes the definition now and leaves removeSuppression entered, so the ItemDeleted raised
	/// for the row afterwards is ignored. TakePendingSnapshot closes the pair.
	/// </summary>
	internal void StageSnapshot(object sender, int index)
	{
		this.removeSuppression.Enter();
		this.pendingSnapshot = this.CaptureSnapshot(index);
	}
	/// <summary>
	/// Returns null when nothing is staged. Otherwise it exits the suppression and clears the
	/// field, so a snapshot is handed out only once.
	/// </summary>
	internal object TakePendingSnapshot()
	{
		if (this.removeSuppression.IsActive)
		{
			this.removeSuppression.Exit();
			object snapshot = this.pendingSnapshot;
			this.pendingSnapshot = null;
			return snapshot;
		}
		return null;
	}
	/// <summary>
	/// changeSuppression stays entered until CommitMove, so ItemChanged events raised during the
	/// move do not update definitions at shifted indices.
	/// </summary>
	internal void MoveDefinition(int fromIndex, int toIndex)
	{
		this.changeSuppression.Enter();
		this.GetRootPropertyGroup().Move(fromIndex, toIndex);
	}
	internal void CommitMove()
	{
		if (this.changeSuppression.IsActive)
		{
			this.changeSuppression.Exit();
		}
	}
	/// <summary>
	/// Holds what CaptureSnapshot removed, which is enough for InsertWithValues to put it back at
	/// the same index.
	/// </summary>
	private class RepeatGroupSnapshot
	{
		public readonly int index;
		public readonly PropertyDefinition definition;
		public readonly System.Collections.Generic.Dictionary<TableRow, IStringValueSource> values;
		public RepeatGroupSnapshot(int index, PropertyDefinition definition, System.Collections.Generic.Dictionary<TableRow, IStringValueSource> values)
		{
			this.index = index;
			this.definition = definition;
			this.values = values;
		}
	}
	}
}
namespace Bindings
{
	/// <summary>
	/// Edits made through the grid act directly on the wrapped tuple list and are reported through
	/// the row events.
	/// </summary>
	class RepeatGroupGridItems : IGridObjectCollection
	{
		private readonly RepeatingPropertyDefinition definition;
		private readonly DefaultTupleCollection tuples;
		public RepeatGroupGridItems(RepeatingPropertyDefinition definition, DefaultTupleCollection tuples)
		{
			this.definition = definition;
			this.tuples = tuples;
		}
		public IGridObject this[int index]
		{
			get
			{
				return this.tuples[index];
			}
		}
		public int Count
		{
			get
			{
				return this.tuples.Count;
			}
		}
		public string CollectionNameFormat
		{
			get
			{
				// The localized format is filled with the definition's name, and " {0}" is
				// appended as a placeholder for the caller to fill.
				return string.Format(ResourceStrings.DefaultTuplesCollectionName(), this.definition.Name) + " {0}";
			}
		}
		private event System.EventHandler collectionNameChanged;
		/// <summary>
		/// Subscribing also hooks the definition's PropertyChanged, and the event is raised only
		/// for changes to "Name".
		/// </summary>
		public event System.EventHandler CollectionNameChanged
		{
			add
			{
				this.definition.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnDefinitionPropertyChanged);
				this.collectionNameChanged += value;
			}
			remove
			{
				this.definition.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.OnDefinitionPropertyChanged);
				this.collectionNameChanged -= value;
			}
		}
		private void OnDefinitionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Name")
			{
				this.collectionNameChanged?.Invoke(this, System.EventArgs.Empty);
			}
		}
		public bool CanAdd
		{
			get
			{
				return true;
			}
		}
		public bool CanRemove
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Appends an empty tuple and reports it at the last index.
		/// </summary>
		public IGridObject AddNew()
		{
			DefaultTuple tuple = new DefaultTuple(this.definition);
			this.tuples.Add(tuple);
			this.RowInserted?.Invoke(this, new RowInsertedEventArgs(tuple, this.tuples.Count - 1));
			return tuple;
		}
		public void FinishEdits()
		{
		}
		public System.Collections.Generic.IEnumerator<IGridObject> GetEnumerator()
		{
			return this.tuples.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.tuples.GetEnumerator();
		}
		/// <summary>
		/// Items that are not DefaultTuples are ignored. The state argument is unused, and the
		/// return value is always null.
		/// </summary>
		public object Insert(int index, IGridObject item, object state)
		{
			DefaultTuple tuple = item as DefaultTuple;
			if (tuple != null)
			{
				this.tuples.Insert(index, tuple);
				this.RowInserted?.Invoke(this, new RowInsertedEventArgs(item, index));
			}
			return null;
		}
		public object Remove(IGridObject item, object state)
		{
			DefaultTuple tuple = item as DefaultTuple;
			if (tuple != null)
			{
				this.tuples.Remove(tuple);
				this.RowRemoved?.Invoke(this, new RowRemovedEventArgs(item));
			}
			return null;
		}
		/// <summary>
		/// Exchanges the two entries in place and reports both indices.
		/// </summary>
		public void Swap(int first, int second)
		{
			DefaultTuple value = this.tuples[first];
			DefaultTuple value2 = this.tuples[second];
			this.tuples[first] = value2;
			this.tuples[second] = value;
			this.RowsSwapped?.Invoke(this, new RowsSwappedEventArgs(first, second));
		}
		/// <summary>
		/// The wrapped tuple list itself serves as the identity key.
		/// </summary>
		public object KeyObject
		{
			get
			{
				return this.tuples;
			}
		}
		private event System.EventHandler deleted;
		/// <summary>
		/// Raised when the definition reports PropertyRemoved through NotifyPropertyRemoved.
		/// </summary>
		public event System.EventHandler Deleted
		{
			add
			{
				this.definition.PropertyRemoved += new System.EventHandler(this.OnDefinitionRemoved);
				this.deleted += value;
			}
			remove
			{
				this.definition.PropertyRemoved -= new System.EventHandler(this.OnDefinitionRemoved);
				this.deleted -= value;
			}
		}
		private void OnDefinitionRemoved(object sender, System.EventArgs e)
		{
			this.deleted?.Invoke(this, System.EventArgs.Empty);
		}
		public event System.EventHandler<RowInsertedEventArgs> RowInserted;
		public event System.EventHandler<RowRemovedEventArgs> RowRemoved;
		public event System.EventHandler<RowsSwappedEventArgs> RowsSwapped;
	}
}
