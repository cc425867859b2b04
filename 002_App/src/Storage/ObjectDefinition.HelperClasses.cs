/*
 * Nested helper types of ObjectDefinition for expression auto-completion, reference collection,
 * scoped binding state and events. Auto-completion resolves one typed segment at a time. A name
 * match yields a provider whose prefix grows by the matched name, and a function match yields an
 * element provider; when both match, they are combined. The reference collector gathers
 * definitions keyed by model id and nesting depth, then returns one sorted entry per model id, the
 * deepest. ContextScope objects chain through the ScopeState a parent returns from GetState, and
 * DelegateCache keeps one shared instance whose methods and static delegate fields serve as
 * reusable selector targets.
 */
#nullable disable

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;

namespace Storage
{
    internal partial class ObjectDefinition : global::Hosting.ElementDefinition, GalteZa.IModel, GalteZa.IElementObjects, GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>, GalteZa.IDorvetecCollection<GalteZa.IElementObject>, System.Collections.Generic.IEnumerable<GalteZa.IElementObject>, System.Collections.IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>, GalteZa.IFacility, GalteZa.IIntelligentObjects, GalteZa.INamedDorvetecCollection<GalteZa.IIntelligentObject>, GalteZa.IDorvetecCollection<GalteZa.IIntelligentObject>, System.Collections.Generic.IEnumerable<GalteZa.IIntelligentObject>, GalteZa.IExperiments, GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>, GalteZa.IDorvetecCollection<GalteZa.IExperiment>, System.Collections.Generic.IEnumerable<GalteZa.IExperiment>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IRunSetup, GalteZa.Extensions.IGenericQuery
    {
        private partial class ModelAutoCompleteObject : global::Expressions2.IAutoCompleteProvider
        {
            /// <summary>
            /// Resolves one typed segment against the names and functions the facility holds under
            /// this provider's prefix. It returns the provider for the next segment, or null when
            /// nothing matches.
            /// </summary>
            public global::Expressions2.IAutoCompleteProvider GetAutoCompleteObject(string text, global::Expressions2.AutoCompleteOptions report, ObjectDefinition currObject)
            {
                // result holds the name match and result2 the function match. Keeping them apart
                // lets the end of the method choose between one, both or neither.
                global::Expressions2.IAutoCompleteProvider result = null;
                global::Expressions2.IAutoCompleteProvider result2 = null;
                // Every distinct name under prefix is compared with the typed text. When several
                // match, the last one in enumeration order wins, because result is overwritten
                // each time.
                foreach (string text2 in facility.GetDistinctNames(prefix))
                {
                    // The test runs for every distinct name, so the loop keeps comparing after a
                    // match and costs one comparison per name under prefix.
                    if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(text, text2))
                    {
                        // The child provider's prefix is the full matched name, so the next level
                        // resolves names beneath it.
                        result = new ObjectDefinition.ModelAutoCompleteObject(facility, prefix + text2);
                    }
                }
                // Everything from the first '(' onward is cut before the function lookup, so
                // "Foo(2)" looks up prefix + "Foo". Text with no '(' is used whole.
                string text3 = text;
                // IndexOf finds only the first '(', so "F(a(b))" is cut at position 1 to "F", and
                // "(x)" is cut at position 0 to the empty string.
                int num = text3.IndexOf('(');
                if (num != -1)
                {
                    text3 = text3.Substring(0, num);
                }
                // No separator is inserted between prefix and the cut text, so the lookup key is
                // exactly their concatenation. With prefix "Obj" and text "Foo(2)" the key is
                // "ObjFoo".
                global::Properties2.ExpressionFunction function = facility.GetHierarchyHelper().FindByName(prefix + text3);
                // Only functions whose result type is ElementReference or Any get an element
                // provider.
                if (function != null && (function.GetResultType() == Dorvetec.ExpressionResultType.ElementReference || function.GetResultType() == Dorvetec.ExpressionResultType.Any))
                {
                    // The provider receives the function itself, while its completions come from
                    // CompletionHelper rather than from this facility.
                    result2 = new ObjectDefinition.ElementAutoComplete(function);
                }
                // When both a name and a function match, the two providers are combined. Otherwise
                // whichever one exists is returned, or null when neither does.
                if (result != null && result2 != null)
                {
                    // The name provider goes into the composite first, then the function provider.
                    return new global::Support.CompositeAutoCompleteProvider(new global::Expressions2.IAutoCompleteProvider[]
                    {
                        result,
                        result2
                    });
                }
                if (result != null)
                {
                    return result;
                }
                if (result2 != null)
                {
                    return result2;
                }
                return null;
            }

            /// <summary>
            /// Holds the label that MatchesAutoCompleteName compares choices against. Its instance
            /// method has the shape of a Predicate over AutoCompleteChoice, and Prefix is set by
            /// whoever creates it.
            /// </summary>
            private sealed class PrefixMatcher
            {
                internal bool MatchesAutoCompleteName(global::Expressions2.AutoCompleteChoice choice)
                {
                    // A choice matches when its label equals Prefix under IsSameIgnoreCaseAlt.
                    return global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(choice.GetLabel(), Prefix);
                }

                public string Prefix;
            }
        }

        /// <summary>
        /// Offers completions after a function whose result type is ElementReference or Any. Both
        /// members hand the request to CompletionHelper, with null as the first argument and true
        /// as the last.
        /// </summary>
        private class ElementAutoComplete : global::Expressions2.IAutoCompleteProvider
        {
            /// <summary>
            /// Fills the caller's list in place through CompletionHelper.AddChoices; the method
            /// returns nothing.
            /// </summary>
            public void GetAutoCompleteChoices(List<global::Expressions2.AutoCompleteChoice> list, global::Expressions2.AutoCompleteOptions report, ObjectDefinition currObject)
            {
                global::Expressions2.CompletionHelper.AddChoices(null, list, report, currObject, true);
            }

            /// <summary>
            /// Whatever CompletionHelper.FindObject returns for the typed text becomes the next
            /// provider, so resolution can go on past the function call.
            /// </summary>
            public global::Expressions2.IAutoCompleteProvider GetAutoCompleteObject(string text, global::Expressions2.AutoCompleteOptions report, ObjectDefinition currObject)
            {
                return global::Expressions2.CompletionHelper.FindObject(null, text, report, currObject, true);
            }

            /// <summary>
            /// The function passed in is stored in element.
            /// </summary>
            public ElementAutoComplete(global::Properties2.ExpressionFunction property)
            {
                element = property;
            }

            private readonly global::Properties2.ExpressionFunction element;
        }

        /// <summary>
        /// Treats two definitions as the same when they share model id and nesting depth, whatever
        /// their references. ReferencedObjectCollector uses it both for its set and for leaving out
        /// the start definition.
        /// </summary>
        private class FacilityComparer : IEqualityComparer<ObjectDefinition>
        {
            public bool Equals(ObjectDefinition x, ObjectDefinition y)
            {
                // Equality is by model id and nesting depth, not by reference. Both arguments are
                // dereferenced without a check, so neither may be null.
                return x.GetModelId() == y.GetModelId() && x.GetNestingDepth() == y.GetNestingDepth();
            }

            public int GetHashCode(ObjectDefinition obj)
            {
                // The hash uses the same two values that Equals compares, so equal definitions
                // always hash alike: (17 * 23 + hash(id)) * 23 + hash(depth).
                int num = 17;
                // Example: if the depth is an int of 2, which hashes to 2, and the id hashes to h,
                // the result is (391 + h) * 23 + 2.
                num = num * 23 + obj.GetModelId().GetHashCode();
                return num * 23 + obj.GetNestingDepth().GetHashCode();
            }
        }

