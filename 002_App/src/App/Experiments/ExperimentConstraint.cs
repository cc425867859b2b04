/*
 * Holds one experiment constraint: a name, a linear expression compiled against the experiment's
 * model session, a current value, and optional lower and upper bounds. Infinite bounds stand for
 * "no bound", so the nullable accessors, the XML writer and the property grid convert between null
 * and infinity. Setting Expression recompiles the text, records any error and flags or clears that
 * error on the session's object definition. Refresh, referenced-object callbacks and the
 * IParentChangeListener forwards all end in a recompile or pass through a listener built over the
 * parsed expression. FromXml builds a constraint from a "Constraint" element and adds it to the
 * experiment.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using Bindings;
using Calendars;
using ComponentExtensions;
using Definitions;
using Experimentation;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Recording;
using Tables;
using Xml;
using EventDefinition = Recording.EventDefinition;

namespace App.Experiments
{
	internal class ExperimentConstraint : GalteZa.IExperimentConstraint, INotifyPropertyChanged, IGridObject, IParentChangeListener
    {
		/// <summary>
		/// Element name used when writing the constraint and checked when reading it back.
		/// </summary>
		private const string SERIALIZATION_ROOT = "Constraint";

		private double m_value;
		private Experiment2 m_experiment;
		private string m_name;
		private string m_userEnteredExpression;
		/// <summary>
		/// Null when the last compile failed; otherwise the getter of Expression shows this node's
		/// text rather than the raw entry.
		/// </summary>
		private IExpressionNode m_parsedExpression;
		private string m_errorText;
		/// <summary>
		/// Negative infinity means "no lower bound"; GetLowerBound turns it into null.
		/// </summary>
		private double m_LowerBound = double.NegativeInfinity;
		/// <summary>
		/// Positive infinity means "no upper bound"; GetUpperBound turns it into null.
		/// </summary>
		private double m_UpperBound = double.PositiveInfinity;

		/// <summary>
		/// The experiment must be set before Expression is assigned, because compiling goes through
		/// its model session.
		/// </summary>
		public ExperimentConstraint(string name, Experiment2 experiment)
		{
			Name = name;
			m_experiment = experiment;
		}

		#region IExperimentConstraint Implementation

		public double GetValue()
		{
			return m_value;
		}

		public void SetValue(double value)
		{
			m_value = value;
			NotifyChanged("Value");
		}

		/// <summary>
		/// Maps the "no bound" sentinel to null. For example, a stored -∞ returns null, while 5
		/// returns 5.
		/// </summary>
		public double? GetLowerBound()
		{
			if(double.IsNegativeInfinity(m_LowerBound))
				return null;
			return m_LowerBound;
		}

		/// <summary>
		/// Null is stored as -∞, so null and "unbounded" are the same state.
		/// </summary>
		public void SetLowerBound(double? value)
		{
			if(!value.HasValue)
				m_LowerBound = double.NegativeInfinity;
			else
				m_LowerBound = value.Value;

			NotifyChanged("LowerBound");
		}

		public double? GetUpperBound()
		{
			if(double.IsPositiveInfinity(m_UpperBound))
				return null;
			return m_UpperBound;
		}

		public void SetUpperBound(double? value)
		{
			if(!value.HasValue)
				m_UpperBound = double.PositiveInfinity;
			else
				m_UpperBound = value.Value;
			NotifyChanged("UpperBound");
		}

		/// <summary>
		/// With a lower bound of 5, a value of 3 gives true. With no lower bound this is always
		/// false.
		/// </summary>
		public bool IsBelowLowerBound()
		{
			if (this.GetLowerBound().HasValue)
				return this.m_value < this.GetLowerBound().Value;
			return false;
		}

		/// <summary>
		/// With an upper bound of 10, a value of 12 gives true, and 10 itself gives false. With no
		/// upper bound this is always false.
		/// </summary>
		public bool IsAboveUpperBound()
		{
			if (this.GetUpperBound().HasValue)
				return this.m_value > this.GetUpperBound().Value;
			return false;
		}

		/// <summary>
		/// True only when compiling succeeded and the expression needs no runspace. Only such
		/// expressions count as valid constraint expressions.
		/// </summary>
		private bool CanEvaluateWithoutRunspace()
		{
			return this.m_parsedExpression != null && !this.m_parsedExpression.RequiresRunSpaceToEvaluate();
		}

		/// <summary>
		/// Returns null for uncompiled expressions and for those needing a runspace, so callers get
		/// only expressions they can evaluate directly.
		/// </summary>
		internal IExpressionNode GetEvaluableExpression()
		{
			return this.CanEvaluateWithoutRunspace() ? this.m_parsedExpression : null;
		}

		internal void SetExperiment(Experiment2 experiment)
		{
			m_experiment = experiment;
		}

		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
				NotifyChanged("Name");
			}
		}

		public string Expression
		{
			get
			{
				// After a successful compile the compiled node's text is shown. After a failure
				// the user's raw text is kept, so the entry is not lost.
				return (m_parsedExpression == null) ? m_userEnteredExpression : m_parsedExpression.ToString();
			}
			set
			{
				// The old value is taken before the new text is stored. It may be the compiled
				// form, so the change check compares the raw entry with the previous displayed
				// text.
				string oldValue = Expression;
				m_userEnteredExpression = value;
				m_errorText = null;
				// Compiling fills m_errorText on failure. It reads the session through
				// m_experiment, so this needs a non-null experiment.
				m_parsedExpression = ExpressionCompiler.Compile(m_userEnteredExpression, m_experiment.GetModelSession().GetObjectDefinition(), false, false, true, out m_errorText);
				// A compile can succeed and still be rejected, because only expressions evaluable
				// without a runspace are accepted.
				if(m_parsedExpression != null && !this.CanEvaluateWithoutRunspace())
					m_errorText = string.Format(ResourceStrings.ErrorInvalidConstraintExpression(), Name);

				if(m_userEnteredExpression != oldValue)
					NotifyChanged("Expression");
				// Keeps the session's error marker for this object's Expression property in step
				// with m_errorText on every assignment.
				if(!string.IsNullOrEmpty(m_errorText))
					m_experiment.GetModelSession().GetObjectDefinition().SetPropertyError(this, "Expression");
				else
					m_experiment.GetModelSession().GetObjectDefinition().ClearPropertyError(this, "Expression");
			}
		}
		/// <summary>
		/// Explicit interface access exposes the raw sentinel values (±∞) rather than the
		/// null-mapped ones.
		/// </summary>
		double GalteZa.IExperimentConstraint.LowerBound
		{
			get
			{
				return m_LowerBound;
			}
			set
			{
				m_LowerBound = value;
				NotifyChanged("LowerBound");
			}
		}

		double GalteZa.IExperimentConstraint.UpperBound
		{
			get
			{
				return m_UpperBound;
			}
			set
			{
				m_UpperBound = value;
				NotifyChanged("UpperBound");
			}
		}

		GalteZa.IExperiment GalteZa.IExperimentConstraint.Experiment
		{
			get
			{
				return m_experiment;
			}
		}
		#endregion

		#region IGridObject Implementation
		public string GetGridObjectClassName()
		{
			return ResourceStrings.ExperimentConstraintName();
		}

		public string GetGridObjectDescription()
		{
			return ResourceStrings.ExperimentConstraintDescription();
		}

		public string GetGridObjectInstanceName()
		{
			return Name;
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Adds a category header and four editable rows (name, expression, lower bound, upper
		/// bound) under it. Each row reads and writes through this object's members.
		/// </summary>
		public TreeItemList GetGridPropertyItemList(TreeItemList filteredList, Bindings.ObjectDefinition dataContext)
		{
			TreeItem stringLimiterItem = TreeItem.Create(ResourceStrings.ConstraintsCategory(), null, null, null, true);
			filteredList.Add(stringLimiterItem);

			filteredList.Add(new TreeItem(
				"Name",
				stringLimiterItem,
				Name, //  value.
				null, //  defaultValue
				Dorvetec.PropertyGridFeel.none, //  feel.
				"The name of this constraint.", //  the description.
				new DelegatedProperty<string>(() => { return Name; }, SetName, this.ValidateSetName, null, null, null, null, null, null)));

			filteredList.Add(new TreeItem(
				"Expression",
				stringLimiterItem,
				Expression, //  value.
				null, //  defaultValue
				Dorvetec.PropertyGridFeel.editWithAutoCompleteNoForeignEntries, //  feel.
				"A linear constraint expression consists of one or more terms optionally multiplied by constant coefficients, then optionally added or subtracted from each other.", //  the description.
				new DelegatedProperty<string>(() => { return Expression; }, SetExpression, null, null, () => { return m_errorText; }, null, null, null, null)));

			filteredList.Add(new TreeItem(
				"Lower Bound",
				stringLimiterItem,
				this.GetLowerBound(), //  value.
				double.NegativeInfinity, //  defaultValue
				Dorvetec.PropertyGridFeel.none, //  feel.
				"Specifies the minimum value that should be considered acceptable for this constraint.  Values below this bound are highlighted.", //  the description.
				new DelegatedProperty<double?>(() => { return this.GetLowerBound(); }, SetLowerBound, null, null, null, null, null, null, null)));

			filteredList.Add(new TreeItem(
				"Upper Bound",
				stringLimiterItem,
				this.GetUpperBound(), //  value.
				double.PositiveInfinity, //  defaultValue
				Dorvetec.PropertyGridFeel.none, //  feel.
				"Specifies the maximum value that should be considered acceptable for this constraint.  Values above this bound are highlighted.", //  the description.
				new DelegatedProperty<double?>(() => { return this.GetUpperBound(); }, SetUpperBound, null, null, null, null, null, null, null)));

			return filteredList;
		}

		/// <summary>
		/// Checks the general name rules first. The experiment-wide collision check runs only when
		/// the name differs from the current one ignoring case, so a rename that changes only
		/// letter case skips it. With no experiment, there is no collision check.
		/// </summary>
		private bool ValidateSetName(string proposedName, ref string errorText )
		{
			if(!NameValidator.IsValidName(proposedName, ref errorText))
				return false;

			if(!StringExtensions.IsSameIgnoreCaseAlt(proposedName, this.Name))
			{
				// care about name collisions.
				if(this.m_experiment != null)
				{
					if(!m_experiment.ValidateConstraintName(proposedName, ref errorText))
						return false;
				}
			}

			return true;
		}

		#endregion


		#region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;

		//  Each Property write will cause PropertyChanged to fire.
		private void NotifyChanged(string propName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}
		#endregion

		internal void WriteXml(XmlWriter writer, ItemsDocumentWriter serializationContext)
		{
			// Bounds are written only when set, so an unbounded side leaves no attribute and reads
			// back as unbounded.
			writer.WriteStartElement(SERIALIZATION_ROOT);

			XmlFormatter.WriteAttribute(writer, "Name", this.Name);

			XmlFormatter.WriteAttribute(writer, "Expression", this.Expression);

			if(this.GetLowerBound().HasValue) //  If there is a non-default value.
				XmlFormatter.WriteAttribute(writer, "LowerBound", this.GetLowerBound().Value.ToString(CultureInfo.InvariantCulture));

			if(this.GetUpperBound().HasValue)  // if there is a non-default value.
				XmlFormatter.WriteAttribute(writer, "UpperBound", this.GetUpperBound().Value.ToString(CultureInfo.InvariantCulture));

			writer.WriteEndElement();
		}

		/// <summary>
		/// Hands the element to XmlFormatter, which calls the single-reader DeserializeAttribute
		/// overload for the attributes.
		/// </summary>
		private bool DeserializeAttribute(XmlReader reader, XmlReadContext serializationContext, Experiment2 experiment)
		{
			return XmlFormatter.ReadSimpleElement(
				reader,
				SERIALIZATION_ROOT,
				new XmlFormatter.ReadAttributesHandler(DeserializeAttribute),
				null);
		}

		internal static ExperimentConstraint FromXml(XmlReader reader, XmlReadContext serializationContext, Experiment2 experiment)
		{
			// Acts only when the reader is on a "Constraint" element. For any other element it
			// returns null and creates nothing.
			if(reader.Name == SERIALIZATION_ROOT)
			{
				// "MyConstraint" stays as the name if the element has no non-empty Name attribute.
				ExperimentConstraint newConstraint = new ExperimentConstraint("MyConstraint", experiment);
				newConstraint.DeserializeAttribute(reader, serializationContext, experiment);
				// The new constraint is added to the experiment's list here, so callers must not
				// add it again.
				experiment.GetConstraints().Add(newConstraint);
				return newConstraint;
			}
			return null;
		}

		public void Refresh(RefreshReason scope)
		{
			// Recompiles on a partial refresh, or on any refresh while an error is recorded, so a
			// fixed reference can clear an old error.
			if(scope == RefreshReason.Partial || this.m_errorText != null)
				this.ValidateAndRevalidateExpr();
		}

		private void ValidateAndRevalidateExpr()
		{
			// Assigning the displayed text back to itself runs the full setter: recompile, error
			// update and error marker. It raises Expression only if the text differs from the raw
			// entry.
			this.Expression = this.Expression;
		}

		private void ValidateReferencedObjects(Action<IParentChangeListener> action)
		{
			// Does nothing when the expression failed to compile. Otherwise it builds a listener
			// over the compiled expression that reports back through OnReferencedObjectChanged,
			// and applies the action to it.
			if(this.m_parsedExpression != null)
				action(ReferenceUpdateFactory.Create(this.m_parsedExpression, new Action<ChangeScope>(this.OnReferencedObjectChanged), null));
		}

		/// <summary>
		/// This and the following members each pass the notification, unchanged, to the
		/// expression's listener through ValidateReferencedObjects.
		/// </summary>
		public void UpdateForParentObjectPropertyChange(PropertyDefinition changedProperty, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectPropertyChange(changedProperty, scope));
		}

		public void UpdateForParentObjectStateChange(StateVariableDefinition changedState, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectStateChange(changedState, scope));
		}

		public void UpdateForParentObjectEventChange(EventDefinition changedEvent, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectEventChange(changedEvent, scope));
		}

		public void UpdateForParentObjectMemberElementChange(ModelElement memberElement, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectMemberElementChange(memberElement, scope));
		}

		public void UpdateForParentObjectListChange(ObjectList changedList, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectListChange(changedList, scope));
		}

		public void UpdateForParentObjectListTupleChange(ObjectList changedList, TableRow changedTuple, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectListTupleChange(changedList, changedTuple, scope));
		}

		public void UpdateForParentObjectTableChange(BoundTable changedTable, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectTableChange(changedTable, scope));
		}

		public void UpdateForParentObjectTableColumnChange(BoundTable changedTable, PropertyDefinition rateColumn, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectTableColumnChange(changedTable, rateColumn, scope));
		}

		public void UpdateForParentObjectTableKeyChange(BoundTable changedTable, TableRow column, PropertyInstance key, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectTableKeyChange(changedTable, column, key, scope));
		}

		public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition changedSchedule, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectWorkScheduleChange(changedSchedule, scope));
		}

		public void UpdateForParentObjectDayPatternChange(DayPattern2 changedPattern, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectDayPatternChange(changedPattern, scope));
		}

		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix changedChangeoverMatrix, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectChangeoverMatrixChange(changedChangeoverMatrix, scope));
		}

		public void UpdateForParentObjectLookupTableChange(LookupTable changedLookupTable, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectLookupTableChange(changedLookupTable, scope));
		}

		public void UpdateForParentObjectRateTableChange(RateTable changedRateTable, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectRateTableChange(changedRateTable, scope));
		}

		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel changedModel, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectNeuralNetworkModelChange(changedModel, scope));
		}

		public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition changedToken, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectTokenDefinitionChange(changedToken, scope));
		}

		public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition changedLibrary, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectLibraryDefinitionChange(changedLibrary, scope));
		}

		public void UpdateForParentObjectTransferPointChange(ExternalNodeElement changedTransferPoint, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectTransferPointChange(changedTransferPoint, scope));
		}

		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction changedFunction, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectExpressionFunctionChange(changedFunction, scope));
		}

		public void UpdateForParentObjectInputParameterChange(InputParameter changedInputParameter, ChangeScope scope)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentObjectInputParameterChange(changedInputParameter, scope));
		}

		public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.UpdateForParentElementFunctionHasDuplicateName(functionName));
		}

		/// <summary>
		/// Reports what the compiled expression references; an uncompiled expression reports
		/// nothing.
		/// </summary>
		public void CollectReferencedObjects(IReferenceCollector referenceCollector)
		{
			this.ValidateReferencedObjects((IParentChangeListener x) => x.CollectReferencedObjects(referenceCollector));
		}

		#region Property Grid Support
		/// <summary>
		/// Name is read before Expression, because the setter of Expression uses Name in its error
		/// message. An empty or missing attribute leaves the current value as it is.
		/// </summary>
		private void DeserializeAttribute(XmlReader reader)
		{
			string readName = reader.GetAttribute("Name");
			if(!string.IsNullOrEmpty(readName) && !StringExtensions.IsSameIgnoreCaseAlt(readName, this.Name))
				this.Name = readName;

			string readExpression = reader.GetAttribute("Expression");
			if(!string.IsNullOrEmpty(readExpression))
				this.Expression = readExpression;

			// A bound attribute is applied through SetLowerBound or SetUpperBound, which raise the
			// change notification.
			XmlFormatter.ReadBoolAttribute(reader, "LowerBound",
				new Action<double>(value => this.SetLowerBound(value)));
			XmlFormatter.ReadBoolAttribute(reader, "UpperBound",
				new Action<double>(value => this.SetUpperBound(value)));
		}

		private void SetName(string value)
		{
			this.Name = value;
		}	

		private void SetExpression(string value)
		{
			this.Expression = value;
		}

		private void OnReferencedObjectChanged(ChangeScope scope)
		{
			// The default scope and Scope2 lead to a full recompile.
			if(scope == default(ChangeScope) || scope == ChangeScope.Scope2)
			{
				this.ValidateAndRevalidateExpr();
				return;
			}
			if(scope == ChangeScope.Scope1)
			{
				// For Scope1 the current displayed form becomes the stored entry without
				// recompiling, and listeners are told that Expression changed.
				m_userEnteredExpression = this.Expression;
				NotifyChanged("Expression");
			}
		}

		#endregion
	}
}
