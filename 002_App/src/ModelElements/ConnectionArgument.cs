using System;
using Bindings;
using Definitions;

namespace ModelElements
{
    /// <summary>
    /// Value of a state reference property: the name of a state, optionally with indices, and the
    /// state definition it names.
    /// </summary>
    internal class ConnectionArgument : UnitizedNumericProperty, Properties.IErrorReporter
    {
        private StateVariableDefinition state;

        private int parameterIndex = -1;

        // For a state of a table ("Table.State"), the expression naming the table, which gives
        // the row of the table that the object or token references.
        private Expressions2.IExpressionNode tableRow;

        // For a state of a token class ("Token.State"): the state is looked up in the token.
        private bool tokenState;

        public ConnectionArgument(StateReferenceProperty definition, TableRow row) : base(definition, row)
        {
        }

        /// <summary>
        /// The index expressions written after the state name ("Name[i, j]"), one per dimension,
        /// compiled against the owning model; null when the value names no index.
        /// </summary>
        public Properties.ExpressionBinding[] DefaultIndexValues { get; set; }

        /// <summary>
        /// The state the name refers to; null until resolved.
        /// </summary>
        public StateVariableDefinition GetExpression() => state;

        public StateVariableDefinition GetStateVariable() => state;

        public void SetStateVariable(StateVariableDefinition value) => state = value;

        /// <summary>
        /// The state name without its index and parameter parts ("Name[1,2]" and "Name.Rate" give
        /// "Name").
        /// </summary>
        public string GetExpressionText()
        {
            var text = StringValue ?? string.Empty;
            var end = text.IndexOfAny(new[] { '[', '.' });
            return (end >= 0 ? text.Substring(0, end) : text).Trim();
        }

        /// <summary>
        /// The parameter of the state the value names ("Speed.Rate" names parameter Rate of
        /// Speed); -1 for the state value itself.
        /// </summary>
        public int GetParameterIndex() => parameterIndex;

        /// <summary>
        /// The expression errors are reported for while this value is resolved: its index
        /// expression (the first dimension's); null for a state named without indices.
        /// </summary>
        public Expressions2.IExpressionNode ExpressionEvaluator => DefaultIndexValues != null && DefaultIndexValues.Length > 0 ? DefaultIndexValues[0].Expression : null;

        /// <summary>
        /// The compiled index expressions of an arrayed state, one per dimension; empty when the

        /// value names none.
        /// </summary>
        public Properties.ExpressionBinding[] GetIndexBindings() => DefaultIndexValues ?? Array.Empty<Properties.ExpressionBinding>();

