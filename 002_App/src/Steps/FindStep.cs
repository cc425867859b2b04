/*
 * Searches over one or more integer index variables for the combination that either first makes a
 * numeric expression positive or minimises or maximises it. The definition declares a main index
 * variable with start and end bounds, a repeating table of further index variables with the same
 * three columns, a search type and the search expression. Execute builds an IndexRange for each
 * index variable that resolves. It then nests loops over those ranges depth-first through
 * SetFirstMatchState or SetBestMatchState, writing each trial index without notification before
 * evaluating the expression. Afterwards it writes back the winning indices, sets the token's
 * row-reference value and sends the token out the Found or NotFound exit.
 */
using Tables;
namespace Steps
{
	using System;
	using System.Collections.Generic;
	using AllocationModel;
	using Bindings;
	using ComponentExtensions;
	using Constraints;
	using DataTable2;
	using Definitions;
	using Descriptors;
	using Expressions2;
	using Localization;
	using ModelElements;
	using Properties;
	using Properties2;
	using Dorvetec.Containers;
	using Storage;
	using Xml;

	[StepCategory("Common Steps")]
	internal class FindStep : SingletonStepDefinition<FindStep>
	{
		/// <summary>
		/// The base call adds a second exit named NotFound, and the lines below rename the default
		/// exit to Found. So in Execute, PrimaryExit is Found and AlternateExit is NotFound.
		/// </summary>
		public FindStep(ServiceContainer container) : base("Find", container, (OutputName: "NotFound", OutputDisplayName: ResourceStrings.FindNotFoundExitDisplayName(), OutputDescription: ResourceStrings.FindNotFoundExitDescription()))
		{
			this.SetDescription(ResourceStrings.StepDescriptionFind());
			this.GetExitConnector().Name = "Found";
			this.GetExitConnector().DisplayName = ResourceStrings.FindFoundExitDisplayName();
			this.GetExitConnector().Description = ResourceStrings.FindFoundExitDescription();
			// The search both writes and reads this variable, hence AssigningReading and
			// assignable. It is optional, and Execute drops an unresolved variable from the
			// search.
			StateReferenceProperty t1 = new StateReferenceProperty("IndexVariableName")
			{
				DisplayName = ResourceStrings.FindIndexVariableNameDisplayName(),
				Description = ResourceStrings.FindIndexVariableNameDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic
			};
			t1.SetReferenceType(Dorvetec.DorvetecEnums.StateReferenceType.AssigningReading);
			t1.DefaultString = string.Empty;
			t1.RequiredValue = false;
			t1.SetIsAssignable(true);
			StateReferenceProperty t2 = t1;
			// With the default bounds of 1 and 2, the main index takes two trial values, 1 then 2.
			ExpressionProperty t3 = new ExpressionProperty("StartingIndex")
			{
				DisplayName = ResourceStrings.FindStartingIndexDisplayName(),
				Description = ResourceStrings.FindStartingIndexDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "1",
				RequiredValue = false
			};
			ExpressionProperty t4 = new ExpressionProperty("EndingIndex")
			{
				DisplayName = ResourceStrings.FindEndingIndexDisplayName(),
				Description = ResourceStrings.FindEndingIndexDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "2",
				RequiredValue = false
			};
			// Each table row holds three columns in the order they are added below: variable name,
			// starting index, ending index. Execute and GetPropertyForLoad read them by position
			// 0, 1 and 2, so that Add order is relied upon.
			RepeatingPropertyDefinition t5 = new RepeatingPropertyDefinition("IndexVariables", this)
			{
				DisplayName = ResourceStrings.FindIndexVariablesDisplayName(),
				Description = ResourceStrings.FindIndexVariablesDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				RequiredValue = false
			};
			StateReferenceProperty t6 = new StateReferenceProperty("IndexVariablesIndexVariableName")
			{
				DisplayName = ResourceStrings.FindIndexVariableNameDisplayName(),
				Description = ResourceStrings.FindIndexVariableNameDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic
			};
			t6.SetReferenceType(Dorvetec.DorvetecEnums.StateReferenceType.AssigningReading);
			t6.DefaultString = string.Empty;
			t6.RequiredValue = false;
			t6.SetIsAssignable(true);
			StateReferenceProperty t7 = t6;
			ExpressionProperty t8 = new ExpressionProperty("IndexVariablesStartingIndex")
			{
				DisplayName = ResourceStrings.FindStartingIndexDisplayName(),
				Description = ResourceStrings.FindStartingIndexDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "1",
				RequiredValue = false
			};
			ExpressionProperty t9 = new ExpressionProperty("IndexVariablesEndingIndex")
			{
				DisplayName = ResourceStrings.FindEndingIndexDisplayName(),
				Description = ResourceStrings.FindEndingIndexDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "2",
				RequiredValue = false
			};
			t5.Definitions.Add(t7);
			t5.Definitions.Add(t8);
			t5.Definitions.Add(t9);
			EnumProperty t10 = new EnumProperty("SearchType", typeof(Dorvetec.DorvetecEnums.FindSearchType))
			{
				DisplayName = ResourceStrings.FindSearchTypeDisplayName(),
				Description = ResourceStrings.FindSearchTypeDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = Dorvetec.DorvetecEnums.FindSearchType.First.ToString()
			};
			// The expression is evaluated once per index combination. Under First, a value greater
			// than zero counts as a match. Under MinimumValue and MaximumValue, the value itself
			// is compared.
			ExpressionProperty t11 = new ExpressionProperty("SearchExpression")
			{
				DisplayName = ResourceStrings.FindSearchExpressionDisplayName(),
				Description = ResourceStrings.FindSearchExpressionDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "0.0",
				RequiredValue = false
			};
			this.GetRootPropertyGroup().Add(t2);
			this.GetRootPropertyGroup().Add(t3);
			this.GetRootPropertyGroup().Add(t4);
			this.GetRootPropertyGroup().Add(t5);
			this.GetRootPropertyGroup().Add(t10);
			this.GetRootPropertyGroup().Add(t11);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new FindStepInstance(name, this.Context);
		}
	}

