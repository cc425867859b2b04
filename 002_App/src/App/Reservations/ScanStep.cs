namespace App.Reservations
{
	/// <summary>
	/// Definition of the Scan step.
	/// </summary>
    [Dorvetec.Containers.StepCategory("Common Steps")]

    internal class ScanStep : global::Definitions.SingletonStepDefinition<ScanStep>
	{
        /// <summary>
        /// Constructor for step definition.
        /// </summary>
        /// <param name="projectRepository">Repository containing definition.</param>
        public ScanStep(global::Constraints.ServiceContainer projectRepository)
                : base("Scan", projectRepository)
        {
			this.SetDescription(global::Localization.ResourceStrings.StepDescriptionScan());

			// The condition is true when it evaluates above zero. The default "0.0" means a token
			// waits until the model changes something that makes it hold.
			global::Storage.ExpressionProperty conditionExprProp = new global::Storage.ExpressionProperty("Condition")
			{
				DisplayName = global::Localization.ResourceStrings.ScanConditionDisplayName(),
				Description = global::Localization.ResourceStrings.ScanConditionDescription(),
                CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "0.0",
                RequiredValue = false,
            };
			this.GetRootPropertyGroup().Add(conditionExprProp);
		}

        /// <summary>
        /// Creates an instance using this definition-as-a-template.
        /// </summary>
        /// <param name="name">The name of the new instance.</param>
        /// <returns>The newly created instance.</returns>
        public override global::Bindings.ObjectInstance CreateInstance(string name)
		{
			return new ScanStepInstance(name, this.Context);
		}
	}

    /// <summary>
	/// Custom step instance, containing actual definition, property values, and the logic.
	/// </summary>
	internal class ScanStepInstance : global::Definitions.SeededDefinitionBase<ScanStep>
	{
        #region Instance bindings to step definition properties. Used to speed up execution.
		private global::Storage.NumericExpression condition;
        #endregion

		public ScanStepInstance(string name, global::Constraints.ServiceContainer projectRepository)
			: base(name, projectRepository)
		{
        }

		/// <summary>
		/// Looks up properties by name, binding to them to optimize future use.
		/// </summary>
		protected override void BindToPropertyInstances()
        {
			// The "as" cast leaves the condition null if the property name stops matching
			// "Condition" in ScanStep.
			this.SetCondition(this.propertyGroup.Find(x => x.Name == "Condition", global::AllocationModel.FactoryFlag.Flag0) as global::Storage.NumericExpression);
			base.BindToPropertyInstances();
		}

		/// <summary>
		/// Gets the Condition value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public global::Storage.NumericExpression Condition()
		{
			return this.condition;
		}

		/// <summary>
		/// Sets the Condition value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		private void SetCondition(global::Storage.NumericExpression value)
		{
			this.condition = value;
		}

		/// <summary>
		/// Executes when the step needs to run.
		/// </summary>
		/// <param name="executionContext">The process execution context.</param>
		public override void Execute(global::Definitions.TokenRunSpace2 executionContext)
		{
            if (executionContext.TraceFlag)
            {
                string trace = string.Format(global::Localization.ResourceStrings.ScanStepEvaluatingScanCondition(), this.Condition().GetExpressionText(executionContext, executionContext.ParentRunSpace));
                executionContext.traceMethod(executionContext, global::Localization.ScopeKind.Scope0, trace);
            }

            // The condition is evaluated against the parent run space, which is the same scope
            // that PendingWatch.IsConditionMet uses when it rechecks.
            double conditionValue = this.Condition().Evaluate(executionContext, executionContext.ParentRunSpace);

            // Only a strictly positive value releases the token. Zero and negative values, and NaN
            // because it fails the comparison, all make the token wait.
            if (conditionValue > 0)
            {
                if (executionContext.TraceFlag)
                {
                    executionContext.traceMethod(executionContext, global::Localization.ScopeKind.Scope0, global::Localization.ResourceStrings.ScanStepReleasingToken());
                }

                PrimaryExit.Execute(executionContext, false);
                return;
            }

            if (executionContext.TraceFlag)
            {
                executionContext.traceMethod(executionContext, global::Localization.ScopeKind.Scope0, global::Localization.ResourceStrings.ScanStepWaitingForScanCondition());
            }

            // The step does not complete here. The token stays parked under the run context's
            // watch until a recheck finds the condition met.
            ((LogExpressions.ElementRunSpace)executionContext).GetRunContext().AddPendingWatch(executionContext, this.Condition());
		}
	}
}
