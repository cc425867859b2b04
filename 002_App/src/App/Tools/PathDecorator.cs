/*
 * Models a path decoration built from two lists: extrusion profiles, and repeated parts that each
 * hold their own chart content and a spacing. Any change to either list clears the cached
 * thumbnails, resets the identity Guid and raises Changed. Thumbnails are rendered by
 * RepeatDisplay along a short straight path, cached per pixel size, and downscaled from the widest
 * cached image when possible. The decorator writes itself to XML either in full or as an Id
 * reference, and can be saved into or loaded from a container stream. Reading passes small nested
 * state objects whose methods act as XmlFormatter callbacks. Loading reads the main stream twice:
 * once to prepare the context, then again to read the content.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using DorvetecTypes;
using App.Geometry;
using Behaviors;
using Bindings;
using Buffers;
using Constraints;
using Decorations;
using Experimentation;
using Localization;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Xml;

namespace App.Tools
{
    /// <summary>
    /// The same instance serves as list descriptor, property-grid object and change source. Dispose
    /// releases only the display sessions held by the repeat parts.
    /// </summary>
    internal sealed class PathDecorator : IDescribedItem, INotifyPropertyChanged, IGridObject, Dorvetec.IItemDescriptor, IDisposable
    {
        public const string ElementName = "PathDecorator";
        public const string ReferenceElementName = "PathDecoratorRef";
        private const string StoreElementName = "PathDecoratorStore";
        /// <summary>
        /// Thumbnails are rendered along a straight path of this length centred on the origin, so
        /// it runs from X = -3.75 to X = 3.75.
        /// </summary>
        private const float ThumbnailPathLength = 7.5f;

        private readonly RepeatPartList repeatParts;
        private string name;
        private string description;
        /// <summary>
        /// Created lazily and keyed by exact pixel size. It is cleared on every list change, and
        /// after a read it holds at most the one stored thumbnail.
        /// </summary>
        private Dictionary<Size, Image> thumbnails;
        private NotifyingList<Extrusion> extrusions = new NotifyingList<Extrusion>();
        /// <summary>
        /// Guid.Empty means "not assigned yet". Content changes reset it to Empty so that the next
        /// UniqueID read generates a new Guid; for example, adding an extrusion gives the decorator
        /// a fresh identity.
        /// </summary>
        private Guid uniqueId = Guid.Empty;

        public event Action<IDescribedItem> Changed;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The service container goes to the repeat-part list, so parts created through AddNew
        /// share it. The constructor also assigns a fresh Guid and hooks both lists.
        /// </summary>
        public PathDecorator(ServiceContainer owner)
        {
            name = "Decorator";
            repeatParts = new RepeatPartList(owner);
            uniqueId = Guid.NewGuid();
            // Subscribe must run after repeatParts exists because it attaches to both lists.
            Subscribe();
        }

        /// <summary>
        /// Pairs with Unsubscribe through Attach and Detach. Each extra Subscribe adds the handler
        /// again, and one list change would then raise Changed once per subscription.
        /// </summary>
        private void Subscribe()
        {
            extrusions.ListChanged += OnListChanged;
            repeatParts.ListChanged += OnListChanged;
        }

        private void Unsubscribe()
        {
            extrusions.ListChanged -= OnListChanged;
            repeatParts.ListChanged -= OnListChanged;
        }

        /// <summary>
        /// Runs for every add, remove or item change in either list. Because BindingList forwards
        /// PropertyChanged from INotifyPropertyChanged items as ItemChanged, a spacing or content
        /// change inside a RepeatPart also arrives here.
        /// </summary>
        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            if (thumbnails != null)
            {
                thumbnails.Clear();
            }
            uniqueId = Guid.Empty;
            RaiseChanged();
        }

        public NotifyingList<Extrusion> GetExtrusions()
        {
            return extrusions;
        }

        /// <summary>
        /// Starts from zero, so the result is never negative: an empty decorator, or one whose
        /// points all lie below zero, returns 0. It combines the Y of every extrusion surface point
        /// with the maximum y of each repeat-part item's bounding box.
        /// </summary>
        public double GetMaxY()
        {
            double max = 0d;
            foreach (Extrusion extrusion in extrusions)
            {
                foreach (Extrusion.Surface surface in extrusion.GetSurfaces())
                {
                    foreach (PointF point in surface)
                    {
                        max = Math.Max(max, (double)point.Y);
                    }
                }
            }
            foreach (RepeatPart repeatPart in repeatParts)
            {
                foreach (IDisplayContainer container in repeatPart.GetContent().Items())
                {
                    max = Math.Max(max, container.BoundingBox.Maximum.y);
                }
            }
            return max;
        }

        /// <summary>
        /// Finds the largest absolute lateral offset and doubles it, treating the decoration as
        /// symmetric about the path. Extrusions contribute point X and repeat-part items contribute
        /// bounding-box Z. Example: points at X = -2 and 1.5 and a box spanning z = -0.5..3 give
        /// halfWidth 3 and a width of 6.
        /// </summary>
        public double GetBoundingWidth()
        {
            double halfWidth = 0d;
            foreach (Extrusion extrusion in extrusions)
            {
                foreach (Extrusion.Surface surface in extrusion.GetSurfaces())
                {
                    foreach (PointF point in surface)
                    {
                        halfWidth = Math.Max(halfWidth, (double)Math.Abs(point.X));
                    }
                }
            }
            foreach (RepeatPart repeatPart in repeatParts)
            {
                foreach (IDisplayContainer container in repeatPart.GetContent().Items())
                {
                    halfWidth = Math.Max(halfWidth, Math.Abs(container.BoundingBox.Maximum.z));
                    halfWidth = Math.Max(halfWidth, Math.Abs(container.BoundingBox.Minimum.z));
                }
            }
            return halfWidth * 2d;
        }

        /// <summary>
        /// A null action does nothing. Only repeat-part items that are reference providers are
        /// visited, and extrusions are not. A symbol referenced by several items is passed to the
        /// action once per item.
        /// </summary>
        public void ForEachSymbol(Action<Symbol> action)
        {
            if (action != null)
            {
                foreach (RepeatPart repeatPart in repeatParts)
                {
                    foreach (IDisplayContainer container in repeatPart.GetContent().Items())
                    {
                        // Items that do not implement the interface yield null and are skipped.
                        Behaviors.IReferenceProvider referencing = (object)container as Behaviors.IReferenceProvider;
                        if (referencing != null)
                        {
                            referencing.ForEachReferencedSymbol(action);
                        }
                    }
                }
            }
        }

        public RepeatPartList GetRepeatParts()
        {
            return repeatParts;
        }

        /// <summary>
        /// The setter raises PropertyChanged and Changed even when the value is unchanged. It does
        /// not clear thumbnails or reset the Guid.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                OnPropertyChanged("Name");
                RaiseChanged();
            }
        }

        /// <summary>
        /// Unlike Name, this setter raises only PropertyChanged, never Changed.
        /// </summary>
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Three paths: an exact-size hit from the cache; a downscale of the widest cached image
        /// when that image is wider than requested; otherwise a fresh render through the library.
        /// Example: with 128x128 cached, a 64x64 request is scaled and cached, while a 256x256
        /// request renders. With a null library and no wider image, it returns null and caches
        /// nothing.
        /// </summary>
        public Image GetOrCreateThumbnail(IDisplayLibrary library, int width, int height)
        {
            if (thumbnails == null)
            {
                thumbnails = new Dictionary<Size, Image>();
            }
            Size size = new Size(width, height);
            Image thumbnail = null;
            if (!thumbnails.TryGetValue(size, out thumbnail))
            {
                Image largest = GetLargestThumbnail();
                // Only widths are compared, so the requested height may exceed the source height
                // and the image is still scaled.
                if (largest != null && largest.Width > width)
                {
                    thumbnail = largest.GetThumbnailImage(width, height, null, IntPtr.Zero);
                    thumbnails[size] = thumbnail;
                }
                else if (library != null)
                {
                    // The display is disposed once rendering ends, whether the render succeeded or
                    // not.
                    using (RepeatDisplay display = new RepeatDisplay(this, false))
                    {
                        display.Vertices = new Vector3[] { new Vector3(-ThumbnailPathLength / 2, 0d, 0d), new Vector3(ThumbnailPathLength / 2, 0d, 0d) };
                        try
                        {
                            // A render exception is traced and swallowed, leaving thumbnail null.
                            // Nothing is cached, so the next call tries again.
                            thumbnail = display.RenderImage(library, width, height);
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError("Exception creating thumbnail for path decorator. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
                        }
                        if (thumbnail != null)
                        {
                            thumbnails[size] = thumbnail;
                        }
                    }
                }
            }
            return thumbnail;
        }

        /// <summary>
        /// Picks the entry with the greatest width and ignores height; on equal widths the first
        /// one enumerated wins. It returns null when the cache is missing or empty.
        /// </summary>
        private Image GetLargestThumbnail()
        {
            Image largest = null;
            if (thumbnails != null)
            {
                int largestWidth = -1;
                foreach (KeyValuePair<Size, Image> entry in thumbnails)
                {
                    if (entry.Key.Width > largestWidth)
                    {
                        largest = entry.Value;
                        largestWidth = entry.Key.Width;
                    }
                }
            }
            return largest;
        }

        private void RaiseChanged()
        {
            if (Changed != null)
            {
                Changed(this);
            }
        }

        public IGridObject PropertyGridObject
        {
            get
            {
                return this;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Lazily replaces Guid.Empty, so a decorator whose content was just changed receives its
        /// new Guid on first read.
        /// </summary>
        private void EnsureUniqueId()
        {
            if (uniqueId == Guid.Empty)
            {
                uniqueId = Guid.NewGuid();
            }
        }

        public Guid UniqueID
        {
            get
            {
                EnsureUniqueId();
                return uniqueId;
            }
        }

        public string GetGridObjectClassName()
        {
            return ResourceStrings.PathDecoratorClassName();
        }

        public string GetGridObjectDescription()
        {
            return ResourceStrings.PathDecoratorDescription();
        }

        public string GetGridObjectInstanceName()
        {
            return Name;
        }

        /// <summary>
        /// Exposes only Name in the General category. Edits go through the Name setter, so they
        /// raise both change events.
        /// </summary>
        public TreeItemList GetGridPropertyItemList(TreeItemList items, ObjectDefinition definition)
        {
            TreeItem mainCategory = items.FindOrAdd(ResourceStrings.CategoryName_General);
            items.Add(new TreeItem(ResourceStrings.InstanceNamePropertyName(), mainCategory, (object)Name, (object)Name, Dorvetec.PropertyGridFeel.none, ResourceStrings.InstanceNamePropertyDescription(), new DelegatedProperty<string>(() => Name, value => Name = value, null, null, null, null, null, null, null)));
            return items;
        }

        /// <summary>
        /// Builds one capture holding the target and a fresh match state per provider item.
        /// CheckSymbol asks each referenced symbol whether it references the target, so matches
        /// through nested symbols count too. The search returns at the first item that produced a
        /// match, but the enumeration inside that item runs to its end. Extrusions are not checked.
        /// </summary>
        public bool ReferencesSymbol(Symbol symbol)
        {
            SymbolCapture capture = new SymbolCapture();
            capture.symbol = symbol;
            foreach (RepeatPart repeatPart in repeatParts)
            {
                foreach (IDisplayContainer container in repeatPart.GetContent().Items())
                {
                    Behaviors.IReferenceProvider referencing = (object)container as Behaviors.IReferenceProvider;
                    if (referencing != null)
                    {
                        SymbolMatchState state = new SymbolMatchState();
                        state.symbolCapture = capture;
                        state.found = false;
                        referencing.ForEachReferencedSymbol(new Action<Symbol>(state.CheckSymbol));
                        if (state.found)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true for the decorator itself, so the answer covers self-reference. For each
        /// decorator an item references, CheckDecorator calls ReferencesPathDecorator on it, which
        /// makes the search transitive. Example: A references B and B references C, so
        /// A.ReferencesPathDecorator(C) asks B, B finds C == C, and the result is true.
        /// </summary>
        public bool ReferencesPathDecorator(PathDecorator decorator)
        {
            TargetCapture capture = new TargetCapture();
            capture.target = decorator;
            if ((object)capture.target == (object)this)
            {
                return true;
            }
            foreach (RepeatPart repeatPart in repeatParts)
            {
                foreach (IDisplayContainer container in repeatPart.GetContent().Items())
                {
                    Behaviors.IReferenceProvider referencing = (object)container as Behaviors.IReferenceProvider;
                    if (referencing != null)
                    {
                        TargetMatchState state = new TargetMatchState();
                        state.targetCapture = capture;
                        state.found = false;
                        referencing.ForEachReferencedPathDecorator(new Action<PathDecorator>(state.CheckDecorator));
                        if (state.found)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public object Item
        {
            get
            {
                return this;
            }
        }

        public string Group
        {
            get
            {
                return null;
            }
        }

        public int GroupImportance
        {
            get
            {
                return 0;
            }
        }

        public string DisplayName
        {
            get
            {
                return Name;
            }
        }

        public string ObjectType
        {
            get
            {
                return null;
            }
        }

        public string Category
        {
            get
            {
                return null;
            }
        }

        public int IconIndex
        {
            get
            {
                return -1;
            }
        }

        public int StateIconIndex
        {
            get
            {
                return -1;
            }
        }

        public string Summary
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Returns whichever entry the dictionary enumerates first, which is not necessarily the
        /// widest thumbnail.
        /// </summary>
        public Image Icon
        {
            get
            {
                if (thumbnails != null && thumbnails.Count > 0)
                {
                    return thumbnails.First().Value;
                }
                return null;
            }
        }

        public void Rename(string newName)
        {
            Name = newName;
        }

        /// <summary>
        /// Any name is accepted and reason is left untouched.
        /// </summary>
        public bool CanRenameTo(string newName, ref string reason)
        {
            return true;
        }

        /// <summary>
        /// Writes Name, then Description only when it is non-empty, then Id. RepeatParts and
        /// Extrusions wrapper elements are written only when their lists are non-empty. A Thumbnail
        /// element is written only when the cache holds images, and it stores the widest one as a
        /// .png named after the decorator. The context must actually be an ItemsDocumentWriter,
        /// otherwise the cast throws.
        /// </summary>
        public void WriteXml(XmlWriter writer, SymbolExportWriter context)
        {
            writer.WriteStartElement(ElementName);
            XmlFormatter.WriteAttribute(writer, "Name", Name);
            if (!string.IsNullOrEmpty(Description))
            {
                XmlFormatter.WriteAttribute(writer, "Description", Description);
            }
            // Reading UniqueID assigns a Guid if it is Empty, so the written Id always matches
            // what WriteReference emits for this instance.
            XmlFormatter.WriteAttribute(writer, "Id", UniqueID.ToString());
            if (GetRepeatParts() != null && GetRepeatParts().Count > 0)
            {
                writer.WriteStartElement("RepeatParts");
                foreach (RepeatPart repeatPart in GetRepeatParts())
                {
                    repeatPart.WriteXml(writer, context);
                }
                writer.WriteEndElement();
            }
            if (GetExtrusions() != null && GetExtrusions().Count > 0)
            {
                writer.WriteStartElement("Extrusions");
                foreach (Extrusion extrusion in GetExtrusions())
                {
                    extrusion.WriteXml(writer, context);
                }
                writer.WriteEndElement();
            }
            if (thumbnails != null && thumbnails.Count > 0)
            {
                writer.WriteStartElement("Thumbnail");
                Image thumbnail = GetLargestThumbnail();
                XmlFormatter.WriteImageReferenceWithExtension(writer, (ItemsDocumentWriter)context, (string)null, thumbnail, string.Format("Thumbnails\\{0}", Name), ".png");
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public void Detach()
        {
            Unsubscribe();
        }

        public void Attach()
        {
            Subscribe();
        }

        /// <summary>
        /// True only when both lists are non-empty; a decorator with just one kind of content
        /// counts as unpopulated.
        /// </summary>
        private bool IsPopulated()
        {
            return GetRepeatParts().Count > 0 && GetExtrusions().Count > 0;
        }

        /// <summary>
        /// A populated decorator skips the whole element and keeps its current content, yet still
        /// reports success. Otherwise attributes and children are read, and the stored Id and
        /// thumbnail are applied afterwards.
        /// </summary>
        private bool ReadXml(XmlReader reader, XmlReadContext context)
        {
            ReadState state = new ReadState();
            state.reader = reader;
            state.owner = this;
            state.context = context;
            bool read = false;
            if (IsPopulated())
            {
                state.reader.Skip();
                read = true;
            }
            else
            {
                ElementReadState element = new ElementReadState();
                element.state = state;
                element.thumbnail = null;
                element.id = null;
                read = XmlFormatter.ReadSimpleElement(element.state.reader, ElementName, new XmlFormatter.ReadAttributesHandler(element.ReadAttributes), new XmlFormatter.ReadBodyHandler(element.ReadChild));
                // This must follow the child read. Adding repeat parts and extrusions fires
                // OnListChanged, which resets uniqueId to Empty and clears the cache, and that
                // would lose the stored Id.
                if (!string.IsNullOrEmpty(element.id))
                {
                    uniqueId = new Guid(element.id);
                }
                // The cache is seeded with a single entry keyed by the image's own size, and
                // GetOrCreateThumbnail then scales smaller requests from it.
                if (element.thumbnail != null)
                {
                    thumbnails = new Dictionary<Size, Image>();
                    thumbnails[element.thumbnail.Size] = element.thumbnail;
                }
            }
            return read;
        }

        /// <summary>
        /// Returns null without moving the reader when it is not on a PathDecorator element. The
        /// new instance gets its service container from the read context.
        /// </summary>
        public static PathDecorator FromXml(XmlReader reader, XmlReadContext context)
        {
            if (reader.Name == ElementName)
            {
                PathDecorator decorator = new PathDecorator(((global::Xml.XmlReadContext)context).GetContext());
                decorator.ReadXml(reader, context);
                return decorator;
            }
            return null;
        }

        /// <summary>
        /// Writes only the Id, then records this decorator in the export context's PathDecorators
        /// list unless an entry with the same Id is already there. The Id was ensured just before,
        /// so HasSameId compares against the value that was written.
        /// </summary>
        public void WriteReference(XmlWriter writer, SymbolExportWriter context)
        {
            writer.WriteStartElement(ReferenceElementName);
            XmlFormatter.WriteAttribute(writer, "Id", UniqueID.ToString());
            writer.WriteEndElement();
            if (context.PathDecorators.Find(new Predicate<PathDecorator>(this.HasSameId)) == null)
            {
                context.PathDecorators.Add(this);
            }
        }

        /// <summary>
        /// Resolves the Id through the read context. onRead runs only when a decorator was found,
        /// and the return value only says whether the element was read. A missing or malformed Id
        /// makes the Guid constructor throw.
        /// </summary>
        public static bool ReadReference(XmlReader reader, XmlReadContext context, Action<PathDecorator> onRead)
        {
            IdReadState state = new IdReadState();
            state.context = context;
            state.result = null;
            bool read = XmlFormatter.ReadSimpleElement(reader, ReferenceElementName, new XmlFormatter.ReadAttributesHandler(state.ReadId), (XmlFormatter.ReadBodyHandler)null);
            if (state.result != null)
            {
                onRead(state.result);
            }
            return read;
        }

        /// <summary>
        /// Writes an unsigned container whose main stream holds one XML document: the store root,
        /// the file version, this decorator, then the export writer's own content. The nested
        /// usings dispose in reverse order, so the XML writer flushes before the underlying streams
        /// close.
        /// </summary>
        public void SaveTo(Stream stream, global::Steps2.IContainerFactory factory)
        {
            using (global::Steps2.IContainer container = factory.OpenContainerForWrite(stream, global::Steps2.ContainerSigning.Unsigned))
            {
                using (Stream mainStream = container.OpenMainStream())
                {
                    using (StreamWriter streamWriter = new StreamWriter(mainStream))
                    {
                        using (XmlWriter xmlWriter = XmlWriter.Create((TextWriter)streamWriter, XmlSettings.WriterSettings))
                        {
                            SymbolExportWriter exportWriter = new SymbolExportWriter();
                            // Points the export writer at the container's stream store, where
                            // written images such as the thumbnail can be stored.
                            exportWriter.Archive = container.StreamStore;
                            xmlWriter.WriteStartDocument();
                            xmlWriter.WriteStartElement(StoreElementName, "http://www.projects.example/projects/v1");
                            exportWriter.WriteFileVersion(xmlWriter);
                            this.WriteXml(xmlWriter, exportWriter);
                            exportWriter.WriteXml(xmlWriter);
                            xmlWriter.WriteEndElement();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the main stream twice. The first pass lets the context prepare itself from the
        /// root element, and the second performs the actual read, so the main stream must be
        /// seekable.
        /// </summary>
        public bool LoadFrom(Stream stream, global::Steps2.IContainerFactory factory, ServiceContainer services)
        {
            ContentReadState content = new ContentReadState();
            content.owner = this;
            using (global::Steps2.IContainer container = factory.OpenContainerForRead(stream))
            {
                using (Stream mainStream = container.OpenMainStream())
                {
                    content.context = new XmlReadContext(services);
                    ((global::Xml.XmlReadContext)content.context).AttachStore(container.StreamStore);
                    StreamReader streamReader = new StreamReader(mainStream);
                    using (XmlReader xmlReader = XmlReader.Create((TextReader)streamReader, XmlSettings.ReaderSettings))
                    {
                        xmlReader.MoveToContent();
                        content.context.Prepare(xmlReader);
                    }
                    // The first pass consumed the stream and its StreamReader buffered data, so
                    // the position is rewound and a new reader is created.
                    mainStream.Position = 0L;
                    streamReader = new StreamReader(mainStream);
                    ContainerReadState containerState = new ContainerReadState();
                    containerState.state = content;
                    containerState.reader = XmlReader.Create((TextReader)streamReader, XmlSettings.ReaderSettings);
                    using (containerState.reader)
                    {
                        containerState.reader.MoveToContent();
                        // The store element's attributes go to TryReadItem on the context. Its
                        // body goes to ReadOwner, which reads this decorator's element, and the
                        // result reports whether the store element was read.
                        return XmlFormatter.ReadSimpleElement(containerState.reader, StoreElementName, new XmlFormatter.ReadAttributesHandler(containerState.state.ReadContent), new XmlFormatter.ReadBodyHandler(containerState.ReadOwner));
                    }
                }
            }
        }

        /// <summary>
        /// Releases each repeat part's display session. It neither unsubscribes from the lists nor
        /// touches extrusions.
        /// </summary>
        public void Dispose()
        {
            if (repeatParts != null)
            {
                foreach (RepeatPart repeatPart in repeatParts)
                {
                    repeatPart.Dispose();
                }
            }
        }

        private bool HasSameId(PathDecorator other)
        {
            return other.UniqueID == uniqueId;
        }

        /// <summary>
        /// Holds a chart model of display items and a clamped spacing. It lazily builds one display
        /// session for that model and discards it whenever the model changes.
        /// </summary>
        public sealed class RepeatPart : INotifyPropertyChanged, IGridObject, Dorvetec.IItemDescriptor, IDisposable
        {
            /// <summary>
            /// Also serves as the default spacing, because the constructor sets the spacing to this
            /// value.
            /// </summary>
            public const float MaxSpacing = 100.0F;
            private float spacing;
            private ChartContext model;

            /// <summary>
            /// Maps each model item to the last top-level transform attached for it in
            /// CreateDisplay.
            /// </summary>
            private Dictionary<IDisplayContainer, IVisualTransform> displays = new Dictionary<IDisplayContainer, IVisualTransform>();

            private IVisualSession displaySession;
            private List<DisplayInstance> displayInstances = new List<DisplayInstance>();
            /// <summary>
            /// Turned off during ReadXml so that loading raises no property events.
            /// </summary>
            private bool raisePropertyChangedEvents = true;

            private const string RepeatPartElementName = "RepeatPart";

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Internal listeners receive each notification before public PropertyChanged
            /// subscribers.
            /// </summary>
            private event PropertyChangedEventHandler InternalPropertyChanged;

            public RepeatPart(ServiceContainer owner)
            {
                model = new ChartContext(null, owner);
                ((ChangeTracker)model).AddModelEntityChangedHandler(new EventHandler<ChangeTracker.ModelEntityChangedArgs>(this.OnModelChanged));
                this.SetSpaceBetween(MaxSpacing);
            }

            public ChartContext GetContent()
            {
                return model;
            }

            /// <summary>
            /// Drops the session so the next CreateDisplay rebuilds it from the current model, then
            /// raises "Context". Through the owning BindingList, that also reaches the decorator's
            /// OnListChanged.
            /// </summary>
            private void OnModelChanged(object sender, ChangeTracker.ModelEntityChangedArgs e)
            {
                if (displaySession != null)
                    displaySession.Dispose();
                displaySession = null;
                this.OnPropertyChanged("Context");
            }

            public float GetSpaceBetween()
            {
                return spacing;
            }

            /// <summary>
            /// Clamps to the range 0.1..100. For example, 0 becomes 0.1, 250 becomes 100 and 12.5
            /// stays 12.5.
            /// </summary>
            public void SetSpaceBetween(float value)
            {
                this.spacing = Math.Max(0.1F, Math.Min(MaxSpacing, value));
                this.OnPropertyChanged("SpaceBetween");
            }

            public string Name
            {
                get
                {
                    return "Repeat Part";
                }
            }

            /// <summary>
            /// Reports the current item count, for example "3 Objects".
            /// </summary>
            public string Description
            {
                get
                {
                    return string.Format("{0} Objects", model.Items().Count);
                }
            }

            /// <summary>
            /// Called by RepeatPartList when the part is removed from the list.
            /// </summary>
            internal void ReleaseDisplay()
            {
                if (displaySession != null)
                {
                    displaySession.Dispose();
                    displaySession = null;
                }
            }

            public IEnumerable<DisplayInstance> GetInstances()
            {
                return displayInstances;
            }

            /// <summary>
            /// Builds a session only when a node is given and none exists; otherwise it returns the
            /// current session, which may be null. Each model item gets a display instance at zero
            /// offset with Alignment0. Each of its top-level transforms is anchored to the item and
            /// attached to the session. Every item must be IPositionable, or the cast throws.
            /// </summary>
            internal IVisualSession CreateDisplay(IDisplayNode node)
            {
                if (node != null && displaySession == null)
                {
                    displaySession = node.GetSourceInfo();
                    // Instances from an earlier session are discarded because a rebuild recreates
                    // them all.
                    displayInstances.Clear();
                    foreach (IDisplayContainer container in model.Items())
                    {
                        if (displays == null)
                        {
                            displays = new Dictionary<IDisplayContainer, IVisualTransform>();
                        }
                        DisplayInstance instance = container.CreateDisplayInstance(node, model, VisualAlignment.Alignment0, Vector3.ZERO);
                        foreach (IVisualTransform transform in instance.TopLevelDisplays)
                        {
                            transform.SetEndpoint((IPositionable)container);
                            displaySession.Attach(transform);
                            displays[container] = transform;
                        }
                        displayInstances.Add(instance);
                    }
                }
                return displaySession;
            }

            /// <summary>
            /// Returns early while reading is in progress; otherwise it notifies internal listeners
            /// first and then public ones.
            /// </summary>
            private void OnPropertyChanged(string propertyName)
            {
                if (!raisePropertyChangedEvents)
                {
                    return;
                }
                if (InternalPropertyChanged != null)
                {
                    InternalPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            internal void AddInternalPropertyChanged(PropertyChangedEventHandler handler)
            {
                InternalPropertyChanged += handler;
            }

            internal void RemoveInternalPropertyChanged(PropertyChangedEventHandler handler)
            {
                InternalPropertyChanged -= handler;
            }

            public string GetGridObjectClassName()
            {
                return ResourceStrings.PathDecoratorRepeatPartClassName();
            }

            public string GetGridObjectDescription()
            {
                return ResourceStrings.PathDecoratorRepeatPartDescription();
            }

            public string GetGridObjectInstanceName()
            {
                return null;
            }

            /// <summary>
            /// The spacing edit goes through SetSpaceBetween, so values typed in the grid are
            /// clamped and raise SpaceBetween.
            /// </summary>
            public TreeItemList GetGridPropertyItemList(TreeItemList items, ObjectDefinition definition)
            {
                TreeItem mainCategory = items.FindOrAdd(ResourceStrings.CategoryName_General);
                items.Add(new TreeItem(ResourceStrings.PathDecoratorRepeatPartSpacingDisplayName(), mainCategory, (object)GetSpaceBetween(), (object)MaxSpacing, Dorvetec.PropertyGridFeel.none, ResourceStrings.PathDecoratorRepeatPartSpacingDescription(), new DelegatedProperty<float>(() => this.GetSpaceBetween(), val => this.SetSpaceBetween(val), null, null, null, null, null, null, null)));
                return items;
            }

            public object Item
            {
                get
                {
                    return this;
                }
            }

            public string Group
            {
                get
                {
                    return Name;
                }
            }

            public int GroupImportance
            {
                get
                {
                    return 0;
                }
            }

            public string DisplayName
            {
                get
                {
                    return Name;
                }
            }

            public string ObjectType
            {
                get
                {
                    return Name;
                }
            }

            public string Category
            {
                get
                {
                    return null;
                }
            }

            public int IconIndex
            {
                get
                {
                    return 0;
                }
            }

            public Image Icon
            {
                get
                {
                    return null;
                }
            }

            public int StateIconIndex
            {
                get
                {
                    return 0;
                }
            }

            public string Summary
            {
                get
                {
                    return null;
                }
            }

            /// <summary>
            /// Repeat parts have a fixed name, so this always throws.
            /// </summary>
            public void Rename(string newName)
            {
                throw new NotSupportedException();
            }

            public bool CanRenameTo(string newName, ref string reason)
            {
                return true;
            }

            /// <summary>
            /// Writes the spacing as an attribute and then the model's items as a fragment inside
            /// the RepeatPart element.
            /// </summary>
            internal void WriteXml(XmlWriter writer, SymbolExportWriter context)
            {
                writer.WriteStartElement(RepeatPartElementName);
                XmlFormatter.WriteFloatAttribute(writer, "Spacing", GetSpaceBetween());
                GetContent().WriteFragment(writer, context);
                writer.WriteEndElement();
            }

            /// <summary>
            /// Suppresses property events for the duration of the read and turns them back on
            /// afterwards.
            /// </summary>
            private void ReadXml(XmlReader reader, XmlReadContext context)
            {
                RepeatPartReadState state = new RepeatPartReadState();
                state.repeatPart = this;
                state.readContext = context;
                raisePropertyChangedEvents = false;
                XmlFormatter.ReadSimpleElement(reader, RepeatPartElementName, new XmlFormatter.ReadAttributesHandler(state.ReadSpacing), new XmlFormatter.ReadBodyHandler(state.ReadRepeatPartContent));
                raisePropertyChangedEvents = true;
            }

            /// <summary>
            /// Adds the part to the owner's list through AddNew before reading it, so ListChanged
            /// fires and the part stays even if its content reads nothing. A different element name
            /// returns null and adds nothing.
            /// </summary>
            internal static RepeatPart ReadNew(XmlReader reader, XmlReadContext context, PathDecorator owner)
            {
                if (reader.Name == RepeatPartElementName)
                {
                    RepeatPart repeatPart = owner.GetRepeatParts().AddNew();
                    repeatPart.ReadXml(reader, context);
                    return repeatPart;
                }
                return null;
            }

            public void Dispose()
            {
                if (displaySession != null)
                {
                    displaySession.Dispose();
                    displaySession = null;
                }
            }

            /// <summary>
            /// Carries the part and read context so its methods can serve as XmlFormatter
            /// callbacks. The setter delegate is created once and reused.
            /// </summary>
            private sealed class RepeatPartReadState
            {
                public RepeatPart repeatPart;
                public XmlReadContext readContext;
                public Action<float> spacingSetter;

                public RepeatPartReadState()
                {
                }

                internal void ReadSpacing(XmlReader reader)
                {
                    XmlFormatter.ReadBoolAttribute(reader, "Spacing", spacingSetter ?? (spacingSetter = new Action<float>(this.ApplySpacing)));
                }

                internal void ApplySpacing(float value)
                {
                    repeatPart.SetSpaceBetween(value);
                }

                internal bool ReadRepeatPartContent(XmlReader reader)
                {
                    return repeatPart.GetContent().ReadFragment(reader, readContext);
                }
            }
        }

        /// <summary>
        /// The RemoveItem override releases the part's display session before the part leaves the
        /// list. AddNewCore builds parts with the stored service container and adds them, which
        /// raises ItemAdded.
        /// </summary>
        public class RepeatPartList : BindingList<PathDecorator.RepeatPart>
        {
            private readonly ServiceContainer owner;

            public RepeatPartList(ServiceContainer owner)
            {
                this.owner = owner;
            }

            protected override void RemoveItem(int index)
            {
                base[index].ReleaseDisplay();
                base.RemoveItem(index);
            }

            protected override object AddNewCore()
            {
                var repeatPartObj = new RepeatPart(owner);
                this.Add(repeatPartObj);
                return repeatPartObj;
            }
        }

        /// <summary>
        /// Holds the target symbol shared by all per-item match states in one ReferencesSymbol
        /// call.
        /// </summary>
        private sealed class SymbolCapture
        {
            public Symbol symbol;

            public SymbolCapture()
            {
            }
        }

        /// <summary>
        /// Its found flag is set by CheckSymbol during the enumeration and is read afterwards by
        /// ReferencesSymbol.
        /// </summary>
        private sealed class SymbolMatchState
        {
            public bool found;

            public PathDecorator.SymbolCapture symbolCapture;

            public SymbolMatchState()
            {
            }

            internal void CheckSymbol(Symbol candidate)
            {
                if (candidate.ReferencesSymbol(symbolCapture.symbol))
                {
                    found = true;
                }
            }
        }

        /// <summary>
        /// Holds the target decorator shared by all per-item match states in one
        /// ReferencesPathDecorator call.
        /// </summary>
        private sealed class TargetCapture
        {
            public PathDecorator target;

            public TargetCapture()
            {
            }
        }

        private sealed class TargetMatchState
        {
            public bool found;

            public PathDecorator.TargetCapture targetCapture;

            public TargetMatchState()
            {
            }

            /// <summary>
            /// Recurses into the candidate, so any decorator reachable through the candidate's
            /// references counts as a match.
            /// </summary>
            internal void CheckDecorator(PathDecorator candidate)
            {
                if (candidate.ReferencesPathDecorator(targetCapture.target))
                {
                    found = true;
                }
            }
        }

        /// <summary>
        /// Shared by the element-level read. The two body handlers are created on first use and
        /// reused for every child.
        /// </summary>
        private sealed class ReadState
        {
            public XmlReader reader;

            public PathDecorator owner;

            public XmlReadContext context;

            public XmlFormatter.ReadBodyHandler repeatPartsHandler;

            public XmlFormatter.ReadBodyHandler extrusionsHandler;

            public ReadState()
            {
            }

            /// <summary>
            /// A RepeatPart child is consumed and appended to the owner's list; anything else
            /// returns false.
            /// </summary>
            internal bool IsRepeatPart(XmlReader childReader)
            {
                return RepeatPart.ReadNew(childReader, context, owner) != null;
            }

            internal bool IsExtrusion(XmlReader childReader)
            {
                return Extrusion.ReadExtrusion(childReader, context, owner) != null;
            }
        }

        /// <summary>
        /// Collects the Id and thumbnail during the read so ReadXml can apply them only after the
        /// children are in place.
        /// </summary>
        private sealed class ElementReadState
        {
            public string id;

            public Image thumbnail;

            public ReadState state;

            public Action<Image> thumbnailSetter;

            public XmlFormatter.ReadBodyHandler thumbnailHandler;

            public ElementReadState()
            {
            }

            /// <summary>
            /// Empty or missing Name and Description attributes leave the current values unchanged.
            /// The Id is kept as a string and parsed later.
            /// </summary>
            internal void ReadAttributes(XmlReader reader)
            {
                string attribute = state.reader.GetAttribute("Name");
                if (!string.IsNullOrEmpty(attribute))
                {
                    state.owner.Name = attribute;
                }
                string attribute2 = state.reader.GetAttribute("Description");
                if (!string.IsNullOrEmpty(attribute2))
                {
                    state.owner.Description = attribute2;
                }
                id = state.reader.GetAttribute("Id");
            }

            internal bool ReadChild(XmlReader reader)
            {
                // Tries the RepeatParts, Extrusions and Thumbnail wrappers in that order and stops
                // at the first one that matches. If none matches it returns false.
                return XmlFormatter.ReadSimpleElement(reader, "RepeatParts", null, state.repeatPartsHandler ?? (state.repeatPartsHandler = new XmlFormatter.ReadBodyHandler(state.IsRepeatPart))) || XmlFormatter.ReadSimpleElement(reader, "Extrusions", null, state.extrusionsHandler ?? (state.extrusionsHandler = new XmlFormatter.ReadBodyHandler(state.IsExtrusion))) || XmlFormatter.ReadSimpleElement(reader, "Thumbnail", null, this.thumbnailHandler ?? (this.thumbnailHandler = new XmlFormatter.ReadBodyHandler(this.ReadThumbnail)));
            }

            /// <summary>
            /// The raw bytes are ignored; only the decoded image is kept, through SetThumbnail.
            /// </summary>
            internal bool ReadThumbnail(XmlReader reader)
            {
                byte[] array;
                return XmlFormatter.ReadImageBytes(reader, state.context, out array, this.thumbnailSetter ?? (this.thumbnailSetter = new Action<Image>(this.SetThumbnail)));
            }

            internal void SetThumbnail(Image image)
            {
                thumbnail = image;
            }
        }

        private sealed class IdReadState
        {
            public PathDecorator result;

            public XmlReadContext context;

            public IdReadState()
            {
            }

            /// <summary>
            /// Leaves result null when the context knows no decorator with this Id.
            /// </summary>
            internal void ReadId(XmlReader reader)
            {
                string attribute = reader.GetAttribute("Id");
                Guid id = new Guid(attribute);
                this.result = this.context.FindPathDecorator(id);
            }
        }

        private sealed class ContentReadState
        {
            public PathDecorator owner;

            public XmlReadContext context;

            public ContentReadState()
            {
            }

            /// <summary>
            /// Receives the store root element and lets the context read whatever item it
            /// recognises there.
            /// </summary>
            internal void ReadContent(XmlReader reader)
            {
                this.context.TryReadItem(reader);
            }
        }

        private sealed class ContainerReadState
        {
            public XmlReader reader;

            public ContentReadState state;

            public ContainerReadState()
            {
            }

            /// <summary>
            /// Reads the decorator element into the owner through the reader stored at creation,
            /// which is the same reader LoadFrom passes in.
            /// </summary>
            internal bool ReadOwner(XmlReader childReader)
            {
                return state.owner.ReadXml(reader, state.context);
            }
        }
    }
}
