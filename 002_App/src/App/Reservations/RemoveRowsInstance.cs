using Calendars;
using Constraints;
using Descriptors;
using Localization;
using LogExpressions;
using Properties;
using Properties2;
using Resources2;
using Storage;
using AllocationModel;
using DataTable2;
using ChoiceArgument = Tables.ChoiceArgument;

namespace App.Reservations
{
    /// <summary>
    /// Instance of Step that can be used to remove rows from a table
    /// </summary>
    internal class RemoveRowsInstance : Definitions.SeededDefinitionBase<RemoveRowsStep>
    {
        //1) Declare Property Pointers 
        private Tables.ChoiceArgument tableNameProperty; 
        private EnumGridProperty removalTypeProperty; 
        private EnumGridProperty objectTypeProperty; 
        private ElementPropertyInstance objectOrElementProperty; 

        //2) Constructor with provided local name and context
        public RemoveRowsInstance(string name, ServiceContainer context)
            : base(name, context)
        {
        }

        //3) Bind properties - assigns properties to the pointers 
        protected override void BindToPropertyInstances()
        {
            tableNameProperty = (object)propertyGroup.Find(p => p.Name == "TableName", FactoryFlag.Flag0) as ChoiceArgument;
            removalTypeProperty = (object)propertyGroup.Find(p => p.Name == "RemovalType", FactoryFlag.Flag0) as EnumGridProperty;
            objectTypeProperty = (object)propertyGroup.Find(p => p.Name == "ObjectType", FactoryFlag.Flag0) as EnumGridProperty;
            objectOrElementProperty = (object)propertyGroup.Find(p => p.Name == "ObjectOrElement", FactoryFlag.Flag0) as ElementPropertyInstance;

            base.BindToPropertyInstances();
        }
        #region Properties

        //4) Property accessors 
        public Tables.ChoiceArgument TableNameProperty => tableNameProperty;
        public EnumGridProperty RemovalTypeProperty => removalTypeProperty;
        public EnumGridProperty ObjectTypeProperty => objectTypeProperty;
        public ElementPropertyInstance ObjectOrElementProperty => objectOrElementProperty;
        #endregion 

        //5) Run Time execution Method for the Step
        public override void Execute(Definitions.TokenRunSpace2 c)
        {
            // Get the table to remove rows from 
            ItemReference dataTable = ElementResolver.ResolveTarget((ExecutionContext)c, this.TableNameProperty, (ObjectRunSpace)null);
            // When the resolved reference is not a table, the token leaves through the primary
            // exit without error, and nothing is removed or traced.
            if (!dataTable.IsTable())
            {
                // Not a table - return and do nothing
                PrimaryExit.Execute(c, false);
                return;
            }

            // The name comes from the group when there is one, otherwise from the table. It is
            // used only in error and trace messages and may stay null.
            string dataTableName = null;
            if (dataTable.Group != null)
            {
                dataTableName = dataTable.Group.Name;
            }
            else if(dataTable.Table != null)
            {
                dataTableName = dataTable.Table.Name;
            }

            // This reports a property error when the reference has no usable group, and the token
            // leaves through the primary exit without removing anything.
            if (dataTable.Group == null || dataTable.Group.GetModel().IsInputTable())
            {
                ErrorReporter.ReportPropertyError((ExecutionContext)c, (PropertyInstance)this.TableNameProperty, string.Format(ResourceStrings.ErrorRemoveRowsStepInvalidOutputTableReference(), (object)dataTableName));    
                PrimaryExit.Execute(c, false);
                return;
            }

            // Get the user choice of removing a row or clearing the entire table 
            var nIdx = (Dorvetec.DorvetecEnums.RemoveRowsType)this.RemovalTypeProperty.GetEnumValue((ExecutionContext)c, c.ParentRunSpace);
            switch (nIdx)
            {
                case Dorvetec.DorvetecEnums.RemoveRowsType.AllRows:
                    // Remove all rows from the table   
                    int nRow;
                    // The row count is taken before clearing, because after the clear it could no
                    // longer be read for the trace message.
                    nRow = dataTable.Group.GetRowCount(dataTable.Parent);
                    dataTable.Group.ClearRuntimeRows(dataTable.Parent);
                    if (c.TraceFlag)
                    {
                        string ss = string.Format(ResourceStrings.RemoveRowsStepRemovedRows(), (object)nRow.ToString(), (object)dataTableName);
                        c.traceMethod(c, ScopeKind.Scope0, ss);
                    }
                    break;
                // A single-row removal deletes the active row that the chosen object holds for
                // this table, not a row chosen by index.
                case Dorvetec.DorvetecEnums.RemoveRowsType.SingleRow:
                    // Get the table object, is this me or one specified as the object
                    Dorvetec.DorvetecEnums.RemoveRowsObjectType objectType;
                    objectType = (Dorvetec.DorvetecEnums.RemoveRowsObjectType)this.ObjectTypeProperty.GetEnumValue((ExecutionContext)c, c.ParentRunSpace);
                    ElementRunSpace objMy = null;
                    if (objectType == Dorvetec.DorvetecEnums.RemoveRowsObjectType.ThisObject)
                    {
                        // Use myself as the object
                        objMy = c;
                    }
                    else
                    {
                        // Get the object specified by the user
                        objMy = ElementResolver.ResolveElementFromPropertyValue<ElementRunSpace>((ExecutionContext)c, this.ObjectTypeProperty, (PropertyInstance)this.ObjectOrElementProperty, true, false);
                        // If the user-specified object cannot be resolved, the token moves on
                        // through the primary exit and no row is removed.
                        if (objMy == null)
                        {
                            PrimaryExit.Execute(c, false);
                            return;
                        }
                    }

                    // Get the active row of the object for this table
                    LookupResult lookup = objMy.tableRowReferences.Locate(dataTable.Group, (ExecutionContext)c, dataTable.Parent, (IErrorReporter)null);
                    // The object has no active row in this table, so an error is reported against
                    // the table name property, and the token leaves through the primary exit
                    // without removing anything.
                    if (lookup.IsMissing())    
                    { 
                        ErrorReporter.ReportPropertyError((ExecutionContext)c, (PropertyInstance)this.TableNameProperty, string.Format(
                            ResourceStrings.ErrorRemoveRowsStepObjectOrElementHasNoActiveTableReference(), (object)dataTableName)); 
                        PrimaryExit.Execute(c, false);
                        return;
                    }

                    // This deletes the row at the index of the active row that the lookup found.
                    dataTable.Group.RemoveRuntimeRow(dataTable.Parent, lookup.Index);
                    // Under the run-context condition, the reference to the deleted row is also
                    // cleared from the object's table row references so it does not linger.
                    if (((ElementRunSpace)c).GetRunContext().TableRowRuntimeRemovalClearsReferenceToRow())
                    {
                        // Force it out of the object's table row references
                        objMy.tableRowReferences.ClearLink(dataTable, (ExecutionContext)c, dataTable.Parent, false);  
                    }
                    if (c.TraceFlag)
                    {
                        // The index is shown one-based, so lookup index 0 is traced as row 1.
                        string ss = string.Format(ResourceStrings.RemoveRowsStepRemovedActiveRow(), (object)(lookup.Index + 1), (object)dataTableName);
                        c.traceMethod(c, ScopeKind.Scope0, ss);
                    }
                    break;
            }

            //// Yield to the next step in the activity logic   
            PrimaryExit.Execute(c, false);
        }

    } 
}
