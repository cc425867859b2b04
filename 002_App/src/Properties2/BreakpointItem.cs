/*
 * Holds one breakpoint attached to a host: enabled flag, expression text and its compiled form,
 * evaluation mode, target count and count condition, while the per-run hit count and last value
 * live in BreakpointRuntimeState. At run time ShouldBreak finds that state through the execution
 * objects and skips marked tokens and, unless allowed, tokens from other projects. It then
 * evaluates the expression, counts the hit and tests the count condition. Change events go through
 * NotifyPropertyChanged, which posts to a captured synchronization context when called from
 * elsewhere. The class also builds grid rows, reads and writes XML and recompiles its expression
 * when referenced names change.
 */
using Dorvetec;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Reflection;
using System.Linq.Expressions;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;

namespace Properties2
{
    /// <summary>
    /// Debugger class containing breakpoint information
    /// </summary>
    internal class BreakpointItem : PropertyGrid2.IGridObject, INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Host that owns the breakpoint; Location, ProjectItem, expression compiling and the
        /// project filter in ShouldBreak all go through it, and Enabled changes are reported back
        /// to it.
        /// </summary>
        private readonly Constraints.IBreakpointHost owner;

        /// <summary>
        /// Service container from which the synchronization context is taken at construction.
        /// </summary>
        private readonly Constraints.ServiceContainer context;

        /// <summary>
        /// Context captured once in the constructor; NotifyPropertyChanged posts change events to
        /// it when the caller runs on a different context, and a null value means events are always
        /// raised inline.
        /// </summary>
        private readonly System.Threading.SynchronizationContext synchronizationContext;

        /// <summary>
        /// Raw expression text as entered or read from XML; it is what gets compiled and
        /// serialized, while the Expression getter prefers the compiled form's rendering.
        /// </summary>
        private string expressionText;

        /// <summary>
        /// Result of the last compile; stays null until Expression is assigned while a model
        /// session exists, and IsExpressionMet evaluates nothing while it is null.
        /// </summary>
        private Expressions2.IExpressionNode compiledExpression;

        /// <summary>
        /// Error message from the last compile, returned by the IDataErrorInfo indexer for the
        /// Expression and ExpressionString columns.
        /// </summary>
        private string expressionError;

        private BreakpointExpressionEvaluation expressionEvaluation;

        /// <summary>
        /// Target count compared against the runtime hit count; the running count itself is kept in
        /// BreakpointRuntimeState, not here.
        /// </summary>
        private int hitCount;

        private BreakpointHitCountCondition hitCountCondition;

        private bool enabled = true;

        /// <summary>
        /// Construct a default breakpoint object
        /// </summary>
        /// <param name="breakTarget">Target on which the breakpoint should run</param>
        /// <param name="context">Implementation-specific custom context</param>
        public BreakpointItem(Constraints.IBreakpointHost breakTarget, Constraints.ServiceContainer context)
        {
            owner = breakTarget;
            this.context = context;

            // The service slot wins; otherwise the context current on the constructing thread is
            // captured, which may be null if that thread has none.
            synchronizationContext = this.context.GetSlot<System.Threading.SynchronizationContext>(Constraints.ServiceContainer.ServiceSlot.Slot46) ?? System.Threading.SynchronizationContext.Current;
        }

