/*
 * Shows a rectangular chart label whose text comes from a user expression, and recompiles that
 * expression when its text, its attachment or a referenced definition changes. SetExpressionText
 * compiles the text in the model's scope, or in the attached object's scope when the label is
 * attached, and also keeps a fallback display string. The nested StatusLabelDisplay draws the box
 * and, when it is given a run space, evaluates the compiled expression to get the shown text. The
 * parent-change callbacks forward to a listener built around the compiled expression, and that
 * listener calls back into OnExpressionReferenceChanged to recompile or resync the text. Settings
 * go to XML attributes, which are written only when they differ from defaults or, for the
 * expression, are non-empty, and to property-grid rows whose setters use the same setter methods.
 */
using App.Geometry;
using App.Tools;
using Behaviors;
using Bindings;
using Buffers;
using Calendars;
using ComponentExtensions;
using DataTable2;
using Decorations;
using Expressions;
using Expressions2;
using Hosting;
using Localization;
using ModelElements;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Recording;
using Resources2;
using Storage;
using Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Textures;
using Visuals;
using Xml;
using LogExpressions;
using ReferenceResolver = Properties2.ReferenceResolver;
using BoundTable = Tables.BoundTable;
using StringExtensions = ComponentExtensions.StringExtensions;
using EventDefinition = Recording.EventDefinition;
using ExpressionContext = Visuals.ExpressionContext;
namespace Nodes
{
    /// <summary>
    /// Holds two ARGB colors, a Y height and an expression. Once compilation succeeds, the compiled
    /// expression is the source of the label's text, and expressionText is the raw fallback. The
    /// class draws through StatusLabelDisplay and relays dependency notifications for its
    /// expression.
    /// </summary>
    internal class StatusLabel : RotationAwareRectangle, IChartDisplayOwner, IGridObject, IAnimatedObject, AttachableObject, IParentChangeListener, INotifyPropertyChanged, IHasHeight
    {
        /// <summary>
        /// Drawing for one view of a label. It owns a single box display taken from the display
        /// node and rebuilds the box's position, size, colors and text from the owner's current
        /// state on each UpdateGraphics call.
        /// </summary>
        private class StatusLabelDisplay : DisplayInstance
        {
            private StatusLabel owner;
            private IBoxDisplay boxDisplay;
            /// <summary>
            /// Extra displacement for this view. It is added to the owner's center together with
            /// the run-space relative location, before scaling.
            /// </summary>
            private DorvetecTypes.Vector3 offset;
            /// <summary>
            /// The first draw uses unit scale and no run space, so it shows the owner's static
            /// GetDisplayValue text and skips expression evaluation.
            /// </summary>
            public StatusLabelDisplay(StatusLabel label, IDisplayNode displayNode, ChangeTracker changeTracker, DorvetecTypes.Vector3 initialOffset)
            {
                this.owner = label;
                this.Offset = initialOffset;
                this.boxDisplay = displayNode.GetTextureInfo();
                this.boxDisplay.SetEndpoint(this.owner);
                this.UpdateGraphics(UpdateReason.Immediate, displayNode, changeTracker, DorvetecTypes.Vector3.UNIT_SCALE, null, null, null);
            }
            /// <summary>
            /// Position and sizes are divided by the given scale component by component: width by
            /// x, length by z and Y height by y. For example, with scale (2, 1, 2) a width of 4
            /// becomes 2. The text starts as the static display value and is replaced by the
            /// evaluated result only when there is both a run space and a compiled expression.
            /// </summary>
            public void UpdateGraphics(UpdateReason reason, IDisplayNode displayNode, ChangeTracker changeTracker, DorvetecTypes.Vector3 scale, DisplayGroup displayGroup, ObjectRunSpace runSpace, ContextStack contextStack)
            {
                // After DestroyGraphics the box is null, so later update calls on this instance
                // return at once.
                if (this.boxDisplay == null)
                {
                    return;
                }
                DorvetecTypes.Vector3 displayOffset = this.Offset + LocationExtensions.RelativeLocation(this.owner, runSpace);
                this.boxDisplay.MoveTo((this.owner.GetCenter() + displayOffset) / scale);
                this.boxDisplay.SetBoxLayout(this.owner.GetWidth() / scale.x, this.owner.GetLength() / scale.z, this.owner.Rotation, this.owner.GetBackColorArgb(), this.owner.GetTextColorArgb(), this.owner.GetYHeight() / scale.y);
                string text = this.owner.GetDisplayValue();
                if (runSpace != null && this.owner.GetExpression() != null)
                {
                    // An attached label evaluates in its target's run space, found from the
                    // current one, to match the target's definition that it was compiled against.
                    if (this.owner.AttachedObject != null)
                    {
                        runSpace = ((ModelElement)this.owner.AttachedObject).FindRunSpace(runSpace) as ObjectRunSpace;
                    }
                    try
                    {
                        // Randomness follows the run context's setting. The catch blocks below
                        // handle the failure types that the evaluation can throw.
                        ExpressionValue value = this.owner.GetExpression().GetExpressionValue(new ExpressionContext(runSpace, null, null), runSpace, null, default(Dorvetec.DorvetecEnums.UnitType), 0, null, ((ElementRunSpace)runSpace).GetRunContext().RandomnessDisabled(), new ThrowingReporter());
                        // Numbers are first rendered with the round-trip "R" format. Text that
                        // ends in a zero digit or contains an E is rendered again with the
                        // NumericFormat pattern, which has up to 17 optional decimals. For
                        // example, a result rendered as "1E-05" contains E, so it takes the second
                        // pattern.
                        if (value.ResultType == Dorvetec.ExpressionResultType.Number)
                        {
                            text = value.ToFormattedString("R");
                            if (text.EndsWith("0") || text.Contains("E"))
                            {
                                text = value.ToFormattedString("0.#################");
                            }
                        }
                        else if (value.ResultType == Dorvetec.ExpressionResultType.ElementReference)
                        {
                            // Element results show the element's hierarchical name, or the value's
                            // own string when no element comes back.
                            ElementRunSpace element = value.GetElement();
                            text = ((element != null) ? element.HierarchicalName : value.ToString());
                        }
                        else
                        {
                            text = value.ToString();
                        }
                    }
                    catch (ReportFailedException reportFailed)
                    {
                        // Both failure kinds log a runtime warning tagged with the class name and
                        // the expression text, then show the localized error text in place of a
                        // value. The exception is caught here, so the box texture below is still
                        // set.
                        RuntimeWarningReporter.ReportRuntimeWarning(reportFailed, ResourceStrings.StatusLabelClassName(), this.owner.GetExpressionText(), runSpace);
                        text = ResourceStrings.StatusLabelExpressionErrorText();
                    }
                    catch (GalteZa.DorvetecRuntimeException runtimeException)
                    {
                        RuntimeWarningReporter.ReportRuntimeWarning(runtimeException, ResourceStrings.StatusLabelClassName(), this.owner.GetExpressionText(), runSpace);
                        text = ResourceStrings.StatusLabelExpressionErrorText();
                    }
                }
                // The text is applied last, after position and layout, on every call whether or
                // not it changed.
                this.boxDisplay.SetBoxTexture(text);
            }
            /// <summary>
            /// Removes the box from the given group, or calls LinkEndpoint on it when there is no
            /// group, then drops the reference. Because of the null check, only the first call has
            /// an effect.
            /// </summary>
            public void DestroyGraphics(DisplayGroup displayGroup)
            {
                if (this.boxDisplay != null)
                {
                    if (displayGroup != null)
                    {
                        displayGroup.RemoveChild(this.boxDisplay);
                    }
                    else
                    {
                        this.boxDisplay.LinkEndpoint();
                    }
                    this.boxDisplay = null;
                }
            }
            /// <summary>
            /// The single box is this view's only top-level visual.
            /// </summary>
            public IEnumerable<IVisualTransform> TopLevelDisplays
            {
                get
                {
                    yield return this.boxDisplay;
                }
            }
            public DorvetecTypes.Vector3 Offset
            {
                get
                {
                    return this.offset;
                }
                set
                {
                    this.offset = value;
                }
            }
            /// <summary>
            /// A label has no nested displays and no applied materials, so both properties return
            /// null.
            /// </summary>
            public IEnumerable<DisplayInstance> ChildDisplays
            {
                get
                {
                    return null;
                }
            }
            public IDisplayContainer Source
            {
                get
                {
                    return this.owner;
                }
            }
            public IEnumerable<DorvetecTypes.IMaterial> AppliedMaterials
            {
                get
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// When true, GetGridPropertyItemList hides every item in the returned list, including
        /// items the caller added before the call.
        /// </summary>
        private bool hideGridItems;
        /// <summary>
        /// Default ARGB colors. The XML writer leaves out a color attribute that equals its
        /// default; the text-color check compares with 0xFF000000, the same value as
        /// DefaultTextColor.
        /// </summary>
        public const uint DefaultBackColor = 4289374890u;
        public const uint DefaultTextColor = 4278190080u;
        public const double DefaultYHeight = 0.0;
        /// <summary>
        /// Fields start at the defaults, so a new label writes no color attributes.
        /// </summary>
        private uint backColorArgb = 4289374890u;
        private uint textColorArgb = 4278190080u;
        private double yHeight;
        internal const string StatusLabelElementName = "StatusLabel";
        /// <summary>
        /// Same value as the literal "0" used in this class as the initial and fallback display
        /// text.
        /// </summary>
        internal const string DefaultExpression = "0";
        private string displayText = "0";
        /// <summary>
        /// When set, the expression compiles in the model's own scope with no reference resolver,
        /// even if the label is attached. SetExpressionText clears it when the text changes to a
        /// different non-empty text.
        /// </summary>
        private bool ignoreAttachedContext;
        /// <summary>
        /// expressionText is the raw text last given to SetExpressionText.
        /// </summary>
        private string expressionText;
        /// <summary>
        /// The compiled form of expressionText, or null when compilation failed; expressionError
        /// receives the compiler's message.
        /// </summary>
        private IExpressionNode expression;
        private string expressionError;
        public const string NumericFormat = "0.#################";
        /// <summary>
        /// Target object of an attached label. Assigning this field directly does not recompile the
        /// expression, but the AttachedObject setter does.
        /// </summary>
        public IExportContext2 AttachedTarget;
        /// <summary>
        /// Counts open forced-refresh scopes. While one is active, SetExpressionText recompiles
        /// even when the text is unchanged.
        /// </summary>
        private readonly NestingCounter refreshScope = new NestingCounter(null);
        public StatusLabel(DorvetecTypes.Vector3 minCorner, DorvetecTypes.Vector3 maxCorner, ChartContext chartContext) : base(minCorner, maxCorner, chartContext)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string GetGridObjectClassName()
        {
            return ResourceStrings.StatusLabelClassName();
        }

        public string GetGridObjectDescription()
        {
            return ResourceStrings.StatusLabelDescription();
        }

        public string GetGridObjectInstanceName()
        {
            return this.GetExpressionText();
        }

        /// <summary>
        /// Builds the property-grid rows under the Appearance and Animation categories. Each row
        /// reads and writes through this label's getters and setters, so a grid edit takes the same
        /// notification path as a change made in code.
        /// </summary>
        public TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition definition)
        {
            TreeItem appearanceGroup = items.FindOrAdd(ResourceStrings.CategoryName_Appearance);
            TreeItem dataGroup = items.FindOrAdd(ResourceStrings.CategoryName_Animation);
            // The associated-object row has only a getter, so it is read-only, and it is added
            // hidden.
            if (this.AttachedTarget != null)
            {
                TreeItem attachedItem = new TreeItem(ResourceStrings.AssociatedObjectDisplayName(), dataGroup, this.AttachedTarget.InstanceName, null, Dorvetec.PropertyGridFeel.none, ResourceStrings.AssociatedObjectDescription(), new DelegatedProperty<string>(() => this.AttachedTarget.InstanceName, null, null, null, null, null, null, null, null));
                attachedItem.SetHidden(true);
                items.Add(attachedItem);
            }
            // The expression row edits through SetExpressionText, so each edit recompiles the
            // expression and may notify the context.
            items.Add(new TreeItem(ResourceStrings.ExpressionDisplayName(), dataGroup, this.GetExpressionText(), string.Empty, Dorvetec.PropertyGridFeel.editWithAutoCompleteJustForStatusObjects, ResourceStrings.ExpressionDescription(), new DelegatedProperty<string>(() => this.GetExpressionText(), delegate(string value)
            {
                this.SetExpressionText(value);
            }, null, null, () => null, null, null, null, null)));
            // The color rows convert between the stored uint ARGB and System.Drawing.Color. Their
            // default values match DefaultBackColor and DefaultTextColor.
            items.Add(new TreeItem(ResourceStrings.StatusLabelBackColorDisplayName(), appearanceGroup, System.Drawing.Color.FromArgb((int)this.GetBackColorArgb()), 4289374890u, Dorvetec.PropertyGridFeel.none, ResourceStrings.StatusLabelBackColorDescription(), new DelegatedProperty<System.Drawing.Color>(() => System.Drawing.Color.FromArgb((int)this.GetBackColorArgb()), delegate(System.Drawing.Color value)
            {
                this.SetBackColorArgb((uint)value.ToArgb());
            }, null, null, null, null, null, null, null)));
            items.Add(new TreeItem(ResourceStrings.StatusLabelTextColorDisplayName(), appearanceGroup, System.Drawing.Color.FromArgb((int)this.GetTextColorArgb()), 4278190080u, Dorvetec.PropertyGridFeel.none, ResourceStrings.StatusLabelTextColorDescription(), new DelegatedProperty<System.Drawing.Color>(() => System.Drawing.Color.FromArgb((int)this.GetTextColorArgb()), delegate(System.Drawing.Color value)
            {
                this.SetTextColorArgb((uint)value.ToArgb());
            }, null, null, null, null, null, null, null)));
            if (this.hideGridItems)
            {
                items.ForEach(delegate(TreeItem item)
                {
                    item.SetHidden(true);
                });
            }
            return items;
        }

