/*
 * Defines the SetRow step and runs it, pointing a table row reference on either the running token
 * or an object or element at a chosen table row. SetRowStep declares six properties, and
 * SetRowStepInstance binds them by name before Execute reads them. Execute checks the optional
 * condition, resolves the target, can clear all of its row references, resolves the table, works
 * out and range-checks the row number, and then sets the reference. A group table takes a separate
 * path that requires a traveling entity and may also move the entity's sequence index. Every path
 * leaves through the primary exit. Loading code maps property names and defaults from older saved
 * files onto the current properties.
 */
using System;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Localization;
using Constraints;
using Definitions;
using Nodes;
using Storage;
using Properties;
using Properties2;
using Descriptors;
using LogExpressions;
using Bindings;
using Tables;
using AllocationModel;
using Xml;
using ComponentExtensions;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace App.Reservations
{
	/// <summary>
	/// StepDefinition implementation: SetRowStep.
	/// </summary>
    class SetRowStep : SingletonStepDefinition<SetRowStep>
	{
        /// <summary>
        /// The step is registered under the name "SetRow" and has no additional exits.
        /// </summary>
        public SetRowStep(ServiceContainer container) : base("SetRow", container, null)
		{
			SetDescription(ResourceStrings.StepDescriptionSetRow());

			TableDefinition2 tableName = new TableDefinition2( "TableName" );
			tableName.DisplayName =             ResourceStrings.SetRowTableNameDisplayName();
			tableName.Description =             ResourceStrings.SetRowTableNameDescription();
			tableName.CategoryName =            ResourceStrings.CategoryName_BasicLogic;
			tableName.DefaultString =           string.Empty;
			tableName.RequiredValue =           false;

			// Row to set, read as a real and floored in Execute; when it evaluates to 0 a default
			// row is used instead.
			ExpressionProperty rowNumber = new ExpressionProperty( "RowNumber" );
			rowNumber.DisplayName =             ResourceStrings.SetRowRowNumberDisplayName();
			rowNumber.Description =             ResourceStrings.SetRowRowNumberDescription();
			rowNumber.CategoryName =            ResourceStrings.CategoryName_BasicLogic;
			rowNumber.DefaultString =           string.Empty;
			rowNumber.RequiredValue =           false;
			
			EnumProperty objectType = new EnumProperty( "ObjectType" , typeof( SetTableObjectType ) );
			objectType.DisplayName =            ResourceStrings.SetRowObjectTypeDisplayName();
			objectType.Description =            ResourceStrings.SetRowObjectTypeDescription();
			objectType.CategoryName =           ResourceStrings.CategoryName_AdvancedOptions;
			objectType.DefaultString =          SetTableObjectType.ObjectOrElement.ToString();

			// Element to set the row on when ObjectType does not select the token; ObjectType is
			// its switch property.
			ElementReferenceProperty objectOrElement = new ElementReferenceProperty( "ObjectOrElement" );
			objectOrElement.DisplayName =       ResourceStrings.SetRowObjectOrElementDisplayName();
			objectOrElement.Description =       ResourceStrings.SetRowObjectOrElementDescription();
			objectOrElement.CategoryName =      ResourceStrings.CategoryName_AdvancedOptions;
			objectOrElement.DefaultString =     string.Empty;
			objectOrElement.RequiredValue =     false;
			objectOrElement.SwitchProperty =    objectType;
			objectOrElement.SetSwitchValue(3d);

			// Optional condition that Execute evaluates before doing anything else.
			ExpressionProperty setRowCondition = new ExpressionProperty( "SetRowCondition" );
			setRowCondition.DisplayName =       ResourceStrings.SetRowSetRowConditionDisplayName();
			setRowCondition.Description =       ResourceStrings.SetRowSetRowConditionDescription();
			setRowCondition.CategoryName =      ResourceStrings.CategoryName_AdvancedOptions;
			setRowCondition.DefaultString =     string.Empty;
			setRowCondition.RequiredValue =     false;
			
			// When true, Execute releases all of the target's existing row references before
			// setting the new one.
			BooleanPropertyDefinition unsetAllRowsFirst = new BooleanPropertyDefinition( "UnsetAllRowsFirst" );
			unsetAllRowsFirst.DisplayName =     ResourceStrings.SetRowUnsetAllRowsFirstDisplayName();
			unsetAllRowsFirst.Description =     ResourceStrings.SetRowUnsetAllRowsFirstDescription();
			unsetAllRowsFirst.CategoryName =    ResourceStrings.CategoryName_AdvancedOptions;
			unsetAllRowsFirst.DefaultBooleanValue = false;
			
			// Properties are added to the root group in this order; BindToPropertyInstances finds
			// them by name, so renaming one here requires the same change there.
			GetRootPropertyGroup().Add( tableName );
			GetRootPropertyGroup().Add( rowNumber );
			GetRootPropertyGroup().Add( objectType );
			GetRootPropertyGroup().Add( objectOrElement );
			GetRootPropertyGroup().Add( setRowCondition );
			GetRootPropertyGroup().Add( unsetAllRowsFirst );
		}

		/// <summary>
		/// IDefinition method implementation.  Creates an instance of the corresponding Step class.
		/// </summary>
		public override ObjectInstance CreateInstance(string name)
        {
            // Each instance takes the definition's Context as its service container.
            return new SetRowStepInstance(name, Context);
        }
    }

	/// <summary>
	/// StepInstance implementation: SetRowStepInstance.
	/// </summary>
    class SetRowStepInstance : SeededDefinitionBase<SetRowStep>
	{
		#region Bound Properties
		/// <summary>
		/// The bound fields are filled by BindToPropertyInstances; before that call, and for a name
		/// that is not found, they are null.
		/// </summary>
		private Tables.ChoiceArgument Prop_TableName;
		private NumericExpression Prop_RowNumber;
		private EnumGridProperty Prop_ObjectType;
		private ElementPropertyInstance Prop_ObjectOrElement;
		private NumericExpression Prop_SetRowCondition;
		private BoolExpression Prop_UnsetAllRowsFirst;
		
		#endregion

		public SetRowStepInstance(string name, ServiceContainer container) : base(name, container)
		{
		}

		/// <summary>
		/// Represents the bind to property instances for the SetRowStep step.
		/// </summary>
		protected override void BindToPropertyInstances()
		{
			// Each "as" cast yields null if the found property has a different type.
			Prop_TableName = propertyGroup.Find(p => p.Name == "TableName", FactoryFlag.Flag0) as ChoiceArgument;
			Prop_RowNumber = propertyGroup.Find(p => p.Name == "RowNumber", FactoryFlag.Flag0) as NumericExpression;
			Prop_ObjectType = propertyGroup.Find(p => p.Name == "ObjectType", FactoryFlag.Flag0) as EnumGridProperty;
			Prop_ObjectOrElement = propertyGroup.Find(p => p.Name == "ObjectOrElement", FactoryFlag.Flag0) as ElementPropertyInstance;
			Prop_SetRowCondition = propertyGroup.Find(p => p.Name == "SetRowCondition", FactoryFlag.Flag0) as NumericExpression;
			Prop_UnsetAllRowsFirst = propertyGroup.Find(p => p.Name == "UnsetAllRowsFirst", FactoryFlag.Flag0) as BoolExpression;
			// Runs after the fields are bound.
			base.BindToPropertyInstances();
		}

		public Tables.ChoiceArgument TableName { get { return Prop_TableName; } }

		public NumericExpression RowNumber { get { return Prop_RowNumber; } }

		public EnumGridProperty ObjectType { get { return Prop_ObjectType; } }

		public ElementPropertyInstance ObjectOrElement { get { return Prop_ObjectOrElement; } }

		public NumericExpression SetRowCondition { get { return Prop_SetRowCondition; } }

		public BoolExpression UnsetAllRowsFirst { get { return Prop_UnsetAllRowsFirst; } }

		/// <summary>
		/// Represents the Execute operation for the SetRowStep step.
		/// </summary>
		public override void Execute(TokenRunSpace2 token)
		{
            // Check the condition, if any.
            if (Prop_SetRowCondition.EvaluateAsDouble(token, token.ParentRunSpace) != 0.0 &&
                Prop_SetRowCondition.EvaluateAsReal(token, token.ParentRunSpace) <= 0.0)
            {
                // The step continues unless the first evaluation is nonzero and the real value is
                // 0 or less; in that case the token leaves without a table change.
                PrimaryExit.Execute(token, false);
                return;
            }

            // The object type decides both the target and which message and error texts are used
            // further down.
            SetTableObjectType objectTypeValue = (SetTableObjectType)Prop_ObjectType.GetEnumValue(token, token.ParentRunSpace);

            ElementRunSpace objectOrElement;
            if (objectTypeValue == SetTableObjectType.Token)
            {
                objectOrElement = token;
            }
            else
			{
				// The element is resolved through the ObjectType and ObjectOrElement properties; a
				// null result ends the step without an error.
				objectOrElement = ElementResolver.ResolveElementFromPropertyValue<ElementRunSpace>(token, Prop_ObjectType, Prop_ObjectOrElement, true, false);
			}
            if (objectOrElement == null ) 
			{
                PrimaryExit.Execute(token, false);
				return;
			}

            if (Prop_UnsetAllRowsFirst.ResolveBooleanValue(token, token.ParentRunSpace))
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(objectTypeValue == SetTableObjectType.Token ?
                        ResourceStrings.SetRowStepRemovingAllTableRowReferencesForToken() :
                        ResourceStrings.SetRowStepRemovingAllTableRowReferencesForObjectOrElement(),
                        objectOrElement.HierarchicalName);
                    token.traceMethod(token,
                        ScopeKind.Scope0,
                        message);
                }

                // Clears every table row reference held by the target, not just the one for this
                // step's table.
                objectOrElement.tableRowReferences.Release();
			}

			// Get the table for the object.
            ItemReference tableExp = ElementResolver.ResolveTarget(token, Prop_TableName, null);
			// A resolved target that is not a table ends the step silently through the primary
			// exit.
			if (!tableExp.IsTable())
			{
				PrimaryExit.Execute(token, false);
				return;
			}

            // The row count is taken with the target's own references, so it depends on the rows
            // the target currently sees.
            int rowCount = tableExp.GetRowCount(objectOrElement.tableRowReferences);

            // An empty table is reported as an error on the TableName property, with the target's
            // references traced first.
            if ( rowCount == 0 )
            {
                if (token.TraceFlag)
                {
                    BoundTable.TraceReferences(objectOrElement.tableRowReferences,
                        (objectTypeValue == SetTableObjectType.Token ? "Token" : "Object/Element") + " (" +
                            objectOrElement.HierarchicalName + ")",
                        token,
                        ((ElementRunSpace)token).GetRunContext(),
                        null);
                }
                string errorFormat = (objectTypeValue == SetTableObjectType.Token ?
                    ResourceStrings.ErrorSetRowStepForTokenEmptyTable() :
                    ResourceStrings.ErrorSetRowStepForObjectOrElementEmptyTable());
                ErrorReporter.ReportPropertyError(token, Prop_TableName,
                    string.Format(errorFormat, objectOrElement.HierarchicalName, tableExp.FullName));
            }

            // Evaluate the row to set.
            int maxRowNumber;
			// A zero evaluation selects a default of row 1 for a plain table and row 0 for a
			// group; otherwise the value is floored, so 2.7 sets row 2.
			if ( Prop_RowNumber.EvaluateAsDouble(token, token.ParentRunSpace) == 0.0 )
				maxRowNumber = (!tableExp.IsGroup() ? 1 : 0);
			else
				maxRowNumber = (int) Math.Floor(Prop_RowNumber.EvaluateAsReal(token, token.ParentRunSpace));

            // Row 0 is valid only for a group, where it means before the first row; plain tables
            // start at row 1.
            int minRowNumber = (!tableExp.IsGroup()) ? 1 : 0;
			// With 5 rows, row 6 or, on a plain table, row 0 is out of range and reported against
			// RowNumber.
			if (maxRowNumber < minRowNumber || maxRowNumber > rowCount)
			{
				if (token.TraceFlag)
				{
                    BoundTable.TraceReferences(objectOrElement.tableRowReferences,
                        (objectTypeValue == SetTableObjectType.Token ? "Token" : "Object/Element") + " (" +
                            objectOrElement.HierarchicalName + ")",
						token,
						((ElementRunSpace)token).GetRunContext(),
						null);
				}

                string errorFormat = (objectTypeValue == SetTableObjectType.Token ?
                    ResourceStrings.ErrorSetRowStepForTokenRowNumberIsOutOfRange() :
                    ResourceStrings.ErrorSetRowStepForObjectOrElementRowNumberIsOutOfRange());
                ErrorReporter.ReportPropertyError(token, Prop_RowNumber,
                    string.Format(errorFormat, objectOrElement.HierarchicalName, maxRowNumber.ToString(),
                        tableExp.FullName, minRowNumber.ToString(), rowCount.ToString()));
            }

            // A group table can only be set on a traveling entity that is not a static population
            // parent; any other target gets a type-mismatch error.
            if (tableExp.IsGroup())
            {
                TravelingEntity entity = objectOrElement as TravelingEntity;
                if (entity == null || entity.IsAgentPopulationStaticParent)
                {
                    if (token.TraceFlag)
                    {
                        BoundTable.TraceReferences(objectOrElement.tableRowReferences,
                            (objectTypeValue == SetTableObjectType.Token ? "Token" : "Object/Element") + " (" +
                                objectOrElement.HierarchicalName + ")",
                            token,
                            ((ElementRunSpace)token).GetRunContext(),
                            null);
                	}
                    string errorFormat = (objectTypeValue == SetTableObjectType.Token ?
                        ResourceStrings.ErrorSetRowStepForTokenObjectTypeMismatch() :
                        ResourceStrings.ErrorSetRowStepForObjectOrElementObjectTypeMismatch());
                    ErrorReporter.ReportPropertyError(token, Prop_ObjectType,
                        string.Format(errorFormat, objectOrElement.HierarchicalName,
                            (maxRowNumber == 0) ? "<BeforeFirst>" : maxRowNumber.ToString(), tableExp.FullName));
                    PrimaryExit.Execute(token, false);
                    return;
                }

                if (token.TraceFlag)
				{
                    string message = string.Format(ResourceStrings.SetRowStepSettingTableRowReferenceForObjectOrElement(),
                        entity.HierarchicalName, (maxRowNumber == 0) ? "<BeforeFirst>" : maxRowNumber.ToString(),
                        tableExp.FullName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }

				// Row numbers are 1-based and references 0-based, so row 1 becomes 0 and the
				// group's row 0 becomes -1.
				string error = entity.tableRowReferences.FormatLink(tableExp, tableExp.Parent, (FenceToken)(maxRowNumber - 1), token);
				// In this branch a failed FormatLink is reported only when the run context asks
				// for it; otherwise the error text is dropped.
				if (error != null && ((ElementRunSpace)token).GetRunContext().AlwaysThrowIfSetSequenceTableRowReferenceError())
				{
					if (token.TraceFlag)
					{
                        BoundTable.TraceReferences(entity.tableRowReferences, "Entity (" + entity.HierarchicalName + ")",
							token,
							((ElementRunSpace)token).GetRunContext(),
							null);
					}

                    string tableErrorFormat = ResourceStrings.ErrorSetRowStepForObjectOrElementSetTableReference();
					error = string.Format(tableErrorFormat, entity.HierarchicalName, 
                        maxRowNumber.ToString(), tableExp.FullName, error);
					ErrorReporter.ReportErrorInContext(token, error);
				}

                // The sequence index also moves when the entity's primary table is this group,
                // even with the run-context option off.
                if (((ElementRunSpace)entity).GetRunContext().SetCurrentJobStepWhenSettingRowOnSequenceDestinationTable() || 
                    (object)entity.tableRowReferences.PrimaryTable == (object)tableExp.Group)
				{
					if (((ElementRunSpace)entity).GetRunContext().SetCurrentJobStepWhenSettingRowOnSequenceDestinationTable())
					{
						// With the option on, requesting a row past the row of the current job
						// step only raises a runtime warning; the index is still set.
						int currentJobStepRow = entity.tableRowReferences.PrimaryTable().LocateRow(token, tableExp.Context, tableExp.Parent);
						if (maxRowNumber > currentJobStepRow)
						{
							((ElementRunSpace)entity).GetRunContext().runtimeWarningHandler(token.ParentRunSpace,
								new RuntimeWarning("SetRow_InvalidCurrentJobStepRow"),
								token,
								ResourceStrings.WarningSetRowInvalidCurrentJobStepRowHeading,
								string.Format(ResourceStrings.WarningSetRowInvalidCurrentJobStepRowContent,
									((ElementRunSpace)entity).GetDisplayPath(), entity.tableRowReferences.PrimaryTable().Name,
									currentJobStepRow, maxRowNumber, tableExp.Group.Name),
								null);
						}
					}
					// Uses the same 0-based index that the routing handler advances by one in
					// sequence mode, so this chooses the row visited next.
					entity.SetSequenceIndex(maxRowNumber - 1);
				}
            }
            else
			{
                // Plain tables work the same for tokens and for objects or elements.
                string error;
                if (token.TraceFlag)
                {
                    string messageFormat = (objectTypeValue == SetTableObjectType.Token ?
                        ResourceStrings.SetRowStepSettingTableRowReferenceForToken() :
                        ResourceStrings.SetRowStepSettingTableRowReferenceForObjectOrElement());
                    string message = string.Format(messageFormat,
                        objectOrElement.HierarchicalName,
                        maxRowNumber.ToString(), tableExp.FullName);
                    token.traceMethod(token,
                        ScopeKind.Scope0,
                        message);
                }

                // Set the row for the object.
                error = objectOrElement.tableRowReferences.FormatLink(tableExp, tableExp.Parent,
                    (FenceToken)(maxRowNumber - 1), token);
                // Unlike the group branch, any FormatLink error here is always reported.
                if (error != null )
                {
                    if (token.TraceFlag)
					{
                        BoundTable.TraceReferences(objectOrElement.tableRowReferences, (objectTypeValue == SetTableObjectType.Token ? "Token" : "Object/Element") + " (" + objectOrElement.HierarchicalName + ")",
                            token,
                            ((ElementRunSpace)token).GetRunContext(),
                            null);
					}
                    string errorFormat = (objectTypeValue == SetTableObjectType.Token ?
                        ResourceStrings.ErrorSetRowStepForTokenSetTableReference() :
                        ResourceStrings.ErrorSetRowStepForObjectOrElementSetTableReference());
                    error = string.Format(errorFormat, objectOrElement.HierarchicalName,
                        maxRowNumber.ToString(), tableExp.FullName, error);
                    ErrorReporter.ReportErrorInContext(token, error);
                }
            }

			// Reached after every error report that returns, so an error does not stop the token
			// from leaving.
			PrimaryExit.Execute(token, false);
		}

		/// <summary>
		/// IPersistable implementation.  Loads values corresponding to the old default value persist method.
		/// </summary>
		public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext loadContext)
		{
			// Files of versions 3 to 6 inclusive used Token as the default object type, so that
			// default is applied before the base loader reads values.
			if ( loadContext.GetFileVersion() >= 3 && loadContext.GetFileVersion() <= 6)
				Prop_ObjectType.DefaultValue = SetTableObjectType.Token.ToString();

			base.LoadOldDefaultValuesForLoadFrom(loadContext);
		}

		/// <summary>
		/// IPersistable implementation.  Gets the base value to load corresponding to the specified property.
		/// </summary>
		public override PropertyInstance GetPropertyForLoad(string propertyName, XmlReadContext loadContext)
		{
			// Files older than version 40 saved the target element under "ElementName".
			if (loadContext.GetFileVersion() < 40 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "ElementName"))
				return Prop_ObjectOrElement;

			// Always match the names, and only upper bound on the version, since version numbers
			// between major releases can differ.
			if ( loadContext.GetFileVersion() < 237 )
			if (StringExtensions.IsSameIgnoreCaseAlt(propertyName, "ClearAllTableReferences") ||
				StringExtensions.IsSameIgnoreCaseAlt(propertyName, "ClearAllTableReferencesFirst"))
					return Prop_UnsetAllRowsFirst;

			// All other names, and the old names in newer files, go through the base lookup.
			return base.GetPropertyForLoad(propertyName, loadContext);
		}
	}
}
