/*
 * Represents a reusable symbol: a group of display containers held by a SymbolSelectionHost, plus
 * a name, a description, three comma-separated tag lists, named looks, size-keyed thumbnails and a
 * lazily computed bounding box. When the host reports a model change, the symbol drops its caches
 * (shared visual session, thumbnails, animation flag, bounding box) and clears its id so a fresh
 * GUID is made on next use. Its own renames are kept out of that reset by a nesting scope. Loading
 * runs through ReadSymbol or LoadFromContainer into ReadContent, which fills the host only while
 * it is still empty. Saving runs through WriteXml or SaveToContainer, and other documents point at
 * a symbol by id through WriteSymbolReference and ReadSymbolReference.
 */
namespace Experimentation
{
   using App.Geometry;
   using App.Tools;
   using Behaviors;
   using Bindings;
   using Buffers;
   using ComponentExtensions;
   using Constraints;
   using Decorations;
   using Localization;
   using Nodes;
   using Properties2;
   using PropertyGrid;
   using PropertyGrid2;
   using DorvetecTypes;
   using Steps2;
   using Support;
   using System;
   using System.Collections.Generic;
   using System.Drawing;
   using System.IO;
   using System.Linq;
   using System.Xml;
   using Textures;
   using Visuals;
   using Xml;
   using ReadContext = Xml.XmlReadContext;
   using PathDecorator = App.Tools.PathDecorator;
   using StringExtensions = ComponentExtensions.StringExtensions;

   /// <summary>
   /// Acts as its own property-grid object and item descriptor, so the same instance is shown in
   /// lists and edited in the grid.
   /// </summary>
   internal sealed class Symbol : IGridObject, IDescribedItem, System.ComponentModel.INotifyPropertyChanged, IDisposable, Dorvetec.IItemDescriptor
   {
      public const string SymbolElement = "Symbol";
      private const string SymbolLooksElement = "SymbolLooks";
      private const string SymbolRefElement = "SymbolRef";
      /// <summary>
      /// Written as the reference id in place of a GUID when the referenced symbol is the external
      /// symbol passed to the writer; the reader matches it case-insensitively.
      /// </summary>
      private const string UseExternalSymbolId = "[UseExternalSymbol]";
      private const string SymbolStoreElement = "SymbolStore";
      public static readonly System.Drawing.Color FlowColor = System.Drawing.Color.Green;

      /// <summary>
      /// The host is created and bound to this symbol before the change handler is attached, and a
      /// GUID is assigned last.
      /// </summary>
      public Symbol(ServiceContainer context)
      {
         _context = context;
         _symbolHost = new SymbolSelectionHost(context);
         _symbolHost.SetSymbol(this);

         // Subscribes OnModelChanged to the host; every later DetachModelForReload must be matched
         // by AttachModelForReload to restore it.
         InitializeWrapper();

         _uniqueID = Guid.NewGuid();
      }

      public ServiceContainer GetContext()
      {
         return _context;
      }

      /// <summary>
      /// The session is held only through a weak reference, so Target may already be null once the
      /// session has been collected; the reference is dropped either way so BuildDisplay builds a
      /// new one.
      /// </summary>
      private void DisposeSharedSession()
      {
         if (_sharedSession != null)
         {
            IVisualSession session = _sharedSession.Target as IVisualSession;
            if (session != null)
            {
               session.Dispose();
            }

            _sharedSession = null;
         }
      }

      private void InitializeWrapper()
      {
         ((ChangeTracker)_symbolHost).AddModelEntityChangedHandler(new EventHandler<ChangeTracker.ModelEntityChangedArgs>(this.OnModelChanged));
      }

      private void FinalizeWrapper()
      {
         // A new delegate over the same target and method compares equal to the one added, so this
         // removes the handler registered in InitializeWrapper.
         _symbolHost.RemoveModelEntityChangedHandler(new EventHandler<ChangeTracker.ModelEntityChangedArgs>(this.OnModelChanged));
      }

      private void OnModelChanged(System.Object sender, ChangeTracker.ModelEntityChangedArgs e)
      {
         // The counter is active only while the Name setter notifies the host, so a rename does
         // not wipe caches or the id; any other model change does.
         if (!_refreshNesting.IsActive)
         {
            ResetCaches();
            ClearBoundingBox();

            // An empty id is replaced lazily by EnsureUniqueId, so after any edit the next
            // UniqueID read, write or reference gets a new GUID.
            _uniqueID = Guid.Empty;

            RaiseChanged();
         }
      }

      /// <summary>
      /// Leaves the bounding box alone; callers that also change geometry call ClearBoundingBox as
      /// OnModelChanged does.
      /// </summary>
      internal void ResetCaches()
      {
         DisposeSharedSession();

         if (_multiThumbnails != null)
         {
            _multiThumbnails.Clear();
         }

         // Null marks the animation flag as unknown, so HasAnimatedObjects scans the children
         // again on its next call.
         _animates = null;
      }

      internal void ClearBoundingBox()
      {
         _boundingBox = null;
      }

      #region EventHandling

