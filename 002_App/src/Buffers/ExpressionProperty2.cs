/*
 * Holds one named expression for a data-source owner: the raw text, the compiled node and the last
 * compile error. Setting text compiles it against the owner's model definition, or against the
 * associated object instance's definition with a query-helper resolver. It then replaces the text
 * with the compiled node's rendering and notifies the display container and the owning
 * DataSourceExpressions. Evaluate falls back to static values when no runtime context is given,
 * and to the raw text when plain text is allowed. Every path goes through owner.GetOwner(), whose
 * Context is cast directly to Visuals.ModelContext during compilation.
 */
using System;
using App.Geometry;
using App.Tools;
using Calendars;
using Decorations;
using Experimentation;
using Expressions2;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;
using ReferenceResolver = Properties2.ReferenceResolver;
using ExpressionValueMode = Dorvetec.DorvetecEnums.ExpressionValueMode;

namespace Buffers
{
    internal class ExpressionProperty2
    {
        private readonly DataSourceExpressions owner;
        private readonly string                name;
        private readonly string                description;
        private readonly ExpressionValueMode   valueMode;
        private readonly bool                  allowPlainText;
        private          string                expressionText;
        /// <summary>
        /// Null when nothing is set or compilation failed; when non-null, its ToString is the text
        /// this property reports and saves.
        /// </summary>
        private          IExpressionNode       compiledExpression;
        /// <summary>
        /// Null means no error; it is also cleared when a failed compile is accepted as plain text.
        /// </summary>
        private          string                errorMessage;

        public ExpressionProperty2(DataSourceExpressions owner, string name, string description, ExpressionValueMode valueMode, bool allowPlainText = false)
        {
            this.owner = owner;
            this.name = name;
            this.description = description;
            this.valueMode = valueMode;
            this.allowPlainText = allowPlainText;
        }

        public string Label
        {
            get { return name; }
        }

        /// <summary>
        /// Prefers the compiled node's rendering, so the normalized form is what the grid shows and
        /// XML stores; the raw text shows only when compilation failed or is absent.
        /// </summary>
        public string GetExpressionText()
        {
            if (compiledExpression != null)
                return compiledExpression.ToString();
            return expressionText;
        }

        public void SetExpressionText(string value)
        {
            // Recompiles when the text differs, when no compiled node exists yet (so a failed text
            // is retried), or when the owner forces recompilation; the same text with an existing
            // node changes nothing and sends no notifications.
            if (expressionText != value || compiledExpression == null || owner.GetOwner().InForceRecompileExpressions)
            {
                // Both flags are captured before the fields are overwritten, so the check further
                // down can tell whether the error state appeared or cleared.
                bool hadError = errorMessage != null;
                bool textChanged = expressionText != value;
                expressionText = value;
                errorMessage = null;
                // Clearing skips compilation and drops any earlier compiled expression.
                if (expressionText == null)
                {
                    compiledExpression = null;
                    owner.NotifyExpressionChanged(this, textChanged);
                    return;
                }

                // The direct cast throws InvalidCastException if the owner's Context is not a
                // ModelContext.
                ObjectDefinition definition = ((Visuals.ModelContext)owner.GetOwner().Context).Definition();
                ReferenceResolver resolver = null;
                // With an associated instance, names resolve against that instance's definition,
                // and the model definition supplies the resolver.
                if (owner.GetOwner().AssociatedObjectInstance != null)
                {
                    definition = (ObjectDefinition)owner.GetOwner().AssociatedObjectInstance.Definition;
                    resolver = ((Visuals.ModelContext)owner.GetOwner().Context).Definition().GetQueryHelper();
                }

                compiledExpression = ExpressionCompiler.Compile(expressionText, definition, resolver, false, false, true, out errorMessage);
                // When plain text is allowed, a failed compile is not an error: the raw text stays
                // and HasExpression and Evaluate use it.
                if (compiledExpression == null && allowPlainText)
                    errorMessage = null;

                // The container is invalidated on every recompile, even when nothing visible
                // changed.
                IDisplayContainer container = owner.GetOwner() as IDisplayContainer;
                if (container != null)
                    (owner.GetOwner().Context as Visuals.ModelContext)?.Invalidate(container);

                if (compiledExpression != null)
                    expressionText = compiledExpression.ToString();

                // A Modified change is raised only on a real edit or an error-state flip;
                // recompiling the same bad text with the same error raises none.
                if (textChanged || (errorMessage != null && !hadError) || (errorMessage == null && hadError))
                {
                    IDisplayContainer changedContainer = owner.GetOwner() as IDisplayContainer;
                    if (changedContainer != null)
                        owner.GetOwner().Context.NotifyChanged(changedContainer, ChangeTracker.ChangeKind.Modified, true);
                }

                // After a compile the owner is always told with true, while the clearing path
                // above passes textChanged.
                owner.NotifyExpressionChanged(this, true);
            }
        }

