using App.Experiments;
using LogExpressions;
using Storage;

namespace Resources2
{
	/// <summary>
	/// Run space of a placeholder element (an element whose type could not be loaded). It holds
	/// the element's place among its parent's run spaces and takes part in a run only through the
	/// behavior every element run space has; the element itself has no logic to run.
	/// </summary>
	internal class ElementRunSpace2 : ElementRunSpace
	{
		public ElementRunSpace2(ObjectRunSpace parent, ModelRun run, ElementInstance2 element) : base(parent, run, element)
		{
		}
	}
}
