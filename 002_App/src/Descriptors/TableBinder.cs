namespace Descriptors;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Schedules;
using ModelHelpers;
using Bindings;
using PropertyGrid;
using PropertyGrid2;
using Properties2;
using ComponentExtensions;
using Support;
using Tables;
using ValueProviders;
using Xml;
using App.Experiments;
using LicenseManager = Schedules.LicenseManager;

    /// <summary>
    /// Runtime instance of the Table object
    /// </summary>
    internal class TableBinder
    {
        private readonly TableViewModel tableInstance;
        private readonly RowBindingList tableRows;

// XML element names for the serialized elements            
        private const string ROW = "Rows";        

        internal TableBinder(TableModel model, string fullName, Storage.ObjectDefinition compileSink)
        {
            // The definition is expected to produce a TableViewModel; the cast yields null for any
            // other instance type.
            this.tableInstance = model.GetTableDefinition().CreateInstance(fullName) as TableViewModel;
            this.tableInstance.Parent = compileSink;

            // Index 0 is the repeating group added by TableDefinition, so these are the table's
            // rows.
            this.tableRows = ((RepeatGroup)this.tableInstance.propertyGroup[0]).Rows;
        }
        
// Public properties that use the Table objects.
        internal string InstanceName
        {
            get
            {
                return this.tableInstance.InstanceName;
            }
            set
            {
                this.tableInstance.InstanceName = value;
            }
        }
        // Description
        internal string Description
        {
            get
            {
                return this.tableInstance.Description;
            }
            set
            {
                this.tableInstance.Description = value;
            }
        }
        // Clear the compile sink. This prevents memory leaks
        internal void ClearDataSource()
        {
            this.tableInstance.Parent = null;
        }
        // Update the compile sink. After a "Save As" command, the compile sink need to update to the new model.
         internal void SetDataSource( Storage.ObjectDefinition temp )
        {
            // Update the compile sink
            this.tableInstance.Parent = temp;
        }
        // Update
        internal void RefreshBindings()
        {
            // We need to update the table user interface
            this.Rows.ResetBindings();
        }        // Prevent the properties in the Table from notifier the compile sink.
        public IDisposable BeginUpdate()
        {

            return this.tableInstance.AcquireScope();
        }
        // Prevent the property from notifying that they have changed.  This is used by PushDataFromModel, 
        //   but can't be used by UpdateTable since we need to notify the property that the model has changed.
        public IDisposable BeginFullUpdate()
        {
            // Both scopes are disposed together with the group, suppressing row list notifications
            // as well as instance notifications.
            return new DisposableGroup(
                new IDisposable[]
                {
                    this.Rows.BeginBulkUpdate(),
                    this.BeginUpdate()
                } );
        }
        /// <summary>
        /// Gets the table model.
        /// </summary>
        public ObjectInstance Model
        {
            get
            {
                return this.tableInstance;
            }
        }
        /// <summary>
        /// Gets the table definition property grid.
        /// </summary>
        /// <value>The table definition property grid.</value>        
        public RowBindingList Rows
        {
            get
            {
                return this.tableRows;
            }
        }

        #region Update Grid Cells
        // Update the table data and row states from the current Simulation state
        public void BuildPropertyItems( TreeItemList gridItems, ObjectDefinition selectedElem, int rowIndex, string categoryPrefix, ValueKind updateValues, 
                ref int itemCount )
        {
            // The builder's fields carry the call's arguments into the per-definition callbacks
            // passed to A below.
            PropertyItemBuilder builder = new PropertyItemBuilder();
            builder.rowIndex = rowIndex;
            builder.owner = this;
            builder.propertyContainer = selectedElem;
            builder.categoryPrefix = categoryPrefix;
            builder.items = gridItems;
            builder.valueKind = updateValues;
            builder.context = ( this.tableInstance.definition as TableDefinition ).DataSource;
            builder.units = builder.context.GetOutputTable().Parent.Coordinator;

            // Get information from the table properties.
            builder.context.ForEachProperty( new Action<PropertyDefinition>( builder.AddPropertyItem ) );

            // Get information from the state properties.
            builder.context.ForEachState( new Action<StateVariableDefinition>( builder.AddStateItem ) );

            // Get information from the target properties
            builder.context.ForEachTarget( new Action<TableTarget>( builder.AddTargetItem ) );
        }        
        #endregion

        #region Get Categories
        // Get all table, state, and target property categories
        public void CollectCategories( ObjectDefinition propertyContainer, ICollection<string> categories )
        {
            CategoryCollector collector = new CategoryCollector();
            collector.propertyContainer = propertyContainer;
            collector.categories = categories;
            collector.context = ( this.tableInstance.definition as TableDefinition ).DataSource;

            // Get the property categories
            collector.context.ForEachProperty( new Action<PropertyDefinition>( collector.AddCategory ) );

            // Get the state categories
            collector.context.ForEachState( new Action<StateVariableDefinition>( collector.AddCategory ) );

            // Get the target categories
            collector.context.ForEachTarget( new Action<TableTarget>( collector.AddCategory ) );
        }        
        #endregion

        #region Store / Load Xml Methods               
        // Store the new replication information into the table.
        public void WriteXml( System.Xml.XmlWriter writer, ItemsDocumentWriter mdc, BoundTable currentSection )
        {
            TableWriteContext writeContext = new TableWriteContext();
            writeContext.owner = this;
            writeContext.table = currentSection;

            // This element will get removed automatically for 7.0 < models
            writer.WriteStartElement(ROW);

            XmlFormatter.WriteFragmentEntry( 
                writer, 
                mdc, 
                $"Models\\{writeContext.table.Parent.Name}\\TableData\\{writeContext.table.Name}.xml", 
                new Action<XmlWriter, ItemsDocumentWriter>( writeContext.WriteTableData ) );

            writer.WriteEndElement();
        }
        private void WriteRows( System.Xml.XmlWriter writer, ItemsDocumentWriter mdc, BoundTable currentSection )
        {
            // Get information from the table properties.
            foreach( TableRow row in this.Rows )
            {
                writer.WriteStartElement( "Row" );
                row.WriteXml( writer, mdc );
                // Target results are written after the row's own XML and only when the license
                // check passes, so a Row element may lack TargetResults on load.
                if( LicenseManager.Create( currentSection.GetModelInfo() ).IsActive() )
                    currentSection.GetBindingHub().WriteRowXml( writer, currentSection, row.RowIndex );
                writer.WriteEndElement();
            }
        }

        // Simulation to User Interface
        // Load the replication results into the interactive table
        public bool ReadXml( XmlReader reader, XmlReadContext mdR, BoundTable currentSection )
        {
            TableReadContext readContext = new TableReadContext();
            readContext.table = currentSection;
            readContext.reader = mdR;
            readContext.owner = this;

            // Any null link in this chain makes the using statement receive null, which C# allows,
            // so reading continues without that scope.
            using( this.Model?.Parent?.Coordinator?.ObjectErrors()?.SuspendChanges() )
            {
                // Disposed in reverse order: the instance scope ends first, then the rows bulk
                // update, then the outer scope.
                using( this.Rows.BeginBulkUpdate() )
                using( this.BeginUpdate() )
                {
                    // Reads the Rows element and skips it when its body is empty. BeginReadBody
                    // opens a change-tracker scope for the body, and ReadBody handles each child.
                    return XmlFormatter.ReadElementWithoutEmptyBody(
                        reader, 
                        ROW, 
                        null, 
                        new XmlFormatter.ReadBeginBodyHandler( readContext.BeginReadBody ), 
                        new XmlFormatter.ReadBodyHandler( readContext.ReadBody ), 
                        null );
                }
            }
        }

        // Import the results into the Interactive Section
        private bool ReadRowElement( XmlReader reader, XmlReadContext mdR, BoundTable currentSection )
        {
            // A new context is built for each Row element, so its initial count reflects the rows
            // read before that element.
            RowReadContext rowContext = new RowReadContext( mdR, currentSection, this.Rows );
            return XmlFormatter.ReadElement( reader, "Row", in rowContext );
        }
        #endregion       
        /// <summary>
        /// Property grid item for the table row.
        /// </summary>
        private class ItemPropertyWrapper : IGridPropertyItemProvider, IGridPropertyItem
        {   
            private IGridPropertyItem inner;
            private IGridPropertyItemProvider innerProvider;
            private bool flagged;

            public ItemPropertyWrapper(IGridPropertyItem baseGridItem)
            {
                this.inner = baseGridItem;
                this.innerProvider = baseGridItem as IGridPropertyItemProvider;
            }
            /// <summary>
            /// Gets whether the item is flagged.
            /// </summary>
            public bool IsFlagged()
            {
                return this.flagged;
            }
            /// <summary>
            /// Sets whether the item is flagged.
            /// </summary>
            public void SetFlagged(bool value)
            {
                this.flagged = value;
            }
            /// <summary>
            /// Gets the grid child properties for this property.
            /// </summary>
            /// <param name="gridItems">The grid items.</param>
            public TreeItemList GetGridPropertyItemList(TreeItemList gridItems, ObjectDefinition culpritModel)
            {
                int startCount = gridItems.Count;
                // Only the items appended by the inner provider, from startCount on, receive the
                // flag; earlier items are left as they were.
                this.innerProvider.GetGridPropertyItemList( gridItems, culpritModel );

                // Pass the flag on to the child properties
                for( int i = startCount; i < gridItems.Count; i++ )
                    gridItems[i].SetHidden( this.IsFlagged() );

                return gridItems;
            }
            public void SetProperty( object value )
            {
                this.inner.SetProperty( value );
            }
            public object GetProperty()
            {
                return this.inner.GetProperty();
            }
            public bool ValidateProperty(Object d, ref string errorMessage)
            {
                return this.inner.ValidateProperty( d, ref errorMessage );
            }
            public bool HasValidator()
            {
                return this.inner.HasValidator();
            }
            public Type PropertyType 
            { 
                get 
                { 
                    return this.inner.PropertyType; 
                } 
            }
            public bool IsVisible()
            {
                return this.inner.IsVisible();
            }
            public bool IsEnabled()
            {
                return this.inner.IsEnabled();
            }
            public void SetEnabled(bool value)
            {
                this.inner.SetEnabled( value );
            }
            public Color GetColor()
            { 
                return this.inner.GetColor();
            }
            public int ImageIndex()
            {
                return this.inner.ImageIndex();
            }
            public string[] DisplayedValuesNeeded()
            {
                return this.inner.DisplayedValuesNeeded();
            }
            public string ErrorText 
            { 
                get 
                { return this.inner.ErrorText; } 
            }
            public IGridObjectCollection GetChildren()
            {
                return this.inner.GetChildren();
            }
        }        
        /// <summary>
        /// Reads the elements of a single table row.
        /// </summary>
        private readonly struct RowReadContext : XmlFormatter.IElementReadActions
        {
            private readonly XmlReadContext context;
            private readonly BoundTable table;
            private readonly RowBindingList rows;
            private readonly int initialCount;
            /// <summary>
            /// Initializes a new instance of the <see cref="RowReadContext"/> struct.
            /// </summary>
            /// <param name="model">The model.</param>
            /// <param name="currentSection">The current section.</param>
            /// <param name="table">The table rows.</param>
            public RowReadContext( XmlReadContext model, BoundTable currentSection, RowBindingList table )
            {
                this.context = model;
                this.table = currentSection;
                this.rows = table;

                // Captured when a Row element starts, so the first child element of a Row creates
                // the row and later children reuse it. For example, with 3 rows, a Properties
                // child sees 3 == 3 and creates row 4, and a following TargetResults child sees 4
                // != 3 and uses index 3.
                this.initialCount = this.Rows.Count;
            }
            /// <summary>
            /// Gets the model.
            /// </summary>
            /// <value>The model.</value>
            private XmlReadContext Context
            {
                get
                {
                    return this.context;
                }
            }
            /// <summary>
            /// Gets the current section.
            /// </summary>
            /// <value>The current section.</value>
            private BoundTable Table
            {
                get
                {
                    return this.table;
                }
            }
            /// <summary>
            /// Gets the table.
            /// </summary>
            /// <value>The table.</value>
            private RowBindingList Rows
            {
                get
                {
                    return this.rows;
                }
            }

            /// <summary>
            /// Gets the count of the rows in the table before the row was read.
            /// </summary>
            /// <value>The count.</value>
            private int InitialCount
            {
                get
                {
                    return this.initialCount;
                }
            }

            public void ReadAttributesAction( XmlReader reader )
            {
            }

            public IDisposable ReadBeginBodyAction( XmlReader reader )
            {
                return null;
            }

            /// <summary>
            /// Reads the body action.
            /// </summary>
            /// <param name="reader">The reader.</param>
            /// <returns></returns>
            public bool ReadBodyAction( XmlReader reader )
            {
                // We might generate a lot of errors.  We should stop doing that after the simulation is stopped
                using( this.Table.Parent.IsPublished() ? this.Table.GetChangeTracker().BeginSuppression() : null )
                {
                    TableRow row;
                    if( reader.Name == "Properties" )
                    {
                        using( this.Rows.SuspendRestorableRows() )
                        {                            
                            // Get the row that we are on
                            if( this.Rows.Count == this.InitialCount )
                            {
                                // Start the row of this element
                                row = this.Rows.CreateRow();
                            }
                            else
                            {
                                row = this.Rows[this.Rows.Count - 1];
                            }

                            // load the properties
                            return row.ReadXml( reader, this.Context );
                        }
                    }
                    if( reader.Name == "TargetResults" )
                    {
                        if( this.Rows.Count == this.InitialCount )
                        {
                            // Start the row of this element
                            row = this.Rows.CreateRow();
                        }
                        else
                        {
                            row = this.Rows[this.Rows.Count - 1];
                        }
                        return this.Table.GetBindingHub().ReadRowXml( reader, this.Context, this.Table, row.RowIndex );
                    }
                    if( reader.Name == TableStateSet.StateResultsElement )
                    {
                        if( this.Rows.Count == this.InitialCount )
                        {
                            // Start the row of this element
                            row = this.Rows.CreateRow();
                        }
                        else
                        {
                            row = this.Rows[this.Rows.Count - 1];
                        }
                        return this.Table.GetChangeTracker().ReadXml( reader, this.Context, this.Table, row.RowIndex );
                    }
                    // Unrecognised child elements are reported as not handled.
                    return false;
                }
            }

            public void ReadEmptyBodyAction( XmlReader reader )
            {
            }

            public void ReadEndBodyAction( XmlReader reader )
            {
            }
        }
        private sealed class PropertyItemBuilder
        {
            public TableModel context;
            public int rowIndex;
            public TableBinder owner;
            public ObjectDefinition propertyContainer;
            public string categoryPrefix;
            public TreeItemList items;
            public ValueKind valueKind;
            public ModelSession units;

            public PropertyItemBuilder()
            {
            }

            internal void AddPropertyItem( PropertyDefinition propDef )
            {
                // Definitions for which m returns true are left out of the grid, as they are in
                // CollectCategories.
                if( this.context.IsHiddenProperty( propDef ) )
                    return;

                ItemNameMatcher matcher = new ItemNameMatcher();

                // Get the property definitions that are in this row
                // Make sure the actual number is as large or larger as our list
                if( this.rowIndex >= this.owner.Rows.Count )
                    return;
                TableRow row = this.owner.Rows[this.rowIndex];

                if( propDef.PropertyIndex >= row.Count )
                    return;

                // Get the PropertyDefinition from the list
                matcher.property = row[propDef.PropertyIndex];
                if( matcher.property == null )
                    return;

                string category = propDef.GetCategory( this.propertyContainer != null ? this.propertyContainer.GetRootPropertyGroup() : null );
                if( string.IsNullOrWhiteSpace( category ) )
                {
                    // Set the default category for all properties, just so we have at least something
                    category = Support.StringExtensions.SplitCamelCase( this.owner.InstanceName );
                }
                // Append the Element Type Path onto the Category to let the user know where the properties come from
                if( !string.IsNullOrWhiteSpace( this.categoryPrefix ) )
                    category = this.categoryPrefix + "/" + category;

                // See if the category group already exists
                TreeItem categoryItem = this.items.FindOrAdd( category );

                // Add the Property that was created with the Table
                TreeItem item = matcher.property.GetGridItemProperties(null);
                // We will often end up in this situation when we don't have an interactive section open, for instance
                //   we can end up here by updating our local tables while we have a Fixed Object Reference opened.
                if (item == null)
                {
                    // Used when the property builds no grid item of its own; the alternate list is
                    // searched by case-insensitive name.
                    TreeItemList alternateItems = new TreeItemList();
                    matcher.property.AlternateGetGridItemProperties(matcher.property.OwningRow.Accessor, alternateItems);
                    // Should be very close to the top of the list
                    item = alternateItems.Find( matcher.MatchesName );
                }

                item.SetParent( categoryItem );
                // When N returns false, the item is hidden and its provider is wrapped and
                // flagged, so child items it adds later are hidden too.
                if(!this.context.IsEditableProperty( propDef ))
                {
                    item.SetHidden( true );

                    if( item.Validator() is IGridPropertyItemProvider )
                    {
                        var wrapper = new ItemPropertyWrapper( item.Validator() );
                        wrapper.SetFlagged( true );
                        item.SetValidator( wrapper );
                    }
                }
                this.items.Add(item);
            }

            internal void AddStateItem( StateVariableDefinition state )
            {
                TextValueHolder holder = new TextValueHolder();

                // When we are using the interactive table user interface, only show the local tables
                if( this.context.IsHiddenState( state ) )
                    return;

                object value = null;
                // Any other ValueKind leaves value null, which shows as "[None]".
                switch( this.valueKind )
                {
                    case ValueKind.Plan:
                            value = this.context.GetOutputTable().GetChangeTracker().GetPlanValue(this.rowIndex, state);
                        break;
                    case ValueKind.Interactive:
                            value = this.context.GetOutputTable().GetChangeTracker().GetInteractiveValue(this.rowIndex, state);
                        break;
                }

                // push the information from the table into the grid items
                if( value != null )
                {
                    // We need to format the values
                    switch( state.DataType )
                    {
                        case NumericDataType.Integer:
                        case NumericDataType.Real:
                            // "N" formats with group separators and two decimals in the current
                            // culture, so 1234.5 becomes "1,234.50".
                            holder.text = string.Format("{0:N}", value);
                            break;
                        default:
                            holder.text = value.ToString();
                            break;
                    }
                    
                    // Add the local unit type if we have a real or integer
                    if( state.DataType == NumericDataType.Integer || state.DataType == NumericDataType.Real )
                    {
                        // For unitized numbers the text is rebuilt with the unit name, replacing
                        // the plain text set above. Only boxed double or int values are converted
                        // from base units.
                        UnitType unitType = state.GetUnitTypeForParameter( -1 );
                        if( unitType != UnitType.None )
                        {
                            // Now convert the value to the correct output units
                            if( value is double )
                            {
                                value = UnitConversions.FromBaseUnits( unitType, this.units.GetUnitsFor( unitType ), this.units.UnitConversions, (double)value );
                            }
                            else if( value is int )
                            {
                                value = UnitConversions.FromBaseUnits( unitType, this.units.GetUnitsFor( unitType ), this.units.UnitConversions, (int)value );
                            }
                            holder.text = string.Format( "{0:N} {1}", value, UnitConversions.UnitName( unitType, this.units.GetUnitsFor( unitType ) ) );
                        }
                    }                
                }
                else
                {
                    holder.text = "[None]";
                }
                // Get the category or the default category
                string category = state.CategoryName;
                if( string.IsNullOrWhiteSpace( category ) )
                {
                    category = "States";
                }
                // Append the Element Type Path onto the Category to let the user know where the properties come from
                if( !string.IsNullOrWhiteSpace( this.categoryPrefix ) )
                    category = this.categoryPrefix + "/" + category;
                // See if the category group already exists
                TreeItem categoryItem = this.items.FindOrAdd( category );

                // Add the Property that was created with the Table
                TreeItem item = new TreeItem(state.Name, categoryItem, holder.text, holder.text, PropertyGridFeel.none, state.Description, new DelegatedProperty<string>(holder.Text, null));
                item.DisplayName = state.DisplayName ;

                item.SetHidden(true);

                this.items.Add(item);
            }

            internal void AddTargetItem( TableTarget target )
            {
                TargetValueHolder targetValue = new TargetValueHolder();
                targetValue.parent = this;
                targetValue.valueSource = this.context.GetOutputTable().GetBindingHub().GetResult(this.rowIndex, target);
                targetValue.expectedText = null;
                // NaN is the default, so a ValueKind other than Plan or Interactive shows the
                // target's NoValueLabel.
                double value = double.NaN;
                switch( this.valueKind )
                {
                    case ValueKind.Plan:
                            value = targetValue.valueSource.PlanValue;
                        break;
                    case ValueKind.Interactive:
                            value = targetValue.valueSource.InteractiveValue;
                        break;
                }

                // push the information from the table into the grid items
                if(double.IsNaN(value))
                {
                    targetValue.valueText = target.NoValueLabel;
                }
                else
                {
                    switch( target.GetDataFormat() )
                    {
                        case TargetExpressionDataFormat.Integer:
                        case TargetExpressionDataFormat.Real:
                                // For example, 2.5 becomes "2.50", with the unit name appended
                                // below when the target has a unit.
                                targetValue.valueText = value.ToString("N");

                                if(!double.IsNaN(targetValue.valueSource.Mean))
                                    targetValue.expectedText =  targetValue.valueSource.Mean.ToString("N");

                                if( target.GetUnitType() != UnitType.None )
                                {
                                    string unitName = " " + UnitConversions.UnitName( target.GetUnitType(), this.units.GetUnitsFor( target.GetUnitType() ) );
                                    targetValue.valueText = targetValue.valueText + unitName;
                                    // The unit name is added to the expected text only when a mean
                                    // exists.
                                    if( !string.IsNullOrWhiteSpace( targetValue.expectedText ) )
                                    {
                                        targetValue.expectedText = targetValue.expectedText + unitName;
                                    }
                                }
                            break;
                        case TargetExpressionDataFormat.Time:
                            // Get the simulation start time
                            targetValue.valueText = (this.units.GetRunSettings().StartTime + TimeConversion.HoursToTimeSpan( value )).ToString();
                            if(!double.IsNaN(targetValue.valueSource.Mean))
                                targetValue.expectedText = (this.units.GetRunSettings().StartTime + TimeConversion.HoursToTimeSpan(targetValue.valueSource.Mean)).ToString();
                            break;
                        default:
                            targetValue.valueText = value.ToString();
                            targetValue.expectedText = targetValue.valueSource.Mean.ToString();
                        break;
                    }
                }
                // Display the category or use the Target category for empty strings.
                string category = target.CategoryName;
                if( string.IsNullOrWhiteSpace( category ) )
                {
                    category = "Targets";
                }
                // Append the Element Type Path onto the Category to let the user know where the properties come from
                if( !string.IsNullOrWhiteSpace( this.categoryPrefix ) )
                    category = this.categoryPrefix + "/" + category;
                TreeItem categoryItem = this.items.FindOrAdd( category );

                // Create a parent property group that has the target name
                TreeItem targetItem = TreeItem.Create( target.Name, target.DisplayName, categoryItem, target.Description, false );
                this.items.Add(targetItem);

                // Add the values of the replications or the interactive mode.
                TreeItem valueItem = new TreeItem(this.valueKind == ValueKind.Interactive ? "Interactive Value" : "Plan Value", targetItem, targetValue.valueText, targetValue.valueText, PropertyGridFeel.none, null, new DelegatedProperty<string>(targetValue.ValueText, null));
                valueItem.SetHidden(true);
                this.items.Add(valueItem);

                // Status
                string status = null;
                switch( this.valueKind )
                {
                    case ValueKind.Plan:
                            status = targetValue.valueSource.PlanStatus ;
                        break;                            
                    case ValueKind.Interactive:
                            status = targetValue.valueSource.InteractiveStatus ;
                        break;   
                }
                TreeItem statusItem = new TreeItem("Status", targetItem, status, status, PropertyGridFeel.none, null, new DelegatedProperty<string>(targetValue.StatusText, null));
                statusItem.SetHidden(true);
                this.items.Add(statusItem);

                // A NaN probability leaves the text empty and the colour as Color.Empty.
                double probability = targetValue.valueSource.ComputeInBoundsConfidence( this.units.GetRunSettings().GetConfidenceIntervalType() );

                targetValue.probabilityText = string.Empty;
                targetValue.probabilityColor = Color.Empty;
                bool belowConfidence = false;
                if(!double.IsNaN(probability))
                {                                            
                    targetValue.probabilityText = probability.ToString( "P" );

                    // If the probability is less than the confidence level, show the color of the low states
                    if(probability < this.units.GetMediumRiskThreshold() / 100.0)
                    {
                        belowConfidence = true;
                    }

                    // Set the color of the value
                    targetValue.probabilityColor = targetValue.valueSource.ColorFor( target.GetConfidenceIntervalType(), BoundsType.WithinBounds );
                }
                // When the value is below confidence, null is passed as the second text instead of
                // the probability text.
                TreeItem probabilityItem = new TreeItem("Probability", targetItem, targetValue.probabilityText, belowConfidence ? null : targetValue.probabilityText, PropertyGridFeel.none, null, new DelegatedProperty<string>(targetValue.ProbabilityText, null, null, null, null, null, null, null, targetValue.ProbabilityColor));
                probabilityItem.SetHidden(true);
                this.items.Add(probabilityItem);
    
                TreeItem expectedItem = new TreeItem("Expected Value", targetItem, targetValue.expectedText, targetValue.expectedText, PropertyGridFeel.none, null, new DelegatedProperty<string>(targetValue.ExpectedText, null));
                expectedItem.SetHidden(true);
                this.items.Add(expectedItem);              
            }
        }
        private sealed class ItemNameMatcher
        {
            public PropertyInstance property;

            public ItemNameMatcher()
            {
            }

            internal bool MatchesName( TreeItem item )
            {
                // Names are matched without regard to case.
                return ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( item.Name, this.property.Name );
            }
        }
        private sealed class TextValueHolder
        {
            public string text;

            public TextValueHolder()
            {
            }

            internal string Text()
            {
                return this.text;
            }
        }
        private sealed class TargetValueHolder
        {
            public string valueText;
            public TargetResult valueSource;
            public string probabilityText;
            public Color probabilityColor;
            public string expectedText;
            public PropertyItemBuilder parent;

            public TargetValueHolder()
            {
            }

            internal string ValueText()
            {
                return this.valueText;
            }

            internal string StatusText()
            {
                // Unlike the other accessors, the status is read from the source on each call
                // rather than stored.
                switch( this.parent.valueKind )
                {
                    case ValueKind.Plan:
                        return this.valueSource.PlanStatus ;
                    case ValueKind.Interactive:
                        return this.valueSource.InteractiveStatus ;
                    default:
                    return null;
                }
            }

            internal string ProbabilityText()
            {
                return this.probabilityText;
            }

            internal Color ProbabilityColor()
            {
                return this.probabilityColor;
            }

            internal string ExpectedText()
            {
                return this.expectedText;
            }
        }
        private sealed class CategoryCollector
        {
            public TableModel context;
            public ObjectDefinition propertyContainer;
            public ICollection<string> categories;

            public CategoryCollector()
            {
            }

            internal void AddCategory( PropertyDefinition propDef )
            {
                if(this.context.IsHiddenProperty(propDef))
                    return;

                // Only non-blank categories are collected. The blank-name defaults used by
                // PropertyItemBuilder are not added here.
                string category = propDef.GetCategory(this.propertyContainer != null ? this.propertyContainer.GetRootPropertyGroup() : null);

                if(!string.IsNullOrWhiteSpace(category))
                {
                    this.categories.Add( category );
                }
            }

            internal void AddCategory( StateVariableDefinition state )
            {
                // When we are using the interactive table user interface, only show the local tables
                if(this.context.IsHiddenState(state))
                    return;

                // Get the category or the default category
                string category = state.CategoryName;
                if(!string.IsNullOrWhiteSpace(category))
                {
                    this.categories.Add( category );
                }
            }

            internal void AddCategory( TableTarget target )
            {
                string category = target.CategoryName;                  
                if(!string.IsNullOrWhiteSpace(category))
                {
                    this.categories.Add( category );
                }
            }
        }
        private sealed class TableWriteContext
        {
            public TableBinder owner;
            public BoundTable table;

            public TableWriteContext()
            {
            }

            internal void WriteTableData( XmlWriter writer, ItemsDocumentWriter mdc )
            {
                this.owner.WriteRows( writer, mdc, this.table );
            }
        }
        private sealed class TableReadContext
        {
            public BoundTable table;
            public XmlReadContext reader;
            public TableBinder owner;
            public Func<XmlReader, XmlReadContext, bool> readFunc;

            public TableReadContext()
            {
            }

            internal IDisposable BeginReadBody( XmlReader xmlReader )
            {
                // The change-tracker scope spans the whole body of the Rows element.
                return this.table.GetChangeTracker().BeginScope();
            }

            internal bool ReadBody( XmlReader xmlReader )
            {
                using( this.table.Parent.BeginBulkChange() )
                {
                    // A fragment entry is tried first, and an inline Row element is the fallback.
                    // The ReadRow delegate is created on first use and reused for every later row.
                    if( XmlFormatter.ReadFragmentEntry(xmlReader, this.reader, this.readFunc ?? ( this.readFunc = this.ReadRow ), false) )
                        return true;
                    return this.owner.ReadRowElement(xmlReader, this.reader, this.table);
                }
            }

            internal bool ReadRow( XmlReader xmlReader, XmlReadContext context )
            {
                return this.owner.ReadRowElement(xmlReader, context, this.table);
            }
        }

        public enum ValueKind
        {
            /// <summary>
            /// The values 0 and 1 are fixed; the switches treat any other value as having no value.
            /// </summary>
            Plan = 0,
            Interactive = 1
        }
    }
