/*
 * Presents one log expression as a read-only PropertyDescriptor, so a property grid or other
 * component-model consumer can show it like an ordinary property. The property name comes from the
 * expression, while the display name and value type are asked of the expression each time they are
 * read. Reading the value hands the expression and settings to the component, which must evaluate
 * it.
 */
using System;
using System.ComponentModel;
using Descriptors;
using PropertyGrid;

namespace Properties2
{
	internal class ExpressionPropertyDescriptor<TExpression, TInstance>: PropertyDescriptor, IExpressionPropertyDescriptor where TExpression: LogExpressionBase where TInstance: IExpressionEvaluator<TExpression>
	{
		private readonly TExpression FExpression;
		private readonly IStatisticsSettings FSettings;
		/// <summary>
		/// The null passed to the base constructor means the property carries no attributes.
		/// </summary>
		public ExpressionPropertyDescriptor(TExpression expression, IStatisticsSettings settings): base(expression.GetExpressionName(), null)
		{
			FExpression = expression;
			FSettings = settings;
		}

		public override string DisplayName => FExpression.GetDisplayName(FSettings);

		public override Type ComponentType => typeof(TInstance);

		public override bool IsReadOnly => true;

		public override Type PropertyType => FExpression.GetDataType();

		public override bool CanResetValue(object component)
		{
			return false;
		}

		/// <summary>
		/// Components that do not implement the evaluator interface for this expression type get
		/// null rather than an exception.
		/// </summary>
		public override object GetValue(object component)
		{
			if (component is IExpressionEvaluator<TExpression> evaluator)
				return evaluator.GetExpressionValue(FExpression, FSettings);

			return null;
		}

		public override void ResetValue(object component)
		{ }

		/// <summary>
		/// Writes are silently ignored, which matches IsReadOnly being true.
		/// </summary>
		public override void SetValue(object component, object value)
		{ }

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
	}
}
