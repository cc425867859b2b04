/*
 * Defines a named target on a bound table. Three unit-aware expression editors give a value and
 * optional lower and upper bounds. Evaluating a row classifies the value as within bounds, above,
 * below or without a value, and picks a status text that falls back to a localized default. The
 * data format and unit type decide which settings apply, and changing them tells the owning table
 * to refresh its groups or property descriptors. The same state is exposed through a property grid
 * item list, XML persistence and the ITarget interface. Parent-object change notifications are
 * forwarded to listeners built around whichever expressions exist.
 */
namespace ValueProviders;

using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using Bindings;
using Calendars;
using ComponentExtensions;
using Constraints;
using Definitions;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using ModelHelpers;
using Properties;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Recording;
using Schedules;
using Storage;
using Support;
using Tables;
using Xml;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using EventDefinition = Recording.EventDefinition;
using StringExtensions = ComponentExtensions.StringExtensions;
using LicenseManager = Schedules.LicenseManager;

/// <summary>
/// Every notification, runtime lookup and model query goes through the owning table, which is fixed
/// at construction and never reassigned.
/// </summary>
internal class TableTarget : IGridObject, IParentChangeListener, ITarget, ITableTarget, IOwnedByBag
{
	private string name;

	/// <summary>
	/// Main value editor; its ExpressionObject decides whether ComputeResult evaluates anything,
	/// and its unit code drives the conversions in GetTargetValue and GetUnitsSuffix.
	/// </summary>
	public readonly UnitExpressionEditor valueExpression;

	/// <summary>
	/// Optional upper bound; when its ExpressionObject is null, ComputeResult skips the
	/// above-bounds check and reports the upper bound as NaN.
	/// </summary>
	public readonly UnitExpressionEditor upperBoundExpression;

	/// <summary>
	/// Optional lower bound, handled like the upper bound: no ExpressionObject means no
	/// below-bounds check and a NaN lower value.
	/// </summary>
	public readonly UnitExpressionEditor lowerBoundExpression;

	/// <summary>
	/// Chooses how raw doubles are turned into typed values and which status labels apply; change
	/// it through SetDataFormat so that the unit type and the table's descriptors stay in step.
	/// </summary>
	private TargetExpressionDataFormat dataFormat;

	private UnitType unitType;

	/// <summary>
	/// Each status label field may be null or whitespace, in which case the matching Get...Text
	/// method returns the localized default instead of the stored text.
	/// </summary>
	private string withinBoundsLabel;

	private string belowLowerBoundLabel;

	private string aboveUpperBoundLabel;

	private string noValueLabel;

	private string trueLabel;

	private string falseLabel;

	private string displayName;

	private string description;

	/// <summary>
	/// The same tag is written by WriteXml and checked by ReadXml and ReadTargetFromXml, so
	/// changing it breaks loading of previously saved targets.
	/// </summary>
	private const string ElementName = "Target";

	[Browsable(false)]
	private string categoryName;

