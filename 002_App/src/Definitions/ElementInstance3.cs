/*
 * Model element that ElementDefinition.CreateInstance produces; at run time it gets an
 * AddInElementHost run space, and it names its XML type by its definition's type id.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace Definitions
{
	internal class ElementInstance3 : LogExpressions.ModelElement
	{

		public ElementInstance3(ElementDefinition definition, string name, Dorvetec.DorvetecEnums.ElementScope scope)
			: base(definition, name, scope)

		{

		}

		public override LogExpressions.ElementRunSpace CreateElementRunSpace(Storage.ObjectRunSpace parentRunSpace, App.Experiments.ModelRun modelRun)
		{
			return new AddInElementHost(parentRunSpace, modelRun, this);
		}

		public override int IconIndex
		{
			get
			{
				return 16;
			}
		}

		protected override string XmlType
		{
			get
			{
				// Uses the type id rather than the name, so this value stays the same when the
				// definition's Name is refreshed.
				return (this.definition as ElementDefinition).GetDefinitionId().ToString();
			}
		}

        protected override string ReadableXmlType
        {
            get
            {
                return (this.definition as ElementDefinition).Name;
            }
        }

    }


}
