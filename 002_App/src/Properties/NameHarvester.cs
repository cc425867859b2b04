/*
 * Builds the sorted list of reference names that a path can use. A subclass supplies the names
 * found on one element. The base class walks from an object definition's root instance through its
 * elements, model objects and facility nodes, and prefixes each name with the dotted path of
 * instances leading to it.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Properties
{
	internal abstract class NameHarvester
	{
		protected abstract string[] HarvestNamesFrom(LogExpressions.ModelElement element);

		/// <summary>
		/// Root names stay unqualified. With includeChildren set, a name Level on a child instance
		/// Tank becomes Tank.Level.
		/// </summary>
		public List<string> CollectNames(Storage.ObjectDefinition definition, bool includeChildren)
		{
			List<string> names = new List<string>();
			this.AddNames(definition.RootInstance, string.Empty, names);
			if (includeChildren)
			{
				this.AddChildNames(definition, string.Empty, names);
			}
			names.Sort();
			return names;
		}

		private void AddNames(LogExpressions.ModelElement element, string prefix, List<string> names)
		{
			string[] harvested = this.HarvestNamesFrom(element);
			// An empty prefix adds no dot, so root names carry no leading separator.
			string qualifier = string.IsNullOrEmpty(prefix) ? string.Empty : (prefix + ".");
			foreach (string name in harvested)
			{
				names.Add(qualifier + name);
			}
		}

		private void AddChildNames(Storage.ObjectDefinition definition, string prefix, List<string> names)
		{
			foreach (LogExpressions.ModelElement element in definition.Elements)
			{
				this.AddInstanceNames(element, prefix, names);
			}
			foreach (Storage.IExportContext2 objectInstance in definition.ModelObjects)
			{
				this.AddInstanceNames(objectInstance, prefix, names);
			}
			foreach (Nodes.FacilityNode node in definition.FacilityNodes)
			{
				this.AddInstanceNames(node, prefix, names);
			}
		}

		private void AddInstanceNames(LogExpressions.ModelElement element, string prefix, List<string> names)
		{
			Textures.ElementBase elementBase = element as Textures.ElementBase;
			// Skips any element whose value source is a reference or has a true value, together
			// with everything beneath it.
			if (elementBase != null && (elementBase.GetValueSource().IsAReference() || elementBase.GetValueSource().HasTrueValue()))
			{
				return;
			}
			if (prefix != string.Empty)
			{
				prefix += ".";
			}
			prefix += element.InstanceName;
			if (element is Textures.ElementBase)
			{
				// ElementBase instances get the suffix [1], which gives paths such as A[1].B.
				prefix += "[1]";
			}
			this.AddNames(element, prefix, names);
			if (element is Storage.IExportContext2)
			{
				// Recursion descends only into IExportContext2 elements, and the prefix grows by
				// one level per nesting.
				this.AddChildNames(element.definition as Storage.ObjectDefinition, prefix, names);
			}
		}
	}
}
