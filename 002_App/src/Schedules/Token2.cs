using System;
using Xml;

namespace Schedules {
	/// <summary>
	/// One token of an expression as ExpressionParser reads it: its kind, its text as the modeler
	/// wrote it (without the quotes of a string), its value when it is a number, where it starts in
	/// the expression, and whether a dot joined it to the token before.
	/// </summary>
	internal struct Token2 {
		private readonly ArchiveEntryKind kind;
		private readonly string text;
		private readonly double number;
		private readonly int position;
		private readonly bool dotted;

		public Token2(ArchiveEntryKind kind, string text, double number, int position, bool dotted) {
			this.kind = kind;
			this.text = text;
			this.number = number;
			this.position = position;
			this.dotted = dotted;
		}

		public ArchiveEntryKind GetKind() => kind;

		public string Text => text;

		public double GetNumber() => number;

		/// <summary>
		/// Index in the expression text of the token's first character.
		/// </summary>
		public int GetPosition() => position;

		/// <summary>
		/// True when a dot stood between this token and the one before, as for "B" in "A.B".
		/// </summary>
		public bool IsDotted() => dotted;

		public override string ToString() => kind + ": " + text;
	}
}