        public string GetErrorMessage()
        {
            return errorMessage;
        }

        public bool HasExpression
        {
            // && binds tighter than ||, so plain text counts only when allowed and not blank.
            get { return compiledExpression != null || allowPlainText && !string.IsNullOrWhiteSpace(GetExpressionText()); }
        }

        public IExpressionNode GetCompiledExpression()
        {
            return compiledExpression;
        }

        /// <summary>
        /// Because the stored text is already normalized, this recompiles only when no compiled
        /// node exists or the owner's force-recompile flag is set.
        /// </summary>
        public void Refresh()
        {
            SetExpressionText(expressionText);
        }

        /// <summary>
        /// The grid item reads and writes through this object, so edits take the full compile path
        /// and the error text is shown live; propertyName overrides the item's key.
        /// </summary>
        public TreeItem CreateGridProperty(TreeItem parent, string displayName = null, Func<bool> isEnabled = null, string propertyName = null)
        {
            return new TreeItem(propertyName ?? name, parent, GetExpressionText(), string.Empty,
                                Dorvetec.PropertyGridFeel.editWithAutoCompleteJustForStatusObjects, description,
                                new DelegatedProperty<string>(() => GetExpressionText(), value => SetExpressionText(value), null, null,
                                                              () => errorMessage, isEnabled, null, null, null))
                   {
                       DisplayName = displayName ?? string.Empty
                   };
        }

        public ExpressionValue Evaluate(ExecutionContext context, ObjectRunSpace runSpace)
        {
            if (GetCompiledExpression() == null)
            {
                if (allowPlainText && !string.IsNullOrWhiteSpace(GetExpressionText()))
                    return (ExpressionValue)GetExpressionText();
                return ExpressionValue.Any;
            }

            // Without a context or run space, compile-time static values are used; Text mode falls
            // back to the static string, then the text, then an empty string.
            if (context == null || runSpace == null)
            {
                switch (valueMode)
                {
                    case ExpressionValueMode.Numeric:
                        return (ExpressionValue)GetCompiledExpression().StaticValue;
                    case ExpressionValueMode.Text:
                        return (ExpressionValue)(GetCompiledExpression().StaticStringValue ?? GetExpressionText() ?? string.Empty);
                    default:
                        return (ExpressionValue)GetCompiledExpression().StaticValue;
                }
            }

            ExpressionValue result;
            try
            {
                // Failures that surface as either exception type below are reported as runtime
                // warnings and turned into Any, so one bad expression does not stop the caller.
                result = GetCompiledExpression().GetExpressionValue(context, runSpace, null, default(Dorvetec.DorvetecEnums.UnitType), 0, null, false, new ThrowingReporter());
            }
            catch (ReportFailedException ex)
            {
                IGridObject gridObject = owner.GetOwner() as IGridObject;
                // The class name is empty when the owner is not an IGridObject.
                string className = gridObject == null ? "" : gridObject.GetGridObjectClassName();
                RuntimeWarningReporter.ReportRuntimeWarning(ex, className, GetExpressionText() ?? string.Empty, runSpace);
                result = ExpressionValue.Any;
            }
            catch (GalteZa.DorvetecRuntimeException ex)
            {
                IGridObject gridObject = owner.GetOwner() as IGridObject;
                string className = gridObject == null ? "" : gridObject.GetGridObjectClassName();
                RuntimeWarningReporter.ReportRuntimeWarning(ex, className, GetExpressionText() ?? string.Empty, runSpace);
                result = ExpressionValue.Any;
            }
            return result;
        }
    }
}
