/*
 * Turns a run of expression tokens into a reference to an object, an element, a data table or a
 * table cell. ResolveReference tries candidate meanings for the leading name in a fixed order: the
 * "My" keyword, a special keyword, a parent token definition or table, a definition looked up by
 * name, then a member element. It then follows public members through ResolvePropertyChain and
 * ResolveElement. ResolveTable handles table and repeat-group references with row and column
 * subscripts and a property. Every resolver advances a token index and reports failure through an
 * Error string in its result struct rather than by throwing.
 */
using Localization;
using Dorvetec;
using System;
using System.Collections.Generic;
using System.Linq;
using Xml;
using Schedules;
using ComponentExtensions;
using Properties2;
using ModelElements;
using Storage;
using Resources2;
using Textures;
using AllocationModel;
using TokenDefinition = Definitions.TokenDefinition;
using TableStateDefinition = Definitions.TableStateDefinition;

namespace Expressions2
{
    internal class ReferenceResolver
    {
        /// <summary>
        /// Bit flags that control which scopes a name may resolve from. ResolveIndex turns them
        /// into the boolean arguments of ExpressionCompiler.CompileTokens, and ResolveTable builds
        /// them from its own booleans.
        /// </summary>
        [Flags]
        public enum ResolveOptions
        {
            None = 0,
            AllowDefinitionLookup = 0b00000000010,
            AllowMy = 0b00000001000,
            AllowParent = 0b00000000001,
            AllowForeign = 0b00000000100,
            /// <summary>
            /// Covers bits 3 to 7, so it includes AllowMy and four higher bits that have no named
            /// member here. AllFlags sets the low eight bits.
            /// </summary>
            ScopeFlags = 0b00011111000,
            AllFlags = 0b00011111111
        }

        /// <summary>
        /// Result of ResolveReference. Error is null on success, and the reference can still be
        /// partly filled in when Error is set.
        /// </summary>
        public struct ObjectResolution
        {
            public readonly ReferencePath Definition;
            /// <summary>
            /// Index of the first token the resolution did not consume, so the caller continues
            /// parsing from here.
            /// </summary>
            public readonly int NextIndex;
            public readonly string Error;

            public ObjectResolution(ReferencePath fragment, int index, string error)
            {
                Definition = fragment;
                NextIndex = index;
                Error = error;
            }
        }

        public struct TableResolution
        {
            public readonly TableCall Descriptor;
            public readonly int NextIndex;
            public readonly string Error;
            /// <summary>
            /// Set from the constructor's last argument. ResolveTable passes true for most errors
            /// found after the table or repeat group was located, such as bad subscripts or a
            /// missing property. It passes false for a successful result and for the keyword,
            /// table-not-found and property-not-found errors.
            /// </summary>
            public readonly bool IsTerminal;

            public TableResolution(TableCall tableDescriptor, int index, string error, bool forwardDisambigPossible)
            {
                Descriptor = tableDescriptor;
                NextIndex = index;
                Error = error;
                IsTerminal = forwardDisambigPossible;
            }
        }

        /// <summary>
        /// One candidate dotted path. Index is the position of its last token and Text is the names
        /// up to that point joined with ".".
        /// </summary>
        public struct PathSegment
        {
            public int Index;
            public String Text;
        }

        /// <summary>
        /// Holds either a compiled subscript or an error message, never both.
        /// </summary>
        public struct IndexResolution
        {
            public IExpressionNode Subscript;
            public String Error;
        }

        /// <summary>
        /// Result is the last element reached along the member chain. Error is null on success.
        /// </summary>
        public struct PropertyResolution
        {
            public ReferenceTarget Result;
            public String Error;
        }

        /// <summary>
        /// A Value whose Item is null and whose Error is null means no element of that name exists,
        /// which callers treat as "try something else" rather than as a failure.
        /// </summary>
        private struct ElementResult
        {
            public ReferenceTarget Value;
            public String Error;
        }

