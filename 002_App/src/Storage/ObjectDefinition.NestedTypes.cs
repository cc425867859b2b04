/*
 * Holds the nested types of ObjectDefinition: change-kind flags, small enums, delegate and struct
 * shapes, completion interfaces, and four hand-written iterator classes. The iterators all follow
 * one protocol on an int State field: -2 means the object is acting as an enumerable that has not
 * started, 0 means ready to start, positive values mark where it stopped after yielding, and -1
 * means running or finished. GetEnumerator hands back the same instance only when State is -2 and
 * the call is on the thread that built it; otherwise it builds a fresh one at state 0. Three
 * iterators yield fixed autocomplete choices, and the fourth walks the project's sessions to yield
 * other object definitions.
 */
using Dorvetec;
using GalteZa;
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Versioning;
using System.Xml.Linq;
namespace Storage {
	internal partial class ObjectDefinition : global::Hosting.ElementDefinition, GalteZa.IModel, GalteZa.IElementObjects, GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>, GalteZa.IDorvetecCollection<GalteZa.IElementObject>, System.Collections.Generic.IEnumerable<GalteZa.IElementObject>, System.Collections.IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>, GalteZa.IFacility, GalteZa.IIntelligentObjects, GalteZa.INamedDorvetecCollection<GalteZa.IIntelligentObject>, GalteZa.IDorvetecCollection<GalteZa.IIntelligentObject>, System.Collections.Generic.IEnumerable<GalteZa.IIntelligentObject>, GalteZa.IExperiments, GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>, GalteZa.IDorvetecCollection<GalteZa.IExperiment>, System.Collections.Generic.IEnumerable<GalteZa.IExperiment>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IRunSetup, GalteZa.Extensions.IGenericQuery {
		
		/// <summary>
		/// Values combine with bitwise or, and a kind is tested by masking. For example, Entities |
		/// Layout is 1 | 8 = 9. A test such as (value &amp; ChangeFlags.Expressions) != 0 is
		/// equally true for Validation, Modified or Dirty, because all of them share the value 2.
		/// </summary>
		[Flags]
		public enum ChangeFlags {
			
			/// <summary>
			/// With [Flags], Enum.HasFlag(None) is true for every value, so test for no change with
			/// equality to None, not with HasFlag.
			/// </summary>
			None = 0,
			
			First = 1,
			
			Second = 2,
			
			Third = 4,
			
			Fourth = 8,
			
			// Named kinds of change. Each is one of the four counted bits above, so that
			// ApplyChangesInternal raises the counter that keeps that kind:
			// First = model structure, Second = values that need validating again,
			// Third = data tables and schedules, Fourth = settings and layout.
			
			Entities = First,
			
			NodeLists = First,
			
			States = First,
			
			Events = First,
			
			Scripts = First,
			
			LibraryStructureWithoutModelItem = First,
			
			Validation = Second,
			
			Expressions = Second,
			
			LogExpressions = Second,
			
			Modified = Second,
			
			Dirty = Second,
			
			TableSettings = Third,
			
			WorkSchedules = Third,
			
			ChangeoverMatrices = Third,
			
			Settings = Fourth,
			
			Layout = Fourth,
			
			/// <summary>
			/// 255 sets the four counted bits plus the four higher bits 16 to 128, which no named
			/// member uses. Masking All with the four bits gives 15.
			/// </summary>
			All = 255
		}

		/// <summary>
		/// Declares the same single method as IObjectCompletion and InstanceRemovalRecord, but the
		/// three are distinct types, so an object implementing one does not satisfy the others.
		/// </summary>
		public interface IBatchCompletion {
			
