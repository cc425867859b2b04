/*
 * Pairs a state instance with an integer index as an immutable value, read back through Owner and
 * Index.
 */
using Dorvetec;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Properties
{
	internal struct OwnerIndex
	{
		private readonly Bindings.StateInstance owner;

		private readonly int index;

		public OwnerIndex(Bindings.StateInstance owner, int index)
		{
			this.owner = owner;
			this.index = index;
		}

		public readonly Bindings.StateInstance Owner()
		{
			return this.owner;
		}

		public readonly int Index()
		{
			return this.index;
		}
	}
}