      /// <summary>
      /// Lock-free add: read the field, build the combined delegate, and swap it in only if the
      /// field still holds what was read, retrying until no other thread has changed it in between.
      /// </summary>
      public void AddNameChanged(EventHandler callback)
      {
         EventHandler eh = _changedEvent;
         EventHandler newEH;
         do
         {
            newEH = eh;
            EventHandler updatedEvent = (EventHandler)Delegate.Combine(newEH, callback);
            eh = System.Threading.Interlocked.CompareExchange(ref _changedEvent, updatedEvent, newEH);
         }
         // ReSharper disable once PossibleUnintendedReferenceComparison
         while (eh != newEH);
      }

      /// <summary>
      /// Same retry loop as AddNameChanged, with Delegate.Remove; removing a handler that was never
      /// added leaves the list as it was.
      /// </summary>
      public void RemoveNameChanged(EventHandler callback)
      {
         EventHandler eh = _changedEvent;
         EventHandler newEH;
         do
         {
            newEH = eh;
            EventHandler updatedEvent = (EventHandler)Delegate.Remove(newEH, callback);
            eh = System.Threading.Interlocked.CompareExchange(ref _changedEvent, updatedEvent, newEH);
         }
         // ReSharper disable once PossibleUnintendedReferenceComparison
         while (eh != newEH);
      }

      #endregion

      #region IProjectItem Members

      [System.Reflection.Obfuscation(Exclude = true)]
      public String Name
      {
         get => _name;
         // Order matters: store the name, tell the host under the nesting scope, then fire the
         // name-changed handlers, Changed and PropertyChanged, so every listener sees the new
         // value.
         set
         {
            _name = value;

            if (_symbolHost != null)
            {
               // While this scope is open, OnModelChanged skips its reset, so a rename keeps the
               // cached thumbnails, session and unique id.
               using (NestingCounter.CounterScope refresh = _refreshNesting.CreateScope())
               {
                  ((ChangeTracker)_symbolHost).NotifyChanged((IDisplayContainer)null, ChangeTracker.ChangeKind.Modified, true);
               }
            }

            if (_changedEvent != null)
            {
               _changedEvent(this, EventArgs.Empty);
            }

            RaiseChanged();
            EmitPropertyChanged("Name");
         }
      }

      [System.Reflection.Obfuscation(Exclude = true)]
      public String Description
      {
         get => _description;
         set
         {
            _description = value;

            // Unlike Name, this notification runs without the nesting scope, so OnModelChanged is
            // not suppressed for a description change.
            if ( _symbolHost != null )
            {
               ((ChangeTracker)_symbolHost).NotifyChanged((IDisplayContainer)null, ChangeTracker.ChangeKind.Modified, true);
            }

            EmitPropertyChanged("Description");
         }
      }

      /// <summary>
      /// Guid.Empty means no id yet or cleared by a model change; a new GUID is made on demand and
      /// then kept until the next change.
      /// </summary>
      private void EnsureUniqueId()
      {
         if (_uniqueID == Guid.Empty)
         {
            _uniqueID = Guid.NewGuid();
         }
      }

      public Guid UniqueID
      {
         get
         {
            EnsureUniqueId();
            return _uniqueID;
         }
      }

      /// <summary>
      /// Caches one image per requested size. On a miss, when the widest cached image is wider than
      /// requested, it is scaled down; otherwise the symbol is rendered through the library. For
      /// example, with a 256x256 image cached, a 64x64 request is scaled from it, while a 512x512
      /// request is rendered. Only widths are compared. With a null library and no wider image,
      /// null is returned and nothing is cached. "Icon" is raised only when a new image was added.
      /// </summary>
      public Image GetOrCreateThumbnail(IDisplayLibrary library, int width, int height)
      {
         if (_multiThumbnails == null)
         {
            _multiThumbnails = new Dictionary<Size, Image>();
         }
         var firedIconChanged = false;

         Size size = new(width, height);

         Image thumbnail = null;

         if (!_multiThumbnails.TryGetValue(size, out thumbnail))
         {
            Image bestImage = GetLargestThumbnail();

            if ( bestImage != null && bestImage.Width > width )
            {
               thumbnail = bestImage.GetThumbnailImage(width, height, null, System.IntPtr.Zero);
               _multiThumbnails[size] = thumbnail;
               firedIconChanged = true;
            }

            else if (library != null)
            {
               // The display node is disposed by the using block; the temporary instance's
               // graphics are destroyed after rendering so nothing stays attached to it.
               using (IDisplayNode v = library.GetDisplayFor(MaterialChannel.Channel1))
               {
                  SymbolInstance obi = new SymbolInstance(Vector3.ZERO, this, _symbolHost, GetContext());
                  DisplayInstance dsp = obi.CreateDisplayInstance(v, _symbolHost, VisualAlignment.Alignment0, Vector3.ZERO);

                  thumbnail = v.RenderThumbnail(width, height);
                  _multiThumbnails[size] = thumbnail;
                  firedIconChanged = true;
                  dsp.DestroyGraphics(null);
               }
            }
         }

         if ( firedIconChanged)
         {
            EmitPropertyChanged("Icon");
         }
         return thumbnail;
      }

      /// <summary>
      /// Picks the entry with the largest key width; on equal widths the first one enumerated is
      /// kept. Returns null when nothing is cached.
      /// </summary>
      private Image GetLargestThumbnail()
      {
         Image bestImage = null;
         if (_multiThumbnails != null)
         {
            int maxWidth = -1;
            foreach (KeyValuePair<Size, Image> kvp in _multiThumbnails)
            {
               if (kvp.Key.Width > maxWidth)
               {
                  bestImage = kvp.Value;
                  maxWidth = kvp.Key.Width;
               }
            }
         }

         return bestImage;
      }
      #endregion

