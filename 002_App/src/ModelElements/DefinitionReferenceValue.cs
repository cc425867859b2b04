/*
 * Treats a property cell's text as the name of an object definition. CompileValue resolves the
 * stored text into a definition and caches it in m_variableDefinition. StringValue,
 * GetObjectValue, GetDefinition and CollectReferencedObjects all read that cache, so they reflect
 * only the last CompileValue call.
 */
using Bindings;
using Localization;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Dorvetec;
using Storage;
using System;
using ObjectDefinition = Storage.ObjectDefinition;

namespace ModelElements
{
	#region Column Editors
	internal class DefinitionReferenceValue : PropertyInstance, IGridItemPropertySource
	{
		/// <summary>
		/// Null until CompileValue resolves a name, and again after any failed resolution.
		/// </summary>
		private Storage.ObjectDefinition m_variableDefinition = null;

		public DefinitionReferenceValue(ObjectTypePropertyDefinition definition, TableRow row)
			: base(definition, row)
		{
		}

		protected override PropertyGridFeel DefaultFeelName
		{
			get { return PropertyGridFeel.editlist; }
		}

		public override string StringValue
		{
			get
			{
				// Shows the model's reference name for the resolved definition, or its Name if
				// there is no owning model, or the raw text if nothing is resolved.
				if (m_variableDefinition != null)
				{
					ObjectDefinition referenceManager = GetOwningModel();
					if (referenceManager != null)
						return referenceManager.GetQueryHelper().GetReferenceNameForDefinition(m_variableDefinition);
					return m_variableDefinition.Name;
				}
				return base.StringValue;
			}
			set
			{
				base.StringValue = value;
			}
		}

		public override string CompileValue()
		{
			//  Remember the old variable definition.
			ObjectDefinition oldVarDef = m_variableDefinition;

			// Clear out the cache.
			ClearError();
			// Cleared first so every failing path leaves no stale reference.
			m_variableDefinition = null;

			string typedNameString = this.TrimEnumQualifier(this.StoredText);

			// An empty value is an error only when the property is required; otherwise it compiles
			// with no definition.
			if (this.expectRequiredValueThatIsEmpty(null))
			{
				if (PropertyDefinition.RequiredValue)
					return ResourceStrings.ErrorPropertyValueIsRequired();
				return null;
			}

			// Only undotted names are looked up, and only when the model has a Coordinator; "A.B"
			// splits into two parts, skips lookup and gets the not-found error.
			if (typedNameString.Split('.', StringSplitOptions.None).Length == 1 && GetOwningModel().Coordinator != null)
			{
				var selfReferenceColumn = GetOwningModel().FindLibraryDefinition(typedNameString, false);

				if (selfReferenceColumn != null)
				{
					m_variableDefinition = GetOwningModel().GetQueryHelper().FindDefinitionFor(selfReferenceColumn);
				}

				if (m_variableDefinition == null)
				{
					m_variableDefinition = GetOwningModel().GetQueryHelper().GetDefinitionByName(typedNameString);

				}

				// The last resort re-finds the previous definition when the typed name still
				// matches it.
				if (m_variableDefinition == null && oldVarDef != null && oldVarDef.Name == typedNameString)
				{
					m_variableDefinition = GetOwningModel().GetQueryHelper().FindDefinitionFor(oldVarDef);
				}

			}
			if (m_variableDefinition == null)
			{
				return ResourceStrings.ErrorTheSpecifiedNameWasNotFound();
			}
			return null;
		}

		public Storage.ObjectDefinition GetDefinition()
		{
			return m_variableDefinition;
		}

		public override object GetObjectValue
		{
			get { return m_variableDefinition; }
		}

		/// <summary>
		/// The cached definition is reported before the base class's references.
		/// </summary>
		public override void CollectReferencedObjects(IReferenceCollector collection)
		{
			if (m_variableDefinition != null)
				collection.ObjectReferenced(m_variableDefinition);
			base.CollectReferencedObjects(collection);
		}
	}
	#endregion
}