	internal class FindStepInstance : SeededDefinitionBase<FindStep>
	{
		public FindStepInstance(string name, ServiceContainer container) : base(name, container)
		{
		}

		protected override void BindToPropertyInstances()
		{
			this.IndexVariableName = this.propertyGroup.Find(pi => pi.Name == "IndexVariableName", FactoryFlag.Flag0) as ConnectionArgument;
			this.StartingIndex = this.propertyGroup.Find(pi => pi.Name == "StartingIndex", FactoryFlag.Flag0) as NumericExpression;
			this.EndingIndex = this.propertyGroup.Find(pi => pi.Name == "EndingIndex", FactoryFlag.Flag0) as NumericExpression;
			this.IndexVariables = this.propertyGroup.Find(pi => pi.Name == "IndexVariables", FactoryFlag.Flag0) as RepeatGroup;
			this.SearchType = this.propertyGroup.Find(pi => pi.Name == "SearchType", FactoryFlag.Flag0) as EnumGridProperty;
			this.SearchExpression = this.propertyGroup.Find(pi => pi.Name == "SearchExpression", FactoryFlag.Flag0) as NumericExpression;
			base.BindToPropertyInstances();
		}

		public ConnectionArgument IndexVariableName { get; private set; }

		public NumericExpression StartingIndex { get; private set; }

		public NumericExpression EndingIndex { get; private set; }

		public Tables.RepeatGroup IndexVariables { get; private set; }

		public EnumGridProperty SearchType { get; private set; }

		public NumericExpression SearchExpression { get; private set; }