        /// <summary>
        /// Gathers the definitions that a start definition references, reported one at a time
        /// through ObjectReferenced. It hands them back collapsed to one entry per model id and
        /// sorted.
        /// </summary>
        private class ReferencedObjectCollector : global::PropertyGrid.IReferenceCollector
        {
            public void ObjectReferenced(ObjectDefinition obj)
            {
                // Skips null, root definitions, and any definition with the same model id and
                // nesting depth as the starting definition.
                if (obj != null && !obj.IsRoot() && !comparer.Equals(facility, obj))
                {
                    referencedObjects.Add(obj);
                }
            }

            /// <summary>
            /// Builds a fresh list on each call and leaves the collected set untouched, so calling
            /// it again gives the same result.
            /// </summary>
            public IEnumerable<ObjectDefinition> GetReferencedObjects()
            {
                // The copy follows the set's own enumeration order, which is unspecified, so the
                // sort below decides the returned order.
                List<ObjectDefinition> list = new List<ObjectDefinition>(referencedObjects);
                if (list.Count > 0)
                {
                    // Walks backwards so RemoveAt(i) only shifts entries that were already
                    // visited. An entry is dropped when another entry has the same model id and a
                    // greater nesting depth, so each model id keeps only its deepest entry. That
                    // deepest entry is never removed itself, so every shallower one still finds
                    // it. Example: (A,1), (A,3), (B,2) becomes (A,3), (B,2). The cost is quadratic
                    // in the number of collected definitions.
                    for (int i = list.Count - 1; i >= 0; i--)
                    {
                        // A new filter for each position captures list[i], so the predicate
                        // compares every entry against that one reference.
                        ObjectDefinition.ReferencedObjectCollector.DuplicateFilter filter = new ObjectDefinition.ReferencedObjectCollector.DuplicateFilter();
                        filter.reference = list[i];
                        // FindIndex scans the whole list, including the entries before i that the
                        // loop has not reached yet.
                        if (list.FindIndex(new Predicate<ObjectDefinition>(filter.IsLaterDuplicate)) != -1)
                        {
                            list.RemoveAt(i);
                        }
                    }
                    // Orders by model id, then by nesting depth. The comparison delegate is built
                    // on the first call, stored in SharedComparison and reused by later calls.
                    list.Sort(ObjectDefinition.ReferencedObjectCollector.ObjectOrderComparer.SharedComparison ?? (ObjectDefinition.ReferencedObjectCollector.ObjectOrderComparer.SharedComparison = new Comparison<ObjectDefinition>(ObjectDefinition.ReferencedObjectCollector.ObjectOrderComparer.Instance.Compare)));
                    // Callers receive the sorted List itself, typed as a sequence.
                    return list;
                }
                // Nothing collected gives null, not an empty sequence, so callers must test for
                // null before enumerating.
                return null;
            }

            /// <summary>
            /// start is kept so that ObjectReferenced can leave out any definition equal to it by
            /// id and depth.
            /// </summary>
            public ReferencedObjectCollector(ObjectDefinition start)
            {
                facility = start;
                comparer = new ObjectDefinition.FacilityComparer();
                // The set uses the id-and-depth comparer, so distinct definitions with equal id
                // and depth collapse into one entry. Add keeps the first one added and ignores the
                // rest.
                referencedObjects = new HashSet<ObjectDefinition>(comparer);
            }

            /// <summary>
            /// The definition whose references are being collected.
            /// </summary>
            private ObjectDefinition facility;

            /// <summary>
            /// The id-and-depth comparer, shared by the set and by the test against the start
            /// definition.
            /// </summary>
            private IEqualityComparer<ObjectDefinition> comparer;

            /// <summary>
            /// Holds at most one entry per pair of model id and depth. Several depths of one model
            /// id can be present until GetReferencedObjects filters them.
            /// </summary>
            private HashSet<ObjectDefinition> referencedObjects;

            /// <summary>
            /// Predicate target that finds an entry with the same model id as reference but a
            /// deeper nesting.
            /// </summary>
            private sealed class DuplicateFilter
            {
                internal bool IsLaterDuplicate(ObjectDefinition candidate)
                {
                    // True when the candidate shares the reference's model id and is nested
                    // strictly deeper. Equal depth does not count, so an entry never matches
                    // itself.
                    return candidate.GetModelId() == reference.GetModelId() && candidate.GetNestingDepth() > reference.GetNestingDepth();
                }

                /// <summary>
                /// Assigned just before each FindIndex call that uses this filter.
                /// </summary>
                public ObjectDefinition reference;
            }

            /// <summary>
            /// Stateless; the one shared Instance serves every sort.
            /// </summary>
            [Serializable]
            private sealed class ObjectOrderComparer
            {
                /// <summary>
                /// Example: comparing (A,2) with (A,1) ties on id; depth 2 against 1 then gives a
                /// positive result, so (A,1) sorts first.
                /// </summary>
                internal int Compare(ObjectDefinition x, ObjectDefinition y)
                {
                    // Model id decides first; nesting depth only breaks ties.
                    int num = x.GetModelId().CompareTo(y.GetModelId());
                    if (num == 0)
                    {
                        num = x.GetNestingDepth().CompareTo(y.GetNestingDepth());
                    }
                    return num;
                }

                /// <summary>
                /// Starts null. GetReferencedObjects stores a delegate over Instance.Compare here
                /// the first time it sorts.
                /// </summary>
                public static Comparison<ObjectDefinition> SharedComparison;

                /// <summary>
                /// Created once, when the type is first used.
                /// </summary>
                public static readonly ObjectDefinition.ReferencedObjectCollector.ObjectOrderComparer Instance = new ObjectDefinition.ReferencedObjectCollector.ObjectOrderComparer();
            }
        }

        /// <summary>
        /// A placeholder grid object whose class name is the only value it reports.
        /// </summary>
        private class BuiltInFunctionGridObject : global::PropertyGrid2.IGridObject
        {
            /// <summary>
            /// The one marker object under which built-in function names are registered in every
            /// definition's name scope.
            /// </summary>
            public static readonly BuiltInFunctionGridObject Instance = new BuiltInFunctionGridObject();

            public string GetGridObjectClassName()
            {
                // The class name is fixed; description, instance name and property list all return
                // null.
                return "Built-in Function";
            }

            public string GetGridObjectDescription()
            {
                return null;
            }

            public string GetGridObjectInstanceName()
            {
                return null;
            }

            /// <summary>
            /// Returns null whatever currentList and grid hold.
            /// </summary>
            public global::PropertyGrid.TreeItemList GetGridPropertyItemList(global::PropertyGrid.TreeItemList currentList, global::Bindings.ObjectDefinition grid)
            {
                return null;
            }
        }

        /// <summary>
        /// Scoped state used while binding copied elements. Writes go to this scope's own state.
        /// Reads come from the parent state, which is the object an enclosing scope returned from
        /// GetState.
        /// </summary>
        public class ContextScope : IDisposable
        {
            /// <summary>
            /// Example of nesting: outer = new ContextScope(o, e1, null), then inner = new
            /// ContextScope(o, e2, outer.GetState()); inner's GetItem then reads what outer's
            /// SetItem wrote. Each constructor overwrites o.deferredBinding with the newest scope.
            /// </summary>
            public ContextScope(ObjectDefinition owner, global::LogExpressions.ModelElement element, object parent)
            {
                model = owner;
                context = element;
                // A parent that is null, or is not a ScopeState, leaves parentState null and makes
                // this the outermost scope.
                parentState = parent as ObjectDefinition.ContextScope.ScopeState;
                // The flag is true only when there is a parent whose flag is false, so it
                // alternates with nesting: outermost false, child true, grandchild false, and so
                // on.
                state.SetFlag(parentState?.GetFlag() == false);
                // This scope stays the model's deferredBinding until Dispose sets that field to
                // null.
                model.deferredBinding = this;
            }