      public SymbolSelectionHost GetModel()
      {
         return _symbolHost;
      }

      public bool GetPadBoundingBox()
      {
         return _padBoundingBox;
      }

      public void SetPadBoundingBox(bool b)
      {
         _padBoundingBox = b;
      }

      /// <summary>
      /// Built once and cached until ClearBoundingBox. Without padding, children that expose
      /// IBoundedItem add their Bounds; with padding, or for other children, each child's
      /// BoundingBox is merged.
      /// </summary>
      private AxisAlignedBox GetBoundingBox()
      {
         if (_boundingBox == null)
         {
            _boundingBox = new AxisAlignedBox();
            foreach (IDisplayContainer child in _symbolHost.Items())
            {
               if (!GetPadBoundingBox())
               {
                  IBoundedItem relChild = child as IBoundedItem;
                  if (relChild != null)
                  {
                     _boundingBox.Merge(relChild.Bounds);
                     continue;
                  }
               }

               _boundingBox.Merge(child.BoundingBox);
            }
         }

         return _boundingBox;
      }

      /// <summary>
      /// Centers on x and z but forces y to 0, so the origin sits on the ground plane. A box from
      /// (0,0,0) to (4,2,6) gives (2,0,3); a non-finite box, such as one with no children, gives
      /// zero.
      /// </summary>
      public Vector3 GetCenter()
      {
         Vector3 originOffset = Vector3.ZERO;
         AxisAlignedBox boundingBox = GetBoundingBox();
         if (boundingBox.IsFinite)
         {
            originOffset = boundingBox.Center;
            originOffset.y = 0;
         }

         return originOffset;
      }

      /// <summary>
      /// Extent along x; a box from x=-1 to x=3 gives 4.
      /// </summary>
      public double GetWidth()
      {
         AxisAlignedBox bb = GetBoundingBox();
         return bb.Maximum.x - bb.Minimum.x;
      }

      public double GetHeight()
      {
         // Only the top of the box, so height is measured from y=0 and not from the box minimum: a
         // box from y=1 to y=3 reports 3.
         return GetBoundingBox().Maximum.y;
      }

      public double GetDepth()
      {
         AxisAlignedBox bb = GetBoundingBox();
         return bb.Maximum.z - bb.Minimum.z;
      }

      internal ChangeTracker GetDisplayContext()
      {
         return _displayContext;
      }

      internal void SetDisplayContext(ChangeTracker context)
      {
         _displayContext = context;
      }

      /// <summary>
      /// The list is the tag that BuildDisplay stored on the session; once the session is gone or
      /// collected, an empty sequence is returned.
      /// </summary>
      public IEnumerable<DisplayInstance> GetDisplays()
      {
         IVisualSession session = null;
         if ( _sharedSession != null)
         {
            session = _sharedSession.Target as IVisualSession;
         }

         if ( session != null )
         {
            return session.GetTag() as List<DisplayInstance>;
         }
         return System.Linq.Enumerable.Empty<DisplayInstance>();
      }

      /// <summary>
      /// Reuses the live shared session if there is one. Otherwise it builds a new root at
      /// GetCenter and, for each static child or static container that opts in, creates display
      /// instances, attaches their top-level transforms to the root and records them in the root's
      /// tag list. A null graphics node yields null and builds nothing.
      /// </summary>
      public IVisualSession BuildDisplay(IDisplayNode graphics)
      {
         IVisualSession rootNode = null;
         if ( graphics != null )
         {
            if ( _sharedSession != null )
            {
               rootNode = _sharedSession.Target as IVisualSession;
            }

            if ((_sharedSession == null) || ( rootNode == null ) )
            {
               rootNode = graphics.GetSourceInfo();
               rootNode.MoveTo(GetCenter());

               // Held weakly so the symbol does not keep the session alive; once callers release
               // it, the next call builds a fresh one.
               _sharedSession = new WeakReference(rootNode);
               List<DisplayInstance> children = new List<DisplayInstance>();
               rootNode.SetTag((object)children);

               foreach (IDisplayContainer child in _symbolHost.Items())
               {
                  var staticDisplay = child as IStaticDisplayContainer;
                  if (IsStaticObject(child) || staticDisplay != null && staticDisplay.IncludeStaticInSymbol)
                  {
                     var tracker = GetDisplayContext();
                     // Without a display context every child gets reason 0.
                     var mode = tracker != null ? tracker.CreateReasonFor(child) : 0;
                     VisualAlignment reason = (VisualAlignment)mode;
                     // A static container's own static instance is tried first; the regular
                     // instance is the fallback when there is none or it returns null.
                     DisplayInstance childGraphics = staticDisplay?.CreateStaticDisplayInstance(graphics, _symbolHost, reason, Vector3.ZERO);
                     if (childGraphics == null)
                     {
                        childGraphics = child.CreateDisplayInstance(graphics,
                     _symbolHost, reason, Vector3.ZERO);
                     }

                     foreach (IVisualTransform graphic in childGraphics.TopLevelDisplays)
                     {
                        // Ties each top-level transform back to its source child before it joins
                        // the shared root.
                        graphic.SetEndpoint((IPositionable)child);
                        rootNode.Attach(graphic);
                     }

                     children.Add(childGraphics);
                  }
               }
            }
         }
         return rootNode;
      }

