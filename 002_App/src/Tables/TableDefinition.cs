namespace Tables;

using System.Collections.Generic;
using Dorvetec;
using Bindings;
using Constraints;
using ModelElements;
using Properties2;
using PropertyGrid;
using ValueProviders;

/// <summary>
/// Definition of the Table element. Its root property group holds one repeating definition at index
/// 0, whose child definitions are the table's columns.
/// </summary>
class TableDefinition : ObjectDefinition
{
    private TableModel dataSource;
    
    public TableDefinition(ServiceContainer services) : base("Table", services)
    {
        // Add the required property for the Table Definition.
        RepeatingPropertyDefinition tableData = new RepeatingPropertyDefinition("TableData", this);
        // Added as the first group, so every GetRootPropertyGroup()[0] cast in this class and in
        // TableBinder finds the repeating definition.
        GetRootPropertyGroup().Add(tableData);
        tableData.RequiredValue = false;
        // Hidden from the element's own property list, because the rows are shown and edited
        // through the table.
        tableData.SetLocalVisible(false, GetRootPropertyGroup());
    }

    public override ObjectInstance CreateInstance(string fullName)
    {
        return new TableViewModel( this, fullName );
    }

    /// <summary>
    /// Get the property group definition for the Table Data properties.
    /// </summary>
    internal ContextFlags RowGroup
    {
        get
        {
            // Returns the same list that the notify overrides compare against by reference.
            return ((RepeatingPropertyDefinition)this.GetRootPropertyGroup()[0]).Definitions; 
        }
    }

    /// <summary>
    /// The model definition that owns the table these columns belong to.
    /// </summary>
    internal Storage.ObjectDefinition Parent
    {
        get
        {
            return this.dataSource?.GetOutputTable()?.Parent;
        }
    }

    internal TableModel DataSource
    {
        get
        {
            return this.dataSource;
        }
        set
        {
            this.dataSource = value;
        }
    }

    public override ContextFlags GetPropertyGroupDefinition(PropertyGroupClass propertyGroupClass)
    {
        // Only the repeating local list maps to the column definitions; every other class is
        // resolved by the base.
        if( propertyGroupClass == PropertyGroupClass.DataSet )
            return ((RepeatingPropertyDefinition)this.GetRootPropertyGroup()[0]).Definitions; 
        else
            return base.GetPropertyGroupDefinition( propertyGroupClass );
    }

    public override void NotifyPropertyRemoved(ContextFlags propertyGroupDefinition, PropertyDefinition propDef, int index, Dictionary<TableRow, IStringValueSource> dictPropertyListItemToParentItem)
    {
        ContextFlags raw = ((RepeatingPropertyDefinition)this.GetRootPropertyGroup()[0]).Definitions; // The raw property definition

        // Check the property group to see if we should changed the tabel user interface
        if( ReferenceEquals( propertyGroupDefinition, raw ) )
        {
            this.DataSource.OnFieldRemoved( propDef );
        }

        base.NotifyPropertyRemoved(propertyGroupDefinition, propDef, index, dictPropertyListItemToParentItem);
    }

    public override void NotifyPropertyInserted(ContextFlags propertyGroupDefinition, PropertyDefinition propDef, int index, Dictionary<TableRow, IStringValueSource> dictPropertyListItemToParentItem)
    {
        var raw = ((RepeatingPropertyDefinition)this.GetRootPropertyGroup()[0]).Definitions; // The raw property definition

        // Check the property group to see if we should changed the tabel user interface
        if( ReferenceEquals( propertyGroupDefinition, raw ) )
        {
            this.DataSource.OnFieldInserted( propDef, index );
        }

        base.NotifyPropertyInserted(propertyGroupDefinition, propDef, index, dictPropertyListItemToParentItem);
    }

    public override void NotifyPropertyMoved(ContextFlags propertyGroupDefinition, int index, int newIndex)
    {
        var raw = ((RepeatingPropertyDefinition)this.GetRootPropertyGroup()[0]).Definitions; // The raw property definition

        // Check the property group to see if we should changed the tabel user interface
        if( ReferenceEquals( propertyGroupDefinition, raw ) )
        {
            this.DataSource.OnFieldAdded( propertyGroupDefinition[newIndex] );
        }

        base.NotifyPropertyMoved(propertyGroupDefinition, index, newIndex);
    }

    public override void NotifyPropertyDefinitionRenamed(PropertyDefinition propertyDefinition, string oldName)
    {
        // Rename the properties in the Table User Interface
        this.DataSource.OnFieldRenamed( propertyDefinition, oldName );

        base.NotifyPropertyDefinitionRenamed(propertyDefinition, oldName);
    }

    public override void NotifyPropertyDefinitionDisplayNameChanged(PropertyDefinition propDef)
    {
        // Rename the properties in the Table User Interface
        this.DataSource.OnFieldReset( propDef );

        base.NotifyPropertyDefinitionDisplayNameChanged(propDef);
    }

    public override void NotifyPropertyDefinitionDisplayFormatChanged(PropertyDefinition propDef)
    {
        this.DataSource.RaiseLoaded( propDef );

        base.NotifyPropertyDefinitionDisplayFormatChanged(propDef);
    }

    public override void NotifyPropertyCompileOptionsChanged(ContextFlags propertyGroupDefinition, PropertyDefinition propertyDefinition)
    {
        // Skipped when no data source is assigned.
        if( this.DataSource != null )
            this.DataSource.OnFieldChanging( propertyDefinition );

        base.NotifyPropertyCompileOptionsChanged(propertyGroupDefinition, propertyDefinition);
    }

    public override void NotifyNumericPropertyDefaultUnitSubTypeChanged(NumericProperty repeatingPropertyGroup, ContextFlags propertyGroupDefinition, int index, int newUnitSubtype)
    {
        // The base runs first, so the definition already carries the new subtype when each row's
        // value is updated.
        base.NotifyNumericPropertyDefaultUnitSubTypeChanged(repeatingPropertyGroup, propertyGroupDefinition, index, newUnitSubtype);

        // Update the numeric properties in the Table User Interface to the new unit subtype
        foreach( TableRow row in this.DataSource.GetOutputTable().GetTableInfo().Rows )
        {
            ( row[repeatingPropertyGroup.PropertyIndex] as UnitizedNumericProperty ).SetIntegerValue( newUnitSubtype );
        }
    }
}