			void DoneWithObjects();
		}
		/// <summary>
		/// Maps a source and a position to the item stored there.
		/// </summary>
		public delegate TItem ItemLocator<TItem, TSource>(TSource source, int index);
		public delegate void IndexedAction<T>(T item, int first, int second);
		/// <summary>
		/// Arguments arrive in the order source, index, item, which differs from ItemAction's
		/// item-first order.
		/// </summary>
		public delegate void ItemVisitor<TItem, TSource>(TSource source, int index, TItem item);
		public delegate void ItemAction<T>(T item, int index);
		/// <summary>
		/// Takes two items, each paired with its own state object, and builds a ResultSet from
		/// them.
		/// </summary>
		public delegate ObjectDefinition.ResultSet<TItem, TPrimary> ResultFactory<TItem, TPrimary>(TItem first, object firstState, TItem second, object secondState);
		public delegate bool FilterPredicate<T>(T item);
		public delegate int ItemRanker<T>(T item);
		/// <summary>
		/// Being a struct, a copy duplicates the Primary value but still points at the same Items
		/// list, so adding to Items through one copy shows in the others. Items is null in a
		/// default instance.
		/// </summary>
		public struct ResultSet<TItem, TPrimary> {
			public TPrimary Primary;
			public System.Collections.Generic.IList<TItem> Items;
		}
		public enum ToggleState {
			
			Disabled = 0,
			
			Enabled = 1
		}
		public interface IObjectCompletion {
			
			void DoneWithObjects();
		}
		/// <summary>
		/// In a default instance Element, both strings and Completion are null and Index is 0, so
		/// readers must check them before use.
		/// </summary>
		public struct ConnectionSpec {
			public IExportContext2 Element;
			public string DisplayName;
			public string Description;
			public int Index;
			public ObjectDefinition.InstanceRemovalRecord Completion;
		}
		public interface InstanceRemovalRecord {
			
			void DoneWithObjects();
		}
		public enum AddMode {
			
			Off = 0,
			
			On = 1
		}
		public enum Phase {
			
			Start = 0,
			
			Finish = 1
		}
		private enum ChangeHandlers {
			
			Leaf = 0,
			
			Branch = 1
		}
		private enum ChangeHandlerDefaults {
			
			Initial = 0,
			
			Final = 1
		}
		public enum DefinitionRelation {
			
			Alpha = 0,
			
			Beta = 1,
			
			Gamma = 2
		}
		public enum LoadMode {
			
			Exact = 0,
			
			Partial = 1
		}
		/// <summary>
		/// A default instance has IsActive false and a null Component.
		/// </summary>
		public struct ProcessLookupResult {
			public bool IsActive;
			public global::Definitions.ProcessElement Component;
		}
		private enum Direction {
			
			Up = 0,
			
			Down = 1,
			
			Left = 2,
			
			Right = 3
		}
		/// <summary>
		/// Receives the link first and the node second.
		/// </summary>
		private delegate void ConnectorAction(global::Nodes.RouteLink link, global::Nodes.FacilityNode node);
		private sealed partial class ElementEnumerator : System.Collections.Generic.IEnumerable<IExportContext2>, System.Collections.IEnumerable, System.Collections.Generic.IEnumerator<IExportContext2>, System.Collections.IEnumerator, System.IDisposable {
			/// <summary>
			/// Two foreach loops over one enumerable each get their own cursor, because the
			/// instance is reused only in its unstarted state -2 on its creating thread. A fresh
			/// copy gets Owner carried over, so it walks the same object.
			/// </summary>
			[System.Diagnostics.DebuggerHidden]
			System.Collections.Generic.IEnumerator<IExportContext2> System.Collections.Generic.IEnumerable<IExportContext2>.GetEnumerator() {
				ObjectDefinition.ElementEnumerator enumerator;
				if (this.State == -2 && this.ManagedThreadId == System.Environment.CurrentManagedThreadId) {
					this.State = 0;
					enumerator = this;
				}
				else {
					enumerator = new ObjectDefinition.ElementEnumerator(0);
					enumerator.Owner = this.Owner;
				}
				return enumerator;
			}
			[System.Diagnostics.DebuggerHidden]
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
				return ((System.Collections.Generic.IEnumerable<IExportContext2>)this).GetEnumerator();
			}
		}
		/// <summary>
		/// Yields exactly one choice, the TimeNow function entry, then stops.
		/// </summary>
		private sealed class FunctionChoiceEnumerator : System.Collections.Generic.IEnumerable<global::Expressions2.AutoCompleteChoice>, System.Collections.IEnumerable, System.Collections.Generic.IEnumerator<global::Expressions2.AutoCompleteChoice>, System.Collections.IEnumerator, System.IDisposable {
			