        /// <summary>
        /// The run-time state the value names, for the object whose values are read
        /// (<paramref name="runSpace"/>): a value naming a parent property is followed first, and
        /// the state is looked up in <paramref name="searchModel"/> when given (for a table's state,
        /// the row of the table the context references), then in the object whose values held the
        /// name and its parents. <paramref name="boundElement"/> is the
        /// object run space the state was found in (null when not found). The state is the same
        /// for every row, so <paramref name="rowIndex"/> does not change the result.
        /// </summary>
        public StateInstance ResolveState(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, int rowIndex, out Storage.ObjectRunSpace boundElement, LogExpressions.ElementRunSpace searchModel)
        {
            boundElement = null;
            Storage.ObjectRunSpace values = runSpace;
            ConnectionArgument source = ResolveInstance(context, runSpace, ref values) as ConnectionArgument;
            StateVariableDefinition target = source?.state;
            if (target == null)
                return null;
            Storage.ObjectRunSpace owner = values ?? runSpace;
            if (searchModel == null && source.tokenState)
                searchModel = context as TokenRunSpace2;
            if (searchModel == null && source.tableRow != null)
                searchModel = source.tableRow.GetExpressionValue(context, owner, null, Dorvetec.DorvetecEnums.UnitType.Unspecified, 0, owner?.GetRunContext().UnitConversions(), false, source).ResolveElement(context, owner, null, source);
            StateInstance found = FindStateIn(searchModel, target);
            if (found != null)
            {
                boundElement = searchModel as Storage.ObjectRunSpace ?? searchModel.ParentRunSpace;
                return found;
            }
            for (Storage.ObjectRunSpace current = values ?? runSpace; current != null; current = current.ParentRunSpace)
            {
                found = FindStateIn(current, target);
                if (found != null)
                {
                    boundElement = current;
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// As <see cref="ResolveState"/>, for callers that only need the state.
        /// </summary>
        public object ResolveValue(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace searchModel)
        {
            return ResolveState(context, runSpace, -1, out Storage.ObjectRunSpace _, searchModel);
        }

        private static StateInstance FindStateIn(LogExpressions.ElementRunSpace runSpace, StateVariableDefinition target)
        {
            if (runSpace?.StateRunSpaces == null)
                return null;
            foreach (StateInstance instance in runSpace.StateRunSpaces)
            {
                if (instance != null && ReferenceEquals(instance.GetStateVariable()?.Definition, target))
                    return instance;
            }
            return null;
        }

        /// <summary>
        /// Splits "Name[i, j].Param" into its index expressions (top-level commas inside the
        /// brackets) and parameter name; false when the brackets do not match.
        /// </summary>
        private static bool TrySplitIndexAndParameter(string text, out System.Collections.Generic.List<string> indices, out string parameter)
        {
            indices = null;
            parameter = null;
            int open = text.IndexOf('[');
            int rest = 0;
            if (open >= 0)
            {
                indices = new System.Collections.Generic.List<string>();
                int depth = 0;
                int start = open + 1;
                int close = -1;
                for (int i = open; i < text.Length && close < 0; i++)
                {
                    char c = text[i];
                    if (c == '[' || c == '(')
                        depth++;
                    else if (c == ']' || c == ')')
                    {
                        depth--;
                        if (depth == 0)
                            close = i;
                    }
                    else if (c == ',' && depth == 1)
                    {
                        indices.Add(text.Substring(start, i - start).Trim());
                        start = i + 1;
                    }
                }
                if (close < 0)
                    return false;
                indices.Add(text.Substring(start, close - start).Trim());
                rest = close + 1;
            }
            int dot = text.IndexOf('.', rest);
            if (dot >= 0 && (open < 0 || dot > open))
                parameter = text.Substring(dot + 1).Trim();
            return true;
        }

        /// <summary>
        /// Resolves the state name among the states of the owning model; the index part is kept
        /// in the text and read at run time.
        /// </summary>
        public override string CompileValue()
        {
            state = null;
            var name = GetExpressionText();
            if (string.IsNullOrEmpty(name) || name == GetDefinition().NullString)
                return GetDefinition().RequiredValue && string.IsNullOrEmpty(name) ? Localization.ResourceStrings.ErrorPropertyValueIsRequired() : null;
            var model = GetOwningModel();
            if (model == null)
                return null;
            state = model.GetStates().FindState(name);
            parameterIndex = -1;
            DefaultIndexValues = null;
            tableRow = null;
            var text = StringValue;
            // "Table.State" names a state of the table, held by each of its rows.
            Tables.BoundTable table = state == null ? model.GetScheduleHelper().FindTable(name) : null;
            if (table != null)
            {
                text = text.Substring(text.IndexOf('.') + 1);
                var end = text.IndexOfAny(new[] { '[', '.' });
                state = table.GetModel().FindState((end >= 0 ? text.Substring(0, end) : text).Trim());
                tableRow = new Properties.ExpressionBinding(name, model, this).Expression;
            }
            // "Token.State" names a state of a token class, held by the token the value is read for.
            TokenDefinition token = state == null && table == null ? model.GetTokenDefinitions().Find(name) : null;
            if (tokenState = token != null)
                state = token.GetStates().FindState((text = text.Substring(text.IndexOf('.') + 1)).Split('[', '.')[0].Trim());
            if (state == null)
                return Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound();
            if (!TrySplitIndexAndParameter(text, out var indices, out var parameter))
                return Localization.ResourceStrings.ErrorInvalidIndexValue();
            if (!string.IsNullOrEmpty(parameter))
            {
                parameterIndex = state.GetParameterIndex(parameter);
                if (parameterIndex < 0)
                    return Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound();
            }
            if (indices != null)
            {
                DefaultIndexValues = new Properties.ExpressionBinding[indices.Count];
                for (int i = 0; i < indices.Count; i++)
                {
                    DefaultIndexValues[i] = new Properties.ExpressionBinding(indices[i], model, this);
                    if (DefaultIndexValues[i].CompileError != null)
                        return DefaultIndexValues[i].CompileError;
                }
            }
            return null;

        }
    }
}
