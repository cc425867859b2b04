using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Inventory;
using ModelElements;

namespace Storage
{
    /// <summary>
    /// The names the routing dependency grid offers in its drop-downs.
    /// </summary>
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// The names of this definition's node lists, sorted.
        /// </summary>
        public IList GetNodeListItems()
        {
            return GetProcessHelper().Where<ObjectList>(DelegateCache.NodeListPredicate ??= DelegateCache.Instance.IsNodeListType)
                .Select(DelegateCache.ListInstanceNameSelector ??= DelegateCache.Instance.GetListInstanceName)
                .OrderBy(DelegateCache.IdentityStringSelector ??= DelegateCache.Instance.IdentityString)
                .ToList();
        }

        /// <summary>
        /// The routing groups of this definition by name, then those of each placed object whose
        /// definition has any, qualified by the object's name ("object.group"); each part sorted.
        /// </summary>
        public IList GetRoutingGroupItems()
        {
            List<string> names = Elements.OfType<RoutingGroupElement>()
                .OrderBy(DelegateCache.RoutingGroupNameSelectorB ??= DelegateCache.Instance.GetRoutingGroupNameB)
                .Select(DelegateCache.RoutingGroupNameSelectorC ??= DelegateCache.Instance.GetRoutingGroupNameC)
                .ToList();
            Func<IExportContext2, ObjectDefinition> toFacility = DelegateCache.ModelSelector ??= DelegateCache.Instance.CastToModel;
            Func<ObjectDefinition, bool> hasGroups = DelegateCache.HasRoutingGroupsPredicate ??= DelegateCache.Instance.HasRoutingGroups;
            // Objects whose definition is no model (or has no routing group) offer nothing.
            names.AddRange(ModelObjects
                .Where(element => toFacility(element) != null && hasGroups(toFacility(element)))
                .OrderBy(DelegateCache.ObjectInstanceNameSelector ??= DelegateCache.Instance.GetObjectInstanceName)
                .SelectMany(DelegateCache.SortedRoutingGroupNamesSelector ??= DelegateCache.Instance.GetSortedRoutingGroupNames));
            return names;
        }
    }
}