            /// <summary>
            /// Each call opens one more scope on this scope's own nesting counter, which was
            /// created with a null argument. The caller disposes what it receives.
            /// </summary>
            public IDisposable GetDisposable()
            {
                return disposables.CreateScope();
            }

            /// <summary>
            /// Appends to the items list in call order; the same item can be added more than once.
            /// </summary>
            public void AddItem(IExportContext2 item)
            {
                items.Add(item);
            }

            /// <summary>
            /// The result is what a nested scope should receive as its parent argument.
            /// </summary>
            public object GetState()
            {
                // Typed as object, so a caller can only pass it back into a ContextScope
                // constructor. The constructor recognises it by its ScopeState type.
                return state;
            }

            /// <summary>
            /// Returns null for any element other than the one this scope was built for, compared
            /// by reference. For that element the result equals this scope's own flag.
            /// </summary>
            public bool? GetInvertedFlag(global::LogExpressions.ModelElement element)
            {
                if (!ReferenceEquals(context, element))
                {
                    return null;
                }
                // Example: at the outermost scope parentState is null, and null == false is false,
                // so the result is false. In its child the parent's flag is false, so the result
                // is true.
                return parentState?.GetFlag() == false;
            }

            /// <summary>
            /// Returns null for any other element. For this scope's element it returns the parent's
            /// flag, or false at the outermost scope.
            /// </summary>
            public bool? GetFlag(global::LogExpressions.ModelElement element)
            {
                if (!ReferenceEquals(context, element))
                {
                    return null;
                }
                // Example: the outermost scope gives false through the ?? operator. Its child
                // gives the outermost scope's flag, which is false; a grandchild gives the child's
                // flag, which is true.
                return parentState?.GetFlag() ?? false;
            }

            /// <summary>
            /// Items written here are not visible through this scope's GetItem. They are read back
            /// by a child scope built from this scope's GetState.
            /// </summary>
            public void SetItem(global::ModelElements.CollectionArgument key, IExportContext2 value)
            {
                // The indexer replaces any value already stored under key instead of throwing.
                state.GetItems()[key] = value;
            }

            public IExportContext2 GetItem(global::ModelElements.CollectionArgument key)
            {
                // value stays null when the lookup is skipped because there is no parent, or when
                // it misses.
                IExportContext2 value = null;
                // Without a parent state this returns null, the same as for a missing key.
                if (parentState?.GetItems().TryGetValue(key, out value) ?? false)
                {
                    return value;
                }
                return null;
            }

            /// <summary>
            /// Like SetItem, this writes to the own state and is read back only by a child scope.
            /// </summary>
            public void SetValue(global::ModelElements.CollectionArgument key, object value)
            {
                // Replaces any value already stored under key.
                state.GetValues()[key] = value;
            }

            public object GetValue(global::ModelElements.CollectionArgument key)
            {
                object value;
                // Only valid in a scope with a parent state, because parentState is dereferenced
                // without a null check. A missing key gives null, the same as a stored null value.
                if (parentState.GetValues().TryGetValue(key, out value))
                {
                    return value;
                }
                return null;
            }

            public void Dispose()
            {
                // Sets the field to null even when a later scope has replaced this one as
                // deferredBinding, and even while an outer scope is still open.
                model.deferredBinding = null;
            }

            /// <summary>
            /// The definition whose deferredBinding this scope occupies.
            /// </summary>
            private readonly ObjectDefinition model;

            /// <summary>
            /// The element that GetFlag and GetInvertedFlag answer for; any other element gets
            /// null.
            /// </summary>
            private readonly global::LogExpressions.ModelElement context;

            /// <summary>
            /// Where reads come from; null in the outermost scope.
            /// </summary>
            private readonly ObjectDefinition.ContextScope.ScopeState parentState;

            /// <summary>
            /// Where writes go; a child scope reads it back as its parentState.
            /// </summary>
            private readonly ObjectDefinition.ContextScope.ScopeState state = new ObjectDefinition.ContextScope.ScopeState();

            /// <summary>
            /// Backs GetDisposable.
            /// </summary>
            private readonly global::Support.NestingCounter disposables = new global::Support.NestingCounter(null);

            /// <summary>
            /// Filled by AddItem.
            /// </summary>
            private readonly List<IExportContext2> items = new List<IExportContext2>();

            /// <summary>
            /// Holds one scope's flag and its two keyed maps. It is the target of that scope's
            /// writes and, for a child scope, the source of reads.
            /// </summary>
            private class ScopeState
            {
                public bool GetFlag()
                {
                    return flag;
                }

                public void SetFlag(bool value)
                {
                    flag = value;
                }

                public Dictionary<global::ModelElements.CollectionArgument, IExportContext2> GetItems()
                {
                    return items;
                }

                public Dictionary<global::ModelElements.CollectionArgument, object> GetValues()
                {
                    return values;
                }

                /// <summary>
                /// False until the constructor of the owning scope sets it.
                /// </summary>
                private bool flag;

                /// <summary>
                /// Keys are compared by CollectionArgument's own equality and hash.
                /// </summary>
                private readonly Dictionary<global::ModelElements.CollectionArgument, IExportContext2> items = new Dictionary<global::ModelElements.CollectionArgument, IExportContext2>();

                private readonly Dictionary<global::ModelElements.CollectionArgument, object> values = new Dictionary<global::ModelElements.CollectionArgument, object>();
            }
        }

        /// <summary>
        /// This and the event argument types below only carry the values given to their
        /// constructors. None of them checks for null.
        /// </summary>
        public class PayloadEventArgs : EventArgs
        {
            public PayloadEventArgs(global::Properties2.PropertyInstance results)
            {
                // The payload is stored as given and returned unchanged by GetPayload.
                payload = results;
            }

            public global::Properties2.PropertyInstance GetPayload()
            {
                return payload;
            }

            private global::Properties2.PropertyInstance payload;
        }

        /// <summary>
        /// Suspends model updates for its lifetime. Create it in a using block so ResumeUpdates
        /// runs even if the body throws. Dispose each instance exactly once, because every Dispose
        /// calls ResumeUpdates.
        /// </summary>
        private class ModelUpdateScope : IDisposable
        {
            public ModelUpdateScope(ObjectDefinition dataModel)
            {
                // Updates are deferred as soon as the scope exists, so the constructor call should
                // itself be the head of the using block.
                model = dataModel;
                model.DeferUpdates();
            }

            public void Dispose()
            {
                // Unlike SuppressionScope, nothing here records that Dispose has already run.
                model.ResumeUpdates();
            }

            private ObjectDefinition model;
        }

        public class NamedObjectEventArgs : EventArgs
        {
            /// <summary>
            /// The grid object and the name are stored separately, so nothing here ties the name to
            /// the object's own instance name.
            /// </summary>
            public NamedObjectEventArgs(global::PropertyGrid2.IGridObject gridObject, string gridName)
            {
                this.gridObject = gridObject;
                name = gridName;
            }

            public global::PropertyGrid2.IGridObject GetGridObject()
            {
                return gridObject;
            }

            public string GetName()
            {
                return name;
            }

            private global::PropertyGrid2.IGridObject gridObject;

            private string name;
        }

        public class ResultEventArgs : EventArgs
        {
            /// <summary>
            /// Carries one TableRow, returned unchanged by GetResult.
            /// </summary>
            public ResultEventArgs(global::Bindings.TableRow gridData)
            {
                result = gridData;
            }

            public global::Bindings.TableRow GetResult()
            {
                return result;
            }

            private global::Bindings.TableRow result;
        }

        public class ItemEventArgs : EventArgs
        {
            /// <summary>
            /// Carries one RowBindingList, returned unchanged by GetItem.
            /// </summary>
            public ItemEventArgs(global::Properties2.RowBindingList loader)
            {
                item = loader;
            }