		/// <summary>
		/// Maps property names from older saved files onto current properties while loading. Any
		/// other name goes to the base lookup.
		/// </summary>
		public override PropertyInstance GetPropertyForLoad(string name, XmlReadContext context)
		{
			// Files before version 102 stored the repeating table under RepeatingIndexVariables,
			// so it loads into IndexVariables.
			if (context.GetFileVersion() < 102 && StringExtensions.IsSameIgnoreCaseAlt(name, "RepeatingIndexVariables"))
			{
				return this.IndexVariables;
			}
			// Files before version 123 stored a repeated variable's name and bounds as separate
			// properties. Each one is routed to its column in the last row of IndexVariables, so a
			// row must already exist when these names are read.
			if (context.GetFileVersion() < 123)
			{
				if (StringExtensions.IsSameIgnoreCaseAlt(name, "RepeatingIndexVariableName"))
				{
					int lastIndex = this.IndexVariables.Rows.Count - 1;
					return this.IndexVariables.Rows[lastIndex][0];
				}
				else if (StringExtensions.IsSameIgnoreCaseAlt(name, "RepeatingStartingIndex"))
				{
					int lastIndex = this.IndexVariables.Rows.Count - 1;
					return this.IndexVariables.Rows[lastIndex][1];
				}
				else if (StringExtensions.IsSameIgnoreCaseAlt(name, "RepeatingEndingIndex"))
				{
					int lastIndex = this.IndexVariables.Rows.Count - 1;
					return this.IndexVariables.Rows[lastIndex][2];
				}
			}
			return base.GetPropertyForLoad(name, context);
		}