        public uint GetBackColorArgb()
        {
            return this.backColorArgb;
        }

        /// <summary>
        /// Each color and height setter notifies the drawing context of a modification, even when
        /// the value is unchanged.
        /// </summary>
        public void SetBackColorArgb(uint argb)
        {
            this.backColorArgb = argb;
            this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        public uint GetTextColorArgb()
        {
            return this.textColorArgb;
        }

        public void SetTextColorArgb(uint argb)
        {
            this.textColorArgb = argb;
            this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        public double GetYHeight()
        {
            return this.yHeight;
        }

        public void SetYHeight(double height)
        {
            this.yHeight = height;
            this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        /// <summary>
        /// Each view gets its own StatusLabelDisplay, starting at the given offset.
        /// </summary>
        public override DisplayInstance CreateDisplayInstance(IDisplayNode displayNode, ChangeTracker changeTracker, VisualAlignment alignment, DorvetecTypes.Vector3 offset)
        {
            return new StatusLabelDisplay(this, displayNode, changeTracker, offset);
        }

        protected override string XmlElementName
        {
            get
            {
                return "StatusLabel";
            }
        }

        /// <summary>
        /// Writes only non-default values: colors that differ from their defaults, a non-zero
        /// height, and non-empty expression text. When a compiled expression exists, that text is
        /// the expression's own string.
        /// </summary>
        protected override void WriteAttributesToXml(XmlWriter writer, SymbolExportWriter exportWriter)
        {
            base.WriteAttributesToXml(writer, exportWriter);
            if (this.GetBackColorArgb() != DefaultBackColor)
            {
                XmlFormatter.WriteColorAttribute(writer, "BackColor", System.Drawing.Color.FromArgb((int)this.GetBackColorArgb()));
            }
            if (this.GetTextColorArgb() != 0xFF000000)
            {
                XmlFormatter.WriteColorAttribute(writer, "TextColor", System.Drawing.Color.FromArgb((int)this.GetTextColorArgb()));
            }
            if (this.GetYHeight() != 0.0)
            {
                XmlFormatter.WriteDoubleAttribute(writer, "YHeight", (double)this.GetYHeight(), 0.0);
            }
            if (!string.IsNullOrEmpty(this.GetExpressionText()))
            {
                XmlFormatter.WriteAttribute(writer, "Expression", this.GetExpressionText());
            }
        }

        /// <summary>
        /// Colors are read into the setters, which notify the context, while the height is stored
        /// straight into the field without notification. The expression is set last, after the base
        /// attributes. If the attribute is absent, XmlReader.GetAttribute returns null and that
        /// null goes to SetExpressionText.
        /// </summary>
        protected override void ReadAttributesFromXml(XmlReader reader, XmlReadContext readContext)
        {
            base.ReadAttributesFromXml(reader, readContext);
            XmlFormatter.ReadBoolAttribute(reader, "BackColor", delegate (System.Drawing.Color color)
            {
                this.SetBackColorArgb((uint)color.ToArgb());
            });
            XmlFormatter.ReadBoolAttribute(reader, "TextColor", delegate (System.Drawing.Color color)
            {
                this.SetTextColorArgb((uint)color.ToArgb());
            });
            XmlFormatter.ReadBoolAttribute(reader, "YHeight", delegate (double height)
            {
                this.yHeight = height;
            });
            this.SetExpressionText(reader.GetAttribute("Expression"));
        }

        private string GetDisplayText()
        {
            return this.displayText;
        }

        /// <summary>
        /// Expressions resolve against the model's definition. When the label is attached and
        /// ignoreAttachedContext is false, they resolve against the attached target's definition
        /// instead.
        /// </summary>
        private Storage.ObjectDefinition GetExpressionScope()
        {
            Storage.ObjectDefinition scope = ((ModelContext)this.Context).Definition();
            if (this.AttachedTarget != null && !this.ignoreAttachedContext)
            {
                scope = (this.AttachedTarget.definition as Storage.ObjectDefinition);
            }
            return scope;
        }

        /// <summary>
        /// A resolver is supplied only in the attached case, from the model definition's query
        /// helper; otherwise the compiler gets null.
        /// </summary>
        private ReferenceResolver GetReferenceResolver()
        {
            if (this.AttachedTarget != null && !this.ignoreAttachedContext)
            {
                return ((ModelContext)this.Context).Definition().GetQueryHelper();
            }
            return null;
        }

        protected IExpressionNode GetExpression()
        {
            return this.expression;
        }

        /// <summary>
        /// Prefers the compiled expression's string over the stored text, so the grid, the XML and
        /// the instance name all follow the compiled form.
        /// </summary>
        public string GetExpressionText()
        {
            if (this.expression != null)
            {
                return this.expression.ToString();
            }
            return this.expressionText;
        }

        /// <summary>
        /// Recompiles when the text differs, when there is no compiled expression, or inside a
        /// forced refresh scope. It notifies only on a real text change or when compilation
        /// switches between failing and succeeding, but it refreshes the model context on every
        /// pass through the block. Example: a forced refresh with unchanged text that still
        /// compiles skips NotifyChanged but still calls Refresh.
        /// </summary>
        public void SetExpressionText(string text)
        {
            if (this.expressionText != text || this.expression == null || this.refreshScope.IsActive)
            {
                bool wasUncompiled = this.expression == null;
                bool textChanged = this.expressionText != text;
                string previousText = this.expressionText;
                this.expressionText = text;
                // A change to a different non-empty text, as judged by IsSameIgnoreCaseAlt, clears
                // ignoreAttachedContext before compiling. The new text is then compiled in the
                // attached target's scope when there is a target.
                if (!string.IsNullOrEmpty(previousText) && !string.IsNullOrEmpty(this.expressionText) && !StringExtensions.IsSameIgnoreCaseAlt(previousText, this.expressionText))
                {
                    this.ignoreAttachedContext = false;
                }
                this.expressionError = null;
                // The scope and resolver are read at this point, so they reflect the current
                // AttachedTarget and ignoreAttachedContext.
                this.expression = ExpressionCompiler.Compile(this.expressionText, this.GetExpressionScope(), this.GetReferenceResolver(), false, false, true, out this.expressionError);
                // On failure, the raw text, or "0" if it is empty, becomes the display text. On
                // success the display text resets to "0".
                if (this.expression == null)
                {
                    this.displayText = (string.IsNullOrEmpty(this.expressionText) ? "0" : this.expressionText);
                }
                else
                {
                    this.displayText = "0";
                }
                if (textChanged || (this.expression == null && !wasUncompiled) || (this.expression != null && wasUncompiled))
                {
                    this.Context.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
                }
                (this.Context as ModelContext).Refresh(this);
            }
        }

        /// <summary>
        /// Static text used when no run-time evaluation happens. Uncompiled text is shown as typed,
        /// or "0" if empty. For a compiled expression with a StaticValue of 5, the value's string
        /// "5" is shown. If StaticValue is NaN, the referenced name is shown when set, otherwise
        /// "0".
        /// </summary>
        public string GetDisplayValue()
        {
            if (this.expression == null)
            {
                if (!string.IsNullOrEmpty(this.expressionText))
                {
                    return this.expressionText;
                }
                return "0";
            }
            double staticValue = this.expression.StaticValue;
            if (!double.IsNaN(staticValue))
            {
                return staticValue.ToString();
            }
            if (this.expression.ReferencedName != null)
            {
                return this.expression.ReferencedName;
            }
            return "0";
        }

        public bool IsAnimated
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Builds a copy attached to target. AttachedTarget is set before SetExpressionText, so any
        /// compile there uses the target's scope and resolver. The colors, rotation, height and
        /// rotation settings are then copied, and the copy is moved by offset in Hidden mode.
        /// </summary>
        public IDisplayContainer CreateAttachedVersion(ModelContext modelContext, IExportContext2 target, DorvetecTypes.Vector3 offset)
        {
            StatusLabel statusLabel = modelContext.CreateStatusLabel(this.GetMinCorner(), this.GetMaxCorner(), false);
            statusLabel.SetCenter(this.GetCenter());
            statusLabel.AttachedTarget = target;
            statusLabel.SetExpressionText(this.GetExpressionText());
            statusLabel.SetTextColorArgb(this.GetTextColorArgb());
            statusLabel.SetBackColorArgb(this.GetBackColorArgb());
            statusLabel.Rotation = this.Rotation;
            statusLabel.SetYHeight(this.GetYHeight());
            this.CopyRotationSettingsTo(statusLabel);
            statusLabel.Offset(offset, ModeKind.Hidden);
            return statusLabel;
        }

        public bool IsAttached
        {
            get
            {
                return this.AttachedTarget != null;
            }
        }

        /// <summary>
        /// Setting the attached object forces a recompile, because both the expression scope and
        /// the reference resolver depend on it.
        /// </summary>
        public IExportContext2 AttachedObject
        {
            get
            {
                return this.AttachedTarget;
            }
            set
            {
                this.AttachedTarget = value;
                this.RefreshExpression(true);
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is subscribed.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Explicit IHasHeight access to the same yHeight field. The setter notifies the drawing
        /// context, as SetYHeight does.
        /// </summary>
        double IHasHeight.Height
        {
            get
            {
                return this.yHeight;
            }
            set
            {
                this.yHeight = value;
                this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
            }
        }

        /// <summary>
        /// When force is true, a refreshScope scope is held for the call, so SetExpressionText
        /// recompiles even with unchanged text. Otherwise the using gets null, which it accepts and
        /// does not dispose. The text passed is the compiled expression's string when one exists,
        /// so a refresh can also replace the stored text with that form.
        /// </summary>
        private void RefreshExpression(bool force = false)
        {
            using (force ? (IDisposable)this.refreshScope.CreateScope() : null)
            {
                this.SetExpressionText(this.GetExpressionText());
            }
        }

        /// <summary>
        /// Only a Partial refresh forces recompilation. Other reasons recompile only if the stored
        /// text differs from GetExpressionText or there is no compiled expression.
        /// </summary>
        public void Refresh(RefreshReason reason)
        {
            this.RefreshExpression(reason == RefreshReason.Partial);
        }

        /// <summary>
        /// Wraps the compiled expression in a listener from ReferenceUpdateFactory that reports
        /// back through OnExpressionReferenceChanged, then hands that listener to notify. A new
        /// wrapper is made on each call. With no compiled expression, nothing is forwarded.
        /// </summary>
        private void NotifyExpressionListeners(Action<IParentChangeListener> notify)
        {
            if (this.expression != null)
            {
                notify(ReferenceUpdateFactory.Create(this.expression, new Action<ChangeScope>(this.OnExpressionReferenceChanged), null));
            }
        }

        /// <summary>
        /// This method and the other UpdateForParent methods forward their change to the expression
        /// listener with the same arguments. They differ only in which listener method they call.
        /// </summary>
        public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener obj)
            {
                obj.UpdateForParentObjectPropertyChange(property, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectStateChange(StateVariableDefinition state, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectStateChange(state, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectEventChange(Recording.EventDefinition eventDefinition, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectEventChange(eventDefinition, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectMemberElementChange(LogExpressions.ModelElement element, ChangeScope scope)
        {
            // Before forwarding, a Scope2 change to the attached target itself forces a recompile,
            // because the expression was compiled against that target's definition.
            if (element == this.AttachedTarget && scope == ChangeScope.Scope2)
            {
                this.RefreshExpression(true);
            }
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectMemberElementChange(element, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectListChange(ObjectList list, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectListChange(list, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectListTupleChange(ObjectList list, TableRow tuple, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectListTupleChange(list, tuple, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectTableChange(BoundTable table, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectTableChange(table, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectTableColumnChange(BoundTable table, PropertyDefinition column, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectTableColumnChange(table, column, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectTableKeyChange(BoundTable table, TableRow keyDefinition, PropertyInstance keyField, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectTableKeyChange(table, keyDefinition, keyField, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition workSchedule, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectWorkScheduleChange(workSchedule, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectDayPatternChange(dayPattern, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix changeoverMatrix, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectChangeoverMatrixChange(changeoverMatrix, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectLookupTableChange(LookupTable lookupTable, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectLookupTableChange(lookupTable, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectRateTableChange(RateTable rateTable, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectRateTableChange(rateTable, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel neuralNetworkModel, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectNeuralNetworkModelChange(neuralNetworkModel, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectTokenDefinitionChange(Definitions.TokenDefinition tokenDefinition, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectTokenDefinitionChange(tokenDefinition, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition libraryDefinition, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectLibraryDefinitionChange(libraryDefinition, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectTransferPointChange(ExternalNodeElement transferPoint, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectTransferPointChange(transferPoint, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction expressionFunction, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectExpressionFunctionChange(expressionFunction, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentObjectInputParameterChange(InputParameter inputParameter, ChangeScope scope)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectInputParameterChange(inputParameter, scope);
            };
            this.NotifyExpressionListeners(notify);
        }

        public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.UpdateForParentElementFunctionHasDuplicateName(functionName);
            };
            this.NotifyExpressionListeners(notify);
        }

        /// <summary>
        /// Reference collection takes the same route, so a label whose expression did not compile
        /// reports nothing to the collector.
        /// </summary>
        public void CollectReferencedObjects(IReferenceCollector collector)
        {
            Action<IParentChangeListener> notify = delegate(IParentChangeListener listener)
            {
                listener.CollectReferencedObjects(collector);
            };
            this.NotifyExpressionListeners(notify);
        }

        /// <summary>
        /// Called by the expression's listener. Scope0 and Scope2 force a full recompile. Scope1
        /// keeps the compiled expression, copies its current string into expressionText and raises
        /// PropertyChanged for "Expression". Any other scope is ignored.
        /// </summary>
        private void OnExpressionReferenceChanged(ChangeScope scope)
        {
            if (scope == ChangeScope.Scope0 || scope == ChangeScope.Scope2)
            {
                this.RefreshExpression(true);
            }
            else if (scope == ChangeScope.Scope1)
            {
                this.expressionText = this.GetExpressionText();
                this.OnPropertyChanged("Expression");
            }
        }
    }
}