            public global::Properties2.RowBindingList GetItem()
            {
                return item;
            }

            private global::Properties2.RowBindingList item;
        }

        public class GridObjectEventArgs : EventArgs
        {
            /// <summary>
            /// Carries one grid object, returned unchanged by GetGridObject.
            /// </summary>
            public GridObjectEventArgs(global::PropertyGrid2.IGridObject gridObject)
            {
                this.gridObject = gridObject;
            }

            public global::PropertyGrid2.IGridObject GetGridObject()
            {
                return gridObject;
            }

            private global::PropertyGrid2.IGridObject gridObject;
        }

        /// <summary>
        /// Result with an error message and a warning message, either of which may be null,
        /// compared by value. Equality also compares ElementType2, so a derived instance with the
        /// same messages is unequal to a base instance.
        /// </summary>
        public class PublishingResult : IEquatable<PublishingResult>
        {
            /// <summary>
            /// Lets callers write var (error, warning) = result.
            /// </summary>
            public void Deconstruct(out string errorMessage, out string warningMessage)
            {
                // The values come through the getters, so after a setter call the deconstructed
                // pair reflects the new messages.
                errorMessage = GetErrorMessage();
                warningMessage = GetWarningMessage();
            }

            /// <summary>
            /// Neither message is checked or trimmed; either may be null.
            /// </summary>
            public PublishingResult(string errorMessage, string warningMessage)
            {
                this.errorMessage = errorMessage;
                this.warningMessage = warningMessage;
            }

            /// <summary>
            /// A derived type overrides this with its own type. Equals and GetHashCode both include
            /// it.
            /// </summary>
            protected virtual Type ElementType2
            {
                get
                {
                    // A base instance reports its own type here, and Equals compares this value
                    // exactly.
                    return typeof(PublishingResult);
                }
            }

            public string GetErrorMessage()
            {
                return errorMessage;
            }

            public void SetErrorMessage(string value)
            {
                // Changing a message changes this instance's Equals and GetHashCode results.
                errorMessage = value;
            }

            public string GetWarningMessage()
            {
                return warningMessage;
            }

            public void SetWarningMessage(string value)
            {
                warningMessage = value;
            }

            /// <summary>
            /// For messages "E" and null the output is "NotifyPublishingResult { ErrorMessage = E,
            /// WarningMessage =  }", because appending a null string adds nothing.
            /// </summary>
            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("NotifyPublishingResult");
                stringBuilder.Append(" { ");
                // When AppendFields returns true, a space goes before the closing brace.
                if (AppendFields(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            /// <summary>
            /// Returns true, so ToString adds a space before the closing brace. An override
            /// returning false would leave the output without that space.
            /// </summary>
            protected virtual bool AppendFields(StringBuilder builder)
            {
                // Throws InsufficientExecutionStackException rather than overflowing the stack if
                // overrides in derived types recurse deeply.
                RuntimeHelpers.EnsureSufficientExecutionStack();
                builder.Append("ErrorMessage = ");
                builder.Append(GetErrorMessage());
                builder.Append(", WarningMessage = ");
                builder.Append(GetWarningMessage());
                return true;
            }

            public static bool operator !=(PublishingResult left, PublishingResult right)
            {
                // The negation of ==, so two nulls are not unequal.
                return !(left == right);
            }

            public static bool operator ==(PublishingResult left, PublishingResult right)
            {
                // Two nulls are equal. A null left side is unequal to any non-null right side, and
                // Equals is never called on null.
                return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
            }

            public override int GetHashCode()
            {
                // Combines the type and both messages with the multiplier -1521134295, in the same
                // order Equals compares them; a null message contributes 0. A setter call changes
                // this hash, so an instance must not be mutated while it is a key in a hash-based
                // collection.
                return (EqualityComparer<Type>.Default.GetHashCode(ElementType2) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(errorMessage)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(warningMessage);
            }

            public override bool Equals(object obj)
            {
                // Anything that is not a PublishingResult becomes null here and compares unequal.
                return Equals(obj as PublishingResult);
            }

            public virtual bool Equals(PublishingResult other)
            {
                // Matching references short-circuit. Otherwise the types must match exactly, and
                // both messages are compared ordinally, with null equal only to null.
                return ReferenceEquals(this, other) || (!ReferenceEquals(other, null) && ElementType2 == other.ElementType2 && EqualityComparer<string>.Default.Equals(errorMessage, other.errorMessage) && EqualityComparer<string>.Default.Equals(warningMessage, other.warningMessage));
            }

            /// <summary>
            /// A derived type overrides this so the copy goes through its own protected copy
            /// constructor and keeps its type.
            /// </summary>
            public virtual PublishingResult Clone()
            {
                // The copy is a base PublishingResult holding the same two messages.
                return new PublishingResult(this);
            }

            /// <summary>
            /// Copies both message references. Strings are immutable, so the copy shares no mutable
            /// state with the original.
            /// </summary>
            protected PublishingResult(PublishingResult original)
            {
                // original is dereferenced directly, so it must not be null.
                errorMessage = original.errorMessage;
                warningMessage = original.warningMessage;
            }

            private string errorMessage;

            private string warningMessage;
        }

        /// <summary>
        /// Yields every entry of ModelObjects first, then every node of FacilityNodes. Current is null
        /// before the first MoveNext and keeps the last item after MoveNext returns false. Dispose
        /// drops both inner enumerators, so the enumerator cannot be used after it.
        /// </summary>
        private class IntelligentObjectEnumerator : IEnumerator<GalteZa.IIntelligentObject>, IEnumerator, IDisposable
        {
            public void Dispose()
            {
                // The null checks make a second Dispose do nothing.
                if (intelligentEnumerator != null)
                {
                    intelligentEnumerator.Dispose();
                    intelligentEnumerator = null;
                }
                if (fixedEnumerator != null)
                {
                    fixedEnumerator.Dispose();
                    fixedEnumerator = null;
                }
            }

            /// <summary>
            /// Both inner enumerators are taken at construction, so the two collections are read
            /// from that moment on.
            /// </summary>
            public IntelligentObjectEnumerator(ObjectDefinition that)
            {
                facility = that;
                intelligentEnumerator = facility.ModelObjects.GetEnumerator();
                fixedEnumerator = facility.FacilityNodes.GetEnumerator();
            }

            /// <summary>
            /// The value stored by the last MoveNext that returned true; for a model object of the
            /// Fixed class this is its fixed object.
            /// </summary>
            public GalteZa.IIntelligentObject Current
            {
                get
                {
                    return current;
                }
            }

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return current;
                }
            }

            /// <summary>
            /// Example: with model objects m1 and m2 and node n1, successive calls give m1, m2, n1,
            /// and then false.
            /// </summary>
            public bool MoveNext()
            {
                if (intelligentEnumerator.MoveNext())
                {
                    current = intelligentEnumerator.Current;
                    // Model objects whose definition has the Fixed object class are replaced by
                    // their fixed object. The casts assume the definition is an ObjectDefinition
                    // and the entry is a FixedObjectInstance; otherwise they throw. If
                    // GetFixedObject returns something that is not an IIntelligentObject, Current
                    // becomes null.
                    if (((ObjectDefinition)(intelligentEnumerator.Current).definition).MyObjectClass == Dorvetec.ObjectClass.Fixed)
                    {
                        current = (((intelligentEnumerator.Current) as global::Textures.FixedObjectInstance).GetFixedObject() as GalteZa.IIntelligentObject);
                    }

                    return true;
                }
                // Reached on every call once the model objects are exhausted. This relies on an
                // exhausted enumerator's MoveNext continuing to return false.
                if (fixedEnumerator.MoveNext())
                {
                    // Nodes are returned as they are, with no fixed-object substitution.
                    current = fixedEnumerator.Current;
                    return true;
                }
                return false;
            }

            public void Reset()
            {
                // Rewinds both inner enumerators, so the next pass starts again with the model
                // objects.
                current = null;
                intelligentEnumerator.Reset();
                fixedEnumerator.Reset();
            }

            private ObjectDefinition facility;

            /// <summary>
            /// Enumerates ModelObjects; null after Dispose.
            /// </summary>
            private IEnumerator<IExportContext2> intelligentEnumerator;

            /// <summary>
            /// Enumerates FacilityNodes; null after Dispose.
            /// </summary>
            private IEnumerator<global::Nodes.FacilityNode> fixedEnumerator;

            /// <summary>
            /// Null until the first successful MoveNext, and again after Reset.
            /// </summary>
            private GalteZa.IIntelligentObject current;
        }

