/*
 * Builds the list of names offered for an element reference property under a given object
 * definition. GetValuesUnder returns a single placeholder for create-type references. Otherwise it
 * gathers names from CollectNames, nested-collection references, token states (when the property
 * group belongs to a step) and matching properties, then puts the none entry first. CollectNames
 * lists processes, object instances or matching elements, depending on the configured class type
 * and flag. It appends state variables of a matching type, and at the top level it recurses into
 * objects and facility nodes with dotted prefixes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvetec.DorvetecEnums;
using GalteZa.Extensions;
using AllocationModel;
using DataTable2;
using LogExpressions;
using ModelElements;
using Nodes;
using Resources2;
using Storage;
using Textures;

namespace Properties2
{
    class ValueListProvider : IValueLookup
    {
        private readonly ElementReferenceProperty property;
        private readonly string noneValue;
        private readonly Type elementClassType;
        private readonly Guid definitionId;
        private readonly GalteZa.ElementReferenceType referenceType;
        private readonly PropertyValueListFilterType filterType;
        private readonly bool listObjectInstances;

        public ValueListProvider(ElementReferenceProperty property, Type elementClassType, string noneValue, Guid definitionId, GalteZa.ElementReferenceType referenceType, PropertyValueListFilterType filterType, bool listObjectInstances)
        {
            this.property = property;
            this.elementClassType = elementClassType;
            this.noneValue = noneValue;
            this.definitionId = definitionId;
            this.referenceType = referenceType;
            this.filterType = filterType;
            this.listObjectInstances = listObjectInstances;
        }

        #region Implementation of IValueLookup
        /// <summary>
        /// s is the dotted prefix added to each name. includeDocked is true only for the top-level
        /// call; recursive calls pass false, so nested levels list only public members and do not
        /// recurse further.
        /// </summary>
        private List<string> CollectNames(ObjectDefinition parent, string s, bool includeDocked)
        {
            bool includeDockedReal = includeDocked;
            var values = new List<string>();
            if (this.elementClassType == typeof(Definitions.ProcessElement))
            {
                parent.Processes.ForEach(n =>
                    {
                        if (includeDockedReal || n.IsPublic())
                        {
                            // Processes that come from an interface are skipped unless they are
                            // overrides. Under Default only user-executable processes are listed,
                            // and any other filter type lists none.
                            if (n.interfaceProcessIndex == -1 || n.isOverride)
                            {
                                switch (this.filterType)
                                {
                                    case PropertyValueListFilterType.None:
                                        values.Add(s + n.InstanceName);
                                        return;
                                    case PropertyValueListFilterType.Default:
                                        if (n.GetIsUserExecutable())
                                            values.Add(s + n.InstanceName);
                                        return;
                                }
                            }
                        }
                    });
            }
            else if (this.listObjectInstances)
            {
                values.AddRange(parent.ModelObjects.Select(p => s + p.InstanceName));
                values.AddRange(parent.FacilityNodes.Select(p => s + p.InstanceName));
            }
            else
            {
                foreach (ModelElement element in parent.Elements)
                {
                    // An element matches when it is visible at this level and its runtime type
                    // equals the class type, or no class type is set. ElementInstance3 elements
                    // must also carry the configured definition id.
                    if ((includeDockedReal || element.IsPublic()) && (this.elementClassType == null || element.GetType() == this.elementClassType) && (element.GetType() != typeof(Definitions.ElementInstance3) || (((Definitions.ElementDefinition) element.definition).GetDefinitionId() == this.definitionId)))
                    {
                        values.Add(s + element.InstanceName);
                    }
                }
            }
            // Element names are sorted first, and state names are appended in their own sorted
            // order, so the two groups stay apart instead of interleaving.
            values.Sort();

            var additionalValues = parent
                                    .GetStates().OfType<ElementTypeGridItem>()
                                    .Where(a => this.elementClassType == null || (a.ElementType() != null && a.ElementType().ElementType == this.elementClassType))
                                    .Select(a => s + a.Name)
                                    .OrderBy(a => a);
            values.AddRange(additionalValues);
            if (includeDockedReal)
            {
                foreach (IExportContext2 allElement in parent.ModelObjects)
                {
                    // ElementBase objects are not searched. Each other object's definition is
                    // searched with its name and a dot as prefix, so object A holding B
                    // contributes A.B.
                    if (!(allElement is ElementBase))
                    {
                        if (includeDockedReal || allElement.IsPublic())
                        {
                            values.AddRange(CollectNames(allElement.definition as ObjectDefinition, s + allElement.Name + ".", false));
                        }
                    }
                }
                foreach (FacilityNode node in parent.FacilityNodes)
                {
                    if (includeDockedReal || node.IsPublic())
                        values.AddRange(CollectNames(node.definition as ObjectDefinition, s + node.Name + ".", false));
                }
            }
            return values;
        }

        public string[] GetValuesUnder(ObjectDefinition currentElement)
        {
            if (currentElement == null)
                return null;

            // Create-type references return before any names are collected.
            if (this.referenceType == GalteZa.ElementReferenceType.Create)
                return new[] { "[Auto created]" };

            var values = CollectNames(currentElement, string.Empty, true);
            // Each nested-collection reference contributes the names under its definition,
            // prefixed by the reference name.
            values.AddRange(currentElement.GetQueryHelper().AllReferences().Where(p => p.Definition() is NestedCollection).SelectMany(NamesFromReference));

            // Token state names are offered only when the property belongs to a step definition's
            // group.
            if (this.property.Group != null && this.property.Group.Owner is StepDefinition)
            {
                values.AddRange(currentElement.GetTokenDefinitions().SelectMany(StateNamesOf).OrderBy(a => a));
            }
            var cr = new List<string>(currentElement.GetPropertyNames(IsMatchingProperty));
            cr.Sort();
            values.AddRange(cr);
            // A null noneValue means no empty choice; otherwise it is placed ahead of every other
            // entry.
            if (this.noneValue != null)
                values.Insert(0, this.noneValue);
            return values.ToArray();
        }

        /// <summary>
        /// Definitions with an empty CollectAssociatedInstances() contribute no names, so no recursive collection is made
        /// for them.
        /// </summary>
        private IEnumerable<string> NamesFromReference(ReferenceResolver.ReferenceEntry pa)
        {
            return pa.Definition().CollectAssociatedInstances().Count > 0
                    ? CollectNames(pa.Definition(), pa.GetName() + ".", false)
                    : Enumerable.Empty<string>();
        }

        private IEnumerable<string> StateNamesOf(Definitions.TokenDefinition obj)
        {
            return obj.GetStates().OfType<ElementTypeGridItem>().Where(MatchesType).Select(item => obj.Name + "." + item.Name);
        }

        private bool MatchesType(ElementTypeGridItem attr)
        {
            return this.elementClassType == null || (attr.ElementType() != null && attr.ElementType().ElementType == this.elementClassType);
        }

        private bool IsMatchingProperty(PropertyDefinition a)
        {
            var s = a as ElementReferenceProperty;
            if (s != null)
                return this.elementClassType == null || s.ElementClassType == this.elementClassType;
            // A property that is not an element reference matches only if it is an object
            // reference property and no class type is set.
            return this.elementClassType == null && a is ObjectReferenceProperty;
        }
        #endregion
    }
}