      /// <summary>
      /// Scans once and caches the answer until ResetCaches sets it back to null; it stops at the
      /// first animated child.
      /// </summary>
      public bool HasAnimatedObjects()
      {
         if (!_animates.HasValue)
         {
            _animates = false;
            foreach (IDisplayContainer child in _symbolHost.Items())
            {
               if (IsAnimated(child))
               {
                  _animates = true;
                  break;
               }
            }
         }

         return _animates.Value;
      }

      /// <summary>
      /// Yields lazily the children that BuildDisplay leaves out: animated children and nested
      /// SymbolInstances.
      /// </summary>
      public IEnumerable<IDisplayContainer> EnumerateNonSymbolObjects()
      {
         foreach (IDisplayContainer child in _symbolHost.Items())
         {
            if (!IsStaticObject(child))
            {
               yield return child;
            }
         }
      }

      public static bool IsAnimated(IDisplayContainer nodeWrapper)
      {
         IChartDisplayOwner dynamic = nodeWrapper as IChartDisplayOwner;
         return dynamic != null && dynamic.IsAnimated;
      }

      /// <summary>
      /// Static means neither animated nor a nested SymbolInstance; only static children are baked
      /// into the shared session.
      /// </summary>
      public static bool IsStaticObject(IDisplayContainer nodeWrapper)
      {
         return !IsAnimated(nodeWrapper)
            && !(nodeWrapper is SymbolInstance);
      }

      /// <summary>
      /// True for the symbol itself, or when any child that provides references points, directly or
      /// through its own references, at other. The callback cannot return early, so a flag carries
      /// the result out.
      /// </summary>
      public bool ReferencesSymbol(Symbol other)
      {
         if (other == this)
         {
            return true;
         }

         foreach (IDisplayContainer child in GetModel().Items())
         {
            IReferenceProvider flow = child as IReferenceProvider;
            if (flow != null)
            {
               bool foundName = false;
               flow.ForEachReferencedSymbol((externalFlow) =>
               {
                  if (externalFlow.ReferencesSymbol(other))
                  {
                     foundName = true;
                  }
               });
               if ( foundName )
               {
                  return true;
               }
            }
         }

         return false;
      }

      /// <summary>
      /// Same walk as ReferencesSymbol, over the path decorators each reference provider names.
      /// </summary>
      public bool ReferencesPathDecorator(PathDecorator path)
      {
         foreach (IDisplayContainer child in GetModel().Items())
         {
            IReferenceProvider flow = child as IReferenceProvider;
            if (flow != null)
            {
               bool found = false;
               flow.ForEachReferencedPathDecorator((decorator) =>
               {
                  if (decorator.ReferencesPathDecorator(path))
                  {
                     found = true;
                  }
               });
               if (found)
               {
                  return true;
               }
            }
         }

         return false;
      }

      /// <summary>
      /// Returns per-axis factors in (x=width, y=height, z=depth) order. For a symbol 2 wide, 3
      /// deep and 4 high, a request of 4, 6, 2 gives (2, 0.5, 2). A requested height of 0 keeps a
      /// factor of 1.
      /// </summary>
      public Vector3 ComputeScale(double width, double depth, double height)
      {
         double w = width / GetWidth();
         double d = depth / GetDepth();
         double h = 1;

         // A flat symbol with zero depth cannot be divided into, so the requested depth is used
         // directly as the factor, or 1 when it is zero too.
         if (0 == GetDepth())
         {
            if ( 0 == depth )
            {
               d = 1.0;
            }
            else
            {
               d = depth;
            }
         }

         // Same rule for height: with a zero symbol height, the request itself or 1 becomes the
         // factor.
         if (0 == GetHeight())
         {
            if (0 == height)
            {
               h = 1;
            }
            else
            {
               h = height;
            }
         }
         else if (0 == height)
         {
            h = 1;
         }
         else
         {
            h = height / GetHeight();
         }
         return new Vector3(w, h, d);
      }

      /// <summary>
      /// Adds a green triangle in the x-z plane pointing along +x, 0.5 long and 0.25 high with no
      /// outline, and makes green the group's default flow material.
      /// </summary>
      public static void ConfigureFlow(ChartContext parentGroup)
      {
         PolygonElement ribbon = parentGroup.AddPolygon(new List<Vector3>()
         {
            new Vector3(-0.25, 0, 0.25)
            , new Vector3(-0.25, 0, -0.25)
            , new Vector3(0.25, 0, 0)
         });
         ribbon.Height = 0.25;
         ribbon.LineWidth = 0.0;
         ribbon.SetColor((uint)FlowColor.ToArgb());
         parentGroup.DefaultFlowMaterial = new ColorMaterial(FlowColor);
      }

      public static MaterialBase CreateFlowMaterial()
      {
         return new ColorMaterial(System.Drawing.Color.Green);
      }

      /// <summary>
      /// Adds a gray unit square centered on the origin, one unit high, with no outline.
      /// </summary>
      public static void ConfigureGrid(ChartContext group)
      {
         RectangleShape unitLine = group.AddRectangle( new Vector3(-0.5,0,-0.5), new Vector3(0.5,0,0.5) );
         unitLine.SetHeight(1.0);
         unitLine.LineWidth = 0;
         unitLine.SetFillColor((uint)System.Drawing.Color.Gray.ToArgb());
      }