        /// <summary>
        /// Reads tokens[index] as an element name of objectDefinition and, if the element is found,
        /// consumes the name and any bracket subscript that follows. If the name is not found, or
        /// objectDefinition is null, it returns an empty value and leaves index unchanged.
        /// </summary>
        private static ElementResult ResolveElement(ObjectDefinition objectDefinition, ResolveOptions options, Token2[] tokens, ref int index, bool requirePublic)
        {
            ReferenceTarget value = ReferenceTarget.Empty;

            if (objectDefinition != null)
            {
                if (tokens.Length <= index)
                    return new ElementResult { Error = ResourceStrings.ErrorInvalidSyntax() };
                    
                Token2 token = tokens[index];

                var name = token.Text;

                var element = objectDefinition.FindElement(name, null);

                if (element != null)
                {
                    // Property-chain hops pass requirePublic as true, so only public members can
                    // be reached through a dot. The leading element found by ResolveReference may
                    // be private.
                    if (requirePublic && !element.IsPublic())
                        return new ElementResult { Error = ResourceStrings.ErrorInvalidSyntax() };

                    value.Item = element;

                    var elementDefinition = element.definition as ObjectDefinition;

                    // Index now points past the element name, so the caller continues after it
                    // when no subscript follows.
                    index++;

                    if (index < tokens.Length)
                    {
                        token = tokens[index];

                        // Entry22 is the bracket kind, as the parentheses-versus-brackets message
                        // in ResolveTable shows. Only NestedCollection elements accept a
                        // subscript.
                        if (token.GetKind() == ArchiveEntryKind.Entry22)
                        {
                            if (elementDefinition is NestedCollection)
                            {
                                // The subscript is compiled against the containing definition, not
                                // the element's own definition, so names inside the brackets
                                // resolve in the outer scope.
                                IndexResolution subscript = ResolveIndex(objectDefinition, options, tokens, ref index);

                                if (subscript.Error != null)
                                    return new ElementResult { Error = subscript.Error };

                                value.IndexExpression = subscript.Subscript;
                            }
                            else
                            {
                                return new ElementResult { Error = "Trying to index into a non-agent instance" };
                            }
                        }
                    }
                }
            }

            return new ElementResult { Value = value };
        }

        /// <summary>
        /// Compiles the single bracketed subscript that starts at index. On success, index moves
        /// past the subscript. On any error, index is left untouched, which lets callers ignore a
        /// failed subscript and keep their position.
        /// </summary>
        public static IndexResolution ResolveIndex(ObjectDefinition objectDefinition, ResolveOptions options, Token2[] tokens, ref int index)
        {
            ExpressionParser.TokenSegment[] subscripts = ExpressionParser.SplitArguments(tokens, index, ArchiveEntryKind.Entry22);

            // A comma inside the brackets gives two segments, so "a[i, j]" is rejected here.
            // ResolveTable is the only place that accepts two subscripts.
            if (subscripts.Length != 1)
            {
                return new IndexResolution{Error = "You can only index in one dimension"};
            }

            System.String error = null;
            ExpressionParser.TokenSegment subscript = subscripts[0];
            // AllowDefinitionLookup and AllowParent both map onto the same compiler argument,
            // which ResolveTable passes as allowParent.
            IExpressionNode expression = ExpressionCompiler.CompileTokens(tokens, subscript.Start, subscript.End, objectDefinition, (options & ResolveOptions.AllowForeign) == ResolveOptions.AllowForeign, (options & ResolveOptions.AllowDefinitionLookup) == ResolveOptions.AllowDefinitionLookup || (options & ResolveOptions.AllowParent) == ResolveOptions.AllowParent, (options & ResolveOptions.AllowMy) == ResolveOptions.AllowMy, out error);

            if (expression == null)
            {
                return new IndexResolution{Error = error};
            }

            // Steps over the subscript's last token and the single closing token after it. For
            // example, with "[" at 1 and a subscript spanning tokens 2..2, index becomes 4.
            index = subscript.End + 2;

            return new IndexResolution{Subscript = expression};
        }