        [Serializable]
        private sealed partial class DelegateCache
        {
            /// <summary>
            /// Turns a dictionary entry into a Tuple with the same key and value. GetEntryKey reads
            /// only the key.
            /// </summary>
            internal Tuple<string, global::Tables.ResourceLogExpression> CreateEntryTuple(KeyValuePair<string, global::Tables.ResourceLogExpression> entry)
            {
                // Example: the entry with key "R1" and value x becomes a Tuple whose Item1 is "R1"
                // and whose Item2 is x.
                return Tuple.Create<string, global::Tables.ResourceLogExpression>(entry.Key, entry.Value);
            }

            internal string GetEntryKey(KeyValuePair<string, global::Tables.ResourceLogExpression> i)
            {
                return i.Key;
            }

            /// <summary>
            /// The same mapping for entries whose values are task log expressions.
            /// </summary>
            internal Tuple<string, global::LogExpressions.TaskLogExpression> CreateEntryTuple(KeyValuePair<string, global::LogExpressions.TaskLogExpression> entry)
            {
                return Tuple.Create<string, global::LogExpressions.TaskLogExpression>(entry.Key, entry.Value);
            }

            internal string GetEntryKey(KeyValuePair<string, global::LogExpressions.TaskLogExpression> i)
            {
                return i.Key;
            }

            /// <summary>
            /// Each Select method maps a definition to one of its collections, in a shape a
            /// selector delegate can wrap.
            /// </summary>
            internal global::PropertyGrid.LogExpressionCollectionBase<global::Tables.ResourceLogExpression> SelectResourceUsageLogExpressions(ObjectDefinition p)
            {
                // Returns the definition's collection of resource log expressions through
                // getAnimationSettings.
                return p.getAnimationSettings();
            }

            internal global::PropertyGrid.LogExpressionCollectionBase<global::Tables.ResourceStateLogExpression> SelectResourceStateLogExpressions(ObjectDefinition p)
            {
                return p.getTagCollection();
            }

            internal global::PropertyGrid.LogExpressionCollectionBase<global::Tables.ResourceCapacityLogExpression> SelectResourceCapacityLogExpressions(ObjectDefinition p)
            {
                return p.getDataCollection();
            }

            internal global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.TaskLogExpression> SelectTaskLogExpressions(ObjectDefinition p)
            {
                // Returns the definition's task log expression collection through
                // getStateCollection.
                return p.getStateCollection();
            }

            internal global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.IExpressionColumn> SelectTaskStateLogExpressions(ObjectDefinition p)
            {
                return p.getStatisticsSettings();
            }

            internal global::PropertyGrid.LogExpressionCollectionBase<global::DataTable2.ResourceInfoLogExpression> SelectResourceInfoLogExpressions(ObjectDefinition p)
            {
                return p.getSourceCollection();
            }

            internal global::PropertyGrid.LogExpressionCollectionBase<global::Experimentation.ConstraintExpression> SelectConstraintLogExpressions(ObjectDefinition p)
            {
                return p.getExpressionStore();
            }

            internal global::PropertyGrid.LogExpressionCollectionBase<global::Tables.TransporterLogExpression> SelectTransporterUsageLogExpressions(ObjectDefinition p)
            {
                return p.getResourceSettings();
            }

            internal global::PropertyGrid.LogExpressionCollectionBase<global::Experimentation.MaterialUsageLogExpression> SelectMaterialUsageLogExpressions(ObjectDefinition p)
            {
                return p.getViewSettings();
            }

            internal global::PropertyGrid.LogExpressionCollectionBase<global::Experimentation.InventoryReviewLogExpression> SelectInventoryReviewLogExpressions(ObjectDefinition p)
            {
                return p.getTaskSettings();
            }

            internal global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.StateObservationExpression> SelectStateObservationLogExpressions(ObjectDefinition p)
            {
                // Returns the definition's state observation expressions through
                // GetResourceCollection.
                return p.GetResourceCollection();
            }

            internal global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.TallyLogExpression> SelectTallyObservationLogExpressions(ObjectDefinition p)
            {
                return p.GetNodeCollection();
            }

            internal global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.PeriodicOutputStatisticLogExpression> SelectPeriodicOutputStatisticLogExpressions(ObjectDefinition p)
            {
                // Returns the definition's periodic output statistic expressions through
                // GetLinkCollection.
                return p.GetLinkCollection();
            }

            /// <summary>
            /// Shared target for the instance methods above. The static delegate fields below start
            /// null. Code that fills one on first use, as ReferencedObjectCollector does with
            /// SharedComparison, reuses it on later calls.
            /// </summary>
            public static readonly ObjectDefinition.DelegateCache Instance = new ObjectDefinition.DelegateCache();

            /// <summary>
            /// Selector fields for string-keyed dictionary entries. Their signatures match
            /// CreateEntryTuple and GetEntryKey, so those methods on Instance can back them.
            /// </summary>
            public static Func<KeyValuePair<string, global::Tables.ResourceLogExpression>, Tuple<string, global::Tables.ResourceLogExpression>> ResourceLogEntryTupleSelector;

            public static Func<KeyValuePair<string, global::Tables.ResourceLogExpression>, string> ResourceLogEntryKeySelector;

            /// <summary>
            /// The same two selector shapes for task log expression entries.
            /// </summary>
            public static Func<KeyValuePair<string, global::LogExpressions.TaskLogExpression>, Tuple<string, global::LogExpressions.TaskLogExpression>> TaskLogEntryTupleSelector;

            public static Func<KeyValuePair<string, global::LogExpressions.TaskLogExpression>, string> TaskLogEntryKeySelector;

            /// <summary>
            /// Selectors from a definition to one of its typed log expression collections. Where a
            /// Select method above has the same element type, it has this field's signature.
            /// </summary>
            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::Tables.ResourceLogExpression>> ResourceUsageLogExpressionsSelector;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::Tables.ResourceStateLogExpression>> ResourceStateLogExpressionsSelector;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::Tables.ResourceCapacityLogExpression>> ResourceCapacityLogExpressionsSelector;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.TaskLogExpression>> TaskLogExpressionsSelector;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.IExpressionColumn>> TaskStateLogExpressionsSelector;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::DataTable2.ResourceInfoLogExpression>> ResourceInfoLogExpressionsSelector;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::Experimentation.ConstraintExpression>> ConstraintLogExpressionsSelector;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::Tables.TransporterLogExpression>> TransporterUsageLogExpressionsSelector;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::Experimentation.MaterialUsageLogExpression>> MaterialUsageLogExpressionsSelector;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::Experimentation.InventoryReviewLogExpression>> InventoryReviewLogExpressionsSelector;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.StateObservationExpression>> StateObservationLogExpressionsSelector;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.TallyLogExpression>> TallyObservationLogExpressionsSelector;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.PeriodicOutputStatisticLogExpression>> PeriodicOutputStatisticLogExpressionsSelector;