	private string displayFormat;

	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			// Stores the name first, then tells the table the group changed so that anything
			// showing the name picks up the new value.
			name = value;
			table.OnGroupRefreshed(this);
		}
	}

	private readonly BoundTable table;

	public TargetExpressionDataFormat GetDataFormat()
	{
		return dataFormat;
	}

	/// <summary>
	/// Boolean and other non-numeric formats carry no units, so they force the unit type to None;
	/// SetUnitType then notifies the table itself. Standard and Integer keep the current unit and
	/// only refresh the table's property descriptors.
	/// </summary>
	public void SetDataFormat(TargetExpressionDataFormat format)
	{
		dataFormat = format;
		if (dataFormat != TargetExpressionDataFormat.Standard && dataFormat != TargetExpressionDataFormat.Integer)
		{
			SetUnitType(UnitType.None);
		}
		else
		{
			table.RefreshPropertyDescriptors(this);
		}
	}

	public UnitType GetUnitType()
	{
		return unitType;
	}

	public void SetUnitType(UnitType type)
	{
		// The unit type is stored before the table is notified and the editors are reset. The
		// editors read it back through the delegate passed in the constructor, so they see the new
		// type.
		unitType = type;
		table.OnGroupRefreshed(this);
		valueExpression.ResetUnitDefault();
		upperBoundExpression.ResetUnitDefault();
		lowerBoundExpression.ResetUnitDefault();
	}

	/// <summary>
	/// Returns an empty string for UnitType.None, otherwise a space followed by the unit name in
	/// parentheses. TargetNameWithUnits appends this to the short name.
	/// </summary>
	public string GetUnitsSuffix()
	{
		if (GetUnitType() != UnitType.None)
		{
			return string.Format(" ({0})", ComponentExtensions.UnitConversions.UnitName(GetUnitType(), valueExpression.GetUnitCode()));
		}
		return string.Empty;
	}

	[System.Reflection.Obfuscation(Exclude = true)]
	public string TargetNameWithUnits => GetShortName() + GetUnitsSuffix();

	public string WithinBoundsLabel
	{
		get
		{
			return withinBoundsLabel;
		}
		set
		{
			withinBoundsLabel = value;
			// The within-bounds label is the only status label whose setter refreshes the table's
			// property descriptors and rebinds every row.
			table.RefreshPropertyDescriptors(this);
			table.BindAll(this);
		}
	}

	/// <summary>
	/// With a null, empty or whitespace label, this returns the localized default, so callers
	/// always get displayable text.
	/// </summary>
	public string GetWithinBoundsText()
	{
		if (string.IsNullOrWhiteSpace(withinBoundsLabel))
		{
			return ResourceStrings.TargetWithinBoundsStatusDefault();
		}
		return withinBoundsLabel;
	}

	/// <summary>
	/// This and the remaining label setters below store the value without notifying the table.
	/// </summary>
	public string BelowLowerBoundLabel
	{
		get
		{
			return belowLowerBoundLabel;
		}
		set
		{
			belowLowerBoundLabel = value;
		}
	}

	internal string GetBelowLowerBoundText()
	{
		if (string.IsNullOrWhiteSpace(belowLowerBoundLabel))
		{
			return ResourceStrings.TargetBelowBoundsStatusDefault();
		}
		return belowLowerBoundLabel;
	}

	public string AboveUpperBoundLabel
	{
		get
		{
			return aboveUpperBoundLabel;
		}
		set
		{
			aboveUpperBoundLabel = value;
		}
	}

	internal string GetAboveUpperBoundText()
	{
		if (string.IsNullOrWhiteSpace(aboveUpperBoundLabel))
		{
			return ResourceStrings.TargetAboveBoundsStatusDefault();
		}
		return aboveUpperBoundLabel;
	}

	public string NoValueLabel
	{
		get
		{
			return noValueLabel;
		}
		set
		{
			noValueLabel = value;
		}
	}

	internal string GetNoValueText()
	{
		if (string.IsNullOrWhiteSpace(noValueLabel))
		{
			return ResourceStrings.TargetNoValueStatusDefault();
		}
		return noValueLabel;
	}

	public string TrueLabel
	{
		get
		{
			return trueLabel;
		}
		set
		{
			trueLabel = value;
		}
	}

	internal string GetTrueText()
	{
		if (string.IsNullOrWhiteSpace(trueLabel))
		{
			return ResourceStrings.TargetTrueStatusDefault();
		}
		return trueLabel;
	}

	public string FalseLabel
	{
		get
		{
			return falseLabel;
		}
		set
		{
			falseLabel = value;
		}
	}

	internal string GetFalseText()
	{
		if (string.IsNullOrWhiteSpace(falseLabel))
		{
			return ResourceStrings.TargetFalseStatusDefault();
		}
		return falseLabel;
	}

	public string DisplayName
	{
		get
		{
			return displayName;
		}
		set
		{
			displayName = value;
			// A display-name change refreshes the table's property descriptors so the new caption
			// reaches the grid columns.
			table.RefreshPropertyDescriptors(this);
		}
	}

	/// <summary>
	/// Whitespace-only display names count as missing, so Name is returned in that case.
	/// </summary>
	public string GetDisplayNameOrName()
	{
		if (!string.IsNullOrWhiteSpace(DisplayName))
		{
			return DisplayName;
		}
		return Name;
	}

	/// <summary>
	/// Uses the same fallback as GetDisplayNameOrName; TargetNameWithUnits and FullPathName are
	/// built from this value.
	/// </summary>
	public string GetShortName()
	{
		if (!string.IsNullOrWhiteSpace(DisplayName))
		{
			return DisplayName;
		}
		return Name;
	}

	/// <summary>
	/// Joins the owning table's display name and the short name with a dot, e.g. table "Orders" and
	/// target "Late" give "Orders.Late".
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public string FullPathName => string.Join(".", GetOwner().DisplayName, GetShortName());

	public string CategoryName
	{
		get
		{
			return categoryName;
		}
		set
		{
			categoryName = value;
		}
	}

	public string Description
	{
		get
		{
			return description;
		}
		set
		{
			description = value;
		}
	}

	public string DisplayFormat
	{
		get
		{
			return displayFormat;
		}
		set
		{
			displayFormat = value;
		}
	}

	internal TableTarget(string targetName, BoundTable owner)
	{
		// Category and display format start empty rather than null; the other label fields start
		// null and fall back to defaults.
		categoryName = string.Empty;
		displayFormat = "";
		name = targetName;
		// The table must be assigned before the editors are built, because both table.Parent and
		// GetServiceContainer read it.
		table = owner;
		// The unit type is read lazily through the delegate, so later SetUnitType calls are seen
		// by the editor. A unit-code change callback refreshes the table's descriptors so
		// conversions and captions update.
		valueExpression = new UnitExpressionEditor(table.Parent, false, false, this, () => GetUnitType(), delegate(int unitCode)
		{
			table.RefreshPropertyDescriptors(this);
		}, GetServiceContainer(), "Expression", null);
		upperBoundExpression = new UnitExpressionEditor(table.Parent, false, false, this, () => GetUnitType(), delegate(int unitCode)
		{
			table.RefreshPropertyDescriptors(this);
		}, GetServiceContainer(), "Expression", null);
		lowerBoundExpression = new UnitExpressionEditor(table.Parent, false, false, this, () => GetUnitType(), delegate(int unitCode)
		{
			table.RefreshPropertyDescriptors(this);
		}, GetServiceContainer(), "Expression", null);
	}

	/// <summary>
	/// Used when loading from XML: the name starts null and is filled in by ReadAttributes.
	/// </summary>
	private TableTarget(BoundTable owner)
		: this(null, owner)
	{
	}

	public BoundTable GetOwner()
	{
		return table;
	}

	private ServiceContainer GetServiceContainer()
	{
		return table.Parent.Context;
	}

	/// <summary>
	/// Without a parent this returns DateTime.MinValue, so date values computed by ToDateTime are
	/// then offsets from that minimum.
	/// </summary>
	internal DateTime GetStartTime()
	{
		if (table.Parent != null)
		{
			return table.Parent.Coordinator.GetRunSettings().StartTime;
		}
		return DateTime.MinValue;
	}

	/// <summary>
	/// A NaN number of hours is treated as zero, and any exception from the conversion also yields
	/// a zero span, so the result falls back to the run start time rather than failing.
	/// </summary>
	public DateTime ToDateTime(double hours)
	{
		TimeSpan timeSpan = TimeSpan.Zero;
		try
		{
			timeSpan = TimeConversion.HoursToTimeSpan((!double.IsNaN(hours)) ? hours : 0.0);
		}
		catch
		{
			timeSpan = TimeSpan.Zero;
		}
		return GetStartTime() + timeSpan;
	}

	internal object GetTargetValue(double value)
	{
		// Standard converts from base units using the value editor's unit code. Integer does the
		// same, then truncates toward zero (3.7 becomes 3) and maps NaN to int.MinValue. Boolean
		// is true for any nonzero input, NaN included. DateTime offsets from the run start. Any
		// other format returns null.
		return GetDataFormat() switch
		{
			TargetExpressionDataFormat.Standard => ComponentExtensions.UnitConversions.FromBaseUnits(GetUnitType(), valueExpression.GetUnitCode(), (ICurrencyAware)GetStatisticsSettings(), value), 
			TargetExpressionDataFormat.Integer => (!double.IsNaN(value)) ? ((int)ComponentExtensions.UnitConversions.FromBaseUnits(GetUnitType(), valueExpression.GetUnitCode(), (ICurrencyAware)GetStatisticsSettings(), value)) : int.MinValue, 
			TargetExpressionDataFormat.Boolean => value != 0.0, 
			TargetExpressionDataFormat.DateTime => ToDateTime(value), 
			_ => null, 
		};
	}

	[System.Reflection.Obfuscation(Exclude = true)]
	public double UpperBoundStaticValue => upperBoundExpression.GetStaticValue();

	[System.Reflection.Obfuscation(Exclude = true)]
	public double LowerBoundStaticValue => lowerBoundExpression.GetStaticValue();

	public Calendars.UnitConversions GetStatisticsSettings()
	{
		// The null-conditional chain returns null when the table, its parent or the coordinator is
		// missing.
		return table?.Parent?.Coordinator?.GetRunSettings().GetUnitsProvider();
	}

	public StatisticConfidenceIntervalType GetConfidenceIntervalType()
	{
		StatisticConfidenceIntervalType? intervalType = table?.Parent?.Coordinator?.GetRunSettings().GetConfidenceIntervalType();
		// When any link in the chain is null, the nullable result is empty and the Default
		// interval type is returned.
		return intervalType.GetValueOrDefault(StatisticConfidenceIntervalType.Default);
	}

	/// <summary>
	/// Reassigning an editor's ExpressionText to itself runs its setter again, and that is the
	/// refresh. A Partial refresh does this for all three editors; otherwise only editors with a
	/// non-null ExpressionDisplay are refreshed.
	/// </summary>
	public void Refresh(RefreshReason reason)
	{
		if (reason == RefreshReason.Partial || valueExpression.ExpressionDisplay != null)
		{
			valueExpression.ExpressionText = valueExpression.ExpressionText;
		}
		if (reason == RefreshReason.Partial || upperBoundExpression.ExpressionDisplay != null)
		{
			upperBoundExpression.ExpressionText = upperBoundExpression.ExpressionText;
		}
		if (reason == RefreshReason.Partial || lowerBoundExpression.ExpressionDisplay != null)
		{
			lowerBoundExpression.ExpressionText = lowerBoundExpression.ExpressionText;
		}
	}

	/// <summary>
	/// Evaluates the value for one row in a run context rented from the run space's pool, then
	/// compares it with whichever bounds exist. Any exception, including ones raised by the
	/// throwing reporter, is traced and turns into BoundsValue.Undefined, as does a missing value
	/// expression.
	/// </summary>
	internal BoundsValue ComputeResult(BoundTable boundTable, int rowIndex, ObjectRunSpace runSpace)
	{
		if (valueExpression.ExpressionObject != null)
		{
			try
			{
				if (valueExpression.ExpressionObject != null)
				{
					using RunContext context = ((ElementRunSpace)runSpace).GetRunContext().GetRunSpacePool().Rent(runSpace, null, runSpace, boundTable, runSpace, rowIndex);
					// With a reporter that throws, evaluation errors go straight to the catch
					// block instead of producing a partial result.
					IErrorReporter reporter = new ThrowingReporter();
					string text = GetWithinBoundsText();
					ExpressionValue value = valueExpression.ExpressionObject.GetExpressionValue(context, runSpace, null, GetUnitType(), valueExpression.GetUnitCode(), ((ElementRunSpace)runSpace).GetRunContext().UnitConversions(), true, reporter);
					// The defaults describe a value that is within bounds and has no known bounds;
					// the branches below override only what applies.
					BoundsType result = BoundsType.WithinBounds;
					double upper = double.NaN;
					double lower = double.NaN;
					
					// Boolean targets never check bounds. The text is the false label unless the
					// value is both nonzero and not NaN; the result stays WithinBounds and both
					// bounds stay NaN.
					if (GetDataFormat() == TargetExpressionDataFormat.Boolean)
					{
						text = GetFalseText();
						if (value != (ExpressionValue)0.0 && !double.IsNaN((double)value))
						{
							text = GetTrueText();
						}
					}
					else if (double.IsNaN((double)value))
					{
						// A NaN value is reported as NoValue without evaluating either bound.
						text = GetNoValueText();
						result = BoundsType.NoValue;
					}
					else
					{
						if (upperBoundExpression.ExpressionObject != null)
						{
							// The bound is evaluated with the target's unit type and the bound
							// editor's own unit code. If the bound itself is NaN, the comparison
							// is false and the value stays within bounds.
							upper = (double)upperBoundExpression.ExpressionObject.GetExpressionValue(context, runSpace, null, GetUnitType(), upperBoundExpression.GetUnitCode(), ((ElementRunSpace)runSpace).GetRunContext().UnitConversions(), true, reporter);
							// For example, a value of 12 with an upper bound of 10 gives
							// AboveBounds with the above-bounds text.
							if (value > (ExpressionValue)upper)
							{
								text = GetAboveUpperBoundText();
								result = BoundsType.AboveBounds;
							}
						}
						// The lower check runs after the upper one. If a value is both above the
						// upper bound and below the lower bound, the lower-bound text and
						// BelowBounds replace the upper result.
						if (lowerBoundExpression.ExpressionObject != null)
						{
							lower = (double)lowerBoundExpression.ExpressionObject.GetExpressionValue(context, runSpace, null, GetUnitType(), lowerBoundExpression.GetUnitCode(), ((ElementRunSpace)runSpace).GetRunContext().UnitConversions(), true, reporter);
							if (value < (ExpressionValue)lower)
							{
								text = GetBelowLowerBoundText();
								result = BoundsType.BelowBounds;
							}
						}
					}
					// Both evaluated bounds are returned with the value, so callers can show the
					// limits the row was judged against.
					return new BoundsValue((double)value, text, result, upper, lower);
				}
			}
			catch (Exception ex)
			{
				// The failure is traced rather than rethrown, so one bad expression does not stop
				// the other rows or targets from being computed.
				Trace.TraceError("Exception computing results for table target. Message: " + ex.Message + ", Stack trace: " + ex.StackTrace);
			}
		}
		return BoundsValue.Undefined;
	}

	/// <summary>
	/// Six columns are always added for this target, sharing the row cache.
	/// </summary>
	internal void AddPropertyDescriptors(PerformanceRowCache cache, Action<PropertyDescriptor> add)
	{
		add(new DoubleValueColumn(this, cache));
		add(new StringValueColumn(this, cache));
		add(new FormattedDoubleColumn(this, cache));
		add(new FormattedStringColumn(this, cache));
		add(new DerivedDoubleColumn(this, cache));
		add(new PercentColumn(this, cache));
		// The color column is added only when the table has a parent and risk analysis is not
		// disabled on its coordinator.
		if (GetOwner().Parent != null && !GetOwner().Parent.Coordinator.IsRiskAnalysisDisabled())
		{
			add(new ColorColumn(this, cache));
		}
	}

	public string GetGridObjectClassName()
	{
		return ResourceStrings.TargetClassName();
	}

	public string GetGridObjectDescription()
	{
		return ResourceStrings.TargetDescription();
	}

	public string GetGridObjectInstanceName()
	{
		return Name;
	}

	public TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition definition)
	{
		// FindOrAdd reuses categories already in the list, so several targets can contribute to
		// the same groups.
		TreeItem valueCategory = items.FindOrAdd(ResourceStrings.CategoryName_Value);
		TreeItem statusCategory = items.FindOrAdd(ResourceStrings.StatusCategoryName());
		TreeItem appearanceCategory = items.FindOrAdd(ResourceStrings.CategoryName_Appearance);
		TreeItem generalCategory = items.FindOrAdd(ResourceStrings.CategoryName_General);
		// Value and general groups start visible, while status and appearance groups start
		// collapsed from view.
		valueCategory.SetVisible(true);
		statusCategory.SetVisible(false);
		appearanceCategory.SetVisible(false);
		generalCategory.SetVisible(true);
		valueExpression.AddPropertyItems(items, valueCategory, ResourceStrings.TableTargetPropertyExpressionName(), ResourceStrings.TableTargetPropertyExpressionDescription(), ResourceStrings.TableTargetPropertyUnitsName(), ResourceStrings.TableTargetPropertyUnitsDescription(), null);
		// Each grid item reads and writes through a delegate pair, so grid edits go through
		// SetDataFormat, SetUnitType and the property setters and trigger their notifications.
		items.Add(new TreeItem(ResourceStrings.TableTargetPropertyDataFormatName(), valueCategory, GetDataFormat(), TargetExpressionDataFormat.Standard, PropertyGridFeel.list, ResourceStrings.TableTargetPropertyDataFormatDescription(), new DelegatedProperty<TargetExpressionDataFormat>(() => GetDataFormat(), delegate(TargetExpressionDataFormat format)
		{
			SetDataFormat(format);
		})));
		items.Add(new TreeItem(ResourceStrings.TableTargetPropertyUnitTypeName(), valueCategory, GetUnitType(), UnitType.None, PropertyGridFeel.list, ResourceStrings.TableTargetPropertyUnitTypeDescription(), new DelegatedProperty<UnitType>(() => GetUnitType(), delegate(UnitType type)
		{
			SetUnitType(type);
		})));
		// The trailing predicate ties the bound editors to non-Boolean formats, matching
		// ComputeResult, which ignores bounds for Boolean targets.
		lowerBoundExpression.AddPropertyItems(items, valueCategory, ResourceStrings.TableTargetPropertyLowerBoundName(), ResourceStrings.TableTargetPropertyLowerBoundDescription(), ResourceStrings.TableTargetPropertyUnitsName(), ResourceStrings.TableTargetPropertyUnitsDescription(), () => GetDataFormat() != TargetExpressionDataFormat.Boolean);
		upperBoundExpression.AddPropertyItems(items, valueCategory, ResourceStrings.TableTargetPropertyUpperBoundName(), ResourceStrings.TableTargetPropertyUpperBoundDescription(), ResourceStrings.TableTargetPropertyUnitsName(), ResourceStrings.TableTargetPropertyUnitsDescription(), () => GetDataFormat() != TargetExpressionDataFormat.Boolean);
		// The four bounds-related status labels carry a predicate that is true for non-Boolean
		// formats.
		items.Add(new TreeItem(ResourceStrings.TableTargetPropertyWithinBoundsName(), statusCategory, WithinBoundsLabel, null, PropertyGridFeel.edit, ResourceStrings.TableTargetPropertyWithinBoundsDescription(), new DelegatedProperty<string>(() => WithinBoundsLabel, delegate(string label)
		{
			WithinBoundsLabel = label;
		}, null, null, null, () => GetDataFormat() != TargetExpressionDataFormat.Boolean)));
		items.Add(new TreeItem(ResourceStrings.TableTargetPropertyBelowLowerBoundName(), statusCategory, BelowLowerBoundLabel, null, PropertyGridFeel.edit, ResourceStrings.TableTargetPropertyBelowLowerBoundDescription(), new DelegatedProperty<string>(() => BelowLowerBoundLabel, delegate(string label)
		{
			BelowLowerBoundLabel = label;
		}, null, null, null, () => GetDataFormat() != TargetExpressionDataFormat.Boolean)));
		items.Add(new TreeItem(ResourceStrings.TableTargetPropertyAboveUpperBoundName(), statusCategory, AboveUpperBoundLabel, null, PropertyGridFeel.edit, ResourceStrings.TableTargetPropertyAboveUpperBoundDescription(), new DelegatedProperty<string>(() => AboveUpperBoundLabel, delegate(string label)
		{
			AboveUpperBoundLabel = label;
		}, null, null, null, () => GetDataFormat() != TargetExpressionDataFormat.Boolean)));
		items.Add(new TreeItem(ResourceStrings.TableTargetPropertyNoValueName(), statusCategory, NoValueLabel, null, PropertyGridFeel.edit, ResourceStrings.TableTargetPropertyNoValueDescription(), new DelegatedProperty<string>(() => NoValueLabel, delegate(string label)
		{
			NoValueLabel = label;
		}, null, null, null, () => GetDataFormat() != TargetExpressionDataFormat.Boolean)));
		// The true and false labels carry the opposite predicate, true only for the Boolean
		// format.
		items.Add(new TreeItem(ResourceStrings.TableTargetPropertyTrueStatusName(), statusCategory, TrueLabel, null, PropertyGridFeel.edit, ResourceStrings.TableTargetPropertyTrueStatusDescription(), new DelegatedProperty<string>(() => TrueLabel, delegate(string label)
		{
			TrueLabel = label;
		}, null, null, null, () => GetDataFormat() == TargetExpressionDataFormat.Boolean)));
		items.Add(new TreeItem(ResourceStrings.TableTargetPropertyFalseStatusName(), statusCategory, FalseLabel, null, PropertyGridFeel.edit, ResourceStrings.TableTargetPropertyFalseStatusDescription(), new DelegatedProperty<string>(() => FalseLabel, delegate(string label)
		{
			FalseLabel = label;
		}, null, null, null, () => GetDataFormat() == TargetExpressionDataFormat.Boolean)));
		items.Add(new TreeItem(ResourceStrings.DisplayNameProp, appearanceCategory, DisplayName, null, PropertyGridFeel.edit, ResourceStrings.TableTargetPropertyDisplayNameDescription(), new DelegatedProperty<string>(() => DisplayName, delegate(string text)
		{
			DisplayName = text;
		})));
		// The display format item applies only to the Standard format.
		items.Add(new TreeItem(ResourceStrings.TableTargetDisplayFormatName(), appearanceCategory, DisplayFormat, "", PropertyGridFeel.edit, ResourceStrings.TableTargetDisplayFormatDescription(), new DelegatedProperty<string>(() => DisplayFormat, delegate(string format)
		{
			DisplayFormat = format;
		}, null, null, null, () => GetDataFormat() == TargetExpressionDataFormat.Standard)));
		// Renames from the grid are checked by ValidateName before the Name setter runs.
		items.Add(new TreeItem(ResourceStrings.TableTargetPropertyNameName(), generalCategory, Name, null, PropertyGridFeel.none, ResourceStrings.TableTargetPropertyNameDescription(), new DelegatedProperty<string>(() => Name, delegate(string text)
		{
			Name = text;
		}, ValidateName)));
		items.Add(new TreeItem(ResourceStrings.InstanceDescriptionPropertyName(), generalCategory, Description, string.Empty, PropertyGridFeel.multilineedit, ResourceStrings.TableTargetPropertyDescriptionDescription(), new DelegatedProperty<string>(() => Description, delegate(string text)
		{
			Description = text;
		})));
		// The operational planning category and its item appear only when the license created from
		// this target's service container is a paid one.
		if (LicenseManager.Create(GetServiceContainer()).IsPaidLicense())
		{
			TreeItem planningCategory = items.FindOrAdd(ResourceStrings.CategoryName_OperationalPlanning);
			planningCategory.SetVisible(false);
			items.Add(new TreeItem(ResourceStrings.TableTargetOperationalPlanningCategoryNameName(), planningCategory, CategoryName, string.Empty, PropertyGridFeel.none, ResourceStrings.TableTargetOperationalPlanningCategoryNameDescription(), new DelegatedProperty<string>(() => CategoryName, delegate(string text)
			{
				CategoryName = text;
			})));
		}
		return items;
	}

	/// <summary>
	/// Writes one element with attributes, then the value, lower-bound and upper-bound expressions,
	/// each tagged with the current unit type.
	/// </summary>
	public void WriteXml(XmlWriter writer)
	{
		writer.WriteStartElement(ElementName);
		XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", Name);
		XmlFormatter.WriteEnumAttribute(writer, "DataFormat", GetDataFormat());
		XmlFormatter.WriteEnumAttribute(writer, "UnitType", GetUnitType());
		// Only the label set that matches the current format is written. Labels of the other kind
		// are dropped on save even when they are set.
		if (GetDataFormat() == TargetExpressionDataFormat.Boolean)
		{
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "TrueStatus", TrueLabel);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "FalseStatus", FalseLabel);
		}
		else
		{
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "WithinBoundsStatus", WithinBoundsLabel);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "BelowBoundsStatus", BelowLowerBoundLabel);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "AboveBoundsStatus", AboveUpperBoundLabel);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "NoValueStatus", NoValueLabel);
		}
		XmlFormatter.WriteAttributeIfNotEmpty(writer, "DisplayName", DisplayName);
		XmlFormatter.WriteAttributeIfNotEmpty(writer, "DisplayFormat", DisplayFormat);
		XmlFormatter.WriteAttributeIfNotEmpty(writer, "CategoryName", CategoryName);
		XmlFormatter.WriteAttributeIfNotEmpty(writer, "Description", Description);
		valueExpression.WriteXml(writer, "Expression", GetUnitType());
		lowerBoundExpression.WriteXml(writer, "LowerBound", GetUnitType());
		upperBoundExpression.WriteXml(writer, "UpperBound", GetUnitType());
		writer.WriteEndElement();
	}

	public bool ReadXml(XmlReader reader, XmlReadContext context)
	{
		return XmlFormatter.ReadSimpleElement(reader, ElementName, ReadAttributes, ReadBody);
	}

	/// <summary>
	/// Returns null without reading when the reader is not on a Target element; otherwise it builds
	/// a target with a null name and fills it from the XML.
	/// </summary>
	public static TableTarget ReadTargetFromXml(XmlReader reader, XmlReadContext context, BoundTable owner)
	{
		if (reader.Name == ElementName)
		{
			TableTarget target = new TableTarget(owner);
			target.ReadXml(reader, context);
			return target;
		}
		return null;
	}

	/// <summary>
	/// Attributes are applied in this order. DataFormat is read before UnitType because setting a
	/// Boolean or DateTime format resets the unit to None. Reading UnitType afterwards restores the
	/// saved unit.
	/// </summary>
	private void ReadAttributes(XmlReader reader)
	{
		// Setting Name here already notifies the table, which the private constructor assigned
		// before reading began.
		XmlFormatter.ReadBoolAttribute(reader, "Name", (string value) => Name = value);
		XmlFormatter.ReadBoolAttribute<TargetExpressionDataFormat>(reader, "DataFormat", (TargetExpressionDataFormat value) => SetDataFormat(value));
		XmlFormatter.ReadBoolAttribute<UnitType>(reader, "UnitType", (UnitType value) => SetUnitType(value));
		XmlFormatter.ReadBoolAttribute(reader, "WithinBoundsStatus", (string value) => WithinBoundsLabel = value);
		XmlFormatter.ReadBoolAttribute(reader, "BelowBoundsStatus", (string value) => BelowLowerBoundLabel = value);
		XmlFormatter.ReadBoolAttribute(reader, "AboveBoundsStatus", (string value) => AboveUpperBoundLabel = value);
		XmlFormatter.ReadBoolAttribute(reader, "NoValueStatus", (string value) => NoValueLabel = value);
		XmlFormatter.ReadBoolAttribute(reader, "TrueStatus", (string value) => TrueLabel = value);
		XmlFormatter.ReadBoolAttribute(reader, "FalseStatus", (string value) => FalseLabel = value);
		XmlFormatter.ReadBoolAttribute(reader, "DisplayName", (string value) => DisplayName = value);
		XmlFormatter.ReadBoolAttribute(reader, "DisplayFormat", (string value) => DisplayFormat = value);
		XmlFormatter.ReadBoolAttribute(reader, "CategoryName", (string value) => CategoryName = value);
		XmlFormatter.ReadBoolAttribute(reader, "Description", (string value) => Description = value);
	}

	/// <summary>
	/// Each editor is offered the current child element in turn; the method returns true once one
	/// of them consumes it and false when none recognizes it. It passes the current unit type, so
	/// it depends on the UnitType attribute having been applied first.
	/// </summary>
	private bool ReadBody(XmlReader reader)
	{
		if (valueExpression.ReadXml(reader, "Expression", GetUnitType()))
		{
			return true;
		}
		if (lowerBoundExpression.ReadXml(reader, "LowerBound", GetUnitType()))
		{
			return true;
		}
		if (upperBoundExpression.ReadXml(reader, "UpperBound", GetUnitType()))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// The syntax check always runs first. The model-wide identifier check is skipped when the new
	/// name matches the current one under IsSameIgnoreCaseAlt, or when there is no table.
	/// </summary>
	public bool ValidateName(string newName, ref string error)
	{
		if (!NameValidator.IsValidName(newName, ref error))
		{
			return false;
		}
		if (!StringExtensions.IsSameIgnoreCaseAlt(Name, newName) && table != null && !table.GetModel().IsValidIdentifier(newName, ref error))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// These three callbacks refresh one editor each by reassigning its text. ForEachExpression
	/// hands them to the listeners it creates.
	/// </summary>
	private void RefreshValueExpression(ChangeScope scope)
	{
		valueExpression.ExpressionText = valueExpression.ExpressionText;
	}

	private void RefreshUpperBoundExpression(ChangeScope scope)
	{
		upperBoundExpression.ExpressionText = upperBoundExpression.ExpressionText;
	}

	private void RefreshLowerBoundExpression(ChangeScope scope)
	{
		lowerBoundExpression.ExpressionText = lowerBoundExpression.ExpressionText;
	}

	/// <summary>
	/// Wraps each editor that has an ExpressionObject in a listener from ReferenceUpdateFactory.
	/// Editors without one are skipped, so an action can run zero to three times.
	/// </summary>
	private void ForEachExpression(Action<IParentChangeListener> action)
	{
		if (valueExpression.ExpressionObject != null)
		{
			action(ReferenceUpdateFactory.Create(valueExpression.ExpressionObject, RefreshValueExpression, null));
		}
		if (upperBoundExpression.ExpressionObject != null)
		{
			action(ReferenceUpdateFactory.Create(upperBoundExpression.ExpressionObject, RefreshUpperBoundExpression, null));
		}
		if (lowerBoundExpression.ExpressionObject != null)
		{
			action(ReferenceUpdateFactory.Create(lowerBoundExpression.ExpressionObject, RefreshLowerBoundExpression, null));
		}
	}

	/// <summary>
	/// This and the following UpdateFor methods all forward the same notification to each
	/// expression's listener. A referenced item that changes can then cause the matching editor to
	/// refresh its text.
	/// </summary>
	public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectPropertyChange(property, scope);
		});
	}

	public void UpdateForParentObjectStateChange(StateVariableDefinition state, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectStateChange(state, scope);
		});
	}

	public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectEventChange(eventDefinition, scope);
		});
	}

	public void UpdateForParentObjectMemberElementChange(ModelElement element, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectMemberElementChange(element, scope);
		});
	}

	public void UpdateForParentObjectListChange(ObjectList list, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectListChange(list, scope);
		});
	}

	public void UpdateForParentObjectListTupleChange(ObjectList list, TableRow item, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectListTupleChange(list, item, scope);
		});
	}

	public void UpdateForParentObjectTableChange(BoundTable changedTable, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectTableChange(changedTable, scope);
		});
	}

	public void UpdateForParentObjectTableColumnChange(BoundTable changedTable, PropertyDefinition column, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectTableColumnChange(changedTable, column, scope);
		});
	}

	public void UpdateForParentObjectTableKeyChange(BoundTable changedTable, TableRow key, PropertyInstance keyDefinition, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectTableKeyChange(changedTable, key, keyDefinition, scope);
		});
	}

	public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition workSchedule, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectWorkScheduleChange(workSchedule, scope);
		});
	}

	public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectDayPatternChange(dayPattern, scope);
		});
	}

	public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix matrix, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectChangeoverMatrixChange(matrix, scope);
		});
	}

	public void UpdateForParentObjectLookupTableChange(LookupTable lookupTable, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectLookupTableChange(lookupTable, scope);
		});
	}

	public void UpdateForParentObjectRateTableChange(RateTable rateTable, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectRateTableChange(rateTable, scope);
		});
	}

	public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectNeuralNetworkModelChange(model, scope);
		});
	}

	public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition tokenDefinition, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectTokenDefinitionChange(tokenDefinition, scope);
		});
	}

	public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition libraryDefinition, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectLibraryDefinitionChange(libraryDefinition, scope);
		});
	}

	public void UpdateForParentObjectTransferPointChange(ExternalNodeElement transferPoint, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectTransferPointChange(transferPoint, scope);
		});
	}

	public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction function, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectExpressionFunctionChange(function, scope);
		});
	}

	public void UpdateForParentObjectInputParameterChange(InputParameter inputParameter, ChangeScope scope)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentObjectInputParameterChange(inputParameter, scope);
		});
	}

	public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.UpdateForParentElementFunctionHasDuplicateName(functionName);
		});
	}

	/// <summary>
	/// Reference collection uses the same per-expression listeners, so only expressions that exist
	/// contribute referenced objects.
	/// </summary>
	public void CollectReferencedObjects(IReferenceCollector referencedObjects)
	{
		ForEachExpression((IParentChangeListener listener) =>
		{
			listener.CollectReferencedObjects(referencedObjects);
		});
	}

	/// <summary>
	/// Returns the dotted owner-and-target path, so the text depends on both display names.
	/// </summary>
	public override string ToString()
	{
		return FullPathName;
	}

	string ITarget.Name
	{
		get
		{
			return Name;
		}
		set
		{
			// A null name raises ArgumentNullException, while an empty or whitespace name raises
			// ArgumentException with the validator's empty-name message.
			if (value == null)
			{
				throw new ArgumentNullException();
			}
			if (string.IsNullOrWhiteSpace(value))
			{
				throw new ArgumentException(NameValidator.EmptyNameMessage);
			}
			string error = null;
			// This identifier check runs even when the value equals the current name; any error
			// text from the model becomes the exception message.
			if (!GetOwner().GetModel().IsValidIdentifier(value, ref error))
			{
				throw new ArgumentException(error);
			}
			Name = value;
		}
	}

	string ITarget.FullPathName => FullPathName;

	TargetType ITarget.TargetType
	{
		get
		{
			// Formats outside the four listed ones are reported as Standard.
			return GetDataFormat() switch
			{
				TargetExpressionDataFormat.Standard => TargetType.Standard, 
				TargetExpressionDataFormat.Integer => TargetType.Integer, 
				TargetExpressionDataFormat.Boolean => TargetType.Boolean, 
				TargetExpressionDataFormat.DateTime => TargetType.DateTime, 
				_ => TargetType.Standard, 
			};
		}
		set
		{
			// TargetType values not listed here leave the data format unchanged.
			switch (value)
			{
			case TargetType.Standard:
				SetDataFormat(TargetExpressionDataFormat.Standard);
				break;
			case TargetType.Integer:
				SetDataFormat(TargetExpressionDataFormat.Integer);
				break;
			case TargetType.Boolean:
				SetDataFormat(TargetExpressionDataFormat.Boolean);
				break;
			case TargetType.DateTime:
				SetDataFormat(TargetExpressionDataFormat.DateTime);
				break;
			}
		}
	}

	/// <summary>
	/// Converts between the API's unit enum and the internal one through UnitTypeMapper; the setter
	/// goes through SetUnitType so the table and editors are notified.
	/// </summary>
	DorvetecUnitType ITarget.UnitType
	{
		get
		{
			return UnitTypeMapper.ToApiUnitType(GetUnitType());
		}
		set
		{
			SetUnitType(UnitTypeMapper.ToUnitType(value));
		}
	}

	/// <summary>
	/// The expression properties read and write raw text; assigning text goes through the editor's
	/// setter, the same path that Refresh uses.
	/// </summary>
	string ITarget.ValueExpression
	{
		get
		{
			return valueExpression.ExpressionText;
		}
		set
		{
			valueExpression.ExpressionText = value;
		}
	}

	string ITarget.LowerBoundExpression
	{
		get
		{
			return lowerBoundExpression.ExpressionText;
		}
		set
		{
			lowerBoundExpression.ExpressionText = value;
		}
	}

	string ITarget.UpperBoundExpression
	{
		get
		{
			return upperBoundExpression.ExpressionText;
		}
		set
		{
			upperBoundExpression.ExpressionText = value;
		}
	}

	/// <summary>
	/// Both risk thresholds are read from the table's coordinator on every access instead of being
	/// stored here.
	/// </summary>
	int ITarget.MediumRiskThreshold => table.Parent.Coordinator.GetMediumRiskThreshold();

	int ITarget.HighRiskThreshold => table.Parent.Coordinator.GetHighRiskThreshold();

	/// <summary>
	/// Ownership is a reference comparison against the model's object definition, not a name or
	/// value match.
	/// </summary>
	public bool IsOwnedBy(Bindings.ObjectDefinition definition)
	{
		return (object)definition == table.GetModel().GetObjectDefinition();
	}
}