        /// <summary>
        /// Get the breakpoint host that owns this breakpoint
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Constraints.IBreakpointHost Owner { get { return owner; } }

        
        /// <summary>
        /// If enabled, breakpoint will be triggered
        /// </summary>
        [Dorvetec.Utils.ColumnOptions(Width = 30, FixedWidth = true)]
        [Obfuscation(Exclude = true)]
        [Dorvetec.Containers.EnableCheckboxInColumnHeader(true)]
        [DisplayName(" ")]
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                // Assigning the same value changes nothing for listeners: no event is raised and
                // the owner is not told, so running tasks are only refreshed on a real change.
                bool changed = (enabled != value);
                enabled = value;
                if (changed)
                {
                    // notify the change
                    this.NotifyPropertyChanged("Enabled");

                    // Update in-memory copy of breakpoints on running tasks
                    owner.OnBreakpointChanged();
                }
            }
        }

        /// <summary>
        /// This is the location of the breakpoint, shown in the breakpoint grid
        /// </summary>
        [Dorvetec.Utils.ColumnOptions(Editable = false)]
        [Obfuscation(Exclude = true)]
        public string Location { get { return owner.GetDisplayName(); } set { } }

        /// <summary>
        /// This is a readable representation of the expression, shown in the breakpoint grid
        /// </summary>
        [Dorvetec.Utils.ColumnOptions(Editable = false)]
        [Obfuscation(Exclude = true)]
        [DisplayName("Expression")]
        public string ExpressionString
        {
            get
            {
                // Generate readable expression
                if (!string.IsNullOrWhiteSpace(expressionText))
                {
                    // The quoted text comes from Expression, so a compiled expression shows in its
                    // compiled rendering; an evaluation mode other than WhenTrue or WhenChanged
                    // falls through to "(none)" even with text present.
                    switch (expressionEvaluation)
                    {
                        case BreakpointExpressionEvaluation.WhenTrue:
                            return string.Format("When '{0}' is true", Expression);
                        case BreakpointExpressionEvaluation.WhenChanged:
                            return string.Format("When '{0}' has changed", Expression);
                        default: break;
                    }
                }

                return "(none)";
            }
            set { }
        }

        /// <summary>
        /// This is a readable representation of the hit count that the breakpoint expression must result in before it can break
        /// </summary>
        [Dorvetec.Utils.ColumnOptions(Editable = false)]
        [Obfuscation(Exclude = true)]
        [DisplayName("Hit Count")]
        public string HitCountString
        {
            get
            {
                // Without a model session the column is blank; with one but no current run, or no
                // state for this breakpoint in that run, the current count shows as 0.
                if (Owner.GetModelSession() != null)
                {
                    var state = default(Constraints.BreakpointRuntimeState);
                    if (Owner.GetModelSession().currentRun != null)
                    {
                        state = Owner.GetModelSession().currentRun.GetBreakpointState(this);
                    }

                    var currentCount = state != null ? state.HitCount : 0;

                    // Example: EqualTo with HitCount 5 and a runtime count of 2 renders "When
                    // count is equal to 5 (currently 2)"; an unknown condition falls through to an
                    // empty string.
                    switch (hitCountCondition)
                    {
                        case BreakpointHitCountCondition.Always:
                            return "(always break)";
                        case BreakpointHitCountCondition.EqualTo:
                            return string.Format("When count is equal to {0} (currently {1})", HitCount, currentCount);
                        case BreakpointHitCountCondition.AtLeast:
                            return string.Format("When count is at least {0} (currently {1})", HitCount, currentCount);
                        default: break;
                    }
                }

                return string.Empty;
            }
            set { }
        }

        /// <summary>
        /// This is the name of the project item to which this breakpoint belongs, shown in the breakpoint grid
        /// </summary>
        [Dorvetec.Utils.ColumnOptions(Editable = false)]
        [Obfuscation(Exclude = true)]
        public string ProjectItem
        {
            // Read through the owner's model session on every access; the setter discards any
            // assigned value.
            get { return owner.GetModelSession().Name; }
            set { }
        }

        /// <summary>
        /// Return the actual parsed expression instance of this breakpoint
        /// </summary>
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public string Expression
        {
            // Returns the compiled expression's rendering when a compiled expression exists, else
            // the raw text.
            get { return compiledExpression != null ? compiledExpression.ToString() : expressionText; }
            set
            {
                // The text is stored even without a model session, but then no compile happens,
                // compiledExpression and expressionError keep their old values and no change event
                // is raised.
                expressionText = value;
                if (owner.GetModelSession() != null)
                {
                    // Recompiles against the session's object definition and refreshes
                    // expressionError through the out parameter, so the grid's error lookup
                    // reflects this attempt.
                    compiledExpression = Expressions2.ExpressionCompiler.Compile(expressionText, owner.GetModelSession().GetObjectDefinition(), false, false, true, out expressionError);
                    this.NotifyPropertyChanged("Expression");
                }
            }
        }

        /// <summary>
        /// When the breakpoint's expression should be evaluated and checked for triggering the breakpoint
        /// </summary>
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public BreakpointExpressionEvaluation When
        {
            get { return expressionEvaluation; }
            private set
            {
                // Outside this class only the grid row's setter reaches this; the XML reader
                // assigns the field directly and raises no event.
                expressionEvaluation = value;
                this.NotifyPropertyChanged("When");
            }
        }

        /// <summary>
        /// Count against which the hit count rules are checked when determining if this breakpoint should break
        /// </summary>
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public int HitCount
        {
            get { return hitCount; }
            set
            {
                // No range check here; the non-negative rule is enforced only by the validator on
                // the Count grid row.
                hitCount = value;
                this.NotifyPropertyChanged("HitCount");
            }
        }

        /// <summary>
        /// Comparison method used to evaluate if the breakpoint should break; compares the current hit count to HitCount
        /// </summary>
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public BreakpointHitCountCondition HitCountCondition
        {
            get { return hitCountCondition; }
            set
            {
                hitCountCondition = value;
                this.NotifyPropertyChanged("HitCountCondition");
            }
        }

        // Internal variables/methods

        /// <summary>
        /// This is run when the breakpoint expression is met and increments the hit count of the runtime state
        /// </summary>
        internal void IncrementHitCount(Constraints.BreakpointRuntimeState state)
        {
            // Mutates the shared per-run state, not this item, and raises HitCountString so the
            // grid's "(currently n)" text refreshes.
            state.HitCount++;
            this.NotifyPropertyChanged("HitCountString");
        }

        /// <summary>
        /// Test whether this breakpoint is triggered and the run should break
        /// </summary>
        /// <param name="host">Execution context that reached the target</param>
        /// <param name="execContext">Object instance running the target</param>
        /// <param name="element">The optional element containing the sample value</param>
        /// <returns>True if the specified target should be broken, false otherwise</returns>
        public bool ShouldBreak(Calendars.ExecutionContext host, Storage.ObjectRunSpace execContext, LogExpressions.ElementRunSpace element)
        {
            // State is looked up first through the element's run context and, failing that,
            // through the host's parent run space; with neither, the breakpoint never fires and no
            // hit is counted.
            Constraints.BreakpointRuntimeState state = null;

            if (execContext is not null && ((LogExpressions.ElementRunSpace)execContext).GetRunContext() is not null)
            {
                state = ((LogExpressions.ElementRunSpace)execContext).GetRunContext().GetBreakpointState(this);
            }

            if (state is null && host is not null && host.ParentObjectRunSpace is not null && ((LogExpressions.ElementRunSpace)host.ParentObjectRunSpace).GetRunContext() is not null)
            {
                state = ((LogExpressions.ElementRunSpace)host.ParentObjectRunSpace).GetRunContext().GetBreakpointState(this);
            }

            if (state is null)
            {
                return false;
            }

            // Token is non-null only when the host is a TokenRunSpace2; the two filters below
            // apply just to tokens.
            Definitions.TokenRunSpace2 token = (object)host as Definitions.TokenRunSpace2;

            // A token whose model belongs to a different project than this breakpoint's owner is
            // skipped unless that model enables external breakpoints; this runs before the hit
            // count is touched, so ignored reaches are not counted.
            if (token != null && !((LogExpressions.ElementRunSpace)token).GetRunContext().Model().enableExternalBreakpoints && (object)((LogExpressions.ElementRunSpace)token).GetRunContext().Model().Project != (object)Owner.GetModelSession().Project)
            {
                if (token.TraceFlag && token != null)
                {
                    token.traceMethod(token.GetModelContext().CurrentHours(), token, Localization.ScopeKind.Scope0, Localization.ResourceStrings.BreakpointExternalToProjectIgnored);
                }

                return false;
            }

            // Marked tokens are also skipped without counting, with a trace line when the token's
            // trace flag is set.
            if (token != null && token.IsMarked())
            {
                if (token.TraceFlag)
                {
                    var message = Localization.ResourceStrings.BreakpointIgnored;
                    token.traceMethod(token.GetModelContext().CurrentHours(), token, Localization.ScopeKind.Scope0, message);
                }

                return false;
            }

            // The hit count rises on every met expression, even when the count condition then says
            // not to break. Example: AtLeast with HitCount 3 returns false on hits 1 and 2 and
            // true from hit 3 on; EqualTo with 3 breaks only on the third hit.
            if (IsExpressionMet(state, host, execContext, element))
            {
                // increment hit count
                IncrementHitCount(state);

                return IsHitCountMet(state);
            }

            return false;
        }

        /// <summary>
        /// Decides whether this reach counts as a hit; a blank Expression counts every reach, while
        /// a non-blank one with no compiled form never counts and leaves LastValue untouched.
        /// </summary>
        private bool IsExpressionMet(Constraints.BreakpointRuntimeState state, Calendars.ExecutionContext host, Storage.ObjectRunSpace execContext, LogExpressions.ElementRunSpace element)
        {
            // No expression means it is always met
            if (string.IsNullOrWhiteSpace(Expression))
            {
                return true;
            }

            var nextValue = Expressions2.ExpressionValue.Any;

            if (compiledExpression != null)
            {
                try
                {
                    // Unit conversions come from the element's run context, or from the host's
                    // parent run space when execContext is null; evaluation failures caught below
                    // end as not met.
                    nextValue = compiledExpression.GetExpressionValue(host, execContext, element, default(Dorvetec.DorvetecEnums.UnitType), 0, (((LogExpressions.ElementRunSpace)execContext)?.GetRunContext() ?? ((LogExpressions.ElementRunSpace)host.ParentObjectRunSpace).GetRunContext()).UnitConversions(), false, new Calendars.ThrowingReporter());

                    switch (expressionEvaluation)
                    {
                        // Break when the expression is true
                        case BreakpointExpressionEvaluation.WhenTrue:
                            // WhenTrue breaks only for a result whose ResultType is the default
                            // value, converted to double and tested for being positive: 0.5
                            // breaks, 0 or -1 does not; any other result type falls through to
                            // false.
                            if (nextValue.ResultType == default)
                            {
                                return (double)nextValue > 0d;
                            }
                            break;

                        // Break when the expression has changed values
                        case BreakpointExpressionEvaluation.WhenChanged:
                            // WhenChanged compares with the value from the previous evaluation;
                            // LastValue starts as Any, so the first evaluation breaks whenever its
                            // result differs from Any.
                            if (nextValue != state.LastValue)
                            {
                                return true;
                            }
                            break;
                    }
                }
                catch (Expressions2.ReportFailedException)
                {
                    // Errors while evaluating the breakpoint expression are silently ignored
                }
                finally
                {
                    // Runs on every path, including a caught failure; when GetExpressionValue
                    // itself fails, nextValue is still Any, so LastValue resets to Any and the
                    // next successful non-Any value counts as a change.
                    state.LastValue = nextValue;
                }
            }

            return false;
        }

        private bool IsHitCountMet(Constraints.BreakpointRuntimeState state)
        {
            // Compares the already incremented runtime count with the target; an unknown condition
            // never breaks.
            switch (hitCountCondition)
            {
                case BreakpointHitCountCondition.Always:
                    return true;

                case BreakpointHitCountCondition.EqualTo:
                    return state.HitCount == hitCount;

                case BreakpointHitCountCondition.AtLeast:
                    return state.HitCount >= hitCount;

                default: break;
            }

            return false;
        }

        /// <summary>
        /// Write breakpoint information to the stream
        /// </summary>
        /// <param name="writer">Writer to write the breakpoint data into</param>
        public void WriteXml(XmlWriter writer)
        {
            // Begin Breakpoint
            writer.WriteStartElement("Breakpoint");

            Xml.XmlFormatter.WriteBoolAttribute(writer, "Enabled", enabled);
            Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "Expression", expressionText);

            // The mode is written only with a non-blank expression, Count only when not 0 and
            // CountCondition only when not Always, so a breakpoint left at defaults writes just
            // Enabled.
            if (!string.IsNullOrWhiteSpace(expressionText))
            {
                Xml.XmlFormatter.WriteEnumAttribute<BreakpointExpressionEvaluation>(writer, "When", expressionEvaluation);
            }

            Xml.XmlFormatter.WriteIntAttributeIfChanged(writer, "Count", hitCount, 0);

            if (hitCountCondition != BreakpointHitCountCondition.Always)
            {
                Xml.XmlFormatter.WriteEnumAttribute<BreakpointHitCountCondition>(writer, "CountCondition", hitCountCondition);
            }

            // End Breakpoint
            writer.WriteEndElement();
        }

        private bool ReadXml(XmlReader reader, Xml.XmlReadContext readContext)
        {
            // Parses the Breakpoint element's attributes through ReadAttributes.
            return Xml.XmlFormatter.ReadSimpleElement(reader, "Breakpoint", this.ReadAttributes, null);
        }

        /// <summary>
        /// Attempt the deserialization of the breakpoint from the reader
        /// </summary>
        public static BreakpointItem FromXml(XmlReader reader, Xml.XmlReadContext readContext, Constraints.IBreakpointHost owner)
        {
            // Returns null and leaves the reader where it is when it is not positioned on a
            // Breakpoint element; otherwise the new item's services come from the read context.
            if (reader.Name == "Breakpoint")
            {
                var breakpoint = new BreakpointItem(owner, readContext.GetContext());
                breakpoint.ReadXml(reader, readContext);
                return breakpoint;
            }

            return null;
        }

        #region Model Tree
        public string GetGridObjectClassName()
        {
            return "Breakpoint";
        }

        public string GetGridObjectDescription()
        {
            return null;
        }

        public string GetGridObjectInstanceName()
        {
            // Built from Location, so the name follows the owner's current display name.
            return "breakpoint on " + Location;
        }
        #endregion

        #region Property Grid
        public PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList propertyItems, Bindings.ObjectDefinition definition)
        {
            string generalCategoryName = Localization.ResourceStrings.CategoryName_General;
            // Categories are found or created by localized name, so repeated calls reuse existing
            // ones; only General is made visible here.
            var generalCategory = propertyItems.FindOrAdd(generalCategoryName);
            generalCategory.SetVisible(true);

            string expressionCategoryName = Localization.ResourceStrings.CategoryName_Expression;
            var expressionCategory = propertyItems.FindOrAdd(expressionCategoryName);

            string hitCountCategoryName = Localization.ResourceStrings.CategoryName_Count;
            var hitCountCategory = propertyItems.FindOrAdd(hitCountCategoryName);

            // String: Location
            PropertyGrid.TreeItem locationItem = new PropertyGrid.TreeItem(
                "Location",
                generalCategory,
                Location,
                Location,
                Dorvetec.PropertyGridFeel.edit,
                string.Empty,
                new DelegatedProperty<string>(
                    () => Location,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null
                ));
            // Location is added hidden and read-only, since its delegated property has a getter
            // but no setter.
            locationItem.SetHidden(true);
            propertyItems.Add(locationItem);

            // String: Expression
            PropertyGrid.TreeItem expressionItem = new PropertyGrid.TreeItem(
                "Expression",
                expressionCategory,
                Expression,
                string.Empty,
                PropertyGridFeel.editWithAutoComplete,
                "The expression to be evaluated",
                new DelegatedProperty<string>(
                    () => Expression,
                    (value) => Expression = value,
                    null,
                    null,
                    () => ((IDataErrorInfo)this)["Expression"],
                    null,
                    null,
                    null,
                    null
                ));
            // Edits on this row go through the Expression setter, which recompiles, and its error
            // delegate reads the IDataErrorInfo indexer so the last compile error is shown; the
            // row is added inactive.
            expressionItem.SetActive(false);
            propertyItems.Add(expressionItem);

            // Enum: When
            PropertyGrid.TreeItem whenItem = new PropertyGrid.TreeItem(
                "When",
                expressionCategory,
                expressionEvaluation,
                BreakpointExpressionEvaluation.WhenTrue,
                PropertyGridFeel.list,
                "When to break",
                new DelegatedProperty<BreakpointExpressionEvaluation>(
                    () => When,
                    (value) => When = value,
                    null,
                    () => Enum.GetNames(typeof(BreakpointExpressionEvaluation)),
                    null,
                    null,
                    null,
                    null,
                    null
                ));
            // This row and the Count Condition row offer the enum names as list choices and write
            // through the notifying setters.
            propertyItems.Add(whenItem);

            // Enum: Count Condition
            PropertyGrid.TreeItem countConditionItem = new PropertyGrid.TreeItem(
                "Count Condition",
                hitCountCategory,
                hitCountCondition,
                BreakpointHitCountCondition.Always,
                PropertyGridFeel.list,
                "When to break",
                new DelegatedProperty<BreakpointHitCountCondition>(
                    () => HitCountCondition,
                    (value) => HitCountCondition = value,
                    null,
                    () => Enum.GetNames(typeof(BreakpointHitCountCondition)),
                    null,
                    null,
                    null,
                    null,
                    null
                ));
            propertyItems.Add(countConditionItem);

            // Int32: Count
            PropertyGrid.TreeItem countItem = new PropertyGrid.TreeItem(
                "Count",
                hitCountCategory,
                hitCount,
                0,
                PropertyGridFeel.none,
                string.Empty,
                new DelegatedProperty<int>(
                    () => hitCount,
                    (value) => HitCount = value,
                    (int value, ref string error) =>
                    {
                        // Rejects negative counts with a localized error and accepts 0 and above;
                        // the predicate after it is true only when the condition is not Always,
                        // since Always ignores the target count.
                        if (value >= 0)
                        {
                            return true;
                        }

                        error = Localization.ResourceStrings.ErrorMustBeGreaterThanOrEqualToZero();
                        return false;
                    },
                    null,
                    null,
                    () => HitCountCondition != BreakpointHitCountCondition.Always,
                    null,
                    null,
                    null
                ));
            propertyItems.Add(countItem);

            // Returns the same list it was given, now holding the five added rows.
            return propertyItems;
        }
        #endregion

        #region Change Notification
        private void NotifyPropertyChanged(string name)
        {
            Action notify;
            notify = () =>
            {
                this.OnPropertyChanged(name);
            };

            // Raised inline when no context was captured or the caller is already on it; otherwise
            // Post queues the event, so listeners see it later, after the setter has returned.
            if (synchronizationContext == null || synchronizationContext == System.Threading.SynchronizationContext.Current)
            {
                notify();
            }
            else
            {
                synchronizationContext.Post((object state) => { notify(); }, null);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers there is nothing to raise.
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// This event is triggered when one of the properties of this breakpoint has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region IDataErrorInfo Members

        string IDataErrorInfo.Error
        {
            get { return null; }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                // Both the raw Expression column and the readable ExpressionString column report
                // the same compile error; every other column reports none.
                if (columnName == Scheduling.PropertyNames<BreakpointItem>.GetPropertyName<string>((b) => b.Expression))
                {
                    return expressionError;
                }
                else if (columnName == Scheduling.PropertyNames<BreakpointItem>.GetPropertyName<string>((b) => b.ExpressionString))
                {
                    return expressionError;
                }

                return null;
            }
        }

        #endregion

        #region Table Methods
        /// <summary>
        /// Items that keep the breakpoint expression up to date when referenced names change
        /// </summary>
        /// <returns>Enumerable items that resolve the breakpoint expression</returns>
        internal IEnumerable<PropertyGrid.IParentChangeListener> GetGridItems()
        {
            // Yields exactly one listener, built around compiledExpression as it is when
            // enumerated, which calls back on scope changes and refreshes.
            yield return Expressions2.ReferenceUpdateFactory.Create(compiledExpression, this.OnExpressionScopeChanged, this.OnExpressionRefreshed);
        }

        private void OnExpressionScopeChanged(PropertyGrid.ChangeScope scope)
        {
            // For the default scope or Scope2 the expression is recompiled from its current
            // rendering by assigning Expression to itself, which refreshes expressionError and
            // raises Expression when a session exists.
            if (scope == default || scope == PropertyGrid.ChangeScope.Scope2)
            {
                Expression = Expression;
                return;
            }

            // Scope1 only copies the compiled rendering into expressionText without recompiling,
            // so serialization saves the updated text, and raises both expression columns; other
            // scopes are ignored.
            if (scope == PropertyGrid.ChangeScope.Scope1)
            {
                expressionText = Expression;
                this.NotifyPropertyChanged(Scheduling.PropertyNames<BreakpointItem>.GetPropertyName<string>((b) => b.Expression));
                this.NotifyPropertyChanged(Scheduling.PropertyNames<BreakpointItem>.GetPropertyName<string>((b) => b.ExpressionString));
            }
        }

        private void OnExpressionRefreshed(PropertyGrid.RefreshReason reason)
        {
            // Any refresh reason recompiles the same way, from the compiled form's text when one
            // exists.
            Expression = Expression;
        }
        #endregion

        #region Serialization

        private void ReadAttributes(XmlReader reader)
        {
            // Each attribute goes to a plain setter below, so reading raises no change events,
            // does not notify the owner and does not compile the expression; compiledExpression
            // stays null until Expression is assigned.
            Xml.XmlFormatter.ReadBoolAttribute(reader, "Enabled", this.SetEnabled);
            Xml.XmlFormatter.ReadBoolAttribute(reader, "Expression", this.SetExpressionText);
            Xml.XmlFormatter.ReadBoolAttribute<BreakpointExpressionEvaluation>(reader, "When", this.SetExpressionEvaluation);
            Xml.XmlFormatter.ReadBoolAttribute(reader, "Count", this.SetHitCount);
            Xml.XmlFormatter.ReadBoolAttribute<BreakpointHitCountCondition>(reader, "CountCondition", this.SetHitCountCondition);
        }

        private void SetEnabled(bool value)
        {
            enabled = value;
        }

        private void SetExpressionText(string value)
        {
            expressionText = value;
        }

        private void SetExpressionEvaluation(BreakpointExpressionEvaluation value)
        {
            expressionEvaluation = value;
        }

        private void SetHitCount(int value)
        {
            hitCount = value;
        }

        private void SetHitCountCondition(BreakpointHitCountCondition value)
        {
            hitCountCondition = value;
        }

        #endregion
    }
}