            /// <summary>
            /// The periodic state and periodic tally statistic selectors have the same shape,
            /// taking a definition to a typed collection.
            /// </summary>
            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.PeriodicStateStatisticLogExpression>> PeriodicStateStatisticLogExpressionsSelector;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.PeriodicTallyLogExpression>> PeriodicTallyStatisticLogExpressionsSelector;

            /// <summary>
            /// Each log kind has a pair of selectors, one from a ResourceLogManager and one from a
            /// ReportModel. Both return object, so callers must cast the result.
            /// </summary>
            public static Func<global::Localization.ResourceLogManager, object> ResourceUsageLogSelector;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportResourceUsageLogSelector;

            public static Func<global::Localization.ResourceLogManager, object> ResourceStateLogSelector;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportResourceStateLogSelector;

            public static Func<global::Localization.ResourceLogManager, object> ResourceCapacityLogSelector;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportResourceCapacityLogSelector;

            public static Func<global::Localization.ResourceLogManager, object> TaskLogSelector;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportTaskLogSelector;

            public static Func<global::Localization.ResourceLogManager, object> TaskStateLogSelector;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportTaskStateLogSelector;

            public static Func<global::Localization.ResourceLogManager, object> ResourceInfoLogSelector;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportResourceInfoLogSelector;

            public static Func<global::Localization.ResourceLogManager, object> ConstraintLogSelector;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportConstraintLogSelector;

            public static Func<global::Localization.ResourceLogManager, object> TransporterUsageLogSelector;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportTransporterUsageLogSelector;

            public static Func<global::Localization.ResourceLogManager, object> MaterialUsageLogSelector;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportMaterialUsageLogSelector;

            public static Func<global::Localization.ResourceLogManager, object> InventoryReviewLogSelector;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportInventoryReviewLogSelector;

            public static Func<global::Localization.ResourceLogManager, object> StateObservationLogSelector;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportStateObservationLogSelector;

            public static Func<global::Localization.ResourceLogManager, object> TallyObservationLogSelector;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportTallyObservationLogSelector;

            public static Func<global::Localization.ResourceLogManager, object> PeriodicOutputStatisticLogSelector;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportPeriodicOutputStatisticLogSelector;

            public static Func<global::Localization.ResourceLogManager, object> PeriodicStateStatisticLogSelector;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportPeriodicStateStatisticLogSelector;

            public static Func<global::Localization.ResourceLogManager, object> PeriodicTallyStatisticLogSelector;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportPeriodicTallyStatisticLogSelector;

            /// <summary>
            /// The B fields repeat the types of the unsuffixed fields above. Each is a separate
            /// static slot and holds its own delegate, independent of its unsuffixed twin.
            /// </summary>
            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::Tables.ResourceLogExpression>> ResourceUsageLogExpressionsSelectorB;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::Tables.ResourceStateLogExpression>> ResourceStateLogExpressionsSelectorB;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::Tables.ResourceCapacityLogExpression>> ResourceCapacityLogExpressionsSelectorB;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.TaskLogExpression>> TaskLogExpressionsSelectorB;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.IExpressionColumn>> TaskStateLogExpressionsSelectorB;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::DataTable2.ResourceInfoLogExpression>> ResourceInfoLogExpressionsSelectorB;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::Experimentation.ConstraintExpression>> ConstraintLogExpressionsSelectorB;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::Tables.TransporterLogExpression>> TransporterUsageLogExpressionsSelectorB;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::Experimentation.MaterialUsageLogExpression>> MaterialUsageLogExpressionsSelectorB;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::Experimentation.InventoryReviewLogExpression>> InventoryReviewLogExpressionsSelectorB;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.StateObservationExpression>> StateObservationLogExpressionsSelectorB;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.TallyLogExpression>> TallyObservationLogExpressionsSelectorB;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.PeriodicOutputStatisticLogExpression>> PeriodicOutputStatisticLogExpressionsSelectorB;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.PeriodicStateStatisticLogExpression>> PeriodicStateStatisticLogExpressionsSelectorB;

            public static Func<ObjectDefinition, global::PropertyGrid.LogExpressionCollectionBase<global::LogExpressions.PeriodicTallyLogExpression>> PeriodicTallyStatisticLogExpressionsSelectorB;

            /// <summary>
            /// B pairs over ResourceLogManager and ReportModel, which again return object.
            /// </summary>
            public static Func<global::Localization.ResourceLogManager, object> ResourceUsageLogSelectorB;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportResourceUsageLogSelectorB;

            public static Func<global::Localization.ResourceLogManager, object> ResourceStateLogSelectorB;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportResourceStateLogSelectorB;

            public static Func<global::Localization.ResourceLogManager, object> ResourceCapacityLogSelectorB;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportResourceCapacityLogSelectorB;

            public static Func<global::Localization.ResourceLogManager, object> TaskLogSelectorB;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportTaskLogSelectorB;

            public static Func<global::Localization.ResourceLogManager, object> TaskStateLogSelectorB;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportTaskStateLogSelectorB;

            public static Func<global::Localization.ResourceLogManager, object> ResourceInfoLogSelectorB;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportResourceInfoLogSelectorB;

            public static Func<global::Localization.ResourceLogManager, object> ConstraintLogSelectorB;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportConstraintLogSelectorB;

            public static Func<global::Localization.ResourceLogManager, object> TransporterUsageLogSelectorB;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportTransporterUsageLogSelectorB;

            public static Func<global::Localization.ResourceLogManager, object> MaterialUsageLogSelectorB;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportMaterialUsageLogSelectorB;

            public static Func<global::Localization.ResourceLogManager, object> InventoryReviewLogSelectorB;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportInventoryReviewLogSelectorB;

            public static Func<global::Localization.ResourceLogManager, object> StateObservationLogSelectorB;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportStateObservationLogSelectorB;

            public static Func<global::Localization.ResourceLogManager, object> TallyObservationLogSelectorB;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportTallyObservationLogSelectorB;

            public static Func<global::Localization.ResourceLogManager, object> PeriodicOutputStatisticLogSelectorB;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportPeriodicOutputStatisticLogSelectorB;

            public static Func<global::Localization.ResourceLogManager, object> PeriodicStateStatisticLogSelectorB;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportPeriodicStateStatisticLogSelectorB;

            public static Func<global::Localization.ResourceLogManager, object> PeriodicTallyStatisticLogSelectorB;

            public static Func<global::ReplicationRunner.ReportModel, object> ReportPeriodicTallyStatisticLogSelectorB;

            /// <summary>
            /// An action over a ModelSession, followed by an action over a definition.
            /// </summary>
            public static Action<global::App.Experiments.ModelSession> ValidateActiveElementAction;

            public static Action<ObjectDefinition> ClearFacilityStateAction;

            /// <summary>
            /// The groups that follow each serve one collection type: a count selector, an indexed
            /// item selector, a comparison of two items and an action over the whole collection.
            /// Together they let a collection be read by index and ordered.
            /// </summary>
            public static Func<List<global::Properties2.PropertyGroup>, int> CategoryCountSelector;

            public static Func<List<global::Properties2.PropertyGroup>, int, global::Properties2.PropertyGroup> CategorySelector;

            public static Comparison<global::Properties2.PropertyGroup> CategoryComparison;

            public static Action<List<global::Properties2.PropertyGroup>> CategoriesAlignedAction;

            /// <summary>
            /// The update selectors take a definition to an IDisposable, the shape of a scope
            /// closed by a using block.
            /// </summary>
            public static Func<ObjectDefinition, IDisposable> PropertyGroupUpdateSelector;

            public static Func<global::Bindings.ContextFlags, int> PropertyCountSelector;

            public static Func<global::Bindings.ContextFlags, int, global::Properties2.PropertyDefinition> PropertySelector;

            public static Comparison<global::Properties2.PropertyDefinition> PropertyComparison;