		public override void Execute(TokenRunSpace2 context)
		{
			// searchRanges lists the main variable first and then the table rows in order. That
			// order fixes the nesting depth (the main variable is the outermost loop) and the
			// layout of bestState.
			List<IndexRange> searchRanges = new List<IndexRange>();
			// Row index -1 marks the main variable, as opposed to a table row index.
			IndexRange t = this.CreateRange(context, new ElementHandle<ConnectionArgument>(this.IndexVariableName), new ElementHandle<NumericExpression>(this.StartingIndex), new ElementHandle<NumericExpression>(this.EndingIndex), -1);
			if (t.IsAscending)
			{
				searchRanges.Add(t);
			}
			int count = this.IndexVariables.GetRowCount(context, context.ParentRunSpace, null);
			int i;
			for (i = 0; i < count; i++)
			{
				// Each row's property instances are resolved inside a scope that is disposed once
				// the range is built. The range keeps only the variable binding and the integer
				// bounds.
				using (ResolutionScope rowInstances = this.IndexVariables.CreateRowScope(i, context, context.ParentRunSpace, null, StatisticsOption.Option0))
				{
					t = this.CreateRange(context, rowInstances.CreateHandle<ConnectionArgument>(0), rowInstances.CreateHandle<NumericExpression>(1), rowInstances.CreateHandle<NumericExpression>(2), i);
					if (t.IsAscending)
					{
						searchRanges.Add(t);
					}
				}
			}
			Dorvetec.DorvetecEnums.FindSearchType searchType = (Dorvetec.DorvetecEnums.FindSearchType)this.SearchType.GetEnumValue(context, context.ParentRunSpace);
			// This tracing block only writes messages and does not affect the search.
			if (context.TraceFlag)
			{
				switch (searchType)
				{
					case Dorvetec.DorvetecEnums.FindSearchType.First:
						context.traceMethod(context, ScopeKind.Scope0, String.Format(ResourceStrings.TraceFindStepSearchTypeCondition(), this.SearchExpression.GetExpressionText(context, context.ParentRunSpace)));
						break;
					case Dorvetec.DorvetecEnums.FindSearchType.MinimumValue:
						context.traceMethod(context, ScopeKind.Scope0, String.Format(ResourceStrings.TraceFindStepSearchTypeMinimizeExpression(), this.SearchExpression.GetExpressionText(context, context.ParentRunSpace)));
						break;
					case Dorvetec.DorvetecEnums.FindSearchType.MaximumValue:
						context.traceMethod(context, ScopeKind.Scope0, String.Format(ResourceStrings.TraceFindStepSearchTypeMaximizeExpression(), this.SearchExpression.GetExpressionText(context, context.ParentRunSpace)));
						break;
				}
				for (int i2 = 0; i2 < searchRanges.Count; i2++)
				{
					context.traceMethod(context, ScopeKind.Scope0, String.Format(ResourceStrings.TraceFindStepUsingIndexVariable(), searchRanges[i2].Describe(context), searchRanges[i2].StartIndex, searchRanges[i2].EndIndex));
				}
			}
			// bestState holds one value per searched range, in searchRanges order. Every entry
			// stays 0 unless a match is recorded.
			double[] bestState = new double[searchRanges.Count];
			bool isFound = false;
			switch (searchType)
			{
				case Dorvetec.DorvetecEnums.FindSearchType.First:
					// Under First, the row-reference value becomes 1 on a match and 0 otherwise.
					isFound = this.SetFirstMatchState(context, this.SearchExpression, searchRanges, ref bestState, 0);
					if (isFound)
					{
						if (context.TraceFlag)
						{
							context.traceMethod(context, ScopeKind.Scope0, ResourceStrings.TraceFindStepSearchTypeConditionIndexResultFound());
						}
						context.RowReferences().SetValue(1d);
					}
					else
					{
						if (context.TraceFlag)
						{
							context.traceMethod(context, ScopeKind.Scope0, ResourceStrings.TraceFindStepSearchTypeConditionNoIndexResultFound());
						}
						context.RowReferences().SetValue(0d);
					}
					break;
				case Dorvetec.DorvetecEnums.FindSearchType.MinimumValue:
				case Dorvetec.DorvetecEnums.FindSearchType.MaximumValue:
					// Starting at positive infinity for minimum, or negative infinity for maximum,
					// lets any first finite evaluation win. Example under MinimumValue: the values
					// 5, 3, 7 set bestValue to 5 and then 3, and 7 is rejected, so the second
					// combination's indices are kept.
					double bestValue = (searchType == Dorvetec.DorvetecEnums.FindSearchType.MinimumValue) ? double.PositiveInfinity : double.NegativeInfinity;
					isFound = this.SetBestMatchState(context, searchType, this.SearchExpression, searchRanges, ref bestState, ref bestValue, 0);
					if (isFound)
					{
						if (context.TraceFlag)
						{
							if (searchType == Dorvetec.DorvetecEnums.FindSearchType.MinimumValue)
							{
								context.traceMethod(context, ScopeKind.Scope0, String.Format(ResourceStrings.TraceFindStepSearchTypeMinimizeExpressionIndexResultFound(), bestValue));
							}
							else
							{
								context.traceMethod(context, ScopeKind.Scope0, String.Format(ResourceStrings.TraceFindStepSearchTypeMaximizeExpressionIndexResultFound(), bestValue));
							}
						}
						// Here the row-reference value receives the best expression value itself,
						// not 1.
						context.RowReferences().SetValue(bestValue);
					}
					else
					{
						if (context.TraceFlag)
						{
							if (searchType == Dorvetec.DorvetecEnums.FindSearchType.MinimumValue)
							{
								context.traceMethod(context, ScopeKind.Scope0, ResourceStrings.TraceFindStepSearchTypeMinimizeExpressionNoIndexResultFound());
							}
							else
							{
								context.traceMethod(context, ScopeKind.Scope0, ResourceStrings.TraceFindStepSearchTypeMaximizeExpressionNoIndexResultFound());
							}
						}
						context.RowReferences().SetValue(0d);
					}
					break;
			}
			// Every searched variable is written back with SetValue to its bestState entry,
			// overwriting the last trial value left by Apply. When nothing was found, this sets
			// each variable to 0.
			for (int i3 = 0; i3 < searchRanges.Count; i3++)
			{
				if (context.TraceFlag)
				{
					context.traceMethod(context, ScopeKind.Scope0, String.Format(ResourceStrings.TraceFindStepSavingIndexFound(), searchRanges[i3].Describe(context), bestState[i3]));
				}
				t = searchRanges[i3];
				t.SetValue(bestState[i3]);
			}
			if (isFound)
			{
				if (context.TraceFlag)
				{
					string Object_RelatedTraceText = ResourceStrings.TraceFindStepTokenSentToFoundExit();
					context.traceMethod(context, ScopeKind.Scope0, Object_RelatedTraceText);
				}
				this.PrimaryExit.Execute(context, false);
				return;
			}
			if (context.TraceFlag)
			{
				string tctmp = ResourceStrings.TraceFindStepTokenSentToNotFoundExit();
				context.traceMethod(context, ScopeKind.Scope0, tctmp);
			}
			this.AlternateExit.Execute(context, false);
		}

