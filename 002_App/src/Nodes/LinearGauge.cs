/*
 * A model node that draws a bar gauge between a minimum and a maximum value. It holds a tick
 * count, a look, an orientation, a height and an expression, and persists them as attributes of a
 * "LinearGauge" XML element. The expression is compiled against the model's definition, or against
 * the attached target's definition when the gauge is attached. Each appearance setter notifies the
 * drawing context. At run time, the nested GaugeDisplay re-reads these settings on every update
 * and evaluates the compiled expression in the current run space. Parent-change callbacks are
 * forwarded to a reference updater built around the compiled expression, and that updater reports
 * back through OnReferenceChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using App.Geometry;
using App.Tools;
using Behaviors;
using Bindings;
using Buffers;
using Calendars;
using Decorations;
using Definitions;
using Expressions;
using Expressions2;
using Hosting;
using Localization;
using ModelElements;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Recording;
using GalteZa;
using DorvetecTypes;
using Storage;
using Tables;
using Textures;
using Visuals;
using Xml;
using LogExpressions;
using ReferenceResolver = Properties2.ReferenceResolver;
using EventDefinition = Recording.EventDefinition;
using ExpressionContext = Visuals.ExpressionContext;

namespace Nodes;

/// <summary>
/// Linear gauge that shows the value of an expression within a configurable range.
/// </summary>
internal class LinearGauge : RotationAwareRectangle, IChartDisplayOwner, IGridObject, IScaleRange, IAnimatedObject, AttachableObject, IParentChangeListener, INotifyPropertyChanged, IHasHeight
{
    public const float DefaultMinimumValue = 0f;
    public const float DefaultMaximumValue = 1f;
    /// <summary>
    /// The clamp in the Ticks setter keeps the tick count at 2 or more, so this default is always a
    /// valid value.
    /// </summary>
    public const int DefaultTicks = 6;
    public const VisualSide DefaultOrientation = VisualSide.Front;
    public const double DefaultHeight = 0d;
    internal const string ElementName = "LinearGauge";
    public static readonly string DefaultLookIndex = string.Empty;

    /// <summary>
    /// A non-null value marks the gauge as attached and changes the scope used to compile the
    /// expression. Assigning this field directly does not recompile; the AttachedObject setter
    /// does.
    /// </summary>
    public IExportContext2 AttachedTarget;

    private float minimumValue;
    private VisualSide orientation;
    private double height;
    private string expressionError;
    private string expressionText;
    /// <summary>
    /// When this is non-null, its ToString is the text that GetExpressionText returns, which takes
    /// precedence over expressionText.
    /// </summary>
    private IExpressionNode compiledExpression;
    private bool hidePropertyItems;
    private string lookIndex = DefaultLookIndex;
    /// <summary>
    /// These initializers match DefaultMaximumValue and DefaultTicks. minimumValue and height start
    /// at 0, which matches their defaults.
    /// </summary>
    private float maximumValue = 1f;
    private int ticks = 6;

    public event PropertyChangedEventHandler PropertyChanged;

    public LinearGauge(Vector3 minCorner, Vector3 maxCorner, ChartContext context) : base(minCorner, maxCorner, context)
    {
    }

    public string LookIndex
    {
        get { return lookIndex; }
        set
        {
            lookIndex = value;
            // This setter, like the others below, tells the drawing context that only the
            // appearance changed, so displays pick up the new value on their next update.
            drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
        }
    }

    public float MinimumValue
    {
        get { return minimumValue; }
        set
        {
            minimumValue = value;
            drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
        }
    }

    public float MaximumValue
    {
        get { return maximumValue; }
        set
        {
            maximumValue = value;
            drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
        }
    }

    public int Ticks
    {
        get { return ticks; }
        set
        {
            // Values below 2 are raised to 2, so 0, 1 and -5 all become 2. This also applies to
            // values read from XML.
            ticks = Math.Max(2, value);
            drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
        }
    }

    public VisualSide GetOrientation()
    {
        return orientation;
    }

    public void SetOrientation(VisualSide value)
    {
        orientation = value;
        drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
    }

    public double GetHeight()
    {
        return height;
    }

    public void SetHeight(double value)
    {
        height = value;
        drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
    }

    /// <summary>
    /// The explicit interface member routes through SetHeight, so setting height this way still
    /// raises the appearance notification.
    /// </summary>
    double IHasHeight.Height
    {
        get { return GetHeight(); }
        set { SetHeight(value); }
    }

    /// <summary>
    /// The alignment argument is not used; the display gets the owner, node, tracker and offset.
    /// </summary>
    public override DisplayInstance CreateDisplayInstance(IDisplayNode node, ChangeTracker tracker, VisualAlignment alignment, Vector3 offset)
    {
        return new GaugeDisplay(this, node, tracker, offset);
    }

    protected override string XmlElementName
    {
        get { return ElementName; }
    }

    protected override void WriteAttributesToXml(XmlWriter writer, SymbolExportWriter exportWriter)
    {
        base.WriteAttributesToXml(writer, exportWriter);
        // An empty look is the default and is left out of the XML, so reading a file without the
        // attribute keeps the default.
        if (!string.IsNullOrEmpty(LookIndex))
        {
            XmlFormatter.WriteAttribute(writer, "Look", LookIndex);
        }
        // Min and Max are always written, even when they equal their defaults.
        XmlFormatter.WriteFloatAttribute(writer, "Min", MinimumValue);
        XmlFormatter.WriteFloatAttribute(writer, "Max", MaximumValue);
        XmlFormatter.WriteIntAttributeIfChanged(writer, "Ticks", Ticks, 0);
        // YHeight is written only when non-zero, which matches the 0 default used when the
        // attribute is absent.
        if (GetHeight() != 0d)
        {
            XmlFormatter.WriteDoubleAttribute(writer, "YHeight", GetHeight(), 0d);
        }
        if (!string.IsNullOrEmpty(GetExpressionText()))
        {
            XmlFormatter.WriteAttribute(writer, "Expression", GetExpressionText());
        }
    }

    /// <summary>
    /// The base attributes are read first. Each value then goes through its property setter, so
    /// Ticks is clamped and every assignment triggers an appearance notification. The expression is
    /// compiled last, after the other state is loaded.
    /// </summary>
    protected override void ReadAttributesFromXml(XmlReader reader, XmlReadContext readContext)
    {
        base.ReadAttributesFromXml(reader, readContext);
        string look = reader.GetAttribute("Look");
        // Look is replaced only when the attribute is present and non-empty; otherwise the current
        // value stays.
        if (!string.IsNullOrEmpty(look))
        {
            LookIndex = look;
        }
        XmlFormatter.ReadBoolAttribute(reader, "Min", (float value) => MinimumValue = value);
        XmlFormatter.ReadBoolAttribute(reader, "Max", (float value) => MaximumValue = value);
        XmlFormatter.ReadBoolAttribute(reader, "Ticks", (int value) => Ticks = value);
        XmlFormatter.ReadBoolAttribute(reader, "YHeight", (double value) => SetHeight(value));
        // A missing Expression attribute gives null here, which clears the text and compiles a
        // null expression.
        SetExpressionText(reader.GetAttribute("Expression"));
    }

    public string GetExpressionText()
    {
        if (compiledExpression != null)
        {
            return compiledExpression.ToString();
        }
        return expressionText;
    }

    /// <summary>
    /// Stores the raw text, clears the previous error and recompiles. Any new compile error ends up
    /// in expressionError, where the property grid shows it. The model context is then refreshed
    /// for this gauge.
    /// </summary>
    public void SetExpressionText(string value)
    {
        expressionText = value;
        expressionError = null;
        Storage.ObjectDefinition scope = ((ModelContext)Context).Definition();
        ReferenceResolver resolver = null;
        if (AttachedTarget != null)
        {
            // When attached, the attached target's definition becomes the scope. The resolver
            // comes from the model definition's query helper, so references can still reach the
            // model.
            scope = AttachedTarget.definition as Storage.ObjectDefinition;
            resolver = ((ModelContext)Context).Definition().GetQueryHelper();
        }
        // The out parameter overwrites expressionError. If compilation fails, compiledExpression
        // may be null, and GetExpressionText then falls back to the raw text.
        compiledExpression = ExpressionCompiler.Compile(expressionText, scope, resolver, false, false, true, out expressionError);
        (Context as ModelContext).Refresh(this);
    }

    public string GetGridObjectClassName()
    {
        return ResourceStrings.LinearGaugeClassName();
    }

    public string GetGridObjectDescription()
    {
        return ResourceStrings.LinearGaugeDescription();
    }

    public string GetGridObjectInstanceName()
    {
        return GetExpressionText();
    }

    /// <summary>
    /// Adds the items to the Value category. When the gauge is attached, a hidden read-only item
    /// shows the attached object's instance name. The expression item is wired to GetExpressionText
    /// and SetExpressionText, and its error accessor returns the latest compile error.
    /// </summary>
    public TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition definition)
    {
        TreeItem category = items.FindOrAdd(ResourceStrings.CategoryName_Value);
        if (AttachedTarget != null)
        {
            TreeItem attachedItem = new TreeItem(ResourceStrings.AttachedObjectDisplayName(), category, AttachedTarget.InstanceName, null, Dorvetec.PropertyGridFeel.edit, ResourceStrings.AttachedObjectDescription(),
                new DelegatedProperty<string>(() => AttachedTarget.InstanceName, null, null, null, null, null, null, null, null));
            attachedItem.SetHidden(true);
            items.Add(attachedItem);
        }
        items.Add(new TreeItem(ResourceStrings.ExpressionDisplayName(), category, GetExpressionText(), string.Empty, Dorvetec.PropertyGridFeel.editWithAutoCompleteJustForStatusObjects, ResourceStrings.ExpressionDescription(),
            new DelegatedProperty<string>(() => GetExpressionText(), value => SetExpressionText(value), null, null, () => expressionError, null, null, null, null)));
        if (hidePropertyItems)
        {
            items.ForEach(item => item.SetHidden(true));
        }
        return items;
    }

    /// <summary>
    /// Always true, so the gauge is treated as animated and its display is updated at run time.
    /// </summary>
    public bool IsAnimated
    {
        get { return true; }
    }

    /// <summary>
    /// Builds a copy of this gauge for an attached object. AttachedTarget is set before the
    /// expression text so that the copy compiles against the attached object's definition. The
    /// offset is applied last, after the center, rotation and rotation settings are copied.
    /// </summary>
    public IDisplayContainer CreateAttachedVersion(ModelContext context, IExportContext2 attachedObject, Vector3 offset)
    {
        LinearGauge gauge = context.CreateLinearGauge(GetMinCorner(), GetMaxCorner(), false);
        gauge.SetCenter(GetCenter());
        gauge.AttachedTarget = attachedObject;
        gauge.SetExpressionText(GetExpressionText());
        gauge.LookIndex = LookIndex;
        gauge.MinimumValue = MinimumValue;
        gauge.MaximumValue = MaximumValue;
        gauge.Ticks = Ticks;
        gauge.SetOrientation(GetOrientation());
        gauge.Rotation = Rotation;
        gauge.SetHeight(GetHeight());
        CopyRotationSettingsTo(gauge);
        gauge.Offset(offset, ModeKind.Hidden);
        return gauge;
    }

    public bool IsAttached
    {
        get { return AttachedTarget != null; }
    }

    public IExportContext2 AttachedObject
    {
        get { return AttachedTarget; }
        // Unlike writing AttachedTarget directly, this setter recompiles the expression under the
        // new scope.
        set
        {
            AttachedTarget = value;
            RecompileExpression();
        }
    }

    private void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Passes the current text, taken from the compiled expression when there is one, back through
    /// SetExpressionText. This rebuilds the compiled form in the current scope.
    /// </summary>
    private void RecompileExpression()
    {
        SetExpressionText(GetExpressionText());
    }

    public void Refresh(RefreshReason reason)
    {
        RecompileExpression();
    }

    /// <summary>
    /// Builds a fresh reference updater around the compiled expression on every call, with
    /// OnReferenceChanged as its callback. When there is no compiled expression, the call does
    /// nothing.
    /// </summary>
    private void NotifyExpressionReferences(Action<IParentChangeListener> action)
    {
        if (compiledExpression != null)
        {
            action.Invoke(ReferenceUpdateFactory.Create(compiledExpression, OnReferenceChanged, null));
        }
    }

    public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectPropertyChange(property, change));
    }

    public void UpdateForParentObjectStateChange(StateVariableDefinition state, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectStateChange(state, change));
    }

    public void UpdateForParentObjectEventChange(Recording.EventDefinition parentEvent, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectEventChange(parentEvent, change));
    }

    public void UpdateForParentObjectMemberElementChange(LogExpressions.ModelElement element, ChangeScope change)
    {
        // The gauge recompiles when the attached target itself changes with Scope2, before the
        // change is forwarded to the expression's references like any other.
        if (element == AttachedTarget && change == ChangeScope.Scope2)
        {
            RecompileExpression();
        }
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectMemberElementChange(element, change));
    }

    public void UpdateForParentObjectListChange(ObjectList list, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectListChange(list, change));
    }

    public void UpdateForParentObjectListTupleChange(ObjectList list, TableRow tuple, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectListTupleChange(list, tuple, change));
    }

    public void UpdateForParentObjectTableChange(BoundTable table, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectTableChange(table, change));
    }

    public void UpdateForParentObjectTableColumnChange(BoundTable table, PropertyDefinition column, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectTableColumnChange(table, column, change));
    }

    public void UpdateForParentObjectTableKeyChange(BoundTable table, TableRow key, PropertyInstance keyProperty, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectTableKeyChange(table, key, keyProperty, change));
    }

    public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition workSchedule, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectWorkScheduleChange(workSchedule, change));
    }

    public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectDayPatternChange(dayPattern, change));
    }

    public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix matrix, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectChangeoverMatrixChange(matrix, change));
    }

    public void UpdateForParentObjectLookupTableChange(LookupTable lookupTable, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectLookupTableChange(lookupTable, change));
    }

    public void UpdateForParentObjectRateTableChange(RateTable rateTable, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectRateTableChange(rateTable, change));
    }

    public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectNeuralNetworkModelChange(model, change));
    }

    public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition tokenDefinition, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectTokenDefinitionChange(tokenDefinition, change));
    }

    public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition libraryDefinition, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectLibraryDefinitionChange(libraryDefinition, change));
    }

    public void UpdateForParentObjectTransferPointChange(ExternalNodeElement transferPoint, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectTransferPointChange(transferPoint, change));
    }

    public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction function, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectExpressionFunctionChange(function, change));
    }

    public void UpdateForParentObjectInputParameterChange(InputParameter inputParameter, ChangeScope change)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentObjectInputParameterChange(inputParameter, change));
    }

    public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
    {
        NotifyExpressionReferences(listener => listener.UpdateForParentElementFunctionHasDuplicateName(functionName));
    }

    /// <summary>
    /// Referenced objects are gathered from the compiled expression only, so a gauge whose
    /// expression failed to compile reports none.
    /// </summary>
    public void CollectReferencedObjects(IReferenceCollector referencedObjects)
    {
        NotifyExpressionReferences(listener => listener.CollectReferencedObjects(referencedObjects));
    }

    /// <summary>
    /// This is the callback from the reference updater. Scope2 recompiles the expression. Scope1
    /// copies the compiled expression's current text into expressionText and raises PropertyChanged
    /// for "Expression". Any other scope is ignored.
    /// </summary>
    private void OnReferenceChanged(ChangeScope change)
    {
        if (change == ChangeScope.Scope2 || change == ChangeScope.Scope2)
        {
            RecompileExpression();
            return;
        }
        if (change == ChangeScope.Scope1)
        {
            expressionText = GetExpressionText();
            OnPropertyChanged("Expression");
        }
    }

    /// <summary>
    /// Runtime display of a linear gauge that evaluates the gauge's expression.
    /// </summary>
    private class GaugeDisplay : DisplayInstance
    {
        /// <summary>
        /// The gauge whose settings and compiled expression this display reads on every update.
        /// </summary>
        private LinearGauge owner;
        private IGaugeDisplay display;

        public GaugeDisplay(LinearGauge owner, IDisplayNode node, ChangeTracker tracker, Vector3 offset)
        {
            this.owner = owner;
            Offset = offset;
            // The display object comes from the node's display bounds and is linked back to the
            // owning gauge.
            display = node.GetDisplayBounds();
            display.SetEndpoint(owner);
            // The first update has a unit scale and no run space, so it only positions and lays
            // out the gauge without evaluating a value.
            UpdateGraphics(UpdateReason.Immediate, node, tracker, Vector3.UNIT_SCALE, null, null, null);
        }

        public void UpdateGraphics(UpdateReason reason, IDisplayNode node, ChangeTracker tracker, Vector3 scale, DisplayGroup group, ObjectRunSpace runSpace, ContextStack contextStack)
        {
            if (display == null)
            {
                return;
            }
            // The stored offset is combined with the owner's location relative to the run space.
            Vector3 offset = Offset + LocationExtensions.RelativeLocation(owner, runSpace);
            display.MoveTo((owner.GetCenter() + offset) / scale);
            // Each dimension is divided by its own scale axis: width by x, length by z and height
            // by y. For example, a width of 4 at scale x 2 becomes 2.
            display.SetGaugeLayout(owner.GetWidth() / scale.x, owner.GetLength() / scale.z, owner.Rotation, owner.MinimumValue, owner.MaximumValue, owner.Ticks, owner.LookIndex, owner.GetOrientation(), owner.GetHeight() / scale.y);
            // A value is evaluated only when there is a run space and the expression has compiled;
            // otherwise only the layout is refreshed.
            if (runSpace != null && owner.compiledExpression != null)
            {
                if (owner.AttachedObject != null)
                {
                    // When the gauge is attached, evaluation runs in the attached element's run
                    // space instead of the one passed in.
                    runSpace = ((ModelElement)owner.AttachedObject).FindRunSpace(runSpace) as ObjectRunSpace;
                }
                double value;
                try
                {
                    // The result is cast straight to double, so the expression must evaluate to a
                    // double.
                    value = (double)owner.compiledExpression.GetExpressionValue(new ExpressionContext(runSpace, null, null), runSpace, null, default(Dorvetec.DorvetecEnums.UnitType), 0, null, false, new ThrowingReporter());
                }
                catch (ReportFailedException ex)
                {
                    // A reporting or runtime failure becomes a runtime warning that names the
                    // gauge class and the expression text. The value is set to NaN.
                    RuntimeWarningReporter.ReportRuntimeWarning(ex, ResourceStrings.LinearGaugeClassName(), owner.GetExpressionText(), runSpace);
                    value = double.NaN;
                }
                catch (DorvetecRuntimeException ex)
                {
                    RuntimeWarningReporter.ReportRuntimeWarning(ex, ResourceStrings.LinearGaugeClassName(), owner.GetExpressionText(), runSpace);
                    value = double.NaN;
                }
                // A NaN value, from a failure or from the expression itself, is skipped, so the
                // gauge keeps showing its last value.
                if (!double.IsNaN(value))
                {
                    display.SetGaugeValue((float)value);
                }
            }
        }

        /// <summary>
        /// Removes the display from the group when one is given, or otherwise calls LinkEndpoint on
        /// it. Clearing the field makes later UpdateGraphics calls return early and makes a second
        /// DestroyGraphics do nothing.
        /// </summary>
        public void DestroyGraphics(DisplayGroup group)
        {
            if (display != null)
            {
                if (group != null)
                {
                    group.RemoveChild(display);
                }
                else
                {
                    display.LinkEndpoint();
                }
                display = null;
            }
        }

        /// <summary>
        /// Yields the single display, which is null after DestroyGraphics.
        /// </summary>
        public IEnumerable<IVisualTransform> TopLevelDisplays
        {
            get
            {
                yield return display;
            }
        }

        public Vector3 Offset { get; set; }

        public IEnumerable<DisplayInstance> ChildDisplays
        {
            // The gauge has no child displays, and this returns null rather than an empty
            // sequence.
            get { return null; }
        }

        public IDisplayContainer Source
        {
            get { return owner; }
        }

        public IEnumerable<IMaterial> AppliedMaterials
        {
            get { return null; }
        }
    }
}