            public static Action<global::Bindings.ContextFlags> ClearPropertiesAction;

            public static Func<global::Properties2.NamedListCollection, int> ObjectListCountSelector;

            public static Func<global::Properties2.NamedListCollection, int, global::ModelElements.ObjectList> ObjectListSelector;

            public static Comparison<global::ModelElements.ObjectList> ObjectListComparison;

            public static Action<global::Properties2.NamedListCollection> ObjectListsAlignedAction;

            /// <summary>
            /// State update selector, then the count, item, comparison and action group for
            /// StateCollection.
            /// </summary>
            public static Func<ObjectDefinition, IDisposable> StateUpdateSelector;

            public static Func<global::Bindings.StateCollection, int> StateCountSelector;

            public static Func<global::Bindings.StateCollection, int, global::Bindings.StateVariableDefinition> StateSelector;

            public static Comparison<global::Bindings.StateVariableDefinition> StateComparison;

            public static Action<global::Bindings.StateCollection> RenumberStatesAction;

            /// <summary>
            /// Event update selector, then the group for EventCollection.
            /// </summary>
            public static Func<ObjectDefinition, IDisposable> EventUpdateSelector;

            public static Func<global::App.Collections.EventCollection, int> EventCountSelector;

            public static Func<global::App.Collections.EventCollection, int, global::Recording.EventDefinition> EventSelector;

            public static Comparison<global::Recording.EventDefinition> EventComparison;

            public static Action<global::App.Collections.EventCollection> ClearEventsAction;

            public static Func<global::App.Collections.ExpressionFunctionList, int> FunctionCountSelector;

            public static Func<global::App.Collections.ExpressionFunctionList, int, global::Properties2.ExpressionFunction> FunctionSelector;

            public static Comparison<global::Properties2.ExpressionFunction> FunctionComparison;

            public static Action<global::App.Collections.ExpressionFunctionList> FunctionsAlignedAction;

            public static Func<global::PropertyGrid.InputParameterList, int> ParameterCountSelector;

            public static Func<global::PropertyGrid.InputParameterList, int, global::Properties2.InputParameter> ParameterSelector;

            public static Comparison<global::Properties2.InputParameter> ParameterComparison;

            public static Action<global::PropertyGrid.InputParameterList> UpdateParameterIndicesAction;

            public static Func<global::Schedules.RateTableCollection, int> RateTableCountSelector;

            public static Func<global::Schedules.RateTableCollection, int, global::Calendars.RateTable> RateTableSelector;

            public static Comparison<global::Calendars.RateTable> RateTableComparison;

            public static Action<global::Schedules.RateTableCollection> RateTablesAlignedAction;

            public static Func<global::Allocation.NeuralNetworkModelCollection, int> NeuralNetworkCountSelector;

            public static Func<global::Allocation.NeuralNetworkModelCollection, int, global::Recording.NeuralNetworkModel> NeuralNetworkSelector;

            public static Comparison<global::Recording.NeuralNetworkModel> NeuralNetworkComparison;

            public static Action<global::Allocation.NeuralNetworkModelCollection> NeuralNetworksAlignedAction;

            public static Func<global::App.Collections.TokenDefinitionCollection, int> TokenDefinitionCountSelector;

            public static Func<global::App.Collections.TokenDefinitionCollection, int, global::Definitions.TokenDefinition> TokenDefinitionSelector;

            public static Comparison<global::Definitions.TokenDefinition> TokenDefinitionComparison;

            public static Action<global::App.Collections.TokenDefinitionCollection> TokenDefinitionsAlignedAction;

            /// <summary>
            /// The element, node, model object, transfer point and process collections have a
            /// count, an item and a comparison, but no collection action.
            /// </summary>
            public static Func<BindingList<global::LogExpressions.ModelElement>, int> ElementCountSelector;

            public static Func<BindingList<global::LogExpressions.ModelElement>, int, global::LogExpressions.ModelElement> ElementSelector;

            public static Comparison<global::LogExpressions.ModelElement> ElementComparison;

            public static Func<IList<global::Nodes.FacilityNode>, int> NodeCountSelector;

            public static Func<IList<global::Nodes.FacilityNode>, int, global::Nodes.FacilityNode> NodeSelector;

            public static Comparison<global::Nodes.FacilityNode> NodeComparison;

            public static Func<IList<IExportContext2>, int> ModelObjectCountSelector;

            public static Func<IList<IExportContext2>, int, IExportContext2> ModelObjectSelector;

            public static Comparison<IExportContext2> ModelObjectComparison;

            public static Func<IList<global::ModelElements.ExternalNodeElement>, int> TransferPointCountSelector;

            public static Func<IList<global::ModelElements.ExternalNodeElement>, int, global::ModelElements.ExternalNodeElement> TransferPointSelector;

            public static Comparison<global::ModelElements.ExternalNodeElement> TransferPointComparison;

            public static Func<List<global::Definitions.ProcessElement>, int> ProcessCountSelector;

            public static Func<List<global::Definitions.ProcessElement>, int, global::Definitions.ProcessElement> ProcessSelector;

            public static Comparison<global::Definitions.ProcessElement> ProcessComparison;

            /// <summary>
            /// Lookup tables, tables, changeover matrices, day patterns and schedule exceptions
            /// return to the full four-part group.
            /// </summary>
            public static Func<global::Schedules.FunctionTableCollection, int> LookupTableCountSelector;

            public static Func<global::Schedules.FunctionTableCollection, int, global::Calendars.LookupTable> LookupTableSelector;

            public static Comparison<global::Calendars.LookupTable> LookupTableComparison;

            public static Action<global::Schedules.FunctionTableCollection> LookupTablesAlignedAction;

            public static Func<global::Descriptors.TableCollection, int> TableCountSelector;

            public static Func<global::Descriptors.TableCollection, int, global::Tables.BoundTable> TableSelector;

            public static Comparison<global::Tables.BoundTable> TableComparison;

            public static Action<global::Descriptors.TableCollection> RenumberTablesAction;

            public static Func<global::Constraints.ChangeoverMatrixCollection, int> ChangeoverMatrixCountSelector;

            public static Func<global::Constraints.ChangeoverMatrixCollection, int, global::Recording.ChangeoverMatrix> ChangeoverMatrixSelector;

            public static Comparison<global::Recording.ChangeoverMatrix> ChangeoverMatrixComparison;

            public static Action<global::Constraints.ChangeoverMatrixCollection> ChangeoverMatricesAlignedAction;

            public static Func<global::Schedules.DayPatternList, int> DayPatternCountSelector;

            public static Func<global::Schedules.DayPatternList, int, global::Calendars.DayPattern2> DayPatternSelector;

            public static Comparison<global::Calendars.DayPattern2> DayPatternComparison;

            public static Action<global::Schedules.DayPatternList> DayPatternsAlignedAction;

            public static Func<global::Schedules.TableScheduleList, int> ScheduleExceptionCountSelector;

            public static Func<global::Schedules.TableScheduleList, int, global::Experimentation.TableSchedule> ScheduleExceptionSelector;

            public static Comparison<global::Experimentation.TableSchedule> ScheduleExceptionComparison;

            public static Action<global::Schedules.TableScheduleList> ScheduleExceptionsAlignedAction;

            /// <summary>
            /// Maps an ObjectInstance to an ObjectDefinition.
            /// </summary>
            public static Func<global::Bindings.ObjectInstance, ObjectDefinition> OwnerModelSelector;

            public static Func<ObjectDefinition, IDisposable> DeferredUpdatesSelector;

            /// <summary>
            /// Tests a nullable LocationData, so it receives null as well as values.
            /// </summary>
            public static Func<global::Schedules.LocationData?, bool> HasTimePredicate;

            public static Func<global::Properties2.PropertyRowCollection, bool> NotNullRowsPredicate;

