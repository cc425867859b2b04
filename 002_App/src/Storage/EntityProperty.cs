/*
 * Extends the collection argument so object instances can be named in the qualified form parent
 * name, dot, instance name: that form is offered as an implicit default, accepted by the name
 * matcher, and used to widen the candidate search.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Storage
{
    class EntityProperty : ModelElements.CollectionArgument
    {

        public EntityProperty(DynamicObjectReferenceProperty arg, Bindings.TableRow log) : base(arg, log)
        {
        }

        protected override string GetImplicitDefault(String parameterName)
        {
            // Only when the definition enables the default entity and the implicit binding prefers
            // it; otherwise the base default is returned.
            if (((DynamicObjectReferenceProperty)GetDefinition()).UseDefaultEntity && ImplicitBindingPreferresDefaultEntity(parameterName))
            {
                var boundObject = implicitBindingSource as Textures.FixedObjectDefinition;
                if (boundObject != null && boundObject.GetOwnInstance() != null)
                    return boundObject.GetOwnInstance().Parent.Name + "." + boundObject.GetOwnInstance().InstanceName;
            }
            return base.GetImplicitDefault(parameterName);
        }

        protected override bool  InstanceNameMatcher(IExportContext2 obj, String matchZeichenfolge)
        {
            if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(obj.Parent.Name + "." + obj.InstanceName, matchZeichenfolge)) return true;
            return base.InstanceNameMatcher(obj, matchZeichenfolge);
        }

        protected override IEnumerable<IExportContext2> GetPossibleObjectInstances(ObjectDefinition owningModel, String matchZeichenfolge)
        {
            IEnumerable<IExportContext2> candidates = base.GetPossibleObjectInstances(owningModel, matchZeichenfolge);
            int separatePosition = matchZeichenfolge.LastIndexOf('.');
            // For "Pump.Motor" the dot is at 4, so "Motor" is looked up and those objects go ahead
            // of the base candidates; a trailing dot or no dot keeps only the base candidates.
            if (separatePosition >= 0 && separatePosition < matchZeichenfolge.Length - 1)
            {
                var newMatchZeichenfolge = matchZeichenfolge.Substring(separatePosition + 1);
                candidates = owningModel.FindModelObjects(newMatchZeichenfolge).Concat(candidates);
            }
            return candidates;
        }

        public Textures.ElementBase FindObjectInstanceExpressionChecked(Definitions.TokenRunSpace2 node, ObjectRunSpace error)
        {
            // The as cast gives null when the found instance is not an ElementBase.
            return base.FindObjectInstanceExpressionChecked(node, error, -1) as Textures.ElementBase;
        }

    }
}
