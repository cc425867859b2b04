/*
 * Compiles expression text, or a slice of already parsed tokens, into a postfix instruction array
 * and then evaluates that array. The Compile overloads all go through CompileCached, which stores
 * both compiled nodes and error texts in the definition's compilation cache. A cache miss goes
 * through CompileWithParse to CompileTokensWithScope. There an InstructionCompiler walks the
 * tokens once, orders operators by a priority whose tens digit it reads as the bracket nesting
 * depth, and resolves each name against a moving Operand scope through an ordered chain of
 * TryResolve methods. The result is a CompiledExpression, which runs the instructions on a rented
 * value stack, answers reference queries, precomputes constant values and rebuilds infix text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Expressions2 {
    /// <summary>
    /// Static entry point. The public Compile overloads differ only in whether they fill
    /// classReferences or additionalClassReference, and all of them share one cache per definition.
    /// </summary>
    internal class ExpressionCompiler {
        /// <summary>
        /// Compiles with no extra reference source. On success error is null. A null return with a
        /// null error comes only from a null or empty token list (see CompileTokensWithScope), so
        /// callers should not take a null node alone as failure.
        /// </summary>
        public static IExpressionNode Compile(string expression, Storage.ObjectDefinition definition, bool allowForeignReferences, bool allowTokenReferences, bool allowLocalReferences, out string error) {
            return CompileCached(expression, definition, null, null, allowForeignReferences, allowTokenReferences, allowLocalReferences, out error);
        }

        /// <summary>
        /// Only the owner's definition is taken from the property instance, and only when it is a
        /// Storage.ObjectDefinition; otherwise null is passed and this call behaves like the first
        /// overload. A null propertyInstance or a null Owner is absorbed by the null-conditional
        /// chain.
        /// </summary>
        public static IExpressionNode Compile(string expression, Storage.ObjectDefinition definition, Properties2.PropertyInstance propertyInstance, bool allowForeignReferences, bool allowTokenReferences, bool allowLocalReferences, out string error) {
            return CompileCached(expression, definition, null, propertyInstance?.Owner?.definition as Storage.ObjectDefinition, allowForeignReferences, allowTokenReferences, allowLocalReferences, out error);
        }

        /// <summary>
        /// The additional definition is placed ahead of the normal definition lookup during name
        /// resolution (see ResolveIdentifierInScope), so a name from that definition is found even
        /// when the regular lookup does not know it.
        /// </summary>
        public static IExpressionNode Compile(string expression, Storage.ObjectDefinition definition, Storage.ObjectDefinition additionalClassReference, bool allowForeignReferences, bool allowTokenReferences, bool allowLocalReferences, out string error) {
            return CompileCached(expression, definition, null, additionalClassReference, allowForeignReferences, allowTokenReferences, allowLocalReferences, out error);
        }

        /// <summary>
        /// classReferences is passed on as the lookup used to find definitions by name, in place of
        /// the root definition's query helper. It is also part of the cache key, so compiles with
        /// different resolvers never share a cached result.
        /// </summary>
        public static IExpressionNode Compile(string expression, Storage.ObjectDefinition definition, Properties2.ReferenceResolver classReferences, bool allowForeignReferences, bool allowTokenReferences, bool allowLocalReferences, out string error) {
            return CompileCached(expression, definition, classReferences, null, allowForeignReferences, allowTokenReferences, allowLocalReferences, out error);
        }

        /// <summary>
        /// Caches results per definition. Because the cache is taken from the definition, the key
        /// leaves the definition out and holds the text, both reference sources and the three allow
        /// flags. With a null definition there is no cache, and every call compiles afresh through
        /// CompileWithParse.
        /// </summary>
        private static IExpressionNode CompileCached(string expression, Storage.ObjectDefinition definition, Properties2.ReferenceResolver classReferences, Storage.ObjectDefinition additionalClassReference, bool allowForeignReferences, bool allowTokenReferences, bool allowLocalReferences, out string error) {
            PeriodicStatistics.ComparisonWarningTable cache = definition?.GetCompilationCache();
            // The empty key is never stored: SetValue is reached through cache?., and the cache is
            // null exactly when the key is left empty.
            PeriodicStatistics.ComparisonWarningTable.ComparisonKey key = PeriodicStatistics.ComparisonWarningTable.ComparisonKey.Empty;
            IExpressionNode compiled;
            if (cache != null) {
                key = new PeriodicStatistics.ComparisonWarningTable.ComparisonKey(expression, classReferences, additionalClassReference, allowForeignReferences, allowTokenReferences, allowLocalReferences);
                PeriodicStatistics.ComparisonWarningTable.ComparisonValue cached = cache.GetValue(key);
                if (!cached.IsEmpty()) {
                    // A cached entry with text is an earlier failure. The same error is returned
                    // with a null node without recompiling, and the node part is read only for
                    // entries without text.
                    if (cached.GetText() != null) {
                        error = cached.GetText();
                        return null;
                    } else {
                        error = null;
                        return cached.GetValue();
                    }
                }
            }
            compiled = CompileWithParse(expression, definition, classReferences, additionalClassReference, allowForeignReferences, allowTokenReferences, allowLocalReferences, out error);
            // Both outcomes are stored, including failures, so an invalid expression is not parsed
            // and resolved again each time it is requested with the same key.
            cache?.SetValue(key, new PeriodicStatistics.ComparisonWarningTable.ComparisonValue(compiled, error));
            return compiled;
        }

        /// <summary>
        /// Parses the whole text and compiles the full token range. A parse error is returned as it
        /// is and skips compilation entirely.
        /// </summary>
        internal static IExpressionNode CompileWithParse(string expression, Storage.ObjectDefinition definition, Properties2.ReferenceResolver classReferences, Storage.ObjectDefinition additionalClassReference, bool allowForeignReferences, bool allowTokenReferences, bool allowLocalReferences, out string error) {
            // A null buffer lets the parser allocate its own token list.
            // ToStringWithHighlightedInstructions passes a reused per-thread list instead.
            global::Xml.ExpressionParser.ParseResult parsed = global::Xml.ExpressionParser.Parse(expression, (List<global::Schedules.Token2>)null);
            if (parsed.GetError() != null) {
                error = parsed.GetError();
                return null;
            } else {
                global::Schedules.Token2[] tokens = parsed.GetTokens();

                // Passing tokens.Length - 1 makes the range inclusive. An empty token array gives
                // last = -1, and CompileTokensWithScope rejects it through its Length == 0 test
                // before any indexing.
                return CompileTokensWithScope(tokens, 0, tokens.Length - 1, definition, classReferences, additionalClassReference, allowForeignReferences, allowTokenReferences, allowLocalReferences, out error);
            }
        }

        /// <summary>
        /// Compiles a sub-range of parsed tokens with neither an explicit lookup nor an additional
        /// definition. first and last are inclusive indexes into tokens.
        /// </summary>
        public static IExpressionNode CompileTokens(global::Schedules.Token2[] tokens, int first, int last, Storage.ObjectDefinition definition, bool allowForeignReferences, bool allowTokenReferences, bool allowLocalReferences, out string error) {
            return CompileTokensWithScope(tokens, first, last, definition, null, null, allowForeignReferences, allowTokenReferences, allowLocalReferences, out error);
        }

        /// <summary>
        /// Builds a new InstructionCompiler on every call, so nested argument compiles from
        /// CompileArguments never share operator or output lists with the compile that started
        /// them. A null or empty token array returns null with a null error. On success, the
        /// CompileResult's InstructionCount, which TranslateTokens fills with the maximum stack
        /// depth, becomes the evaluation stack size.
        /// </summary>
        public static IExpressionNode CompileTokensWithScope(global::Schedules.Token2[] tokens, int first, int last, Storage.ObjectDefinition definition, global::Constraints.IDefinitionLookup lookup, Storage.ObjectDefinition additionalDefinition, bool allowForeignReferences, bool allowTokenReferences, bool allowLocalReferences, out string error) {
            error = null;
            if (tokens == null || tokens.Length == 0) {
                return null;
            }
            // Context is null when definition is null. The static lookups further down, such as
            // GetDefinition and GetAllDefinitions, receive this value as it stands.
            global::Constraints.ServiceContainer context = definition?.Context;
            InstructionCompiler compiler = new InstructionCompiler(allowForeignReferences, allowTokenReferences, allowLocalReferences, additionalDefinition, context);
            InstructionCompiler.CompileResult result = compiler.TranslateTokens(tokens, first, last, definition, lookup);
            if (result.ErrorMessage == null) {
                // tokens, first and last are kept so the expression can later compare its display
                // text against its own source range.
                return new CompiledExpression(result.Instructions, result.InstructionCount, tokens, first, last);
            }
            error = result.ErrorMessage;
            return null;
        }

        /// <summary>
        /// A shunting-yard style translator. output collects instructions in postfix order and
        /// operators holds pending non-operand instructions. stackDepth tracks the net number of
        /// values the output leaves on the evaluation stack, and maxStackDepth tracks its peak.
        /// TranslateTokens resets all four before use, so an instance can be used for one
        /// translation after another but never for two at once.
        /// </summary>
        private class InstructionCompiler {
            private readonly bool allowForeignReferences;
            private readonly bool allowTokenReferences;
            private readonly bool allowLocalReferences;
            private readonly global::Constraints.ServiceContainer context;
            private readonly Storage.ObjectDefinition additionalDefinition;
            /// <summary>
            /// Running sum of ResultCount over everything written to output. A valid expression
            /// ends at exactly 1.
            /// </summary>
            private int stackDepth;
            /// <summary>
            /// Raised only in Emit when operands are written. Operators moved by PopOperators and
            /// by the final drain change stackDepth without updating this peak.
            /// </summary>
            private int maxStackDepth;
            /// <summary>
            /// The initial capacity of 128 only saves early regrowth; there is no limit on the
            /// number of instructions.
            /// </summary>
            private List<ModelHelpers.Operation> output = new List<ModelHelpers.Operation>(128);
            /// <summary>
            /// Pending operator stack, with its top at the end of the list. Entries leave it only
            /// through PopOperators or the final drain in TranslateTokens.
            /// </summary>
            private List<ModelHelpers.Operation> operators = new List<ModelHelpers.Operation>(128);

            public InstructionCompiler(bool allowForeign, bool allowTokens, bool allowLocal, Storage.ObjectDefinition additional, global::Constraints.ServiceContainer serviceContext) {
                allowForeignReferences = allowForeign;
                allowTokenReferences = allowTokens;
                allowLocalReferences = allowLocal;
                additionalDefinition = additional;
                context = serviceContext;
            }

            /// <summary>
            /// Walks tokens first..last once. Each token kind either emits an operand, sends an
            /// operator through Emit, or changes the nesting depth. The depth (parenDepth +
            /// bracketDepth) is passed to every instruction it creates. hasOperand records whether
            /// the last thing seen completes a value. It decides whether Entry9 subtracts or
            /// negates, whether Entry8 is kept, and whether a following name starts again at the
            /// root scope or continues the previous operand's scope.
            /// </summary>
            public CompileResult TranslateTokens(global::Schedules.Token2[] tokens, int first, int last, Storage.ObjectDefinition definition, global::Constraints.IDefinitionLookup lookup) {
                int parenDepth = 0, bracketDepth = 0;
                bool hasOperand = false;

                // rootScope is where any name that starts a new operand is resolved. scope moves
                // as names, groups and member chains are resolved.
                Operand rootScope = Operand.FromSource(definition);

                Operand scope = rootScope;
                operators.Clear();
                output.Clear();
                stackDepth = 0;
                maxStackDepth = 0;

                // Each opening group pushes the current scope here and the matching close pops it.
                // After Table[...], for example, the following member name resolves in the scope
                // TryResolveTable set for the row, not in whatever scope the index expression
                // ended on.
                var scopes = new Stack<Operand>();

                // A null token array or an empty range (for example first = 5, last = 4) compiles
                // to the constant 0 instead of failing. The stackDepth check below still applies
                // to that single literal.
                if (tokens == null || last < first) {
                    Emit(new ValueProviders.NumberLiteral(0.0, null, parenDepth + bracketDepth));
                } else {
                    // Index of the most recent token after which hasOperand was true. The
                    // repeated-Entry9 rule compares it with i - 2 to tell a unary Entry9 that
                    // follows a value from one that follows another operator.
                    int lastOperandIndex = -1;

                    for (int i = first; i <= last; i++) {
                        global::Schedules.Token2 token = tokens[i];
                        // At the first token of the range previousKind stays Entry0, so that token
                        // can never satisfy the Entry5 retry or the repeated-Entry9 test.
                        global::Xml.ArchiveEntryKind previousKind = global::Xml.ArchiveEntryKind.Entry0;
                        if (i > first) {
                            previousKind = tokens[i - 1].GetKind();
                        }
                        global::Xml.ArchiveEntryKind kind = token.GetKind();
                        switch (kind) {
                            // Number literals keep the source text next to the parsed number, so
                            // the rebuilt display text can reproduce what was written.
                            case global::Xml.ArchiveEntryKind.Entry2:
                                Emit(new ValueProviders.NumberLiteral(token.GetNumber(), token.Text, parenDepth + bracketDepth));
                                hasOperand = true;
                                break;
                            // Identifier. When no operand precedes it, the name starts again from
                            // rootScope; otherwise it continues in the scope left by the previous
                            // name, group or bracket. ResolveIdentifier emits whatever the name
                            // compiles to and reports the first unconsumed token index, which can
                            // lie several tokens further on for dotted names.
                            case global::Xml.ArchiveEntryKind.Entry1:
                                if (!hasOperand) {
                                    scope = rootScope;
                                }

                                ResolveResult resolved = ResolveIdentifier(scope, definition, lookup, tokens, i, parenDepth + bracketDepth, !hasOperand, allowForeignReferences, allowTokenReferences, allowLocalReferences);
                                // Second attempt for archived definitions. A name that directly
                                // follows an Entry5 token and fails in that token's scope is
                                // retried from rootScope. The ParentObjectReference already
                                // emitted for Entry5 stays in output.
                                if (resolved.ErrorText != null && previousKind == global::Xml.ArchiveEntryKind.Entry5 && definition.IsArchived()) {
                                    resolved = ResolveIdentifier(rootScope, definition, lookup, tokens, i, parenDepth + bracketDepth, !hasOperand, allowForeignReferences, allowTokenReferences, allowLocalReferences);
                                }
                                if (resolved.ErrorText != null) {
                                    return new CompileResult(resolved.ErrorText);
                                }
                                scope = resolved.NextScope;
                                // NextIndex is the first unconsumed token, and subtracting one
                                // offsets the loop's i++. Example: an identifier at 3 whose
                                // resolution consumes tokens 3 to 5 returns 6, the loop sets i to
                                // 5, and the next iteration handles token 6.
                                i = resolved.NextIndex - 1;
                                hasOperand = true;
                                break;
                            case global::Xml.ArchiveEntryKind.Entry3:
                                Emit(new ValueProviders.StringLiteral(token.Text, parenDepth + bracketDepth));
                                hasOperand = true;
                                break;
                            case global::Xml.ArchiveEntryKind.Entry4:
                                Emit(new ValueProviders.NothingLiteral(token.Text, parenDepth + bracketDepth));
                                hasOperand = true;
                                break;
                            case global::Xml.ArchiveEntryKind.Entry5:
                                // Emits a ParentObjectReference and moves the scope to the
                                // context's base object definition, so a following name resolves
                                // as a member of it. This path reads definition.Context directly,
                                // so it needs a non-null definition.
                                Emit(new ValueProviders.ParentObjectReference(token.Text, definition.Context, parenDepth + bracketDepth));

                                scope = Operand.FromSource(Storage.ObjectDefinition.GetDefinition(definition.Context));
                                hasOperand = true;
                                break;
                            // Opening group. It raises parenDepth, so every instruction emitted
                            // inside carries a higher depth. It starts a fresh operand and saves
                            // the scope for the matching close.
                            case global::Xml.ArchiveEntryKind.Entry6:
                                parenDepth++;
                                hasOperand = false;
                                scopes.Push(scope);
                                break;
                            // Closing group. First it credits one argument to the innermost
                            // parameter-counted operator whose tens digit equals the enclosing
                            // depth (depth - 1). Example: at depth 3, an operator with
                            // ArgumentCount 29 gives 29 / 10 = 2 = 3 - 1 and is counted. Only the
                            // first such operator is examined. It passes once its count reaches
                            // the required number; otherwise the close fails with that operator's
                            // too-few-parameters message, or the generic one when it provides
                            // none.
                            case global::Xml.ArchiveEntryKind.Entry7:
                                for (int k = operators.Count - 1; k >= 0; k--) {
                                    if (operators[k] is ModelHelpers.IParameterCountable countable && operators[k].ArgumentCount / 10 == parenDepth + bracketDepth - 1) {
                                        string countError = countable.IncrementParameterCount();
                                        if (countError != null) {
                                            return new CompileResult(countError);
                                        }
                                        if (countable.ParameterCount >= countable.NumberRequiredParameters) {
                                            break;
                                        }
                                        return new CompileResult((countable as ModelHelpers.IParameterMessageSource)?.TooFewParametersMessage ?? global::Localization.ResourceStrings.ErrorInvalidNumberOfParameters());
                                    }
                                }
                                // Then every pending operator at this depth or deeper
                                // (ArgumentCount >= 10 * depth) moves to output. For example, at
                                // depth 2 the threshold is 20, so 25 and 21 move and 12 stops the
                                // loop. The depth is lowered only afterwards, so the pop still
                                // uses the inner level.
                                string closeParenError = PopOperators(10 * (parenDepth + bracketDepth));
                                if (closeParenError != null) {
                                    return new CompileResult(closeParenError);
                                }
                                parenDepth--;
                                // The closed group counts as a complete value, and the scope saved
                                // at its opening is restored for whatever follows.
                                hasOperand = true;
                                scope = scopes.Pop();
                                break;
                            // Opening index bracket. It is handled like Entry6 but counted in
                            // bracketDepth. The two counters add up to one nesting level, so a
                            // bracket inside parentheses sits one level deeper than either alone.
                            case global::Xml.ArchiveEntryKind.Entry22:
                                bracketDepth++;
                                hasOperand = false;
                                scopes.Push(scope);
                                break;
                            // Closing index bracket. It does the same argument crediting, popping
                            // and scope restore as Entry7, lowering bracketDepth instead of
                            // parenDepth.
                            case global::Xml.ArchiveEntryKind.Entry23:
                                for (int k = operators.Count - 1; k >= 0; k--) {
                                    if (operators[k] is ModelHelpers.IParameterCountable countable && operators[k].ArgumentCount / 10 == parenDepth + bracketDepth - 1) {
                                        string countError = countable.IncrementParameterCount();
                                        if (countError != null) {
                                            return new CompileResult(countError);
                                        }
                                        if (countable.ParameterCount >= countable.NumberRequiredParameters) {
                                            break;
                                        }
                                        return new CompileResult((countable as ModelHelpers.IParameterMessageSource)?.TooFewParametersMessage ?? global::Localization.ResourceStrings.ErrorInvalidNumberOfParameters());
                                    }
                                }
                                string closeBracketError = PopOperators(10 * (parenDepth + bracketDepth));
                                if (closeBracketError != null) {
                                    return new CompileResult(closeBracketError);
                                }
                                bracketDepth--;
                                hasOperand = true;
                                scope = scopes.Pop();
                                break;
                            // Entry8 becomes an AddInstruction only after a value. A leading or
                            // repeated Entry8 is dropped without effect, so Entry8 followed by 5
                            // compiles exactly like 5.
                            case global::Xml.ArchiveEntryKind.Entry8:
                                if (hasOperand) {
                                    Emit(new Expressions.AddInstruction(parenDepth + bracketDepth));
                                    hasOperand = false;
                                }
                                break;
                            // After a value Entry9 subtracts. Otherwise it negates, unless it
                            // repeats an Entry9 that was itself unary. Trace a - - b with a at 0:
                            // token 1 follows a value and subtracts; token 2 follows Entry9 with
                            // lastOperandIndex 0 = 2 - 2 and negates. Trace - - b: token 0 negates
                            // because nothing precedes it; token 1 follows Entry9 with
                            // lastOperandIndex -1 and fails with invalid syntax. Negation leaves
                            // hasOperand unchanged.
                            case global::Xml.ArchiveEntryKind.Entry9:
                                if (hasOperand) {
                                    Emit(new Expressions.SubtractInstruction(parenDepth + bracketDepth));
                                    hasOperand = false;
                                } else if (previousKind != global::Xml.ArchiveEntryKind.Entry9 || previousKind == global::Xml.ArchiveEntryKind.Entry9 && lastOperandIndex >= 0 && lastOperandIndex == i - 2) {
                                    Emit(new Expressions.NegateInstruction(parenDepth + bracketDepth));
                                } else {
                                    return new CompileResult(global::Localization.ResourceStrings.ErrorInvalidSyntax());
                                }
                                break;
                            // Multiply, divide and power go to Emit without looking at hasOperand,
                            // unlike Entry8 and Entry9. Their binding strength relative to other
                            // operators comes from the priority each instruction carries.
                            case global::Xml.ArchiveEntryKind.Entry10:
                                Emit(new Expressions.MultiplyInstruction(parenDepth + bracketDepth));
                                hasOperand = false;
                                break;
                            case global::Xml.ArchiveEntryKind.Entry11:
                                Emit(new Expressions.DivideInstruction(parenDepth + bracketDepth));
                                hasOperand = false;
                                break;
                            case global::Xml.ArchiveEntryKind.Entry24:
                                Emit(new Expressions.PowerInstruction(parenDepth + bracketDepth));
                                hasOperand = false;
                                break;
                            // A comma first flushes the operators of the current depth
                            // (ArgumentCount >= depth * 10), so the argument just finished is
                            // complete in output. It then credits one argument to the nearest
                            // parameter-counted operator on the stack, at any depth. The
                            // operator's own increment can fail with its error. With no such
                            // operator at all, the comma fails with an invalid-comma error.
                            case global::Xml.ArchiveEntryKind.Entry12:
                                string commaError = PopOperators((parenDepth + bracketDepth) * 10);
                                if (commaError != null) {
                                    return new CompileResult(commaError);
                                }
                                bool counted = false;
                                for (int k = operators.Count - 1; k >= 0; k--) {
                                    if (operators[k] is ModelHelpers.IParameterCountable countable) {
                                        string countError = countable.IncrementParameterCount();
                                        if (countError != null) {
                                            return new CompileResult(countError);
                                        }

                                        counted = true;
                                        break;
                                    }
                                }
                                hasOperand = false;
                                if (!counted) {
                                    return new CompileResult(global::Localization.ResourceStrings.ErrorInvalidComma());
                                }
                                break;
                            // Comparison, Not and NotEqual instructions all take the ordinary
                            // operator path through Emit. Which one binds tighter is decided by
                            // the priority stored in each instruction, not by this switch.
                            case global::Xml.ArchiveEntryKind.Entry13:
                                Emit(new Expressions.EqualInstruction(parenDepth + bracketDepth));
                                hasOperand = false;
                                break;
                            case global::Xml.ArchiveEntryKind.Entry14:
                                Emit(new Expressions.LessThanInstruction(parenDepth + bracketDepth));
                                hasOperand = false;
                                break;
                            case global::Xml.ArchiveEntryKind.Entry15:
                                Emit(new Expressions.LessOrEqualInstruction(parenDepth + bracketDepth));
                                hasOperand = false;
                                break;
                            case global::Xml.ArchiveEntryKind.Entry16:
                                Emit(new Expressions.GreaterThanInstruction(parenDepth + bracketDepth));
                                hasOperand = false;
                                break;
                            case global::Xml.ArchiveEntryKind.Entry17:
                                Emit(new Expressions.GreaterOrEqualInstruction(parenDepth + bracketDepth));
                                hasOperand = false;
                                break;
                            case global::Xml.ArchiveEntryKind.Entry18:
                                Emit(new Expressions.NotInstruction(parenDepth + bracketDepth));
                                hasOperand = false;
                                break;
                            case global::Xml.ArchiveEntryKind.Entry19:
                                Emit(new Expressions.NotEqualInstruction(parenDepth + bracketDepth));
                                hasOperand = false;
                                break;
                            // Or and And each add two instructions. The operator itself goes
                            // through Emit, while a short-circuit companion is appended directly
                            // to output, records output.Count as its own position, and is linked
                            // back to the operator. Bypassing Emit puts it after the left operand
                            // and after any operators Emit just popped, ahead of everything the
                            // right operand emits, and it leaves stackDepth unchanged.
                            case global::Xml.ArchiveEntryKind.Entry20:
                                Expressions.OrInstruction orInstruction = new Expressions.OrInstruction(parenDepth + bracketDepth);
                                Emit(orInstruction);
                                var orShortCircuit = new Expressions.OrShortCircuitInstruction(parenDepth + bracketDepth, output.Count);
                                output.Add(orShortCircuit);
                                orInstruction.SetShortCircuit(orShortCircuit);
                                hasOperand = false;
                                break;
                            // Same layout as Entry20, using the And instruction and its
                            // short-circuit companion.
                            case global::Xml.ArchiveEntryKind.Entry21:
                                Expressions.AndInstruction andInstruction = new Expressions.AndInstruction(parenDepth + bracketDepth);
                                Emit(andInstruction);
                                var andShortCircuit = new Expressions.AndShortCircuitInstruction(parenDepth + bracketDepth, output.Count);
                                output.Add(andShortCircuit);
                                andInstruction.SetShortCircuit(andShortCircuit);
                                hasOperand = false;
                                break;
                        }
                        // Updated after every token, including names that spanned several tokens,
                        // where i already points at the last token consumed.
                        if (hasOperand) {
                            lastOperandIndex = i;
                        }
                    }
                    // End of input: the remaining operators are drained from top to bottom in one
                    // pass. Unlike PopOperators, this drain applies no priority threshold and no
                    // too-few-parameters check.
                    for (int k = operators.Count - 1; k >= 0; k--) {
                        ModelHelpers.Operation pending = operators[k];
                        operators.RemoveAt(k);
                        pending.NotifyAddedToInstructionStackAt(output.Count);
                        output.Add(pending);
                        stackDepth += pending.ResultCount;
                    }
                }
                // A well-formed expression leaves exactly one value. Each instruction in output
                // has added its ResultCount, so surplus operands and missing ones both end up here
                // as invalid syntax.
                if (stackDepth != 1) {
                    return new CompileResult(global::Localization.ResourceStrings.ErrorInvalidSyntax());
                }
                // The list is copied into an exact-size array, so the compiler's working list is
                // never handed to the compiled expression.
                ModelHelpers.Operation[] instructions = new ModelHelpers.Operation[output.Count];
                output.CopyTo(instructions);
                // The count slot of CompileResult receives maxStackDepth, not the number of
                // instructions.
                return new CompileResult(maxStackDepth, instructions);
            }

            /// <summary>
            /// Resolves the name at tokens[index] in the given scope and, for object definitions,
            /// in each ParentFacility up the chain, returning the first success. Failures are
            /// ranked by ErrorPriority, and a later error replaces the kept one only when its
            /// priority is strictly higher. This lets the priority-1 errors from
            /// TryResolveElementFunction and TryResolveState beat generic unresolved-name messages.
            /// Only after every scope fails are a cast and the WorkSchedule alias tried.
            /// </summary>
            private ResolveResult ResolveIdentifier(Operand scope, Storage.ObjectDefinition rootDefinition, global::Constraints.IDefinitionLookup lookup, global::Schedules.Token2[] tokens, int index, int depth, bool isFirst, bool allowForeign, bool allowTokens, bool allowLocal) {
                Hosting.ElementDefinition source = scope.AsSource();
                ResolveResult result;
                // A scope with no definition (e.g. after a function's value) has nothing to
                // resolve the name in.
                result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorNoElementReferenceToResolveIdentifier(), tokens[index].Text));
                string bestError = null;
                int bestPriority = 0;

                // The chain starts at source and moves to ParentFacility only while the current
                // entry is a Storage.ObjectDefinition, so an element-definition scope is tried
                // just once. For object definitions, each ancestor gets a scope rebound to it
                // through Operand.WithSource. If the chain yields nothing, bestError stays null
                // and the preset error above is returned unchanged.
                foreach (Hosting.ElementDefinition definition in ComponentExtensions.CollectionHelper.EnumerateChain<Hosting.ElementDefinition>(source, current => (current as Storage.ObjectDefinition)?.ParentFacility, current => current != null)) {
                    Operand candidateScope = scope;
                    if (source is Storage.ObjectDefinition) {
                        candidateScope = Operand.WithSource(scope, definition);
                    }

                    result = ResolveIdentifierInScope(candidateScope, rootDefinition, lookup, tokens, index, depth, isFirst, allowForeign, allowTokens, allowLocal);
                    if (result.ErrorText == null) {
                        return result;
                    }
                    // On equal priority the earlier error is kept, so the message from the nearest
                    // scope in the chain wins.
                    if (bestError == null || result.ErrorPriority > bestPriority) {
                        bestError = result.ErrorText;
                        bestPriority = result.ErrorPriority;
                    }
                }

                if (bestError != null) {
                    // Cast fallback. The same name may be an object definition, element definition
                    // or token definition to which the current value is narrowed.
                    ResolveResult castResult = ResolveCast(scope, rootDefinition, lookup, tokens, index, depth, isFirst, allowForeign, allowTokens, allowLocal);
                    if (castResult.ErrorText == null) {
                        return castResult;
                    }
                    // On an object-definition scope, WorkSchedule resolves as the
                    // InitialWorkSchedule property of the context's base object definition.
                    // isFirst serves as the emitRunSpace flag, and a default Operand is passed as
                    // scope.
                    if (scope.AsSource() is Storage.ObjectDefinition && ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(tokens[index].Text, "WorkSchedule")) {
                        global::Xml.ExpressionParser.TokenSegment segment = global::Xml.ExpressionParser.GetSegment(tokens, index);
                        if (TryResolveProperty(Storage.ObjectDefinition.GetDefinition(context).GetRootPropertyGroup(), (Bindings.ObjectDefinition)Storage.ObjectDefinition.GetDefinition(context), segment.Start, segment, tokens, isFirst, rootDefinition, default(Operand), depth, allowForeign, allowTokens, allowLocal, out result, "InitialWorkSchedule")) {
                            return result;
                        }
                    }
                    // When every fallback fails, the best-ranked member error is reported, not the
                    // cast error.
                    result = new ResolveResult(bestError);
                }
                return result;
            }

            /// <summary>
            /// Tries resolvers in a fixed order and returns the first that claims the name. That
            /// order settles names that fit several kinds; for example, a table and a property with
            /// the same name resolve as the table. Resolvers that claim a name with an error text
            /// also end the search in this scope, so a recognised form with a bad detail does not
            /// fall through to others. isFirst marks a name that starts an operand.
            /// </summary>
            private ResolveResult ResolveIdentifierInScope(Operand scope, Storage.ObjectDefinition rootDefinition, global::Constraints.IDefinitionLookup lookup, global::Schedules.Token2[] tokens, int index, int depth, bool isFirst, bool allowForeign, bool allowTokens, bool allowLocal) {
                Hosting.ElementDefinition source = scope.AsSource();
                Storage.ObjectDefinition scopeDefinition = source as Storage.ObjectDefinition;
                // Without an explicit lookup, the root definition's query helper is used, which
                // needs a non-null rootDefinition.
                if (lookup == null) {
                    lookup = rootDefinition.GetQueryHelper();
                }
                // The additional definition gets its own single-entry lookup and is placed first
                // in the composite, ahead of the regular lookup. The composite is rebuilt on every
                // call, including each scope in ResolveIdentifier's chain.
                if (additionalDefinition != null) {
                    lookup = new Properties2.CompositeDefinitionLookup(new global::Constraints.IDefinitionLookup[]
                        {new Properties2.SingleDefinitionLookup(additionalDefinition), lookup});
                }
                // Resolution works from the first token of the name segment that contains index,
                // not from index itself. name is that first token's text.
                global::Xml.ExpressionParser.TokenSegment segment = global::Xml.ExpressionParser.GetSegment(tokens, index);
                int start = segment.Start;
                string name = tokens[start].Text;
                ResolveResult result;
                result = default(ResolveResult);
                // Forms allowed only at the start of an operand, tried in this order: list item
                // paths, namespaced functions, input parameters (only with local references), My,
                // prefixed object references, prefixed token or element references, the prefixed
                // Is form, then plain token definitions.
                if (isFirst) {
                    if (TryResolveListItem(segment, tokens, scopeDefinition, lookup, depth, out result)) {
                        return result;
                    }
                    if (TryResolveNamespacedFunction(segment, tokens, depth, scopeDefinition, rootDefinition, allowForeign, allowTokens, allowLocal, out result)) {
                        return result;
                    }
                    if (allowLocalReferences && TryResolveInputParameter(name, start, scopeDefinition, depth, out result)) {
                        return result;
                    }
                    if (TryResolveMy(name, start, rootDefinition, depth, out result)) {
                        return result;
                    }
                    if (TryResolveForeignObject(name, start, segment, tokens, lookup, depth, out result)) {
                        return result;
                    }
                    if (TryResolveForeignToken(name, start, segment, tokens, scopeDefinition, depth, out result)) {
                        return result;
                    }
                    if (TryResolveForeignIs(name, start, segment, tokens, lookup, depth, out result)) {
                        return result;
                    }
                    if (TryResolveTokenDefinition(name, start, scopeDefinition, depth, out result)) {
                        return result;
                    }
                }
                // Tables and repeat groups of the scope definition. A leading name needs local
                // references; a name that continues an operand does not.
                if (scopeDefinition != null) {
                    if (allowLocalReferences || !isFirst) {
                        if (TryResolveTable(segment, tokens, scopeDefinition, isFirst, depth, out result)) {
                            return result;
                        }
                    }
                }
                // Keyword sets tied to the current scope's Kind. Each is tried only for a name
                // that continues an operand, never for a leading one.
                if (scope.Kind == ReferenceKind.Kind10 && !isFirst && TryResolveTableKeyword(segment, tokens, scope, depth, out result)) {
                    return result;
                }
                if (scope.Kind == ReferenceKind.Kind5 && !isFirst && TryResolveLocationKeyword(start, segment, tokens, depth, out result)) {
                    return result;
                }
                if (scope.Kind == ReferenceKind.Kind7 && !isFirst && TryResolveScheduleKeyword(segment, tokens, depth, out result)) {
                    return result;
                }
                if (scope.Kind == ReferenceKind.Kind8 && !isFirst && TryResolveTokenKeyword(start, segment, tokens, depth, out result)) {
                    return result;
                }
                if (scope.Kind == ReferenceKind.Kind9 && !isFirst && TryResolveStockOrderKeyword(start, segment, tokens, depth, out result)) {
                    return result;
                }
                if (scope.Kind == ReferenceKind.Kind12 && !isFirst && TryResolveStockRequirementKeyword(start, segment, tokens, depth, out result)) {
                    return result;
                }
                if (scope.Kind == ReferenceKind.Kind13 && !isFirst && TryResolveStockReservationKeyword(start, segment, tokens, depth, out result)) {
                    return result;
                }
                // Is is accepted both at the start of an operand and after a value; isFirst
                // decides whether a context object is emitted for it to test.
                if (TryResolveIsOperator(name, start, segment, tokens, lookup, isFirst, depth, rootDefinition, out result)) {
                    return result;
                }
                // A leading name equal to an object definition name becomes a context object
                // reference, and only when a root definition exists.
                if (isFirst && rootDefinition != null && TryResolveDefinitionName(name, start, lookup, depth, out result)) {
                    return result;
                }
                if (TryResolveLookupTable(name, start, segment, tokens, scopeDefinition, depth, out result)) {
                    return result;
                }
                if (TryResolveChangeoverMatrix(name, start, segment, tokens, scopeDefinition, rootDefinition, depth, allowForeign, allowTokens, allowLocal, out result)) {
                    return result;
                }
                if (tokens == null) {
                    return new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorNoChildForObject(), source.Name));
                }
                // Table members come before general properties, so table keywords such as
                // RandomRow attach to a column. TryResolveTableProperty declines anything outside
                // a Kind10 scope.
                if (TryResolveTableProperty(segment, tokens, scope, scope.AsValue(), (Bindings.ObjectDefinition)scope.AsSource(), depth, allowForeign, allowTokens, allowLocal, out result)) {
                    return result;
                }
                // General property lookup in the scope's value group, with the scope's source cast
                // to Bindings.ObjectDefinition as the owner.
                if (TryResolveProperty(scope.AsValue(), (Bindings.ObjectDefinition)scope.AsSource(), start, segment, tokens, isFirst, rootDefinition, scope, depth, allowForeign, allowTokens, allowLocal, out result, null)) {
                    return result;
                }
                // Every resolver from here on searches a definition, so a scope without a source
                // ends here with an error.
                if (source == null) {
                    return new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorNoElementReferenceToResolveIdentifier(), tokens[start].Text));
                }
                // Element functions are tried before states and members unless the root definition
                // is imported. For imported roots, and for scopes without an object definition,
                // they are tried last instead, so there a state or element with the same name as a
                // function wins.
                if (rootDefinition == null || !rootDefinition.IsImported()) {
                    if (TryResolveElementFunction(source, start, segment, tokens, isFirst, rootDefinition, depth, scope, out result)) {
                        return result;
                    }
                }
                if (TryResolveState(source, start, segment, tokens, isFirst, rootDefinition, depth, scope, out result)) {
                    return result;
                }
                if (TryResolveName(source, start, segment, tokens, isFirst, rootDefinition, depth, out result)) {
                    return result;
                }
                if (TryResolveExpressionFunction(source, start, segment, tokens, isFirst, rootDefinition, depth, out result)) {
                    return result;
                }
                // Members of the scope definition: elements, transfer points, schedules and lists.
                // Schedules need local references even for a name that continues an operand.
                if (scopeDefinition != null) {
                    if (allowLocalReferences || !isFirst) {
                        if (TryResolveElement(name, start, tokens, scopeDefinition, rootDefinition, isFirst, depth, scope, out result)) {
                            return result;
                        }
                    }
                    if (allowLocalReferences || !isFirst) {
                        if (TryResolveTransferPoint(name, start, scopeDefinition, rootDefinition, isFirst, depth, out result)) {
                            return result;
                        }
                    }
                    if (allowLocalReferences && TryResolveSchedule(name, start, scopeDefinition, rootDefinition, isFirst, depth, out result)) {
                        return result;
                    }
                    if (allowLocalReferences || !isFirst) {
                        if (TryResolveList(name, start, scopeDefinition, rootDefinition, isFirst, depth, out result)) {
                            return result;
                        }
                    }
                }
                if (scopeDefinition == null || scopeDefinition.IsImported()) {
                    if (TryResolveElementFunction(source, start, segment, tokens, isFirst, rootDefinition, depth, scope, out result)) {
                        return result;
                    }
                }
                // The final error names the token and the source's ExpressionIdentifier, with
                // different wording for object definitions and element definitions.
                return new ResolveResult(source is Storage.ObjectDefinition ? string.Format(global::Localization.ResourceStrings.ErrorExpressionCompilationUnableToResolveIdentifierAsMemberOfObjectDefinition(), tokens[start].Text, source.ExpressionIdentifier) : string.Format(global::Localization.ResourceStrings.ErrorExpressionCompilationUnableToResolveIdentifierAsMemberOfElementDefinition(), tokens[start].Text, source.ExpressionIdentifier));
            }

            /// <summary>
            /// Treats the name as a type to narrow the current value to. It emits a
            /// DefinitionCheckExpression and moves the scope to that type, consuming exactly one
            /// token (NextIndex = start + 1). Object-definition targets are tried for any
            /// non-leading name. Element-definition, loader and token targets are tried only when
            /// the scope is terminal.
            /// </summary>
            private ResolveResult ResolveCast(Operand scope, Storage.ObjectDefinition rootDefinition, global::Constraints.IDefinitionLookup lookup, global::Schedules.Token2[] tokens, int index, int depth, bool isFirst, bool allowForeign, bool allowTokens, bool allowLocal) {
                if (lookup == null) {
                    lookup = rootDefinition.GetQueryHelper();
                }
                if (additionalDefinition != null) {
                    lookup = new Properties2.CompositeDefinitionLookup(new global::Constraints.IDefinitionLookup[]
                        {new Properties2.SingleDefinitionLookup(additionalDefinition), lookup});
                }
                int start = global::Xml.ExpressionParser.GetSegment(tokens, index).Start;
                string targetName = tokens[start].Text;
                // A terminal scope over a table state row cannot be narrowed at all, whatever the
                // target name.
                if (scope.IsTerminal() && scope.AsSource() is Definitions.TableStateDefinition) {
                    return new ResolveResult("Cannot cast a table state row reference to an element or object");
                }
                if (!isFirst && rootDefinition != null) {
                    Storage.ObjectDefinition target = lookup.GetDefinitionByName(targetName);
                    if (target != null) {
                        // A cast to an object definition is refused when the current source is a
                        // specific element definition, meaning a subclass of
                        // Hosting.ElementDefinition that is not an object definition. Kind2 scopes
                        // are exempt.
                        if (scope.Kind != ReferenceKind.Kind2 && scope.AsSource() != null && !(scope.AsSource() is Storage.ObjectDefinition) && scope.AsSource().GetType().IsSubclassOf(typeof(Hosting.ElementDefinition))) {
                            return new ResolveResult(string.Format("Cannot cast {0} to {1}", scope.AsSource().Name, targetName));
                        }
                        Emit(new Expressions.DefinitionCheckExpression(target, lookup, depth));
                        return new ResolveResult(start + 1, Operand.FromSource(target));
                    }
                }
                if (!isFirst && scope.IsTerminal()) {
                    // Element-definition targets: a current object-definition source can never be
                    // cast to one. Another specific element definition can be cast only to itself,
                    // again with Kind2 exempt.
                    Hosting.ElementDefinition element = Hosting.ElementDefinition.GetAllDefinitions(context).Find(candidate => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(candidate.Name, targetName));
                    if (element != null) {
                        if (scope.AsSource() != null) {
                            if (scope.AsSource().GetType() == typeof(Storage.ObjectDefinition) || scope.AsSource().GetType().IsSubclassOf(typeof(Storage.ObjectDefinition))) {
                                return new ResolveResult(string.Format("Cannot cast {0} to {1}", scope.AsSource().Name, targetName));
                            }
                        }
                        if (scope.Kind != ReferenceKind.Kind2 && scope.AsSource() != null && scope.AsSource().GetType().IsSubclassOf(typeof(Hosting.ElementDefinition)) && scope.AsSource() != element) {
                            return new ResolveResult(string.Format("Cannot cast {0} to {1}", scope.AsSource().Name, targetName));
                        }
                        Emit(new Expressions.DefinitionCheckExpression(element, null, depth));
                        return new ResolveResult(start + 1, Operand.FromSource(element));
                    }
                    // Names known only to the definition loader get a new ElementDefinition built
                    // from the loader entry, and its DefaultDefinition becomes the target. This
                    // path checks only the object-definition rule, not the same-definition rule.
                    ModelHelpers.DefinitionLookup loader = Definitions.ElementDefinition.GetDefinitionLoader(context);
                    if (loader != null) {
                        for (int i = 0; i < loader.Count; i++) {
                            if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(loader[i].definition.Name, targetName)) {
                                if (scope.AsSource() != null) {
                                    if (scope.AsSource().GetType() == typeof(Storage.ObjectDefinition) || scope.AsSource().GetType().IsSubclassOf(typeof(Storage.ObjectDefinition))) {
                                        return new ResolveResult(string.Format("Cannot cast {0} to {1}", scope.AsSource().Name, targetName));
                                    }
                                }
                                element = new Definitions.ElementDefinition(loader[i], context).DefaultDefinition;
                                Emit(new Expressions.DefinitionCheckExpression(element, null, depth));
                                return new ResolveResult(start + 1, Operand.FromSource(element));
                            }
                        }
                    }
                    // Token definitions qualify when the root definition owns them or when they
                    // are the context's base token definition.
                    Definitions.TokenDefinition token = rootDefinition.GetTokenDefinitions().Named(targetName).Where(candidate => candidate.GetOwner() == rootDefinition || candidate == Definitions.TokenDefinition.GetDefinition(context)).FirstOrDefault();
                    if (token != null) {
                        Emit(new Expressions.DefinitionCheckExpression(token, null, depth));
                        return new ResolveResult(start + 1, Operand.FromSource(token));
                    }
                }
                // Every unmatched case ends here. ResolveIdentifier then reports its own best
                // error instead of this text.
                return new ResolveResult("Unable to resolve cast");
            }

            /// <summary>
            /// Case-insensitive test for the three prefixes Foreign, Candidate and Owner that start
            /// prefixed references. It is public, so other code can share the same test.
            /// </summary>
            public static bool IsForeignOrCandidateOrOwner(string name) {
                return ComponentExtensions.StringExtensions.IsSameIgnoreCase(name, "Foreign") || ComponentExtensions.StringExtensions.IsSameIgnoreCase(name, "Candidate") || ComponentExtensions.StringExtensions.IsSameIgnoreCase(name, "Owner");
            }

            /// <summary>
            /// Returns the first property with that name that is global, belongs to a table
            /// definition's group, or belongs to owner. A null group gives null.
            /// </summary>
            private Properties2.PropertyDefinition FindProperty(Bindings.ContextFlags group, Bindings.ObjectDefinition owner, string name) {
                return group?.FindPropertiesNamed(name).FirstOrDefault(property => property.IsGlobal() || property.Group?.Owner is Tables.TableDefinition || property.Group?.Owner == owner);
            }

            /// <summary>
            /// Work schedules are searched before exceptions, so a schedule hides an exception with
            /// the same name. Both compare names with IsSameIgnoreCaseAlt, and a null definition
            /// finds nothing.
            /// </summary>
            private Calendars.CalendarDefinition FindSchedule(Storage.ObjectDefinition definition, string name) {
                if (definition != null) {
                    Calendars.CalendarDefinition schedule = definition.getExperimentSetup().GetSchedules().FirstOrDefault<Experimentation.WorkSchedule>(candidate => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(candidate.Name, name));
                    if (schedule == null) {
                        schedule = definition.getExperimentSetup().GetExceptions().FirstOrDefault(candidate => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(candidate.Name, name));
                    }
                    return schedule;
                }
                return null;
            }

            private Tables.BoundTable FindTable(Storage.ObjectDefinition definition, string name) {
                return definition?.GetScheduleHelper().FindTable(name);
            }

            /// <summary>
            /// Only states whose owner reference's Model is this very definition qualify. States
            /// that GetStates returns but that another model owns are skipped.
            /// </summary>
            private Bindings.StateVariableDefinition FindState(Hosting.ElementDefinition definition, string name) {
                return definition?.GetStates()?.EnumerateStatesNamed(name).Where(state => state.OwnerReference != null && state.OwnerReference.Model == definition).FirstOrDefault();
            }

            /// <summary>
            /// Tries each path segment that ResolvePathSegments yields for first..last, in the
            /// order yielded, and stops at the first one that names a function; NextPosition is the
            /// token after that segment. When none matches, Found stays false and NextPosition
            /// equals first.
            /// </summary>
            private StateLookupResult FindFunction(Hosting.ElementDefinition definition, global::Schedules.Token2[] tokens, int first, int last) {
                foreach (ReferenceResolver.PathSegment path in ReferenceResolver.ResolvePathSegments(tokens, first, last)) {
                    StateLookupResult found = LookupFunction(definition, path.Text);
                    if (found.Found) {
                        found.NextPosition = path.Index + 1;
                        return found;
                    }
                }
                return new StateLookupResult() {
                    NextPosition = first
                };
            }

            private StateLookupResult LookupFunction(Hosting.ElementDefinition definition, string name) {
                return new StateLookupResult {
                    StateName = name,
                    Found = TryGetFunction(definition, name, out global::App.Collections.FunctionInfo info),
                    StateInfo = info
                };
            }

            /// <summary>
            /// A function counts as found when either its parameter info or its help info is
            /// present. A null definition never finds one.
            /// </summary>
            private bool TryGetFunction(Hosting.ElementDefinition definition, string name, out global::App.Collections.FunctionInfo info) {
                info = global::App.Collections.FunctionInfo.Empty;
                if (definition != null) {
                    info = global::App.Collections.FunctionLookup.GetFunction(definition, name);
                    return info.parameterInfo != null || info.helpInfo != null;
                }
                return false;
            }

            /// <summary>
            /// A state function exists when its result info or its validator is present. The lookup
            /// is made with no service container.
            /// </summary>
            private bool HasStateFunction(Bindings.StateVariableDefinition state, string name) {
                if (state != null) {
                    var info = global::App.Collections.FunctionLookup.GetFunctionFromState(state, name, (global::Constraints.ServiceContainer)null);
                    return info.resultInfo != null || info.validator != null;
                }
                return false;
            }

            /// <summary>
            /// Same path-segment search as FindFunction, over the definition's expression
            /// functions. It returns the first match and the token after its segment, or no match
            /// with NextPropertyPosition at first.
            /// </summary>
            private PropertyLookupResult FindExpressionFunction(Storage.ObjectDefinition definition, global::Schedules.Token2[] tokens, int first, int last) {
                if (definition != null) {
                    foreach (ReferenceResolver.PathSegment path in ReferenceResolver.ResolvePathSegments(tokens, first, last)) {
                        Properties2.ExpressionFunction function = definition.GetHierarchyHelper().FindByName(path.Text);
                        if (function != null) {
                            return new PropertyLookupResult {
                                PropertyMatch = function,
                                NextPropertyPosition = path.Index + 1
                            };
                        }
                    }
                }
                return new PropertyLookupResult() {
                    NextPropertyPosition = first
                };
            }

            /// <summary>
            /// Recognises two list-item paths by the number of names in the segment. Three names
            /// (keyword, list, item) search the scope definition, inherited lists included. Four
            /// names put an object definition name in front, found through lookup, with inherited
            /// lists excluded. Other lengths, and four-name paths whose first name is no
            /// definition, fall through.
            /// </summary>
            private bool TryResolveListItem(global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, Storage.ObjectDefinition definition, global::Constraints.IDefinitionLookup lookup, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                if (segment.NameCount() == 3) {
                    string keyword = tokens[segment.Start].Text;
                    string listName = tokens[segment.Start + 1].Text;
                    string itemName = tokens[segment.Start + 2].Text;
                    if (TryResolveListItemIn(definition, segment, keyword, listName, itemName, true, null, depth, out result)) {
                        return true;
                    }
                }
                if (segment.NameCount() == 4) {
                    string definitionName = tokens[segment.Start].Text;
                    string keyword = tokens[segment.Start + 1].Text;
                    string listName = tokens[segment.Start + 2].Text;
                    string itemName = tokens[segment.Start + 3].Text;
                    if (lookup != null) {
                        Storage.ObjectDefinition target = lookup.GetDefinitionByName(definitionName);
                        if (target != null && TryResolveListItemIn(target, segment, keyword, listName, itemName, false, lookup, depth, out result)) {
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Once the keyword equals the list keyword, local references are allowed and a
            /// definition is present, this method always claims the name. It returns either the
            /// matching row or a not-found error, so no later resolver tries the path. Items are
            /// matched against the first column with spaces stripped, so a row text of Large Box
            /// matches the item LargeBox.
            /// </summary>
            private bool TryResolveListItemIn(Storage.ObjectDefinition definition, global::Xml.ExpressionParser.TokenSegment segment, string keyword, string listName, string itemName, bool includeInherited, global::Constraints.IDefinitionLookup lookup, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, ReferenceNames.ListKeyword) && allowLocalReferences && definition != null) {
                    ModelElements.ObjectList list = definition.FindElement(listName, includeInherited);
                    if (list != null) {
                        foreach (Bindings.TableRow row in list.GetRowTable().Rows) {
                            if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(itemName, global::AllocationModel.SpaceStripper.StripSpaces(row[0].Value))) {
                                // The three-name form has no lookup, so its reference carries
                                // neither definition nor lookup. The four-name form passes both.
                                if (lookup == null) {
                                    Emit(new ValueProviders.ObjectPropertyReference(row, null, null, depth));
                                } else {
                                    Emit(new ValueProviders.ObjectPropertyReference(row, definition, lookup, depth));
                                }
                                // A matched row consumes the whole name segment and leaves no
                                // scope for what follows.
                                result = new ResolveResult(segment.NameEnd + 1);
                                return true;
                            }
                        }
                    }
                    result = new ResolveResult(global::Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound());
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Compiles a bracketed argument list whose opening token must be at start. Each
            /// argument is compiled on its own by a new compiler through CompileTokensWithScope,
            /// against the given definition, and the nodes go to emitInstruction rather than into
            /// this output. The first argument error is returned unchanged. A missing opening token
            /// or a count that isValidCount rejects returns countError. The success index lies just
            /// past the last argument, plus one if the close token follows. Every path returns a
            /// value.
            /// </summary>
            private ResolveResult? CompileArguments(global::Schedules.Token2[] tokens, string countError, int start, Storage.ObjectDefinition definition, bool allowForeign, bool allowTokens, bool allowLocal, global::Xml.ArchiveEntryKind openKind, global::Xml.ArchiveEntryKind closeKind, Func<int, bool> isValidCount, Action<List<IExpressionNode>> emitInstruction) {
                if (start >= tokens.Length || tokens[start].GetKind() != openKind) {
                    return new ResolveResult(countError);
                }
                global::Xml.ExpressionParser.TokenSegment[] arguments = global::Xml.ExpressionParser.SplitArguments(tokens, start, openKind);
                List<IExpressionNode> compiled = new List<IExpressionNode>(arguments.Length);
                // Skips empty segments (Start > End) and segments made of a single Entry12 token,
                // so separators are never compiled as arguments.
                foreach (global::Xml.ExpressionParser.TokenSegment argument in arguments.Where(candidate => candidate.Start <= candidate.End && (candidate.Start != candidate.End || !(tokens[candidate.Start].GetKind() == global::Xml.ArchiveEntryKind.Entry12)))) {
                    string error = null;
                    // The lookup is null here, so each argument falls back to its definition's
                    // query helper; the additional definition is still passed on.
                    IExpressionNode node = ExpressionCompiler.CompileTokensWithScope(tokens, argument.Start, argument.End, definition, null, additionalDefinition, allowForeign, allowTokens, allowLocal, out error);
                    if (error != null) {
                        return new ResolveResult(error);
                    }
                    compiled.Add(node);
                }
                if (!isValidCount(compiled.Count)) {
                    return new ResolveResult(countError);
                }

                emitInstruction(compiled);
                int next = arguments.Last().End + 1;
                if (next < tokens.Length && tokens[next].GetKind() == closeKind) {
                    next++;
                }

                return new ResolveResult(next);
            }

            /// <summary>
            /// Handles multi-name forms at the start of an operand, such as a registry function or
            /// String.RegEx.Contains. The instruction registry is asked first, then the fixed
            /// String and Math forms, then the function-keyword and color-keyword forms. Returns
            /// false when no form claims the name, leaving it to the later resolvers.
            /// </summary>
            private bool TryResolveNamespacedFunction(global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, int depth, Storage.ObjectDefinition scopeDefinition, Storage.ObjectDefinition rootDefinition, bool allowForeign, bool allowTokens, bool allowLocal, out ResolveResult result) {
                result = default(ResolveResult);
                if (segment.NameCount() >= 2) {
                    string first = tokens[segment.Start].Text;
                    string second = tokens[segment.Start + 1].Text;
                    if (first == null || second == null) {
                        return false;
                    }
                    // followingKind is the token right after the first two names, or Entry0 when
                    // there is none. Several forms require it to be Entry6.
                    global::Xml.ArchiveEntryKind followingKind = global::Xml.ArchiveEntryKind.Entry0;
                    int argumentsStart = segment.Start + 2;
                    if (segment.Start + 2 < tokens.Length) {
                        followingKind = tokens[segment.Start + 2].GetKind();
                    }
                    // Registry instructions that count parameters must be followed by Entry6;
                    // otherwise the form is claimed with a missing-parameters error. On success
                    // the main loop continues at the third token, so TranslateTokens compiles the
                    // group and its arguments itself, and the instruction's own Scope becomes the
                    // next scope.
                    ModelHelpers.Operation instruction = ModelHelpers.InstructionRegistry.CreateInstruction(first, second, depth);
                    if (instruction != null) {
                        if (instruction is ModelHelpers.IParameterCountable && followingKind != global::Xml.ArchiveEntryKind.Entry6) {
                            result = new ResolveResult(global::Localization.ResourceStrings.ErrorMissingParameters());
                            return true;
                        }
                        Emit(instruction);
                        result = new ResolveResult(segment.Start + 2, instruction.Scope);
                        return true;
                    }
                    // String.RegEx and String.Json need a third name. With no token after the two
                    // names the form is claimed as not a function; with an unknown third name it
                    // falls through to the later checks.
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(first, "String") && ComponentExtensions.StringExtensions.IsSameIgnoreCase(second, "RegEx")) {
                        if (segment.Start + 2 >= tokens.Length) {
                            result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorNotAFunction(), "String.RegEx"));
                            return true;
                        }
                        string functionName = tokens[segment.Start + 2].Text;
                        if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(functionName, "Contains")) {
                            Emit(new Textures.RegexContains(depth));
                            result = new ResolveResult(segment.NameEnd + 1);
                            return true;
                        }
                        if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(functionName, "Replace")) {
                            Emit(new Textures.RegexReplace(depth));
                            result = new ResolveResult(segment.NameEnd + 1);
                            return true;
                        }
                    }
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(first, "String") && ComponentExtensions.StringExtensions.IsSameIgnoreCase(second, "Json")) {
                        if (segment.Start + 2 >= tokens.Length) {
                            result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorNotAFunction(), "String.Json"));
                            return true;
                        }
                        string functionName = tokens[segment.Start + 2].Text;
                        if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(functionName, "Count")) {
                            Emit(new Textures.JsonCount(depth));
                            result = new ResolveResult(segment.NameEnd + 1);
                            return true;
                        }
                        if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(functionName, "Value")) {
                            Emit(new Textures.JsonValue(depth));
                            result = new ResolveResult(segment.NameEnd + 1);
                            return true;
                        }
                    }
                    // Math.If compiles its arguments separately into an IfExpression, and the loop
                    // resumes after the closing Entry7. Valid counts are 3, 5, 7 and so on: 4
                    // gives (4 - 3) % 2 = 1 and is rejected, 5 gives 0 and is accepted.
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(first, "Math") && ComponentExtensions.StringExtensions.IsSameIgnoreCase(second, "If")) {
                        if (followingKind == global::Xml.ArchiveEntryKind.Entry6) {
                            ResolveResult? ifResult = CompileArguments(tokens, global::Localization.ResourceStrings.ErrorInvalidNumberOfParameters(), argumentsStart, rootDefinition, allowForeign, allowTokens, allowLocal, global::Xml.ArchiveEntryKind.Entry6, global::Xml.ArchiveEntryKind.Entry7, count => count >= 3 && (count - 3) % 2 == 0, arguments => Emit(new Expressions.IfExpression(arguments, depth)));
                            if (ifResult.HasValue) {
                                result = ifResult.Value;
                                return true;
                            }
                        }
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(first, "Math") && ComponentExtensions.StringExtensions.IsSameIgnoreCase(second, "SumOfSamples") && followingKind == global::Xml.ArchiveEntryKind.Entry6) {
                        // Math.SumOfSamples needs exactly two arguments. Both are compiled, but
                        // only the first is passed to the instruction. On success the loop resumes
                        // at segment.NameEnd + 1 instead of at the index CompileArguments
                        // returned.
                        ResolveResult? sumResult = CompileArguments(tokens, global::Localization.ResourceStrings.ErrorInvalidNumberOfParameters(), argumentsStart, rootDefinition, allowForeign, allowTokens, allowLocal, global::Xml.ArchiveEntryKind.Entry6, global::Xml.ArchiveEntryKind.Entry7, count => count == 2, arguments => Emit(new Instructions.SumOfSamplesInstruction(arguments[0], depth)));
                        if (sumResult.HasValue) {
                            if (sumResult.Value.ErrorText == null) {
                                result = new ResolveResult(segment.NameEnd + 1);
                            } else {
                                result = sumResult.Value;
                            }
                            return true;
                        }
                    }
                    // Math.ExpectedValue takes exactly one argument. The else branch below runs
                    // for every form that is not Math.ExpectedValue, including forms checked above
                    // that did not return.
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(first, "Math") && ComponentExtensions.StringExtensions.IsSameIgnoreCase(second, "ExpectedValue")) {
                        if (followingKind == global::Xml.ArchiveEntryKind.Entry6) {
                            ResolveResult? expectedResult = CompileArguments(tokens, global::Localization.ResourceStrings.ErrorInvalidNumberOfParameters(), argumentsStart, rootDefinition, allowForeign, allowTokens, allowLocal, global::Xml.ArchiveEntryKind.Entry6, global::Xml.ArchiveEntryKind.Entry7, count => count == 1, arguments => Emit(new Expressions.ExpectedValueExpression(arguments[0], depth)));
                            if (expectedResult.HasValue) {
                                result = expectedResult.Value;
                                return true;
                            }
                        }
                    } else {
                        // Function-keyword form: the second name must be a lookup table owned by
                        // the scope definition, followed directly by Entry22. Once the keyword
                        // matches with a scope definition present, the form is always claimed,
                        // with a not-found error when no table matches.
                        if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(first, ReferenceNames.FunctionKeyword) && scopeDefinition != null) {
                            Calendars.LookupTable table = scopeDefinition.getObjectCollection().Where<Calendars.LookupTable>(candidate => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(candidate.Name, second) && candidate.GetOwner() == scopeDefinition).FirstOrDefault();
                            if (table != null) {
                                if (followingKind != global::Xml.ArchiveEntryKind.Entry22) {
                                    result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorInvalidIndexing(), second));
                                    return true;
                                }
                                Emit(new Tables.LookupTableFunction(depth, table));
                                result = new ResolveResult(segment.NameEnd + 1);
                                return true;
                            }
                            result = new ResolveResult(global::Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound());
                            return true;
                        }
                        // Color-keyword form: the second name is parsed as a color, and an empty
                        // color means an unknown name. A lone ColorConstant also gives the
                        // expression a static value (see ComputeStaticValue).
                        if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(first, ReferenceNames.ColorKeyword)) {
                            System.Drawing.Color color = ComponentExtensions.ColorHelper.Parse(second);
                            if (color.IsEmpty) {
                                result = new ResolveResult(global::Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound());
                                return true;
                            }
                            Emit(new Expressions.ColorConstant(color, second, depth));
                            result = new ResolveResult(segment.NameEnd + 1);
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Resolves a table or repeat group of definition, optionally behind a special-name
            /// prefix. emitRunSpace, true for a leading name, first emits a RunSpaceInstruction.
            /// Tables and repeat groups are indexed with Entry22, so an Entry6 right after the name
            /// is claimed with an error. consumed counts the name tokens used: 1 for a plain name,
            /// 2 with a prefix.
            /// </summary>
            private bool TryResolveTable(global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, Storage.ObjectDefinition definition, bool emitRunSpace, int depth, out ResolveResult result) {
                object target = null;
                int consumed = 1;
                // Prefixed form: the prefix text is kept on the NamedTableRowSet. When the third
                // and fourth tokens are identifiers and the fourth exactly equals RandomRowKeyword
                // or RandomValueKeyword, the form is claimed with an error.
                if (ReferenceResolver.IsSpecialName(tokens[segment.Start].Text) && segment.NameCount() >= 2) {
                    string tableName = tokens[segment.Start + 1].Text;
                    Tables.BoundTable foreignTable = FindTable(definition, tableName);
                    if (foreignTable != null) {
                        if (segment.Start + 2 < tokens.Length && tokens[segment.Start + 2].GetKind() == global::Xml.ArchiveEntryKind.Entry6) {
                            result = new ResolveResult(global::Localization.ResourceStrings.ErrorExpressionCompilationTableIndexUsingBrackets());
                            return true;
                        }
                        if (emitRunSpace) {
                            Emit(new ValueProviders.RunSpaceInstruction(definition, depth, null));
                        }
                        Emit(new Visuals.NamedTableRowSet(foreignTable, tokens[segment.Start].Text, depth));
                        if (segment.Start + 3 < tokens.Length && tokens[segment.Start + 2].GetKind() == global::Xml.ArchiveEntryKind.Entry1) {
                            global::Schedules.Token2 keyword = tokens[segment.Start + 3];
                            if (keyword.GetKind() == global::Xml.ArchiveEntryKind.Entry1) {
                                if (keyword.Text == ReferenceNames.RandomRowKeyword || keyword.Text == ReferenceNames.RandomValueKeyword) {
                                    result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorExpressionCompilationCannotUseIdentifierWithCandidateTable(), keyword.Text));
                                    return true;
                                }
                            }
                        }
                        target = foreignTable;
                        consumed = 2;
                    }
                }
                string name = tokens[segment.Start].Text;
                Tables.BoundTable table = FindTable(definition, name);
                if (table != null) {
                    if (segment.Start + 1 < tokens.Length && tokens[segment.Start + 1].GetKind() == global::Xml.ArchiveEntryKind.Entry6) {
                        result = new ResolveResult(global::Localization.ResourceStrings.ErrorExpressionCompilationTableIndexUsingBrackets());
                        return true;
                    }
                    if (emitRunSpace) {
                        Emit(new ValueProviders.RunSpaceInstruction(definition, depth, null));
                    }
                    Emit(new Visuals.NamedTableRowSet(table, null, depth));
                    target = table;
                } else {
                    // Otherwise the name may be a repeat group. Exactly Group.HasValue, as a
                    // two-token segment, is declined so TryResolveProperty can compile it as a
                    // HasValue test instead.
                    ModelElements.RepeatingPropertyDefinition repeating = definition.GetRootPropertyGroup().FindProperty(name, global::AllocationModel.FactoryFlag.Flag0) as ModelElements.RepeatingPropertyDefinition;
                    if (repeating != null) {
                        if (segment.Start + 1 < tokens.Length && tokens[segment.Start + 1].GetKind() == global::Xml.ArchiveEntryKind.Entry6) {
                            result = new ResolveResult(global::Localization.ResourceStrings.ErrorExpressionCompilationRepeatGroupIndexUsingBrackets());
                            return true;
                        }
                        if (segment.End == segment.Start + 1 && segment.End < tokens.Length && tokens[segment.End].GetKind() == global::Xml.ArchiveEntryKind.Entry1 && ComponentExtensions.StringExtensions.IsSameIgnoreCase(tokens[segment.End].Text, ReferenceNames.HasValueKeyword)) {
                            result = default(ResolveResult);
                            return false;
                        }
                        if (emitRunSpace) {
                            Emit(new ValueProviders.RunSpaceInstruction(definition, depth, null));
                        }
                        Emit(new Visuals.TableRowSet(repeating, depth));
                        target = repeating;
                    }
                }
                // The next scope depends on a bracket directly after the names. Without one it is
                // Operand.FromObject; one index gives FromObjectAlt; two indexes leave it
                // unassigned. A one-index bracket that closes the segment, with no member after
                // it, is claimed with a no-property error. The bracket itself is not consumed, so
                // the main loop compiles the index.
                if (target != null) {
                    Operand nextScope = Operand.FromObject(target);
                    if (segment.TokenCount() >= consumed + 1 && tokens[segment.Start + consumed].GetKind() == global::Xml.ArchiveEntryKind.Entry22) {
                        global::Xml.ExpressionParser.TokenSegment[] indexes = global::Xml.ExpressionParser.SplitArguments(tokens, segment.Start + consumed, global::Xml.ArchiveEntryKind.Entry22);
                        if (indexes.Length == 1) {
                            nextScope = Operand.FromObjectAlt(target);
                            int lastIndex = indexes[indexes.Length - 1].End;
                            if (tokens[lastIndex + 1].GetKind() == global::Xml.ArchiveEntryKind.Entry23 && segment.End == lastIndex + 1) {
                                result = new ResolveResult(global::Localization.ResourceStrings.ErrorExpressionCompilationNoPropertyGivenForExplicitRowReference());
                                return true;
                            }
                        } else if (indexes.Length == 2) {
                            nextScope = Operand.Unassigned();
                        }
                    }
                    result = new ResolveResult(segment.Start + consumed, nextScope);
                    return true;
                }
                result = default(ResolveResult);
                return false;
            }

            /// <summary>
            /// Keywords after a Kind10 scope. The available-row-count keyword emits different
            /// instructions for bound tables and repeat groups and consumes one token. The other
            /// keywords apply only to bound tables and consume the whole segment. The three
            /// time-indexed keywords are claimed with an error when the table is not time indexed.
            /// </summary>
            private bool TryResolveTableKeyword(global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, Operand scope, int depth, out ResolveResult result) {
                string keyword = tokens[segment.Start].Text;
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, ReferenceNames.AvailableRowCountKeyword)) {
                    if (scope.Source is Tables.BoundTable) {
                        Emit(new Tables.ReferenceEvaluator(depth));
                        result = new ResolveResult(segment.Start + 1);
                        return true;
                    }
                    if (scope.Source is ModelElements.RepeatingPropertyDefinition) {
                        Emit(new Tables.ReferenceValueFunction(depth));
                        result = new ResolveResult(segment.Start + 1);
                        return true;
                    }
                } else {
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, ReferenceNames.ColumnForNameKeyword) && scope.Source is Tables.BoundTable) {
                        Emit(new Instructions.LookupByNameInstruction(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    }
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, ReferenceNames.TimeIndexedRowKeyword)) {
                        Tables.BoundTable table = scope.Source as Tables.BoundTable;
                        if (table != null) {
                            if (table.TimeIndexed) {
                                Emit(new Instructions.TimeIndexFunction(depth));
                                result = new ResolveResult(segment.NameEnd + 1);
                                return true;
                            }
                            result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorTimeIndexedFunctionUnavailable(), table.Name, ReferenceNames.TimeIndexedRowKeyword));
                            return true;
                        }
                    }
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, ReferenceNames.TimeIndexedOffsetKeyword)) {
                        Tables.BoundTable table = scope.Source as Tables.BoundTable;
                        if (table != null) {
                            if (table.TimeIndexed) {
                                Emit(new Instructions.TimeIndexedStartHoursFunction(depth));
                                result = new ResolveResult(segment.NameEnd + 1);
                                return true;
                            }
                            result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorTimeIndexedFunctionUnavailable(), table.Name, ReferenceNames.TimeIndexedOffsetKeyword));
                            return true;
                        }
                    }
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, ReferenceNames.TimeIndexedIntervalKeyword)) {
                        Tables.BoundTable table = scope.Source as Tables.BoundTable;
                        if (table != null) {
                            if (table.TimeIndexed) {
                                Emit(new Instructions.TimeIndexedIntervalFunction(depth));
                                result = new ResolveResult(segment.NameEnd + 1);
                                return true;
                            }
                            result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorTimeIndexedFunctionUnavailable(), table.Name, ReferenceNames.TimeIndexedIntervalKeyword));
                            return true;
                        }
                    }
                }
                result = default(ResolveResult);
                return false;
            }

            /// <summary>
            /// In a Kind10 scope, a property followed by a table keyword compiles into a
            /// column-wide instruction. RandomRow is tested first and only for numeric properties.
            /// Sum, RowForKey, TimeIndexedValue and RandomValue are considered only when that first
            /// test fails. A property with no recognised keyword, or on an unsuitable source,
            /// returns false so that TryResolveProperty handles it.
            /// </summary>
            private bool TryResolveTableProperty(global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, Operand scope, Bindings.ContextFlags group, Bindings.ObjectDefinition owner, int depth, bool allowForeign, bool allowTokens, bool allowLocal, out ResolveResult result) {
                result = default(ResolveResult);
                if (scope.Kind != ReferenceKind.Kind10) {
                    return false;
                }
                int next = segment.Start;
                global::Schedules.Token2 token = tokens[next++];
                Properties2.PropertyDefinition property = FindProperty(group, owner, token.Text);
                if (property == null) {
                    return false;
                }
                ModelElements.NumericProperty numeric = property as ModelElements.NumericProperty;
                // RandomRow: a table with foreign keys uses the filtered aggregate and one without
                // uses the plain aggregate; repeat groups use TableRowSource. It consumes the
                // property and the keyword.
                if (numeric != null && next <= segment.End && ComponentExtensions.StringExtensions.IsSameIgnoreCase(tokens[next].Text, ReferenceNames.RandomRowKeyword)) {
                    Tables.BoundTable table = scope.Source as Tables.BoundTable;
                    if (table != null) {
                        if (table.GetModel().HasForeignKeys()) {
                            Emit(new Nodes.FilteredColumnAggregate(numeric, depth));
                        } else {
                            Emit(new Nodes.ColumnAggregate(numeric, depth));
                        }
                        result = new ResolveResult(next + 1);
                        return true;
                    }
                    if (scope.Source is ModelElements.RepeatingPropertyDefinition) {
                        Emit(new Nodes.TableRowSource(numeric, depth));
                        result = new ResolveResult(next + 1);
                        return true;
                    }
                } else {
                    // Sum takes 2 or 3 arguments, compiled against the table's parent definition.
                    // The result index comes from CompileArguments, which points past the closing
                    // Entry7.
                    if (numeric != null && next <= segment.End && ComponentExtensions.StringExtensions.IsSameIgnoreCase(tokens[next].Text, "Sum")) {
                        Tables.BoundTable table = scope.Source as Tables.BoundTable;
                        if (table != null) {
                            ResolveResult? sumResult = CompileArguments(tokens, global::Localization.ResourceStrings.ErrorInvalidNumberOfParameters(), next + 1, table.Parent, allowForeign, allowTokens, allowLocal, global::Xml.ArchiveEntryKind.Entry6, global::Xml.ArchiveEntryKind.Entry7, count => count == 2 || count == 3, arguments => Emit(new ValueProviders.TableSumInstruction(numeric, arguments, depth)));
                            if (sumResult.HasValue) {
                                result = sumResult.Value;
                                return true;
                            }
                        }
                    } else if (next <= segment.End && ComponentExtensions.StringExtensions.IsSameIgnoreCase(tokens[next].Text, ReferenceNames.RowForKeyKeyword)) {
                        // RowForKey is allowed only on a key column of the table's model. Any
                        // other property is claimed with an error naming the keyword.
                        Tables.BoundTable table = scope.Source as Tables.BoundTable;
                        if (table != null) {
                            if (!table.GetModel().IsKeyProperty(property)) {
                                result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorRowForKeyNonKeyColumn(), ReferenceNames.RowForKeyKeyword));
                                return true;
                            }
                            Emit(new ValueProviders.RowForKeyInstruction(property, depth));
                            result = new ResolveResult(next + 1);
                            return true;
                        }
                    } else if (next <= segment.End && ComponentExtensions.StringExtensions.IsSameIgnoreCase(tokens[next].Text, ReferenceNames.TimeIndexedValueKeyword)) {
                        // TimeIndexedValue needs a time-indexed table. The next scope is then
                        // chosen as in TryResolveProperty: an indexed reference without a bracket
                        // gets its type with a run space, a typed reference gets its type, and an
                        // any-element reference is left unassigned.
                        Tables.BoundTable table = scope.Source as Tables.BoundTable;
                        if (table != null) {
                            if (!table.TimeIndexed) {
                                result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorTimeIndexedFunctionUnavailable(), table.Name, ReferenceNames.TimeIndexedValueKeyword));
                                return true;
                            }
                            Emit(new Instructions.TableValueFunction(property, depth));
                            bool isIndexed = property.ElementReferenceValueIsIndexed;
                            bool hasBracket = false;
                            if (next <= segment.End) {
                                hasBracket = tokens[next].GetKind() == global::Xml.ArchiveEntryKind.Entry22;
                            }
                            Operand nextScope = Operand.Unassigned();
                            if (isIndexed && !hasBracket) {
                                nextScope = Operand.FromSourceWithRunSpace(property.ElementReferenceValueType, null);
                            } else if (!property.ElementReferenceValueIsAnyElement) {
                                nextScope = Operand.FromSource(property.ElementReferenceValueType);
                            }
                            result = new ResolveResult(next + 1, nextScope);
                            return true;
                        }
                    } else if (next <= segment.End && ComponentExtensions.StringExtensions.IsSameIgnoreCase(tokens[next].Text, ReferenceNames.RandomValueKeyword)) {
                        // RandomValue averages the column, using the iterative average when the
                        // table has foreign keys.
                        Tables.BoundTable table = scope.Source as Tables.BoundTable;
                        if (table != null) {
                            if (table.GetModel().HasForeignKeys()) {
                                Emit(new Instructions.TableIterativeAverageFunction(property, depth));
                            } else {
                                Emit(new Instructions.TableAverageFunction(property, depth));
                            }
                            result = new ResolveResult(next + 1);
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// My is matched case-insensitively and only with local references. It emits a
            /// RunSpaceInstruction carrying the name and scopes to the root definition, so in My.X
            /// the name X resolves on the expression's own definition.
            /// </summary>
            private bool TryResolveMy(string name, int index, Storage.ObjectDefinition definition, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(name, "My") && allowLocalReferences) {
                    Emit(new ValueProviders.RunSpaceInstruction(definition, depth, name));
                    result = new ResolveResult(index + 1, Operand.FromSource(definition));
                    return true;
                }
                return false;
            }

            /// <summary>
            /// A prefix followed by an object definition name consumes both tokens. The definition
            /// is found through lookup, so an additional definition is found ahead of the regular
            /// ones.
            /// </summary>
            private bool TryResolveForeignObject(string name, int index, global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, global::Constraints.IDefinitionLookup lookup, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                if (allowForeignReferences && IsForeignOrCandidateOrOwner(name)) {
                    index++;
                    if (index <= segment.NameEnd && tokens[index].GetKind() == global::Xml.ArchiveEntryKind.Entry1) {
                        Storage.ObjectDefinition target = lookup.GetDefinitionByName(tokens[index].Text);
                        if (target != null) {
                            Emit(new ValueProviders.ObjectReferenceInstruction(target, name, lookup, depth));
                            result = new ResolveResult(index + 1, Operand.FromSource(target));
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// A prefix followed by a token definition, owned by the scope definition or the base
            /// token definition, or failing that any element definition the context knows. Reached
            /// only when the object form above did not match.
            /// </summary>
            private bool TryResolveForeignToken(string name, int index, global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, Storage.ObjectDefinition definition, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                if (allowForeignReferences && IsForeignOrCandidateOrOwner(name)) {
                    index++;
                    if (index <= segment.NameEnd && tokens[index].GetKind() == global::Xml.ArchiveEntryKind.Entry1) {
                        // This reads token definitions from definition directly, so it needs the
                        // scope definition to be present.
                        Definitions.TokenDefinition token = definition.GetTokenDefinitions().Named(tokens[index].Text).Where(candidate => candidate.GetOwner() == definition || candidate == Definitions.TokenDefinition.GetDefinition(context)).FirstOrDefault();
                        if (token != null) {
                            Emit(new Recording.NamedParameterInstruction(token, name, depth));
                            result = new ResolveResult(index + 1, Operand.FromSource(token));
                            return true;
                        }
                        Hosting.ElementDefinition element = Hosting.ElementDefinition.FindDefinition(tokens[index].Text, context);
                        if (element != null) {
                            Emit(new Recording.NamedParameterInstruction(element, name, depth));
                            result = new ResolveResult(index + 1, Operand.FromSource(element));
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// A prefix followed by the Is keyword emits a reference to the context's base object
            /// definition and returns the index of the Is token itself. The main loop then resolves
            /// Is as a continuing name in that scope, where TryResolveIsOperator runs with
            /// emitContext false unless an earlier resolver claims the name.
            /// </summary>
            private bool TryResolveForeignIs(string name, int index, global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, global::Constraints.IDefinitionLookup lookup, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                if (allowForeignReferences && IsForeignOrCandidateOrOwner(name)) {
                    index++;
                    if (index <= segment.NameEnd && tokens[index].GetKind() == global::Xml.ArchiveEntryKind.Entry1 && ComponentExtensions.StringExtensions.IsSameIgnoreCase(tokens[index].Text, ReferenceNames.IsKeyword)) {
                        Storage.ObjectDefinition target = Storage.ObjectDefinition.GetDefinition(context);
                        Emit(new ValueProviders.ObjectReferenceInstruction(target, name, lookup, depth));
                        result = new ResolveResult(index, Operand.FromSource(target));
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Token definitions by plain name need token references to be allowed and a scope
            /// definition; ownership follows the rule in TryResolveForeignToken.
            /// </summary>
            private bool TryResolveTokenDefinition(string name, int index, Storage.ObjectDefinition definition, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                if (allowTokenReferences && definition != null) {
                    Definitions.TokenDefinition token = definition.GetTokenDefinitions().Named(name).Where(candidate => candidate.GetOwner() == definition || candidate == Definitions.TokenDefinition.GetDefinition(context)).FirstOrDefault();
                    if (token != null) {
                        Emit(new ValueProviders.TokenReferenceInstruction(token, depth));
                        result = new ResolveResult(index + 1, Operand.FromSource(token));
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Is Name tests the current value against, in order: an object definition from lookup,
            /// any element definition of the context, a model element of the root definition, then
            /// an object-reference property of the root definition. Once Is is followed by an
            /// identifier, the form is always claimed, with an invalid-Is error when nothing
            /// matches. Both tokens are consumed and no scope is set. emitContext first emits a
            /// ContextObjectInstruction for the test.
            /// </summary>
            private bool TryResolveIsOperator(string name, int index, global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, global::Constraints.IDefinitionLookup lookup, bool emitContext, int depth, Storage.ObjectDefinition rootDefinition, out ResolveResult result) {
                result = default(ResolveResult);
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(name, ReferenceNames.IsKeyword) && rootDefinition != null) {
                    int nameIndex = index + 1;
                    if (nameIndex <= segment.NameEnd && tokens[nameIndex].GetKind() == global::Xml.ArchiveEntryKind.Entry1) {
                        string typeName = tokens[nameIndex].Text;
                        Storage.ObjectDefinition target = lookup.GetDefinitionByName(typeName);
                        if (target != null) {
                            if (emitContext) {
                                Emit(new ValueProviders.ContextObjectInstruction(Storage.ObjectDefinition.GetDefinition(context), lookup, depth, true));
                            }
                            Emit(new Expressions.TypeCheckExpression(target, depth, lookup));
                            result = new ResolveResult(nameIndex + 1);
                            return true;
                        }
                        // Element-definition tests never emit a context object, even for a leading
                        // Is.
                        Hosting.ElementDefinition element = Hosting.ElementDefinition.GetAllDefinitions(context).Find(candidate => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(candidate.Name, typeName));
                        if (element != null) {
                            Emit(new Expressions.TypeCheckExpression(element, depth, lookup));
                            result = new ResolveResult(nameIndex + 1);
                            return true;
                        }
                        LogExpressions.ModelElement modelElement = rootDefinition.FindElement(typeName, null);
                        if (modelElement != null) {
                            // For model elements, the context object is emitted only when the
                            // element implements Storage.IExportContext2.
                            if (emitContext && modelElement is Storage.IExportContext2) {
                                Emit(new ValueProviders.ContextObjectInstruction(Storage.ObjectDefinition.GetDefinition(context), lookup, depth, true));
                            }
                            Emit(new Expressions.ElementIdentityOperator(modelElement, depth));
                            result = new ResolveResult(nameIndex + 1);
                            return true;
                        }
                        ModelElements.ObjectReferenceProperty property = rootDefinition.GetRootPropertyGroup().FindPropertyOfType<ModelElements.ObjectReferenceProperty>(typeName);
                        if (property != null) {
                            if (emitContext) {
                                Emit(new ValueProviders.ContextObjectInstruction(Storage.ObjectDefinition.GetDefinition(context), lookup, depth, true));
                            }
                            Emit(new Expressions.PropertyIdentityOperator(property, depth));
                            result = new ResolveResult(nameIndex + 1);
                            return true;
                        }
                        result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorInvalidIsIdentifier(), typeName));
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// A leading object definition name becomes a context object reference, with false as
            /// the last argument where the Is form passes true, and the scope moves to that
            /// definition.
            /// </summary>
            private bool TryResolveDefinitionName(string name, int index, global::Constraints.IDefinitionLookup lookup, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                Storage.ObjectDefinition target = lookup.GetDefinitionByName(name);
                if (target != null) {
                    Emit(new ValueProviders.ContextObjectInstruction(target, lookup, depth, false));
                    result = new ResolveResult(index + 1, Operand.FromSource(target));
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Lookup tables owned by the definition must be followed directly by Entry22. Only the
            /// name is consumed; the main loop compiles the index inside the bracket. A table name
            /// without a bracket is claimed with an invalid-indexing error.
            /// </summary>
            private bool TryResolveLookupTable(string name, int index, global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, Storage.ObjectDefinition definition, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                if (definition != null) {
                    Calendars.LookupTable table = definition.getObjectCollection().Where<Calendars.LookupTable>(candidate => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(candidate.Name, name) && candidate.GetOwner() == definition).FirstOrDefault();
                    if (table != null) {
                        if (segment.Start + 1 >= tokens.Length || tokens[segment.Start + 1].GetKind() != global::Xml.ArchiveEntryKind.Entry22) {
                            result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorInvalidIndexing(), name));
                            return true;
                        }
                        Emit(new Tables.LookupTableFunction(depth, table));
                        result = new ResolveResult(index + 1);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Input parameters owned by the definition compile to a PropertyReferenceOperation
            /// with a null-source scope, so a following member name has no definition to resolve
            /// in.
            /// </summary>
            private bool TryResolveInputParameter(string name, int index, Storage.ObjectDefinition definition, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                if (definition != null) {
                    Properties2.InputParameter parameter = definition.GetIndexHelper().Where(candidate => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(candidate.Name, name) && candidate.GetOwner() == definition).FirstOrDefault();
                    if (parameter != null) {
                        Emit(new Expressions.PropertyReferenceOperation(parameter, depth));
                        result = new ResolveResult(index + 1, Operand.NullSource);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Changeover matrices from the definition's run setup follow the same rule as lookup
            /// tables: the name must be followed by Entry22, which stays for the main loop.
            /// </summary>
            private bool TryResolveChangeoverMatrix(string name, int index, global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, Storage.ObjectDefinition definition, Storage.ObjectDefinition rootDefinition, int depth, bool allowForeign, bool allowTokens, bool allowLocal, out ResolveResult result) {
                result = default(ResolveResult);
                if (definition != null) {
                    Recording.ChangeoverMatrix matrix = definition.getRunSetup().FirstOrDefault<Recording.ChangeoverMatrix>(candidate => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(candidate.Name, name));
                    if (matrix != null) {
                        if (segment.Start + 1 >= tokens.Length || tokens[segment.Start + 1].GetKind() != global::Xml.ArchiveEntryKind.Entry22) {
                            result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorExpressionCompilationInvalidSyntaxErrorChangeoverMatrixValue(), name));
                            return true;
                        }
                        Emit(new Expressions.ChangeoverMatrixFunction(matrix, depth));
                        result = new ResolveResult(segment.Start + 1);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Resolves the property named by tokens[index], or by propertyName when given (used
            /// for the WorkSchedule alias). The next token is then checked for keywords in order:
            /// HasValue or IsDefined, Schedule on a schedule property, Matrix on a
            /// changeover-matrix property, then the row-count, time-indexed-row or bracket forms on
            /// a table property. Any path may first emit a RunSpaceInstruction when emitRunSpace is
            /// set. Returned indexes are capped at segment.End + 1, so a segment ending at 7 never
            /// yields more than 8.
            /// </summary>
            private bool TryResolveProperty(Bindings.ContextFlags group, Bindings.ObjectDefinition owner, int index, global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, bool emitRunSpace, Storage.ObjectDefinition rootDefinition, Operand scope, int depth, bool allowForeign, bool allowTokens, bool allowLocal, out ResolveResult result, string propertyName = null) {
                result = default(ResolveResult);
                int next = index;
                global::Schedules.Token2 token = tokens[next++];
                Properties2.PropertyDefinition property = FindProperty(group, owner, propertyName ?? token.Text);
                if (property != null) {
                    if (next <= segment.End) {
                        // HasValue and IsDefined keep the keyword text on the instruction and
                        // consume the keyword token.
                        if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(tokens[next].Text, ReferenceNames.HasValueKeyword) || ComponentExtensions.StringExtensions.IsSameIgnoreCase(tokens[next].Text, ReferenceNames.IsDefinedKeyword)) {
                            if (emitRunSpace) {
                                Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                            }
                            Emit(new Expressions.PropertyNameOperator(property, depth, tokens[next].Text));
                            next++;
                            result = new ResolveResult(Math.Min(next, segment.End + 1));
                            return true;
                        }
                    }
                    if (property is Tables.SchedulePropertyDefinition && next <= segment.End && ComponentExtensions.StringExtensions.IsSameIgnoreCase(tokens[next].Text, ReferenceNames.ScheduleKeyword)) {
                        if (emitRunSpace) {
                            Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                        }
                        Emit(new Expressions.ObjectPropertyOperator(property as Tables.SchedulePropertyDefinition, depth));
                        next++;
                        result = new ResolveResult(Math.Min(next, segment.End + 1), Operand.SkippedState);
                        return true;
                    }
                    // Matrix form: P.Matrix.Name, ending the segment, gives the matrix name.
                    // Otherwise Matrix must be followed by Entry22, and the result index points at
                    // that bracket for the main loop.
                    if (property is LogExpressions.ChangeoverMatrixPropertyDefinition && next <= segment.End && ComponentExtensions.StringExtensions.IsSameIgnoreCase(tokens[next].Text, ReferenceNames.MatrixKeyword)) {
                        next++;
                        if (next == segment.End && ComponentExtensions.StringExtensions.IsSameIgnoreCase(tokens[next].Text, ReferenceNames.NameKeyword)) {
                            if (emitRunSpace) {
                                Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                            }
                            Emit(new Expressions.PropertyValueOperation(property as LogExpressions.ChangeoverMatrixPropertyDefinition, depth));
                            result = new ResolveResult(Math.Min(next + 1, segment.End + 1));
                            return true;
                        }
                        if (next >= tokens.Length || tokens[next].GetKind() != global::Xml.ArchiveEntryKind.Entry22) {
                            result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorExpressionCompilationInvalidSyntaxErrorChangeoverMatrixValue(), string.Concat(property.Name, ".", ReferenceNames.MatrixKeyword)));
                            return true;
                        }
                        if (emitRunSpace) {
                            Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                        }
                        Emit(new Expressions.PropertyFunction(property as LogExpressions.ChangeoverMatrixPropertyDefinition, depth));
                        result = new ResolveResult(next);
                        return true;
                    }
                    // Table properties: the row-count and time-indexed-row keywords consume two
                    // tokens (index + 2), while a bracket is left in place for the main loop.
                    if (property is Tables.TableDefinition2 && next <= segment.End) {
                        if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(tokens[next].Text, ReferenceNames.AvailableRowCountKeyword)) {
                            if (emitRunSpace) {
                                Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                            }
                            Emit(new ValueProviders.TableColumnReference(property as Tables.TableDefinition2, depth));
                            next = index + 2;
                            result = new ResolveResult(Math.Min(next, segment.End + 1));
                            return true;
                        }
                        if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(tokens[next].Text, ReferenceNames.TimeIndexedRowKeyword)) {
                            if (emitRunSpace) {
                                Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                            }
                            Emit(new ValueProviders.TableIndexInstruction(property as Tables.TableDefinition2, depth));
                            next = index + 2;
                            result = new ResolveResult(Math.Min(next, segment.End + 1));
                            return true;
                        }
                        if (tokens[next].GetKind() == global::Xml.ArchiveEntryKind.Entry22) {
                            if (emitRunSpace) {
                                Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                            }
                            Emit(new ValueProviders.TableLookupNode(property as Tables.TableDefinition2, depth));
                            result = new ResolveResult(next);
                            return true;
                        }
                    }
                    // Plain reference. The next scope is the property's ExpressionScope when set.
                    // Otherwise an indexed element reference not followed by a bracket scopes to
                    // its type with a run space, a typed reference scopes to its type, and an
                    // any-element reference leaves the scope unassigned.
                    bool isIndexed = property.ElementReferenceValueIsIndexed;
                    bool hasBracket = false;
                    if (next <= segment.End) {
                        hasBracket = tokens[next].GetKind() == global::Xml.ArchiveEntryKind.Entry22;
                    }
                    if (emitRunSpace) {
                        Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                    }
                    Emit(new Expressions.PropertyReferenceExpression(property, depth));
                    Operand nextScope = Operand.Unassigned();
                    if (property.ExpressionScope.HasValue) {
                        nextScope = property.ExpressionScope.Value;
                    } else if (isIndexed && !hasBracket) {
                        nextScope = Operand.FromSourceWithRunSpace(property.ElementReferenceValueType, null);
                    } else if (!property.ElementReferenceValueIsAnyElement) {
                        nextScope = Operand.FromSource(property.ElementReferenceValueType);
                    }
                    result = new ResolveResult(Math.Min(next, segment.End + 1), nextScope);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Resolves an element function of definition. In a Kind1 scope only functions that
            /// allow null are accepted. Others are claimed with an error of priority 1, which names
            /// the scope's run space or, without one, the previous token. The following scope comes
            /// from GetFunctionScope.
            /// </summary>
            private bool TryResolveElementFunction(Hosting.ElementDefinition definition, int index, global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, bool emitRunSpace, Storage.ObjectDefinition rootDefinition, int depth, Operand scope, out ResolveResult result) {
                result = default(ResolveResult);
                int next;
                bool anyScope = scope.Kind == ReferenceKind.Kind1;
                StateLookupResult found = FindFunction(definition, tokens, index, segment.End);
                if (found.Found) {
                    if (anyScope) {
                        if (found.StateInfo.allowsNull) {
                            if (emitRunSpace) {
                                Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                            }
                            Emit(new Expressions.ElementFunctionCall(definition, found.StateName, depth));
                            next = found.NextPosition;
                            result = new ResolveResult(Math.Min(next, segment.End + 1), GetFunctionScope(found));
                            return true;
                        } else {
                            result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorExpressionCompilationUnableToResolveFunctionAsMemberOfEntityTypeReference(), found.StateName, scope.RunSpace != null ? scope.RunSpace.Name : tokens[index - 1].Text), 1);
                            return true;
                        }
                    }
                    if (emitRunSpace) {
                        Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                    }
                    Emit(new Expressions.ElementFunctionCall(definition, found.StateName, depth));
                    next = found.NextPosition;
                    result = new ResolveResult(Math.Min(next, segment.End + 1), GetFunctionScope(found));
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Maps a function's result type to the scope that follows it. Location, schedule,
            /// task, replenishment-order, requirement and reservation results get fixed operand
            /// states. Any other type gets the function's data type, with a run space when the
            /// function is deprecated; missing type info gives a null source.
            /// </summary>
            private static Operand GetFunctionScope(StateLookupResult found) {
                Operand scope = Operand.NullSource;
                if (found.StateInfo.resultType == Dorvetec.ExpressionResultType.Location) {
                    scope = Operand.FailedState;
                } else if (found.StateInfo.resultType == Dorvetec.ExpressionResultType.ScheduleReference) {
                    scope = Operand.SkippedState;
                } else if (found.StateInfo.resultType == Dorvetec.ExpressionResultType.TaskReference) {
                    scope = Operand.DeferredState;
                } else if (found.StateInfo.resultType == Dorvetec.ExpressionResultType.StockReplenishmentOrderReference) {
                    scope = Operand.ReadyState;
                } else if (found.StateInfo.resultType == Dorvetec.ExpressionResultType.StockRequirementReference) {
                    scope = Operand.BlockedState;
                } else if (found.StateInfo.resultType == Dorvetec.ExpressionResultType.StorageStockReservationReference) {
                    scope = Operand.ActiveState;
                } else if (found.StateInfo.isDeprecated) {
                    scope = Operand.FromSourceWithRunSpace(found.StateInfo.typeInfo?.GetDataType(), null);
                } else {
                    scope = Operand.FromSource(found.StateInfo.typeInfo?.GetDataType());
                }
                return scope;
            }

            /// <summary>
            /// Resolves a state owned by definition and then examines what follows in the segment:
            /// a path naming a state parameter, a state function, or in a Kind10 table scope
            /// RandomRow, RandomValue or RowForKey. Anything else after the state is an error
            /// unless the state is an ElementTypeGridItem or ServerElement, which go on to the
            /// plain reference. In a Kind1 scope any matched state is claimed with a priority-1
            /// error.
            /// </summary>
            private bool TryResolveState(Hosting.ElementDefinition definition, int index, global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, bool emitRunSpace, Storage.ObjectDefinition rootDefinition, int depth, Operand scope, out ResolveResult result) {
                result = default(ResolveResult);
                int next = index;
                global::Schedules.Token2 token = tokens[next++];
                bool anyScope = scope.Kind == ReferenceKind.Kind1;
                Bindings.StateVariableDefinition state = FindState(definition, token.Text);
                if (state != null) {
                    if (anyScope) {
                        result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorExpressionCompilationUnableToResolveStateAsMemberOfEntityTypeReference(), state.Name, scope.RunSpace != null ? scope.RunSpace.Name : tokens[index - 1].Text), 1);
                        return true;
                    } else {
                        bool resolved = true;
                        if (next < segment.NameEnd + 1) {
                            foreach (ReferenceResolver.PathSegment path in ReferenceResolver.ResolvePathSegments(tokens, next, segment.NameEnd)) {
                                // Parameter paths are tried in ResolvePathSegments order. The
                                // first that names a parameter emits a
                                // StateValueReferenceExpression with that index and resumes after
                                // the path.
                                int parameterIndex = state.GetParameterIndex(path.Text);
                                if (parameterIndex >= 0) {
                                    if (emitRunSpace) {
                                        Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                                    }
                                    Emit(new Expressions.StateValueReferenceExpression(state, parameterIndex, depth));
                                    next = path.Index + 1;
                                    result = new ResolveResult(Math.Min(next, segment.End + 1));
                                    return true;
                                }
                            }
                            // A state function consumes one token and scopes to its result data
                            // type, or to a null source when it has no type info.
                            if (tokens[next].GetKind() == global::Xml.ArchiveEntryKind.Entry1 && HasStateFunction(state, tokens[next].Text)) {
                                if (emitRunSpace) {
                                    Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                                }
                                Emit(new Expressions.StateFunctionCall(state, tokens[next].Text, depth));
                                Hosting.ElementDefinition returned = global::App.Collections.FunctionLookup.GetFunctionFromState(state, tokens[next].Text, null).typeInfo?.GetDataType();
                                next++;
                                result = new ResolveResult(Math.Min(next, segment.End + 1), Operand.FromSource(returned));
                                return true;
                            } else if (scope.Kind == ReferenceKind.Kind10) {
                                Tables.BoundTable table = scope.Source as Tables.BoundTable;
                                if (table != null) {
                                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(tokens[next].Text, ReferenceNames.RandomRowKeyword)) {
                                        // RandomRow needs a state that supports random functions;
                                        // otherwise the error names the table and the state.
                                        if (state.SupportsRandomFunctions()) {
                                            Emit(new Resources2.TableColumnReference(state, depth));
                                            result = new ResolveResult(next + 1, Operand.NullSource);
                                            return true;
                                        } else {
                                            result = new ResolveResult(string.Format("Table state '{0}.{1}' is not a numeric state. Only numeric type states can be used with {2}", table.Name, state.Name, ReferenceNames.RandomRowKeyword));
                                            return true;
                                        }
                                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(tokens[next].Text, ReferenceNames.RandomValueKeyword)) {
                                        Emit(new Instructions.AverageColumnInstruction(state, depth));
                                        result = new ResolveResult(next + 1, Operand.NullSource);
                                        return true;
                                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(tokens[next].Text, ReferenceNames.RowForKeyKeyword)) {
                                        if (!table.GetModel().IsKeyState(state)) {
                                            result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorRowForKeyNonKeyColumn(), ReferenceNames.RowForKeyKeyword));
                                            return true;
                                        } else {
                                            Emit(new ValueProviders.RowForKeyInstruction2(state, depth));
                                            result = new ResolveResult(next + 1, Operand.NullSource);
                                            return true;
                                        }
                                    }
                                }
                            }
                            if (state is LogExpressions.ElementTypeGridItem || state is Experimentation.ServerElement) {
                                resolved = true;
                            } else {
                                // With more tokens after the unknown one, the state is reported as
                                // a bad specialization; when the unknown token is the last one, it
                                // is reported as a bad parameter of the state.
                                if (segment.End != next) {
                                    result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorInvalidStateSpecialization(), token.Text, definition.Name));
                                    return true;
                                }
                                result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorInvalidStateParameter(), tokens[next].Text, token.Text));
                                return true;
                            }
                        } else {
                            resolved = true;
                        }
                        if (resolved) {
                            // Dimensioned states must be indexed. The token after the state must
                            // be Entry22, which the main loop then compiles as the index.
                            if (state.GetDimensionCount() > 0U) {
                                if (next >= tokens.Length || tokens[next].GetKind() != global::Xml.ArchiveEntryKind.Entry22) {
                                    result = new ResolveResult(string.Format(global::Localization.ResourceStrings.ErrorInvalidIndexing(), token.Text));
                                    return true;
                                }
                            }
                            if (emitRunSpace) {
                                Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                            }
                            Emit(new Expressions.StateValueReferenceExpression(state, depth));
                            // Scope after a plain state: the element type for typed element
                            // states, or unassigned when the type is missing; fixed operand states
                            // for TimeOffset and ServerElement states; a null source otherwise.
                            // ServerElement is checked last, so it decides for states that match
                            // more than one test.
                            Operand nextScope = Operand.FromSource(null);
                            LogExpressions.ElementTypeGridItem typedState = state as LogExpressions.ElementTypeGridItem;
                            if (typedState != null) {
                                Hosting.ElementDefinition elementType = null;
                                bool untyped = false;
                                if (typedState != null) {
                                    elementType = typedState.ElementType();
                                    if (elementType == null) {
                                        untyped = true;
                                    }
                                }
                                nextScope = Operand.FromSource(elementType);
                                if (untyped) {
                                    nextScope = Operand.Unassigned();
                                }
                            }
                            if (state is ModelElements.TimeOffset) {
                                nextScope = Operand.CancelledState;
                            }
                            if (state is Experimentation.ServerElement) {
                                nextScope = Operand.ActiveState;
                            }
                            result = new ResolveResult(Math.Min(next, segment.End + 1), nextScope);
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Name counts as a keyword only as the last token of the segment. A longer path
            /// starting with Name falls through to other resolvers.
            /// </summary>
            private bool TryResolveName(Hosting.ElementDefinition definition, int index, global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, bool emitRunSpace, Storage.ObjectDefinition rootDefinition, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                int next = index;
                global::Schedules.Token2 token = tokens[next++];
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(token.Text, ReferenceNames.NameKeyword) && next > segment.End) {
                    if (emitRunSpace) {
                        Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                    }
                    Emit(new Expressions.ModelNameExpression(depth));
                    result = new ResolveResult(Math.Min(next, segment.End + 1));
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Expression functions of an object definition. A non-public function resolves only
            /// when emitRunSpace is set, which happens for a leading name; a public one also
            /// resolves as a member of another value. The result type picks the next scope. Number
            /// and String get their own operand states here, unlike GetFunctionScope, and unlisted
            /// types keep a null source.
            /// </summary>
            private bool TryResolveExpressionFunction(Hosting.ElementDefinition definition, int index, global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, bool emitRunSpace, Storage.ObjectDefinition rootDefinition, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                int next = index;
                global::Schedules.Token2 token = tokens[next++];

                PropertyLookupResult found = FindExpressionFunction(definition as Storage.ObjectDefinition, tokens, next - 1, segment.End);
                if (found.PropertyMatch != null) {
                    if (emitRunSpace || found.PropertyMatch.IsPublic()) {
                        if (emitRunSpace) {
                            Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                        }
                        Emit(new Expressions.ExpressionFunctionCall(found.PropertyMatch, token.Text, depth));
                        next = found.NextPropertyPosition;
                        Operand nextScope = Operand.NullSource;
                        switch (found.PropertyMatch.GetResultType()) {
                            case Dorvetec.ExpressionResultType.Number:
                                nextScope = Operand.PendingState;
                                break;
                            case Dorvetec.ExpressionResultType.String:
                                nextScope = Operand.CompletedState;
                                break;
                            case Dorvetec.ExpressionResultType.Location:
                                nextScope = Operand.FailedState;
                                break;
                            case Dorvetec.ExpressionResultType.ElementReference:
                                nextScope = Operand.Unassigned();
                                break;
                            case Dorvetec.ExpressionResultType.ScheduleReference:
                                nextScope = Operand.SkippedState;
                                break;
                            case Dorvetec.ExpressionResultType.TaskReference:
                                nextScope = Operand.DeferredState;
                                break;
                            case Dorvetec.ExpressionResultType.StockReplenishmentOrderReference:
                                nextScope = Operand.ReadyState;
                                break;
                            case Dorvetec.ExpressionResultType.StockRequirementReference:
                                nextScope = Operand.BlockedState;
                                break;
                            case Dorvetec.ExpressionResultType.StorageStockReservationReference:
                                nextScope = Operand.ActiveState;
                                break;
                        }
                        result = new ResolveResult(Math.Min(next, segment.End + 1), nextScope);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Elements whose parent is the scope definition itself. In a Kind1 scope, process
            /// elements are refused and left to the later resolvers.
            /// </summary>
            private bool TryResolveElement(string name, int index, global::Schedules.Token2[] tokens, Storage.ObjectDefinition scopeDefinition, Storage.ObjectDefinition rootDefinition, bool emitRunSpace, int depth, Operand scope, out ResolveResult result) {
                result = default(ResolveResult);
                LogExpressions.ModelElement element = scopeDefinition.FindElementsByName(name).Where(candidate => candidate.Parent == scopeDefinition).FirstOrDefault();
                if (element != null) {
                    if (scope.Kind != ReferenceKind.Kind1 || !(element is Definitions.ProcessElement)) {
                        if (emitRunSpace) {
                            Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                        }
                        // An element named like a keyword (Nothing, Parent) resolves here only when it was
                        // written between backticks (the parser drops them), so its text form keeps them.
                        bool reservedWord = !tokens[index].IsDotted() && (string.Equals(tokens[index].Text, global::Xml.ExpressionParser.NothingText, StringComparison.OrdinalIgnoreCase) || string.Equals(tokens[index].Text, global::Xml.ExpressionParser.ParentText, StringComparison.OrdinalIgnoreCase));
                        Emit(new Expressions.ElementReferenceInstruction(element, depth, reservedWord, tokens[index].Text));
                        // The scope stays in the element's run space. Base, volume and transporter
                        // elements switch to a with-run-space scope when a token other than
                        // Entry22 follows, and keep the first form when a bracket follows or
                        // nothing does.
                        Operand nextScope = Operand.FromSourceInRunSpace(element.definition as Hosting.ElementDefinition, element);
                        if (element is Textures.ElementBase || element is Nodes.VolumeElement || element is Nodes.TransporterElement) {
                            if (index + 1 < tokens.Length && tokens[index + 1].GetKind() != global::Xml.ArchiveEntryKind.Entry22) {
                                nextScope = Operand.FromSourceWithRunSpace(element.definition as Hosting.ElementDefinition, element);
                            }
                        }
                        result = new ResolveResult(index + 1, nextScope);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Transfer points match by InstanceName and must be parented by the definition. The
            /// scope moves to the node they reference.
            /// </summary>
            private bool TryResolveTransferPoint(string name, int index, Storage.ObjectDefinition definition, Storage.ObjectDefinition rootDefinition, bool emitRunSpace, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                ModelElements.ExternalNodeElement point = definition.transferPointsList().FirstOrDefault(candidate => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(candidate.InstanceName, name) && candidate.Parent == definition);
                if (point != null) {
                    if (emitRunSpace) {
                        Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                    }
                    Emit(new ValueProviders.TransferPointElementInstruction(point, depth));
                    result = new ResolveResult(index + 1, Operand.FromSource(point.NodeReference));
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Schedule keywords after a Kind7 scope. Each consumes the whole segment and sets no
            /// new scope.
            /// </summary>
            private bool TryResolveScheduleKeyword(global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                if (segment.Start < tokens.Length) {
                    string keyword = tokens[segment.Start].Text;
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, ReferenceNames.NameKeyword)) {
                        Emit(new EntityTokens.ScheduleNameOperator(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, ReferenceNames.ValueKeyword)) {
                        Emit(new EntityTokens.ScheduleValueAtOperator(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, ReferenceNames.NextValueKeyword)) {
                        Emit(new EntityTokens.ScheduleLookupOperator(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, ReferenceNames.TimeOfNextValueKeyword)) {
                        Emit(new EntityTokens.ScheduleValueAtTimeOperator(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, ReferenceNames.TimeUntilNextValueKeyword)) {
                        Emit(new EntityTokens.ScheduleValueAtIndexOperator(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, ReferenceNames.AverageValueKeyword)) {
                        Emit(new EntityTokens.ScheduleRangeOperator(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, ReferenceNames.MinimumValueKeyword)) {
                        Emit(new EntityTokens.ScheduleSumOperator(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, ReferenceNames.MaximumValueKeyword)) {
                        Emit(new EntityTokens.ScheduleAverageOperator(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Keywords after a Kind8 scope. Those that return an object or token (PrimaryToken,
            /// AssociatedObject, and SeizedResources FirstItem, LastItem and ItemAtIndex) consume
            /// one token, so the rest of the segment resolves in the new scope. The others consume
            /// the whole segment.
            /// </summary>
            private bool TryResolveTokenKeyword(int index, global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                if (segment.Start < tokens.Length) {
                    string keyword = tokens[segment.Start].Text;
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(keyword, "PrimaryToken")) {
                        Emit(new EntityTokens.PrimaryTokenFunction(depth, context));
                        result = new ResolveResult(Math.Min(index = index + 1, segment.NameEnd + 1), Operand.FromSource(Definitions.TokenDefinition.GetDefinition(context)));
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(keyword, "AssociatedObject")) {
                        Emit(new EntityTokens.AssociatedObjectFunction(depth, context));
                        result = new ResolveResult(Math.Min(index = index + 1, segment.NameEnd + 1), Operand.FromSource(Storage.ObjectDefinition.GetDefinition(context)));
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(keyword, "SequenceNumber")) {
                        Emit(new EntityTokens.SequenceNumberFunction(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(keyword, "IDNumber")) {
                        Emit(new EntityTokens.IdNumberFunction(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(keyword, "Name")) {
                        Emit(new EntityTokens.NameFunction(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(keyword, "ExecutionID")) {
                        Emit(new EntityTokens.ExecutionIdFunction(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(keyword, "TimeStarted")) {
                        Emit(new EntityTokens.TimeStartedFunction(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(keyword, "TimeInProcess")) {
                        Emit(new EntityTokens.TimeInProcessFunction(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(keyword, "SeizedResources")) {
                        // SeizedResources followed by an identifier selects a sub-function, and an
                        // unknown sub-name is claimed with a not-found error. Without a following
                        // identifier it emits the list function itself.
                        if (index < segment.NameEnd && tokens[index + 1].GetKind() == global::Xml.ArchiveEntryKind.Entry1) {
                            index++;
                            keyword = tokens[index].Text;
                            if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(keyword, "NumberItems")) {
                                Emit(new EntityTokens.SeizedResourcesNumberItemsFunction(depth));
                                result = new ResolveResult(segment.NameEnd + 1);
                                return true;
                            } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(keyword, "FirstItem")) {
                                Emit(new Visuals.SeizedResourcesFirstItemFunction(depth, context));
                                result = new ResolveResult(Math.Min(index = index + 1, segment.NameEnd + 1), Operand.FromSource(Storage.ObjectDefinition.GetDefinition(context)));
                                return true;
                            } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(keyword, "LastItem")) {
                                Emit(new Visuals.SeizedResourcesLastItemFunction(depth, context));
                                result = new ResolveResult(Math.Min(index = index + 1, segment.NameEnd + 1), Operand.FromSource(Storage.ObjectDefinition.GetDefinition(context)));
                                return true;
                            } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(keyword, "IndexOfItem")) {
                                Emit(new Visuals.SeizedResourcesIndexOfItemFunction(depth));
                                result = new ResolveResult(segment.NameEnd + 1);
                                return true;
                            } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(keyword, "ItemAtIndex")) {
                                Emit(new Visuals.SeizedResourcesItemAtIndexFunction(depth, context));
                                result = new ResolveResult(Math.Min(index = index + 1, segment.NameEnd + 1), Operand.FromSource(Storage.ObjectDefinition.GetDefinition(context)));
                                return true;
                            } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(keyword, "Contains")) {
                                Emit(new Visuals.SeizedResourcesContainsFunction(depth));
                                result = new ResolveResult(segment.NameEnd + 1);
                                return true;
                            } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(keyword, "CapacitySeizedOf")) {
                                Emit(new Visuals.SeizedResourcesCapacitySeizedOfFunction(depth));
                                result = new ResolveResult(segment.NameEnd + 1);
                                return true;
                            } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(keyword, "AggregateEfficiency")) {
                                Emit(new Visuals.SeizedResourcesAggregateEfficiencyFunction(depth));
                                result = new ResolveResult(segment.NameEnd + 1);
                                return true;
                            }
                            result = new ResolveResult(global::Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound());
                        } else {
                            Emit(new EntityTokens.SeizedResourcesFunction(depth));
                            result = new ResolveResult(segment.NameEnd + 1);
                        }
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Keywords after a Kind9 scope. Object-valued ones consume one token and scope either
            /// to the first element definition whose runtime type is exactly the target type
            /// (GetType() ==, so subclasses never match) or to the fixed object definition from
            /// GetOrCreate.
            /// </summary>
            private bool TryResolveStockOrderKeyword(int index, global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                if (segment.Start < tokens.Length) {
                    string keyword = tokens[segment.Start].Text;
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "Material")) {
                        Emit(new LogExpressions.MaterialFunction(depth, context));
                        result = new ResolveResult(Math.Min(index = index + 1, segment.NameEnd + 1), Operand.FromSource(Hosting.ElementDefinition.GetAllDefinitions(context).Find(candidate => candidate.GetType() == typeof(App.Inventory.MaterialDefinition))));
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "SourceInventory")) {
                        Emit(new LogExpressions.SourceInventoryFunction(depth, context));
                        result = new ResolveResult(Math.Min(index = index + 1, segment.NameEnd + 1), Operand.FromSource(Hosting.ElementDefinition.GetAllDefinitions(context).Find(candidate => candidate.GetType() == typeof(App.Inventory.InventoryDefinition))));
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "SourceSiteObject")) {
                        Emit(new LogExpressions.SourceSiteObjectFunction(depth, context));
                        result = new ResolveResult(Math.Min(index = index + 1, segment.NameEnd + 1), Operand.FromSource(Textures.FixedObjectDefinition.GetOrCreate(context)));
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "DestinationInventory")) {
                        Emit(new LogExpressions.DestinationInventoryFunction(depth, context));
                        result = new ResolveResult(Math.Min(index = index + 1, segment.NameEnd + 1), Operand.FromSource(Hosting.ElementDefinition.GetAllDefinitions(context).Find(candidate => candidate.GetType() == typeof(App.Inventory.InventoryDefinition))));
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "DestinationSiteObject")) {
                        Emit(new LogExpressions.DestinationSiteObjectFunction(depth, context));
                        result = new ResolveResult(Math.Min(index = index + 1, segment.NameEnd + 1), Operand.FromSource(Textures.FixedObjectDefinition.GetOrCreate(context)));
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "Quantity")) {
                        Emit(new LogExpressions.QuantityFunction2(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "LotID")) {
                        Emit(new LogExpressions.LotIdFunction(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Lists are searched in the model relative to definition and leave the CancelledState
            /// operand as the scope.
            /// </summary>
            private bool TryResolveList(string name, int index, Storage.ObjectDefinition definition, Storage.ObjectDefinition rootDefinition, bool emitRunSpace, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                ModelElements.ObjectList list = definition.FindElementInModel(name, definition);
                if (list != null) {
                    if (emitRunSpace) {
                        Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                    }
                    Emit(new ValueProviders.ListReferenceInstruction(list, depth));
                    result = new ResolveResult(index + 1, Operand.CancelledState);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Work schedules and exceptions (see FindSchedule) leave SkippedState as the scope.
            /// </summary>
            private bool TryResolveSchedule(string name, int index, Storage.ObjectDefinition definition, Storage.ObjectDefinition rootDefinition, bool emitRunSpace, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                Calendars.CalendarDefinition schedule = FindSchedule(definition, name);
                if (schedule != null) {
                    if (emitRunSpace) {
                        Emit(new ValueProviders.RunSpaceInstruction(rootDefinition, depth, null));
                    }
                    Emit(new ValueProviders.ScheduleReferenceInstruction(schedule, depth));
                    result = new ResolveResult(index + 1, Operand.SkippedState);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Coordinate keywords after a Kind5 scope. The token text is parsed case-insensitively
            /// as an XorYorZorLatorLong value.
            /// </summary>
            private bool TryResolveLocationKeyword(int index, global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                if (segment.Start <= tokens.Length - 1 && Enum.TryParse(tokens[segment.Start].Text, true, out Expressions.PositionGetter.XorYorZorLatorLong coordinate)) {
                    Emit(new Expressions.PositionGetter(depth, coordinate));
                    result = new ResolveResult(Math.Min(index = index + 1, segment.NameEnd + 1));
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Keywords after a Kind12 scope. Material and Entity consume one token and move the
            /// scope; the rest consume the whole segment.
            /// </summary>
            private bool TryResolveStockRequirementKeyword(int index, global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                if (segment.Start < tokens.Length) {
                    string keyword = tokens[segment.Start].Text;
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "IDNumber")) {
                        Emit(new LogExpressions.IdNumberFunction(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "Material")) {
                        Emit(new LogExpressions.MaterialArrayFunction(depth, context));
                        result = new ResolveResult(Math.Min(index = index + 1, segment.NameEnd + 1), Operand.FromSource(Hosting.ElementDefinition.GetAllDefinitions(context).Find(candidate => candidate.GetType() == typeof(App.Inventory.MaterialDefinition))));
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "Quantity")) {
                        Emit(new LogExpressions.QuantityArrayFunction(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "UnreservedQuantity")) {
                        Emit(new LogExpressions.UnreservedQuantityFunction(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "HitCount")) {
                        Emit(new LogExpressions.HitCountFunction(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "Entity")) {
                        Emit(new LogExpressions.EntityArrayStoreFunction(depth, context));
                        result = new ResolveResult(Math.Min(index = index + 1, segment.NameEnd + 1), Operand.FromSource(Storage.ObjectDefinition.GetDefinition(context)));
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Keywords after a Kind13 scope. StockQuant scopes to the first element definition of
            /// exact type StockQuantDefinition, and StockRequirement scopes to BlockedState.
            /// </summary>
            private bool TryResolveStockReservationKeyword(int index, global::Xml.ExpressionParser.TokenSegment segment, global::Schedules.Token2[] tokens, int depth, out ResolveResult result) {
                result = default(ResolveResult);
                if (segment.Start < tokens.Length) {
                    string keyword = tokens[segment.Start].Text;
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "IDNumber")) {
                        Emit(new LogExpressions.IdNumberFunction2(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "Type")) {
                        Emit(new LogExpressions.TypeFunction(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "Quantity")) {
                        Emit(new LogExpressions.QuantityFunction(depth));
                        result = new ResolveResult(segment.NameEnd + 1);
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "StockQuant")) {
                        Emit(new LogExpressions.StockQuantFunction(depth, context));
                        result = new ResolveResult(Math.Min(index = index + 1, segment.NameEnd + 1), Operand.FromSource(Hosting.ElementDefinition.GetAllDefinitions(context).Find(candidate => candidate.GetType() == typeof(Allocation.StockQuantDefinition))));
                        return true;
                    } else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(keyword, "StockRequirement")) {
                        Emit(new LogExpressions.StockRequirementFunction(depth));
                        result = new ResolveResult(Math.Min(index = index + 1, segment.NameEnd + 1), Operand.BlockedState);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Moves operators from the top of the stack to output while their ArgumentCount is at
            /// least priority. Unary operators need strictly more, so an incoming operator of equal
            /// priority leaves a pending unary one in place. Example: priority 20 with operators
            /// 12, 21, 25 (top last) moves 25 and 21, then 12 stops the loop. A parameter-counted
            /// operator (units digit 9) popped with too few parameters aborts with its message,
            /// already removed from the stack.
            /// </summary>
            private string PopOperators(int priority) {
                for (int i = operators.Count - 1; i >= 0; i--) {
                    ModelHelpers.Operation operation = operators[i];
                    bool pop = operation.ArgumentCount >= priority;
                    if (operation.IsUnary) {
                        pop = operation.ArgumentCount > priority;
                    }
                    if (!pop) {
                        break;
                    }
                    operators.RemoveAt(i);
                    if (operation.ArgumentCount % 10 == 9 && operation is ModelHelpers.IParameterCountable countable && countable.ParameterCount < countable.NumberRequiredParameters) {
                        return (countable as ModelHelpers.IParameterMessageSource)?.TooFewParametersMessage ?? global::Localization.ResourceStrings.ErrorInvalidNumberOfParameters();
                    }
                    // Each moved operator is told its output position before it is added, and its
                    // ResultCount is added to stackDepth.
                    operation.NotifyAddedToInstructionStackAt(output.Count);
                    output.Add(operation);
                    stackDepth += operation.ResultCount;
                }
                return null;
            }

            /// <summary>
            /// Routes an instruction by the units digit of its ArgumentCount. A 0 marks an operand,
            /// which goes straight to output and can raise maxStackDepth. Anything else is an
            /// operator: it first pops pending operators of equal or higher priority, then waits on
            /// the stack. Example: emitting 13 while 15 is pending moves 15 to output first.
            /// </summary>
            private string Emit(ModelHelpers.Operation instruction) {
                bool isOperand = instruction.ArgumentCount % 10 == 0;
                string error = null;
                if (isOperand) {
                    output.Add(instruction);
                    stackDepth += instruction.ResultCount;
                    if (stackDepth > maxStackDepth) {
                        maxStackDepth = stackDepth;
                    }
                } else {
                    error = PopOperators(instruction.ArgumentCount);
                    if (error != null) {
                        return error;
                    }
                    operators.Add(instruction);
                }
                return null;
            }

            /// <summary>
            /// Either an error (ErrorMessage set, Instructions null) or a postfix array.
            /// InstructionCount carries the count given to the second constructor, which
            /// TranslateTokens fills with maxStackDepth.
            /// </summary>
            internal struct CompileResult {
                public CompileResult(string error) {
                    ErrorMessage = error;
                    InstructionCount = 0;
                    Instructions = null;
                }
                public CompileResult(int count, ModelHelpers.Operation[] instructions) {
                    this.ErrorMessage = null;
                    InstructionCount = count;
                    Instructions = instructions;
                }
                public string ErrorMessage;
                public int InstructionCount;
                public ModelHelpers.Operation[] Instructions;
            }

            /// <summary>
            /// Outcome of resolving a name: an error with an optional priority and NextIndex -1, or
            /// the index of the first unconsumed token with the scope for what follows.
            /// default(ResolveResult) has no error and NextIndex 0. The Try methods return it only
            /// together with false, and callers read result only after true.
            /// </summary>
            private struct ResolveResult {
                public readonly string ErrorText;
                public readonly int NextIndex;
                public readonly int ErrorPriority;
                public readonly Operand NextScope;

                public ResolveResult(string error) {
                    ErrorText = error;
                    ErrorPriority = 0;
                    NextIndex = -1;
                    NextScope = Operand.NullSource;
                }
                /// <summary>
                /// The priority lets ResolveIdentifier prefer this error over errors from other
                /// scopes in its chain. In this file only the priority-1 errors for Kind1 scopes
                /// use it.
                /// </summary>
                public ResolveResult(string error, int priority) {
                    ErrorText = error;
                    ErrorPriority = priority;
                    NextIndex = -1;
                    NextScope = Operand.NullSource;
                }
                /// <summary>
                /// Success whose following scope is Operand.NullSource.
                /// </summary>
                public ResolveResult(int nextIndex) {
                    ErrorText = null;
                    ErrorPriority = 0;
                    NextIndex = nextIndex;
                    NextScope = Operand.NullSource;
                }

                public ResolveResult(int nextIndex, Operand nextScope) {
                    ErrorText = null;
                    ErrorPriority = 0;
                    NextIndex = nextIndex;
                    NextScope = nextScope;
                }
            }

            /// <summary>
            /// Result of FindFunction: whether a function was found, its name and info, and the
            /// token index after its path.
            /// </summary>
            private struct StateLookupResult {
                public int NextPosition;
                public string StateName;
                public bool Found;
                public global::App.Collections.FunctionInfo StateInfo;
            }

            /// <summary>
            /// Result of FindExpressionFunction. PropertyMatch is null when nothing matched, and
            /// NextPropertyPosition is then the starting token.
            /// </summary>
            private struct PropertyLookupResult {
                public int NextPropertyPosition;
                public Properties2.ExpressionFunction PropertyMatch;
            }
        }

        /// <summary>
        /// Compiled form: the postfix instructions, the stack size needed to evaluate them, the
        /// source tokens for display and a precomputed static value. After construction only
        /// hasDynamicReferences changes, and only once, on first read.
        /// </summary>
        private class CompiledExpression : IExpressionNode {
            private readonly ModelHelpers.Operation[] instructions;
            private readonly int maxStackDepth;
            private readonly global::Schedules.Token2[] tokens;
            private readonly ExpressionValue staticValue;
            /// <summary>
            /// Per-thread scratch token list for the reparse in
            /// ToStringWithHighlightedInstructions. ThreadStatic gives each thread its own list, so
            /// threads never share one.
            /// </summary>
            [ThreadStatic]
            private static List<global::Schedules.Token2> cachedTokens;
            private bool? hasDynamicReferences;

            /// <summary>
            /// stackSize is the compiler's maximum stack depth. When the compiled range covers only
            /// part of allTokens, the range is copied, so tokens holds exactly what was compiled
            /// for later comparison; for example, first 2 and last 4 copy three tokens. staticValue
            /// is computed once here.
            /// </summary>
            public CompiledExpression(ModelHelpers.Operation[] compiledInstructions, int stackSize, global::Schedules.Token2[] allTokens, int first, int last) {
                instructions = compiledInstructions;
                maxStackDepth = stackSize;
                tokens = allTokens;
                staticValue = ComputeStaticValue(instructions);
                if (first != 0 || last != allTokens.Length - 1) {
                    tokens = new global::Schedules.Token2[last - first + 1];
                    for (int i = first; i <= last; i++) {
                        tokens[i - first] = allTokens[i];
                    }
                }
            }

            public override string ToString() {
                return ToStringWithHighlightedInstructions(null);
            }

            /// <summary>
            /// Rebuilds infix text from the postfix array using a stack of formatted operands. Each
            /// instruction pops its operands through the callback and pushes its own text with its
            /// ArgumentCount as priority. An operand gets one pair of parentheses for each nesting
            /// level it sits deeper than its consumer, one fewer under parameter-counted consumers.
            /// Example: an operand of priority 23 under an operator of 11 gets 2 - 1 = 1 pair.
            /// </summary>
            public string ToStringWithHighlightedInstructions(ModelHelpers.Operation instructionsToHighlight) {
                var formatStack = new Stack<FormatEntry>();
                for (int i = 0; i < instructions.Length; i++) {
                    var instruction = instructions[i];
                    string text = instruction.ToInfixString(() => {
                        var operand = formatStack.Pop();
                        int parentheses = operand.FormatPriority / 10 - instruction.ArgumentCount / 10;
                        if (instruction is ModelHelpers.IParameterCountable) {
                            parentheses--;
                        }

                        if (parentheses > 0) {
                            return string.Format("{0}{1}{2}", new string('(', parentheses), operand.FormattedText, new string(')', parentheses));
                        }

                        return operand.FormattedText;
                    }, instructionsToHighlight);

                    // An instruction that renders null text pushes nothing. Only the instruction
                    // equal to instructionsToHighlight is wrapped by WrapHighlight.
                    if (text != null) {
                        if (instructionsToHighlight != null && instruction.Equals(instructionsToHighlight)) {
                            text = Support.StringExtensions.WrapHighlight(text);
                        }
                        formatStack.Push(new FormatEntry {
                            FormattedText = text, FormatPriority = instruction.ArgumentCount
                        });
                    }
                }
                // Only the top entry becomes the result, with outer parentheses added for its own
                // nesting level. An empty stack gives string.Empty.
                if (formatStack.Count > 0) {
                    FormatEntry top = formatStack.Peek();
                    string result = top.FormattedText;

                    int outerParentheses = top.FormatPriority / 10;
                    if (outerParentheses > 0) {
                        result = new string('(', outerParentheses) + formatStack.Peek().FormattedText + new string(')', outerParentheses);
                    }
                    // Borrows the thread's buffer. The field is cleared while the buffer is in use
                    // and restored afterwards, so a reentrant call on this thread allocates a new
                    // list rather than clearing one in use.
                    List<global::Schedules.Token2> buffer = cachedTokens ?? new List<global::Schedules.Token2>();
                    buffer.Clear();
                    cachedTokens = null;
                    global::Xml.ExpressionParser.ParseResult parsed = global::Xml.ExpressionParser.Parse(result, buffer);
                    // The rebuilt text is reparsed. If it yields the same tokens as the source
                    // range, it is replaced by the parser's text form of those tokens; otherwise
                    // the rebuilt text is kept as it is.
                    if (parsed.GetTokens() != null && global::Xml.ExpressionParser.SameTokens(tokens, parsed.GetTokens())) {
                        result = global::Xml.ExpressionParser.ToText(parsed.GetTokens(), 0, parsed.GetTokens().Length - 1);
                    }
                    cachedTokens = buffer;
                    return result;
                }
                return string.Empty;
            }

            /// <summary>
            /// Evaluates without foreign access variables.
            /// </summary>
            public ExpressionValue GetExpressionValue(Calendars.ExecutionContext context, Storage.ObjectRunSpace objectRunSpace, LogExpressions.ElementRunSpace accessVariables, Dorvetec.DorvetecEnums.UnitType unitType, int unit, Calendars.UnitConversions conversions, bool joinEnforcedInInterface, global::Properties.IErrorReporter errorReporter) {
                return Evaluate(context, objectRunSpace, accessVariables, null, unitType, unit, conversions, joinEnforcedInInterface, errorReporter);
            }

            /// <summary>
            /// Same evaluation, with a second set of access variables for a foreign model.
            /// </summary>
            public ExpressionValue GetForeignExpressionValue(Calendars.ExecutionContext context, Storage.ObjectRunSpace objectRunSpace, LogExpressions.ElementRunSpace accessVariables, LogExpressions.ElementRunSpace foreignModelAccessVariables, Dorvetec.DorvetecEnums.UnitType unitType, int unit, Calendars.UnitConversions conversions, bool joinEnforcedInInterface, global::Properties.IErrorReporter errorReporter) {
                return Evaluate(context, objectRunSpace, accessVariables, foreignModelAccessVariables, unitType, unit, conversions, joinEnforcedInInterface, errorReporter);
            }

            /// <summary>
            /// Runs the postfix instructions on a value stack and returns stack[0]. A null
            /// instruction array yields 0. Beyond the static shortcut an error reporter is
            /// required. The stack is rented from the model run found for the run space and
            /// context, or allocated when there is none, and it is released in every case. A
            /// ReportFailedException stops evaluation and is reported against the instruction that
            /// was running.
            /// </summary>
            private ExpressionValue Evaluate(Calendars.ExecutionContext context, Storage.ObjectRunSpace objectRunSpace, LogExpressions.ElementRunSpace accessVariables, LogExpressions.ElementRunSpace foreignModelAccessVariables, Dorvetec.DorvetecEnums.UnitType unitType, int unit, Calendars.UnitConversions conversions, bool joinEnforcedInInterface, global::Properties.IErrorReporter errorReporter) {
                if (instructions == null) {
                    return new ExpressionValue(0d);
                }
                // Static values skip unit handling, so they are used only when no unit is
                // requested. A number evaluated with a unit still goes through the conversion at
                // the end.
                if (unitType == Dorvetec.DorvetecEnums.UnitType.Unspecified) {
                    ExpressionValue value = GetStaticValue(objectRunSpace);
                    if (value.ResultType != Dorvetec.ExpressionResultType.Any) {
                        return value;
                    }
                }

                if (errorReporter == null) {
                    throw new ArgumentNullException("errorReporter", "ExpressionEvaluator->GetValueOfExpression() - Invalid null 'errorReporter' argument.");
                }

                App.Experiments.ModelRun run = ModelHelpers.RandomStreamLocator.GetRandomStream(objectRunSpace, context);
                int? currentIndex = null;
                // A reporter that is already an InstructionErrorReporter is used directly, so it
                // is not wrapped a second time.
                Calendars.InstructionErrorReporter reporter = new Calendars.InstructionErrorReporter(errorReporter, this);
                if (errorReporter is Calendars.InstructionErrorReporter existingReporter) {
                    reporter = existingReporter;
                }

                // The stack has at least one slot per instruction. Example: maxStackDepth 3 with 5
                // instructions allocates 5 slots.
                int stackSize = Math.Max(maxStackDepth, instructions.Length);
                ExpressionValue[] stack = run != null ? run.RentExpressionStack(stackSize, context, objectRunSpace, reporter) : new ExpressionValue[stackSize];
                try {
                    int stackPointer = 0;
                    for (int i = 0; i < instructions.Length; i++) {
                        ModelHelpers.Operation instruction = instructions[i];
                        reporter.SetCurrentInstruction(instruction);
                        currentIndex = i;
                        ModelHelpers.Token2 step = instruction.Evaluate(objectRunSpace, context, accessVariables, foreignModelAccessVariables, ref stackPointer, stack, unitType, unit, conversions, joinEnforcedInInterface, reporter);
                        // Each instruction returns an extra offset that is added to the loop
                        // index; 0 continues with the next instruction, and larger values skip
                        // instructions.
                        i += step.GetValue();
                    }
                } catch (ReportFailedException ex) {
                    // currentIndex was set before the failing instruction ran, so the error is
                    // attributed to that instruction.
                    reporter.SetCurrentInstruction(instructions[currentIndex.Value]);
                    reporter.ReportError(ex.Message, context, objectRunSpace, foreignModelAccessVariables);
                } finally {
                    run?.ReleaseExpressionStack(stack);
                }

                // Numeric results are converted from the requested unit to base units with the
                // run's conversions, or with none when no run was found. Other result types are
                // returned as they are.
                if (stack[0].ResultType == Dorvetec.ExpressionResultType.Number) {
                    return new ExpressionValue(ComponentExtensions.UnitConversions.ToBaseUnits(unitType, unit, (ComponentExtensions.ICurrencyAware)run?.UnitConversions(), stack[0].GetNumber()));
                }

                return stack[0];
            }

            /// <summary>
            /// Each reference query scans every instruction and every node an instruction holds in
            /// Expressions, so references inside separately compiled sub-expressions count too. A
            /// null instruction array references nothing. The queries that follow share this shape.
            /// </summary>
            public bool MakesElementReference(LogExpressions.ModelElement element) {
                return instructions != null && instructions.Any(instruction => instruction.MakesElementReference(element) || instruction.Expressions.Any(argument => argument.MakesElementReference(element)));
            }

            public bool MakesPropertyReference(Properties2.PropertyDefinition property) {
                return instructions != null && instructions.Any(instruction => instruction.MakesPropertyReference(property) || instruction.Expressions.Any(argument => argument.MakesPropertyReference(property)));
            }

            public bool MakesPropertyReference(string propertyName, Type type) {
                return instructions != null && instructions.Any(instruction => instruction.MakesPropertyReference(propertyName, type) || instruction.Expressions.Any(argument => argument.MakesPropertyReference(propertyName, type)));
            }

            public bool MakesStateReference(Bindings.StateVariableDefinition state) {
                return instructions != null && instructions.Any(instruction => instruction.MakesStateReference(state) || instruction.Expressions.Any(argument => argument.MakesStateReference(state)));
            }

            public bool MakesListReference(ModelElements.ObjectList list) {
                return instructions != null && instructions.Any(instruction => instruction.MakesListReference(list) || instruction.Expressions.Any(argument => argument.MakesListReference(list)));
            }

            public bool MakesTableReference(Tables.BoundTable table) {
                return instructions != null && instructions.Any(instruction => instruction.MakesTableReference(table) || instruction.Expressions.Any(argument => argument.MakesTableReference(table)));
            }

            public bool MakesLookupTableReference(Calendars.LookupTable table) {
                return instructions != null && instructions.Any(instruction => instruction.MakesLookupTableReference(table) || instruction.Expressions.Any(argument => argument.MakesLookupTableReference(table)));
            }

            public bool MakesChangeoverMatrixReference(Recording.ChangeoverMatrix matrix) {
                return instructions != null && instructions.Any(instruction => instruction.MakesChangeoverMatrixReference(matrix) || instruction.Expressions.Any(argument => argument.MakesChangeoverMatrixReference(matrix)));
            }

            public bool MakesTokenDefinitionReference(Definitions.TokenDefinition token) {
                return instructions != null && instructions.Any(instruction => instruction.MakesTokenDefinitionReference(token) || instruction.Expressions.Any(argument => argument.MakesTokenDefinitionReference(token)));
            }

            public bool MakesObjectDefinitionReference(Storage.ObjectDefinition definition) {
                return instructions != null && instructions.Any(instruction => instruction.MakesObjectDefinitionReference(definition) || instruction.Expressions.Any(argument => argument.MakesObjectDefinitionReference(definition)));
            }

            public bool MakesExpressionFunctionReference(Properties2.ExpressionFunction function) {
                return instructions != null && instructions.Any(instruction => instruction.MakesExpressionFunctionReference(function) || instruction.Expressions.Any(argument => argument.MakesExpressionFunctionReference(function)));
            }

            public bool MakesInputParameterReference(Properties2.InputParameter parameter) {
                return instructions != null && instructions.Any(instruction => instruction.MakesInputParameterReference(parameter) || instruction.Expressions.Any(argument => argument.MakesInputParameterReference(parameter)));
            }

            public bool MakesElementFunctionReference(string functionName) {
                return instructions != null && instructions.Any(instruction => instruction.MakesElementFunctionReference(functionName) || instruction.Expressions.Any(argument => argument.MakesElementFunctionReference(functionName)));
            }

            public bool MakesTransferPointReference(ModelElements.ExternalNodeElement transferPoint) {
                return instructions != null && instructions.Any(instruction => instruction.MakesTransferPointReference(transferPoint) || instruction.Expressions.Any(argument => argument.MakesTransferPointReference(transferPoint)));
            }

            public bool MakesScheduleReference(Calendars.CalendarDefinition schedule) {
                return instructions != null && instructions.Any(instruction => instruction.MakesScheduleReference(schedule) || instruction.Expressions.Any(argument => argument.MakesScheduleReference(schedule)));
            }

            /// <summary>
            /// Same scan as the reference queries: true when any instruction or nested node needs a
            /// run space to evaluate.
            /// </summary>
            public bool RequiresRunSpaceToEvaluate() {
                return instructions != null && instructions.Any(instruction => instruction.RequiresRunSpaceToEvaluate() || instruction.Expressions.Any(argument => argument.RequiresRunSpaceToEvaluate()));
            }

            /// <summary>
            /// Stops at the first instruction, or nested node, that needs fixups.
            /// </summary>
            public bool NeedsFixups {
                get {
                    foreach (ModelHelpers.Operation instruction in instructions) {
                        if (instruction.NeedsFixups || instruction.Expressions.Any(argument => argument.NeedsFixups)) {
                            return true;
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// Hands each instruction, then each node it holds, to the collector in instruction
            /// order. A null instruction array collects nothing.
            /// </summary>
            public void CollectReferencedObjects(global::PropertyGrid.IReferenceCollector collector) {
                if (instructions != null) {
                    foreach (ModelHelpers.Operation instruction in instructions) {
                        instruction.CollectReferencedObjects(collector);
                        foreach (IExpressionNode argument in instruction.Expressions) {
                            argument.CollectReferencedObjects(collector);
                        }
                    }
                }
            }

            /// <summary>
            /// A static table reference is cloned and bound to the caller's run space on every
            /// call, so the shared static value itself never gets a run space. Other static values
            /// are returned as they are.
            /// </summary>
            private ExpressionValue GetStaticValue(Storage.ObjectRunSpace runSpace) {
                if (staticValue.ResultType == Dorvetec.ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference) {
                    global::Localization.ResolvedReference reference = staticValue.GetTableRow().Clone();
                    reference.SetTableOwnerRunSpace(runSpace);
                    return new ExpressionValue(reference);
                }
                return staticValue;
            }

            /// <summary>
            /// Recognises the few instruction shapes whose value is known at compile time and
            /// returns ExpressionValue.Any for everything else: a single number, color or string
            /// literal; a RunSpaceInstruction followed by a NamedTableRowSet without a keyword; and
            /// three number literals followed by ColorFromRgb. Colors become their ARGB integer
            /// stored as a double. For example, red 255, green 0, blue 0 gives 0xFFFF0000, which is
            /// -65536 as a signed int.
            /// </summary>
            private static ExpressionValue ComputeStaticValue(ModelHelpers.Operation[] compiled) {
                if (compiled == null) {
                    return ExpressionValue.Any;
                }

                if (compiled.Length == 1) {
                    ModelHelpers.Operation instruction = compiled[0];
                    if (instruction is ValueProviders.NumberLiteral) {
                        double number = (instruction as ValueProviders.NumberLiteral).GetValue();
                        return new ExpressionValue(number);
                    } else if (instruction is Expressions.ColorConstant) {
                        int argb = (instruction as Expressions.ColorConstant).ColorValue.ToArgb();
                        return new ExpressionValue((double)argb);
                    } else if (instruction is ValueProviders.StringLiteral) {
                        return new ExpressionValue((instruction as ValueProviders.StringLiteral).GetText());
                    }

                } else if (compiled.Length == 2) {
                    ModelHelpers.Operation instruction = compiled[0];
                    ModelHelpers.Operation instruction2 = compiled[1];
                    if (instruction is ValueProviders.RunSpaceInstruction && instruction2 is Visuals.NamedTableRowSet) {
                        Tables.BoundTable table = (instruction2 as Visuals.NamedTableRowSet).TableWithoutKeyword;
                        if (table != null) {
                            // The static table reference is created without a run space;
                            // GetStaticValue adds one for each call.
                            return new ExpressionValue(new global::Localization.ResolvedReference(table, (ModelElements.RepeatingPropertyDefinition)null, (Storage.ObjectRunSpace)null, (LogExpressions.ElementRunSpace)null));
                        }
                    }
                } else if (compiled.Length == 4) {
                    ModelHelpers.Operation instruction = compiled[0];
                    ModelHelpers.Operation instruction2 = compiled[1];
                    ModelHelpers.Operation instruction3 = compiled[2];
                    ModelHelpers.Operation instruction4 = compiled[3];
                    if (instruction4 is Instructions.ColorFromRgb) {
                        double? red = (instruction as ValueProviders.NumberLiteral)?.GetValue();
                        double? green = (instruction2 as ValueProviders.NumberLiteral)?.GetValue();
                        double? blue = (instruction3 as ValueProviders.NumberLiteral)?.GetValue();

                        // Any component that is not a number literal leaves the value dynamic.
                        if (red != null && green != null && blue != null) {
                            // Components are truncated toward zero, so 12.7 becomes 12.
                            int redValue = (int)red.Value;
                            int greenValue = (int)green.Value;
                            int blueValue = (int)blue.Value;

                            int argb = System.Drawing.Color.FromArgb(redValue, greenValue, blueValue).ToArgb();
                            return new ExpressionValue((double)argb);
                        }
                    }
                }
                return ExpressionValue.Any;
            }

            /// <summary>
            /// NaN signals that the expression has no static numeric value.
            /// </summary>
            public double StaticValue {
                get {
                    ExpressionValue value = GetStaticValue(null);
                    if (value.ResultType == Dorvetec.ExpressionResultType.Number) {
                        return value.GetNumber();
                    }
                    return double.NaN;
                }
            }

            /// <summary>
            /// null when there is no static string value.
            /// </summary>
            public string StaticStringValue {
                get {
                    ExpressionValue value = GetStaticValue(null);
                    if (value.ResultType == Dorvetec.ExpressionResultType.String) {
                        return value.GetString();
                    }
                    return null;
                }
            }

            /// <summary>
            /// The table behind a static table reference, or null.
            /// </summary>
            public Tables.BoundTable StaticTableValue {
                get {
                    ExpressionValue value = GetStaticValue(null);
                    if (value.ResultType == Dorvetec.ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference) {
                        return value.GetTableRow().GetTable();
                    }
                    return null;
                }
            }

            /// <summary>
            /// Scope of the last instruction, meaning what the whole expression ends on. A null
            /// instruction array gives NullSource.
            /// </summary>
            public Operand EndingScope {
                get {
                    if (instructions != null) {
                        return instructions[instructions.Length - 1].Scope;
                    }
                    return Operand.NullSource;
                }
            }

            /// <summary>
            /// The name of what the formula ends on (a table, an element or a definition); null when
            /// it ends on a value.
            /// </summary>
            public string ReferencedName {
                get {
                    // Checked in the order table, model element, definition. Any other source,
                    // including none, gives null.
                    object source = EndingScope.Source;
                    if (source is Tables.BoundTable table) {
                        return table.Name;
                    }
                    if (source is LogExpressions.ModelElement element) {
                        return element.InstanceName;
                    }
                    if (source is Hosting.ElementDefinition definition) {
                        return definition.Name;
                    }
                    return null;
                }
            }

            /// <summary>
            /// The table the formula ends on, if it ends on one.
            /// </summary>
            public Tables.BoundTable ReferencedTable {
                get {
                    return EndingScope.Source as Tables.BoundTable;
                }
            }

            /// <summary>
            /// Computed on first read and stored; true when any instruction is classified Dynamic.
            /// Nested argument nodes are not examined.
            /// </summary>
            public bool HasDynamicReferences {
                get {
                    if (!hasDynamicReferences.HasValue) {
                        bool dynamic = false;
                        if (instructions != null) {
                            foreach (ModelHelpers.Operation instruction in instructions) {
                                if (instruction.Classification == ModelHelpers.InstructionClassification.Dynamic) {
                                    dynamic = true;
                                    break;
                                }
                            }
                        }
                        hasDynamicReferences = dynamic;
                    }
                    return hasDynamicReferences.Value;
                }
            }

            /// <summary>
            /// True only for exactly two instructions: one of exact type RunSpaceInstruction
            /// (subclasses do not match), followed by a property reference whose property is of
            /// type TProperty.
            /// </summary>
            public bool IsSimpleParentPropertyReference<TProperty>() where TProperty : Properties2.PropertyDefinition {
                if (instructions != null && instructions.Length == 2 && instructions[0].GetType() == typeof(ValueProviders.RunSpaceInstruction) && instructions[1] is Expressions.PropertyReferenceExpression reference && Properties2.PropertyInstance.IsOfType<TProperty>(reference.GetProperty())) {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Same shape test with a NamedTableRowSet in the middle. It needs exactly three
            /// instructions, with exact types required for the first two.
            /// </summary>
            public bool IsSimpleTablePropertyReference<T>(Tables.BoundTable table) where T : Properties2.PropertyDefinition {
                if (instructions != null && instructions.Length == 3 && instructions[0].GetType() == typeof(ValueProviders.RunSpaceInstruction) && instructions[1].GetType() == typeof(Visuals.NamedTableRowSet) && instructions[2] is Expressions.PropertyReferenceExpression reference && Properties2.PropertyInstance.IsOfType<T>(reference.GetProperty())) {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Formatted operand text paired with the ArgumentCount of the instruction that
            /// produced it, which the parenthesis rule compares.
            /// </summary>
            private struct FormatEntry {
                public string FormattedText;
                public int FormatPriority;
            }
        }

        /// <summary>
        /// Ten named levels, 0 through 9, in ascending order.
        /// </summary>
        public struct ExpressionPriority {
            public const int PriorityLowest = 0;
            public const int PriorityLow = 1;
            public const int PriorityMedium = 2;
            public const int PriorityHigh = 3;
            public const int PriorityCritical = 4;
            public const int PriorityTop = 5;
            public const int PriorityMax = 6;
            public const int PriorityMaxPlusOne = 7;
            public const int PriorityReserved = 8;
            public const int PriorityLimit = 9;
        }
    }
}