        /// <summary>
        /// Walks dotted members starting from an already-resolved element, one token per hop. Each
        /// element that is left behind is passed to addValue, and the last element reached is
        /// returned. For example, if A and B are export contexts and C is not, "A B C" (with index
        /// at B) adds A and then B, and returns C.
        /// </summary>
        public static PropertyResolution ResolvePropertyChain(ReferenceTarget value, Token2[] tokens, ResolveOptions options, Action<ReferenceTarget> addValue, ref int index)
        {
            ReferenceTarget current = ReferenceTarget.Empty;

            // Only export contexts have members to follow. Any other value, including an empty
            // one, is returned unchanged without reading a token.
            if (value.Item is IExportContext2)
                current = value;

            // An element that carries a subscript also ends the chain, even when it is an export
            // context.
            while (current.Item != null && !current.HasIndex())
            {
                var definition = (ObjectDefinition) current.Item.definition;
                // An export context cannot be the last token: reaching the end of the tokens here
                // is a syntax error, not a stop.
                if(tokens.Length <= index)
                    return new PropertyResolution { Error = ResourceStrings.ErrorInvalidSyntax() };
                var result = ResolveElement(definition, options, tokens, ref index, true);
                if (result.Error != null)
                    return new PropertyResolution { Error = result.Error };
                value = result.Value;
                if (value.Item != null)
                {
                    if(!value.Item.IsPublic())
                        return new PropertyResolution { Error = ResourceStrings.ErrorInvalidSyntax() };
                    // The hop recorded is the element being left, not the one just found, so the
                    // final element never appears among the hops.
                    addValue(current);
                    if (value.Item is IExportContext2)
                        current = value;
                    else
                        current = ReferenceTarget.Empty;
                }else
                {
                    // No member has the current token's name, so the chain stops at the previous
                    // element and the token is left for the caller.
                    value = current;
                    current = ReferenceTarget.Empty;
                }
            }

            return new PropertyResolution{Result = value};
        }

        /// <summary>
        /// The keyword comparison ignores case, so "foreign" and "FOREIGN" both count.
        /// </summary>
        public static bool IsSpecialName(String name) => StringExtensions.IsSameIgnoreCase(name, "Foreign") || StringExtensions.IsSameIgnoreCase(name, "Candidate") || StringExtensions.IsSameIgnoreCase(name, "Owner");