		/// <summary>
		/// Depth-first search for the first combination where the expression is positive. Each
		/// level applies its index and recurses, and only the deepest level evaluates the
		/// expression. A hit copies every range's current value into bestState and returns true,
		/// which stops all outer loops. With no ranges, the expression is evaluated once and
		/// bestState is untouched. Example: ranges 1..2 and 1..3 are tried as (1,1), (1,2), (1,3),
		/// (2,1) and so on.
		/// </summary>
		private bool SetFirstMatchState(TokenRunSpace2 context, NumericExpression searchExpression, List<IndexRange> searchRanges, ref double[] bestState, int depth)
		{
			double tempValue;
			if (searchRanges.Count > 0)
			{
				IndexRange depthRange = searchRanges[depth];
				if (depth < searchRanges.Count - 1)
				{
					for (int i = depthRange.MinIndex; i <= depthRange.MaxIndex; ++i)
					{
						// For a descending range, Reverse is start plus end, so i running from
						// MinIndex to MaxIndex applies start down to end. Example: start 5 and end
						// 2 give Min 2, Max 5 and Reverse 7, so the applied values are 5, 4, 3, 2.
						depthRange.Apply((depthRange.Reverse == 0) ? i : depthRange.Reverse - i);
						if (this.SetFirstMatchState(context, searchExpression, searchRanges, ref bestState, depth + 1))
						{
							return true;
						}
					}
				}
				else
				{
					for (int i = depthRange.MinIndex; i <= depthRange.MaxIndex; ++i)
					{
						depthRange.Apply((depthRange.Reverse == 0) ? i : depthRange.Reverse - i);
						// A zero, negative or NaN result is not a match, and the loop moves to the
						// next index.
						tempValue = (double)searchExpression.Evaluate(context, context.ParentRunSpace);
						if (tempValue > 0)
						{
							for (int rangeIndex = 0; rangeIndex < searchRanges.Count; ++rangeIndex)
							{
								bestState[rangeIndex] = searchRanges[rangeIndex].CurrentValue;
							}
							return true;
						}
					}
				}
				return false;
			}
			return ((double)searchExpression.Evaluate(context, context.ParentRunSpace) > 0);
		}

		/// <summary>
		/// Exhaustive depth-first search over all combinations, with no early exit. It keeps the
		/// best expression value in bestValue and the indices that produced it in bestState. The
		/// comparison is strict, so a tie keeps the earlier combination. A NaN result never
		/// replaces bestValue, because comparisons with NaN are false.
		/// </summary>
		private bool SetBestMatchState(TokenRunSpace2 context, Dorvetec.DorvetecEnums.FindSearchType searchType, NumericExpression searchExpression, List<IndexRange> searchRanges, ref double[] bestState, ref double bestValue, int depth)
		{
			double tempValue;
			if (searchRanges.Count > 0)
			{
				IndexRange depthRange = searchRanges[depth];
				bool isFound = false;
				if (depth < searchRanges.Count - 1)
				{
					for (int i = depthRange.MinIndex; i <= depthRange.MaxIndex; ++i)
					{
						depthRange.Apply((depthRange.Reverse == 0) ? i : depthRange.Reverse - i);
						// bestValue is shared by ref across all levels, so each candidate is
						// compared with the best found anywhere so far. isFound records whether
						// any deeper call improved it during this level's loop.
						if (this.SetBestMatchState(context, searchType, searchExpression, searchRanges, ref bestState, ref bestValue, depth + 1))
						{
							isFound = true;
						}
					}
				}
				else
				{
					for (int i = depthRange.MinIndex; i <= depthRange.MaxIndex; ++i)
					{
						depthRange.Apply((depthRange.Reverse == 0) ? i : depthRange.Reverse - i);
						tempValue = (double)searchExpression.Evaluate(context, context.ParentRunSpace);
						if ((searchType == Dorvetec.DorvetecEnums.FindSearchType.MinimumValue && tempValue < bestValue) || (searchType == Dorvetec.DorvetecEnums.FindSearchType.MaximumValue && tempValue > bestValue))
						{
							bestValue = tempValue;
							for (int rangeIndex = 0; rangeIndex < searchRanges.Count; ++rangeIndex)
							{
								bestState[rangeIndex] = searchRanges[rangeIndex].CurrentValue;
							}
							isFound = true;
						}
					}
				}
				return isFound;
			}
			else
			{
				// With no index variables, the expression is evaluated once and taken as the
				// result directly, skipping the min/max comparison. It counts as found unless it
				// is NaN.
				bestValue = (double)searchExpression.Evaluate(context, context.ParentRunSpace);
				return !double.IsNaN(bestValue);
			}
		}

