/*
 * Holds an index expression compiled once against a definition and turns it into a 1-based array
 * index at run time.
 */
using Dorvetec;

namespace Properties {
	internal struct ExpressionBinding {
		private readonly string expressionText;
		private readonly Expressions2.IExpressionNode _StateExpression;
		private readonly string expressionError;

		public ExpressionBinding(string expText, Storage.ObjectDefinition definition, ModelElements.ConnectionArgument searchModel) {
			this.expressionText = expText;
			this.expressionError = null;
			this._StateExpression = null;
			// Empty text is not compiled and records the invalid-index error instead.
			if (string.IsNullOrEmpty(this.expressionText)) {
				this.expressionError = Localization.ResourceStrings.ErrorInvalidIndexValue();
			}
			else {
				string errorText;
				this._StateExpression = Expressions2.ExpressionCompiler.Compile(this.expressionText, definition, (Properties2.PropertyInstance)searchModel, false, true, true, out errorText);
				this.expressionError = errorText;
			}
		}

		/// <summary>
		/// Shows the compiled expression when compilation succeeded, otherwise the raw text.
		/// </summary>
		public string DisplayText {
			get {
				return this.Expression?.ToString() ?? this.expressionText;
			}
		}

		public readonly Expressions2.IExpressionNode Expression {
			get {
				return this._StateExpression;
			}
		}

		public readonly string CompileError {
			get {
				return this.expressionError;
			}
		}

		/// <summary>
		/// Returns -1 for no expression, a non-number result, or a value outside 1 to the
		/// dimension's size. The cast truncates, so 2.7 with size 5 gives 2, while 0 or 6 give -1.
		/// </summary>
		public int ResolveIndex(int dimension, Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, Bindings.StateInstance stateInstance, IErrorReporter eve) {
			// Look up Expression Value
			if (!string.IsNullOrEmpty(this.expressionText) && this.Expression != null) {
				Expressions2.ExpressionValue ri = this.Expression.GetExpressionValue(context, runSpace, null, Dorvetec.DorvetecEnums.UnitType.Unspecified, 0, runSpace != null ? ((LogExpressions.ElementRunSpace)runSpace).GetRunContext().UnitConversions() : null, false, eve);
				int output = -1;
				if (ri.ResultType == Dorvetec.ExpressionResultType.Number) {
					output = (int)(double)ri;
				}
				// Look up State Variable
				if (output < 1 || output > stateInstance.GetStateVariable().Definition.GetDimensionSize((uint)dimension, stateInstance)) {
					return -1;
				}
				return output;
			}
			return -1;

		}
	}
}