        /// <summary>
        /// Resolves the leading name at tokens[start], trying each meaning in turn. Scope rules
        /// come from options, and the resulting kind is stored on the returned ReferencePath. If
        /// nothing matches, the result has no definition and no error, unless the AllowMy fallback
        /// below applies.
        /// </summary>
        public static ObjectResolution ResolveReference(Token2[] tokens, int start, ObjectDefinition parentObjectDefinition, ResolveOptions options)
        {
            ReferencePath reference = default;
            int index = start;

            // An empty token array gives an empty reference and no error. Callers must ensure that
            // start is in range otherwise.
            if (tokens.Length == 0)
                return new ObjectResolution(reference, index, null);

            var name = tokens[index].Text;

            // "My" consumes only its own token. Any members after it are left for the caller to
            // resolve from NextIndex.
            if (StringExtensions.IsSameIgnoreCase(name, "My") && (options & ResolveOptions.AllowMy) == ResolveOptions.AllowMy)
            {
                reference.SetDefinition(parentObjectDefinition);
                reference.SetElementType(ElementType.Object);
                ++index;
            }
            else
            {
                // Outside AllowForeign, a special keyword is treated as an ordinary name and
                // passes through the lookups below.
                if ((options & ResolveOptions.AllowForeign) == ResolveOptions.AllowForeign && IsSpecialName(name))
                {
                    reference.SetKeyword(name);
                    ++index;
                    // A keyword needs a following name. In that case the error is returned with
                    // the keyword already recorded and index past it.
                    if (index >= tokens.Length)
                    {
                        return new ObjectResolution(reference, index, System.String.Format(ResourceStrings.ErrorUnableToResolveKeyword(), name));
                    }
                    name = tokens[index].Text;
                }

                // Parent-scope elements are looked up before tables, so an element hides a table
                // with the same name. Both lookups run only while reference.HasKeyword() is false.
                if (parentObjectDefinition != null && (options & ResolveOptions.AllowParent) == ResolveOptions.AllowParent && !reference.HasKeyword())
                {
                    reference.SetDefinition(parentObjectDefinition.GetTokenDefinitions().Find(name));
                }

                if (parentObjectDefinition != null && !reference.HasKeyword())
                {
                    // When FindTable returns a table, its instance factory replaces whatever
                    // definition the token-definition lookup set.
                    var elemDescDef = parentObjectDefinition.GetScheduleHelper().FindTable(name);
                    if (elemDescDef != null)
                        reference.SetDefinition(elemDescDef.GetModel().GetInstanceFactory());
                }

                // Any definition that is neither a token nor a table state keeps the default
                // element type but still consumes its name.
                if (reference.GetElementDefinition() != null)
                {
                    if (reference.GetElementDefinition() is TokenDefinition)
                    {
                        reference.SetElementType(ElementType.ActiveToken);
                    }
                    else if (reference.GetElementDefinition() is TableStateDefinition)
                    {
                        reference.SetElementType(ElementType.DataTable);
                    }

                    index++;

                    // A failed table subscript is ignored. Because ResolveIndex leaves index
                    // unchanged on error, the caller sees the tokens from the subscript onward as
                    // unconsumed.
                    if (reference.Kind() == ElementType.DataTable && index < tokens.Length)
                    {
                        IndexResolution x = ResolveIndex(parentObjectDefinition, options, tokens, ref index);
                        if (x.Subscript != null)
                            reference.SetTarget(new ReferenceTarget { IndexExpression = x.Subscript });
                    }
                }
                else
                {
                    if (parentObjectDefinition != null)
                    {
                        // Looking up a definition by name needs AllowDefinitionLookup unless
                        // reference.HasKeyword() already holds.
                        if ((options & ResolveOptions.AllowDefinitionLookup) == ResolveOptions.AllowDefinitionLookup || reference.HasKeyword())
                        {
                            // Resetting the target clears any element left over before the
                            // associated-object path sets its own target.
                            reference.SetDefinition(parentObjectDefinition.GetQueryHelper().GetDefinitionByName(name));
                            reference.SetTarget(ReferenceTarget.Empty);
                        }
                    }

                    // A named definition consumes its token, and the next token may name one of
                    // its elements, which may be private because requirePublic is false. Errors
                    // from that element lookup are discarded.
                    if (reference.GetElementDefinition() != null)
                    {
                        reference.SetElementType(ElementType.AssociatedObject);
                        ++index;
                        if (index < tokens.Length && reference.GetElementDefinition() is ObjectDefinition o)
                        {
                            var res = ResolveElement(o, options, tokens, ref index, false);
                            if (res.Value.Item != null)
                                reference.SetTarget(res.Value);
                        }
                    }
                    else if ((options & ResolveOptions.AllowMy) == ResolveOptions.AllowMy)
                    {
                        // With no definition found, the name is treated as a member of the parent
                        // object, as if "My" had been written. A null parent simply yields no
                        // element.
                        ElementResult res = ResolveElement(parentObjectDefinition, options, tokens, ref index, false);
                        if (res.Value.Item != null)
                        {
                            reference.SetTarget(res.Value);
                            reference.SetElementType(ElementType.MemberElement);
                        }
                    }

                    // Both the associated-object and member-element paths continue through the
                    // public property chain. The hop list is created only when the first hop is
                    // added, so GetHops() stays null for single-element references.
                    if (reference.GetTarget().Item != null)
                    {
                        PropertyResolution res = ResolvePropertyChain(reference.GetTarget(), tokens, options, value =>
                        {
                            if (reference.GetHops() == null)
                                reference.SetHops(new List<ReferenceTarget>());
                            reference.GetHops().Add(value);
                        }, ref index);
                        // A chain error is returned along with the partly built reference and the
                        // index reached so far.
                        if (res.Error != null)
                        {
                            return new ObjectResolution(reference, index, res.Error);
                        }
                        reference.SetTarget(res.Result);
                    }
                    else if (reference.GetElementDefinition() == null && (options & ResolveOptions.AllowMy) == ResolveOptions.AllowMy)
                    {
                        // When nothing resolved, the reference falls back to the parent object and
                        // index is reset to start, so no tokens count as consumed. Any keyword set
                        // earlier stays on the reference.
                        reference.SetDefinition(parentObjectDefinition);
                        reference.SetElementType(ElementType.Object);
                        index = start;
                    }
                }
            }

            return new ObjectResolution(reference, index, null);
        }

