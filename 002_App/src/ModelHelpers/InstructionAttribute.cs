/*
 * Attribute that records an instruction namespace and any number of alias names, handing both back
 * unchanged through read-only properties. Passing no aliases gives an empty array.
 */
using System;
using Dorvetec.Containers.Instructions;

namespace ModelHelpers
{
	internal class InstructionAttribute : Attribute
	{
		readonly NamedInstructionNamespace pnamespace;
		readonly string[] pnames;

		public InstructionAttribute(NamedInstructionNamespace instructionNamespace, params string[] names)
		{
			this.pnamespace = instructionNamespace;
			this.pnames = names;
		}

		public NamedInstructionNamespace InstructionNamespace
		{
			get
			{
				return this.pnamespace;
			}
		}

		public string[] Aliases
		{
			get
			{
				return this.pnames;
			}
		}
	}
}
