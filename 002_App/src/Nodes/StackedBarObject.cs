/*
 * Draws a chart element as a stacked bar whose layers come from one of several run-time sources,
 * chosen by the bar's Type: a bound queue state, a container, a storage bin, a storage area, or a
 * list of user-defined expression rows. Settings are edited through property-grid rows whose
 * predicates tie each row to the Type values that use it, and they persist as XML attributes and
 * child elements. On each graphics update the nested display class resolves the active binding or
 * expressions against the current run space, turns the results into MaterialLayer weights divided
 * by the scale volume, and passes them with a total to the display anchor. Expressions compile
 * against the model definition, or the attached object's definition when attached, and are
 * recompiled when referenced parent elements change.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using App.Geometry;
using App.Inventory;
using App.Tools;
using Behaviors;
using Bindings;
using Buffers;
using Calendars;
using Constraints;
using Decorations;
using Definitions;
using Expressions;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using PropertyGrid;
using PropertyGrid2;
using Properties2;
using Recording;
using Storage;
using Support;
using Tables;
using Textures;
using Visuals;
using Xml;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using EventDefinition = Recording.EventDefinition;
using ReferenceResolver = Properties2.ReferenceResolver;
using ExpressionContext = Visuals.ExpressionContext;

namespace Nodes {
   /// <summary>
   /// Holds one binding per source kind, so changing Type keeps the other paths in memory. Only the
   /// active type's path is written to XML, and only the active type's binding is evaluated when
   /// drawing.
   /// </summary>
   internal class StackedBarObject : RotationAwareRectangle, IChartDisplayOwner, IGridObject, IAnimatedObject, AttachableObject, IParentChangeListener, System.ComponentModel.INotifyPropertyChanged {
      /// <summary>
      /// These defaults are the initial field values and also the values that WriteAttributesToXml
      /// leaves out, so a stored bar without a Shape, ScaleType or FloorDisplayType attribute reads
      /// back to the same settings.
      /// </summary>
      public static readonly EvlaRex.StackedBarShape DefaultShape = EvlaRex.StackedBarShape.Rectangle;
      public static readonly EvlaRex.StackedBarScaleType DefaultScaleType = EvlaRex.StackedBarScaleType.Volume;
      public static readonly EvlaRex.StackedBarFloorDisplayType DefaultFloorDisplayType = EvlaRex.StackedBarFloorDisplayType.None;
      private EvlaRex.StackedBarShape shape = DefaultShape;
      private EvlaRex.StackedBarScaleType scaleType = DefaultScaleType;
      private EvlaRex.StackedBarFloorDisplayType floorDisplayType = DefaultFloorDisplayType;
      /// <summary>
      /// Starts at the enum's default value; ReadAttributesFromXml sets it to Queue before reading
      /// the Type attribute, so an element without that attribute loads as a Queue bar.
      /// </summary>
      private EvlaRex.StackedBarType type;
      /// <summary>
      /// Resolves a path to a queue state; rooted at the model definition until SetAttachedTo
      /// re-parents it to an attached object.
      /// </summary>
      private TypedPathBinding<QueueStateBase> queueBinding = new TypedPathBinding<QueueStateBase>();
      /// <summary>
      /// Compile error for expressionText, filled through the out parameter of
      /// ExpressionCompiler.Compile and shown by the Expression property-grid row.
      /// </summary>
      private string expressionError;
      private string expressionText;
      /// <summary>
      /// Null when the text is empty or fails to compile. Its presence alone lets a bar of any Type
      /// take the data-driven path in UpdateGraphics.
      /// </summary>
      private IExpressionNode compiledExpression;
      /// <summary>
      /// Same trio as above, for the expression whose value becomes the full-scale total of a Queue
      /// or Expressions bar.
      /// </summary>
      private string totalExpressionError;
      private string totalExpressionText;
      private IExpressionNode compiledTotalExpression;
      internal const string ElementName = "StackedBar";
      /// <summary>
      /// While a scope from this counter is open, ExpressionItem.SetExpression recompiles even when
      /// its text is unchanged; RefreshExpressions opens one for partial refreshes.
      /// </summary>
      readonly NestingCounter refreshCounter = new NestingCounter(null);
      /// <summary>
      /// The object this bar is attached to, or null when the bar belongs to the model itself; read
      /// through AttachedTo().
      /// </summary>
      private IExportContext2 attachedObject;
      /// <summary>
      /// Created on first use by ExpressionItems(), so code must read it through that method rather
      /// than this field.
      /// </summary>
      private System.Collections.Generic.List<StackedBarObject.ExpressionItem> expressionItems;
      public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
      private TypedRootPathBinding<ContainerDefinition> containerBinding = new TypedRootPathBinding<ContainerDefinition>();
      private readonly TypedRootPathBinding<StorageBinElement> storageBinBinding = new TypedRootPathBinding<StorageBinElement>();
      private readonly TypedRootPathBinding<StorageAreaInstance> storageAreaBinding = new TypedRootPathBinding<StorageAreaInstance>();
      /// <summary>
      /// Every binding starts rooted at the model definition; SetAttachedTo later re-roots or
      /// re-parents all four together.
      /// </summary>
      public StackedBarObject(DorvetecTypes.Vector3 z, DorvetecTypes.Vector3 aa, ChartContext ab) : base(z, aa, ab) {
         this.queueBinding.SetRoot(((Visuals.ModelContext)this.drawingContext).Definition());
         this.containerBinding.SetRoot(((Visuals.ModelContext)this.drawingContext).Definition());
         this.storageBinBinding.SetRoot(((Visuals.ModelContext)this.drawingContext).Definition());
         this.storageAreaBinding.SetRoot(((Visuals.ModelContext)this.drawingContext).Definition());
      }
      public EvlaRex.StackedBarShape Shape()    { return this.shape;}
      /// <summary>
      /// Each visual setter marks a graphics change so the display is rebuilt. Unlike SetType, it
      /// raises no PropertyChanged.
      /// </summary>
      public void SetShape(EvlaRex.StackedBarShape z)  {
         this.shape = z;
         this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Graphics, true);
      }
      public EvlaRex.StackedBarScaleType ScaleType()    { return this.scaleType;}
      public void SetScaleType(EvlaRex.StackedBarScaleType z) {
         this.scaleType = z;
         this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Graphics, true);
      }
      public EvlaRex.StackedBarFloorDisplayType FloorDisplayType() {return this.floorDisplayType;}
      public void SetFloorDisplayType(EvlaRex.StackedBarFloorDisplayType z) {
         this.floorDisplayType = z;
         this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Graphics, true);
      }
      public EvlaRex.StackedBarType Type()   { return this.type;}
      /// <summary>
      /// Only raises PropertyChanged. The grid's visibility predicates and the next drawing pass
      /// read Type() directly, so no graphics notification is sent here.
      /// </summary>
      public void SetType(EvlaRex.StackedBarType z)  {
         this.type = z;
         this.OnPropertyChanged(ResourceStrings.TypeDisplayName());
      }
      /// <summary>
      /// The path is rebuilt from the binding on each call rather than stored as text.
      /// </summary>
      public string QueueName() {return this.queueBinding.BuildPath();}
      /// <summary>
      /// Stores the path, then marks a graphics change and raises PropertyChanged. The same order
      /// is used by the Container, StorageBin and StorageArea setters below.
      /// </summary>
      public void SetQueueName(string z) {
         this.queueBinding.SetPath(z);
         this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Graphics, true);
         this.OnPropertyChanged(ResourceStrings.QueueNameDisplayName());
      }
      /// <summary>
      /// Re-resolves the stored path against the binding's current root or parent.
      /// RefreshExpressions calls it after the model or attachment changes.
      /// </summary>
      void RefreshQueueBinding() {
         if(this.queueBinding != null) {
            this.queueBinding.Resolve();
         }
      }
      public string Container()  {return this.containerBinding.BuildPath();}
      public void SetContainer(string z)  {
         this.containerBinding.SetPath(z);
         this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Graphics, true);
         this.OnPropertyChanged(ResourceStrings.ContainerDisplayName());
      }
      void RefreshContainerBinding() {
         if(this.containerBinding != null) {
            this.containerBinding.Resolve();
         }
      }
      public string StorageBin()   { return this.storageBinBinding.BuildPath();}
      public void SetStorageBin(string z) {
         this.storageBinBinding.SetPath(z);
         this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Graphics, true);
         this.OnPropertyChanged(ResourceStrings.StorageBinDisplayName());
      }
      void RefreshStorageBinBinding() {
         if(this.storageBinBinding != null) {
            this.storageBinBinding.Resolve();
         }
      }
      public string StorageArea()    {return this.storageAreaBinding.BuildPath();}
      public void SetStorageArea(string z)   {
         this.storageAreaBinding.SetPath(z);
         this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Graphics, true);
         this.OnPropertyChanged(ResourceStrings.StorageAreaDisplayName());
      }
      void RefreshStorageAreaBinding() {
         if(this.storageAreaBinding != null) {
            this.storageAreaBinding.Resolve();
         }
      }
      /// <summary>
      /// Returns the compiled form when compiling succeeded, so the text shown and saved is the
      /// compiler's normalized rendering. Otherwise it returns the raw input, which keeps invalid
      /// text visible for the user to correct.
      /// </summary>
      public string Expression() {
         if(this.compiledExpression != null) {
            return this.compiledExpression.ToString();
         }
         return this.expressionText;
      }
      /// <summary>
      /// Compiles the text against the attached object's definition when attached, else the model
      /// definition, and stores any error for the grid. It then refreshes this element in the model
      /// context.
      /// </summary>
      public void SetExpression(string z) {
         // Captures the previous compile state and whether the text changed; both are compared
         // after recompiling to decide on notifying.
         bool aa = this.compiledExpression == null;
         bool ac = this.expressionText != z;
         this.expressionText = z;
         this.expressionError = null;
         Storage.ObjectDefinition ab = ((Visuals.ModelContext)this.Context).Definition();
         // The definition is read with an as-cast, so an attached object whose definition is some
         // other type yields a null definition here.
         if(this.AttachedTo() != null) {
            ab = this.AttachedTo().definition as Storage.ObjectDefinition;
         }
         // The three boolean flags are passed the same way in every compile call of this file.
         this.compiledExpression = ExpressionCompiler.Compile(this.expressionText, ab, false, false, true, out this.expressionError);
         (this.Context as Visuals.ModelContext).Refresh(this);
         // Notifies when the text changed or when the compile outcome flipped. Example: text "x"
         // that failed earlier now compiles after a referenced property was added, so aa is true,
         // the compiled node is non-null, and the event fires. Same text that compiled before and
         // still compiles raises nothing.
         if(ac || this.compiledExpression != null && aa || (this.compiledExpression == null && !aa)) {
            this.OnPropertyChanged(ResourceStrings.ExpressionDisplayName());
         }
      }
      /// <summary>
      /// Same rule as Expression(): compiled rendering first, raw text as fallback.
      /// </summary>
      public string TotalExpression() {
         if(this.compiledTotalExpression != null) {
            return this.compiledTotalExpression.ToString();
         }
         return this.totalExpressionText;
      }
      /// <summary>
      /// Mirrors SetExpression step for step, for the total expression that UpdateGraphics
      /// evaluates as the bar's full-scale value for Queue and Expressions bars.
      /// </summary>
      public void SetTotalExpression(string z) {
         bool aa = this.compiledTotalExpression == null;
         bool ac = this.totalExpressionText != z;
         this.totalExpressionText = z;
         this.totalExpressionError = null;
         Storage.ObjectDefinition ab = ((Visuals.ModelContext)this.Context).Definition();
         if(this.AttachedTo() != null) {
            ab = this.AttachedTo().definition as Storage.ObjectDefinition;
         }
         this.compiledTotalExpression = ExpressionCompiler.Compile(this.totalExpressionText, ab, false, false, true, out this.totalExpressionError);
         (this.Context as Visuals.ModelContext).Refresh(this);
         if(ac || this.compiledTotalExpression != null && aa || (this.compiledTotalExpression == null && !aa)) {
            this.OnPropertyChanged(ResourceStrings.TotalExpressionDisplayName());
         }
      }
      /// <summary>
      /// Passes the last vector on as the display's offset; the display reads this object for
      /// everything else.
      /// </summary>
      public override DisplayInstance CreateDisplayInstance(IDisplayNode z, ChangeTracker aa, VisualAlignment ab, DorvetecTypes.Vector3 ac) {
         return new StackedBarObject.StackedBarDisplay(this, z, aa, ac);
      }
      protected override string XmlElementName {
         get {return ElementName;}
      }
      /// <summary>
      /// Writes the three visual enums only when they differ from their defaults. Type is written
      /// unconditionally, because reading falls back to Queue and the other types would otherwise
      /// be lost. Path and expression attributes are written only for the Type that uses them.
      /// </summary>
      protected override void WriteAttributesToXml(XmlWriter z, SymbolExportWriter aa) {
         base.WriteAttributesToXml(z, aa);
         if(!(this.Shape() == DefaultShape)) {
            XmlFormatter.WriteEnumAttribute<EvlaRex.StackedBarShape>(z, "Shape", this.Shape());
         }
         if(!(this.ScaleType() == DefaultScaleType)) {
            XmlFormatter.WriteEnumAttribute<EvlaRex.StackedBarScaleType>(z, "ScaleType", this.ScaleType());
         }
         if(!(this.FloorDisplayType() == DefaultFloorDisplayType)) {
            XmlFormatter.WriteEnumAttribute<EvlaRex.StackedBarFloorDisplayType>(z, "FloorDisplayType", this.FloorDisplayType());
         }
         XmlFormatter.WriteEnumAttribute<EvlaRex.StackedBarType>(z, "Type", this.Type());
         // A Queue bar stores both its per-entity expression and its queue path; the other types
         // store only their own path.
         if(this.Type() == EvlaRex.StackedBarType.Queue) {
            if(!string.IsNullOrWhiteSpace(this.Expression())) {
               XmlFormatter.WriteAttributeIfNotEmpty(z, "Expression", this.Expression());
            }
            if(!string.IsNullOrWhiteSpace(this.QueueName())) {
               XmlFormatter.WriteAttributeIfNotEmpty(z, "QueueName", this.QueueName());
            }
         } else if(this.Type() == EvlaRex.StackedBarType.Container) {
            if(!string.IsNullOrWhiteSpace(this.Container())) {
               XmlFormatter.WriteAttributeIfNotEmpty(z, "Container", this.Container());
            }
         } else if(this.Type() == EvlaRex.StackedBarType.StorageBin) {
            if(!string.IsNullOrWhiteSpace(this.StorageBin())) {
               XmlFormatter.WriteAttributeIfNotEmpty(z, "StorageBin", this.StorageBin());
            }
         } else if(this.Type() == EvlaRex.StackedBarType.StorageArea) {
            if(!string.IsNullOrWhiteSpace(this.StorageArea())) {
               XmlFormatter.WriteAttributeIfNotEmpty(z, "StorageArea", this.StorageArea());
            }
         }
         // The total expression is meaningful only for Queue and Expressions bars; Container bars
         // take their total from the container's limits.
         if(this.Type() == EvlaRex.StackedBarType.Queue || this.Type() == EvlaRex.StackedBarType.Expressions) {
            if(!string.IsNullOrWhiteSpace(this.TotalExpression())) {
               XmlFormatter.WriteAttributeIfNotEmpty(z, "TotalExpression", this.TotalExpression());
            }
         }
      }
      /// <summary>
      /// The rows are written as child elements, so they go in the body after the attributes. The
      /// ExpressionValues wrapper is written only for an Expressions bar that has at least one row.
      /// </summary>
      protected override void WriteBodyToXml(XmlWriter z, SymbolExportWriter aa) {
         base.WriteBodyToXml(z, aa);
         if(this.Type() == EvlaRex.StackedBarType.Expressions && this.ExpressionItems().Count > 0) {
            z.WriteStartElement("ExpressionValues");
            foreach(StackedBarObject.ExpressionItem ac in this.ExpressionItems()) {
               ac.WriteXml(z);
            }  
            z.WriteEndElement();
         }
      }
      /// <summary>
      /// Order matters here: Type must be set before the type-specific attributes, because each
      /// branch below tests Type(). Every value goes through the public setters, so reading
      /// triggers the same compilation and notifications as editing.
      /// </summary>
      protected override void ReadAttributesFromXml(XmlReader z, XmlReadContext aa) {
         base.ReadAttributesFromXml(z, aa);
         XmlFormatter.ReadBoolAttribute<EvlaRex.StackedBarShape>(z, "Shape", value => { this.SetShape(value); });
         XmlFormatter.ReadBoolAttribute<EvlaRex.StackedBarScaleType>(z, "ScaleType", value => { this.SetScaleType(value); });
         XmlFormatter.ReadBoolAttribute<EvlaRex.StackedBarFloorDisplayType>(z, "FloorDisplayType", value => { this.SetFloorDisplayType(value); });
         // Sets the field directly, without a property-changed event, so an element without a Type
         // attribute is read as a Queue bar.
         this.type = EvlaRex.StackedBarType.Queue;
         XmlFormatter.ReadBoolAttribute<EvlaRex.StackedBarType>(z, "Type", value => { this.SetType(value); });
         // Only the attributes for the loaded Type are read; any others present in the element are
         // left unread.
         if(this.Type() == EvlaRex.StackedBarType.Queue) {
            XmlFormatter.ReadBoolAttribute(z, "Expression", (string value) => { this.SetExpression(value); });
            XmlFormatter.ReadBoolAttribute(z, "QueueName", (string value) => { this.SetQueueName(value); });
         } else if(this.Type() == EvlaRex.StackedBarType.Container) {
            XmlFormatter.ReadBoolAttribute(z, "Container", (string value) => { this.SetContainer(value); });
         } else if(this.Type() == EvlaRex.StackedBarType.StorageBin) {
            XmlFormatter.ReadBoolAttribute(z, "StorageBin", (string value) => { this.SetStorageBin(value); });
         } else if(this.Type() == EvlaRex.StackedBarType.StorageArea) {
            XmlFormatter.ReadBoolAttribute(z, "StorageArea", (string value) => { this.SetStorageArea(value); });
         }
         if(this.Type() == EvlaRex.StackedBarType.Queue || this.Type() == EvlaRex.StackedBarType.Expressions) {
            XmlFormatter.ReadBoolAttribute(z, "TotalExpression", (string value) => { this.SetTotalExpression(value); });
         }
      }
      /// <summary>
      /// Lets the base class consume its own elements first. Otherwise it handles the
      /// ExpressionValues element, where each child is passed to TryRead, which appends a row to
      /// this bar.
      /// </summary>
      protected override bool ReadBodyFromXml(XmlReader z, XmlReadContext aa) {
         return base.ReadBodyFromXml(z, aa) || XmlFormatter.ReadSimpleElement(z, "ExpressionValues", null, reader => {
            return StackedBarObject.ExpressionItem.TryRead(z, this) != null;
         });
      }
      /// <summary>
      /// Reported as animated, so the display is updated as the run progresses and not only on
      /// edits.
      /// </summary>
      public bool IsAnimated {
         get {return true;}
      }
      public string GetGridObjectClassName() {return ResourceStrings.StackedBarClassName();}
      public string GetGridObjectDescription() {return ResourceStrings.StackedBarDescription();}
      /// <summary>
      /// Example: queue path "Q1" with expression "x" gives "Q1 : x". Both parts are shown whatever
      /// the Type is.
      /// </summary>
      public string GetGridObjectInstanceName() {return this.QueueName() + " : " + this.Expression();}
      /// <summary>
      /// Adds every row on each call. The predicate in the sixth DelegatedProperty argument ties a
      /// row to the Type values that use it, and the grid re-evaluates it after Type changes.
      /// </summary>
      public TreeItemList GetGridPropertyItemList(TreeItemList z, Bindings.ObjectDefinition aa) {
         TreeItem ab = z.FindOrAdd(ResourceStrings.CategoryName_General);
         // The attachment row exists only for an attached bar and is marked hidden; it has no
         // setter.
         if(this.AttachedTo() != null) {
            TreeItem ac = new TreeItem(ResourceStrings.AttachedToDisplayName(), ab, this.AttachedTo().InstanceName, null, Dorvetec.PropertyGridFeel.edit, ResourceStrings.AttachedToDescription(), new DelegatedProperty<string>(
            ()    => this.AttachedTo().InstanceName,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null));
            ac.SetHidden(true);
            z.Add(ac);
         }
         // Offers the enum's names as the list choices. Container is given as the row's second
         // value, while the field itself starts at the enum default.
         z.Add(new TreeItem(ResourceStrings.TypeDisplayName(), ab, this.Type(), EvlaRex.StackedBarType.Container, Dorvetec.PropertyGridFeel.list, ResourceStrings.TypeDescription(), new DelegatedProperty<EvlaRex.StackedBarType>(
         ()    => this.Type(),
         value => { this.SetType(value); },
         ()    => System.Enum.GetNames(typeof(EvlaRex.StackedBarType)))));
         // Shows a row count such as "3 Rows" behind a button, and its setter ignores input. The
         // eighth argument builds an ExpressionItemCollection over the live row list, so editing
         // there changes this bar's rows directly.
         z.Add(new TreeItem(ResourceStrings.ExpressionValuesDisplayName(), ab, this.RowCountText(), this.RowCountText(), Dorvetec.PropertyGridFeel.button, ResourceStrings.ExpressionValuesDescription(), new DelegatedProperty<string>(
         ()    => this.RowCountText(),
         value => { },
         null,
         null,
         null,
         ()    => this.Type() == EvlaRex.StackedBarType.Expressions,
         null,
         ()    => new StackedBarObject.ExpressionItemCollection(this),
         null)));
         // Editable with suggestions: the binding supplies the candidate paths and its own
         // resolution error message.
         z.Add(new TreeItem(ResourceStrings.QueueNameDisplayName(), ab, this.QueueName(), string.Empty, Dorvetec.PropertyGridFeel.editlist, ResourceStrings.QueueNameDescription(), new DelegatedProperty<string>(
         ()    => this.QueueName(),
         value => { this.SetQueueName(value); },
         null,
         ()    => this.queueBinding.GetPossibleValues(),
         ()    => this.queueBinding.ErrorMessage(),
         ()    => this.Type() == EvlaRex.StackedBarType.Queue,
         null,
         null,
         null)));
         // The error shown is the one from the last compile in SetExpression; the row is tied to
         // Queue bars only.
         z.Add(new TreeItem(ResourceStrings.ExpressionDisplayName(), ab, this.Expression(), string.Empty, Dorvetec.PropertyGridFeel.editWithAutoCompleteJustForStatusObjects, ResourceStrings.ExpressionDescription(), new DelegatedProperty<string>(
         ()    => this.Expression(),
         value => { this.SetExpression(value); },
         null,
         null,
         ()    => this.expressionError,
         ()    => this.Type() == EvlaRex.StackedBarType.Queue,
         null,
         null,
         null)));
         // Tied to both Queue and Expressions bars, matching where the total is saved and
         // evaluated.
         z.Add(new TreeItem(ResourceStrings.TotalExpressionDisplayName(), ab, this.TotalExpression(), string.Empty, Dorvetec.PropertyGridFeel.editWithAutoCompleteJustForStatusObjects, ResourceStrings.TotalExpressionDescription(), new DelegatedProperty<string>(
         ()    => this.TotalExpression(),
         value => { this.SetTotalExpression(value); },
         null,
         null,
         ()    => this.totalExpressionError,
         ()    => this.Type() == EvlaRex.StackedBarType.Queue || this.Type() == EvlaRex.StackedBarType.Expressions,
         null,
         null,
         null)));
         // The Container, StorageBin and StorageArea rows follow the QueueName pattern, each tied
         // to its own Type and binding.
         z.Add(new TreeItem(ResourceStrings.ContainerDisplayName(), ab, this.Container(), string.Empty, Dorvetec.PropertyGridFeel.editlist, ResourceStrings.ContainerDescription(), new DelegatedProperty<string>(
         ()    => this.Container(),
         value => { this.SetContainer(value); },
         null,
         ()    => this.containerBinding.GetPossibleValues(),
         ()    => this.containerBinding.ErrorMessage(),
         ()    => this.Type() == EvlaRex.StackedBarType.Container,
         null,
         null,
         null)));
         z.Add(new TreeItem(ResourceStrings.StorageBinDisplayName(), ab, this.StorageBin(), string.Empty, Dorvetec.PropertyGridFeel.editlist, ResourceStrings.StorageBinDescription(), new DelegatedProperty<string>(
         ()    => this.StorageBin(),
         value => { this.SetStorageBin(value); },
         null,
         ()    => this.storageBinBinding.GetPossibleValues(),
         ()    => this.storageBinBinding.ErrorMessage(),
         ()    => this.Type() == EvlaRex.StackedBarType.StorageBin,
         null,
         null,
         null)));
         z.Add(new TreeItem(ResourceStrings.StorageAreaDisplayName(), ab, this.StorageArea(), string.Empty, Dorvetec.PropertyGridFeel.editlist, ResourceStrings.StorageAreaDescription(), new DelegatedProperty<string>(
         ()    => this.StorageArea(),
         value => { this.SetStorageArea(value); },
         null,
         ()    => this.storageAreaBinding.GetPossibleValues(),
         ()    => this.storageAreaBinding.ErrorMessage(),
         ()    => this.Type() == EvlaRex.StackedBarType.StorageArea,
         null,
         null,
         null)));
         return z;
      }
      /// <summary>
      /// Owns the visual for one display node. It holds the anchor taken from the node, registers
      /// this bar as its endpoint, and rebuilds the bar from run-time data in UpdateGraphics.
      /// </summary>
      private class StackedBarDisplay : DisplayInstance {
         private readonly StackedBarObject owner;
         private IStackedBarDisplay display;
         private DorvetecTypes.Vector3 offset;
         /// <summary>
         /// Draws once immediately with unit scale and no run space, which produces the design-time
         /// placeholder described at the end of UpdateGraphics.
         /// </summary>
         public StackedBarDisplay(StackedBarObject z, IDisplayNode aa, ChangeTracker ab, DorvetecTypes.Vector3 ac) {
            this.owner = z;
            this.Offset = ac;
            this.display = aa.GetAnchor();
            this.display.SetEndpoint(this.owner);
            this.UpdateGraphics(UpdateReason.Immediate, aa, ab, DorvetecTypes.Vector3.UNIT_SCALE, null, null, null);
         }
         /// <summary>
         /// Evaluates the expression with ab as the expression context, so a per-entity expression
         /// reads that entity's values. On a reported or run-time failure, it logs a warning naming
         /// the expression text aa at run space ac and returns 0. A null expression also returns 0.
         /// </summary>
         private static double EvaluateExpression(IExpressionNode z, string aa, ObjectRunSpace ab, ObjectRunSpace ac) {
            double ad = 0d;
            if(z != null) {
               try {
                  ad = ((double)(z.GetExpressionValue(new ExpressionContext(ab, null, null), ab, null, default(Dorvetec.DorvetecEnums.UnitType), 0, null, false, new ThrowingReporter())));
               } catch(ReportFailedException ae) {
                  RuntimeWarningReporter.ReportRuntimeWarning(ae, ResourceStrings.StackedBarClassName(), aa, ac);
                  ad = 0d;
               } catch(GalteZa.DorvetecRuntimeException af) {
                  RuntimeWarningReporter.ReportRuntimeWarning(af, ResourceStrings.StackedBarClassName(), aa, ac);
                  ad = 0d;
               }
            }
            return ad;
         }
         /// <summary>
         /// Places and sizes the bar on every call, then either fills it from run-time data or
         /// falls back to a placeholder total. All sizes are divided by the scale vector ac, so the
         /// bar keeps its model size under a scaled parent.
         /// </summary>
         public void UpdateGraphics(UpdateReason z, IDisplayNode aa, ChangeTracker ab, DorvetecTypes.Vector3 ac, DisplayGroup ad, ObjectRunSpace ae, ContextStack af) {
            // After DestroyGraphics the anchor is null, and later updates do nothing.
            if(this.display == null) {
               return;
            }
            bool useLevelTwo = false;
            double volumeScale = 0d;
            // The stored offset plus the bar's location relative to the run space is added to its
            // center before scaling.
            DorvetecTypes.Vector3 ah = this.Offset + LocationExtensions.RelativeLocation(this.owner, ae);
            this.display.MoveTo((this.owner.GetCenter() + ah) / ac);
            // Width is divided by the x scale and length by the z scale; the y scale is used only
            // in volumeScale below.
            this.display.SetStackedBarLayout(this.owner.GetWidth() / ac.x, this.owner.GetLength() / ac.z, this.owner.Rotation, this.owner.Shape(), this.owner.ScaleType(), this.owner.FloorDisplayType());
            this.owner.ApplyDecorations(this.display, aa);
            // The data-driven path needs a run space, so design-time updates (ae null) always go
            // to the placeholder.
            if(ae != null) {
               // Container, StorageBin, StorageArea and Expressions bars always take the data
               // path. A Queue bar takes it only when at least one of its two expressions
               // compiled; otherwise it draws the placeholder.
               if(this.owner.Type() == EvlaRex.StackedBarType.Container || this.owner.Type() == EvlaRex.StackedBarType.StorageBin || this.owner.Type() == EvlaRex.StackedBarType.StorageArea || this.owner.compiledExpression != null || this.owner.compiledTotalExpression != null || this.owner.Type() == EvlaRex.StackedBarType.Expressions) {
                  // When attached, evaluation switches to the attached element's run space so
                  // bindings and expressions resolve relative to it. The as-cast can leave ae
                  // null.
                  if(this.owner.AttachedObject != null) {
                     ae = ((ModelElement)this.owner.AttachedObject).FindRunSpace(ae) as ObjectRunSpace;
                  }
                  // An unresolved binding for the current Type, or a change tracker without a
                  // display, clears the bar to no layers and a zero total and stops.
                  if(this.owner.Type() == EvlaRex.StackedBarType.Queue && !this.owner.queueBinding.HasBoundObject() || (this.owner.Type() == EvlaRex.StackedBarType.Container && !this.owner.containerBinding.HasBoundObject() || (this.owner.Type() == EvlaRex.StackedBarType.StorageBin && !this.owner.storageBinBinding.HasBoundObject() || (this.owner.Type() == EvlaRex.StackedBarType.StorageArea && !this.owner.storageAreaBinding.HasBoundObject() || (ab == null || ab.Display == null))))) {
                     this.display.SetStackedBarValues(null, 0d);
                     return;
                  }

                  EntityKind ai = null;
                  ContainerRunSpace aj = null;
                  StorageRunSpaceBase ak = null;
                  StorageGroup al = null;
                  if(this.owner.Type() == EvlaRex.StackedBarType.Queue) {
                     ElementRunSpace ao = null;
                     // Evaluates the path when the bar is attached or the binding does not point
                     // at an associated object; otherwise ao stays null and no layers are built
                     // from the queue.
                     if(this.owner.AttachedTo() != null || this.owner.queueBinding.PossibleValues().Kind() != Dorvetec.ElementType.AssociatedObject) {
                        try {
                           ao = this.owner.queueBinding.Evaluate(ae);
                        } catch(ReportFailedException au) {
                           RuntimeWarningReporter.ReportRuntimeWarning(au, ResourceStrings.StackedBarClassName(), this.owner.queueBinding.BuildPath(), ae);
                        } catch(GalteZa.DorvetecRuntimeException av) {
                           RuntimeWarningReporter.ReportRuntimeWarning(av, ResourceStrings.StackedBarClassName(), this.owner.queueBinding.BuildPath(), ae);
                        }
                     }
                     if(ao != null) {
                        // The bound queue state's SortOrder is used as an index into the element's
                        // state run spaces; a non-EntityKind entry there leaves ai null.
                        ai = ao.StateRunSpaces[((QueueStateBase)this.owner.queueBinding.BoundObject()).SortOrder] as EntityKind;
                     }
                  } else if(this.owner.Type() == EvlaRex.StackedBarType.Container) {
                     if(this.owner.AttachedTo() != null || this.owner.containerBinding.PossibleValues().Kind() != Dorvetec.ElementType.AssociatedObject) {
                        try {
                           aj = this.owner.containerBinding.Evaluate(ae) as ContainerRunSpace;
                        } catch(ReportFailedException aw) {
                           RuntimeWarningReporter.ReportRuntimeWarning(aw, ResourceStrings.StackedBarClassName(), this.owner.containerBinding.BuildPath(), ae);
                        } catch(GalteZa.DorvetecRuntimeException ax) {
                           RuntimeWarningReporter.ReportRuntimeWarning(ax, ResourceStrings.StackedBarClassName(), this.owner.containerBinding.BuildPath(), ae);
                        }
                     }
                     // A resolved container feeds its entity queue into the same per-entity layer
                     // builder that Queue bars use.
                     if(aj != null) {
                        ai = aj.EntityQueue();
                     }
                  } else if(this.owner.Type() == EvlaRex.StackedBarType.StorageBin) {
                     if(this.owner.AttachedTo() != null || this.owner.storageBinBinding.PossibleValues().Kind() != Dorvetec.ElementType.AssociatedObject) {
                        try {
                           ak = this.owner.storageBinBinding.Evaluate(ae) as StorageRunSpaceBase;
                        } catch(ReportFailedException ay) {
                           RuntimeWarningReporter.ReportRuntimeWarning(ay, ResourceStrings.StackedBarClassName(), this.owner.storageBinBinding.BuildPath(), ae);
                        } catch(GalteZa.DorvetecRuntimeException az) {
                           RuntimeWarningReporter.ReportRuntimeWarning(az, ResourceStrings.StackedBarClassName(), this.owner.storageBinBinding.BuildPath(), ae);
                        }
                     }
                  } else if(this.owner.Type() == EvlaRex.StackedBarType.StorageArea) {
                     if(this.owner.AttachedTo() != null || this.owner.storageAreaBinding.PossibleValues().Kind() != Dorvetec.ElementType.AssociatedObject) {
                        try {
                           al = this.owner.storageAreaBinding.Evaluate(ae) as StorageGroup;
                        } catch(ReportFailedException ba) {
                           RuntimeWarningReporter.ReportRuntimeWarning(ba, ResourceStrings.StackedBarClassName(), this.owner.storageAreaBinding.BuildPath(), ae);
                        } catch(GalteZa.DorvetecRuntimeException bb) {
                           RuntimeWarningReporter.ReportRuntimeWarning(bb, ResourceStrings.StackedBarClassName(), this.owner.storageAreaBinding.BuildPath(), ae);
                        }
                     }
                  }
                  // Selects weight mode only when the container's level-one limit is infinite and
                  // its level-two limit is finite. Example: level one infinite, level two 500, so
                  // entities contribute weights and the total is 500. With level one 20, entities
                  // contribute volumes against 20.
                  useLevelTwo = false;
                  if(aj != null && !double.IsInfinity(aj.LevelTwoLimit().GetValue()) && (double.IsInfinity(aj.LevelOneLimit().GetValue()))) {
                     useLevelTwo = true;
                  }

                  // Layer amounts are divided by this product. Example: scale (2, 1, 3) gives 6,
                  // so an entity volume of 12 becomes a layer weight of 2.
                  volumeScale = ac.x * ac.y * ac.z;
                  MaterialLayer[] am = null;
                  double an = 0.0;
                  // Entity-based layers come first, so a Container bar with a resolved queue never
                  // reaches the other branches. Bins use their contents summary, areas their color
                  // levels, and Expressions bars evaluate each row.
                  if(ai != null) {
                     System.Collections.Generic.List<ObjectRunSpace> aq = new System.Collections.Generic.List<ObjectRunSpace>();
                     ai.AddInsertedObjectsToList(aq);
                     am = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(aq, item => { return CreateObjectLayer(item); }));
                  } else if(this.owner.Type() == EvlaRex.StackedBarType.StorageBin && ak != null) {
                     am = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(ak.GetContentsSummary(), level => { return CreateLevelLayer(level); }));
                  } else if(this.owner.Type() == EvlaRex.StackedBarType.StorageArea && al != null) {
                     am = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(al.GetColorLevels(), level => { return CreateLevelLayer(level); }));
                  } else if(this.owner.Type() == EvlaRex.StackedBarType.Expressions) {
                     am = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(this.owner.ExpressionItems(), item => { return CreateItemLayer(item); }));
                  }
                  // Starts as infinity and stays there when no total applies: StorageBin and
                  // StorageArea bars, an unresolved container, a missing total expression, or a
                  // total expression that fails (the failure is reported and skipped).
                  an = double.PositiveInfinity;
                  if(this.owner.Type() == EvlaRex.StackedBarType.Container) {
                     if(aj != null) {
                        // Uses the limit that matches the amount mode chosen above: weights are
                        // compared against level two, volumes against level one.
                        if(useLevelTwo) {
                           an = aj.LevelTwoLimit().GetValue();
                        } else {
                           an = aj.LevelOneLimit().GetValue();
                        }
                     }
                  } else if(this.owner.Type() == EvlaRex.StackedBarType.Queue || this.owner.Type() == EvlaRex.StackedBarType.Expressions) {
                     if(this.owner.compiledTotalExpression != null) {
                        try {
                           // Evaluated in the owner's run space, not per entity, so it yields one
                           // total for the whole bar.
                           an = ((double)(this.owner.compiledTotalExpression.GetExpressionValue(new ExpressionContext(ae, null, null), ae, null, default(Dorvetec.DorvetecEnums.UnitType), 0, null, false, new ThrowingReporter())));
                        } catch(ReportFailedException bc) {
                           RuntimeWarningReporter.ReportRuntimeWarning(bc, ResourceStrings.StackedBarClassName(), this.owner.TotalExpression(), ae);
                        } catch(GalteZa.DorvetecRuntimeException bd) {
                           RuntimeWarningReporter.ReportRuntimeWarning(bd, ResourceStrings.StackedBarClassName(), this.owner.TotalExpression(), ae);
                        }
                     }
                  }
                  // Drops zero and negative layers, and only rebuilds the array when at least one
                  // exists. Example: weights [2, 0, -1, 3] become [2, 3].
                  if(am != null && System.Linq.Enumerable.Count(am, layer => { return (layer.Weight <= 0.0); }) > 0) {
                     am = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(am, layer => { return (layer.Weight > 0.0); }));
                  }
                  // When no layer source resolved (for example a Queue bar whose entity kind is
                  // null), am stays null and the display keeps whatever values it had.
                  if(am != null) {
                     this.display.SetStackedBarValues(am, an);
                  }
                  return;
               }
            }
            // Placeholder for design time and for Queue bars without compiled expressions: only
            // Container bars get a non-zero total. Example: width 4, length 2 gives size 4, so
            // ScaleType None yields 4 and Volume yields 4·4·4·0.5 = 32. Any other case yields 0.
            double ar = 0.0;
            if(this.owner.Type() == EvlaRex.StackedBarType.Container) {
               double size = System.Math.Max(this.owner.GetWidth(), this.owner.GetLength());
               switch(this.owner.ScaleType()) {
                  case EvlaRex.StackedBarScaleType.None:
                     ar = size;
                  break;
                  case EvlaRex.StackedBarScaleType.Volume:
                     ar = (((size * size) * size) * 0.5d);
                  break;
               }
            }
            this.display.SetStackedBarValues(null, ar);

            // Local functions capture useLevelTwo, volumeScale, ae and aa from the enclosing call.
            // They must run after those are set, and they do, because the Select calls are forced
            // immediately with ToArray.
            MaterialLayer CreateObjectLayer(ObjectRunSpace item) {
               double amount = 0d;
               DorvetecTypes.IMaterial material = null;
               // A Container bar measures each TravelingEntity by weight or volume according to
               // the mode. Other run spaces contribute 0, and those zero layers are removed later.
               if(this.owner.Type() == EvlaRex.StackedBarType.Container) {
                  TravelingEntity entity = item as TravelingEntity;
                  if(entity != null) {
                     if(useLevelTwo) {
                        amount = entity.GetWeight();
                     } else {
                        amount = entity.GetVolume();
                     }
                  }
               } else if(this.owner.Type() == EvlaRex.StackedBarType.Queue) {
                  // A Queue bar evaluates its per-entity expression with the entity as context and
                  // the owner run space for warnings; a failure yields 0 and the layer is dropped.
                  amount = EvaluateExpression(this.owner.compiledExpression, this.owner.Expression(), item, ae);
               }
               // Color comes from the item's own view symbol flow decoration when a view exists,
               // else from the owner view's bundle for the item. If neither applies, the material
               // stays null.
               IExportContext2 itemDefinition = item.ElementDefinition as IExportContext2;
               DataSourceInfo itemView = NetworkModelView.FindView(itemDefinition);
               if(itemView != null) {
                  SymbolInstance symbol = itemView.GetSymbolSnapshot(item, item.CurrentParentObjectRunSpace, -1).Element;
                  if(symbol != null && symbol.FlowDecoration != null) {
                     material = symbol.FlowDecoration.GetMaterial(aa.ParentGroup);
                  }
               } else {
                  NetworkModelView ownerView = NetworkModelView.FindOwnerView(itemDefinition);
                  if(ownerView != null) {
                     MaterialBase bundle = ownerView.GetBundleFor(item);
                     if(bundle != null) {
                        material = bundle.GetMaterial(aa.ParentGroup);
                     }
                  }
               }
               return new MaterialLayer() { Weight = amount / volumeScale, Material = material };
            }
            // Each level is an (amount, color) pair; the color is turned into a material for the
            // parent group.
            MaterialLayer CreateLevelLayer((double, System.Drawing.Color) level) {
               ServiceContainer services = this.owner.Context.GetServices();
               double amount = level.Item1;
               DorvetecTypes.IMaterial material = ColorMaterial.FromColor(level.Item2, services).GetMaterial(aa.ParentGroup);
               return new MaterialLayer() { Weight = amount / volumeScale, Material = material };
            }
            // Rows have no per-entity context, so each row is evaluated in the owner's run space
            // ae for both context and warnings.
            MaterialLayer CreateItemLayer(StackedBarObject.ExpressionItem item) {
               double amount = EvaluateExpression(item.CompiledExpression(), item.Expression(), ae, ae);
               ServiceContainer services = this.owner.Context.GetServices();
               DorvetecTypes.IMaterial material = ColorMaterial.FromColor(item.Color(), services).GetMaterial(aa.ParentGroup);
               return new MaterialLayer() { Weight = amount / volumeScale, Material = material };
            }
         }
         /// <summary>
         /// Detaches the visual from the given group, or unlinks its endpoint when no group is
         /// given. The anchor is then nulled so later updates return early.
         /// </summary>
         public void DestroyGraphics(DisplayGroup z) {
            if(this.display != null) {
               if(z != null) {
                  z.RemoveChild(this.display);
               } else {
                  this.display.LinkEndpoint();
               }
               this.display = null;
            }
         }
         /// <summary>
         /// Yields exactly one entry, the anchor, which is null after DestroyGraphics.
         /// </summary>
         public System.Collections.Generic.IEnumerable<IVisualTransform> TopLevelDisplays {
            get {
               yield return this.display;
            }
         }
         public DorvetecTypes.Vector3 Offset    {
            get {return this.offset;}
            set {this.offset = value;}
         }
         public System.Collections.Generic.IEnumerable<DisplayInstance> ChildDisplays {
            get {return null;}
         }
         public IDisplayContainer Source {
            get {return this.owner;}
         }
         public System.Collections.Generic.IEnumerable<DorvetecTypes.IMaterial> AppliedMaterials {
            get {return null;}
         }
      }
      /// <summary>
      /// One row of an Expressions bar: a value expression and a color (green by default). It
      /// compiles against the same definition its owner uses, and its changes are reported as
      /// graphics changes on the owner.
      /// </summary>
      public class ExpressionItem : IGridObject {
         private StackedBarObject owner;
         private string expressionText;
         private IExpressionNode compiledExpression;
         private string expressionError;
         private const string XmlElementTag = "ExpressionValue";
         private static readonly System.Drawing.Color DefaultColor = System.Drawing.Color.Green;
         private System.Drawing.Color color = DefaultColor;
         public ExpressionItem(StackedBarObject z) {
            this.owner = z;
         }
         public string Expression()    {
            if(this.compiledExpression != null) {
               return this.compiledExpression.ToString();
            }
            return this.expressionText;
         }
         /// <summary>
         /// Skips the work when the text is unchanged and already compiled, unless the owner's
         /// refresh scope is open. A partial refresh therefore forces recompilation, while a full
         /// refresh recompiles only rows that previously failed.
         /// </summary>
         public void SetExpression(string z) {
            if(this.expressionText != z || this.compiledExpression == null || this.owner.refreshCounter.IsActive) {
               bool aa = this.compiledExpression == null;
               bool ad = this.expressionText != z;
               this.expressionText = z;
               this.expressionError = null;
               Storage.ObjectDefinition ab = ((Visuals.ModelContext)this.owner.Context).Definition();
               ReferenceResolver ac = null;
               // When attached, the row compiles against the attached definition and also receives
               // the model definition's query helper as a reference resolver; the owner's own
               // expressions do not pass one.
               if(this.owner.AttachedTo() != null) {
                  ab = (this.owner.AttachedTo().definition as Storage.ObjectDefinition);
                  ac = ((Visuals.ModelContext)this.owner.Context).Definition().GetQueryHelper();
               }
               this.compiledExpression = ExpressionCompiler.Compile(this.expressionText, ab, ac, false, false, true, out this.expressionError);
               (this.owner.Context as Visuals.ModelContext).Refresh(this.owner);
               // Replaces the stored text with the compiled rendering, so later comparisons and
               // ToString use the normalized form.
               if(this.compiledExpression != null) {
                  this.expressionText = this.compiledExpression.ToString();
               }
               // Same change-or-flip rule as the owner's SetExpression, but it reports a graphics
               // change on the owner instead of raising PropertyChanged.
               if(ad || (this.compiledExpression == null && !aa || this.compiledExpression != null && aa)) {
                  this.owner.Context.NotifyChanged(this.owner, ChangeTracker.ChangeKind.Graphics, true);
               }
            }
         }
         public System.Drawing.Color Color() { return this.color; }
         public void SetColor(System.Drawing.Color z)         {
            this.color = z;
            this.owner.Context.NotifyChanged(this.owner, ChangeTracker.ChangeKind.Graphics, true);
         }
         public string ExpressionError() { return this.expressionError; }
         public IExpressionNode CompiledExpression() { return this.compiledExpression; }
         /// <summary>
         /// Re-submits the stored text. Because of the skip rule in SetExpression, this does
         /// nothing for an already-compiled row outside a refresh scope.
         /// </summary>
         public void RefreshExpression() {
            this.SetExpression(this.expressionText);
         }
         public string GetGridObjectClassName() {return string.Empty;}
         public string GetGridObjectDescription() {return null;}
         /// <summary>
         /// Returns the raw stored text, which after a successful compile equals the normalized
         /// form.
         /// </summary>
         public string GetGridObjectInstanceName() {return this.expressionText;}
         public TreeItemList GetGridPropertyItemList(TreeItemList z, Bindings.ObjectDefinition aa) {
            TreeItem ab = z.FindOrAdd(ResourceStrings.CategoryName_General);
            z.Add(new TreeItem(ResourceStrings.ValueExpressionDisplayName(), ab, this.Expression(), string.Empty, Dorvetec.PropertyGridFeel.editWithAutoCompleteJustForStatusObjects, ResourceStrings.ValueExpressionDescription(), new DelegatedProperty<string>(
            ()    => this.Expression(),
            value => { this.SetExpression(value); },
            null,
            null,
            ()    => this.expressionError,
            null,
            null,
            null,
            null)));
            z.Add(new TreeItem(ResourceStrings.ValueColorDisplayName(), ab, this.Color(), DefaultColor, Dorvetec.PropertyGridFeel.color, ResourceStrings.ValueColorDescription(), new DelegatedProperty<System.Drawing.Color>(
            ()    => this.Color(),
            value => { this.SetColor(value); },
            null,
            null,
            null,
            null,
            null,
            null,
            null)));
            return z;
         }
         public override string ToString() {return this.expressionText;}
         /// <summary>
         /// The Expression attribute is omitted when empty; Color is written in every case.
         /// </summary>
         internal void WriteXml(System.Xml.XmlWriter z) {
            z.WriteStartElement(XmlElementTag);
            if(!string.IsNullOrEmpty(this.Expression())) {
               XmlFormatter.WriteAttribute(z, "Expression", this.Expression());
            }
            XmlFormatter.WriteColorAttribute(z, "Color", this.Color());
            z.WriteEndElement();
         }
         /// <summary>
         /// Reads the expression from the element's attribute, then the color; each goes through
         /// its setter, so the row compiles while loading.
         /// </summary>
         private void ReadXml(System.Xml.XmlReader z) {
            XmlFormatter.ReadSimpleElement(z, XmlElementTag, reader => {
               this.SetExpression(reader.GetAttribute("Expression"));
               XmlFormatter.ReadBoolAttribute(z, "Color", (System.Drawing.Color value) => { this.SetColor(value); });
            }, null);
         }
         /// <summary>
         /// Returns null when the reader is not on an ExpressionValue element, which lets the
         /// caller stop. The row is appended to the owner before its attributes are read, so it is
         /// kept even if they are absent.
         /// </summary>
         internal static StackedBarObject.ExpressionItem TryRead(XmlReader z, StackedBarObject aa) {
            if((z.Name != XmlElementTag)) {
               return null;
            }
            StackedBarObject.ExpressionItem ab = new StackedBarObject.ExpressionItem(aa);
            aa.ExpressionItems().Add(ab);
            ab.ReadXml(z);
            return ab;
         }
      }
      /// <summary>
      /// Grid adapter over the owner's own row list (the same List instance), so every add, insert,
      /// remove or swap edits the bar directly. Each mutation marks a graphics change first and
      /// then raises the matching row event.
      /// </summary>
      private class ExpressionItemCollection : IGridObjectCollection, System.Collections.Generic.IEnumerable<IGridObject>, System.Collections.IEnumerable {
         private readonly StackedBarObject owner;
         private readonly System.Collections.Generic.List<StackedBarObject.ExpressionItem> items;
         private event System.EventHandler deletedHandlers;
         public event System.EventHandler<RowInsertedEventArgs> RowInserted;
         public event System.EventHandler<RowRemovedEventArgs> RowRemoved;
         public event System.EventHandler<RowsSwappedEventArgs> RowsSwapped;
         public ExpressionItemCollection(StackedBarObject z) {
            this.owner = z;
            this.items = this.owner.ExpressionItems();
         }
         public IGridObject AddNew() {
            StackedBarObject.ExpressionItem z = new StackedBarObject.ExpressionItem(this.owner);
            this.items.Add(z);
            this.owner.Context.NotifyChanged(this.owner, ChangeTracker.ChangeKind.Graphics, true);
            if (this.RowInserted != null)
            {
               // The new row was appended, so its index is Count − 1. Example: with two rows
               // already, the new row is reported at index 2.
               this.RowInserted(this, new RowInsertedEventArgs(z, this.items.Count - 1));
            }
            return z;
         }
         /// <summary>
         /// Inserts at the given index and raises RowInserted with that index; the returned object
         /// is null in every case.
         /// </summary>
         public object Insert(int z, IGridObject aa, object ab) {
            this.items.Insert(z, aa as StackedBarObject.ExpressionItem);
            this.owner.Context.NotifyChanged(this.owner, ChangeTracker.ChangeKind.Graphics, true);
            if (this.RowInserted != null)
            {
               this.RowInserted(this, new RowInsertedEventArgs(aa, z));
            }
            return (object)null;
         }
         /// <summary>
         /// Removes the row by reference; List.Remove returns quietly when the row is not present,
         /// and RowRemoved is still raised.
         /// </summary>
         public object Remove(IGridObject z, object aa) {
            this.items.Remove(z as StackedBarObject.ExpressionItem);
            this.owner.Context.NotifyChanged(this.owner, ChangeTracker.ChangeKind.Graphics, true);
            if (this.RowRemoved != null)
            {
               this.RowRemoved(this, new RowRemovedEventArgs(z));
            }
            return (object)null;
         }
         /// <summary>
         /// Exchanges the two rows in place through a temporary; indices out of range throw from
         /// the list indexer.
         /// </summary>
         public void Swap(int z, int aa) {
            StackedBarObject.ExpressionItem ab = this.items[z];
            this.items[z] = this.items[aa];
            this.items[aa] = ab;
            this.owner.Context.NotifyChanged(this.owner, ChangeTracker.ChangeKind.Graphics, true);
            if (this.RowsSwapped != null)
            {
               this.RowsSwapped(this, new RowsSwappedEventArgs(z, aa));
            }
         }
         public object KeyObject {
            get {return this.items;}
         }
         /// <summary>
         /// Subscribing registers OnItemDeleted with the context, so deletion of any container is
         /// seen. The handlers stored here run only when the deleted container is this collection's
         /// owner.
         /// </summary>
         public event System.EventHandler Deleted   {
            add {
               this.owner.Context.AddDeletedHandler(new System.EventHandler<IDisplayContainer>(this.OnItemDeleted));
               this.deletedHandlers += value;
            }
            remove {
               this.owner.Context.RemoveDeletedHandler(new System.EventHandler<IDisplayContainer>(this.OnItemDeleted));
               this.deletedHandlers -= value;
            }
         }
         private void OnItemDeleted(object z, IDisplayContainer aa) {
            if(((object)aa == (object)this.owner) && (this.deletedHandlers != null)) {
               this.deletedHandlers((object)this, EventArgs.Empty);
            }
         }
         public int Count {
            get {
               return this.items.Count;
            }
         }
         /// <summary>
         /// The accessors ignore handlers, since the collection name never changes.
         /// </summary>
         public event System.EventHandler CollectionNameChanged   {
            add {
            }
            remove {
            }
         }
         /// <summary>
         /// The grid fills {0} to name each row; only the prefix comes from resources.
         /// </summary>
         public string CollectionNameFormat {
            get {
               return ResourceStrings.ExpressionValueRowName() + " {0}";
            }
         }
         public IGridObject this[int z] {
            get {
               return this.items[z];
            }
         }
         public void FinishEdits() {
         }
         public bool CanAdd {
            get {
               return true;
            }
         }
         public bool CanRemove {
            get {
               return true;
            }
         }
         public System.Collections.Generic.IEnumerator<IGridObject> GetEnumerator() {
            return this.items.GetEnumerator();
         }
         System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.items.GetEnumerator();
         }
      }
      /// <summary>
      /// Only a Partial refresh opens the refresh scope, which forces every row to recompile; other
      /// reasons recompile only rows that failed before.
      /// </summary>
      public void Refresh(RefreshReason z) {
         this.RefreshExpressions(z == RefreshReason.Partial);
      }
      private void RefreshExpressions(bool z = false) {
         // A null resource in a using statement is allowed and nothing is disposed, so a
         // non-partial refresh runs the same steps without a scope.
         using(z ? (System.IDisposable)this.refreshCounter.CreateScope() : null) {
            // Re-setting each expression with its current text recompiles it against the current
            // definition, picking up renamed or newly added model members. The bindings and rows
            // follow.
            this.SetExpression(this.Expression());
            this.SetTotalExpression(this.TotalExpression());
            RefreshQueueBinding();
            RefreshContainerBinding();
            RefreshStorageBinBinding();
            RefreshStorageAreaBinding();
            foreach(StackedBarObject.ExpressionItem ac in this.ExpressionItems()) {
               ac.RefreshExpression();
            }
         }
      }
      /// <summary>
      /// Creates the list on first call, so callers never see null and an unused bar carries no
      /// list.
      /// </summary>
      public System.Collections.Generic.List<StackedBarObject.ExpressionItem> ExpressionItems() {
         if(this.expressionItems == null) {
            this.expressionItems = new System.Collections.Generic.List<StackedBarObject.ExpressionItem>();
         }
         return this.expressionItems;
      }
      /// <summary>
      /// Example: three rows give "3 Rows". The text is not localized.
      /// </summary>
      string RowCountText() {return string.Format("{0} Rows", this.ExpressionItems().Count);}
      /// <summary>
      /// Wraps each compiled expression in a listener that forwards parent-change notifications and
      /// calls back here on changes. Expressions that failed to compile get no listener, so they
      /// receive no notifications until a refresh compiles them.
      /// </summary>
      void ForEachReference(System.Action<IParentChangeListener> z) {
         if(this.compiledExpression != null) {
            z(ReferenceUpdateFactory.Create(this.compiledExpression, this.OnExpressionChanged, null));
         }
         if(this.compiledTotalExpression != null) {
            z(ReferenceUpdateFactory.Create(this.compiledTotalExpression, this.OnTotalExpressionChanged, null));
         }
         foreach(StackedBarObject.ExpressionItem ab in this.ExpressionItems()) {
            if(ab.CompiledExpression() != null) {
               // A row's callback: Scope0 or Scope2 refreshes the whole bar; Scope1 recompiles
               // just this row and announces that the rows changed.
               z(ReferenceUpdateFactory.Create(ab.CompiledExpression(), (ac) => {
                  if(ac == ChangeScope.Scope0 || ac == ChangeScope.Scope2) {
                     this.RefreshExpressions(true);
                  } else if(ac == ChangeScope.Scope1) {
                     ab.SetExpression(ab.Expression());
                     this.OnPropertyChanged(ResourceStrings.ExpressionValuesDisplayName());
                  }
               }, null));
            }
         }
      }
      /// <summary>
      /// Scope0 and Scope2 trigger a full refresh with the scope open. Scope1 only re-syncs the
      /// stored text with the compiled rendering and raises a change.
      /// </summary>
      private void OnExpressionChanged(ChangeScope z) {
         if(z == ChangeScope.Scope0 || z == ChangeScope.Scope2) {
            this.RefreshExpressions(true);
            return;
         }
         if(z == ChangeScope.Scope1) {
            this.expressionText = this.Expression();
            this.OnPropertyChanged(ResourceStrings.ValueExpressionDisplayName());
         }
      }
      /// <summary>
      /// Same handling as OnExpressionChanged, applied to the total expression.
      /// </summary>
      private void OnTotalExpressionChanged(ChangeScope z) {
         if(z == ChangeScope.Scope0 || z == ChangeScope.Scope2) {
            this.RefreshExpressions(true);
            return;
         }
         if(z == ChangeScope.Scope1) {
            this.totalExpressionText = this.TotalExpression();
            this.OnPropertyChanged(ResourceStrings.TotalExpressionDisplayName());
         }
      }
      /// <summary>
      /// Each parent-change entry point forwards the call to a listener for every compiled
      /// expression, using ForEachReference.
      /// </summary>
      public void UpdateForParentObjectPropertyChange(PropertyDefinition z, ChangeScope aa) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ab => { ab.UpdateForParentObjectPropertyChange(z, aa); }));
      }
      public void UpdateForParentObjectStateChange(StateVariableDefinition z, ChangeScope aa) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ab => { ab.UpdateForParentObjectStateChange(z, aa); }));
      }
      public void UpdateForParentObjectEventChange(EventDefinition z, ChangeScope aa) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ab => { ab.UpdateForParentObjectEventChange(z, aa); }));
      }
      /// <summary>
      /// When the changed member is the object this bar is attached to and the scope is Scope2, the
      /// bar first does a full refresh, then forwards the change as the other entry points do.
      /// </summary>
      public void UpdateForParentObjectMemberElementChange(ModelElement z, ChangeScope aa) {
         if((z == this.AttachedTo()) && (aa == ChangeScope.Scope2)) {
            this.RefreshExpressions(true);
         }
         this.ForEachReference((System.Action<IParentChangeListener>)(ab => { ab.UpdateForParentObjectMemberElementChange(z, aa); }));
      }
      public void UpdateForParentObjectListChange(ObjectList z, ChangeScope aa) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ab => { ab.UpdateForParentObjectListChange(z, aa); }));
      }
      public void UpdateForParentObjectListTupleChange(ObjectList z, TableRow aa, ChangeScope ab) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ac => { ac.UpdateForParentObjectListTupleChange(z, aa, ab); }));
      }
      public void UpdateForParentObjectTableChange(BoundTable z, ChangeScope aa) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ab => { ab.UpdateForParentObjectTableChange(z, aa); }));
      }
      public void UpdateForParentObjectTableColumnChange(BoundTable z, PropertyDefinition aa, ChangeScope ab) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ac => { ac.UpdateForParentObjectTableColumnChange(z, aa, ab); }));
      }
      public void UpdateForParentObjectTableKeyChange(BoundTable z, TableRow aa, PropertyInstance ab, ChangeScope ac) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ad => { ad.UpdateForParentObjectTableKeyChange(z, aa, ab, ac); }));
      }
      public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition z, ChangeScope aa) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ab => { ab.UpdateForParentObjectWorkScheduleChange(z, aa); }));
      }
      public void UpdateForParentObjectDayPatternChange(DayPattern2 z, ChangeScope aa) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ab => { ab.UpdateForParentObjectDayPatternChange(z, aa); }));
      }
      public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix z, ChangeScope aa) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ab => { ab.UpdateForParentObjectChangeoverMatrixChange(z, aa); }));
      }
      public void UpdateForParentObjectLookupTableChange(LookupTable z, ChangeScope aa) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ab => { ab.UpdateForParentObjectLookupTableChange(z, aa); }));
      }
      public void UpdateForParentObjectRateTableChange(RateTable z, ChangeScope aa) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ab => { ab.UpdateForParentObjectRateTableChange(z, aa); }));
      }
      public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel z, ChangeScope aa) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ab => { ab.UpdateForParentObjectNeuralNetworkModelChange(z, aa); }));
      }
      public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition z, ChangeScope aa) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ab => { ab.UpdateForParentObjectTokenDefinitionChange(z, aa); }));
      }
      public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition z, ChangeScope aa) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ab => { ab.UpdateForParentObjectLibraryDefinitionChange(z, aa); }));
      }
      public void UpdateForParentObjectTransferPointChange(ExternalNodeElement z, ChangeScope aa) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ab => { ab.UpdateForParentObjectTransferPointChange(z, aa); }));
      }
      public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction z, ChangeScope aa) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ab => { ab.UpdateForParentObjectExpressionFunctionChange(z, aa); }));
      }
      public void UpdateForParentObjectInputParameterChange(InputParameter z, ChangeScope aa) {
         this.ForEachReference((System.Action<IParentChangeListener>)(ab => { ab.UpdateForParentObjectInputParameterChange(z, aa); }));
      }
      public void UpdateForParentElementFunctionHasDuplicateName(string z) {
         this.ForEachReference((System.Action<IParentChangeListener>)(aa => { aa.UpdateForParentElementFunctionHasDuplicateName(z); }));
      }
      /// <summary>
      /// Collection runs through the same listeners, so expressions that failed to compile add no
      /// referenced objects.
      /// </summary>
      public void CollectReferencedObjects(IReferenceCollector z) {
         this.ForEachReference((System.Action<IParentChangeListener>)(aa => { aa.CollectReferencedObjects(z); }));
      }
      /// <summary>
      /// Localized display names are used as the property names in the event arguments, so
      /// listeners must compare against those strings.
      /// </summary>
      private void OnPropertyChanged(string z) {
         if(this.PropertyChanged != null) {
            this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(z));
         }
      }
      public IExportContext2 AttachedTo()  {return this.attachedObject;}
      /// <summary>
      /// Only re-roots or re-parents the four bindings; it does not recompile expressions. The
      /// AttachedObject setter adds that refresh.
      /// </summary>
      public void SetAttachedTo(IExportContext2 z)   {
         this.attachedObject = z;
         if(this.attachedObject == null) {
            this.queueBinding.SetRoot(((Visuals.ModelContext)this.drawingContext).Definition());
            this.containerBinding.SetRoot(((Visuals.ModelContext)this.drawingContext).Definition());
            this.storageBinBinding.SetRoot(((Visuals.ModelContext)this.drawingContext).Definition());
            this.storageAreaBinding.SetRoot(((Visuals.ModelContext)this.drawingContext).Definition());
         } else {
            this.queueBinding.SetParent(this.attachedObject);
            this.containerBinding.SetParent(this.attachedObject);
            this.storageBinBinding.SetParent(this.attachedObject);
            this.storageAreaBinding.SetParent(this.attachedObject);
         }
      }
      /// <summary>
      /// Builds a copy attached to the given object. Attaching happens before the other settings
      /// are copied, so expressions and rows compile against the attached definition. Rows are
      /// rebuilt as new items owned by the copy, and the copy is moved by the given offset in
      /// Hidden mode.
      /// </summary>
      public IDisplayContainer CreateAttachedVersion(Visuals.ModelContext z, IExportContext2 aa, DorvetecTypes.Vector3 ab) {
         StackedBarObject ac = z.CreateStackedBar(this.GetMinCorner(), this.GetMaxCorner(), false);
         ac.SetCenter(this.GetCenter());
         ac.SetAttachedTo(aa);
         ac.SetType(this.Type());
         ac.SetExpression(this.Expression());
         ac.SetScaleType(this.ScaleType());
         ac.SetShape(this.Shape());
         ac.SetFloorDisplayType(this.FloorDisplayType());
         ac.SetQueueName(this.QueueName());
         ac.SetContainer(this.Container());
         ac.SetStorageBin(this.StorageBin());
         ac.SetStorageArea(this.StorageArea());
         ac.Rotation = this.Rotation;
         // Each row is compiled before it is added to the copy's list, since SetExpression works
         // on the row independently of the list.
         foreach(StackedBarObject.ExpressionItem ae in this.ExpressionItems()) {
            System.Collections.Generic.List<StackedBarObject.ExpressionItem> af = ac.ExpressionItems();
            StackedBarObject.ExpressionItem ag = new StackedBarObject.ExpressionItem(ac);
            ag.SetExpression(ae.Expression());
            ag.SetColor(ae.Color());
            af.Add(ag);
         }
         ac.SetTotalExpression(this.TotalExpression());
         this.CopyRotationSettingsTo(ac);
         ac.Offset(ab, ModeKind.Hidden);
         return ac;
      }
      public bool IsAttached {
         get { return this.AttachedTo() != null; }
      }
      /// <summary>
      /// Setting this attaches and then runs a partial refresh, so bindings resolve and every
      /// expression and row recompiles against the new parent.
      /// </summary>
      public IExportContext2 AttachedObject {
         get { return AttachedTo(); }
         set {
            SetAttachedTo(value);
            RefreshExpressions(true);
         }
      }
   }
}