			/// <summary>
			/// 0 means not yet yielded, 1 means the single entry has been yielded, -1 means running
			/// or done, and -2 means disposed or unstarted as an enumerable.
			/// </summary>
			private int State;
			
			private global::Expressions2.AutoCompleteChoice CurrentEntry;
			
			/// <summary>
			/// Records the thread that built the instance; GetEnumerator compares it so that the
			/// instance is reused only on that thread.
			/// </summary>
			private int ThreadId;
			[System.Diagnostics.DebuggerHidden]
			public FunctionChoiceEnumerator(int state) {
				this.State = state;
				this.ThreadId = System.Environment.CurrentManagedThreadId;
			}
			[System.Diagnostics.DebuggerHidden]
			void System.IDisposable.Dispose() {
				this.State = -2;
			}
			/// <summary>
			/// State moves to -1 before the entry is built, so a throw leaves the enumerator
			/// finished. Trace: 0 yields TimeNow and sets 1; the next call sees 1, sets -1 and
			/// returns false; any other state returns false at once.
			/// </summary>
			bool System.Collections.IEnumerator.MoveNext() {
				switch (this.State) {
					case 0:
						this.State = -1;
						// A new choice object is built on every pass. It is flagged as preferred,
						// and the third argument 2 is passed through as given.
						this.CurrentEntry = new global::Expressions2.AutoCompleteChoice("TimeNow", Dorvetec.AutoCompleteChoiceType.Function, 2, global::Localization.ResourceStrings.DescriptionForRunTimeNow, null);
						this.CurrentEntry.SetPreferred(true);
						this.State = 1;
						return true;
					case 1:
						this.State = -1;
						break;
				}
				return false;
			}
			global::Expressions2.AutoCompleteChoice System.Collections.Generic.IEnumerator<global::Expressions2.AutoCompleteChoice>.Current {
				[System.Diagnostics.DebuggerHidden]
				get {
					return this.CurrentEntry;
				}
			}
			[System.Diagnostics.DebuggerHidden]
			void System.Collections.IEnumerator.Reset() {
				throw new System.NotSupportedException();
			}
			object System.Collections.IEnumerator.Current {
				[System.Diagnostics.DebuggerHidden]
				get {
					return this.CurrentEntry;
				}
			}
			[System.Diagnostics.DebuggerHidden]
			System.Collections.Generic.IEnumerator<global::Expressions2.AutoCompleteChoice> System.Collections.Generic.IEnumerable<global::Expressions2.AutoCompleteChoice>.GetEnumerator() {
				ObjectDefinition.FunctionChoiceEnumerator e;
				if (this.State == -2 && this.ThreadId == System.Environment.CurrentManagedThreadId) {
					this.State = 0;
					e = this;
				}
				else {
					e = new ObjectDefinition.FunctionChoiceEnumerator(0);
				}
				return e;
			}
			[System.Diagnostics.DebuggerHidden]
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
				return ((System.Collections.Generic.IEnumerable<global::Expressions2.AutoCompleteChoice>)this).GetEnumerator();
			}
		}
		/// <summary>
		/// Yields five keyword-type choices in fixed order, True, False, Infinity and Nothing, and
		/// then one object-reference entry.
		/// </summary>
		private sealed class KeywordChoiceEnumerator : System.Collections.Generic.IEnumerable<global::Expressions2.AutoCompleteChoice>, System.Collections.IEnumerable, System.Collections.Generic.IEnumerator<global::Expressions2.AutoCompleteChoice>, System.Collections.IEnumerator, System.IDisposable {
			
			private int State;
			
			private global::Expressions2.AutoCompleteChoice CurrentEntry;
			
			private int ThreadId;
			[System.Diagnostics.DebuggerHidden]
			public KeywordChoiceEnumerator(int state) {
				this.State = state;
				this.ThreadId = System.Environment.CurrentManagedThreadId;
			}
			[System.Diagnostics.DebuggerHidden]
			void System.IDisposable.Dispose() {
				this.State = -2;
			}
			/// <summary>
			/// Each case sets -1, builds its entry, then records the next case. For example, state
			/// 2 yields Infinity and leaves 3, so the following call yields Nothing. State 5 ends
			/// the sequence with false.
			/// </summary>
			bool System.Collections.IEnumerator.MoveNext() {
				switch (this.State) {
					case 0:
						this.State = -1;
						// Every entry here is flagged as preferred.
						this.CurrentEntry = new global::Expressions2.AutoCompleteChoice("True", Dorvetec.AutoCompleteChoiceType.Keyword, 30, global::Localization.ResourceStrings.DescriptionForTrueKeyword, null);
						this.CurrentEntry.SetPreferred(true);
						this.State = 1;
						return true;
					case 1:
						this.State = -1;
						this.CurrentEntry = new global::Expressions2.AutoCompleteChoice("False", Dorvetec.AutoCompleteChoiceType.Keyword, 31, global::Localization.ResourceStrings.DescriptionForFalseKeyword(), null);
						this.CurrentEntry.SetPreferred(true);
						this.State = 2;
						return true;
					case 2:
						this.State = -1;
						this.CurrentEntry = new global::Expressions2.AutoCompleteChoice("Infinity", Dorvetec.AutoCompleteChoiceType.Keyword, 32, global::Localization.ResourceStrings.DescriptionForInfinityKeyword(), null);
						this.CurrentEntry.SetPreferred(true);
						this.State = 3;
						return true;
					case 3:
						this.State = -1;
						// This entry is the only one given -1 as its third argument; the others
						// use positive numbers.
						this.CurrentEntry = new global::Expressions2.AutoCompleteChoice("Nothing", Dorvetec.AutoCompleteChoiceType.Keyword, -1, global::Localization.ResourceStrings.DescriptionForNothingKeyword(), null);
						this.CurrentEntry.SetPreferred(true);
						this.State = 4;
						return true;
					case 4:
						this.State = -1;
						// The sixth entry takes its text and description from
						// ParentObjectCompletion. It has the ObjectReference type and is flagged
						// both preferred and marked.
						this.CurrentEntry = new global::Expressions2.AutoCompleteChoice(global::Calendars.ParentObjectCompletion.Keyword, Dorvetec.AutoCompleteChoiceType.ObjectReference, 7, global::Calendars.ParentObjectCompletion.Description, null);
						this.CurrentEntry.SetPreferred(true);
						this.CurrentEntry.SetMarked(true);
						this.State = 5;
						return true;
					case 5:
						this.State = -1;
						break;
				}
				return false;
			}
			global::Expressions2.AutoCompleteChoice System.Collections.Generic.IEnumerator<global::Expressions2.AutoCompleteChoice>.Current {
				[System.Diagnostics.DebuggerHidden]
				get {
					return this.CurrentEntry;
				}
			}
			[System.Diagnostics.DebuggerHidden]
			void System.Collections.IEnumerator.Reset() {
				throw new System.NotSupportedException();
			}
			object System.Collections.IEnumerator.Current {
				[System.Diagnostics.DebuggerHidden]
				get {
					return this.CurrentEntry;
				}
			}
			[System.Diagnostics.DebuggerHidden]
			System.Collections.Generic.IEnumerator<global::Expressions2.AutoCompleteChoice> System.Collections.Generic.IEnumerable<global::Expressions2.AutoCompleteChoice>.GetEnumerator() {
				ObjectDefinition.KeywordChoiceEnumerator e;
				if (this.State == -2 && this.ThreadId == System.Environment.CurrentManagedThreadId) {
					this.State = 0;
					e = this;
				}
				else {
					e = new ObjectDefinition.KeywordChoiceEnumerator(0);
				}
				return e;
			}
			[System.Diagnostics.DebuggerHidden]
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
				return ((System.Collections.Generic.IEnumerable<global::Expressions2.AutoCompleteChoice>)this).GetEnumerator();
			}
		}
		/// <summary>
		/// Yields nine namespace-type choices in a fixed order, each flagged as marked but not
		/// preferred. Names and descriptions are read from provider objects at the moment MoveNext
		/// reaches each case.
		/// </summary>
		private sealed class NamespaceChoiceEnumerator : System.Collections.Generic.IEnumerable<global::Expressions2.AutoCompleteChoice>, System.Collections.IEnumerable, System.Collections.Generic.IEnumerator<global::Expressions2.AutoCompleteChoice>, System.Collections.IEnumerator, System.IDisposable {
			
			private int State;
			
			private global::Expressions2.AutoCompleteChoice CurrentEntry;
			
			private int ThreadId;
			[System.Diagnostics.DebuggerHidden]
			public NamespaceChoiceEnumerator(int state) {
				this.State = state;
				this.ThreadId = System.Environment.CurrentManagedThreadId;
			}
			[System.Diagnostics.DebuggerHidden]
			void System.IDisposable.Dispose() {
				this.State = -2;
			}
			bool System.Collections.IEnumerator.MoveNext() {
				switch (this.State) {
					case 0:
						this.State = -1;
						// GetInstance is called once for the name and again for the description.
						this.CurrentEntry = new global::Expressions2.AutoCompleteChoice(global::Support.RandomDistributionAutoComplete.GetInstance().GetName(), Dorvetec.AutoCompleteChoiceType.Namespace, 4, global::Support.RandomDistributionAutoComplete.GetInstance().GetDescription(), null);
						this.CurrentEntry.SetMarked(true);
						this.State = 1;
						return true;
					case 1:
						this.State = -1;
						this.CurrentEntry = new global::Expressions2.AutoCompleteChoice(global::Support.MathCompletionProvider.GetInstance().Name(), Dorvetec.AutoCompleteChoiceType.Namespace, 3, global::Support.MathCompletionProvider.GetInstance().HelpTopic(), null);
						this.CurrentEntry.SetMarked(true);
						this.State = 2;
						return true;
					case 2:
						this.State = -1;
						this.CurrentEntry = new global::Expressions2.AutoCompleteChoice(global::Support.RunCompletionProvider.GetInstance().Name(), Dorvetec.AutoCompleteChoiceType.Namespace, 17, global::Support.RunCompletionProvider.GetInstance().HelpTopic(), null);
						this.CurrentEntry.SetMarked(true);
						this.State = 3;
						return true;
					case 3:
						this.State = -1;
						this.CurrentEntry = new global::Expressions2.AutoCompleteChoice(global::Support.EnumTypeCompletion.Instance.Keyword, Dorvetec.AutoCompleteChoiceType.Namespace, 15, global::Support.EnumTypeCompletion.Instance.Description, null);
						this.CurrentEntry.SetMarked(true);
						this.State = 4;
						return true;
					case 4:
						this.State = -1;
						this.CurrentEntry = new global::Expressions2.AutoCompleteChoice(global::Support.StringCompletionProvider.GetInstance().Name(), Dorvetec.AutoCompleteChoiceType.Namespace, 11, global::Support.StringCompletionProvider.GetInstance().HelpTopic(), null);
						this.CurrentEntry.SetMarked(true);
						this.State = 5;
						return true;
					case 5:
						this.State = -1;
						this.CurrentEntry = new global::Expressions2.AutoCompleteChoice(global::Support.DateTimeCompletionProvider.GetInstance().Name(), Dorvetec.AutoCompleteChoiceType.Namespace, 20, global::Support.DateTimeCompletionProvider.GetInstance().HelpTopic(), null);
						this.CurrentEntry.SetMarked(true);
						this.State = 6;
						return true;
					case 6:
						this.State = -1;
						this.CurrentEntry = new global::Expressions2.AutoCompleteChoice(global::Support.LocationCompletion.Instance.Keyword, Dorvetec.AutoCompleteChoiceType.Namespace, 51, global::Support.LocationCompletion.Instance.Description, null);
						this.CurrentEntry.SetMarked(true);
						this.State = 7;
						return true;
					case 7:
						this.State = -1;
						// RequirementAutoComplete exposes Instance as a method, so it is called,
						// not read like the Instance property of LocationCompletion.
						this.CurrentEntry = new global::Expressions2.AutoCompleteChoice(global::Calendars.RequirementAutoComplete.Instance().Name(), Dorvetec.AutoCompleteChoiceType.Namespace, 53, global::Calendars.RequirementAutoComplete.Instance().Caption(), null);
						this.CurrentEntry.SetMarked(true);
						this.State = 8;
						return true;
					case 8:
						this.State = -1;
						// ColorCompletionProvider supplies its name and help topic through static
						// methods, not through an instance.
						this.CurrentEntry = new global::Expressions2.AutoCompleteChoice(global::Support.ColorCompletionProvider.GetName(), Dorvetec.AutoCompleteChoiceType.Namespace, 18, global::Support.ColorCompletionProvider.GetHelpTopic(), null);
						this.CurrentEntry.SetMarked(true);
						this.State = 9;
						return true;
					case 9:
						this.State = -1;
						break;
				}
				return false;
			}
			global::Expressions2.AutoCompleteChoice System.Collections.Generic.IEnumerator<global::Expressions2.AutoCompleteChoice>.Current {
				[System.Diagnostics.DebuggerHidden]
				get {
					return this.CurrentEntry;
				}
			}
			[System.Diagnostics.DebuggerHidden]
			void System.Collections.IEnumerator.Reset() {
				throw new System.NotSupportedException();
			}
			object System.Collections.IEnumerator.Current {
				[System.Diagnostics.DebuggerHidden]
				get {
					return this.CurrentEntry;
				}
			}
			[System.Diagnostics.DebuggerHidden]
			System.Collections.Generic.IEnumerator<global::Expressions2.AutoCompleteChoice> System.Collections.Generic.IEnumerable<global::Expressions2.AutoCompleteChoice>.GetEnumerator() {
				ObjectDefinition.NamespaceChoiceEnumerator e;
				if (this.State == -2 && this.ThreadId == System.Environment.CurrentManagedThreadId) {
					this.State = 0;
					e = this;
				}
				else {
					e = new ObjectDefinition.NamespaceChoiceEnumerator(0);
				}
				return e;
			}
			[System.Diagnostics.DebuggerHidden]
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
				return ((System.Collections.Generic.IEnumerable<global::Expressions2.AutoCompleteChoice>)this).GetEnumerator();
			}
		}
		/// <summary>
		/// Holds a shared static delegate. It is null until something assigns it, and invoking it
		/// while null throws NullReferenceException.
		/// </summary>
		private static class Filters {
			public static System.Func<global::Bindings.ContextFlags, bool> ElementFilter;
		}
		/// <summary>
		/// Yields the object definitions of the project's sessions, other than the owner's own
		/// coordinating session, with one definition yielded per qualifying session. Two sessions
		/// holding the same definition yield it twice.
		/// </summary>
		private sealed class ParentChainEnumerator : System.Collections.Generic.IEnumerable<ObjectDefinition>, System.Collections.IEnumerable, System.Collections.Generic.IEnumerator<ObjectDefinition>, System.Collections.IEnumerator, System.IDisposable {
			
			/// <summary>
			/// -3 means the session loop is running with a live list cursor, 1 means it is paused
			/// after a yield with that cursor still live, and 0, -1 and -2 have the meanings shared
			/// by the other iterators.
			/// </summary>
			private int State;
			
			private ObjectDefinition CurrentOwner;
			
			private int ThreadId;
			
			/// <summary>
			/// Must be set before the first MoveNext. A null Owner makes MoveNext throw
			/// NullReferenceException, and the finally block then disposes the iterator.
			/// </summary>
			public ObjectDefinition Owner;
			
			/// <summary>
			/// List&lt;T&gt;.Enumerator is a struct, so it is kept in this field and advanced in
			/// place, which carries the position across MoveNext calls.
			/// </summary>
			private System.Collections.Generic.List<global::App.Experiments.ModelSession>.Enumerator ListEnumerator;
			[System.Diagnostics.DebuggerHidden]
			public ParentChainEnumerator(int state) {
				this.State = state;
				this.ThreadId = System.Environment.CurrentManagedThreadId;
			}
			[System.Diagnostics.DebuggerHidden]
			void System.IDisposable.Dispose() {
				// Only states 1 and -3 hold a live list cursor, so only then is it released.
				// Afterwards the field is cleared and the state becomes -2.
				int state = this.State;
				if (state == 1 || state == -3) {
					this.ReleaseEnumerator();
				}
				this.ListEnumerator = default(System.Collections.Generic.List<global::App.Experiments.ModelSession>.Enumerator);
				this.State = -2;
			}
			bool System.Collections.IEnumerator.MoveNext() {
				// Every normal return sets this flag first. If an exception escapes instead, such
				// as the InvalidOperationException a List enumerator throws when the list changes
				// between calls, the finally block disposes the iterator so that the cursor is
				// released.
				bool completed = false;
				try {
					ObjectDefinition owner = this.Owner;
					switch (this.State) {
						case 0:
							this.State = -1;
							// A missing coordinator or project gives an empty sequence, not an
							// error.
							if (owner.Coordinator == null || owner.Coordinator.Project == null) {
								completed = true;
								return false;
							}
							this.ListEnumerator = owner.Coordinator.Project.Sessions.GetEnumerator();
							this.State = -3;
							break;
						// Resuming after a yield goes straight back into the loop, which continues
						// from the session after the one just yielded.
						case 1:
							this.State = -3;
							break;
						default:
							completed = true;
							return false;
					}
					while (this.ListEnumerator.MoveNext()) {
						global::App.Experiments.ModelSession current = this.ListEnumerator.Current;
						// A session is skipped when it is the owner's coordinator and that
						// coordinator's definition is the owner, or when it has no definition. For
						// example, with sessions A (the coordinator, definition = owner), B (no
						// definition) and C (definition X), only X is yielded.
						if ((current == owner.Coordinator && owner.Coordinator.GetObjectDefinition() == owner) || current.GetObjectDefinition() == null) {
							continue;
						}
						this.CurrentOwner = current.GetObjectDefinition();
						this.State = 1;
						completed = true;
						return true;
					}
					// Once the list is used up, the cursor is released and the field is cleared,
					// so a later Dispose has nothing to release.
					this.ReleaseEnumerator();
					this.ListEnumerator = default(System.Collections.Generic.List<global::App.Experiments.ModelSession>.Enumerator);
					completed = true;
					return false;
				}
				finally {
					if (!completed) {
						((System.IDisposable)this).Dispose();
					}
				}
			}
			/// <summary>
			/// State is set to -1 before the list cursor is disposed, so a later Dispose sees
			/// neither 1 nor -3 and does not dispose it a second time.
			/// </summary>
			private void ReleaseEnumerator() {
				this.State = -1;
				this.ListEnumerator.Dispose();
			}
			ObjectDefinition System.Collections.Generic.IEnumerator<ObjectDefinition>.Current {
				[System.Diagnostics.DebuggerHidden]
				get {
					return this.CurrentOwner;
				}
			}
			[System.Diagnostics.DebuggerHidden]
			void System.Collections.IEnumerator.Reset() {
				throw new System.NotSupportedException();
			}
			object System.Collections.IEnumerator.Current {
				[System.Diagnostics.DebuggerHidden]
				get {
					return this.CurrentOwner;
				}
			}
			/// <summary>
			/// A fresh copy takes the same Owner, so separate loops walk the same project's
			/// sessions independently.
			/// </summary>
			[System.Diagnostics.DebuggerHidden]
			System.Collections.Generic.IEnumerator<ObjectDefinition> System.Collections.Generic.IEnumerable<ObjectDefinition>.GetEnumerator() {
				ObjectDefinition.ParentChainEnumerator e;
				if (this.State == -2 && this.ThreadId == System.Environment.CurrentManagedThreadId) {
					this.State = 0;
					e = this;
				}
				else {
					e = new ObjectDefinition.ParentChainEnumerator(0);
					e.Owner = this.Owner;
				}
				return e;
			}
			[System.Diagnostics.DebuggerHidden]
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
				return ((System.Collections.Generic.IEnumerable<ObjectDefinition>)this).GetEnumerator();
			}
		}
	}
}
