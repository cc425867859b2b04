/*
 * Holds one editable expression of a data-source row: its text, its compiled form and its current
 * error message. SetExpression is the central path. It compiles the text against the owner's
 * object definition and normalises the text. It then raises change notifications, runs extra
 * column checks for status chart owners, and marks or clears grid property errors. The property
 * grid reaches it through CreateEditorItem, whose delegates route reads, writes and error text
 * back into this object. CreateEditorItem also sets editKind from the label, which
 * ValidateExpression and the error marking read, so it needs to run before later edits.
 * EvaluateExpression turns the compiled node into a runtime value, with fallbacks when no compiled
 * node or run context exists.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using App.Geometry;
using App.Tools;
using Bindings;
using Calendars;
using Decorations;
using Experimentation;
using Expressions2;
using ModelElements;
using Nodes;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Storage;
using ValueProviders;
using Visuals;
using Localization;
using Tables;
using ExecutionContext = Calendars.ExecutionContext;
using ObjectDefinition = Storage.ObjectDefinition;
using ReferenceResolver = Properties2.ReferenceResolver;
using PropertyKind = Decorations.PropertyKind;

namespace Buffers
{
    /// <summary>
    /// Each instance belongs to one DataSourceExpressions, which it asks for the owning object and
    /// notifies through NotifyTableChanged whenever a recompile runs.
    /// </summary>
    internal class ExpressionProperty
    {
        /// <summary>
        /// Only stores values; nothing is compiled until SetExpression or Refresh runs, so
        /// GetCompiledExpression returns null before that.
        /// </summary>
        public ExpressionProperty(DataSourceExpressions expressions, string propertyName, string propertyDescription, ExpressionValueMode mode, PropertyKind propertyKind, bool defaulted = false)
        {
            source = expressions;
            name = propertyName;
            description = propertyDescription;
            valueMode = mode;
            isDefaulted = defaulted;
            kind = propertyKind;
        }

        public string Name => name;

        /// <summary>
        /// Prefers the compiled node's text over the raw text, so after a successful compile the
        /// result is the normalised form; otherwise it is the last text set, which may be null.
        /// </summary>
        public string GetExpressionString()
        {
            IExpressionNode? expr = compiledExpression;
            if (expr == null)
            {
                return expressionText;
            }
            return expr.ToString();
        }

        public void SetExpression(string value)
        {
            // Recompiles when the text differs, when no compiled node exists yet, or when the
            // owner forces recompilation or the source shows table references; otherwise setting
            // the same text again does nothing, not even notifications.
            if (expressionText != value || compiledExpression == null || source.GetOwner().InForceRecompileExpressions || source.showTableRefs)
            {
                // Captured before anything changes, so the notification below can fire when an
                // error appears or disappears even if the text stays the same.
                bool hadError = error != null;
                bool textChanged = expressionText != value;
                expressionText = value;
                error = null;

                // Without expression text there is nothing to compile
                if (expressionText == null)
                {
                    // The error was already cleared and the table is told before returning, but no
                    // change notification to the context is raised on this path.
                    compiledExpression = null;
                    source.NotifyTableChanged(this);
                    return;
                }
                // Names resolve against the model's own definition by default; when the owner is
                // tied to an object instance they resolve against that instance's definition, with
                // the model definition's query helper as resolver.
                ObjectDefinition context = ((ModelContext)source.GetOwner().Context).Definition();
                ReferenceResolver resolver = null;
                if (source.GetOwner().AssociatedObjectInstance != null)
                {
                    context = (ObjectDefinition)source.GetOwner().AssociatedObjectInstance.Definition;
                    resolver = ((ModelContext)source.GetOwner().Context).Definition().GetQueryHelper();
                }
                // The error message comes back through the out parameter; a null result means the
                // compile failed.
                compiledExpression = ExpressionCompiler.Compile(expressionText, context, resolver, false, false, true, out error);
                // if a defaulted expression failed then we ignore the error
                if (compiledExpression == null && isDefaulted)
                {
                    // With the error suppressed, a defaulted property with uncompilable text shows
                    // no error, and HasExpression still reports true while its text is non-blank.
                    error = null;
                }
                // Invalidation runs on every recompile, whether or not anything visible changed.
                IDisplayContainer container = source.GetOwner() as IDisplayContainer;
                if (container != null)
                {
                    (source.GetOwner().Context as ModelContext)?.Invalidate(container);
                }
                if (compiledExpression != null)
                {
                    // Rewrites the stored text to the compiler's form; textChanged was computed
                    // earlier, so this rewrite alone never triggers the notification below.
                    expressionText = compiledExpression.ToString();
                }
                // Notifies only when the typed text differed or the error state flipped, e.g.
                // unchanged text that now has an error where none existed before.
                if ((textChanged || (error != null && !hadError) || (error == null && hadError)) && source.GetOwner() is IDisplayContainer changedContainer)
                {
                    source.GetOwner().Context.NotifyChanged(changedContainer, ChangeTracker.ChangeKind.Modified, true);
                }
                DataSourceLink? link = null;
                // Only the three status chart owners, recognised by runtime type name, supply a
                // DataSourceLink; for any other owner no column validation happens.
                if (source.GetOwner().GetType().Name == "StatusPlotObject")
                {
                    link = ((StatusChartPlot)source.GetOwner()).GetPropertyManager();
                }
                else if (source.GetOwner().GetType().Name == "StatusPieObject")
                {
                    link = ((StatusChartDisplay)source.GetOwner()).GetDataSourceLink();
                }
                else if (source.GetOwner().GetType().Name == "StatusBarObject")
                {
                    link = ((StatusChartBar)source.GetOwner()).DataSourceLink;
                }
                if (link != null)
                {
                    // The validation result replaces the stored error, including any message set
                    // by the compiler above.
                    error = ValidateExpression(link);
                }
                // For grid owners the error is recorded or cleared under the label matching
                // editKind; any kind other than the four listed leaves the grid untouched.
                if (source.GetOwner() is IGridObject gridObject && error != null)
                {
                    if (editKind == PropertyKind.Text)
                    {
                        (source.GetOwner().Context as ModelContext)?.Definition().SetPropertyError(gridObject, ResourceStrings.TextKindLabel());
                    }
                    else if (editKind == PropertyKind.Time)
                    {
                        (source.GetOwner().Context as ModelContext)?.Definition().SetPropertyError(gridObject, ResourceStrings.TimeKindLabel());
                    }
                    else if (editKind == PropertyKind.Number)
                    {
                        (source.GetOwner().Context as ModelContext)?.Definition().SetPropertyError(gridObject, ResourceStrings.NumericKindLabel());
                    }
                    else if (editKind == PropertyKind.Boolean)
                    {
                        (source.GetOwner().Context as ModelContext)?.Definition().SetPropertyError(gridObject, ResourceStrings.BooleanKindLabel());
                    }
                } 
                else if (source.GetOwner() is IGridObject gridObject2 && error == null) 
                {
                    if (editKind == PropertyKind.Text)
                    {
                        (source.GetOwner().Context as ModelContext)?.Definition().ClearPropertyError(gridObject2, ResourceStrings.TextKindLabel());
                    }
                    else if (editKind == PropertyKind.Time)
                    {
                        (source.GetOwner().Context as ModelContext)?.Definition().ClearPropertyError(gridObject2, ResourceStrings.TimeKindLabel());
                    }
                    else if (editKind == PropertyKind.Number)
                    {
                        (source.GetOwner().Context as ModelContext)?.Definition().ClearPropertyError(gridObject2, ResourceStrings.NumericKindLabel());
                    }
                    else if (editKind == PropertyKind.Boolean)
                    {
                        (source.GetOwner().Context as ModelContext)?.Definition().ClearPropertyError(gridObject2, ResourceStrings.BooleanKindLabel());
                    }
                }
                // Runs on every recompile path, so the owning source hears about each attempt,
                // whether it succeeded or not.
                source.NotifyTableChanged(this);
            }
        }

        public string GetError() => error;

        /// <summary>
        /// True when compilation succeeded, or when a defaulted property still has non-blank text
        /// even though it failed to compile.
        /// </summary>
        [MemberNotNullWhen(true, new string[] { "ExpressionString" })]
        public bool HasExpression => compiledExpression != null || (isDefaulted && !string.IsNullOrWhiteSpace(GetExpressionString()));

        public IExpressionNode GetCompiledExpression() => compiledExpression;

        /// <summary>
        /// Because the text is unchanged, this only recompiles when no compiled node exists or one
        /// of the forced-recompile conditions holds.
        /// </summary>
        public void Refresh() => SetExpression(expressionText);

        /// <summary>
        /// Returns null when the expression suits the current editKind, or a localized message
        /// otherwise.
        /// </summary>
        public string ValidateExpression(DataSourceLink link)
        {
            // Takes everything after the first dot as the column name; e.g. "Orders.Qty" gives
            // "Qty". With no dot, IndexOf returns -1, so the whole text is used; a null expression
            // gives a null name.
            string columnName = GetExpressionString()?.Substring(GetExpressionString().IndexOf(".")+1);
            // Text ending in a dot leaves nothing to check, so it counts as valid.
            if (columnName == "")
            {
                return null;
            }
            bool isTableColumn = false;
            bool isStateColumn = false;
            string tableName = "";

            // Without a linked table nothing can be checked and the expression is accepted; with
            // one, the table name must appear somewhere in the text.
            if (link.Table != null)
            {
                tableName = link.Table.Name;
                if (!(GetExpressionString()?.Contains(tableName) ?? false))
                {
                    return ResourceStrings.TableNotReferencedError();
                }
            }
            else
            {
                return null;
            }
            // Table columns are searched first, and the model's states only when no column has
            // that name, so a column wins over a state with the same name.
            if (link.Table?.Columns.Where((ITableColumn x) => ((IPropertyDefinition)x).Name == columnName).Count()>0)
            {
                isTableColumn = true;
            }
            else if (link.Table?.GetModel().GetStates().Where(x => x.Name == columnName).Count()>0)
            {
                isStateColumn = true;
            }
            if (!(isTableColumn || isStateColumn))
            {
                return ResourceStrings.ColumnNotFoundError();
            }
            else if (isTableColumn)
            {
                var list = link.Table?.Columns?.Where((ITableColumn x) => ((IPropertyDefinition)x).Name == columnName).ToList();
                if (list == null)
                {
                    return ResourceStrings.ColumnNotFoundError();
                }
                var column = (link.Table?.Columns as TableModel)?.GetProperties().Where(x => x.Name == columnName).FirstOrDefault();

                // Text and Number editors both need a NumericProperty column; any other column
                // type is rejected as not numeric.
                if (editKind == PropertyKind.Text || editKind == PropertyKind.Number)
                {
                    if (column is NumericProperty)
                    {
                        return null;
                    }
                    return ResourceStrings.ColumnNotNumericError();
                }
                else if ((editKind == PropertyKind.Time) && (source.GetOwner().GetType().Name == "StatusPlotObject"))
                {
                    if (column is NumericProperty)
                    {
                        if (((NumericProperty)column).GetUnitType() != NumericProperty.NumericPropertyUnitType.Time)
                        {
                            return ResourceStrings.ColumnNotTimeError();
                        }
                        return null;

                    }
                    return ResourceStrings.ColumnNotNumericError();
                }
            }
            else if (isStateColumn)
            {
                var list = link.Table?.GetModel().GetStates().Where(x => x.Name == columnName).ToList();
                if (list == null)
                {
                    return ResourceStrings.ColumnNotFoundError();
                }
                var column = link.Table?.GetModel().GetStates().Where(x => x.Name == columnName).FirstOrDefault();
                // For states, Time is again only checked for a plot owner, which needs a DateTime
                // state whose unit for parameter -1 is Time.
                if (editKind == PropertyKind.Time)
                {
                    if (source.GetOwner().GetType().Name == "StatusPlotObject")
                    {
                        if (column?.DataType != NumericDataType.DateTime)
                        {
                            return ResourceStrings.ColumnNotTimeError();
                        }
                        else if (column?.DataType == NumericDataType.DateTime)
                        {
                            if (column.GetUnitTypeForParameter(-1) != UnitType.Time)
                            {
                                return ResourceStrings.ColumnNotTimeError();
                            }
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (editKind == PropertyKind.Text || editKind == PropertyKind.Number)
                {
                    // Real, Integer and DateTime states are all accepted for Text and Number
                    // editors; anything else, including a null state, gets the not-numeric
                    // message.
                    switch (column?.DataType)
                    {
                        case NumericDataType.Real:
                            return null;
                        case NumericDataType.Integer:
                            return null;
                        case NumericDataType.DateTime:
                            return null;
                        default:
                            break;
                    }
                    return ResourceStrings.ColumnNotNumericError();
                }
            } 
            return null;
        }

        /// <summary>
        /// editKind is chosen by comparing the label with the localized kind labels; an
        /// unrecognised or null label leaves editKind as it was.
        /// </summary>
        public TreeItem CreateEditorItem(TreeItem parent, string label = null, string displayName = null, Func<bool> isEnabled = null, string fallbackName = null, Func<string[]> getTableColumnsFunc = null, Func<string> extraFunc = null)
        {
            if (label == ResourceStrings.TextKindLabel())
            {
                editKind = PropertyKind.Text;
            }
            else if (label == ResourceStrings.TimeKindLabel())
            {
                editKind = PropertyKind.Time;
            }
            else if (label == ResourceStrings.BooleanKindLabel())
            {
                editKind = PropertyKind.Boolean;
            }
            else if (label == ResourceStrings.NumericKindLabel())
            {
                editKind = PropertyKind.Number;
            }
            // The row shows label, else fallbackName, else the property name, and its
            // DelegatedProperty routes grid reads to GetExpressionString, writes to SetExpression
            // and error display to the stored error.
            return new TreeItem(label ?? fallbackName ?? name, parent, GetExpressionString(), string.Empty, Dorvetec.PropertyGridFeel.list, description, new DelegatedProperty<string>(GetValue, SetValue, null, getTableColumnsFunc, GetErrorText, isEnabled, null, null, null)) { DisplayName = (displayName ?? string.Empty) };
        }

        /// <summary>
        /// Without a compiled node, non-blank text is returned as the value itself and blank text
        /// gives ExpressionValue.Any.
        /// </summary>
        public ExpressionValue EvaluateExpression(ExecutionContext context, ObjectRunSpace runSpace)
        {
            if (GetCompiledExpression() == null)
            {
                if (!string.IsNullOrWhiteSpace(GetExpressionString()))
                {
                    return GetExpressionString();
                }
                return ExpressionValue.Any;
            }
            // Without both a context and a run space nothing is evaluated: the mode picks the
            // node's static value or its text, and any other mode falls back to the static value.
            if (context == null || runSpace == null)
            {
                return valueMode switch
                {
                    ExpressionValueMode.StaticValue => GetCompiledExpression().StaticValue,
                    ExpressionValueMode.ExpressionText => GetCompiledExpression().ToString() ?? GetExpressionString() ?? string.Empty,
                    _ => GetCompiledExpression().StaticValue
                };
            }
            // Failures of the two caught kinds become runtime warnings carrying the expression
            // text, and the caller gets ExpressionValue.Any instead of an exception.
            try
            {
                return GetCompiledExpression().GetExpressionValue(context, runSpace, null, UnitType.Unspecified, 0, null, false, new ThrowingReporter());
            }
            catch (ReportFailedException ex)
            {
                RuntimeWarningReporter.ReportRuntimeWarning(ex, ResourceStrings.ExpressionEvaluationWarning(), GetExpressionString() ?? string.Empty, runSpace);
                return ExpressionValue.Any;
            }
            catch (DorvetecRuntimeException ex2)
            {
                RuntimeWarningReporter.ReportRuntimeWarning(ex2, ResourceStrings.ExpressionEvaluationWarning(), GetExpressionString() ?? string.Empty, runSpace);
                return ExpressionValue.Any;
            }
        }

        private string GetValue() => GetExpressionString();

        private void SetValue(string value) => SetExpression(value);

        private string GetErrorText() => error;

        public string? lastMessage;

        /// <summary>
        /// Set by CreateEditorItem, or by any caller since it is public; read by SetExpression and
        /// ValidateExpression to choose which checks and grid labels apply.
        /// </summary>
        public PropertyKind editKind;

        private readonly DataSourceExpressions source;

        private readonly string name;

        private readonly string description;

        private readonly ExpressionValueMode valueMode;

        private readonly bool isDefaulted;

        private readonly PropertyKind kind;

        /// <summary>
        /// The text last set, rewritten to the compiled form after a successful compile.
        /// </summary>
        private string expressionText;

        private IExpressionNode? compiledExpression;

        /// <summary>
        /// Null means no error; set by compilation or by ValidateExpression, and exposed through
        /// GetError and the editor's error text.
        /// </summary>
        private string? error;

    }
}
