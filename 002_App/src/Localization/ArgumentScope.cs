/*
 * Bundles a table row, a run space and a row index into an immutable value that can also dispose
 * an optional inner resource; equality and hashing compare all four fields, including the inner
 * disposable, so two scopes over the same row but with different inner objects are not equal.
 */
using System;
using Dorvetec.DorvetecEnums;
using System.Collections.Generic;
using Bindings;
using Storage;

namespace Localization
{
	internal readonly struct ArgumentScope : IDisposable, IEquatable<ArgumentScope>
	{
		public ArgumentScope(TableRow group, ObjectRunSpace vals, int rowIdx, IDisposable opt)
		{
			PropertyGroup = group;
			PropertyParentRunSpace = vals;
			_inner = opt;
			RGRowIndex = rowIdx;
		}

		private IDisposable _inner { get; }

		public TableRow PropertyGroup { get; }
		public ObjectRunSpace PropertyParentRunSpace { get; }

		public int RGRowIndex { get; }
		public static bool operator !=(ArgumentScope left, ArgumentScope right)
		{
			return !(left == right);
		}

		public static bool operator ==(ArgumentScope left, ArgumentScope right)
		{
			return left.Equals(right);
		}

		public void Dispose()
		{
			// Disposing only forwards to the optional inner object, so a scope built with null
			// does nothing; because the struct is copied by value, every copy disposes the same
			// inner object.
			_inner?.Dispose();
		}

		public override string ToString()
		{
			var __builder__ = new System.Text.StringBuilder();
            // The printed label is ExpressionResolvedPropertyGroup, not the struct's name, and the
            // inner disposable is left out of the text.
            __builder__.Append("ExpressionResolvedPropertyGroup");
            __builder__.Append(" { ");
            if (this.PrintMembers(__builder__))
            
            {
                __builder__.Append(' ');
            }
            __builder__.Append('}');
            return __builder__.ToString();
		}
		private bool PrintMembers(System.Text.StringBuilder builder)
		{
            builder.Append("PropertyGroup = ");
            builder.Append((object)this.PropertyGroup);
            builder.Append(", PropertyParentRunSpace = ");
            builder.Append((object)this.PropertyParentRunSpace);
						            builder.Append(", RGRowIndex = ");
				builder.Append(this.RGRowIndex.ToString());
						return true;
		}

		public override int GetHashCode()
		{
			// Each step multiplies the running hash by -1521134295 and adds the next field's hash;
			// EqualityComparer.Default gives null fields a hash of 0 instead of throwing.
			return ((EqualityComparer<TableRow>.Default.GetHashCode(PropertyGroup) * -1521134295 +
					 EqualityComparer<ObjectRunSpace>.Default.GetHashCode(PropertyParentRunSpace)) *
					-1521134295 +
					EqualityComparer<int>.Default.GetHashCode(RGRowIndex)) *
				   -1521134295 +
				   EqualityComparer<IDisposable>.Default.GetHashCode(_inner);
		}

		public override bool Equals(object obj)
		{
			return obj is ArgumentScope group && Equals(group);
		}

		public bool Equals(ArgumentScope other)
		{
			return EqualityComparer<TableRow>.Default.Equals(PropertyGroup, other.PropertyGroup) &&
				   EqualityComparer<ObjectRunSpace>.Default.Equals(PropertyParentRunSpace,
						   other.PropertyParentRunSpace) &&
				   EqualityComparer<int>.Default.Equals(RGRowIndex, other.RGRowIndex) &&
				   EqualityComparer<IDisposable>.Default.Equals(_inner, other._inner);
		}
	}
}