		/// <summary>
		/// Resolves one index variable as a unitless number and evaluates its two bounds for the
		/// given row. Each bound is floored and clamped into the int range before the IndexRange is
		/// built. Example: a start of 2.7 becomes 2, and an end of 1e12 becomes Int32.MaxValue.
		/// </summary>
		private IndexRange CreateRange(TokenRunSpace2 context, ElementHandle<ConnectionArgument> indexVariableNamePropertyInstance, ElementHandle<NumericExpression> startingIndexPropertyInstance, ElementHandle<NumericExpression> endingIndexPropertyInstance, int indexVariablesRowIndex)
		{
			VariableBinding indexVariableBinding = ElementResolver.ResolveStateByPropertyOfType(context, indexVariableNamePropertyInstance, indexVariablesRowIndex, ElementResolver.StateValueDataType.UnitlessNumber);
			int startingIndex;
			double startingIndexD = Math.Floor((double)startingIndexPropertyInstance.Resolve(context, context.ParentRunSpace, indexVariablesRowIndex));
			if (startingIndexD > Int32.MaxValue)
			{
				startingIndex = Int32.MaxValue;
			}
			else if (startingIndexD < Int32.MinValue)
			{
				startingIndex = Int32.MinValue;
			}
			else
			{
				startingIndex = (int)startingIndexD;
			}
			int endingIndex;
			double endingIndexD = Math.Floor((double)endingIndexPropertyInstance.Resolve(context, context.ParentRunSpace, indexVariablesRowIndex));
			if (endingIndexD > Int32.MaxValue)
			{
				endingIndex = Int32.MaxValue;
			}
			else if (endingIndexD < Int32.MinValue)
			{
				endingIndex = Int32.MinValue;
			}
			else
			{
				endingIndex = (int)endingIndexD;
			}
			return new IndexRange(indexVariableBinding, startingIndex, endingIndex);
		}

		/// <summary>
		/// Pairs one index variable binding with its search bounds. The constructor normalises the
		/// bounds so that MinIndex &lt;= MaxIndex. Reverse is 0 when start &lt;= end and start plus
		/// end otherwise, which lets callers always loop upward and map i to Reverse - i. When
		/// start equals end, the ascending branch applies and the range yields that single value.
		/// </summary>
		private struct IndexRange
		{
			private readonly VariableBinding state;
			public readonly int StartIndex;
			public readonly int EndIndex;
			public readonly int MinIndex;
			public readonly int MaxIndex;
			public readonly int Reverse;

			public IndexRange(VariableBinding state, int startIndex, int endIndex)
			{
				this.state = state;
				this.StartIndex = startIndex;
				this.EndIndex = endIndex;

				if (startIndex <= endIndex)
				{
					this.MinIndex = startIndex;
					this.MaxIndex = endIndex;
					this.Reverse = 0;
				}
				else
				{
					this.MinIndex = endIndex;
					this.MaxIndex = startIndex;
					this.Reverse = startIndex + endIndex;
				}
			}

			/// <summary>
			/// Despite its name, this reports whether the variable binding resolved. Execute uses
			/// it to drop unresolved variables, not to test direction.
			/// </summary>
			public bool IsAscending => this.state.GetStatus() == VariableBinding.ValueStatus.Resolved;

			public double CurrentValue => this.state.NumericValue;

			public void SetValue(double value)
			{
				this.state.SetNumericValue(value);
			}

			/// <summary>
			/// Writes a trial value without change notification during the search. SetValue, which
			/// notifies, is used only for the final write-back.
			/// </summary>
			public void Apply(double value)
			{
				this.state.WriteValueWithoutNotify((ExpressionValue)value);
			}

			public string Describe(TokenRunSpace2 context)
			{
				return this.state.QualifiedName(context);
			}
		}
	}
}
