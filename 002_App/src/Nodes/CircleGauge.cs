/*
 * Defines a rotatable rectangular gauge element whose cylinder radius comes from a user expression
 * evaluated at run time. It stores range, tick, look and height settings; every setter flags an
 * appearance change so displays redraw, and the XML writer and reader carry these settings along
 * with the expression. SetExpression compiles the text against the model's definition, or against
 * the attached target's definition when attached, and keeps any compile error for the property
 * grid. Parent-change callbacks forward to a reference listener built over the compiled expression
 * and recompile on some change scopes. GaugeDisplay pushes the layout to a cylinder display and
 * evaluates the expression on each update.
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
using Textures;
using Visuals;
using Xml;
using LogExpressions;
using BoundTable = Tables.BoundTable;
using ReferenceResolver = Properties2.ReferenceResolver;
using EventDefinition = Recording.EventDefinition;
using ExpressionContext = Visuals.ExpressionContext;

namespace Nodes
{
	/// <summary>
	/// Holds the settings and compiled expression; each GaugeDisplay reads them back from its owner
	/// on every graphics update rather than keeping copies.
	/// </summary>
	internal class CircleGauge : RotationAwareRectangle, IChartDisplayOwner, IGridObject, IScaleRange, IAnimatedObject, AttachableObject, IParentChangeListener, IHasHeight
	{
		/// <summary>
		/// CircleGaugeShapeFactory also passes this value as the initial look when it lays out a
		/// new shape.
		/// </summary>
		public static readonly string DefaultLookIndex = string.Empty;

		public const float DefaultMinimum = 0f;

		/// <summary>
		/// Left at the float default of 0, which equals DefaultMinimum.
		/// </summary>
		private float minimumValue;

		public const float DefaultMaximum = 1f;

		public const int DefaultTicks = 6;

		public const double DefaultYHeight = 0.0;

		/// <summary>
		/// These initial values mirror the Default constants; the constants themselves are not read
		/// by the initializers.
		/// </summary>
		private string lookIndex = CircleGauge.DefaultLookIndex;

		private float maximumValue = 1f;

		private int ticks = 6;

		private double yHeight = 0.0;

		internal const string CircleGaugeElementName = "CircleGauge";

		/// <summary>
		/// Error text from the most recent compile, or null; the property grid's Expression item
		/// reads it through its error getter.
		/// </summary>
		private string expressionError = null;

		/// <summary>
		/// Text exactly as last passed to SetExpression; GetExpression returns it only while
		/// compiledExpression is null.
		/// </summary>
		private string expressionText;

		/// <summary>
		/// Result of the last compile. While it is null, reference callbacks forward nothing and
		/// GaugeDisplay skips evaluation.
		/// </summary>
		private IExpressionNode compiledExpression = null;

		/// <summary>
		/// When true, GetGridPropertyItemList hides every item in the list it is given, including
		/// items other objects added before this one.
		/// </summary>
		private bool hidePropertyItems = false;

		/// <summary>
		/// When non-null, the expression compiles against this target's definition and displays
		/// evaluate it in the target's run space. Assigning this field directly does not recompile;
		/// the AttachedObject setter does.
		/// </summary>
		public IExportContext2 AttachedTarget = null;

		/// <summary>
		/// Backing event for the Add/Remove handler methods; raised only from
		/// OnExpressionReferenceChanged.
		/// </summary>
		private event PropertyChangedEventHandler propertyChanged;

		public CircleGauge(DorvetecTypes.Vector3 start, DorvetecTypes.Vector3 end, ChartContext context) : base(start, end, context)
		{
		}

		public string LookIndex
		{
			get
			{
				return this.lookIndex;
			}
			set
			{
				this.lookIndex = value;
				// Every setter in this class flags an appearance change, even when the new value
				// equals the old one.
				this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
			}
		}

		public float MinimumValue
		{
			get
			{
				return this.minimumValue;
			}
			set
			{
				this.minimumValue = value;
				this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
			}
		}

		public float MaximumValue
		{
			get
			{
				return this.maximumValue;
			}
			set
			{
				this.maximumValue = value;
				this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
			}
		}

		public int Ticks
		{
			get
			{
				return this.ticks;
			}
			set
			{
				// Clamped so at least two ticks remain: setting 1, 0 or a negative number stores
				// 2. XML reads go through this setter too, so they are clamped as well.
				this.ticks = Math.Max(2, value);
				this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
			}
		}

		public double GetYHeight()
		{
			return this.yHeight;
		}

		public void SetYHeight(double value)
		{
			this.yHeight = value;
			this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
		}

		/// <summary>
		/// Routes through SetYHeight so writes via the interface also raise the change
		/// notification.
		/// </summary>
		double IHasHeight.Height
		{
			get
			{
				return this.GetYHeight();
			}
			set
			{
				this.SetYHeight(value);
			}
		}

		public override DisplayInstance CreateDisplayInstance(IDisplayNode node, ChangeTracker tracker, VisualAlignment alignment, DorvetecTypes.Vector3 offset)
		{
			// Each call creates a separate display bound to this gauge; the offset shifts it from
			// the gauge's center.
			return new GaugeDisplay(this, node, tracker, offset);
		}

		protected override string XmlElementName
		{
			get
			{
				return CircleGauge.CircleGaugeElementName;
			}
		}

		protected override void WriteAttributesToXml(XmlWriter writer, SymbolExportWriter context)
		{
			base.WriteAttributesToXml(writer, context);
			// The look is written only when it is non-empty, and reading skips a missing or empty
			// Look attribute, so the current look stays.
			if (!string.IsNullOrEmpty(this.LookIndex))
			{
				XmlFormatter.WriteAttribute(writer, "Look", this.LookIndex);
			}
			XmlFormatter.WriteFloatAttribute(writer, "Min", this.MinimumValue);
			XmlFormatter.WriteFloatAttribute(writer, "Max", this.MaximumValue);
			XmlFormatter.WriteIntAttributeIfChanged(writer, "Ticks", this.Ticks, 0);
			// A height of 0 is omitted; on reading, a missing YHeight leaves the field at its
			// initial 0.
			if (this.GetYHeight() != 0.0)
			{
				XmlFormatter.WriteDoubleAttribute(writer, "YHeight", this.GetYHeight(), 0.0);
			}
			// GetExpression is used, so the saved text is the compiled node's text whenever a
			// compiled node exists.
			if (!string.IsNullOrEmpty(this.GetExpression()))
			{
				XmlFormatter.WriteAttribute(writer, "Expression", this.GetExpression());
			}
		}

		protected override void ReadAttributesFromXml(XmlReader reader, XmlReadContext context)
		{
			base.ReadAttributesFromXml(reader, context);
			string look = reader.GetAttribute("Look");
			if (!string.IsNullOrEmpty(look))
			{
				this.LookIndex = look;
			}
			// Each callback assigns through the property or SetYHeight, so the values read here
			// raise change notifications, and Ticks is clamped.
			XmlFormatter.ReadBoolAttribute(reader, "Min", (float value) => this.MinimumValue = value);
			XmlFormatter.ReadBoolAttribute(reader, "Max", (float value) => this.MaximumValue = value);
			XmlFormatter.ReadBoolAttribute(reader, "Ticks", (int value) => this.Ticks = value);
			XmlFormatter.ReadBoolAttribute(reader, "YHeight", (double value) => this.SetYHeight(value));
			// This call always happens, with null when the attribute is absent, so every read
			// recompiles and refreshes the object once.
			this.SetExpression(reader.GetAttribute("Expression"));
		}

		public string GetExpression()
		{
			// A compiled node takes precedence over the stored text.
			if (this.compiledExpression != null)
			{
				return this.compiledExpression.ToString();
			}
			return this.expressionText;
		}

		public void SetExpression(string value)
		{
			this.expressionText = value;
			// Cleared first because the compile below reports errors only through its out
			// parameter.
			this.expressionError = null;
			// By default the model's own definition is used. When attached, the target's
			// definition is used with the model definition's query helper as resolver, and the as
			// cast gives null if that definition is another type.
			Storage.ObjectDefinition definition = ((ModelContext)(object)this.Context).Definition();
			ReferenceResolver resolver = null;
			if (this.AttachedTarget != null)
			{
				definition = this.AttachedTarget.definition as Storage.ObjectDefinition;
				resolver = ((ModelContext)(object)this.Context).Definition().GetQueryHelper();
			}
			// Compiles and writes any error straight into expressionError; the model is then asked
			// to refresh this object.
			this.compiledExpression = ExpressionCompiler.Compile(this.expressionText, definition, resolver, false, false, true, out this.expressionError);
			((ModelContext)(object)this.Context).Refresh(this);
		}

		public string GetGridObjectClassName()
		{
			return ResourceStrings.CircleGaugeName();
		}

		public string GetGridObjectDescription()
		{
			return ResourceStrings.CircleGaugeDescription();
		}

		public string GetGridObjectInstanceName()
		{
			// The grid shows the expression text as this object's instance name.
			return this.GetExpression();
		}

		public TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition definition)
		{
			// All items go under the Animation category, found or created in the shared list.
			TreeItem category = items.FindOrAdd(ResourceStrings.CategoryName_Animation);
			if (this.AttachedTarget != null)
			{
				// Read-only, because the property has a getter and a null setter. It is hidden, so
				// it is listed without being shown.
				TreeItem attachedItem = new TreeItem(ResourceStrings.AttachedObjectDisplayName(), category, this.AttachedTarget.InstanceName, null, Dorvetec.PropertyGridFeel.edit, ResourceStrings.AttachedObjectDescription(), new DelegatedProperty<string>(() => this.AttachedTarget.InstanceName, null, null, null, null, null, null, null, null));
				attachedItem.SetHidden(true);
				items.Add(attachedItem);
			}
			// Edits go through SetExpression, so each change recompiles at once, and the error
			// getter lets the grid show the latest compile error.
			items.Add(new TreeItem(ResourceStrings.ExpressionDisplayName(), category, this.GetExpression(), string.Empty, Dorvetec.PropertyGridFeel.editWithAutoCompleteJustForStatusObjects, ResourceStrings.ExpressionDescription(), new DelegatedProperty<string>(() => this.GetExpression(), value => this.SetExpression(value), null, null, () => this.expressionError, null, null, null, null)));
			if (this.hidePropertyItems)
			{
				items.ForEach(item => item.SetHidden(true));
			}
			return items;
		}

		public bool IsAnimated
		{
			get
			{
				// Always true, whatever the expression holds.
				return true;
			}
		}

		public IDisplayContainer CreateAttachedVersion(ModelContext context, IExportContext2 target, DorvetecTypes.Vector3 offset)
		{
			// Builds a copy over the same corners and attaches it to the given target.
			CircleGauge copy = context.CreateCircleGauge(this.GetMinCorner(), this.GetMaxCorner(), false);
			copy.SetCenter(this.GetCenter());
			// Assigned to the field rather than through AttachedObject, so the single
			// SetExpression call below already compiles against the target's definition.
			copy.AttachedTarget = target;
			copy.SetExpression(this.GetExpression());
			copy.LookIndex = this.LookIndex;
			copy.MinimumValue = this.MinimumValue;
			copy.MaximumValue = this.MaximumValue;
			copy.Ticks = this.Ticks;
			copy.Rotation = this.Rotation;
			copy.SetYHeight(this.GetYHeight());
			// Rotation settings are copied after the explicit Rotation assignment.
			this.CopyRotationSettingsTo(copy);
			// The offset is applied last, after the center and size settings are in place.
			copy.Offset(offset, ModeKind.Hidden);
			return copy;
		}

		public bool IsAttached
		{
			get
			{
				return this.AttachedTarget != null;
			}
		}

		public IExportContext2 AttachedObject
		{
			get
			{
				return this.AttachedTarget;
			}
			set
			{
				this.AttachedTarget = value;
				// The compile context depends on the target, so changing it recompiles the current
				// expression.
				this.RecompileExpression();
			}
		}

		public void AddPropertyChangedHandler(PropertyChangedEventHandler handler)
		{
			this.propertyChanged += handler;
		}

		public void RemovePropertyChangedHandler(PropertyChangedEventHandler handler)
		{
			this.propertyChanged -= handler;
		}

		private void RaisePropertyChanged(string propertyName)
		{
			// Raised only when a handler is subscribed.
			if (this.propertyChanged != null)
			{
				this.propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void RecompileExpression()
		{
			// Feeds the current text, which is the compiled node's text when one exists, back
			// through SetExpression, redoing the compile, the error capture and the refresh.
			this.SetExpression(this.GetExpression());
		}

		public void Refresh(RefreshReason reason)
		{
			// Recompiles for any reason value.
			this.RecompileExpression();
		}

		private void NotifyExpressionReferences(Action<IParentChangeListener> notify)
		{
			// Without a compiled expression, no listener is made and the callback is dropped.
			// Otherwise a fresh listener over the node is built on each call.
			if (this.compiledExpression != null)
			{
				notify(ReferenceUpdateFactory.Create(this.compiledExpression, this.OnExpressionReferenceChanged, null));
			}
		}

		private void OnExpressionReferenceChanged(ChangeScope scope)
		{
			// For these two scopes the expression is recompiled and the method returns at once.
			if (scope == ChangeScope.Scope1 || scope == ChangeScope.Scope2)
			{
				this.RecompileExpression();
				return;
			}
			if (scope == ChangeScope.Scope1)
			{
				this.expressionText = this.GetExpression();
				this.RaisePropertyChanged("Expression");
			}
		}

		public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeScope scope)
		{
			// This and the UpdateFor methods below pass their arguments unchanged to the
			// expression's reference listener, so each one does nothing while the expression is
			// not compiled.
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectPropertyChange(property, scope));
		}

		public void UpdateForParentObjectStateChange(StateVariableDefinition state, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectStateChange(state, scope));
		}

		public void UpdateForParentObjectEventChange(Recording.EventDefinition eventDefinition, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectEventChange(eventDefinition, scope));
		}

		public void UpdateForParentObjectMemberElementChange(LogExpressions.ModelElement element, ChangeScope scope)
		{
			// A Scope2 change to the attached target itself recompiles first, so the listener
			// below is built over the new node.
			if ((object)element == (object)this.AttachedTarget && scope == ChangeScope.Scope2)
			{
				this.RecompileExpression();
			}
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectMemberElementChange(element, scope));
		}

		public void UpdateForParentObjectListChange(ObjectList list, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectListChange(list, scope));
		}

		public void UpdateForParentObjectListTupleChange(ObjectList list, TableRow value, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectListTupleChange(list, value, scope));
		}

		public void UpdateForParentObjectTableChange(BoundTable table, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectTableChange(table, scope));
		}

		public void UpdateForParentObjectTableColumnChange(BoundTable table, PropertyDefinition column, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectTableColumnChange(table, column, scope));
		}

		public void UpdateForParentObjectTableKeyChange(BoundTable table, TableRow key, PropertyInstance definition, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectTableKeyChange(table, key, definition, scope));
		}

		public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition schedule, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectWorkScheduleChange(schedule, scope));
		}

		public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectDayPatternChange(dayPattern, scope));
		}

		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix matrix, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectChangeoverMatrixChange(matrix, scope));
		}

		public void UpdateForParentObjectLookupTableChange(LookupTable table, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectLookupTableChange(table, scope));
		}

		public void UpdateForParentObjectRateTableChange(RateTable table, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectRateTableChange(table, scope));
		}

		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectNeuralNetworkModelChange(model, scope));
		}

		public void UpdateForParentObjectTokenDefinitionChange(Definitions.TokenDefinition token, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectTokenDefinitionChange(token, scope));
		}

		public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition library, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectLibraryDefinitionChange(library, scope));
		}

		public void UpdateForParentObjectTransferPointChange(ExternalNodeElement transferPoint, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectTransferPointChange(transferPoint, scope));
		}

		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction function, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectExpressionFunctionChange(function, scope));
		}

		public void UpdateForParentObjectInputParameterChange(InputParameter parameter, ChangeScope scope)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentObjectInputParameterChange(parameter, scope));
		}

		public void UpdateForParentElementFunctionHasDuplicateName(string name)
		{
			this.NotifyExpressionReferences(listener => listener.UpdateForParentElementFunctionHasDuplicateName(name));
		}

		public void CollectReferencedObjects(IReferenceCollector references)
		{
			// Only objects referenced by the expression are collected; an uncompiled gauge adds
			// none.
			this.NotifyExpressionReferences(listener => listener.CollectReferencedObjects(references));
		}

		/// <summary>
		/// Draws one gauge as a cylinder display. The owner is the only source of layout values,
		/// and the display is null after DestroyGraphics.
		/// </summary>
		private sealed class GaugeDisplay : DisplayInstance
		{
			public GaugeDisplay(CircleGauge gauge, IDisplayNode node, ChangeTracker tracker, DorvetecTypes.Vector3 offset)
			{
				this.owner = gauge;
				this.Offset = offset;
				// The cylinder comes from the node passed in, and SetEndpoint links it back to the
				// gauge.
				this.display = node.GetOpacity();
				((IVisualTransform)this.display).SetEndpoint(this.owner);
				// The first update uses unit scale and no run space, so it lays out the cylinder
				// without evaluating the expression.
				this.UpdateGraphics(UpdateReason.Immediate, node, tracker, DorvetecTypes.Vector3.UNIT_SCALE, null, null, null);
			}

			public void UpdateGraphics(UpdateReason reason, IDisplayNode node, ChangeTracker tracker, DorvetecTypes.Vector3 scale, DisplayGroup group, ObjectRunSpace runSpace, ContextStack contexts)
			{
				// After DestroyGraphics the display is null, so later updates do nothing.
				if (this.display == null)
				{
					return;
				}
				// The position adds the instance offset to the gauge's location relative to the
				// run space.
				DorvetecTypes.Vector3 offset = this.Offset + LocationExtensions.RelativeLocation(this.owner, runSpace);
				((IVisualTransform)this.display).MoveTo((this.owner.GetCenter() + offset) / scale);
				// Each size is divided by its axis of the scale. For example, width 4 at scale.x 2
				// gives 2, and yHeight 3 at scale.y 0.5 gives 6.
				this.display.SetCylinderLayout(this.owner.GetWidth() / scale.x, this.owner.GetLength() / scale.z, this.owner.Rotation, (double)this.owner.MinimumValue, (double)this.owner.MaximumValue, this.owner.Ticks, this.owner.LookIndex, this.owner.GetYHeight() / scale.y);
				// Evaluation needs both a run space and a compiled expression; otherwise only the
				// layout above is updated.
				if (runSpace != null && this.owner.compiledExpression != null)
				{
					if (this.owner.AttachedObject != null)
					{
						// For an attached gauge the expression runs in the target's run space,
						// found from the given one; the as cast gives null if no ObjectRunSpace is
						// found.
						runSpace = ((ModelElement)this.owner.AttachedObject).FindRunSpace(runSpace) as ObjectRunSpace;
					}
					double num;
					try
					{
						// The reporter passed here makes failures surface as exceptions, which the
						// two handlers below catch.
						num = (double)this.owner.compiledExpression.GetExpressionValue(new ExpressionContext(runSpace, null, null), runSpace, null, Dorvetec.DorvetecEnums.UnitType.Unspecified, 0, null, false, new ThrowingReporter());
					}
					catch (ReportFailedException ex)
					{
						RuntimeWarningReporter.ReportRuntimeWarning(ex, ResourceStrings.CircleGaugeName(), this.owner.GetExpression(), runSpace);
						// Each caught failure is reported as a runtime warning and turns into NaN
						// so the radius update below is skipped.
						num = double.NaN;
					}
					catch (GalteZa.DorvetecRuntimeException ex)
					{
						RuntimeWarningReporter.ReportRuntimeWarning(ex, ResourceStrings.CircleGaugeName(), this.owner.GetExpression(), runSpace);
						num = double.NaN;
					}
					// On NaN the previous radius stays. Otherwise the value is narrowed to float
					// first, so 0.1 arrives as about 0.100000001.
					if (!double.IsNaN(num))
					{
						this.display.SetCylinderRadius((double)((float)num));
					}
				}
			}

			public void DestroyGraphics(DisplayGroup group)
			{
				// Calling this again is a no-op, because the display is set to null at the end.
				if (this.display != null)
				{
					// With a group, the cylinder is removed from it; without one, LinkEndpoint is
					// called on the display instead.
					if (group != null)
					{
						group.RemoveChild(this.display);
					}
					else
					{
						((IVisualTransform)this.display).LinkEndpoint();
					}
					this.display = null;
				}
			}

			public IEnumerable<IVisualTransform> TopLevelDisplays
			{
				get
				{
					// Yields exactly one element, which is null after DestroyGraphics.
					yield return this.display;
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

			public IEnumerable<DisplayInstance> ChildDisplays
			{
				get
				{
					// Returns null rather than an empty sequence, because the gauge has no child
					// displays.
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
					// Returns null; the gauge reports no applied materials.
					return null;
				}
			}

			private CircleGauge owner;

			private ICylinderDisplay display;

			private DorvetecTypes.Vector3 offset;
		}
	}
}
