/*
 * Declares the single-transporter reference property, registered as TransporterProperty, which the
 * base constructor limits to transporter objects. Each row gets a TransporterPropertyInstance. The
 * referenced element type is looked up, or added, through the transporter definition on the
 * current services. Values are treated as indexed, and the table column is typed as a transporter
 * list.
 */
using System;

namespace Definitions
{
	[Dorvetec.Containers.PropertyDefinitionName("TransporterProperty")]
	internal class TransporterPropertyDefinition : ModelElements.ObjectReferenceProperty, GalteZa.ITransporterInstanceReferencePropertyDefinition
	{
		public TransporterPropertyDefinition(string name) : base(name, Dorvetec.DorvetecEnums.ValidObjectType.Transporter)
		{
		}

		public override Properties2.PropertyInstance CreateInstance(Bindings.TableRow containingRunSpace)
		{
			return new TransporterPropertyInstance(this, containingRunSpace);
		}

		public override string GetGridObjectClassName()
		{
			return Localization.ResourceStrings.TransporterPropertyClassName();
		}

		public override string GetGridObjectDescription()
		{
			return Localization.ResourceStrings.TransporterPropertyClassDescription();
		}
		protected override Hosting.ElementDefinition ElementReferenceValueTypeCore => Nodes.TransporterDefinition.GetOrAddDefinition(Services);
		public override bool ElementReferenceValueIsIndexed
		{
			get { return true; }
		}
		public override Nullable<Dorvetec.ListType> TableColumnListType => Dorvetec.ListType.Transporter;
	}
}
