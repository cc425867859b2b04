/*
 * Immutable value that pairs a source object with an optional model element and a reference kind.
 * Factory methods set the kind by how the source is given, and the static fields are shared
 * sourceless markers for other kinds. Callers turn the source into an element definition or a
 * property group with AsSource and AsValue, and sort operands with IsDefault and IsTerminal.
 */
using Bindings;
using ModelElements;
using LogExpressions;
using Tables;
using ElementDefinition = Hosting.ElementDefinition;

namespace Expressions2 {
	//-----------------------------------------------------------------------------------------------
	internal readonly struct Operand {
		#region Public (Fields)
		/// <summary>
		/// Each marker has a null source and run space and differs only in kind, so it is told
		/// apart by Kind alone.
		/// </summary>
		public static readonly Operand PendingState   = new Operand(null, null, ReferenceKind.Kind3);
		/// <summary>
		/// Has kind Kind0 and a null source. It is built through FromSource, which reads no other
		/// static field, so the order of these initializers does not affect it.
		/// </summary>
		public static readonly Operand NullSource = FromSource( (ElementDefinition)null);
		public static readonly Operand CompletedState = new Operand(null, null, ReferenceKind.Kind4);
		public static readonly Operand FailedState   = new Operand(null, null, ReferenceKind.Kind5);
		public static readonly Operand CancelledState = new Operand(null, null, ReferenceKind.Kind6);
		public static readonly Operand SkippedState   = new Operand(null, null, ReferenceKind.Kind7);
		public static readonly Operand DeferredState = new Operand(null, null, ReferenceKind.Kind8);
		public static readonly Operand ReadyState   = new Operand(null, null, ReferenceKind.Kind9);
		public static readonly Operand ActiveState = new Operand(null, null, ReferenceKind.Kind13);
		public static readonly Operand BlockedState = new Operand(null, null, ReferenceKind.Kind12);
		public readonly object    Source;
		public readonly ModelElement        RunSpace;
		public readonly ReferenceKind        Kind;
		#endregion
		#region Public (Functions)
		/// <summary>
		/// Private so that every operand comes from a factory method or a marker, which fix the
		/// kind to match the arguments.
		/// </summary>
		private Operand(object element, ModelElement foreignElementRunSpace, ReferenceKind notifyOption) {
			Source = element;
			RunSpace = foreignElementRunSpace;
			Kind = notifyOption;
		}
		public static Operand FromSource(ElementDefinition    element                                        ) { return new Operand(element , null                   , ReferenceKind.Kind0); }
		public static Operand FromSourceInRunSpace(ElementDefinition    element, ModelElement foreignElementRunSpace) { return new Operand(element , foreignElementRunSpace  , ReferenceKind.Kind0); }
		public static Operand FromSourceWithRunSpace(ElementDefinition    element, ModelElement foreignElementRunSpace) { return new Operand(element , foreignElementRunSpace  , ReferenceKind.Kind1); }
		/// <summary>
		/// Keeps the run space and kind of the given operand and swaps only its source.
		/// </summary>
		public static Operand WithSource(Operand foreignErrorElement, ElementDefinition specifiedElement) { return new Operand(specifiedElement, foreignErrorElement.RunSpace, foreignErrorElement.Kind); }
		public static Operand Unassigned() { return new Operand(null, null, ReferenceKind.Kind2 ); }
		public static Operand FromObject(object             element                                        ) { return new Operand(element , null                   , ReferenceKind.Kind10  ); }
		public static Operand FromObjectAlt(object             element                                        ) { return new Operand(element , null                   , ReferenceKind.Kind11  ); }
		#endregion
		#region Public (Methods)
		/// <summary>
		/// Returns the source when it is an element definition, or the instance factory of a bound
		/// table's model. Any other source, including null, yields null through the
		/// null-conditional.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		public ElementDefinition AsSource() {
			ElementDefinition runnableElement = Source as ElementDefinition;
			if (runnableElement != null) {
				return runnableElement;
			} else {
				BoundTable modelElement = Source as BoundTable;
				return modelElement?.GetModel().GetInstanceFactory();
			}
		}
		/// <summary>
		/// Tries the source as an object definition, then as a bound table, then as a repeating
		/// property definition, and the first match wins. Anything else, including null, gives
		/// null.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		public ContextFlags AsValue() {
			ObjectDefinition ownershipOwner = Source as ObjectDefinition;
			if (ownershipOwner != null) {
				return ownershipOwner.GetRootPropertyGroup();
			} else {
				BoundTable modelElement = Source as BoundTable;
				if (modelElement != null) {
					return modelElement.GetModel().GetColumnDefinitions();
				} else {
					RepeatingPropertyDefinition owner = Source as RepeatingPropertyDefinition;
					if (owner != null) {
						return owner.Definitions;
					} else {
						return null;
					}
				}
			}
		}
		#endregion
		#region Internal (Methods)
		/// <summary>
		/// A default(Operand) has a zero kind and a null source, so it counts as default, as does
		/// NullSource if Kind0 is zero.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		internal bool IsDefault() { return (int)Kind == 0 && Source == null; }
		/// <summary>
		/// True for the kinds set by the three source factories and by Unassigned, and false for
		/// all the state markers and the FromObject kinds.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		internal bool IsTerminal() { return (int)Kind == 0 || Kind == ReferenceKind.Kind2 || Kind == ReferenceKind.Kind1; }
		#endregion
	} //struct Operand
} //namespace
