/*
 * Grid object with a TextDefinitionFactory parent that adds only a settable ModelStep target to
 * ObjectInstance.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using Bindings;
using Visuals;
using Tables;

namespace Experimentation
{
	#region ValueGridObject Grid
	/// <summary>
	/// Grid object that refers to a target step.
	/// </summary>
	internal class ValueGridObject : ObjectInstance
	{
		private ModelStep _target;

		internal ValueGridObject(TextDefinitionFactory parent, string name) : base(parent, name)
		{
		}

		public ModelStep Target
		{
			get { return _target; }
			set { _target = value; }
		}
	}
	#endregion
}
