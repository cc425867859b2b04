/*
 * Exposes an object run space through the runtime-data interfaces, reading the run space on each
 * access instead of caching values. Location is cast between the facility and location types in
 * both directions, and size, current facility and global network are rebuilt or looked up on every
 * get. Two lazy enumerations walk the run space's child links and attached tokens, so their
 * results reflect the state at the time they are iterated.
 */
using System.Collections.Generic;

using Dorvetec;
using Dorvetec.DorvetecEnums;

using GalteZa;

using Routing;
using App.Collections;
using App.Experiments;
using Schedules;
using Storage;
using Textures;
using Nodes;

namespace Properties2
{
  class ElementRuntimeData : ElementDataAdapter, IIntelligentObjectRuntimeData, IElementData
  {
    private readonly ObjectRunSpace runSpace;

    #region Constructors

    public ElementRuntimeData( ObjectRunSpace rs )
      : base( rs )
    {
      runSpace = rs;
    }

    #endregion

    #region Properties

    public ObjectRunSpace GetRunSpace()
    {
      return runSpace;
    }

    #endregion

    #region IIntelligentObjectRuntimeData Members

    public FacilityLocation Location
    {
      get
      {
        return ( FacilityLocation ) runSpace.Location;
      }
      set
      {
        // Preserve mode is passed to the run space; the value must be castable to LocationData or
        // the cast throws.
        runSpace.SetLocation( ( LocationData ) value, ObjectRunSpace.LocationMode.Preserve );
      }
    }

    public IIntelligentObjectRuntimeData CurrentFacility
    {
      get
      {
        // Returns null when the run space is not inside a facility.
        if( runSpace.CurrentFacilityRunSpace != null )
          return runSpace.CurrentFacilityRunSpace.RuntimeData();

        return null;
      }
    }

    public FacilitySize Size
    {
      get
      {
        // The constructor receives length, height and width in that order.
        return new FacilitySize( runSpace.SizeLength(), runSpace.SizeHeight(), runSpace.SizeWidth() );
      }
    }

    public INetworkRuntimeData Global
    {
      get
      {
        // No global network yields null, so callers must handle null.
        if( runSpace.GetGlobalNetwork() == null )
          return null;

        return runSpace.GetGlobalNetwork().RuntimeData;
      }
    }

    public IEnumerable<IEntityRuntimeData> EntitiesOnLinks
    {
      get
      {
        // Lazy: nothing is read until the caller iterates, and only queue entries whose item has
        // EdgeType 0 are yielded; the as-cast yields null for runtime data that is not entity
        // data.
        foreach( LinkElement2 linkRunSpace in runSpace.GetChildLinks() )
        {
          EntryQueue<TravelerEdgeNode>.EntryEnumerator animationPositions = linkRunSpace.GetFlowQueue().CreateEnumerator();
          // The finally block also runs when the caller stops iterating early and disposes the
          // iterator, so the queue enumerator is always released.
          try
          {
            while( animationPositions.MoveNext() )
            {
              QueueEntry<TravelerEdgeNode> animationPosition = animationPositions.Current;
              if( animationPosition.GetItem().EdgeType == 0 )
                yield return animationPosition.GetItem().Entity.RuntimeData() as IEntityRuntimeData;
            }
          }
          finally
          {
            animationPositions.Dispose();
          }
        }
      }
    }

    public IEnumerable<IAgentRuntimeData> AgentsInFreespace
    {
      get
      {
        // The foreach casts each attached token to PopulationAgent, so a token of another type
        // throws InvalidCastException during iteration.
        foreach( PopulationAgent agent in runSpace.AttachedTokens )
          yield return agent.ResetRecursively();
      }
    }

    #endregion
  }
}
