/*
 * Defines a list-formatted property whose value names an external node, with NullString as its
 * default. Its instances are ModelObjectProperty objects and its grid texts come from localized
 * resources. Its value list comes from an ExternalNodeValueProvider given the same NullString, so
 * that string heads the offered choices.
 */
using System.CodeDom.Compiler;
using System.Reflection;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using System.Collections.Generic;
using Dorvetec.Containers;

namespace ModelElements
{
    [PropertyDefinitionName("ExternalNodeProperty")]
    class ExternalNodeProperty : Properties2.PropertyDefinition
    {
        public ExternalNodeProperty(string name) :
            base(name)
        {
            DefaultString = NullString;
            DataFormat = Dorvetec.DataFormat.List;
        }

        ///<summary>
        ///Returns the class name for this property grid item.</summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public override string GetGridObjectClassName()
        {
            return Localization.ResourceStrings.ExternalNodePropertyClassName();
        }

        ///<summary>
        ///Returns the class description for this property grid item.</summary>
        public override string GetGridObjectDescription()
        {
            return Localization.ResourceStrings.ExternalNodePropertyClassDescription();
        }

        public override Properties2.PropertyInstance CreateInstance(Bindings.TableRow row)
        {
            return new ModelObjectProperty(this, row);
        }

        internal override AllocationModel.IValueLookup ValueProvider
        {
            get
            {
                // A new provider is built on each access.
                return new Properties2.ExternalNodeValueProvider(NullString);
            }
        }

        public override PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList target, Bindings.ObjectDefinition obj)
        {
            // Passes through to BuildGridPropertyItemList with no changes.
            return BuildGridPropertyItemList(target, obj);
        }
    }
}
