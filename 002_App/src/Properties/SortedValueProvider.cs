using System.Collections.Generic;
using AllocationModel;
using Experimentation;

namespace Properties
{
  /// <summary>
  /// Choices of a selection rule property: the names of the selection rules registered for the
  /// model, sorted, after the null choice.
  /// </summary>
  internal class SortedValueProvider : IValueLookup
  {
    private readonly string nullChoice;
    private readonly Storage.ObjectDefinition model;

    public SortedValueProvider( string nullChoice, Storage.ObjectDefinition model )
    {
      this.nullChoice = nullChoice;
      this.model = model;
    }

    /// <summary>
    /// The model given here wins; without one, the definition asked about supplies the services.
    /// </summary>
    public string[] GetValuesUnder( Storage.ObjectDefinition definition )
    {
      var services = ( model ?? definition )?.Context;
      if ( services == null )
        return null;
      List<string> names = ScheduleRegistrar.GetNames( services );
      names.Sort();
      if ( nullChoice != null )
        names.Insert( 0, nullChoice );
      return names.ToArray();
    }
  }
}
