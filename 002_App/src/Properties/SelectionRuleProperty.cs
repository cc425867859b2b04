/*
 * Defines a property kind whose values name selection rules. The empty choice displays "None", the
 * value is picked from a list, instances are SequenceRule objects, and names resolve through
 * ScheduleRegistrar within the owning model.
 */
using AllocationModel;
using Bindings;
using Definitions;
using Experimentation;
using Localization;
using Properties2;

namespace Properties
{
  // Defines the kind of property that can point to a
  // selection rule
  [Dorvetec.Containers.PropertyDefinitionName( "SelectionRuleProperty" )]
  internal class SelectionRuleProperty : PropertyDefinitionBase<ScheduleRegistrar>, GalteZa.ISelectionRuleReferencePropertyDefinition
  {
    #region constructors and lifecycle

    public SelectionRuleProperty( string name ) :
      base( name )
    {
      // Update the defaults
      NullString = "None";

      // Copies NullString after it is set, so the default is "None"; reversing the two lines would
      // copy the earlier value.
      DefaultString = NullString;
      DataFormat = Dorvetec.DataFormat.List;
    }

    public override PropertyInstance CreateInstance( TableRow propertyDefinitions )
    {
      return new SequenceRule( this, propertyDefinitions );
    }
    #endregion
  
    #region drill-down and IGridObject support

    public override string GetGridObjectClassName()
    {
      return ResourceStrings.SelectionRulePropertyClassName();
    }


    public override string GetGridObjectDescription()
    {
      return ResourceStrings.SelectionRulePropertyLongDescription();
    }

    #endregion

    #region Value Provider

    internal override IValueLookup ValueProvider
    {
      // A new provider is built on every read, so it always takes the current NullString and
      // OwningModel.
      get
      {
        // The values are the list of known defined selection rules
        return new SortedValueProvider( NullString, OwningModel );
      }
    }

    /// <summary>
    /// Supplies the typed lookup that the base class's FindPropBagDefByName also relies on.
    /// </summary>
    internal override ScheduleRegistrar FindByName( string name )
    {
      return ScheduleRegistrar.Find( name, OwningModel );
    }

    #endregion
  }
}
