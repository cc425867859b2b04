/*
 * Defines the per-instance object for the Agent definition in NestedCollection. It caches four of
 * that definition's property values and creates PopulationAgent run spaces for simulation runs. It
 * also widens autocomplete so that objects are included. The four cached fields are filled only by
 * BindPropertyInstanceReferences, so the getters are meaningful only after binding.
 */
namespace Textures
{
	using System.Collections.Generic;
	using Dorvetec.DorvetecEnums;
	using App.Experiments;
	using Constraints;
	using Expressions2;
	using LogExpressions;
	using ModelElements;
	using Storage;

	internal class ElementBase : IExportContext2
	{
		/// <summary>
		/// Filled from the InitialDesiredSpeed property slot; GetTravelModeLink returns it.
		/// </summary>
		private NumericExpression initialDesiredSpeed;
		private UnitizedNumericProperty initialNumberInSystem;
		private UnitizedNumericProperty maximumNumberInSystemLimit;
		private BoolExpression destroyable;

		public NumericExpression GetTravelModeLink()
		{
			return initialDesiredSpeed;
		}

		public UnitizedNumericProperty GetElementState()
		{
			return initialNumberInSystem;
		}

		public UnitizedNumericProperty GetEntityLink()
		{
			return maximumNumberInSystemLimit;
		}

		public BoolExpression GetValueSource()
		{
			return destroyable;
		}

		public ElementBase(NestedCollection modelDefinition, string instanceName, ElementScope privacy)
			: base(modelDefinition, instanceName, privacy)
		{
		}

		/// <summary>
		/// Reads four slots after those the base class consumed, in the order
		/// NestedCollection.DefineSchema adds them: InitialDesiredSpeed, InitialNumberInSystem,
		/// MaximumNumberInSystemLimit, Destroyable. If that order changes, these casts fail or bind
		/// the wrong values. Returns the next free index so a subclass can continue from it.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int index)
		{
			index = base.BindPropertyInstanceReferences(index);
			initialDesiredSpeed = (NumericExpression)propertyGroup[index++];
			initialNumberInSystem = (UnitizedNumericProperty)propertyGroup[index++];
			maximumNumberInSystemLimit = (UnitizedNumericProperty)propertyGroup[index++];
			destroyable = (BoolExpression)propertyGroup[index++];
			return index;
		}

		public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace controller, ModelRun initiator)
		{
			// A static run space passes null for the EntityPool, while CreateDynamicRunSpace
			// passes the caller's pool through.
			return new PopulationAgent(controller, initiator, this, null);
		}

		public virtual PopulationAgent CreateDynamicRunSpace(ObjectRunSpace controller, ModelRun initiator, EntityPool dynamicData)
		{
			return new PopulationAgent(controller, initiator, this, dynamicData);
		}

		public override IAutoCompleteProvider GetAutoCompleteObject(string subObject, AutoCompleteOptions options, ObjectDefinition context)
		{
			// Both autocomplete paths force IncludeObjects before deferring to the base, whatever
			// flags the caller passed.
			options |= AutoCompleteOptions.IncludeObjects;
			return base.GetAutoCompleteObject(subObject, options, context);
		}

		public override void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, ObjectDefinition context)
		{
			options |= AutoCompleteOptions.IncludeObjects;
			base.GetAutoCompleteChoices(choices, options, context);
		}
	}
}
