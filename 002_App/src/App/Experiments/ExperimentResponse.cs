/*
 * Represents one named response of an experiment: an expression compiled against the model's
 * object definition, with units, optional lower and upper bounds, an objective, and a list of
 * add-in parameters. Edits go through the property setters. These validate, recompile, record or
 * clear property errors in the object definition, and raise PropertyChanged.
 * GetGridPropertyItemList exposes the same setters to a property grid through getter/setter pairs.
 * WriteXml and ReadResponse store and restore the state as a "Response" element with nested bound
 * and parameter elements. The response also serves as the collection of its own parameters, and it
 * forwards model-change notifications to an updater wrapped around the compiled expression,
 * recompiling when a change calls for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Xml;

using GalteZa;
using GalteZa.Extensions;

using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;

using Bindings;
using Calendars;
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
using static ComponentExtensions.StringExtensions;
using static ComponentExtensions.UnitConversions;
using static Support.StringExtensions;
using EventDefinition = Recording.EventDefinition;


namespace App.Experiments
{
    /// <summary>
    /// Most edits run through the public setters, so validation, error recording and
    /// PropertyChanged happen in one place. The explicit interface bound setters write the fields
    /// directly but still raise PropertyChanged.
    /// </summary>
    internal class ExperimentResponse : IGridObject, INotifyPropertyChanged, GalteZa.IExperimentResponse, GalteZa.IExperimentParameters, IParentChangeListener
    {
        //Response
        string name;
        /// <summary>
        /// Null, empty or whitespace means "no display name"; the DisplayName getter then falls
        /// back to Name.
        /// </summary>
        string displayName;
        string description;
        /// <summary>
        /// Infinities mean "no bound"; the nullable public properties turn them into null, and the
        /// GalteZa interface sees the raw values.
        /// </summary>
        double lowerBound = Double.NegativeInfinity;
        double upperBound = Double.PositiveInfinity;
        /// <summary>
        /// Selects the unit family. The value None hides unit choices in the grid and leaves unit
        /// attributes out of the XML.
        /// </summary>
        DorvetecEnums.UnitType unitType;
        /// <summary>
        /// Unit sub-type the expression's result is measured in. It is reset whenever UnitType is
        /// assigned.
        /// </summary>
        int unitSubType;
        /// <summary>
        /// Unit sub-type used for presentation. It feeds DisplayNameWithUnits and is what the
        /// "Units" attribute records on save.
        /// </summary>
        int displayUnitSubType;
        /// <summary>
        /// Each bound keeps its own unit sub-type, so the two bounds can be entered in different
        /// units of the same family.
        /// </summary>
        int lowerBoundUnitSubType;
        int upperBoundUnitSubType;
        bool excludeNan;
        /// <summary>
        /// Raw text as last assigned. The Expression getter prefers the compiled form's text
        /// whenever a compiled expression exists.
        /// </summary>
        string expression;
        /// <summary>
        /// Reset to null at the start of every Expression assignment, and only filled in when an
        /// experiment is attached at that moment.
        /// </summary>
        IExpressionNode parsedExpression;
        /// <summary>
        /// Filled by the compiler's out parameter. A non-empty value marks the Expression property
        /// as in error, and Refresh recompiles while it is non-null.
        /// </summary>
        string expressionErrorString;
        ResponseObjective objective;
        /// <summary>
        /// Validation message for Name, or null when the last assigned name passed the whitespace
        /// check.
        /// </summary>
        string errorString;
        /// <summary>
        /// Read and written only through GetPrimaryFlag and SetPrimaryFlag. It is separate from
        /// Primary, which asks the experiment instead.
        /// </summary>
        bool specialResponse;
        Experiment2 experiment;

        /// <summary>
        /// The add-in parameters of this response. The indexers, Count, the enumerators and
        /// GetParameterList all read this one list.
        /// </summary>
        List<IExperimentParameter> parameters = new List<IExperimentParameter>();

        public ExperimentResponse(string name, Experiment2 experiment)
        {
            // Name is assigned before experiment. The initial name's check therefore only fills
            // errorString, and nothing is recorded in the object definition.
            Name = name;
            this.experiment = experiment;
            SetPrimaryFlag(true);
        }

        [Obfuscation(Exclude = true)]
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                // Cleared first so that a name that was invalid earlier does not leave a stale
                // message behind.
                errorString = null;
                // Rejects null, blank names and any name containing whitespace. For example, "My
                // Resp" differs from its stripped form "MyResp", so it fails.
                if (String.IsNullOrWhiteSpace(name) || Support.StringExtensions.RemoveWhitespace(name) != name)
                {
                    errorString = "Name must not be blank and contain no spaces";
                }
                NotifyPropertyChanged(nameof(Name));
                // With no display name set, DisplayName returns Name, so listeners of DisplayName
                // are told it changed as well.
                if (String.IsNullOrWhiteSpace(displayName))
                {
                    NotifyPropertyChanged(nameof(DisplayName));
                }
                // Mirrors the check into the object definition so the "Name" property shows as in
                // error or clean. This is skipped while detached.
                if (experiment != null)
                {
                    if (!string.IsNullOrEmpty(errorString))
                    {
                        experiment.GetModelSession().GetObjectDefinition().SetPropertyError(this, "Name");
                    }
                    else
                    {
                        experiment.GetModelSession().GetObjectDefinition().ClearPropertyError(this, "Name");
                    }
                }
            }
        }

        [Obfuscation(Exclude = true)]
        public string DisplayName
        {
            get
            {
                // Whitespace-only display names count as absent, so the grid and XML see Name
                // instead.
                return string.IsNullOrWhiteSpace(displayName) ? Name : displayName;

            }
            set
            {
                displayName = value;
                NotifyPropertyChanged(nameof(DisplayName));
            }
        }

        [Obfuscation(Exclude = true)]
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                NotifyPropertyChanged(nameof(Description));
            }
        }

        [Obfuscation(Exclude = true)]
        public string Expression
        {
            // After a successful compile this returns the compiled expression's text, which may
            // differ in form from the raw text that was assigned.
            get { return parsedExpression != null ? parsedExpression.ToString() : expression; }
            set
            {
                // Read through the getter before any field changes, so the comparison below is
                // against what callers last saw.
                string oldExpression = Expression;
                expression = value;
                // Cleared before compiling so that a skipped or failed compile never leaves the
                // previous compiled expression or error in place.
                parsedExpression = null;
                expressionErrorString = null;
                if (experiment != null)
                {
                    // Compiles only when attached to an experiment. Otherwise only the raw text is
                    // kept and no error is reported.
                    parsedExpression = ExpressionCompiler.Compile(expression, experiment.GetModelSession().GetObjectDefinition(), false, false, true, out expressionErrorString);
                }
                // Compares the previously visible text with the new raw text. Reassigning the same
                // visible text, as RefreshExpression does, recompiles without raising
                // PropertyChanged.
                if (oldExpression != expression)
                {
                    NotifyPropertyChanged(nameof(Expression));
                }
                // Records or clears the "Expression" property error from the compile result, so
                // the grid and object definition agree with expressionErrorString.
                if (experiment != null)
                {
                    if (!string.IsNullOrEmpty(expressionErrorString))
                    {
                        experiment.GetModelSession().GetObjectDefinition().SetPropertyError(this, "Expression");
                    }
                    else
                    {
                        experiment.GetModelSession().GetObjectDefinition().ClearPropertyError(this, "Expression");
                    }
                }
            }
        }

        [Obfuscation(Exclude = true)]
        public DorvetecEnums.UnitType UnitType
        {
            get { return unitType; }
            set
            {
                unitType = value;
                // Requires an attached experiment, which is used here and below without a check.
                // Currency responses start in the model's default currency code; every other unit
                // type starts at sub-type 0.
                if (unitType == DorvetecEnums.UnitType.Currency)
                {
                    UnitSubType = experiment.GetModelSession().GetObjectDefinition().GetCurrencySettings().CurrencyFilter.DefaultCurrencyCode;
                }
                else
                {
                    UnitSubType = 0;
                }
                // Both bound units follow the new expression unit, so bound units chosen earlier
                // are discarded on any UnitType assignment.
                LowerBoundUnitSubType = UpperBoundUnitSubType = UnitSubType;
                // Display units come from the session's setting for this unit type. Assigning
                // through the setter also notifies the experiment.
                DisplayUnitSubType = experiment.GetModelSession().GetUnitsFor(unitType);
                NotifyPropertyChanged(nameof(UnitType));
            }
        }

        [Obfuscation(Exclude = true)]
        public int UnitSubType
        {
            get
            {
                return unitSubType;
            }
            set
            {
                unitSubType = value;
                NotifyPropertyChanged(nameof(UnitSubType));
            }
        }

        [Obfuscation(Exclude = true)]
        public int DisplayUnitSubType
        {
            get
            {
                return displayUnitSubType;
            }
            set
            {
                displayUnitSubType = value;
                NotifyPropertyChanged(nameof(DisplayUnitSubType));

                // Tells the owning experiment about the new display units, unless the response is
                // detached.
                if (GetExperiment() != null)
                    GetExperiment().OnResponseChanged(this);
            }
        }

        [Obfuscation(Exclude = true)]
        public string DisplayNameWithUnits
        {
            get
            {
                // For UnitType None this returns just the display name. Otherwise it returns the
                // display name, a space, and the display unit's name in parentheses.
                return UnitType == DorvetecEnums.UnitType.None ? DisplayName
                    : String.Format("{0} ({1})", DisplayName, UnitName(UnitType, DisplayUnitSubType));
            }
        }

        internal Calendars.UnitConversions GetUnitConversions()
        {
            // Requires an attached experiment. Used by the base-unit conversions of both bounds.
            return experiment.UnitConversions;
        }

        [Obfuscation(Exclude = true)]
        public bool ExcludeNaN
        {
            get { return excludeNan; }
            set
            {
                excludeNan = value;
                NotifyPropertyChanged(nameof(ExcludeNaN));
            }
        }

        [Obfuscation(Exclude = true)]
        public double? LowerBound
        {
            get
            {
                return Double.IsNegativeInfinity(lowerBound) ? (double?)null : lowerBound;
            }
            set
            {
                // A null value stores negative infinity, so clearing the bound reads back as null
                // through the getter.
                if (!value.HasValue) lowerBound = Double.NegativeInfinity;
                else lowerBound = value.Value;
                NotifyPropertyChanged(nameof(LowerBound));
            }
        }

        [Obfuscation(Exclude = true)]
        public int LowerBoundUnitSubType
        {
            get { return lowerBoundUnitSubType; }
            set
            {
                lowerBoundUnitSubType = value;
                NotifyPropertyChanged(nameof(LowerBoundUnitSubType));
            }
        }

        [Obfuscation(Exclude = true)]
        public double? LowerBoundInBaseUnits
        {
            get
            {
                // Converts using the bound's own unit sub-type, not UnitSubType. A missing bound
                // stays null instead of being converted.
                double? value = LowerBound;
                return value.HasValue ? (double?)ToBaseUnits(UnitType, LowerBoundUnitSubType, GetUnitConversions(), LowerBound.Value) : null;
            }
        }

        [Obfuscation(Exclude = true)]
        public double? UpperBound
        {
            get
            {
                return Double.IsPositiveInfinity(upperBound) ? (double?)null : upperBound;
            }
            set
            {
                // A null value stores positive infinity, the upper-side "no bound" marker.
                if (!value.HasValue) upperBound = Double.PositiveInfinity;
                else upperBound = value.Value;
                NotifyPropertyChanged(nameof(UpperBound));
            }
        }

        [Obfuscation(Exclude = true)]
        public int UpperBoundUnitSubType
        {
            get { return upperBoundUnitSubType; }
            set
            {
                upperBoundUnitSubType = value;
                NotifyPropertyChanged(nameof(UpperBoundUnitSubType));
            }
        }

        [Obfuscation(Exclude = true)]
        public double? UpperBoundInBaseUnits
        {
            get
            {
                double? value = UpperBound;
                // Mirrors LowerBoundInBaseUnits, using the upper bound's unit sub-type.
                return value.HasValue ? (double?)ToBaseUnits(UnitType, UpperBoundUnitSubType, GetUnitConversions(), UpperBound.Value) : null;
            }
        }

        [Obfuscation(Exclude = true)]
        public ResponseObjective Objective
        {
            get { return objective; }
            set
            {
                objective = value;
                NotifyPropertyChanged(nameof(Objective));
            }
        }

        [Obfuscation(Exclude = true)]
        public bool Primary
        {
            // Asks the experiment on every read, so it requires an attached experiment. WriteXml
            // uses it to decide the "Primary" attribute.
            get { return experiment.IsSelectedResponse(this); }
        }

        [Obfuscation(Exclude = true)]
        public string ErrorString
        {
            get { return errorString; }
            set
            {
                errorString = value;
                NotifyPropertyChanged(nameof(ErrorString));
            }
        }

        public bool GetPrimaryFlag()
        {
            return specialResponse;
        }

        public void SetPrimaryFlag(bool specialResponse)
        {
            this.specialResponse = specialResponse;
        }

        public Experiment2 GetExperiment()
        {
            return experiment;
        }

        internal void SetExperiment(Experiment2 experiment)
        {
            // Only swaps the reference. The expression is not recompiled and property errors are
            // not updated until the next Expression assignment or Refresh.
            this.experiment = experiment;
        }

        // IExperimentResponse
        double GalteZa.IExperimentResponse.LowerBound
        {
            get { return lowerBound; }
            set
            {
                // Writes the field directly. An infinity passed here reads back as null from the
                // public LowerBound.
                lowerBound = value;
                NotifyPropertyChanged(nameof(LowerBound));
            }
        }

        double GalteZa.IExperimentResponse.UpperBound
        {
            get { return upperBound; }
            set
            {
                // Writes the field directly. Positive infinity here reads back as null from the
                // public UpperBound.
                upperBound = value;
                NotifyPropertyChanged(nameof(UpperBound));
            }
        }

        GalteZa.IExperiment GalteZa.IExperimentResponse.Experiment { get => experiment; }

        // IExperimentParameters
        public IExperimentParameters Parameters
        {
            get
            {
                // The response itself is the parameter collection, through the indexers, Count and
                // enumerators further down.
                return this;
            }
        }

        public string GetGridObjectClassName()
        {
            return ResourceStrings.ExperimentResponseName();
        }

        public string GetGridObjectDescription()
        {
            return ResourceStrings.ExperimentResponseDescription();
        }

        public string GetGridObjectInstanceName()
        {
            return Name;
        }

        public override string ToString()
        {
            return Name;
        }

        public TreeItemList GetGridPropertyItemList(TreeItemList list, Bindings.ObjectDefinition documentView)
        {
            // Builds the grid rows in three categories, plus a fourth for add-in parameters when
            // an add-in exists. Each row wraps a getter/setter pair, so grid edits take the same
            // path as code edits.
            TreeItem basicCategory = TreeItem.Create(ResourceStrings.CategoryName_Analysis, null, null, null, true);
            PropertyGridFeel categoryFeel = PropertyGridFeel.list;

            list.Add(basicCategory);
            // Changing the unit type here resets the expression, bound and display units through
            // the UnitType setter.
            list.Add(new TreeItem(ResourceStrings.ExperimentResponseUnitTypeDisplayName(), basicCategory, UnitType, DorvetecEnums.UnitType.None, PropertyGridFeel.list, ResourceStrings.ExperimentResponseUnitTypeDescription(),
                new DelegatedProperty<DorvetecEnums.UnitType>(() => UnitType, val => UnitType = val)));
            // The row reports expressionErrorString as its error, so a failed compile is flagged
            // on the expression row.
            TreeItem expression = new TreeItem(ResourceStrings.ExperimentResponseExpressionDisplayName(), basicCategory, Expression, null, PropertyGridFeel.editWithAutoCompleteJustForExperimentResponses, ResourceStrings.ExperimentResponseExpressionDescription(),
                new DelegatedProperty<string>(() => Expression, val => Expression = val, null, null,
                    () => { return expressionErrorString; }));
            list.Add(expression);
            // Nested under the expression row and hidden. Its choices are the unit names of the
            // current type, and the last lambda ties it to UnitType not being None. Each chosen
            // name is turned back into an id with FindUnitId.
            TreeItem expressionUnits = new TreeItem(ResourceStrings.ExperimentResponseExpressionUnitsDisplayName(), expression, UnitName(UnitType, UnitSubType), UnitName(UnitType, 0),
                categoryFeel, ResourceStrings.ExperimentResponseExpressionUnitsDescription(), new DelegatedProperty<string>(() => UnitName(UnitType, UnitSubType),
                val => UnitSubType = FindUnitId(UnitType, val, false), null, () => { return UnitNames(UnitType, null, UnitNameStyle.Default); }, null,
                () => UnitType != DorvetecEnums.UnitType.None));
            expressionUnits.SetHidden(true);
            list.Add(expressionUnits);
            list.Add(new TreeItem(ResourceStrings.ExperimentResponseObjectiveDisplayName(), basicCategory, Objective, ResponseObjective.None, PropertyGridFeel.none, ResourceStrings.ExperimentResponseObjectiveDescription(),
                new DelegatedProperty<ResponseObjective>(() => Objective, val => Objective = val)));
            // The row's value is the nullable LowerBound, which is null when there is no bound.
            TreeItem lowerBoundItem = new TreeItem(ResourceStrings.ExperimentResponseLowerBoundDisplayName(), basicCategory, LowerBound, Double.NegativeInfinity, PropertyGridFeel.none, ResourceStrings.ExperimentResponseLowerBoundDescription(),
                new DelegatedProperty<double?>(() => LowerBound, val => LowerBound = val));
            list.Add(lowerBoundItem);
            // Bound unit rows are nested under their bound row and edit that bound's own unit
            // sub-type.
            list.Add(new TreeItem(ResourceStrings.ExperimentResponseLowerBoundUnitsDisplayName(), lowerBoundItem, UnitName(UnitType, LowerBoundUnitSubType), UnitName(UnitType, 0), categoryFeel,
                ResourceStrings.ExperimentResponseLowerBoundUnitsDescription(), new DelegatedProperty<string>(() => UnitName(UnitType, LowerBoundUnitSubType),
                    val => LowerBoundUnitSubType = FindUnitId(UnitType, val, false), null, () => { return UnitNames(UnitType, null, UnitNameStyle.Default); }, null,
                    () => UnitType != DorvetecEnums.UnitType.None)));
            TreeItem upperBoundItem = new TreeItem(ResourceStrings.ExperimentResponseUpperBoundDisplayName(), basicCategory, UpperBound, Double.PositiveInfinity, PropertyGridFeel.none, ResourceStrings.ExperimentResponseUpperBoundDescription(),
                new DelegatedProperty<double?>(() => UpperBound, val => UpperBound = val));
            list.Add(upperBoundItem);
            list.Add(new TreeItem(ResourceStrings.ExperimentResponseUpperBoundUnitsDisplayName(), upperBoundItem, UnitName(UnitType, UpperBoundUnitSubType), UnitName(UnitType, 0), categoryFeel,
                ResourceStrings.ExperimentResponseUpperBoundUnitsDescription(), new DelegatedProperty<string>(() => UnitName(UnitType, UpperBoundUnitSubType),
                    val => { UpperBoundUnitSubType = FindUnitId(UnitType, val, false); }, null, () => { return UnitNames(UnitType, null, UnitNameStyle.Default); }, null,
                    () => UnitType != DorvetecEnums.UnitType.None)));
            list.Add(new TreeItem(ResourceStrings.ExperimentResponseExcludeNaNDisplayName(), basicCategory, ExcludeNaN, false, PropertyGridFeel.none, ResourceStrings.ExperimentResponseExcludeNaNDescription(),
                new DelegatedProperty<bool>(() => ExcludeNaN, val => ExcludeNaN = val)));

            TreeItem displayCategory = TreeItem.Create(ResourceStrings.CategoryName_Appearance, null, null, null, true);
            list.Add(displayCategory);
            list.Add(new TreeItem(ResourceStrings.ExperimentResponseDisplayNameDisplayName(), displayCategory, DisplayName, Name, PropertyGridFeel.none, ResourceStrings.ExperimentResponseDisplayNameDescription(), new DelegatedProperty<string>(() => DisplayName, val => DisplayName = val)));
            // Changing display units here also reaches the experiment through the
            // DisplayUnitSubType setter.
            list.Add(new TreeItem(ResourceStrings.ExperimentResponseDisplayUnitsDisplayName(), displayCategory, UnitName(UnitType, DisplayUnitSubType), UnitName(UnitType, 0), categoryFeel, ResourceStrings.ExperimentResponseDisplayUnitsDescription(),
                new DelegatedProperty<string>(() => UnitName(UnitType, DisplayUnitSubType), val => { DisplayUnitSubType = FindUnitId(UnitType, val, false); }, null,
                () => { return UnitNames(UnitType, null, UnitNameStyle.Default); }, null, () => UnitType != DorvetecEnums.UnitType.None)));
            // The display format is fixed at "G6", the row is hidden, and its setter ignores any
            // input.
            TreeItem displayFormat = new TreeItem(ResourceStrings.ExperimentResponseDisplayFormatDisplayName(), displayCategory, "G6", "G6", PropertyGridFeel.none, ResourceStrings.ExperimentResponseDisplayFormatDescription(), new DelegatedProperty<string>(() => "G6", val => { }));
            displayFormat.SetHidden(true);
            list.Add(displayFormat);

            TreeItem creationCategory = TreeItem.Create(ResourceStrings.CategoryName_General, null, null, null, true);
            list.Add(creationCategory);
            // Name edits pass ValidateName as the row's validator, and the row shows errorString
            // as its error.
            list.Add(new TreeItem(ResourceStrings.ExperimentResponseNameDisplayName(), creationCategory, Name, null, PropertyGridFeel.none, ResourceStrings.ExperimentResponseNameDescription(), new DelegatedProperty<string>(() => Name, val => Name = val, ValidateName,
            null, () => { return errorString; })));
            list.Add(new TreeItem(ResourceStrings.ExperimentResponseDescriptionDisplayName(), creationCategory, Description, string.Empty, PropertyGridFeel.multilineedit, ResourceStrings.ExperimentResponseDescriptionDescription(), new DelegatedProperty<string>(() => Description, val => Description = val)));

            // Add-in parameter rows appear only when the experiment has an add-in. The category
            // title includes the add-in's name.
            if (experiment.GetAddIn() != null)
            {
                TreeItem References = TreeItem.Create(string.Format(ResourceStrings.CategoryName_ExperimentationAddInParameters, experiment.GetAddInName()), null, null, null, true);
                list.Add(References);
                foreach (IExperimentParameter param in GetParameterList())
                {
                    if (param is ResponseParameter parameter)
                    {
                        // Enumeration-list parameters get a drop-down; every other type gets a
                        // plain edit box.
                        PropertyGridFeel pgf = (parameter.Type == GalteZa.ExperimentParameterType.EnumerationList) ? PropertyGridFeel.list : PropertyGridFeel.edit;
                        string category = parameter.GetDisplayName();
                        // Parameters with a display name are grouped in a sub-category under the
                        // references category; others sit directly in it.
                        TreeItem cat = string.IsNullOrEmpty(category) ? References : list.FindOrAdd(References.Name + "/" + category);
                        list.Add(new TreeItem(parameter.Name, cat, parameter.Value, null, pgf, parameter.GetDescription(),
                            new ParameterValueProperty(parameter, experiment.GetAddIn())));
                    }
                }
            }

            return list;
        }

        private bool ValidateName(string cleanName, ref string errorText)
        {
            // A name matching the current one under IsSameIgnoreCaseAlt is accepted without asking
            // the experiment. Otherwise the experiment decides, and a detached response accepts
            // any name.
            if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(Name, cleanName))
            {
                return true;
            }

            if (experiment != null)
            {
                return experiment.TryValidateResponseName(cleanName, ref errorText);
            }

            return true;
        }

        /// <summary>
        /// Adapts one response parameter to a grid row. Values are stored on the parameter as
        /// strings, while validation, change notice and list choices all come from the add-in.
        /// </summary>
        private class ParameterValueProperty : IGridPropertyItem
        {
            ResponseParameter parameter;
            IExperimentationAddIn addIn;

            internal ParameterValueProperty(ResponseParameter parameter, IExperimentationAddIn addIn)
            {
                this.parameter = parameter;
                this.addIn = addIn;
            }

            public void SetProperty(object val)
            {
                // A value that is not a string becomes null through the as-cast. The add-in is
                // told only after the value is stored.
                parameter.Value = val as string;
                addIn.ResponseParameterValueChanged((IExperimentResponse)parameter.GetResponse(), parameter);
            }

            public object GetProperty()
            {
                return parameter.Value;
            }

            public bool ValidateProperty(object val, ref string err)
            {
                // Validation is handed entirely to the add-in, which gets the proposed value as
                // text and may fill err.
                return addIn.ResponseParameterValueChanging((IExperimentResponse)parameter.GetResponse(), parameter, val.ToString(), ref err);
            }

            public bool HasValidator()
            {
                return true;
            }

            public Type PropertyType
            {
                get { return typeof(string); }
            }

            public bool IsVisible()
            {
                return true;
            }

            public bool IsEnabled()
            {
                return true;
            }

            /// <summary>
            /// The enabled state is fixed at true, so this setter does nothing.
            /// </summary>
            public void SetEnabled(bool val)
            {
            }

            public Color GetColor()
            {
                return Color.Empty;
            }

            public int ImageIndex()
            {
                return -1;
            }

            public string[] DisplayedValuesNeeded()
            {
                // Copies the add-in's list values into an array for the grid's drop-down, or
                // returns null when there is no add-in.
                return addIn == null ? null : (new List<string>(addIn.GetResponseParameterListValues((IExperimentResponse)parameter.GetResponse(), parameter))).ToArray();
            }

            public string ErrorText { get { return null; } }

            public IGridObjectCollection GetChildren()
            {
                return null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        const string XmlElement = "Response";

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                // Raises the event with the given property name; nothing happens when there are no
                // subscribers.
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        internal void WriteXml(XmlWriter writer, ItemsDocumentWriter context)
        {
            // Writes one Response element. Scalar settings go in attributes, each set bound
            // becomes a child element with its own Units attribute, and parameters go in a
            // Parameters child.
            writer.WriteStartElement(XmlElement);
            XmlFormatter.WriteAttribute(writer, "Name", Name);
            // The display name is written only when it differs from Name, because the getter
            // already falls back to Name.
            if (DisplayName != Name)
            {
                XmlFormatter.WriteAttribute(writer, "DisplayName", DisplayName);
            }

            XmlFormatter.WriteAttribute(writer, "Description", Description);
            XmlFormatter.WriteAttribute(writer, "Expression", Expression);

            // Units are saved by name and record the display unit, not UnitSubType. Both are
            // skipped when UnitType is None.
            if (UnitType != DorvetecEnums.UnitType.None)
            {
                XmlFormatter.WriteEnumAttribute(writer, "UnitType", UnitType);
                XmlFormatter.WriteAttributeIfNotEmpty(writer, "Units", UnitName(UnitType, DisplayUnitSubType));
            }

            if (ExcludeNaN)
            {
                XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExcludeNaN", ExcludeNaN);
            }

            // Primary comes from the experiment's current selection, not from the specialResponse
            // flag.
            if (Primary)
            {
                XmlFormatter.WriteAttribute(writer, "Primary", "True");
            }

            if (Objective != ResponseObjective.None)
            {
                XmlFormatter.WriteAttribute(writer, "Objective", Objective.ToString());
            }

            // A bound is written only when it is set, so an unbounded side has no element at all.
            // Values use the invariant culture, so 2.5 is written as "2.5" in any locale.
            if (LowerBound != null)
            {
                writer.WriteStartElement("LowerBound");
                if (UnitType != DorvetecEnums.UnitType.None)
                {
                    XmlFormatter.WriteAttributeIfNotEmpty(writer, "Units", UnitName(UnitType, LowerBoundUnitSubType));
                }

                writer.WriteValue(((double)LowerBound).ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            if (UpperBound != null)
            {
                writer.WriteStartElement("UpperBound");
                if (UnitType != DorvetecEnums.UnitType.None)
                {
                    XmlFormatter.WriteAttributeIfNotEmpty(writer, "Units", UnitName(UnitType, UpperBoundUnitSubType));
                }

                writer.WriteValue(((double)UpperBound).ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            if (parameters.Count > 0)
            {
                writer.WriteStartElement("Parameters");
                // Each parameter is cast to ResponseParameter to write its own element.
                parameters.ForEach(param => (param as ResponseParameter).WriteXml(writer));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        bool ReadResponseElement(XmlReader reader, XmlReadContext context, Experiment2 expt)
        {
            // Applies the Response element's attributes to this instance. Then each child element
            // is offered in turn to ReadLowerBound, ReadUpperBound and the Parameters reader until
            // one accepts it.
            return XmlFormatter.ReadSimpleElement(reader, XmlElement, attributes =>
            {
                string responseName = attributes.GetAttribute("Name");
                // The rename is skipped when the stored name matches the current one. A name
                // containing whitespace has it removed and keeps the original as DisplayName, so
                // "Total Cost" becomes Name "TotalCost" with DisplayName "Total Cost".
                if (!String.IsNullOrEmpty(responseName) && !ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(Name, responseName))
                {
                    if (Support.StringExtensions.HasWhitespace(responseName))
                    {
                        Name = Support.StringExtensions.RemoveWhitespace(responseName);
                        DisplayName = responseName;
                    }
                    else
                    {
                        Name = responseName;
                    }
                }

                // Read after the name, so an explicit DisplayName attribute replaces one derived
                // from a name containing whitespace.
                XmlFormatter.ReadBoolAttribute(reader, "DisplayName", (string val) => DisplayName = val);
                XmlFormatter.ReadBoolAttribute(reader, "Description", (string val) => Description = val);
                string expressionText = attributes.GetAttribute("Expression");
                // A missing or empty Expression attribute leaves the expression unchanged.
                // Otherwise the setter compiles the text at once against the experiment.
                if (!String.IsNullOrEmpty(expressionText))
                {
                    Expression = expressionText;
                }

                // UnitType must come before Units and the bound units, because its setter resets
                // every unit sub-type, and FindUnitId resolves names within the current type.
                XmlFormatter.ReadBoolAttribute<DorvetecEnums.UnitType>(attributes, "UnitType", val => UnitType = val);
                XmlFormatter.ReadBoolAttribute(attributes, "Units", (string val) => DisplayUnitSubType = FindUnitId(UnitType, val, false));
                XmlFormatter.ReadBoolAttribute(attributes, "ExcludeNaN", (bool val) => ExcludeNaN = val);
                // The lambda ignores the parsed value and asks the experiment to select this
                // response.
                XmlFormatter.ReadBoolAttribute(attributes, "Primary", (bool val) => expt.SelectResponse(this));

                XmlFormatter.ReadBoolAttribute(attributes, "LowerBound", (double val) => LowerBound = val);
                XmlFormatter.ReadBoolAttribute(attributes, "UpperBound", (double val) => UpperBound = val);
                XmlFormatter.ReadEnumAttributeWithOptions<ResponseObjective>(attributes, "Objective", true, val => Objective = val);
            },
            body => ReadLowerBound(body) || ReadUpperBound(body)
                || XmlFormatter.ReadSimpleElement(body, "Parameters", null, parametersReader => ResponseParameter.ReadResponseParameter(parametersReader, context, this) != null));
        }

        internal static ExperimentResponse ReadResponse(XmlReader reader, XmlReadContext context, Experiment2 expt)
        {
            // Any other element returns null without reading from the reader.
            if (reader.Name == XmlElement)
            {
                // Starts from the placeholder name "MyResponse". A stored name equal to it under
                // IsSameIgnoreCaseAlt is therefore not re-applied.
                ExperimentResponse r = new ExperimentResponse("MyResponse", expt);
                r.ReadResponseElement(reader, context, expt);
                // Added to the experiment's response list only after reading, so during the read
                // the response is not yet in that list.
                expt.GetExperimentResponses().Add(r);
                return r;
            }
            return null;
        }

        bool ReadLowerBound(XmlReader reader)
        {
            // The Units attribute sets the lower bound's unit sub-type, resolved against the
            // UnitType already read. The text is parsed with the invariant culture.
            return XmlFormatter.ReadSimpleElement(reader, "LowerBound",
                attributes => XmlFormatter.ReadBoolAttribute(attributes, "Units", (string val) => LowerBoundUnitSubType = FindUnitId(UnitType, val, false)),
                content =>
                {
                    double lb = 0;
                    string lbString = null;
                    // Returns true once content was read, even if the text does not parse; in that
                    // case LowerBound keeps its previous value.
                    if (XmlFormatter.ReadBinaryData(content, val => lbString = val))
                    {
                        // NumberStyles.Any also allows thousands separators and parentheses, so
                        // "1,000.5" parses as 1000.5 and "(3)" as -3.
                        if (Double.TryParse(lbString, NumberStyles.Any, CultureInfo.InvariantCulture, out lb))
                        {
                            LowerBound = lb;
                        }

                        return true;
                    }

                    return false;
                });
        }

        bool ReadUpperBound(XmlReader reader)
        {
            // Same steps as ReadLowerBound, applied to the upper bound and its unit sub-type.
            return XmlFormatter.ReadSimpleElement(reader, "UpperBound",
                attributes => XmlFormatter.ReadBoolAttribute(attributes, "Units", (string val) => UpperBoundUnitSubType = FindUnitId(UnitType, val, false)),
                content =>
                {
                    double ub = 0;
                    string ubString = null;
                    if (XmlFormatter.ReadBinaryData(content, val => ubString = val))
                    {
                        // A text that does not parse still counts as read, and UpperBound keeps
                        // its previous value.
                        if (Double.TryParse(ubString, NumberStyles.Any, CultureInfo.InvariantCulture, out ub))
                        {
                            UpperBound = ub;
                        }

                        return true;
                    }

                    return false;
                });
        }

        //-----------------------------------
        // INamedDorvetecCollection<IExperimentParameter>
        //
        public IExperimentParameter this[string name]
        {
            get
            {
                // A null name throws ArgumentNullException, and an empty name throws
                // ArgumentException.
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }

                if (name.Length == 0)
                {
                    throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
                }

                // Returns the first parameter whose name matches under IsSameIgnoreCaseAlt, or
                // null when none does.
                return GetParameterList().Find(p => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(p.Name, name));
            }
        }

        public int Count
        {
            get { return GetParameterList().Count; }
        }

        public IExperimentParameter this[int index]
        {
            // Indexes outside 0 to Count - 1 throw from the underlying list.
            get { return GetParameterList()[index]; }
        }

        public IEnumerator<IExperimentParameter> GetEnumerator()
        {
            return parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return parameters.GetEnumerator();
        }

        public List<IExperimentParameter> GetParameterList()
        {
            // Returns the live list, not a copy, so whatever a caller adds or removes changes this
            // response's parameters.
            return parameters;
        }
        //--------------------------

        public void Refresh(RefreshReason why)
        {
            // A partial refresh always recompiles. Any other reason recompiles only while the last
            // compile left a non-null error string, including an empty one.
            if (why == RefreshReason.Partial || expressionErrorString != null)
                RefreshExpression();
        }

        void RefreshExpression()
        {
            // Self-assignment re-runs the Expression setter. The current visible text is
            // recompiled and the property error updated, with no PropertyChanged when the text is
            // unchanged.
            Expression = Expression;
        }

        void PropagateToCompiledExpression(Action<IParentChangeListener> action)
        {
            // An expression that never compiled gets no model-change notices and reports no
            // referenced objects.
            if (this.parsedExpression != null)
            {
                // Wraps the compiled expression in an updater that calls ExpressionChanged back,
                // then hands it to the action.
                action(ReferenceUpdateFactory.Create(this.parsedExpression, this.ExpressionChanged, null));
            }
        }

        public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeScope why)
        {
            // This method and the listener methods after it all forward their notice unchanged to
            // the compiled expression through PropagateToCompiledExpression.
            PropagateToCompiledExpression(code => code.UpdateForParentObjectPropertyChange(property, why));
        }

        public void UpdateForParentObjectStateChange(StateVariableDefinition state, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectStateChange(state, why));
        }

        public void UpdateForParentObjectEventChange(EventDefinition anEvent, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectEventChange(anEvent, why));
        }

        public void UpdateForParentObjectMemberElementChange(ModelElement memberElement, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectMemberElementChange(memberElement, why));
        }

        public void UpdateForParentObjectListChange(ObjectList list, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectListChange(list, why));
        }

        public void UpdateForParentObjectListTupleChange(ObjectList list, TableRow tuple, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectListTupleChange(list, tuple, why));
        }

        public void UpdateForParentObjectTableChange(BoundTable table, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectTableChange(table, why));
        }

        public void UpdateForParentObjectTableColumnChange(BoundTable table, PropertyDefinition column, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectTableColumnChange(table, column, why));
        }

        public void UpdateForParentObjectTableKeyChange(BoundTable table, TableRow keyTuple, PropertyInstance key, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectTableKeyChange(table, keyTuple, key, why));
        }

        public void UpdateForParentObjectWorkScheduleChange(Calendars.CalendarDefinition obj, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectWorkScheduleChange(obj, why));
        }

        public void UpdateForParentObjectDayPatternChange(Calendars.DayPattern2 obj, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectDayPatternChange(obj, why));
        }

        public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix obj, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectChangeoverMatrixChange(obj, why));
        }

        public void UpdateForParentObjectLookupTableChange(Calendars.LookupTable data, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectLookupTableChange(data, why));
        }

        public void UpdateForParentObjectRateTableChange(Calendars.RateTable data, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectRateTableChange(data, why));
        }

        public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel obj, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectNeuralNetworkModelChange(obj, why));
        }

        public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition obj, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectTokenDefinitionChange(obj, why));
        }

        public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition obj, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectLibraryDefinitionChange(obj, why));
        }

        public void UpdateForParentObjectTransferPointChange(ExternalNodeElement obj, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectTransferPointChange(obj, why));
        }

        public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction obj, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectExpressionFunctionChange(obj, why));
        }

        public void UpdateForParentObjectInputParameterChange(InputParameter obj, ChangeScope why)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentObjectInputParameterChange(obj, why));
        }

        public void UpdateForParentElementFunctionHasDuplicateName(string name)
        {
            PropagateToCompiledExpression(code => code.UpdateForParentElementFunctionHasDuplicateName(name));
        }

        public void CollectReferencedObjects(IReferenceCollector collector)
        {
            // Collects the objects the compiled expression refers to; nothing is collected when it
            // is not compiled.
            PropagateToCompiledExpression(code => code.CollectReferencedObjects(collector));
        }

        void ExpressionChanged(ChangeScope why)
        {
            // The default scope or Scope2 recompiles from the current visible text.
            if (why == default(ChangeScope) || why == ChangeScope.Scope2)
            {
                RefreshExpression();
                return;
            }

            // Scope1 copies the compiled text into the raw field without recompiling. Any other
            // scope is ignored.
            if (why == ChangeScope.Scope1)
            {
                // After this copy, a later recompile or a save with no compiled expression uses
                // the updated text rather than the old raw text.
                expression = Expression;
                NotifyPropertyChanged(nameof(Expression));
            }
        }
    }
}
