/*
 * Keeps the view state of one placed model object: its symbol slots and current slot index, label,
 * description, display flags, draw type, origin and animation settings. Most setters pass a change
 * kind to the owning ModelContext. Position, bounds and moves are read from and written to the
 * wrapped element. Moves, deletes and the parent-change callbacks are passed on to the attached
 * display items over a copy of the attachment list. While the model runs, UpdateRunSpace records
 * the running object, and GetSymbolSnapshot and GetLabelFor build what it shows from the current
 * slot and label. The state is saved to and read from an ObjectView XML element; the first symbols
 * read replace the slots the view already had, such as the one Initialize adds.
 */
namespace Textures
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using App.Geometry;
    using App.Tools;
    using Behaviors;
    using Bindings;
    using Calendars;
    using Decorations;
    using Definitions;
    using Experimentation;
    using LogExpressions;
    using ModelElements;
    using PropertyGrid;
    using Properties2;
    using Recording;
    using Storage;
    using Tables;
    using Visuals;
    using Xml;
    using DorvetecTypes;
    using EventDefinition = Recording.EventDefinition;
    using ObjectDefinition = Storage.ObjectDefinition;

    /// <summary>
    /// The view of one object placed in a model: the symbols it is drawn with, its label, the
    /// items attached to it (labels, queues, gauges), and what the running model shows of it.
    /// Changes of the object's definition are passed on to the attached items.
    /// </summary>
    internal class DataSourceInfo : IDisplayContainer, IDeletable, IParentChangeListener, GalteZa.Graphics.IIntelligentObjectSymbolGraphics
    {
        /// <summary>
        /// Element name shared by WriteXml, WriteEmptyXml and ReadXml, so a view without content
        /// and a full view are read back the same way.
        /// </summary>
        public const string ViewElementName = "ObjectView";
        private const string LabelAttribute = "Label";
        private const string DescriptionAttribute = "Description";
        private const string CurrentSymbolAttribute = "CurrentSymbol";
        private const string DrawTypeAttribute = "DrawType";
        private const string SymbolsElementName = "Symbols";

        /// <summary>
        /// May be null; then Position is the origin, BoundingBox has zero size and Offset does
        /// nothing.
        /// </summary>
        private readonly IExportContext2 element;
        private readonly ModelContext context;
        /// <summary>
        /// Symbol slots in order; currentSymbolIndex points into this list but may fall outside it,
        /// which CurrentSymbol treats as no symbol.
        /// </summary>
        private readonly List<SymbolInstance> symbols = new List<SymbolInstance>();
        /// <summary>
        /// Holds no null and no duplicate entries; AddAttachment and RemoveAttachment bump
        /// attachmentsVersion only on a real change.
        /// </summary>
        private readonly List<IDisplayContainer> attachments = new List<IDisplayContainer>();
        private readonly List<Visuals.IRenderableItem> handles = new List<Visuals.IRenderableItem>();
        /// <summary>
        /// Starts at 0, the first slot once Initialize or a read adds one; RemoveLastSymbol pulls
        /// it back inside the list, down to -1 when the list empties.
        /// </summary>
        private int currentSymbolIndex;
        private string label;
        private string description;
        /// <summary>
        /// Cleared by Deactivate; GetSymbolSnapshot shows nothing while it is false.
        /// </summary>
        private bool active;
        private double travelDistance;
        /// <summary>
        /// runSpace and runSpaceActive are set together by UpdateRunSpace and cleared together by
        /// Deactivate; GetRunSpace returns runSpace only while runSpaceActive is true.
        /// </summary>
        private ObjectRunSpace runSpace;
        private bool runSpaceActive;
        private int attachmentsVersion;
        /// <summary>
        /// Default value 3: queues and the flow ellipse are shown, the label is hidden.
        /// </summary>
        private ViewOptions displayOptions = ViewOptions.ShowQueues | ViewOptions.ShowFlowEllipse;
        private Symbol overrideSymbol;
        private bool explicitOrigin;
        private AnimationBinding animationBinding = AnimationBinding.Unset;
        private EvlaRex.EntityDrawType drawType = EvlaRex.EntityDrawType.Single;

        /// <summary>
        /// What the view shows of the object besides its symbol.
        /// </summary>
        [Flags]
        public enum ViewOptions
        {
            None = 0,
            ShowQueues = 1,
            ShowFlowEllipse = 2,
            ShowLabel = 4,
        }

        /// <summary>
        /// Only stores its arguments; the view has no symbols and is inactive until Initialize
        /// runs.
        /// </summary>
        public DataSourceInfo(IExportContext2 element, ModelContext context)
        {
            this.element = element;
            this.context = context;
        }

        #region Object

        public IExportContext2 GetElement()
        {
            return element;
        }

        public IExportContext2 ObjectInstance => element;

        /// <summary>
        /// True when the view shows a node: its running object is drawn as the node's shape
        /// (Nodes.ConnectorDisplay) rather than with the view's symbols.
        /// </summary>
        public bool IsNodeView()
        {
            return element is Nodes.FacilityNode;
        }

        /// <summary>
        /// Null when there is no element or its definition is not an ObjectDefinition, through the
        /// null-conditional access and the as cast.
        /// </summary>
        public ObjectDefinition ElementDefinition => element?.definition as ObjectDefinition;

        public string Name => element?.InstanceName;

        public ModelContext Context => context;

        public string GetLabel()
        {
            return label;
        }

        public void SetLabel(string value)
        {
            // Notifies even when the same label is set again; SetDescription below notifies
            // nothing.
            label = value;
            Changed(ChangeTracker.ChangeKind.Appearance);
        }

        public string GetDescription()
        {
            return description;
        }

        public void SetDescription(string value)
        {
            description = value;
        }

        #endregion

        #region Life

        /// <summary>
        /// A new view starts with one symbol and is active.
        /// </summary>
        public void Initialize()
        {
            // The guard keeps a view whose symbols were already read from XML from gaining an
            // extra empty slot; if Initialize runs first, ReadXml drops this slot at its first
            // symbol element.
            if (symbols.Count == 0)
            {
                AddSymbol();
            }
            active = true;
        }

        /// <summary>
        /// The object came back, as after an undone removal.
        /// </summary>
        public void Reactivate()
        {
            // The run space is not restored here; it stays null until UpdateRunSpace is called
            // again.
            active = true;
            Changed(ChangeTracker.ChangeKind.ExternalVisibility);
        }

        /// <summary>
        /// The object left the model; the view keeps its settings in case it comes back.
        /// </summary>
        public void Deactivate()
        {
            active = false;
            // Clearing the run space makes GetRunSpace return null at once, without waiting for
            // the next UpdateRunSpace.
            runSpace = null;
            runSpaceActive = false;
        }

        public bool IsActive()
        {
            return active;
        }

        #endregion

        #region Symbols

        public List<SymbolInstance> Symbols()
        {
            return symbols;
        }

        public int SymbolCount()
        {
            return symbols.Count;
        }

        /// <summary>
        /// An index out of range, for example 2 with two slots or -1 after the last slot was
        /// removed, yields null; SetSymbol and SurfaceDecorations then act as if there were no
        /// slot.
        /// </summary>
        public SymbolInstance CurrentSymbol => currentSymbolIndex >= 0 && currentSymbolIndex < symbols.Count ? symbols[currentSymbolIndex] : null;

        /// <summary>
        /// An index outside the symbols selects none.
        /// </summary>
        public void SetCurrentSymbolIndex(int index)
        {
            // No range check: the index is stored as given, and WriteXml writes it out as given
            // whenever it is not 0.
            currentSymbolIndex = index;
            Changed(ChangeTracker.ChangeKind.Appearance);
        }

        /// <summary>
        /// A new symbol slot at the object, drawn with the definition's own drawing until a symbol
        /// is set.
        /// </summary>
        public SymbolInstance AddSymbol()
        {
            // The slot is placed at the object's current Position; a null context passes null
            // services too.
            SymbolInstance symbol = new SymbolInstance(Position, null, context, context?.GetServices());
            symbols.Add(symbol);
            return symbol;
        }

        public void RemoveLastSymbol()
        {
            if (symbols.Count == 0)
            {
                return;
            }
            symbols.RemoveAt(symbols.Count - 1);
            // Keeps the selection in range: with three slots and index 2, removing one leaves
            // index 1; removing the only slot leaves -1.
            if (currentSymbolIndex >= symbols.Count)
            {
                currentSymbolIndex = symbols.Count - 1;
            }
        }

        /// <summary>
        /// Sets the symbol of the current slot, with its look when one is given and the surface
        /// decorations it carries.
        /// </summary>
        public void SetSymbol(Symbol symbol, SymbolLook look, List<SurfacePathDecoration> decorations)
        {
            SymbolInstance current = CurrentSymbol;
            // Without a current slot the call changes nothing and sends no notification.
            if (current == null)
            {
                return;
            }
            current.SetSymbol(symbol);
            if (look != null)
            {
                // A null look leaves the slot's previous look in place.
                current.SetSymbolLook(look, true);
            }
            if (decorations != null)
            {
                // The list returned by the slot is cleared and refilled, so null decorations keep
                // the old ones while an empty list removes them all.
                List<SurfacePathDecoration> materials = current.GetSurfaceMaterialList();
                materials.Clear();
                materials.AddRange(decorations);
            }
            Changed(ChangeTracker.ChangeKind.Appearance);
        }

        #endregion

        #region Attachments

        public IList<IDisplayContainer> Attachments => attachments;

        public void AddAttachment(IDisplayContainer attachment)
        {
            // Null and already present items are ignored and leave the version unchanged.
            if (attachment != null && !attachments.Contains(attachment))
            {
                attachments.Add(attachment);
                attachmentsVersion++;
            }
        }

        public void RemoveAttachment(IDisplayContainer attachment)
        {
            // The version grows only when the item was actually in the list.
            if (attachments.Remove(attachment))
            {
                attachmentsVersion++;
            }
        }

        /// <summary>
        /// Grows each time an attachment is added or removed, so displays know when to look at the
        /// list again.
        /// </summary>
        public int GetAttachmentsVersion()
        {
            return attachmentsVersion;
        }

        public void ForEachAttachment(Action<IDisplayContainer> action)
        {
            // Iterates over a copy, so an action that adds or removes attachments does not break
            // the enumeration; items added during the walk are not visited.
            foreach (IDisplayContainer attachment in attachments.ToList())
            {
                action(attachment);
            }
        }

        #endregion

        #region Display options

        public ViewOptions DisplayOptions
        {
            get { return displayOptions; }
            set
            {
                // Setting the same flags again sends no notification.
                if (displayOptions == value)
                {
                    return;
                }
                displayOptions = value;
                Changed(ChangeTracker.ChangeKind.Appearance);
            }
        }

        /// <summary>
        /// How a moving object of this view is drawn: as one symbol, or Segmented, stretched
        /// over the links it occupies.
        /// </summary>
        public EvlaRex.EntityDrawType GetDrawType()
        {
            return drawType;
        }

        public void SetDrawType(EvlaRex.EntityDrawType value)
        {
            // Only a real change notifies, and it is notified as Graphics rather than Appearance.
            if (drawType == value)
            {
                return;
            }
            drawType = value;
            Changed(ChangeTracker.ChangeKind.Graphics);
        }

        public bool ShowsQueue()
        {
            // Bit test: with the default options (3), ShowsQueue and ShowsFlowEllipse are true and
            // ShowsLabel is false.
            return (displayOptions & ViewOptions.ShowQueues) != 0;
        }

        public bool ShowsFlowEllipse()
        {
            return (displayOptions & ViewOptions.ShowFlowEllipse) != 0;
        }

        /// <summary>
        /// True when the object's label is shown, which must follow the running object.
        /// </summary>
        public bool ShowsLabel()
        {
            // Both conditions are needed: with ShowLabel set but a null or empty label, no label
            // is shown.
            return (displayOptions & ViewOptions.ShowLabel) != 0 && !string.IsNullOrEmpty(label);
        }

        /// <summary>
        /// The surface decorations of the current symbol, or null without one.
        /// </summary>
        public List<SurfacePathDecoration> SurfaceDecorations => CurrentSymbol?.GetSurfaceMaterialList();

        /// <summary>
        /// A symbol shown instead of the current one, as set while the model runs; null for none.
        /// </summary>
        public Symbol OverrideSymbol
        {
            get { return overrideSymbol; }
            set
            {
                // No equality check: each assignment, null included, notifies an Appearance
                // change.
                overrideSymbol = value;
                Changed(ChangeTracker.ChangeKind.Appearance);
            }
        }

        /// <summary>
        /// True when the symbol is placed by its own origin rather than centred on the object.
        /// </summary>
        public bool HasExplicitOrigin()
        {
            return explicitOrigin;
        }

        public void SetExplicitOrigin(bool value)
        {
            // Notifies each time, even when the value stays the same.
            explicitOrigin = value;
            Changed(ChangeTracker.ChangeKind.Graphics);
        }

        public bool UsesAnimationBinding()
        {
            // True as soon as any one of the index, the key or an action other than None is set.
            return animationBinding.Index.HasValue || animationBinding.Key != null || animationBinding.Action != EvlaRex.DefaultAnimationAction.None;
        }

        /// <summary>
        /// The animation the symbol plays for the running object.
        /// </summary>
        public AnimationBinding GetAnimationBinding(ObjectRunSpace objectRunSpace, ObjectRunSpace parentRunSpace)
        {
            // The same stored binding is returned for every running object; the run spaces passed
            // in do not change the result.
            return animationBinding;
        }

        public void SetAnimationBinding(AnimationBinding binding)
        {
            animationBinding = binding;
            Changed(ChangeTracker.ChangeKind.Graphics);
        }

        /// <summary>
        /// What the running object shows: the symbol slot that is current (none while the view is
        /// inactive or the run space is not the one shown) and the label, when it is shown.
        /// </summary>
        public ModelHelpers.LinkSnapshot GetSymbolSnapshot(ObjectRunSpace objectRunSpace, ObjectRunSpace parentRunSpace, int version)
        {
            // An inactive view, or a call with a null run space, yields LinkSnapshot.Empty; the
            // version argument does not affect the result.
            if (!active || objectRunSpace == null)
            {
                return ModelHelpers.LinkSnapshot.Empty;
            }
            // The snapshot carries the current slot, which can itself be null, and the label from
            // GetLabelFor.
            return new ModelHelpers.LinkSnapshot(CurrentSymbol, GetLabelFor(objectRunSpace, parentRunSpace));
        }

        /// <summary>
        /// The label shown for the running object: the view's label when labels are shown, else
        /// null.
        /// </summary>
        public string GetLabelFor(ObjectRunSpace objectRunSpace, ObjectRunSpace parentRunSpace)
        {
            // The run space arguments do not change the result: every running object of the view
            // gets the same label.
            return ShowsLabel() ? label : null;
        }

        #endregion

        #region Run

        public void UpdateRunSpace(ObjectRunSpace objectRunSpace, bool isActive)
        {
            // Storing null when inactive means no old run space stays behind a false flag.
            runSpace = isActive ? objectRunSpace : null;
            runSpaceActive = isActive;
            Changed(ChangeTracker.ChangeKind.Graphics);
        }

        public ObjectRunSpace GetRunSpace()
        {
            return runSpaceActive ? runSpace : null;
        }

        /// <summary>
        /// How far entities have moved along the object, for objects drawn as paths.
        /// </summary>
        public void SetTravelDistance(double distance)
        {
            // Only stored here; the drawing picks it up after UpdateProgress sends a Redraw, as
            // ConnectorView.ApplyProgress does.
            travelDistance = distance;
        }

        public double GetTravelDistance()
        {
            return travelDistance;
        }

        public void UpdateProgress()
        {
            // Notified as Redraw, while UpdateStacking and UpdateVertices send Graphics.
            Changed(ChangeTracker.ChangeKind.Redraw);
        }

        public void UpdateStacking()
        {
            Changed(ChangeTracker.ChangeKind.Graphics);
        }

        public void UpdateVertices()
        {
            Changed(ChangeTracker.ChangeKind.Graphics);
        }

        private void Changed(ChangeTracker.ChangeKind kind)
        {
            // With no context the change is dropped without notice.
            context?.NotifyChanged(this, kind, false);
        }

        #endregion

        #region Angles

        /// <summary>
        /// Objects face along X at a yaw of 90; the display turns from there, so a yaw of 90
        /// shows as 0 and a yaw of 0 as 270.
        /// </summary>
        public static double ToDisplayAngle(double yaw)
        {
            // C# % keeps the sign of the left operand, so a negative remainder is lifted by 360:
            // yaw 0 gives -90 and then 270, yaw 450 gives 0, yaw -300 gives -30 and then 330.
            double angle = (yaw - 90.0) % 360.0;
            return angle < 0 ? angle + 360.0 : angle;
        }

        public static Radian ToRadians(double degrees)
        {
            // Converts the display angle, not the raw yaw: 180 degrees becomes 90 and then about
            // 1.571 radians.
            return new Radian(ToDisplayAngle(degrees) * Math.PI / 180.0);
        }

        #endregion

        #region IDisplayContainer

        public Vector3 Position
        {
            get
            {
                // Without an element the view sits at the origin.
                Schedules.LocationData location = element != null ? element.Location : Schedules.LocationData.Origin;
                return new Vector3(location.X, location.Y, location.Z);
            }
        }

        /// <summary>
        /// Moving the view moves the object, and the attached items with it.
        /// </summary>
        public void Offset(Vector3 offset, ModeKind mode)
        {
            if (element == null)
            {
                // Without an element neither the view nor its attachments move.
                return;
            }
            Schedules.LocationData location = element.Location;
            // The element gets a new location value; each attachment then gets the same offset and
            // mode.
            element.Location = new Schedules.LocationData(location.X + offset.x, location.Y + offset.y, location.Z + offset.z);
            ForEachAttachment(attachment => attachment.Offset(offset, mode));
        }

        public List<Visuals.IRenderableItem> Handles => handles;

        public DisplayInstance CreateDisplayInstance(IDisplayNode host, ChangeTracker tracker, VisualAlignment state, Vector3 position)
        {
            // Every display instance of this view is a NodeGraphicsDisplay bound to it.
            return new NodeGraphicsDisplay(this, host, tracker, state, position);
        }

        /// <summary>
        /// The object's size around its location.
        /// </summary>
        public AxisAlignedBox BoundingBox
        {
            get
            {
                Vector3 center = Position;
                // Depth spans X and width spans Z, both centred on the location; height rises from
                // the location upward, so the box is not centred in Y.
                Schedules.ResizeInfo size = element != null ? element.Size : Schedules.ResizeInfo.Zero;
                Vector3 half = new Vector3(size.Depth / 2.0, size.Height / 2.0, size.Width / 2.0);
                // Example: location (10, 0, 5) with depth 4, height 2 and width 6 gives a box from
                // (8, 0, 2) to (12, 2, 8).
                return new AxisAlignedBox(new Vector3(center.x - half.x, center.y, center.z - half.z), new Vector3(center.x + half.x, center.y + size.Height, center.z + half.z));
            }
        }

        #endregion

        #region IDeletable

        /// <summary>
        /// Deleting the view deletes its attached items with it.
        /// </summary>
        public void Delete(ChangeTracker tracker)
        {
            // Attachments are deleted first, then the view itself is reported removed to the same
            // tracker.
            ForEachAttachment(attachment => attachment.Delete(tracker));
            tracker.NotifyDeleted(this, ChangeTracker.DeleteKind.Removed);
        }

        public void WriteToXml(XmlWriter writer, SymbolExportWriter exportContext)
        {
            WriteXml(writer, exportContext);
        }

        public void ReadFromXml(XmlReader reader, XmlReadContext readContext)
        {
            // The bool result of ReadXml is discarded here.
            ReadXml(reader, readContext);
        }

        /// <summary>
        /// The view element of an object that has no view, so every object keeps its place.
        /// </summary>
        public static void WriteEmptyXml(XmlWriter writer, SymbolExportWriter exportContext)
        {
            writer.WriteStartElement(ViewElementName);
            writer.WriteEndElement();
        }

        public void WriteXml(XmlWriter writer, SymbolExportWriter exportContext)
        {
            writer.WriteStartElement(ViewElementName);
            // Label and description are left out when empty.
            XmlFormatter.WriteAttributeIfNotEmpty(writer, LabelAttribute, label);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, DescriptionAttribute, description);
            // The current index is compared against 0, so the default selection writes no
            // attribute.
            XmlFormatter.WriteIntAttributeIfChanged(writer, CurrentSymbolAttribute, currentSymbolIndex, 0);
            // Single is left out; on reading, Enum.TryParse fails on the missing attribute, so the
            // view keeps its current draw type.
            if (drawType != EvlaRex.EntityDrawType.Single)
            {
                XmlFormatter.WriteAttribute(writer, DrawTypeAttribute, drawType.ToString());
            }
            // An empty view writes no Symbols child, and reading such an element leaves the view's
            // slots as they were.
            if (symbols.Count > 0)
            {
                writer.WriteStartElement(SymbolsElementName);
                foreach (SymbolInstance symbol in symbols)
                {
                    symbol.WriteToXml(writer, exportContext);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a view element; the symbols read replace the ones the view had.
        /// </summary>
        public bool ReadXml(XmlReader reader, XmlReadContext readContext)
        {
            return XmlFormatter.ReadSimpleElement(reader, ViewElementName, attributes =>
            {
                label = attributes.GetAttribute(LabelAttribute);
                description = attributes.GetAttribute(DescriptionAttribute);
                XmlFormatter.ReadBoolAttribute(attributes, CurrentSymbolAttribute, (int value) => currentSymbolIndex = value);
                EvlaRex.EntityDrawType readDrawType;
                if (Enum.TryParse(attributes.GetAttribute(DrawTypeAttribute), out readDrawType))
                {
                    drawType = readDrawType;
                }
            }, body => XmlFormatter.ReadSimpleElement(body, SymbolsElementName, null, symbolReader =>
            {
                // Other nodes inside Symbols are declined with false; each accepted symbol element
                // returns true once it has been read.
                if (symbolReader.NodeType != XmlNodeType.Element || symbolReader.Name != SymbolInstance.SymbolInstanceElement)
                {
                    return false;
                }
                // At the first symbol element, slots that existed beforehand, such as the one
                // Initialize adds, are removed so the read symbols replace them; the flag stops
                // later symbol elements from removing the slots just read.
                if (symbols.Count > 0 && !symbolsReadFromXml)
                {
                    while (symbols.Count > 0)
                    {
                        RemoveLastSymbol();
                    }
                }
                symbolsReadFromXml = true;
                // Each read symbol gets a new slot at the current Position before its XML fills it
                // in.
                SymbolInstance symbol = AddSymbol();
                symbol.ReadFromXml(symbolReader, readContext);
                return true;
            }));
        }

        /// <summary>
        /// Set by ReadXml at its first symbol element; nothing in this class clears it.
        /// </summary>
        private bool symbolsReadFromXml;

        #endregion

        #region IParentChangeListener

        private void ForEachListener(Action<IParentChangeListener> action)
        {
            // Attachments that do not implement IParentChangeListener are skipped; the walk uses
            // the copy made by ForEachAttachment.
            ForEachAttachment(attachment =>
            {
                IParentChangeListener listener = attachment as IParentChangeListener;
                if (listener != null)
                {
                    action(listener);
                }
            });
        }

        public void Refresh(RefreshReason refreshReason)
        {
            // Attachments are refreshed first, then the view itself notifies a Graphics change;
            // the callbacks below only forward and send no notification of their own.
            ForEachListener(listener => listener.Refresh(refreshReason));
            Changed(ChangeTracker.ChangeKind.Graphics);
        }

        public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeScope status)
        {
            // Each callback from here on passes its arguments unchanged to every listening
            // attachment, in list order.
            ForEachListener(listener => listener.UpdateForParentObjectPropertyChange(property, status));
        }

        public void UpdateForParentObjectStateChange(StateVariableDefinition state, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectStateChange(state, status));
        }

        public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectEventChange(eventDefinition, status));
        }

        public void UpdateForParentObjectMemberElementChange(ModelElement mprt, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectMemberElementChange(mprt, status));
        }

        public void UpdateForParentObjectListChange(ObjectList list, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectListChange(list, status));
        }

        public void UpdateForParentObjectListTupleChange(ObjectList list, TableRow item, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectListTupleChange(list, item, status));
        }

        public void UpdateForParentObjectTableChange(BoundTable table, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectTableChange(table, status));
        }

        public void UpdateForParentObjectTableColumnChange(BoundTable table, PropertyDefinition column, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectTableColumnChange(table, column, status));
        }

        public void UpdateForParentObjectTableKeyChange(BoundTable table, TableRow rowElement, PropertyInstance keyProperty, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectTableKeyChange(table, rowElement, keyProperty, status));
        }

        public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition workSchedule, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectWorkScheduleChange(workSchedule, status));
        }

        public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectDayPatternChange(dayPattern, status));
        }

        public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix matrix, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectChangeoverMatrixChange(matrix, status));
        }

        public void UpdateForParentObjectLookupTableChange(LookupTable table, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectLookupTableChange(table, status));
        }

        public void UpdateForParentObjectRateTableChange(RateTable table, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectRateTableChange(table, status));
        }

        public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectNeuralNetworkModelChange(model, status));
        }

        public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition definition, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectTokenDefinitionChange(definition, status));
        }

        public void UpdateForParentObjectTransferPointChange(ExternalNodeElement transferPoint, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectTransferPointChange(transferPoint, status));
        }

        public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction function, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectExpressionFunctionChange(function, status));
        }

        public void UpdateForParentObjectInputParameterChange(InputParameter parameter, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectInputParameterChange(parameter, status));
        }

        public void UpdateForParentElementFunctionHasDuplicateName(string parentName)
        {
            ForEachListener(listener => listener.UpdateForParentElementFunctionHasDuplicateName(parentName));
        }

        public void UpdateForParentObjectLibraryDefinitionChange(ObjectDefinition definition, ChangeScope status)
        {
            ForEachListener(listener => listener.UpdateForParentObjectLibraryDefinitionChange(definition, status));
        }

        public void CollectReferencedObjects(IReferenceCollector collector)
        {
            // The view adds nothing to the collector itself; only its listening attachments report
            // references.
            ForEachListener(listener => listener.CollectReferencedObjects(collector));
        }

        #endregion
    }
}
