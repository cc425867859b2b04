#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;

using global::System.Xml;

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
using Localization;
using LogExpressions;
using ModelElements;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Recording;
using Storage;
using Tables;
using Textures;
using Visuals;
using Xml;

using DorvetecTypes;
using EvlaRex;
using ReferenceResolver = Properties2.ReferenceResolver;
using EventDefinition = Recording.EventDefinition;
using ExpressionContext = Visuals.ExpressionContext;

#endregion

namespace Nodes
{
    #region RichLabel displays

    /// <summary>
    /// A text label on the floor whose text may hold expressions in braces.
    /// </summary>
    internal class RichLabel : RotationAwareRectangle, IChartDisplayOwner, IAnimatedObject, AttachableObject, IGridObject,
        IParentChangeListener, IHasHeight

    {
        #region Constructors and Explicitly implemented IGridObject Methods

        public RichLabel(Vector3 P, Vector3 S, ChartContext editorGroup) : base(P, S, editorGroup)
        {

        }

        #endregion

        #region Background Color

        /// <summary>
        /// The default background color of the text rectangle (<code> Color.White </code>)
        /// </summary>
        public static readonly uint DefaultBackColor = (uint)Color.White.ToArgb();

        /// <summary>
        /// The color is an ARGB value packed into a uint, so Color.White is stored as its ToArgb
        /// bits.
        /// </summary>
        public uint GetBackColor()
        {
            return _backColor;
        }

        public void SetBackColor(uint value)
        {
            _backColor = value;
            // Every change is reported to the drawing context so the label gets redrawn.
            drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        private uint _backColor = DefaultBackColor;

        /// <summary>
        /// Sets the background color.
        /// </summary>
        /// <param name="color">The background color.</param>
        private void SetBackColor(Color color)
        {
            // The ARGB int is cast to uint unchanged, so a color with alpha 255 keeps its high bit
            // set.
            SetBackColor((uint)color.ToArgb());
        }

        #endregion

        #region Text Functions

        /// <summary>
        /// The default text label string of a <see cref="RichLabel"/>.
        /// </summary>
        public static readonly string DefaultText = ResourceStrings.RichLabelDefaultText();

        public string GetText()
        {
            return _text;
        }

        /// <summary>
        /// The text is parsed again even when it is unchanged, because the attachment it compiles
        /// against may have changed. Only a real text change is reported for redraw.
        /// </summary>
        public void SetText(string value)
        {
            // This is compared before assigning, because after the assignment the two values are
            // always equal.
            bool selDepChanged = (_text != value);
            _text = value;
            SetupTextFunctions();
            // A null run space fills every expression with 0, so "Q {x}" shows "Q 0" until a run
            // supplies values.
            _formattedText = FormatText(null);
            if (selDepChanged)
            {
                drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
            }
        }

        private string _text = DefaultText;

        /// <summary>
        /// A compiled expression of the text together with its source text.
        /// </summary>
        private struct CompiledLabelPart
        {
            /// <summary>
            /// The compiled expression
            /// </summary>
            public readonly IExpressionNode expression;
            /// <summary>
            /// The expression text
            /// </summary>
            public readonly string text;

            /// <summary>
            /// Initializes a new instance of the <see cref="CompiledLabelPart"/> struct.
            /// </summary>
            /// <param name="expression">The compiled expression.</param>
            /// <param name="text">The expression text.</param>
            public CompiledLabelPart(IExpressionNode expression, string text)
            {
                this.expression = expression;
                this.text = text;
            }
        }

        /// <summary>
        /// List of expression information parsed from the text.
        /// </summary>
        private List<CompiledLabelPart> ParameterInfoList
        {
            // This is created on first use, so callers never see a null list.
            get
            {
                if (_parameterInfoList == null)
                {
                    _parameterInfoList = new List<CompiledLabelPart>();
                }
                return _parameterInfoList;
            }
        }

        /// <summary>
        /// The private list of expression information parsed from the text.
        /// </summary>
        private List<CompiledLabelPart> _parameterInfoList;

        /// <summary>
        /// The parsed version of the string, with parameters replaced by simple place holders ({0}, {1}, etc.)
        /// </summary>
        private string _parsedText = string.Empty;

        /// <summary>
        /// Flag to indicate whether an error was found parsing the string.
        /// </summary>
        private bool _parsingError = false;

        /// <summary>
        /// The name of the XML element.
        /// </summary>
        internal const string LabelElementName = "FloorLabel";

        /// <summary>
        /// The object that this is attached to.
        /// </summary>
        public IExportContext2 attachedTarget;

        /// <summary>
        /// Indicates whether all grid items get hidden.
        /// </summary>
        private bool _pendingRefreshOnGridChange;

        /// <summary>
        /// Gets the formatted text.
        /// </summary>
        /// <returns>The formatted text.</returns>
        internal string GetFormattedText()
        {
            return _formattedText;
        }

        /// <summary>
        /// Formats the text with the current values of its expressions.
        /// </summary>
        /// <param name="runSpace">The run space used to evaluate the expressions, or null for zeros.</param>
        /// <returns>The formatted text.</returns>
        protected string FormatText(ObjectRunSpace runSpace)
        {
            // Text with no compiled expressions is returned unchanged, with no string.Format pass.
            if (ParameterInfoList.Count > 0)
            {
                object[] values = new object[ParameterInfoList.Count];
                if (runSpace == null)
                {
                    // With no run space each placeholder gets 0, which lets the editor show the
                    // layout without a run.
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = 0;
                    }
                }
                else
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        // A failing expression shows "[ERROR]" in its own slot and is reported as
                        // a warning, and the remaining expressions are still evaluated.
                        try
                        {
                            ExpressionValue value = ParameterInfoList[i].expression.GetExpressionValue(new ExpressionContext(runSpace, null, null), runSpace, null, Dorvetec.DorvetecEnums.UnitType.Unspecified, 0, null, false, new ThrowingReporter());
                            // The pattern prints up to 17 decimals with no trailing zeros, so 2.50
                            // shows as "2.5" and 3.0 shows as "3".
                            values[i] = value.ToFormattedString("0.#################");
                        }
                        catch (ReportFailedException ex)
                        {
                            RuntimeWarningReporter.ReportRuntimeWarning(ex, ResourceStrings.RichLabelClassName(), ParameterInfoList[i].text, runSpace);
                            values[i] = "[ERROR]";
                        }
                        catch (GalteZa.DorvetecRuntimeException ex)
                        {
                            RuntimeWarningReporter.ReportRuntimeWarning(ex, ResourceStrings.RichLabelClassName(), ParameterInfoList[i].text, runSpace);
                            values[i] = "[ERROR]";
                        }
                    }
                }
                // If formatting fails, the raw text is shown instead of throwing during drawing.
                try
                {
                    return string.Format(_parsedText, values);
                }
                catch
                {
                    return _text;
                }
            }
            return _text;
        }

        /// <summary>
        /// Gets the definition against which the expressions are compiled.
        /// </summary>
        private Storage.ObjectDefinition AttachedObjectDependencyResolver
        {
            // An attached target's definition overrides the model definition. If the target's
            // definition is not a Storage.ObjectDefinition, the result is null even inside a
            // model.
            get
            {
                Storage.ObjectDefinition definition = null;
                if (Context is ModelContext)
                {
                    definition = (Context as ModelContext).Definition();
                }
                if (attachedTarget != null)
                {
                    definition = attachedTarget.definition as Storage.ObjectDefinition;
                }
                return definition;
            }
        }

        /// <summary>
        /// Gets the reference resolver of the model when attached.
        /// </summary>
        private ReferenceResolver AttachedModelDependencyResolver
        {
            get
            {
                // The model resolver is only supplied for an attached label in a model context.
                // Otherwise expressions compile against the object definition alone.
                if (attachedTarget != null && Context is ModelContext)
                {
                    return (Context as ModelContext).Definition().GetQueryHelper();
                }
                return null;
            }
        }

        /// <summary>
        /// Parses the text and compiles the individual expressions.
        /// </summary>
        private void SetupTextFunctions()
        {
            // All state is reset first, so parsing again never keeps parts from earlier text.
            _parsedText = string.Empty;
            ParameterInfoList.Clear();
            _parsingError = false;
            // replace the {} expressions with just numerical indices
            // This nested brace counter is used to manage brace within an expression
            int level = 0;
            string currentExpression = string.Empty;
            if (_text != null)
            {
                for (int chIdx = 0; chIdx < _text.Length; chIdx++)
                {
                    char ch = _text[chIdx];
                    if (ch == '{')
                    {
                        level++;
                        // Only the outermost brace opens an expression. Inner braces stay in the
                        // expression text.
                        if (level > 1)
                        {
                            // Just part of the expression
                            // No need to store it, just append it.
                            currentExpression += ch;
                        }
                    }
                    // Collect the text until we get to the end of the expression
                    else if (ch == '}')
                    {
                        // A closing brace outside an expression is kept as literal text
                        if (level == 0)
                        {
                            // The brace is doubled so string.Format renders a literal "}" and does
                            // not treat it as a format error.
                            _parsedText += "}}";
                        }
                        else
                        {
                            level--;
                            // Found the end of an expression, so now we can parse it
                            if (level == 0)
                            {
                                // The compiled expression
                                IExpressionNode expSpec = null;
                                // When there is no definition to compile against, nothing is
                                // compiled. The expression is then kept as literal text and
                                // flagged as a parse error.
                                if (AttachedObjectDependencyResolver != null)
                                {
                                    string errorMessage = null;
                                    expSpec = ExpressionCompiler.Compile(currentExpression, AttachedObjectDependencyResolver, AttachedModelDependencyResolver, false, false, true, out errorMessage);
                                }
                                // Once we have a valid expression, we can store it and build an index
                                if (expSpec != null)
                                {
                                    // Placeholder indices follow list order, so index n in
                                    // _parsedText always matches ParameterInfoList[n].
                                    _parsedText += "{" + ParameterInfoList.Count.ToString() + "}";
                                    ParameterInfoList.Add(new CompiledLabelPart(expSpec, currentExpression));
                                }
                                else
                                {
                                    // Capture the current expression as is
                                    _parsedText += "{{" + currentExpression + "}}";
                                    // This flag makes Refresh parse again later, so the expression
                                    // can compile once its references exist.
                                    _parsingError = true;
                                }
                                currentExpression = string.Empty;
                            }
                            else
                            {
                                // Just part of the expression
                                // No need to store it, just append it.
                                currentExpression += ch;
                            }
                        }
                    }
                    else if (level > 0)
                    {
                        // Just part of the expression
                        // No need to store it, just append it.
                        currentExpression += ch;
                    }
                    else if (level == 0)
                    {
                        // Just part of the text string
                        // No need to store it, just append it.
                        _parsedText += ch;
                    }
                }
            }
            // If the string ended inside an expression, keep what was collected as literal text
            if (level > 0)
            {
                // Example: "abc {x" becomes "abc {{x", which string.Format shows as "abc {x".
                _parsedText += "{{" + currentExpression;
            }
        }

        /// <summary>
        /// Gets the number of horizontal characters before wrap.
        /// </summary>
        /// <returns>The number of horizontal characters before wrap.</returns>
        public int GetCharsPerLine()
        {
            return _charsPerLine;
        }

        /// <summary>
        /// Sets the number of horizontal characters before wrap.
        /// </summary>
        /// <param name="value">The number of horizontal characters before wrap.</param>
        public void SetCharsPerLine(int value)
        {
            // The value is clamped to at least 5, so 3 or a negative value becomes 5.
            _charsPerLine = Math.Max(RichLabel.minCharsPerLine, value);
            drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        /// <summary>
        /// The default number of horizontal characters before wrap  (<code> 20 </code>)
        /// </summary>
        public static readonly int DefaultCharsPerLine = 20;

        /// <summary>
        /// The minimum number of horizontal characters before wrap  (<code> 5 </code>)
        /// </summary>
        private const int minCharsPerLine = 5;

        /// <summary>
        /// The number of horizontal characters per line of the text label.
        /// </summary>
        private int _charsPerLine = DefaultCharsPerLine;

        /// <summary>
        /// Gets the height of the label.
        /// </summary>
        /// <returns>The height.</returns>
        public double GetYHeight()
        {
            return labelHeight;
        }

        /// <summary>
        /// Sets the height of the label.
        /// </summary>
        /// <param name="value">The height.</param>
        public void SetYHeight(double value)
        {
            labelHeight = value;
            drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        /// <summary>
        /// The default height of the label(<code> 0.0 </code>).
        /// </summary>
        public static double DefaultYHeight = 0.0;

        /// <summary>
        /// The label height.
        /// </summary>
        private double labelHeight = DefaultYHeight;

        /// <summary>
        /// Gets the default font to use.
        /// </summary>
        /// <returns>The default font.</returns>
        public RichLabelDefaultFont GetDefaultFont()
        {
            return _defaultFont;
        }

        /// <summary>
        /// Sets the default font.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetDefaultFont(RichLabelDefaultFont value)
        {
            _defaultFont = value;
            drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        /// <summary>
        /// The default font to use (<code> Proportional </code>).
        /// </summary>
        public static RichLabelDefaultFont DefaultFontStyle = RichLabelDefaultFont.Proportional;

        /// <summary>
        /// The default font to use
        /// </summary>
        private RichLabelDefaultFont _defaultFont = DefaultFontStyle;

        /// <summary>
        /// Formatted text with parameters replaced.
        /// </summary>
        private string _formattedText = DefaultText;

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        double IHasHeight.Height
        {
            get { return GetYHeight(); }
            set { SetYHeight(value); }
        }

        #endregion

        #region DorvetecAnimated

        /// <summary>
        /// Creates the display instance.
        /// </summary>
        /// <param name="geometryCreationUtilities">The geometry creation utilities.</param>
        /// <param name="globalOptions">The global options.</param>
        /// <param name="facilityFileOptions">The facility file options.</param>
        /// <param name="offset">The offset.</param>
        /// <returns>The display instance.</returns>
        public override DisplayInstance CreateDisplayInstance(IDisplayNode geometryCreationUtilities, ChangeTracker globalOptions, VisualAlignment facilityFileOptions, Vector3 offset)
        {
            return new RichLabelDisplay(this, geometryCreationUtilities, globalOptions, offset);
        }

        /// <summary>
        /// Gets the name of the XML element.
        /// </summary>
        /// <value>The name of the XML element.</value>
        protected override string XmlElementName
        {
            get
            {
                return LabelElementName;
            }
        }

        /// <summary>
        /// Writes the attributes to XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="writeParams">The write parameters.</param>
        protected override void WriteAttributesToXml(XmlWriter writer, SymbolExportWriter writeParams)
        {

            base.WriteAttributesToXml(writer, writeParams);

            // Only values that differ from the defaults are written, so a default label saves a
            // minimal element. Reading relies on the defaults the fields already hold.
            if (GetBackColor() != DefaultBackColor)
                XmlFormatter.WriteColorAttribute(writer, "BackColor", Color.FromArgb((int)GetBackColor()));

            if (GetCharsPerLine() != DefaultCharsPerLine)
                XmlFormatter.WriteIntAttributeIfChanged(writer, "CharsPerLine", GetCharsPerLine(), 0);

            if (GetYHeight() != DefaultYHeight)
                XmlFormatter.WriteDoubleAttribute(writer, "YHeight", GetYHeight(), 0d);

            if (GetDefaultFont() != DefaultFontStyle)
                XmlFormatter.WriteEnumAttribute<RichLabelDefaultFont>(writer, "DefaultFont", GetDefaultFont());

            // Null or empty text is omitted. On reading, the missing attribute reaches SetText as
            // null.
            if (!string.IsNullOrEmpty(GetText()))
                XmlFormatter.WriteAttribute(writer, "Text", GetText());
        }

        /// <summary>
        /// Reads the attributes from XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="readParams">The read parameters.</param>
        protected override void ReadAttributesFromXml(XmlReader reader, XmlReadContext readParams)
        {
            base.ReadAttributesFromXml(reader, readParams);

            XmlFormatter.ReadBoolAttribute(reader, "BackColor", new Action<Color>(SetBackColor));
            XmlFormatter.ReadBoolAttribute(reader, "CharsPerLine", new Action<int>(SetCharsPerLine));
            XmlFormatter.ReadBoolAttribute(reader, "YHeight", new Action<double>(SetYHeight));
            XmlFormatter.ReadBoolAttribute<RichLabelDefaultFont>(reader, "DefaultFont", new Action<RichLabelDefaultFont>(SetDefaultFont));

            // The text is set after the other attributes; SetText parses it against the attachment
            // current at load time.
            SetText(reader.GetAttribute("Text"));
        }

        /// <summary>
        /// Gets a value indicating whether this is animated.
        /// </summary>
        public bool IsAnimated
        {
            get
            {
                // Always animated, so the display is updated during runs and expressions show live
                // values.
                return true;
            }
        }
        #endregion

        #region IAttachable Members


        /// <summary>
        /// Creates a new label with the settings of this one, attached to the given object.
        /// </summary>
        /// <param name="editor">The context in which the copy gets created.</param>
        /// <param name="attachToObject">The object that this is supposed to attach itself to.</param>
        /// <param name="layoutOffset">The desired offset.</param>
        /// <returns>A newly created label that is attached to the passed in object.</returns>
        public IDisplayContainer CreateAttachedVersion(ModelContext editor, IExportContext2 attachToObject, Vector3 layoutOffset)
        {
            // The copy is built from this label's corners, then centered, rotated and offset to
            // match.
            RichLabel geoPoint = ((ChartContext)editor).AddRichLabel(GetMinCorner(), GetMaxCorner(), false);
            geoPoint.SetCenter(GetCenter());
            // The field is set directly, before SetText, so the text parses only once and against
            // the target's definition.
            geoPoint.attachedTarget = attachToObject;
            geoPoint.SetText(GetText());
            geoPoint.SetCharsPerLine(GetCharsPerLine());
            geoPoint.SetBackColor(GetBackColor());
            geoPoint.Rotation = this.Rotation;
            geoPoint.SetYHeight(GetYHeight());
            this.CopyRotationSettingsTo(geoPoint);
            // The layout offset is applied last, after center and rotation have been copied.
            geoPoint.Offset(layoutOffset, ModeKind.Hidden);
            return geoPoint;
        }

        /// <summary>
        /// Indicates whether this is attached to an object.
        /// </summary>
        public bool IsAttached
        {
            get
            {
                return attachedTarget != null;
            }
        }

        /// <summary>
        /// The object that this is attached to.
        /// </summary>
        public IExportContext2 AttachedObject
        {
            get { return attachedTarget; }
            // Assigning a target parses the text again, because expressions compile against the
            // attached object's definition.
            set
            {
                this.attachedTarget = value;
                SetupObjectAttachment();
            }
        }
        #endregion

        #region IGridObject implementation
        /// <summary>
        /// Gets the name of the grid object class.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetGridObjectClassName()
        {
            return ResourceStrings.RichLabelClassName();
        }

        /// <summary>
        /// Gets the grid object description.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetGridObjectDescription()
        {
            return ResourceStrings.RichLabelDescription();
        }

        /// <summary>
        /// Gets the name of the grid object instance.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetGridObjectInstanceName()
        {
            return ResourceStrings.RichLabelClassName();
        }

        #endregion

        #region IObjectStateNotificationWithPropertyGrids

        public TreeItemList GetGridPropertyItemList(TreeItemList gridItems, Bindings.ObjectDefinition uiDomain)
        {
            if (IsAttached)
            {
                // The attached object's name is added as a hidden item under its category.
                var parentCategory = gridItems.FindOrAdd(ResourceStrings.CategoryName_Animation);
                var item = new TreeItem(ResourceStrings.AssociatedObjectDisplayName(), parentCategory, attachedTarget.InstanceName, null, Dorvetec.PropertyGridFeel.edit, ResourceStrings.AssociatedObjectDescription(),
                    new DelegatedProperty<string>(GetAttachedObjectName, null, null, null, null, null, null, null, null));
                item.SetHidden(true);
                gridItems.Add(item);
            }
            // When this flag is set, every grid item is hidden, including items added by callers.
            if (_pendingRefreshOnGridChange)
            {
                gridItems.ForEach(item =>
                {
                    item.SetHidden(true);
                });
            }
            return gridItems;
        }

        /// <summary>
        /// Parses the text again against the current attachment.
        /// </summary>
        private void SetupObjectAttachment()
        {
            SetText(GetText());
        }

        /// <summary>
        /// Refreshes the text when a partial refresh is requested or the text had parsing errors.
        /// </summary>
        /// <param name="reason">The reason of the refresh.</param>
        public void Refresh(RefreshReason reason)
        {
            // Parsing again after an error lets expressions compile once the things they reference
            // exist.
            if (reason == RefreshReason.Partial || _parsingError)
            {
                SetupObjectAttachment();
            }
        }

        /// <summary>
        /// Passes a change on to a listener created for each compiled expression.
        /// </summary>
        /// <param name="notify">The call made on each listener.</param>
        private void NotifyDependents(Action<IParentChangeListener> notify)
        {
            // A copy is iterated because a listener can call OnReferenceChanged. That parses again
            // and clears ParameterInfoList during the loop.
            foreach (var param in new List<CompiledLabelPart>(ParameterInfoList))
            {
                // A fresh listener is created for each compiled expression per notification. A
                // change it detects parses the whole text again.
                notify(ReferenceUpdateFactory.Create(param.expression, new Action<ChangeScope>(OnReferenceChanged), null));
            }
        }

        /// <summary>
        /// Gets the name of the attached object.
        /// </summary>
        /// <returns>System.String.</returns>
        private string GetAttachedObjectName()
        {
            // Only reachable from the grid item added while attached, so attachedTarget is not
            // null there.
            return attachedTarget.InstanceName;
        }

        /// <summary>
        /// Parses the text again when a referenced item changed.
        /// </summary>
        /// <param name="changeType">Type of the change.</param>
        private void OnReferenceChanged(ChangeScope changeType)
        {
            SetupObjectAttachment();
        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="category">The property.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectPropertyChange(PropertyDefinition category, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectPropertyChange(category, changeType));
        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="obj">The object state.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectStateChange(StateVariableDefinition obj, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectStateChange(obj, changeType));
        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="eventDef">The event definition.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectEventChange(EventDefinition eventDef, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectEventChange(eventDef, changeType));
        }


        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="member">The element that got the change.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectMemberElementChange(ModelElement member, ChangeScope changeType)
        {
            // A Scope2 change to the attached object itself parses the text again before the
            // expressions are notified, so they see the new parts.
            if (ReferenceEquals(member, attachedTarget) && changeType == ChangeScope.Scope2)
            {
                SetupObjectAttachment();
            }
            NotifyDependents(listener => listener.UpdateForParentObjectMemberElementChange(member, changeType));
        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="list">The list that got the changed element.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectListChange(ObjectList list, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectListChange(list, changeType));
        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="list">The list that got the changed element.</param>
        /// <param name="tuple">The tuple that contains the changed element.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectListTupleChange(ObjectList list, TableRow tuple, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectListTupleChange(list, tuple, changeType));
        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="tableDef">The source table.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectTableChange(BoundTable tableDef, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectTableChange(tableDef, changeType));
        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="table">The source table.</param>
        /// <param name="column">The column containing the changed element.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectTableColumnChange(BoundTable table, PropertyDefinition column, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectTableColumnChange(table, column, changeType));
        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="table">The source table.</param>
        /// <param name="primaryKeyRow">The primary key row to which this changed.</param>
        /// <param name="column">The column containing the changed element.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectTableKeyChange(BoundTable table, TableRow primaryKeyRow, PropertyInstance column, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectTableKeyChange(table, primaryKeyRow, column, changeType));
        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition obj, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectWorkScheduleChange(obj, changeType));
        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectDayPatternChange(DayPattern2 obj, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectDayPatternChange(obj, changeType));
        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="obj">The object source that got changed.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix obj, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectChangeoverMatrixChange(obj, changeType));
        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="obj">The object source that got changed.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectLookupTableChange(LookupTable obj, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectLookupTableChange(obj, changeType));
        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="obj">The object source that got changed.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectRateTableChange(RateTable obj, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectRateTableChange(obj, changeType));
        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="obj">The object source that got changed.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel obj, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectNeuralNetworkModelChange(obj, changeType));
        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="obj">The object source that got changed.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition obj, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectTokenDefinitionChange(obj, changeType));

        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="obj">The object source that got changed.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition obj, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectLibraryDefinitionChange(obj, changeType));
        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="obj">The object source that got changed.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectTransferPointChange(ExternalNodeElement obj, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectTransferPointChange(obj, changeType));
        }

        /// <summary>
        /// Handles changes to an object that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="obj">The object source that got changed.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction obj, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectExpressionFunctionChange(obj, changeType));
        }


        /// <summary>
        /// Handle changes to an input parameter that need to trigger an update to the object parameters.
        /// </summary>
        /// <param name="obj">The input parameter that got changed.</param>
        /// <param name="changeType">Type of the change.</param>
        public void UpdateForParentObjectInputParameterChange(InputParameter obj, ChangeScope changeType)
        {
            NotifyDependents(listener => listener.UpdateForParentObjectInputParameterChange(obj, changeType));
        }

        /// <summary>
        /// Passes on that a function of the parent element has a duplicate name.
        /// </summary>
        /// <param name="functionName">Name of the function.</param>
        public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
        {
            NotifyDependents(listener => listener.UpdateForParentElementFunctionHasDuplicateName(functionName));
        }

        /// <summary>
        /// Collects the referenced objects for the purposes of validating them when an object is being deleted.
        /// </summary>
        /// <param name="referenceUsage">The structure into which to gather referenced object info.</param>
        public void CollectReferencedObjects(IReferenceCollector referenceUsage)
        {
            NotifyDependents(listener => listener.CollectReferencedObjects(referenceUsage));
        }

        #endregion

        #region Displays

        /// <summary>
        /// The display of a <see cref="RichLabel"/>.
        /// </summary>
        private class RichLabelDisplay : DisplayInstance
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="RichLabelDisplay"/> class.
            /// </summary>
            /// <param name="source">The source.</param>
            /// <param name="geometryCreationUtilities">The geometry creation utilities.</param>
            /// <param name="globalOptions">The global options.</param>
            /// <param name="offset">The offset.</param>
            public RichLabelDisplay(RichLabel source, IDisplayNode geometryCreationUtilities, ChangeTracker globalOptions, Vector3 offset)
            {
                _source = source;
                // Offset is set before UpdateGraphics, which adds it to the label center.
                Offset = offset;
                _display = geometryCreationUtilities.GetIconInfo();
                ((IVisualTransform)_display).SetEndpoint((IPositionable)_source);
                // The first draw has no run space, so expressions show as 0.
                UpdateGraphics(UpdateReason.Immediate, geometryCreationUtilities, globalOptions, Vector3.UNIT_SCALE, null, null, null);
            }

            /// <summary>
            /// Updates the graphics using the passed in parameters.
            /// </summary>
            /// <param name="displayFilter">The update reason.</param>
            /// <param name="geometryCreationUtilities">The geometry creation utilities.</param>
            /// <param name="globalOptions">The global options.</param>
            /// <param name="viewScaling">The view scaling.</param>
            /// <param name="receiver">The receiver.</param>
            /// <param name="context">The run space used to evaluate the text.</param>
            /// <param name="contextStack">The context stack.</param>
            public void UpdateGraphics(UpdateReason displayFilter, IDisplayNode geometryCreationUtilities, ChangeTracker globalOptions, Vector3 viewScaling, DisplayGroup receiver, ObjectRunSpace context, ContextStack contextStack)
            {
                // After DestroyGraphics the display is null and updates are ignored.
                if (_display == null) return;
                // The display position is the label center plus offset and relative location,
                // divided by the view scaling.
                var finalOffset = Offset + LocationExtensions.RelativeLocation(_source, context);
                ((IVisualTransform)_display).MoveTo((_source.GetCenter() + finalOffset) / viewScaling);
                // The zero-filled text is the fallback when no run space is given.
                var formattedText = _source.FormatText(null);
                if (context != null)
                {
                    // An attached label is evaluated in the run space of the object it is attached to.
                    if (_source.AttachedObject != null)
                    {
                        // The lookup is cast with 'as'. If it does not yield an ObjectRunSpace,
                        // FormatText receives null and shows zeros.
                        context = ((ModelElement)_source.AttachedObject).FindRunSpace(context) as ObjectRunSpace;
                    }
                    // A label without compiled expressions skips evaluation and keeps the plain
                    // text.
                    if (_source.ParameterInfoList.Count > 0)
                    {
                        formattedText = _source.FormatText(context);
                    }
                }
                _display.SetLabelText(formattedText);
                // Width, length and height are each divided by their own axis of the view scaling.
                _display.SetLabelLayout(_source.GetWidth() / viewScaling.x,
                           _source.GetLength() / viewScaling.z,
                           _source.Rotation, _source.GetBackColor(), _source.GetCharsPerLine(), _source.GetYHeight() / viewScaling.y, _source.GetDefaultFont());
            }

            /// <summary>
            /// Destroys the graphics.
            /// </summary>
            /// <param name="receiver">The receiver.</param>
            public void DestroyGraphics(DisplayGroup receiver)
            {
                if (_display != null)
                {
                    if (receiver != null) receiver.RemoveChild(_display);
                    else ((IVisualTransform)_display).LinkEndpoint();
                    // Clearing the field makes a second call do nothing and stops later updates.
                    _display = null;
                }
            }

            /// <summary>
            /// Gets the top level displays.
            /// </summary>
            /// <value>The top level displays.</value>
            public IEnumerable<IVisualTransform> TopLevelDisplays
            {
                get
                {
                    yield return _display;
                }
            }

            /// <summary>
            /// Gets or sets the offset.
            /// </summary>
            /// <value>The offset.</value>
            public Vector3 Offset { get; set; }

            /// <summary>
            /// Gets the child displays.
            /// </summary>
            /// <value>The child displays.</value>
            public IEnumerable<DisplayInstance> ChildDisplays
            {
                get { return null; }
            }

            /// <summary>
            /// Gets the source.
            /// </summary>
            /// <value>The source.</value>
            public IDisplayContainer Source
            {
                get { return _source; }
            }

            /// <summary>
            /// Gets the applied materials.
            /// </summary>
            /// <value>The applied materials.</value>
            public IEnumerable<IMaterial> AppliedMaterials
            {
                get { return null; }
            }

            #region Private Data
            /// <summary>
            /// The source
            /// </summary>
            private readonly RichLabel _source;
            /// <summary>
            /// The display
            /// </summary>
            private ILabelDisplay _display;

            #endregion

        }
        #endregion
    }
    #endregion
}