        /// <summary>
        /// Resolves a table or repeat-group reference inside the segment that starts at start. The
        /// segment must contain a property name or a bracketed subscript after the table name. The
        /// booleans play the roles of the ResolveOptions flags and are passed straight to the
        /// compiler for subscripts.
        /// </summary>
        public static TableResolution ResolveTable(Token2[] tokens, int start, ObjectDefinition parentObjectDefinition, bool allowParent, bool allowForeign, bool allowMy, bool foreignOnly)
        {
            TableCall call = new TableCall();

            int index = start;
            
            // The segment's End bounds the keyword check, and NameCount decides whether anything
            // follows the table name.
            var tableReferenceSubscriptEnd = ExpressionParser.GetSegment(tokens, start);

            var token = tokens[index];

            // Unlike ResolveReference, a special keyword here is accepted regardless of the allow
            // flags.
            if (IsSpecialName(token.Text))
            {
                call.HasKeyword = true;
                call.Keyword = token.Text;
                ++index;
                if (index > tableReferenceSubscriptEnd.End)
                {
                    return new TableResolution(call, index, "Must specify something after a foreign/candidate specifier", false);
                }
                token = tokens[index];
            }
            
            var name = token.Text;

            if (parentObjectDefinition != null)
            {
                // With foreignOnly, only the table and repeat group owned by the parent definition
                // are considered. Otherwise the first table in the name's bucket is used.
                var bucket = parentObjectDefinition.GetScheduleHelper().GetBucket(name);
                call.Table = foreignOnly ? bucket.GetOwnedTable(parentObjectDefinition) : bucket.GetFirst();
                call.RepeatGroup = parentObjectDefinition.GetRootPropertyGroup().FindPropertiesNamed(name).OfType<RepeatingPropertyDefinition>().Where(t => !foreignOnly || t.Group.Owner == parentObjectDefinition)
                    .FirstOrDefault();
            }

            // Both a table and a repeat group may be found. A keyword requires a table, so a
            // repeat group alone after "Foreign", "Candidate" or "Owner" is an error.
            if (call.Table == null && call.RepeatGroup == null || call.Table == null && call.HasKeyword)
            {
                return new TableResolution(call, index, $"Cannot find table or repeat group '{name}'", false);
            }

            ++index;

            // A bare table name with nothing after it is always rejected by the final else branch.
            if (tableReferenceSubscriptEnd.NameCount() > 1)
            {
                bool propertyExpected = true;
                
                var next = tokens[index];

                if (next.GetKind() == ArchiveEntryKind.Entry6)
                {
                    return new TableResolution(call, index, "Table indexing must be done using brackets [], not parentheses ()", true);
                }
                else if (next.GetKind() == ArchiveEntryKind.Entry22)
                {
                    var subscripts = ExpressionParser.SplitArguments(tokens, index, ArchiveEntryKind.Entry22);

                    if (subscripts.Length == 0 || subscripts.Length > 2)
                    {
                        return new TableResolution(call, index, "Can only give one or two subscripts for a table or repeat group row", true);
                    }

                    // This test always holds after the length check above, so the row subscript is
                    // always compiled.
                    if (subscripts.Length > 0)
                    {
                        var rowSubscript = subscripts[0];
                        if (rowSubscript.TokenCount() >= 1)
                        {
                            System.String rowError = null;
                            IExpressionNode row = ExpressionCompiler.CompileTokens(tokens, rowSubscript.Start, rowSubscript.End, parentObjectDefinition, allowForeign, allowParent, allowMy, out rowError);

                            if (row == null)
                            {
                                return new TableResolution(call, index, rowError, true);
                            }

                            call.Row = row;
                        }
                        else
                        {
                            return new TableResolution(call, index, "Bad row subscript", true);
                        }

                        // Skipping End + 2 passes the row subscript and the comma or closing token
                        // after it.
                        index = rowSubscript.End + 2;
                    }

                    // A column subscript selects a single cell, so no property is parsed after
                    // "table[r, c]", and Property stays null.
                    if (subscripts.Length > 1)
                    {
                        var columnSubscript = subscripts[1];
                        if (columnSubscript.TokenCount() >= 1)
                        {
                            System.String columnError = null;
                            IExpressionNode column = ExpressionCompiler.CompileTokens(tokens, columnSubscript.Start, columnSubscript.End, parentObjectDefinition, allowForeign, allowParent, allowMy, out columnError);

                            if (column == null)
                            {
                                return new TableResolution(call, index, columnError, true);
                            }

                            call.Column = column;
                        }
                        else
                        {
                            return new TableResolution(call, index, "Bad column subscript", true);
                        }

                        index = columnSubscript.End + 2;
                        propertyExpected = false;
                    }

                    // After a single row subscript a property name must follow. Reaching the end
                    // of the tokens here is an error.
                    if (propertyExpected)
                    {
                        if (index >= tokens.Length)
                        {
                            return new TableResolution(call, index, "No property given", true);
                        }

                        next = tokens[index];
                    }
                }

                // If the next token is not a name, no property is read and the call succeeds
                // without one.
                if (propertyExpected && next.GetKind() == ArchiveEntryKind.Entry1)
                {
                    PropertyDefinition property = null;

                    // When both a table and a repeat group were found, the table's model is
                    // searched and the repeat group is ignored.
                    if (call.Table != null)
                    {
                        property = call.Table.GetModel().FindProperty(next.Text);
                    }
                    else if (call.RepeatGroup != null)
                    {
                        property = call.RepeatGroup.Definitions.FindProperty(next.Text, FactoryFlag.Flag0);
                    }

                    index++;

                    if (property != null)
                    {
                        call.Property = property;
                        if (property.ElementReferenceValueIsIndexed)
                        {
                            int subscriptIndex = index;
                            // The booleans are turned back into flags so that ResolveIndex can
                            // pass them to the compiler. allowParent sets both parent-related
                            // flags, matching how ResolveIndex merges them.
                            ResolveOptions options = ResolveOptions.None;

                            if (allowParent)
                                options |= ResolveOptions.AllowParent | ResolveOptions.AllowDefinitionLookup;

                            if (allowForeign)
                                options |= ResolveOptions.AllowForeign;

                            if (allowMy)
                                options |= ResolveOptions.AllowMy;

                            // A property subscript is optional. A failed compile leaves index
                            // after the property name, so the subscript tokens remain unconsumed.
                            if (index < tokens.Length && tokens[index].GetKind() == ArchiveEntryKind.Entry22)
                            {
                                IndexResolution result = ResolveIndex(parentObjectDefinition, options, tokens, ref subscriptIndex);

                                if (result.Subscript != null)
                                {
                                    call.PropertyIndex = result.Subscript;
                                    index = subscriptIndex;
                                }
                            }
                        }
                    }
                    else
                    {
                        return new TableResolution(call, index, $"Cannot find table or repeat group property '{next.Text}'", false);
                    }
                }
            }
            else
            {
                return new TableResolution(call, index, "No table or repeat group property given", true);
            }

            return new TableResolution(call, index, null, false);
        }
        
        /// <summary>
        /// Yields every dotted prefix of the name tokens from start to end, longest first. For
        /// example, for name tokens a, b, c at 0..2 with end 2, it yields (2, "a.b.c"), (1, "a.b")
        /// and (0, "a").
        /// </summary>
        public static IEnumerable<PathSegment> ResolvePathSegments(Token2[] tokens, int start, int end)
        {
            // Counting stops at the first token that is not a name or once end is passed. This
            // count is computed now, while the segments below are built lazily on enumeration.
            int count = CollectionHelper.StartingAt(tokens, start).TakeWhile((token, position) => token.GetKind() == ArchiveEntryKind.Entry1 && position < end - start + 1).Count();
            return Enumerable.Range(start, count).Reverse()
                .Select(last => new PathSegment
                {
                    Index = last, Text = string.Join(".", CollectionHelper.StartingAt(tokens, start).Take(last - start + 1).Select(t => t.Text))
                });
        }
    }
}
