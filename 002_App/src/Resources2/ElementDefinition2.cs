/*
 * Definition for the "Missing" element kind that names ElementInstance2 as its element type and
 * ElementRunSpace2 as its run-space type. Every instance it creates has private scope, and
 * GetDefinition fetches this definition for a model through the base class's generic lookup.
 */
using System;
using Bindings;
using Constraints;
using LogExpressions;
using Dorvetec.DorvetecEnums;
using ElementDefinition = Hosting.ElementDefinition;

namespace Resources2
{
	internal class ElementDefinition2: ElementDefinition
	{
		public ElementDefinition2(ServiceContainer model): base("Missing", model)
		{ }

		public override Type ElementType => typeof(ElementInstance2);

		public override Type RunSpaceType => typeof(ElementRunSpace2);

		public override ObjectInstance CreateInstance(string editContextName)
		{
			return new ElementInstance2(this, editContextName, ElementScope.Private);
		}

		public static ElementDefinition2 GetDefinition(ServiceContainer model)
		{
			return ElementDefinition.GetDefinition<ElementDefinition2>(model);
		}
	}
}
