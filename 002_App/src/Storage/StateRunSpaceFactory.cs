/*
 * Creates the per-run state for a rate element: each call to CreateStateRunSpace returns a new
 * CostValues bound to that run space.
 */
using App.Collections;
using Bindings;
using LogExpressions;
using ModelElements;
using Properties;

namespace Storage
{
	internal class StateRunSpaceFactory : ParameterValueElement
	{
		public StateRunSpaceFactory(RateObject rateObject, StateTableList tables) : base(rateObject, tables) { }

		public override StateInstance CreateStateRunSpace(ElementRunSpace space)
		{
			// This element itself is passed as the definition of the new CostValues.
			return new CostValues(this, space);
		}
	}
}