      /// <summary>
      /// Each list is stored split and trimmed: setting " a, ,b " reads back as "a,b", and a null
      /// or blank value empties the list. These setters raise no change events.
      /// </summary>
      public string GetTypes()
      {
         return _nodeTypes.Join();
      }

      public void SetTypes(string value)
      {
         _nodeTypes.Split(value);
      }

      public string GetDomains()
      {
         return _domains.Join();
      }

      public void SetDomains(string value)
      {
         _domains.Split(value);
      }

      public string GetActions()
      {
         return _actions.Join();
      }

      public void SetActions(string value)
      {
         _actions.Split(value);
      }

      #region IPropertyGridObject Members

      public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Raised with a single property name; the thumbnail code uses it with "Icon" to refresh
      /// views.
      /// </summary>
      private void EmitPropertyChanged(String propertyName)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
         }
      }

      internal void RaiseChanged()
      {
         if (Changed != null)
         {
            Changed(this);
         }
      }

      public event Action<IDescribedItem> Changed;

      public String GetGridObjectClassName() => ResourceStrings.SymbolClassName();
      public String GetGridObjectDescription() => ResourceStrings.SymbolDescription();
      public String GetGridObjectInstanceName() => Name;

      /// <summary>
      /// Adds Name, Description (multiline) and the three tag lists under the General category.
      /// Each is edited as one comma-separated string through the delegate getters and setters
      /// below, so grid edits of Name go through the full notifying setter.
      /// </summary>
      public TreeItemList GetGridPropertyItemList(TreeItemList list, ObjectDefinition owner)
      {
         TreeItem symbolCatetory = list.FindOrAdd(ResourceStrings.CategoryName_General);

         list.Add(new TreeItem(
            ResourceStrings.InstanceNamePropertyName(),
            symbolCatetory,
            Name,
            Name,
            Dorvetec.PropertyGridFeel.none,
            ResourceStrings.SymbolNameDescription(),
            new DelegatedProperty<string>(GetNameValue, SetNameValue, null, null, null, null, null, null, null)));

         list.Add(new TreeItem(
            ResourceStrings.SymbolDescriptionDisplayName(),
            symbolCatetory,
            Description,
            Description,
            Dorvetec.PropertyGridFeel.multilineedit,
            ResourceStrings.SymbolDescriptionDescription(),
            new DelegatedProperty<string>(GetDescriptionValue, SetDescriptionValue, null, null, null, null, null, null, null)));

         list.Add(new TreeItem(
            ResourceStrings.SymbolTypesDisplayName(),
            symbolCatetory,
            _nodeTypes.Join(),
            String.Empty,
            Dorvetec.PropertyGridFeel.none,
            ResourceStrings.SymbolTypesDescription(),
            new DelegatedProperty<string>(GetTypesValue, SetTypesValue, null, null, null, null, null, null, null)));

         list.Add(new TreeItem(
            ResourceStrings.SymbolDomainsDisplayName(),
            symbolCatetory,
            _domains.Join(),
            String.Empty,
            Dorvetec.PropertyGridFeel.none,
            ResourceStrings.SymbolDomainsDescription(),
            new DelegatedProperty<string>(GetDomainsValue, SetDomainsValue, null, null, null, null, null, null, null)));

         list.Add(new TreeItem(
            ResourceStrings.SymbolActionsDisplayName(),
            symbolCatetory,
            _actions.Join(),
            String.Empty,
            Dorvetec.PropertyGridFeel.none,
            ResourceStrings.SymbolActionsDescription(),
            new DelegatedProperty<string>(GetActionsValue, SetActionsValue, null, null, null, null, null, null, null)));

         return list;
      }
      #endregion

      #region IItemDescriptor Members

      public IGridObject PropertyGridObject
      {
         get { return this; }
      }

      /// <summary>
      /// Only the shared visual session is released; the host subscription and the thumbnails are
      /// not touched here.
      /// </summary>
      public void Dispose()
      {
         DisposeSharedSession();
      }

      public Object Item
      {
         get
         {
            return this;
         }
      }

      public String Group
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

      public String DisplayName
      {
         get
         {
            return Name;
         }
      }

      public String ObjectType
      {
         get
         {
            if (_symbolHost != null)
            {
               // The type of what the host shows by default: the symbol it holds.
               return _symbolHost.Symbol()?.GetGridObjectClassName();
            }
            return null;
         }
      }

      public String Category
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
            return -1; // No meaningful icon index
         }
      }
      public int StateIconIndex
      {
         get
         {
            return -1; // No meaningful state icon index
         }
      }

      public String Summary
      {
         get
         {
            return null;
         }
      }

      [System.Reflection.Obfuscation(Exclude=true)]
      public System.Drawing.Image Icon
      {
         get
         {
            if ( _multiThumbnails != null && _multiThumbnails.Count > 0)
            {
               // Choose the first thumbnail image generated on demand.
               // Do not get into the complexities of choosing a specific size.
               return _multiThumbnails.First().Value;
            }

            return null;
         }
      }

      public void Rename(String newName)
      {
         Name = newName;
      }

      /// <summary>
      /// Accepts any name and leaves message as it was.
      /// </summary>
      public Boolean CanRenameTo(String newName, ref String message)
      {
         return true;
      }

      #endregion

      public IEnumerable<SymbolLook> GetLooks()
      {
         return _looks;
      }

      public bool HasLooks()
      {
         return (_looks.Count > 0);
      }

      /// <summary>
      /// Starts at the current count and counts up until the name is free. With looks Look0 and
      /// Look2, the count is 2, Look2 is taken, so the new look is Look3.
      /// </summary>
      public SymbolLook CreateLook()
      {
         string lookName = string.Empty;

         int lookNumber = _looks.Count;
         do
         {
            lookName = string.Format("Look{0}", lookNumber);
            lookNumber++;
         } while (_looks.Any(x => x.Name() == lookName));

         SymbolLook newLook = new SymbolLook(this, lookName);
         _looks.Add(newLook);
         RaiseChanged();
         return newLook;
      }

      /// <summary>
      /// The index follows List.Insert rules and must lie between 0 and the look count.
      /// </summary>
      public void InsertLook(int index, SymbolLook look)
      {
         _looks.Insert(index, look);
         RaiseChanged();
      }

      public int IndexOfLook(SymbolLook look)
      {
         return _looks.IndexOf(look);
      }

      public void RemoveLook(SymbolLook look)
      {
         _looks.Remove(look);
         RaiseChanged();
      }

      public SymbolLook FindLook(String name)
      {
         return _looks.FirstOrDefault(x => x.Name() == name);
      }

      /// <summary>
      /// Writes attributes first, with Id always present, which creates a GUID if the id was
      /// cleared. Then it writes only the largest thumbnail, stored under a path built from the
      /// name, then the host's content, then the looks. Empty names, descriptions and tag lists are
      /// omitted.
      /// </summary>
      public void WriteXml(System.Xml.XmlWriter writer,
         SymbolExportWriter referencemapper)
      {
         writer.WriteStartElement(SymbolElement);
         {
            if (!String.IsNullOrEmpty(Name))
            {
               XmlFormatter.WriteAttribute(writer, "Name", Name);
            }
            if (!String.IsNullOrEmpty(Description))
            {
               XmlFormatter.WriteAttribute(writer, "Description", Description);
            }
            XmlFormatter.WriteAttribute(writer, "Id", UniqueID.ToString());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Types", _nodeTypes.Join());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Domains", _domains.Join());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Actions", _actions.Join());
            XmlFormatter.WriteBoolAttributeIfTrue(writer, "PadBoundingBox", GetPadBoundingBox());
            if (_multiThumbnails != null && _multiThumbnails.Count > 0)
            {
               writer.WriteStartElement("Thumbnail");
               {
                  Image thumbnail = GetLargestThumbnail();
                  XmlFormatter.WriteImageReferenceWithExtension(writer, referencemapper, null, thumbnail, string.Format("Thumbnails\\{0}", Name), ".png");
               }
               writer.WriteEndElement(); // Thumbnail
            }
            GetModel().WriteFragment(writer, referencemapper);

            if (_looks.Count > 0)
            {
               writer.WriteStartElement(SymbolLooksElement);
               foreach (SymbolLook look in _looks)
               {
                  look.WriteXml(writer, referencemapper);
               }
               writer.WriteEndElement(); // SymbolLooks
            }
         }
         writer.WriteEndElement(); // Symbol
      }

      /// <summary>
      /// Pairs with AttachModelForReload so changes made while the model is reloaded do not reset
      /// caches or clear the id.
      /// </summary>
      public void DetachModelForReload()
      {
         FinalizeWrapper();
      }

      public void AttachModelForReload()
      {
         InitializeWrapper();
      }

      private bool HasChildren()
      {
         return _symbolHost.Items().Count > 0;
      }

      /// <summary>
      /// If the host already holds children, the whole element is skipped and counted as read, so
      /// loading never adds content on top of existing content. Otherwise attributes, the
      /// thumbnail, host content and looks are read; the id is applied after the element and the
      /// caches are reset. skipContent leaves the host's content unread.
      /// </summary>
      private bool ReadContent(XmlReader xmlReader, ReadContext reader, bool skipContent = false)
      {
         bool success = false;
         if (HasChildren())
         {
            xmlReader.Skip();
            success = true;
         }
         else
         {
            // Files older than version 165 get padding switched on first; a PadBoundingBox
            // attribute read below can still override it.
            if (reader.GetFileVersion() < 165)
            {
               SetPadBoundingBox(true);
            }

            Image thumbnail = null;
            String idText = null;
            success = XmlFormatter.ReadSimpleElement(xmlReader, SymbolElement, _ =>
            {
               String name = xmlReader.GetAttribute("Name");
               if (!String.IsNullOrEmpty(name))
               {
                  // Goes through the Name setter, so reading a name fires the same notifications
                  // as an edit.
                  Name = name;
               }

               String description = xmlReader.GetAttribute("Description");
               if (!String.IsNullOrEmpty(description))
               {
                  Description = description;
               }

               idText = xmlReader.GetAttribute("Id");

               XmlFormatter.ReadBoolAttribute(xmlReader, "Types", _nodeTypes.Split);
               XmlFormatter.ReadBoolAttribute(xmlReader, "Domains", _domains.Split);
               XmlFormatter.ReadBoolAttribute(xmlReader, "Actions", _actions.Split);
               XmlFormatter.ReadBoolAttribute(xmlReader, "PadBoundingBox", SetPadBoundingBox);
            }, childReader =>
            {
               // Child elements are tried in order: thumbnail, host content, then looks; returning
               // false marks the child as not handled here.
               if (XmlFormatter.ReadSimpleElement(childReader, "Thumbnail", null, thumbnailReader =>
               {
                  byte[] bytes;
                  return XmlFormatter.ReadImageBytes(thumbnailReader, reader, out bytes, img => thumbnail = img);
               }))
               {
                  return true;
               }
               if (!skipContent && _symbolHost.ReadFragment(xmlReader, reader))
               {
                  return true;
               }
               if (XmlFormatter.ReadSimpleElement(
                      childReader, SymbolLooksElement, null, lookReader =>
                      {
                         var newLook = SymbolLook.ReadSymbolLook(lookReader, reader, this);
                         if (newLook != null)
                         {
                            _looks.Add(newLook);
                            return true;
                         }
                         return false;
                      }))
               {
                  return true;
               }
               else
               {
                  return false;
               }
            });

            if (!String.IsNullOrEmpty(idText))
            {
               // Restores the saved id after the content is read; text that is not a GUID makes
               // the Guid constructor throw.
               _uniqueID = new Guid(idText);
            }

            ResetCaches();

            // The read thumbnail is kept only for file version 4 or later, keyed by its own size;
            // for older files it is disposed.
            if (thumbnail != null)
            {
               if (reader.GetFileVersion() >= 4)
               {
                  _multiThumbnails = new Dictionary<Size, Image>();
                  _multiThumbnails[thumbnail.Size] = thumbnail;
               }
               else
               {
                  thumbnail.Dispose();
                  thumbnail = null;
               }
            }
         }

         return success;
      }

      /// <summary>
      /// Returns null without reading when the reader is not on a Symbol element; the new symbol
      /// takes its services from the read context.
      /// </summary>
      public static Symbol ReadSymbol(XmlReader xmlReader, ReadContext reader)
      {
         if (xmlReader.Name == SymbolElement)
         {
            Symbol symbol = new Symbol(((global::Xml.XmlReadContext) reader).GetContext());
            symbol.ReadContent(xmlReader, reader, false);
            return symbol;
         }
         return null;
      }

      internal void WriteReference(XmlWriter writer, SymbolExportWriter reader)
      {
         WriteSymbolReference(writer, reader, null);
      }

      /// <summary>
      /// A reference to the given external symbol is written as the marker id. Any other reference
      /// writes the GUID and records this symbol in the writer's Symbols list, at most once per id.
      /// </summary>
      internal void WriteSymbolReference(XmlWriter writer, SymbolExportWriter reader, Symbol externalSymbol)
      {
         writer.WriteStartElement(SymbolRefElement);
         if (externalSymbol != null && externalSymbol.UniqueID == UniqueID)
         {
            XmlFormatter.WriteAttribute(writer, "Id", UseExternalSymbolId);
         }
         else
         {
            XmlFormatter.WriteAttribute(writer, "Id", UniqueID.ToString());
            if ( reader.Symbols.Find(HasSameUniqueId) == null )
            {
               reader.Symbols.Add(this);
            }
         }
         writer.WriteEndElement();
      }

      /// <summary>
      /// Resolves the Id attribute, either to the external symbol for the marker or to a GUID
      /// looked up in the read context. The callback runs only when a symbol was found, while the
      /// return value reports only whether the element was read.
      /// </summary>
      public static bool ReadSymbolReference(XmlReader xmlReader, ReadContext reader, Symbol externalSymbol, Action<Symbol> callback)
      {
         Symbol ssRef = null;
         bool success = XmlFormatter.ReadSimpleElement(xmlReader, SymbolRefElement, refReader =>
         {
            string id = refReader.GetAttribute("Id");
            if (externalSymbol != null
               && StringExtensions.IsSameIgnoreCase(id, UseExternalSymbolId))
            {
               ssRef = externalSymbol;
               return;
            }

            Guid guid = new Guid(id);
            ssRef = reader.FindSymbol(guid);

         }, null);
         if (ssRef != null)
         {
            callback(ssRef);
         }
         return success;
      }

      /// <summary>
      /// Streams nest from container to main stream to text writer to XML writer, and are disposed
      /// inside out. The writer's own XML follows the symbol so it covers every reference recorded
      /// while the symbol was written.
      /// </summary>
      public void SaveToContainer(System.IO.Stream stream, IContainerFactory store)
      {
         using (IContainer stx = store.OpenContainerForWrite(stream, ContainerSigning.Unsigned))
         {
            using (Stream xmlStream = stx.OpenMainStream())
            {
               using ( StreamWriter textWriter = new StreamWriter(xmlStream) )
               {
                  using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(textWriter, XmlSettings.WriterSettings))
                  {
                     SymbolExportWriter referencemapper = new SymbolExportWriter();
                     referencemapper.Archive = stx.StreamStore;
                     writer.WriteStartDocument();

                     writer.WriteStartElement(SymbolStoreElement, "http://www.vendor.example/projects/v1");
                     referencemapper.WriteFileVersion(writer);
                     WriteXml(writer, referencemapper);
                     referencemapper.WriteXml(writer);
                     writer.WriteEndElement(); // SymbolStore
                  }
               }
            }
         }
      }

      /// <summary>
      /// Reads the main stream twice. The first pass lets the read context prepare from the whole
      /// document; the second reads root attributes, then hands each child to the context or to
      /// ReadContent. In read-only mode the content is first copied to a memory stream, and the
      /// host's content is skipped.
      /// </summary>
      public bool LoadFromContainer(System.IO.Stream stream, IContainerFactory store, ServiceContainer model, bool readOnly = false)
      {
         using (IContainer stx = readOnly ? store.OpenContainerForQuery(stream) : store.OpenContainerForRead(stream))
         {
            using (Stream xmlStream = stx.OpenMainStream())
            {
               Stream mainStream;
               if ( readOnly )
               {
                  mainStream = new MemoryStream(1024);
                  xmlStream.CopyTo(mainStream);
                  mainStream.Position = 0;
               }
               else
               {
                  mainStream = xmlStream;
               }

               // Scan root for embedded references and then finally load
               // the symbol.

               ReadContext referencemapper = new ReadContext(model);
               ((global::Xml.XmlReadContext)referencemapper).AttachStore(stx.StreamStore);
               // The reader is opened with leaveOpen set, so disposing it does not close the
               // stream before the second pass rewinds it.
               using ( StreamReader textReader = new StreamReader(mainStream, System.Text.Encoding.UTF8, true, 1024, true))
               {
                  using (XmlReader reader = XmlReader.Create(textReader, XmlSettings.ReaderSettings))
                  {
                     reader.MoveToContent();
                     referencemapper.Prepare(reader);
                  }
               }

               // Reset the stream to the start before reading it a second time.
               mainStream.Position = 0;
               using (StreamReader textReader = new StreamReader(mainStream, System.Text.Encoding.UTF8, true, 1024, true))
               {
                  using (XmlReader reader = XmlReader.Create(textReader, XmlSettings.ReaderSettings))
                  {
                     reader.MoveToContent();

                     // An item the read context recognizes is taken first; anything else is
                     // offered to ReadContent.
                     bool success = XmlFormatter.ReadSimpleElement(reader, SymbolStoreElement, r => referencemapper.ReadRootAttributes(r), r => referencemapper.TryReadItem(r) || this.ReadContent(r, referencemapper, readOnly));

                     mainStream.Close();
                     return success;
                  }
               }
            }
         }
      }

      private String GetNameValue()
      {
         return Name;
      }

      private void SetNameValue(String value)
      {
         Name = value;
      }

      private String GetDescriptionValue()
      {
         return Description;
      }

      private void SetDescriptionValue(String value)
      {
         Description = value;
      }

      private String GetTypesValue()
      {
         return _nodeTypes.Join();
      }

      private void SetTypesValue(String value)
      {
         _nodeTypes.Split(value);
      }

      private String GetDomainsValue()
      {
         return _domains.Join();
      }

      private void SetDomainsValue(String value)
      {
         _domains.Split(value);
      }

      private String GetActionsValue()
      {
         return _actions.Join();
      }

      private void SetActionsValue(String value)
      {
         _actions.Split(value);
      }

      /// <summary>
      /// Used as the predicate that keeps a symbol from being added twice to the writer's Symbols
      /// list.
      /// </summary>
      private bool HasSameUniqueId(Symbol flow)
      {
         return flow.UniqueID == UniqueID;
      }

      /// <summary>
      /// Holds a list of trimmed, non-blank strings that is joined with commas and no spaces; Split
      /// always clears the list first, so it replaces the contents rather than adding to them.
      /// </summary>
      private class CommaList
      {
         private readonly List<String> _stringList = new List<String>();

         public String Join()
         {
            return string.Join(",", _stringList);
         }

         public void Split(String commaSepList)
         {
            _stringList.Clear();
            if (commaSepList != null)
            {
               string[] strings = commaSepList.Split(',');
               foreach (string type in strings)
               {
                  string trimmedType = type.Trim();
                  if (!string.IsNullOrWhiteSpace(trimmedType))
                  {
                     _stringList.Add(trimmedType);
                  }
               }
            }
         }
      }

      #region Private

      private readonly ServiceContainer _context;
      private SymbolSelectionHost _symbolHost = null;
      /// <summary>
      /// Weak, so a session no caller still holds can be collected; every reader checks Target for
      /// null.
      /// </summary>
      private System.WeakReference _sharedSession = null;
      private bool _padBoundingBox = false;
      private ChangeTracker _displayContext = null;
      /// <summary>
      /// Counts open rename scopes; while one is active, model-change resets are skipped.
      /// </summary>
      private NestingCounter _refreshNesting = new NestingCounter(null);

      private String _name = null;
      private String _description = null;
      /// <summary>
      /// Null until the first thumbnail request or a loaded thumbnail; keyed by pixel size.
      /// </summary>
      private Dictionary<Size, Image> _multiThumbnails = null;
      private Guid _uniqueID = Guid.Empty;
      private readonly CommaList _nodeTypes = new CommaList();
      private readonly CommaList _domains = new CommaList();
      private readonly CommaList _actions = new CommaList();

      private AxisAlignedBox _boundingBox = null;

      private EventHandler _changedEvent = null;

      /// <summary>
      /// Null means not yet computed; otherwise the cached result of HasAnimatedObjects.
      /// </summary>
      private bool? _animates = null;

      private readonly List<SymbolLook> _looks = new List<SymbolLook>();
      #endregion
   }
}
