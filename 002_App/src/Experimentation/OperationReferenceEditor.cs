/*
 * Lets a property grid edit a text value that names a rate table, with an edit-list editor that
 * reads and writes the raw text. CompileValue checks that text and caches the matching table,
 * which then drives the displayed string, the object value and the handling of table changes.
 */
using System.Collections.ObjectModel;

namespace Experimentation
{
	internal class OperationReferenceEditor : Properties2.PropertyInstance
	{
		/// <summary>
		/// Set only by CompileValue on a name match; it stays null for a blank value, a property
		/// reference or an unmatched name.
		/// </summary>
		private Calendars.RateTable rateTable;

		public OperationReferenceEditor(Properties2.PropertyDefinition y, Bindings.TableRow z)
			: base(y, z)
		{
		}

		public override PropertyGrid.TreeItem GetGridItemProperties(Bindings.ContextFlags y)
		{
			return new PropertyGrid.TreeItem(GetDefinition().Name, GetDefinition().GetCategory(y), RawValue, GetDisplayValue(y), Dorvetec.PropertyGridFeel.editlist, GetDefinition().GetDisplayName(y), GetDefinition().GetDescription(y, false), new Properties2.ReferenceProperty<string>(this, GetEditValue, SetEditValue, null, GetCandidatePropertyReferences));
		}

		public override string StringValue
		{
			get
			{
				// Once a table is matched, the grid shows its actual name rather than the typed
				// text.
				if (rateTable != null)
				{
					return rateTable.Name;
				}
				return RawValue;
			}
			set
			{
				RawValue = value;
			}
		}

		public override string CompileValue()
		{
			ClearError();
			// Clearing first keeps a failed or blank compile from leaving a stale table behind.
			rateTable = null;
			string text = TrimEnumQualifier(StoredText);
			if (IsBlank())
			{
				if (GetDefinition().RequiredValue)
				{
					return Localization.ResourceStrings.ErrorPropertyValueIsRequired();
				}
				return null;
			}
			// A property reference is accepted without resolving any table, so rateTable stays
			// null.
			if (IsPropertyReference<RateTableReferenceProperty>(text, LookupScope.DPG))
			{
				return null;
			}
			ComponentExtensions.CollectionHelper.SequenceWrapper<Calendars.RateTable>.SequenceCursor cursor = ComponentExtensions.CollectionHelper.Wrap<Calendars.RateTable>((Collection<Calendars.RateTable>)GetOwningModel().GetBehaviorHelper()).GetEnumerator();
			try
			{
				while (cursor.MoveNext())
				{
					Calendars.RateTable item = cursor.Current;
					// The first table whose trimmed name matches ignoring case wins, so among
					// duplicate names the earliest one is kept.
					if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(TrimEnumQualifier(item.Name), text))
					{
						rateTable = item;
						return null;
					}
				}
			}
			finally
			{
				cursor.Dispose();
			}
			return Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound();
		}

		public override object GetObjectValue => rateTable;

		public Calendars.RateTable ResolveOperation(Calendars.ExecutionContext y, Storage.ObjectRunSpace z)
		{
			// The `as` cast yields null when the resolved object is not a rate table.
			return ResolveObjectValue(y, z, -1) as Calendars.RateTable;
		}

		public override void UpdateForParentObjectRateTableChange(Calendars.RateTable y, PropertyGrid.ChangeScope z)
		{
			// A Scope0 change to the very table this property matched only clears its error text;
			// every other change goes to the base handling.
			if (rateTable == y && z == PropertyGrid.ChangeScope.Scope0)
			{
				SetErrorText(null);
			}
			else
			{
				base.UpdateForParentObjectRateTableChange(y, z);
			}
		}

		private string GetEditValue()
		{
			return RawValue;
		}

		private void SetEditValue(string y)
		{
			RawValue = y;
		}
	}
}
