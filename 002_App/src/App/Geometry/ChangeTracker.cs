namespace App.Geometry
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using App.Tools;
    using Behaviors;
    using Constraints;
    using Experimentation;
    using PropertyGrid;
    using Xml;

    /// <summary>
    /// A drawing: the items placed in a symbol, a repeated path part or a model's view. It owns
    /// the items, their layers and the selection, collects the changes made to them and tells its
    /// listeners, and writes and reads the items as XML.
    /// </summary>
    internal partial class ChangeTracker : IDisposable
    {
        #region Nested types

        public enum ChangeKind
        {
            Modified = 0,
            Appearance = 1,
            Graphics = 2,
            Redraw = 3,
            Material = 4,
            ExternalVisibility = 5,
            OnRepeat = 6,
        }

        public enum DeleteKind
        {
            /// <summary>
            /// The item was deleted on its own.
            /// </summary>
            Removed = 0,
            /// <summary>
            /// The item went with the rest of the drawing's content.
            /// </summary>
            Cleared = 1,
            /// <summary>
            /// The object the item shows left the model; the item is kept in case it comes back.
            /// </summary>
            Deactivate = 2,
            /// <summary>
            /// The item went with the item it is attached to.
            /// </summary>
            Detach = 3,
        }

        /// <summary>
        /// What a symbol is built for: the standard symbol takes only the items marked for the
        /// external view; the external symbol takes every item the drawing includes.
        /// </summary>
        public enum SymbolKind
        {
            Standard = 0,
            External = 1,
        }

        public sealed class ChangedItem
        {
            public ChangedItem(IDisplayContainer item, ChangeKind kind)
            {
                Object = item;
                Kind = kind;
            }

            public IDisplayContainer Object { get; }

            public ChangeKind Kind { get; }
        }

        /// <summary>
        /// The items that changed since the listeners were last told; null when the drawing
        /// changed as a whole.
        /// </summary>
        public class ModelEntityChangedArgs : EventArgs
        {
            public ModelEntityChangedArgs(IEnumerable<ChangedItem> changedItems)
            {
                ChangedItems = changedItems;
            }

            public IEnumerable<ChangedItem> ChangedItems { get; }
        }

        #endregion

        #region Fields

        public const string LayersElementName = "Layers";
        private const string LayerElementName = "Layer";

        private readonly ChangeTracker parent;
        private readonly ServiceContainer services;
        private readonly List<IDisplayContainer> items = new List<IDisplayContainer>();
        private readonly List<IDisplayContainer> selection = new List<IDisplayContainer>();
        private readonly Dictionary<IDisplayContainer, string> layers = new Dictionary<IDisplayContainer, string>();
        private readonly Dictionary<IDisplayContainer, int> lockedItems = new Dictionary<IDisplayContainer, int>();
        private readonly List<ChangedItem> pendingChanges = new List<ChangedItem>();
        private EventHandler<ModelEntityChangedArgs> modelEntityChanged;
        private EventHandler<IDisplayContainer> deleted;
        private ContextStack animationContext;
        private DateTime animationCurrentTime;
        private double animationStepSeconds;
        private bool disposed;
        private int revision;
        private bool showFlowDiagnostics;

        #endregion

        public ChangeTracker(ChangeTracker parent, ServiceContainer services)
        {
            this.parent = parent;
            this.services = services;
        }

        #region Properties

        public ServiceContainer GetServices()
        {
            return services;
        }

        public ChangeTracker GetParent()
        {
            return parent;
        }

        /// <summary>
        /// The renderer's node of the view showing this drawing, set by the view's host; null
        /// while the drawing is not shown. Tools make their previews from it.
        /// </summary>
        public IDisplayNode Display { get; set; }

        /// <summary>
        /// Counts the changes of the drawing (items added or removed, changes other than
        /// redraws), so displays can tell whether what they built from it is still current.
        /// </summary>
        public int GetRevision()
        {
            return revision;
        }

        /// <summary>
        /// Whether flow nodes show their flow diagnostics (the rates of their regulators) in
        /// their labels while a run is shown; a nested drawing follows its parent.
        /// </summary>
        public bool ShowFlowDiagnostics()
        {
            return showFlowDiagnostics || (parent?.ShowFlowDiagnostics() ?? false);
        }

        /// <summary>
        /// Switches the flow diagnostics on or off; the items are drawn again so their labels
        /// follow.
        /// </summary>
        public void SetShowFlowDiagnostics(bool value)
        {
            if (showFlowDiagnostics == value)
            {
                return;
            }
            showFlowDiagnostics = value;
            List<IDisplayContainer> current = items.ToList();
            for (int i = 0; i < current.Count; i++)
            {
                NotifyChanged(current[i], ChangeKind.Redraw, i == current.Count - 1);
            }
        }

        /// <summary>
        /// The items in drawing order.
        /// </summary>
        public List<IDisplayContainer> Items()
        {
            return items;
        }

        internal virtual IEnumerable<IDisplayContainer> ExistingObjects => items;

        /// <summary>
        /// How the display of an item is aligned when it is created.
        /// </summary>
        internal virtual VisualAlignment CreateReasonFor(IDisplayContainer item)
        {
            return default(VisualAlignment);
        }

        /// <summary>
        /// True when the drawing belongs to the definition, directly or through the drawing it is
        /// part of.
        /// </summary>
        public virtual bool IsAssociatedWith(Bindings.ObjectDefinition definition)
        {
            return parent != null && parent.IsAssociatedWith(definition);
        }

        #endregion

        #region Items

        public T Add<T>(T item) where T : IDisplayContainer
        {
            return AddItem(item, false);
        }

        /// <summary>
        /// Adds the item at the end of the drawing; select makes it the whole selection.
        /// </summary>
        public T AddItem<T>(T item, bool select) where T : IDisplayContainer
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (!items.Contains(item))
            {
                items.Add(item);
                revision++;
                OnObjectAdded(item);
            }
            if (select)
            {
                selection.Clear();
                selection.Add(item);
            }
            return item;
        }

        /// <summary>
        /// Takes the item out of the drawing and tells the deletion listeners; false when the item
        /// was not in it.
        /// </summary>
        public bool NotifyDeleted(IDisplayContainer item, DeleteKind kind)
        {
            if (item == null || !items.Contains(item))
            {
                return false;
            }
            OnObjectRemoving(item, kind);
            items.Remove(item);
            revision++;
            selection.Remove(item);
            layers.Remove(item);
            pendingChanges.RemoveAll(change => change.Object == item);
            RemoveDisplay(item);
            OnObjectRemoved(item, kind);
            deleted?.Invoke(this, item);
            RaiseModelEntityChanged(null);
            return true;
        }

        protected virtual void OnObjectAdded(IDisplayContainer item)
        {
            NotifyChanged(item, ChangeKind.Modified, true);
        }

        /// <summary>
        /// Runs before the item leaves the drawing, while its layer and selection are still known.
        /// </summary>
        protected virtual void OnObjectRemoving(IDisplayContainer item, DeleteKind kind)
        {
            InvalidateSymbol();
        }

        /// <summary>
        /// Removes every item, last first.
        /// </summary>
        protected virtual void ClearExistingObjects()
        {
            for (int index = items.Count - 1; index >= 0; index--)
            {
                NotifyDeleted(items[index], DeleteKind.Cleared);
            }
        }

        public void Clear()
        {
            ClearExistingObjects();
        }

        /// <summary>
        /// Items are ordered by this value when listed; by default their drawing order.
        /// </summary>
        protected virtual int SortValueFor(object item)
        {
            IDisplayContainer container = item as IDisplayContainer;
            return container != null ? items.IndexOf(container) : int.MaxValue;
        }

        public IEnumerable<IDisplayContainer> SortedItems()
        {
            return items.OrderBy(item => SortValueFor(item)).ToList();
        }

        #endregion

        #region Selection

        public IList<IDisplayContainer> SelectedItems => selection;

        public void Select(IEnumerable<IDisplayContainer> newSelection)
        {
            selection.Clear();
            selection.AddRange(newSelection.Where(items.Contains));
        }

        /// <summary>
        /// What the property grid shows when nothing in the drawing is selected.
        /// </summary>
        protected virtual PropertyGrid2.IGridObject DefaultSelectedObject => null;

        /// <summary>
        /// The single selected item when it can be shown in the property grid, else the default.
        /// </summary>
        public PropertyGrid2.IGridObject GetSelectedGridObject()
        {
            if (selection.Count == 1 && selection[0] is PropertyGrid2.IGridObject gridObject)
            {
                return gridObject;
            }
            return DefaultSelectedObject;
        }

        public virtual bool SelectedObjectsCanBeMoved => selection.Count > 0;

        public virtual bool SelectedObjectsCanBeResized => selection.Count > 0;

        public virtual bool SelectedObjectsCanBeDeleted => selection.Count > 0;

        public virtual bool CanCopy(IDeletable item)
        {
            return item is IDisplayContainer container && items.Contains(container);
        }

        public virtual bool CanCut(IDeletable item)
        {
            return CanCopy(item) && SelectedObjectsCanBeDeleted;
        }

        /// <summary>
        /// An item goes with a copied selection when it is one of the selected items.
        /// </summary>
        public virtual bool ShouldCopyWithSelectionSet(IDeletable item, Decorations.ItemSet selectionSet)
        {
            return selectionSet.Items().Any(candidate => ReferenceEquals(candidate, item));
        }

        #endregion

        #region Layers

        /// <summary>
        /// An empty or null layer name puts the item back on the default layer.
        /// </summary>
        public void SetLayer(IDisplayContainer item, string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                layers.Remove(item);
            }
            else
            {
                layers[item] = layerName;
            }
            NotifyChanged(item, ChangeKind.ExternalVisibility, true);
        }

        /// <summary>
        /// Null for an item on the default layer.
        /// </summary>
        public string GetLayerName(IDisplayContainer item)
        {
            string layerName;
            return item != null && layers.TryGetValue(item, out layerName) ? layerName : null;
        }

        public IEnumerable<string> LayerNames()
        {
            return layers.Values.Distinct(StringComparer.Ordinal).ToList();
        }

        #endregion

        #region Locks

        /// <summary>
        /// Locks the item against edits in this drawing (e.g. while a run keeps it shown); locks
        /// nest, so the item stays locked until each lock is undone with UnlockItem.
        /// </summary>
        public void LockItem(IDisplayContainer item)
        {
            if (item == null)
            {
                return;
            }
            int count;
            lockedItems.TryGetValue(item, out count);
            lockedItems[item] = count + 1;
        }

        public void UnlockItem(IDisplayContainer item)
        {
            int count;
            if (item == null || !lockedItems.TryGetValue(item, out count))
            {
                return;
            }
            if (count <= 1)
            {
                lockedItems.Remove(item);
            }
            else
            {
                lockedItems[item] = count - 1;
            }
        }

        /// <summary>
        /// True while the item holds a lock of this drawing.
        /// </summary>
        public bool IsLocked(IDisplayContainer item)
        {
            return item != null && lockedItems.ContainsKey(item);
        }

        #endregion

        #region Changes

        public void AddModelEntityChangedHandler(EventHandler<ModelEntityChangedArgs> handler)
        {
            modelEntityChanged += handler;
        }

        public void RemoveModelEntityChangedHandler(EventHandler<ModelEntityChangedArgs> handler)
        {
            modelEntityChanged -= handler;
        }

        public void AddDeletedHandler(EventHandler<IDisplayContainer> handler)
        {
            deleted += handler;
        }

        public void RemoveDeletedHandler(EventHandler<IDisplayContainer> handler)
        {
            deleted -= handler;
        }

        /// <summary>
        /// Records a change of the item; raiseNow tells the listeners at once of every change
        /// recorded so far, otherwise they hear of it with the next raised change.
        /// </summary>
        public void NotifyChanged(object item, ChangeKind kind, bool raiseNow)
        {
            IDisplayContainer container = item as IDisplayContainer;
            if (container != null)
            {
                pendingChanges.Add(new ChangedItem(container, kind));
            }
            if (kind != ChangeKind.Redraw)
            {
                revision++;
                InvalidateSymbol();
            }
            if (raiseNow && !AreUpdatesSuspended())
            {
                RaiseModelEntityChanged(container == null ? null : pendingChanges.ToList());
            }
        }

        private void RaiseModelEntityChanged(List<ChangedItem> changes)
        {
            pendingChanges.Clear();
            modelEntityChanged?.Invoke(this, new ModelEntityChangedArgs(changes));
            // A drawing that is part of another changes it too.
            parent?.RaiseModelEntityChanged(null);
        }

        /// <summary>
        /// Calls the action for every item that follows changes of the parent object, then for the
        /// listeners derived drawings add.
        /// </summary>
        public void ForEachChildObjectChangeListener(Action<IParentChangeListener> action)
        {
            foreach (IParentChangeListener listener in items.OfType<IParentChangeListener>().ToList())
            {
                action(listener);
            }
            AdditionalForEachChildObjectChangeListener(action);
        }

        /// <summary>
        /// Derived drawings pass on the listeners they keep outside their items.
        /// </summary>
        protected virtual void AdditionalForEachChildObjectChangeListener(Action<IParentChangeListener> action)
        {
        }

        #endregion

        #region Animation

        /// <summary>
        /// The time shown by the animation of the drawing and the length of its steps.
        /// </summary>
        public void SetAnimationTime(DateTime currentTime, double stepSeconds)
        {
            animationCurrentTime = currentTime;
            animationStepSeconds = stepSeconds;
            foreach (IDisplayContainer item in items)
            {
                pendingChanges.Add(new ChangedItem(item, ChangeKind.Redraw));
            }
            RaiseModelEntityChanged(pendingChanges.ToList());
        }

        public DateTime AnimationCurrentTime => animationCurrentTime;

        public double AnimationStepSeconds()
        {
            return animationStepSeconds;
        }

        /// <summary>
        /// The editor environment the displays of the drawing update in.
        /// </summary>
        protected virtual ContextStack AnimationUpdateContext
        {
            get
            {
                if (animationContext == null)
                {
                    animationContext = new ContextStack(null);
                }
                return animationContext;
            }
        }

        #endregion

        #region Symbols

        protected virtual bool IncludeInSymbol(IDisplayContainer item, SymbolKind kind)
        {
            return item is IDeletable;
        }

        protected virtual void BuildAdditionalThingsIntoSymbol(ref Symbol symbol, SymbolKind kind)
        {
            parent?.BuildAdditionalThingsIntoSymbol(ref symbol, kind);
        }

        /// <summary>
        /// Copies the items included for the kind into the symbol, making a new symbol when none
        /// is given. The items are copied by writing them out and reading them back, so the
        /// symbol holds its own items.
        /// </summary>
        public void BuildSymbol(ref Symbol symbol, SymbolKind kind)
        {
            if (symbol == null)
            {
                symbol = new Symbol(services);
            }
            List<IDeletable> included = items.Where(item => IncludeInSymbol(item, kind)).OfType<IDeletable>().ToList();
            if (included.Count > 0)
            {
                SymbolExportWriter exportWriter = new SymbolExportWriter();
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                using (XmlWriter xmlWriter = XmlWriter.Create(builder, XmlSettings.WriterSettings))
                {
                    xmlWriter.WriteStartElement("Fragment");
                    foreach (IDeletable item in included)
                    {
                        item.WriteToXml(xmlWriter, exportWriter);
                    }
                    exportWriter.WriteXml(xmlWriter);
                    xmlWriter.WriteEndElement();
                }
                ReadFragmentText(symbol.GetModel(), builder.ToString());
            }
            BuildAdditionalThingsIntoSymbol(ref symbol, kind);
        }

        private static void ReadFragmentText(ChangeTracker target, string fragment)
        {
            XmlReadContext readingContext = new XmlReadContext(target.GetServices());
            using (XmlReader xmlReader = XmlReader.Create(new StringReader(fragment), XmlSettings.ReaderSettings))
            {
                xmlReader.MoveToContent();
                readingContext.Prepare(xmlReader);
            }
            using (XmlReader xmlReader = XmlReader.Create(new StringReader(fragment), XmlSettings.ReaderSettings))
            {
                xmlReader.MoveToContent();
                XmlFormatter.ReadSimpleElement(xmlReader, "Fragment", null, reader => target.ReadFragment(reader, readingContext) || readingContext.TryReadItem(reader));
            }
        }

        /// <summary>
        /// The drawing changed, so any symbol built from it is out of date; the drawing it is part
        /// of is told as well.
        /// </summary>
        protected virtual void InvalidateSymbol()
        {
            parent?.InvalidateSymbol();
        }

        #endregion

        #region Xml

        /// <summary>
        /// Writes the drawing as an element of the given name: its items, then what else it
        /// holds.
        /// </summary>
        public void WriteXml(XmlWriter writer, SymbolExportWriter context, string elementName)
        {
            writer.WriteStartElement(elementName);
            WriteFragment(writer, context);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the content of the drawing into the element the writer is in.
        /// </summary>
        public void WriteFragment(XmlWriter writer, SymbolExportWriter context)
        {
            foreach (IDeletable item in items.OfType<IDeletable>())
            {
                item.WriteToXml(writer, context);
            }
            if (HasAdditionalContentToWriteToXml)
            {
                WriteBodyToXml(writer, context);
            }
        }

        /// <summary>
        /// Reads an element of the given name written by WriteXml; false when the reader is on
        /// another element.
        /// </summary>
        public bool ReadXml(XmlReader reader, XmlReadContext context, string elementName)
        {
            return XmlFormatter.ReadSimpleElement(reader, elementName, attributes => ReadAttributesFromXml(attributes, context), body => ReadFragment(body, context));
        }

        /// <summary>
        /// Reads one element of the drawing's content: an item, or what derived drawings hold.
        /// </summary>
        public bool ReadFragment(XmlReader reader, XmlReadContext context)
        {
            if (reader.NodeType != XmlNodeType.Element)
            {
                return false;
            }
            IDeletable item = CreateReaderFromName(reader.Name, reader, context);
            if (item != null)
            {
                item.ReadFromXml(reader, context);
                if (item is IDisplayContainer container)
                {
                    AddItem(container, false);
                }
                return true;
            }
            return ReadBodyFromXml(reader, context);
        }

        /// <summary>
        /// Creates the item an element names, ready to read it; null for elements that are not
        /// items of this drawing.
        /// </summary>
        protected virtual IDeletable CreateReaderFromName(string nodeName, XmlReader reader, XmlReadContext context)
        {
            return parent?.CreateReaderFromName(nodeName, reader, context);
        }

        protected virtual bool HasAdditionalContentToWriteToXml => layers.Count > 0;

        /// <summary>
        /// The layers of the items, by item position.
        /// </summary>
        protected virtual void WriteBodyToXml(XmlWriter writer, SymbolExportWriter context)
        {
            if (layers.Count == 0)
            {
                return;
            }
            writer.WriteStartElement(LayersElementName);
            foreach (KeyValuePair<IDisplayContainer, string> layer in layers)
            {
                writer.WriteStartElement(LayerElementName);
                XmlFormatter.WriteIntAttribute(writer, "Item", items.IndexOf(layer.Key));
                XmlFormatter.WriteAttribute(writer, "Name", layer.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// The drawing writes no attributes of its own; derived drawings read theirs.
        /// </summary>
        protected virtual void ReadAttributesFromXml(XmlReader reader, XmlReadContext context)
        {
        }

        protected virtual bool ReadBodyFromXml(XmlReader reader, XmlReadContext context)
        {
            return XmlFormatter.ReadSimpleElement(reader, LayersElementName, null, layerReader => XmlFormatter.ReadSimpleElement(layerReader, LayerElementName, attributes =>
            {
                int index;
                string name = attributes.GetAttribute("Name");
                if (int.TryParse(attributes.GetAttribute("Item"), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out index) && index >= 0 && index < items.Count && !string.IsNullOrEmpty(name))
                {
                    layers[items[index]] = name;
                }
            }, null));
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            if (disposing)
            {
                foreach (IDisposable item in items.OfType<IDisposable>().ToList())
                {
                    item.Dispose();
                }
                items.Clear();
                selection.Clear();
                layers.Clear();
                pendingChanges.Clear();
            }
        }

        #endregion
    }
}
