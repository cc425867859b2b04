/*
 * Adds a list of default sub-property values to a property-bag definition. The grid gets a
 * read-only button entry whose editor is an ItemCollectionView over that list, and the XML body
 * writes the list after the base content. ItemCollectionView adapts the list to the grid's
 * collection interface: it raises row events as the list changes and relays the owner's renames
 * and removal as its own events. The list is fetched with a ContextFlags group, which comes from
 * the extra bag in the grid or is passed in through GetDynamicPropertyDefaultValues. Derived
 * classes supply FindByName, which also serves the inherited name lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Bindings;
using ComponentExtensions;
using Localization;
using Properties;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Tables;
using Xml;

namespace Definitions
{
  internal abstract class PropertyDefinitionBase<T0> : PropertyBagDefinition
    where T0 : ObjectDefinition
  {
    #region constructors and lifecycle
      
    public PropertyDefinitionBase( string name ) : base( name )
    {
    }
    #endregion

    #region drill-down and IGridObject support

    /// <summary>
    /// Fills the resource format with the current count; for example, three values give the format
    /// filled with 3, and a null list counts as 0.
    /// </summary>
    private string getPersistGridDescription( ContextFlags propertyDefinitions )
    {
      var numSubItems = GetOwnValues( propertyDefinitions )?.Count ?? 0;
      return string.Format( ResourceStrings.RepeatGroupValueFormat(), numSubItems );
    }

    /// <summary>
    /// The editor item goes into gridItems, while the returned list is the one
    /// BuildGridPropertyItemList produced.
    /// </summary>
    public override TreeItemList GetGridPropertyItemList( TreeItemList gridItems, ObjectDefinition additionalBag )
    {
      // Get the top level one
      TreeItemList theList = BuildGridPropertyItemList( gridItems, additionalBag );
      // Stays null when no extra bag is given, so GetOwnValues is then called with null.
      ContextFlags categoryNeeded = null;
      if (additionalBag != null)
      {
        categoryNeeded = additionalBag.GetPropertyGroupDefinition( Group.GroupKey );
      }

      // Gets the full list of sub-entries
      TreeItem allItems = gridItems.FindOrAdd( ResourceStrings.DefaultDynamicPropertyValues() );
      // Now show the editor for the list of sub-items
      var editorItem = new TreeItem( ResourceStrings.SelectionRulePropertyDefaultSubPropertyValuesDisplayName(),
        allItems, getPersistGridDescription( categoryNeeded ), getPersistGridDescription( categoryNeeded ),
        Dorvetec.PropertyGridFeel.button, ResourceStrings.SelectionRulePropertyDefaultSubPropertyValuesDescription(),
        new DelegatedProperty<string>( ()=> getPersistGridDescription( categoryNeeded ), v => { },
          () => new ItemCollectionView( this, categoryNeeded, GetOwnValues( categoryNeeded ) ) ) );
      editorItem.SetReadOnly( true );
      // Places the editor right after the default-value row; if the lookup yields -1, the editor
      // goes to index 0.
      int pos = CollectionHelper.FindIndex<TreeItem>( gridItems, t => t.DisplayName == ResourceStrings.PropertyDefaultValueName() );
      gridItems.Insert( pos + 1, editorItem );
      return theList;
    }

    /// <summary>
    /// Routes the base class's name lookup to the derived class's typed FindByName.
    /// </summary>
    internal override ObjectDefinition FindPropBagDefByName( string name )
    {
      return FindByName( name );
    }

    public event EventHandler PropertyRemoved;

    public override void NotifyPropertyRemoved()
    {
      PropertyRemoved?.Invoke( this, EventArgs.Empty );
    }

    /// <summary>
    /// Wraps a DefaultSubPropertyValueList for the grid; each change is applied to that list first
    /// and then reported through the matching row event.
    /// </summary>
    private class ItemCollectionView : IGridObjectCollection, IEnumerable<IGridObject>
    {
      private readonly PropertyDefinitionBase<T0> owner;
      private readonly ContextFlags propertyDefinitions;
      private readonly DefaultSubPropertyValueList values;

      private event EventHandler collectionNameChanged;
      private event EventHandler deleted;

      public ItemCollectionView( PropertyDefinitionBase<T0> owner, ContextFlags propertyDefinitions, DefaultSubPropertyValueList values )
      {
        this.owner = owner;
        this.propertyDefinitions = propertyDefinitions;
        this.values = values;
      }
      public IGridObject this[ int index ] => values[index];
      public int Count => values.Count;

      /// <summary>
      /// Leaves a placeholder for a later format call; for example, an owner named R1 gives "R1 -
      /// &lt;display name&gt; {0}".
      /// </summary>
      public string CollectionNameFormat => string.Format( "{0} - "
        + ResourceStrings.SelectionRulePropertyDefaultSubPropertyValuesDisplayName(), owner.Name ) + " {0}";

      /// <summary>
      /// Each added handler also hooks the owner's PropertyChanged, and each removal unhooks one,
      /// so the view listens to the owner only while it has listeners.
      /// </summary>
      public event EventHandler CollectionNameChanged
      {
        add
        {
          owner.PropertyChanged += onOwnerPropertyChanged;
          collectionNameChanged += value;
        }
        remove
        {
          owner.PropertyChanged -= onOwnerPropertyChanged;
          collectionNameChanged -= value;
        }
      }
      private void onOwnerPropertyChanged( object sender, PropertyChangedEventArgs e )
      {
        // Only a rename matters, because the owner's name is part of CollectionNameFormat.
        if (e.PropertyName == "Name")
          collectionNameChanged?.Invoke( this, EventArgs.Empty );
      }

      public bool CanAdd => true;
      public bool CanRemove => true;
      public IGridObject AddNew()
      {
        DefaultSubPropertyValue newDef = new DefaultSubPropertyValue( owner, propertyDefinitions );

        values.Add( newDef );
        // Add appends, so the new row's index is Count - 1.
        RowInserted?.Invoke( this, new RowInsertedEventArgs( newDef, values.Count - 1 ) );
        return newDef;
      }
      public void FinishEdits()
      {
      }
      public IEnumerator<IGridObject> GetEnumerator()
      {
        return ((IEnumerable<DefaultSubPropertyValue>)values).GetEnumerator();
      }
      IEnumerator IEnumerable.GetEnumerator()
      {
        return values.GetEnumerator();
      }
      public object Insert( int index, IGridObject item, object keyObject )
      {
        values.Insert( index, item as DefaultSubPropertyValue );
        RowInserted?.Invoke( this, new RowInsertedEventArgs( item, index ) );
        return null;
      }
      public object Remove( IGridObject item, object keyObject )
      {
        values.Remove( item as DefaultSubPropertyValue );
        RowRemoved?.Invoke( this, new RowRemovedEventArgs( item ) );
        return null;
      }
      /// <summary>
      /// Both rows are read before any write, so an invalid index throws before the list changes or
      /// an event fires.
      /// </summary>
      public void Swap( int row1, int row2 )
      {
        DefaultSubPropertyValue val1 = values[row1];
        DefaultSubPropertyValue val2 = values[row2];
        values[row1] = val2;
        values[row2] = val1;
        RowsSwapped?.Invoke(this, new RowsSwappedEventArgs( row1, row2 ) );
      }
      public object KeyObject => values;

      /// <summary>
      /// Follows the same pattern as CollectionNameChanged, forwarding the owner's PropertyRemoved
      /// as Deleted.
      /// </summary>
      public event EventHandler Deleted
      {
        add
        {
          owner.PropertyRemoved += onOwnerRemoved;
          deleted += value;
        }
        remove
        {
          owner.PropertyRemoved -= onOwnerRemoved;
          deleted -= value;
        }
      }
      private void onOwnerRemoved( object sender, EventArgs e )
      {
        deleted?.Invoke( this, EventArgs.Empty );
      }

      public event EventHandler<RowInsertedEventArgs> RowInserted;
      public event EventHandler<RowRemovedEventArgs> RowRemoved;
      public event EventHandler<RowsSwappedEventArgs> RowsSwapped;
    }

    #endregion

    #region XML
    /// <summary>
    /// The list writes nothing when it is empty.
    /// </summary>
    protected override void WriteXmlBody( XmlWriter writer, ItemsDocumentWriter symbolList )
    {
      base.WriteXmlBody( writer, symbolList );

      // write any property entries
      GetDefaultValues().WriteXml( writer, symbolList );
    }

    protected override bool ReadXmlBody( XmlReader reader, XmlReadContext symbolList,
      INameValidator validator )
    {
      // The base reader gets first claim on the current element; only an element it rejects is
      // tried as a default-values block, read against this definition and its Group.
      if (base.ReadXmlBody( reader, symbolList, validator )) return true;

      // also attempt to read any "default dynamic property value" entries that we may have written
      var list = GetDefaultValues();
      if (list.ReadXml( reader, symbolList, this, Group ))
        return true;

      return false;
    }
    #endregion

    #region IO
    /// <summary>
    /// An argument that is not a ContextFlags reaches GetOwnValues as null.
    /// </summary>
    public GalteZa.IUserRuleDynamicPropertyDefaultValues GetDynamicPropertyDefaultValues( GalteZa.IPropertyDefinitions definitions )
    {
      return GetOwnValues( definitions as ContextFlags );
    }
    #endregion

    #region Sub Base Helper Methods

    // Needs to be implemented in the derived class that will subclass this
    internal abstract T0 FindByName( string name );

    #endregion
  }
}