            /// <summary>
            /// Two fields of the ConnectorAction delegate type.
            /// </summary>
            public static ConnectorAction ConnectLinkEndAction;

            public static ConnectorAction ConnectLinkStartAction;

            public static Func<global::Nodes.FacilityNode, bool> HasLinksPredicate;

            /// <summary>
            /// Two predicates over ExternalNodeElement, each in its own field.
            /// </summary>
            public static Func<global::ModelElements.ExternalNodeElement, bool> NonDefaultInputLogicPredicate;

            public static Func<global::ModelElements.ExternalNodeElement, bool> DefaultInputLogicPredicate;

            /// <summary>
            /// Two fields of the same type, each mapping a FacilityNode to an ExternalNodeElement.
            /// </summary>
            public static Func<global::Nodes.FacilityNode, global::ModelElements.ExternalNodeElement> ReferencedTransferPointSelector;

            public static Func<global::Nodes.FacilityNode, global::ModelElements.ExternalNodeElement> ReferencedTransferPointSelectorB;

            public static Func<IExportContext2, bool> NotNodePredicate;

            public static Func<IExportContext2, int> LinkOrderKeySelector;

            public static Action<global::PropertyGrid.IParentChangeListener> PartialRefreshAction;

            /// <summary>
            /// A Converter, the delegate type List&lt;T&gt;.ConvertAll takes, from
            /// ChangeDescription to string.
            /// </summary>
            public static Converter<global::AllocationModel.ChangeDescription, string> ChangeTextConverter;

            /// <summary>
            /// Three triples over ElementRunSpace follow. Each has a predicate, a selector of a
            /// read-only list, and a selector that turns one list item into an ExpressionValue.
            /// </summary>
            public static Func<global::LogExpressions.ElementRunSpace, bool> HasResourceStatePredicate;

            public static Func<global::LogExpressions.ElementRunSpace, IReadOnlyList<global::Routing.TimedHold>> ReservationsSelector;

            public static Func<global::Routing.TimedHold, global::Expressions2.ExpressionValue> HoldNodeValueSelector;

            public static Func<global::LogExpressions.ElementRunSpace, bool> HasResourceStatePredicateB;

            public static Func<global::LogExpressions.ElementRunSpace, IReadOnlyList<global::Routing.SeizeRecord>> AllocatedItemsSelector;

            public static Func<global::Routing.SeizeRecord, global::Expressions2.ExpressionValue> SeizingEntityValueSelector;

            public static Func<global::LogExpressions.ElementRunSpace, bool> NotStaticParentPredicate;

            public static Func<global::LogExpressions.ElementRunSpace, IReadOnlyList<global::Routing.SeizeRecord>> ActiveSeizuresSelector;

            public static Func<global::Routing.SeizeRecord, global::Expressions2.ExpressionValue> SeizeOriginValueSelector;

            /// <summary>
            /// A predicate over ProcessElement.
            /// </summary>
            public static Func<global::Definitions.ProcessElement, bool> IncludedAndNotInUsePredicate;

            /// <summary>
            /// Selectors and predicates over definitions, functions and plain strings, each
            /// returning a string or a bool.
            /// </summary>
            public static Func<ObjectDefinition, string> ModelNameSelector;

            public static Func<global::Properties2.ExpressionFunction, bool> NotDeprecatedPredicate;

            public static Func<global::Properties2.ExpressionFunction, string> FunctionNameSelector;

            public static Func<string, bool> NotDottedPredicate;

            public static Func<string, bool> DottedPredicate;

            public static Func<string, string> TrimAfterDotSelector;

            /// <summary>
            /// A predicate, an int selector and a string selector, all over ProcessElement.
            /// </summary>
            public static Func<global::Definitions.ProcessElement, bool> HasBeginStepPredicate;

            public static Func<global::Definitions.ProcessElement, int> BeginStepIndexSelector;

            public static Func<global::Definitions.ProcessElement, string> ProcessNameSelector;

            public static Func<global::Tables.ResourceLogExpression, bool> ExpressionFormat6Predicate;

            /// <summary>
            /// A predicate and a selector over ITransactionContext; the selector returns an
            /// IDisposable.
            /// </summary>
            public static Func<global::PropertyGrid.ITransactionContext, bool> NotNullContextPredicate;

            public static Func<global::PropertyGrid.ITransactionContext, IDisposable> LoadTransactionSelector;

            public static Action<ObjectDefinition> ApplyPendingChangesAction;

            public static Action<global::PropertyGrid.IParentChangeListener> FullRefreshAction;

            /// <summary>
            /// Takes a definition to an IDisposable, like the update selectors above.
            /// </summary>
            public static Func<ObjectDefinition, IDisposable> CombinedTransactionSelector;

            public static Action<global::Bindings.ObjectInstance> UpdateNameErrorStateAction;

            /// <summary>
            /// Predicates over an ImportScript, a BoundTable and an ITableBindingManager.
            /// </summary>
            public static Func<global::Experimentation.ImportScript, bool> NotDailyRunFrequencyPredicate;

            public static Func<global::Tables.BoundTable, bool> AutoImportPredicate;

            public static Func<global::Properties2.ITableBindingManager, bool> NotBoundTablePredicate;

            public static Action<global::Properties2.PropertyDefinition> ResetEventReferenceValuesAction;

            public static Func<global::Tables.BoundTable, IDisposable> TableUpdateSelector;

            public static Func<global::LogExpressions.ModelElement, bool> PlainElementPredicate;

            /// <summary>
            /// Maps an IExportContext2 to a GalteZa.IIntelligentObject.
            /// </summary>
            public static Func<IExportContext2, GalteZa.IIntelligentObject> IntelligentObjectSelector;

            public static Func<global::ModelElements.ObjectList, bool> NodeListPredicate;

            public static Func<global::ModelElements.ObjectList, string> ListInstanceNameSelector;

            public static Func<string, string> IdentityStringSelector;

            /// <summary>
            /// Selectors from an IExportContext2 to its definition, its instance name or a sequence
            /// of names.
            /// </summary>
            public static Func<IExportContext2, ObjectDefinition> ModelSelector;

            public static Func<ObjectDefinition, bool> HasRoutingGroupsPredicate;

            public static Func<IExportContext2, string> ObjectInstanceNameSelector;

            /// <summary>
            /// Three separate fields of the same type, each mapping a RoutingGroupElement to a
            /// string.
            /// </summary>
            public static Func<global::App.Inventory.RoutingGroupElement, string> SortKeySelector;

            public static Func<IExportContext2, IEnumerable<string>> SortedRoutingGroupNamesSelector;

            public static Func<global::App.Inventory.RoutingGroupElement, string> RoutingGroupNameSelectorB;

            public static Func<global::App.Inventory.RoutingGroupElement, string> RoutingGroupNameSelectorC;

            /// <summary>
            /// Two fields of the same type, each converting a StatisticsReturnValue into a
            /// GalteZa.IScenarioResult.
            /// </summary>
            public static Func<Dorvetec.Containers.StatisticsReturnValue, GalteZa.IScenarioResult> StatsToScenarioResultSelector;

            public static Func<Dorvetec.Containers.StatisticsReturnValue, GalteZa.IScenarioResult> StatsToScenarioResultSelectorB;

            /// <summary>
            /// A field of the TokenValueHandler delegate type.
            /// </summary>
            public static global::Localization.TokenValueHandler TraceLineWriter;

            /// <summary>
            /// Maps a ServiceContainer to a DirectoryResolver. GetScriptDirectory asks
            /// DelegateCache.Instance for the scripts resolver of the definition's Context.
            /// </summary>
            public static Func<global::Constraints.ServiceContainer, global::Experimentation.DirectoryResolver> PythonScriptsResolverSelector;
        }
    }
}
