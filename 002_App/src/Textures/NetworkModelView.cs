/*
 * Keeps one visual per element of an object definition, a DataSourceInfo for ordinary elements and
 * a ConnectorView for each RouteLink, in two dictionaries, and keeps them in step with the model
 * through the definition events subscribed in the constructor. When an element is deactivated its
 * removed view is stored in the event data under a fixed GUID, and the element-added handler looks
 * there first so the same view can be reactivated rather than rebuilt. During a run, frame events
 * place agent graphics on the links through PlaceAgent, and agents not placed are released. Named
 * views, legends and non-default animation settings are written to and read from XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Graphics;
using DorvetecTypes;
using App.Collections;
using App.Experiments;
using App.Geometry;
using App.Inventory;
using App.Tools;
using Behaviors;
using Buffers;
using ComponentExtensions;
using Decorations;
using Experimentation;
using Expressions;
using Expressions2;
using Hosting;
using Localization;
using ModelHelpers;
using Nodes;
using PropertyGrid;
using PropertyGrid2;
using Schedules;
using Storage;
using Visuals;
using Xml;
using ModelElement = LogExpressions.ModelElement;

namespace Textures
{
	/// <summary>
	/// The view of the model, rendered with help from a <see cref="DataSourceInfo"/> for
	/// each object and a <see cref="ConnectorView"/> for each link on the model.
	/// </summary>
	internal sealed class NetworkModelView
		: ModelContext
		, ITransactionContext, IObjectContextLinker, IModelGraphics, Nodes.IRunSpaceOwner
	{
		#region Static members

		// The element name for the collection of named views
		private const System.String NamedViewsElement_1_0 = "NamedViews";

		// The element name for the animation settings
		private const System.String AnimationSetupElement_1_0 = "AnimationSetup";

		/// <summary>
		/// The GUID under which the removed views are stored with the element, so they can be reused.
		/// </summary>
		private static readonly System.Guid QueueInstanceSetGUID = new System.Guid("{78729D96-6CB3-488F-B39A-B32ECC23DBA0}");

		/// <summary>
		/// Default for smooth animation.
		/// </summary>
		public static System.Boolean DefaultSmoothAnimation = true;

		/// <summary>
		/// Default for the large world space optimization.
		/// </summary>
		public static System.Boolean DefaultLargeWorldOptimization = false;

		#endregion

		#region Data members

		private System.Boolean m_animate;
		/// <summary>
		/// In the default mode adding a network redraws only that network; any other mode makes
		/// OnNetworkAdded redraw every shown network.
		/// </summary>
		private ViewNetworksMode m_viewNetworksMode;

		// The context which is used to place the agents shown on the links.
		private ContextStack m_drawingContext;
		/// <summary>
		/// Created by run_Created once the current run exists, used by PlaceAgentPopulations at
		/// each frame end and when an ending link changes, and disposed at run end or in Dispose.
		/// </summary>
		private AgentPopulationTracker m_explorerViewCameraInfo;

		// The agents displayed when the current frame started.
		private HashSet<PopulationAgent> m_agentInstancesWithGraphicsInstances;

		/// <summary>
		/// Created on first use by Views() and written to XML only when it holds at least one view.
		/// </summary>
		private NamedViewBindingList m_viewsList;
		/// <summary>
		/// Created on first use by ViewLegendList(), which the XML checks call, so the collection
		/// exists after any save or load.
		/// </summary>
		private ViewLegendCollection m_layerSetsList;
		/// <summary>
		/// Created on first use by ViewAnnotationList().
		/// </summary>
		private CameraControlElement m_cameraControl;

		/// <summary>
		/// External symbol cached by GetSymbol and reset to null by InvalidateSymbol, so the next
		/// GetSymbol rebuilds it.
		/// </summary>
		private Symbol m_symbol;
		/// <summary>
		/// Built on first use by AgentSymbol for PopulationAgent run spaces, and disposed in
		/// Dispose.
		/// </summary>
		private Symbol m_diffuse_agent;
		/// <summary>
		/// Built on first use by DefaultSymbol for run spaces that are not agents, and disposed in
		/// Dispose.
		/// </summary>
		private Symbol m_diffuse_arrival;
		/// <summary>
		/// Created on first use by AgentMaterial and returned by GetBundleFor for agents only.
		/// </summary>
		private MaterialBase m_attractor;

		/// <summary>
		/// Saved as the ShowAgentInstancesWhileRunning attribute; when it is false, run_Created
		/// keeps the element views and their attachments for the run through KeepObjectsDuringRun.
		/// </summary>
		private bool m_showAgentInstancesWhileRunning;
		/// <summary>
		/// Holds the ObjectKeeper made by KeepObjectsDuringRun; it is disposed when the run ends,
		/// when the view is disposed, or before a new keeper replaces it.
		/// </summary>
		private IDisposable m_disposeAfterRunWithObjects;

		/// <summary>
		/// An element has an entry here only while its view is active: RemoveView takes the entry
		/// out and the element-added handler puts the same view back on reactivation.
		/// </summary>
		private Dictionary<IExportContext2, DataSourceInfo> m_singleElementViews = new Dictionary<IExportContext2, DataSourceInfo>();
		/// <summary>
		/// Link views, looked up by the link itself; HasViewFor and RemoveView do not look here.
		/// </summary>
		private Dictionary<RouteLink, ConnectorView> m_connectorViews = new Dictionary<RouteLink, ConnectorView>();
		/// <summary>
		/// Networks whose links are shown; AddNetwork keeps out duplicates and RemoveNetwork
		/// redraws the list as it was before the removal.
		/// </summary>
		private List<NetworkElement> m_networksToShow = new List<NetworkElement>();
		/// <summary>
		/// Elements of open transactions; a batch begins when the first one is pushed and ends when
		/// the stack is empty again, so nested transactions share one batch.
		/// </summary>
		private Stack<IExportContext2> m_transactionStack = new Stack<IExportContext2>();
		/// <summary>
		/// Each agent shown on a link maps to the DisplayHost holding its graphics; entries are
		/// made in PlaceAgent and dropped by PruneAgentInstances, run_Finished,
		/// ReleaseAgentInstances and run_Ended.
		/// </summary>
		private readonly Dictionary<PopulationAgent, DisplayHost> m_activeAgentInstances = new Dictionary<PopulationAgent, DisplayHost>();
		/// <summary>
		/// Read and written only through IndexMap, which recreates the dictionary if the field is
		/// null; cleared when the run ends.
		/// </summary>
		private Dictionary<Storage.ObjectRunSpace, System.Int32> m_indexes = new Dictionary<Storage.ObjectRunSpace, System.Int32>();
		/// <summary>
		/// Agents whose graphics have been shown; copied at each frame start and used by
		/// PruneAgentInstances as the candidates to release.
		/// </summary>
		private readonly HashSet<PopulationAgent> m_displayedAgents = new HashSet<PopulationAgent>();
		/// <summary>
		/// Starts from the static default, and the XML writer compares against that same static, so
		/// changing the default changes what counts as a setting worth saving.
		/// </summary>
		private bool m_smoothAnimation = DefaultSmoothAnimation;
		private bool m_largeWorldSpaceOptimization = DefaultLargeWorldOptimization;
		/// <summary>
		/// Extra values per run space and owner, set and read by SetExtraData and GetExtraData; the
		/// run space's entry is dropped when it is destroyed and all entries are cleared at run
		/// end.
		/// </summary>
		private readonly Dictionary<Storage.ObjectRunSpace, Dictionary<IChartDisplayOwner, object>> m_verbVisualProperties = new Dictionary<Storage.ObjectRunSpace, Dictionary<IChartDisplayOwner, object>>();

		#endregion

		#region Constructors
		/// <summary>
		/// A null session passes a null definition to the other constructor; the session is
		/// attached only after that constructor has subscribed to the definition's events.
		/// </summary>
		public NetworkModelView(ModelSession session, IVisualAssigner assigner)
			: this(( session == null ) ? null : session.GetObjectDefinition(), assigner)
		{
			base.AttachSession(session);
		}

		/// <summary>
		/// Subscribes to the definition and its owner, builds the initial views in SubscribeToModel
		/// and only then creates m_drawingContext, so GetAnimationContext returns null while those
		/// views are built.
		/// </summary>
		public NetworkModelView(ObjectDefinition definition, IVisualAssigner assigner)
			: base(definition, assigner)
		{
			// Lets the view move its owner subscription when the definition gets a new parent.
			base.Definition().AddParentChangedHandler(model_ParentChanged);
			// Supplies the update and redraw suspenders when the definition asks for them.
			base.Definition().AddSuspendersRequestedHandler(CollectSuspenders);
			// The owner view is the primary context of the definition's parent facility; this view
			// listens to its entity changes so its shown objects follow the owner's.
			if ( OwnerView() != null )
			{
				OwnerView().AddModelEntityChangedHandler(owner_ModelEntityChanged);
			}

			SubscribeToModel();
			base.InvalidateLayout();
			m_drawingContext = new ContextStack(PlaceAgent);
		}
		#endregion

		#region Model and owner
		/// <summary>
		/// Moves the owner subscription from the old parent's view to the new one, then
		/// resynchronizes; a parent change to the same parent does nothing.
		/// </summary>
		private void model_ParentChanged(object sender, ObjectDefinition.ParentChangedEventArgs e)
		{
			if ( e.NewParent != e.OldParent )
			{
				NetworkModelView oldView = e.OldParent.GetPrimaryContext() as NetworkModelView;
				if ( oldView != null )
				{
					oldView.RemoveModelEntityChangedHandler(owner_ModelEntityChanged);
				}

				NetworkModelView newView = e.NewParent.GetPrimaryContext() as NetworkModelView;
				if ( newView != null )
				{
					newView.AddModelEntityChangedHandler(owner_ModelEntityChanged);
				}

				// Resynchronizes all objects with no list of changed items, since the whole owner
				// has changed.
				SynchronizeObjects(null, true, true, false);
			}
		}

		/// <summary>
		/// Each disposable suspends updates or redraw until the caller disposes it, so the caller
		/// controls when they resume.
		/// </summary>
		private void CollectSuspenders(List<IDisposable> suspenders)
		{
			suspenders.Add(SuspendUpdates());
			suspenders.Add(SuspendRedraw());
		}

		/// <summary>
		/// The session of the model being viewed.
		/// </summary>
		public ModelSession ParentModel()
		{
			// Without a definition there is no session, and callers of ParentModel must then
			// handle null.
			if ( base.Definition() == null )
			{
				return null;
			}

			return base.Definition().Coordinator;
		}

		/// <summary>
		/// Returns null when the definition has no parent facility or its primary context is not a
		/// NetworkModelView.
		/// </summary>
		private NetworkModelView GetOwnerViewOf(ObjectDefinition definition)
		{
			if ( definition.ParentFacility != null )
			{
				return definition.ParentFacility.GetPrimaryContext() as NetworkModelView;
			}

			return null;
		}

		/// <summary>
		/// The view of the model this model derives from, if any.
		/// </summary>
		public NetworkModelView OwnerView()
		{
			return GetOwnerViewOf(base.Definition());
		}

		/// <summary>
		/// Refreshes the changed items, then reconciles displays with ExistingObjects: objects
		/// lacking a display are refreshed and displays whose source has gone are removed. For
		/// example, existing {A, B, C} with displays for {B, C, D} refreshes A and removes D's
		/// display.
		/// </summary>
		private void owner_ModelEntityChanged(object sender, ModelEntityChangedArgs e)
		{
			if ( e.ChangedItems != null )
			{
				foreach ( IDisplayContainer item in e.ChangedItems.Select(changed => changed.Object) )
				{
					Refresh(item);
				}
			}

			// This is a lazy query over the current displays; the two ToArray calls below take
			// snapshots before Refresh and RemoveDisplay change those displays.
			IEnumerable<IDisplayContainer> displayed = Displays().Select(display => display.Source);
			IDisplayContainer[] missing = ExistingObjects.Except(displayed).ToArray();
			IDisplayContainer[] stale = displayed.Except(ExistingObjects).ToArray();
			foreach ( IDisplayContainer item in missing )
			{
				Refresh(item);
			}

			foreach ( IDisplayContainer item in stale )
			{
				RemoveDisplay(item);
			}

			// Passes the changed items on, so the resynchronization can limit itself to them.
			SynchronizeObjects(e.ChangedItems, null, false, true);
		}

		//=========================================================================
		// Subscribe to events so we get called back when something happens
		//=========================================================================
		private void SubscribeToModel()
		{
			// Every definition event that can change a visual is routed to a handler of this view;
			// the handlers look up the view by element and ignore elements that have none.
			base.Definition().AddArrived(model_ElementsAdded);
			base.Definition().AddTransactionBeginningHandler(model_BeginningTransaction);
			base.Definition().AddTransactionEndingHandler(model_EndingTransaction);
			base.Definition().AddTravelDistanceSetHandler(model_TravelDistanceSet);
			base.Definition().AddProgressChangedHandler(model_ProgressOnPath);
			base.Definition().AddDeparted(new EventHandler<ObjectDefinition.ElementInfoBase>(model_ElementsRemoved));
			base.Definition().AddArrived(model_ElementsDeactivating);
			base.Definition().AddTransformationChangedHandler(model_TransforationTypeChanged);
			base.Definition().AddStackedChangedHandler(model_IsStackedChanged);
			base.Definition().AddFacilityLocationChangedHandler(model_FacilityLocationChanged);
			base.Definition().AddLinkChangedHandler(model_LinkChanged);
			base.Definition().AddLinkMovedHandler(model_LinkMoved);
			base.Definition().AddElementMoved(model_ElementMoved);
			base.Definition().AddArrived(model_ProcessAdded);
			base.Definition().AddDeparted(model_ProcessRemoved);
			base.Definition().AddNetworkLinkAddedHandler(model_NetworkLinkAdded);
			base.Definition().AddNetworkLinkRemovedHandler(model_NetworkLinkRemoved);
			base.Definition().AddRunSpaceChangedHandler(model_RunSpaceChanged);
			base.Definition().AddRunSpaceDestroyedHandler(model_RunSpaceDestroyed);
			base.Definition().AddBulkChangeStartedHandler(model_BulkChangeStarted);
			base.Definition().AddBulkChangeEndedHandler(model_BulkChangeEnded);
			base.Definition().AddExternalOffsetRequestedHandler(model_ExternalOffsetRequested);
			base.Definition().AddExternalSizeRequestedHandler(model_ExternalSizeRequested);
			base.Definition().AddMetadataChangedHandler(model_MetadataChanged);

			// The run handlers are added only when the definition has a session, so a view without
			// one never places agents during a run.
			if ( ParentModel() != null )
			{
				ParentModel().AddFrameStartedHandler(run_FrameStarted);
				ParentModel().AddFrameEndedHandler(run_FrameEnded);
				ParentModel().AddRunFinishedHandler(run_Finished);
				ParentModel().AddRunCreatedHandler(run_Created);
				ParentModel().AddRunEndingHandler(run_Ending);
				ParentModel().AddRunEndedHandler(run_Ended);
				ParentModel().AddExperimentResolveHandler(model_ResolveObject);
			}

			// A VolumeElement gets a view only when its instance name differs from the default
			// entity instance name; any other element type gets one regardless of its name.
			foreach ( IExportContext2 element in base.Definition().ModelObjects )
			{
				if ( !( element is VolumeElement ) || element.InstanceName != ResourceStrings.DefaultEntityInstanceName() )
				{
					// CreateView only registers the view in its dictionary; unlike ShowObject it
					// does not add the view through AddView.
					CreateView(element);
				}
			}

			// Object instances may include elements already seen above; CreateView skips any
			// element that already has a view.
			foreach ( IExportContext2 element in base.Definition().GetObjectInstances() )
			{
				CreateView(element);
			}
		}

		private void model_BulkChangeStarted(object sender, EventArgs e)
		{
			// The start opens editing, suspends selection and begins a batch; the end handler
			// undoes these in the reverse order, so the two events must come in pairs.
			base.BeginEditing();
			SuspendSelection();
			BeginBatch();
		}

		private void model_BulkChangeEnded(object sender, EventArgs e)
		{
			// Closes the batch before selection resumes and editing ends, the reverse of the start
			// order.
			EndBatch();
			ResumeSelection();
			base.EndEditing();
		}
		#endregion

		#region Control view information
		//=====================================================================
		/// <summary>
		/// Returns the <see cref="DataSourceInfo"/> used to draw the model object's
		/// graphics, or <b>null</b> if no drawing object is found.
		/// </summary>
		/// <param name="element">the element whose drawing object should be returned</param>
		/// <returns>the drawing object associated with the element</returns>
		public DataSourceInfo GetViewFor(IExportContext2 element)
		{
			// TryGetValue leaves view null when the element has no view, which gives the
			// documented null result.
			DataSourceInfo view = null;
			m_singleElementViews.TryGetValue(element, out view);
			return view;
		}

		//=====================================================================
		/// <summary>
		/// Returns the <see cref="ConnectorView"/> used to draw the link's
		/// graphics, or <b>null</b> if no drawing object is found.
		/// </summary>
		/// <param name="link">the link whose drawing object should be returned</param>
		/// <returns>the drawing object associated with the link</returns>
		public ConnectorView GetNodeView(RouteLink link)
		{
			// Gives null for links without a view, such as excluded links.
			ConnectorView view = null;
			m_connectorViews.TryGetValue(link, out view);
			return view;
		}

		//===================================================================
		/// <summary>
		/// Determine if <paramref name="element"/> is shown in this view.
		/// </summary>
		public Boolean HasViewFor(IExportContext2 element)
		{
			// Looks only at ordinary element views, so a RouteLink gives false even when it has a
			// ConnectorView.
			return m_singleElementViews.ContainsKey(element);
		}

		//===================================================================
		/// <summary>
		/// Show or remove the view of <paramref name="element"/>.
		/// </summary>
		public void SetViewPresence(IExportContext2 element, Boolean show)
		{
			// Showing goes through ShowObject, which creates and adds the view; hiding goes
			// through RemoveView, which handles only ordinary element views, so hiding a link does
			// nothing.
			if ( show )
			{
				ShowObject(element);
				return;
			}

			RemoveView(element);
		}

		//=====================================================================
		/// <summary>
		/// If the scene should be animated or if it should be just
		/// a static picture of the model
		/// </summary>
		public Boolean IsAnimating()
		{
			return m_animate;
		}

		/// <summary>
		/// Stores the flag, then asks the graphics of every link view to update; link views without
		/// a display are skipped by the null check.
		/// </summary>
		public void SetAnimating(Boolean animate)
		{
			m_animate = animate;
			foreach ( ConnectorView view in m_connectorViews.Values )
			{
				base.GetDisplay(view)?.UpdateGraphics(UpdateReason.Deferred, Display, this, Vector3.UNIT_SCALE, null, null, null);
			}
		}

		//=====================================================================
		/// <summary>
		/// Returns all of the networks that make up the visible network.
		/// </summary>
		public IList<NetworkElement> Networks()
		{
			// The live list is returned, so changes made by a caller bypass AddNetwork and
			// RemoveNetwork and trigger no redraw.
			return m_networksToShow;
		}

		//=====================================================================
		/// <summary>
		/// Adds a network to the visible networks collection
		/// </summary>
		public void AddNetwork(NetworkElement network)
		{
			// A duplicate is not added again, but OnNetworkAdded still runs, so adding a shown
			// network redraws it.
			if ( !m_networksToShow.Contains(network) )
				m_networksToShow.Add(network);

			OnNetworkAdded(network);
		}

		//=====================================================================
		/// <summary>
		/// Removes a network from the visible networks collection
		/// </summary>
		public void RemoveNetwork(NetworkElement network)
		{
			// The copy taken before removal still holds the removed network, so its links are
			// redrawn as well. For example, with {N1, N2} shown, removing N2 redraws the links of
			// N1 and N2.
			List<NetworkElement> previous = new List<NetworkElement>(m_networksToShow);
			m_networksToShow.Remove(network);
			previous.ForEach(DrawNetwork);
		}

		private void OnNetworkAdded(NetworkElement network)
		{
			// In the default mode only the new network is redrawn; other modes redraw every shown
			// network.
			if ( m_viewNetworksMode == default(ViewNetworksMode) )
			{
				DrawNetwork(network);
				return;
			}

			DrawAllNetworks();
		}

		private void DrawAllNetworks()
		{
			m_networksToShow.ForEach(DrawNetwork);
		}

		//=====================================================================
		// Redraws all links on the network
		//=====================================================================
		private void DrawNetwork(NetworkElement network)
		{
			// Redraws each RouteLink yielded by IsDescendantOfRoot for this definition.
			foreach ( RouteLink link in network.IsDescendantOfRoot(base.Definition()) )
			{
				RedrawLink(link);
			}
		}

		/// <summary>
		/// Only links with a view are redrawn; the others are ignored.
		/// </summary>
		private void RedrawLink(RouteLink link)
		{
			ConnectorView view = null;
			if ( m_connectorViews.TryGetValue(link, out view) )
			{
				NotifyChanged(view, ChangeKind.Appearance, true);
			}
		}

		public bool ContainsNetwork(NetworkElement network)
		{
			return m_networksToShow.Contains(network);
		}

		public ViewNetworksMode ViewMode()
		{
			return m_viewNetworksMode;
		}

		/// <summary>
		/// Every mode change redraws all shown networks, even when the mode is unchanged.
		/// </summary>
		public void SetViewMode(ViewNetworksMode mode)
		{
			m_viewNetworksMode = mode;
			DrawAllNetworks();
		}

		private void model_NetworkLinkAdded(object sender, ObjectDefinition.LinkNetworkEventArgs e)
		{
			// A link joining a network only needs its appearance redrawn.
			RedrawLink(e.Link());
		}

		private void model_NetworkLinkRemoved(object sender, ObjectDefinition.LinkNetworkEventArgs e)
		{
			// Leaving a network is handled the same way as joining one: the link's appearance is
			// redrawn.
			RedrawLink(e.Link());
		}
		#endregion

		#region View creation
		/// <summary>
		/// The element must be a ModelElement, since the cast throws otherwise; excluded elements
		/// get no view here.
		/// </summary>
		private bool IsExcluded(IExportContext2 element)
		{
			return base.Definition().IsForeignElement((ModelElement) element);
		}

		/// <summary>
		/// Returns the new view only when one was created; an excluded element or one that already
		/// has a view yields null, which AddView ignores. Link views are created without the
		/// Initialize step used for other elements.
		/// </summary>
		private IDisplayContainer CreateView(IExportContext2 element)
		{
			if ( IsExcluded(element) )
			{
				return null;
			}

			if ( element is RouteLink )
			{
				RouteLink link = (RouteLink) element;
				if ( !m_connectorViews.ContainsKey(link) )
				{
					ConnectorView connectorView = new ConnectorView(link, this);
					m_connectorViews[link] = connectorView;
					return connectorView;
				}
			}
			else if ( !m_singleElementViews.ContainsKey(element) )
			{
				DataSourceInfo view = new DataSourceInfo(element, this);
				m_singleElementViews[element] = view;
				view.Initialize();
				// Each attachment of the new view is offset by the element's location in Hidden
				// mode.
				view.ForEachAttachment(attachment => attachment.Offset(PointFormatter.ToVector(element.Location), ModeKind.Hidden));
				return view;
			}

			return null;
		}

		/// <summary>
		/// Answers only for a node with a referenced object and a parent object whose definition
		/// has an ExternalInfoProvider as its secondary context; otherwise the offset is left
		/// unset.
		/// </summary>
		private void model_ExternalOffsetRequested(object sender, ObjectDefinition.ExternalOffsetEventArgs e)
		{
			FacilityNode node = e.Node;
			if ( node != null && node.ReferencedObject != null && node.ParentObject != null )
			{
				ExternalInfoProvider provider = ( (ObjectDefinition) node.ParentObject.definition ).GetSecondaryContext() as ExternalInfoProvider;
				if ( provider != null )
				{
					Vector3 center = Vector3.ZERO;
					Symbol symbol = ( (ModelContext) provider ).CurrentSymbol();
					if ( symbol != null )
					{
						center = symbol.GetCenter();
					}

					// The offset is the negated symbol center, which puts that center at the node;
					// a center of (2, 0, 1) gives an offset of (-2, 0, -1), and no symbol gives
					// zero.
					e.SetOffset(-PointFormatter.ToLocation(center));
				}
			}
		}

		/// <summary>
		/// The size is set only when the instance's definition has an ExternalInfoProvider with an
		/// external symbol; note the width, depth, height order passed to ResizeInfo.
		/// </summary>
		private void model_ExternalSizeRequested(object sender, ObjectDefinition.ExternalSizeEventArgs e)
		{
			ExternalInfoProvider provider = ( e.Instance.definition as ObjectDefinition ).GetSecondaryContext() as ExternalInfoProvider;
			if ( provider != null )
			{
				Symbol symbol = provider.GetExternalSymbol();
				if ( symbol != null )
				{
					e.SetSize(new ResizeInfo(symbol.GetWidth(), symbol.GetDepth(), symbol.GetHeight()));
				}
			}
		}

		private void model_MetadataChanged(object sender, ObjectDefinition.MetadataChangedEventArgs e)
		{
			// The view and what is attached to it (labels, status items) redraw from the
			// element's changed metadata.
			GetViewFor(e.Element)?.Refresh(PropertyGrid.RefreshReason.Full);
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// A lazy concatenation, evaluated anew on each enumeration: this view's element and link
		/// views, then those of the owner view and, through it, of its owners, then the base
		/// objects.
		/// </summary>
		internal override IEnumerable<IDisplayContainer> ExistingObjects
		{
			get
			{
				IEnumerable<IDisplayContainer> objects = System.Linq.Enumerable.Concat<IDisplayContainer>(m_singleElementViews.Values, m_connectorViews.Values);
				if ( OwnerView() != null )
				{
					objects = System.Linq.Enumerable.Concat(objects, OwnerView().ExistingObjects);
				}

				return System.Linq.Enumerable.Concat(objects, base.ExistingObjects);
			}
		}

		internal override VisualAlignment CreateReasonFor(IDisplayContainer item)
		{
			// Items that say they are not owned by this definition get Alignment1; the rest use
			// the base reason.
			IOwnedByBag owned = item as IOwnedByBag;
			if ( owned != null && !owned.IsOwnedBy(base.Definition()) )
			{
				return VisualAlignment.Alignment1;
			}

			return base.CreateReasonFor(item);
		}

		//=========================================================================
		/// <summary>
		/// The views of the links connected to <paramref name="link"/>.
		/// </summary>
		private IEnumerable<ConnectorView> ConnectedViews(RouteLink link)
		{
			// The query is lazy, so it reflects m_connectorViews at the time it is enumerated and
			// drops connected links that have no view.
			return System.Linq.Enumerable.Where(System.Linq.Enumerable.Select(link.GetConnectedLinks(), connected => GetNodeView(connected)), view => view != null);
		}

		/// <summary>
		/// Records the undo state before the redraw request.
		/// </summary>
		public void RefreshObject(IExportContext2 element)
		{
			RecordForUndo();
			RequestRedraw(element);
		}

		/// <summary>
		/// Uses the link dictionary for a RouteLink and the element dictionary for anything else;
		/// an element without a view causes no invalidation.
		/// </summary>
		public void RequestRedraw(IExportContext2 element)
		{
			IPositionable view = null;
			if ( element is RouteLink )
			{
				ConnectorView connectorView = null;
				m_connectorViews.TryGetValue(element as RouteLink, out connectorView);
				view = connectorView;
			}
			else
			{
				DataSourceInfo elementView = null;
				m_singleElementViews.TryGetValue(element, out elementView);
				view = elementView;
			}

			if ( view != null )
			{
				Invalidate(view);
			}
		}

		/// <summary>
		/// CreateView returns null for an excluded element or one that already has a view, so
		/// AddView then does nothing.
		/// </summary>
		private void ShowObject(IExportContext2 element)
		{
			IDisplayContainer view = CreateView(element);
			AddView(view);
		}

		/// <summary>
		/// Adds the view to the base, refreshes it and its attachments, and redraws its appearance
		/// when decorations are shown; a null view is ignored.
		/// </summary>
		private void AddView(IDisplayContainer view)
		{
			if ( view != null )
			{
				base.Add(view);
				Refresh(view);
				if ( ShowDecorations() )
				{
					NotifyChanged(view, ChangeKind.Appearance, true);
				}

				if ( view is DataSourceInfo )
				{
					( (DataSourceInfo) view ).ForEachAttachment(attachment => Refresh(attachment));
				}

				base.InvalidateLayout();
			}
		}

		//=========================================================================
		private void model_ElementsAdded(object sender, ObjectDefinition.ElementInsertedEventArgs e)
		{
			// Data stored under the GUID holds the records kept by the deactivation handler; each
			// entry is either a removal record wrapping a view or the view itself, and the first
			// view whose element matches is reused.
			List<object> removed = e.GetData(QueueInstanceSetGUID);
			if ( removed != null )
			{
				// An excluded element with stored data gets no view at all, not even a new one.
				if ( IsExcluded(e.Element()) )
				{
					return;
				}

				foreach ( object entry in removed )
				{
					object item = entry;
					ObjectRemovalRecord record = item as ObjectRemovalRecord;
					if ( record != null )
					{
						item = record.Object();
					}

					if ( item is DataSourceInfo )
					{
						DataSourceInfo view = item as DataSourceInfo;
						// Views stored for other elements are skipped.
						if ( view.GetElement() != e.Element() )
							continue;

						// The view goes back into the dictionary before AddView, so lookups made
						// while it is being added find it.
						m_singleElementViews.Add(e.Element(), view);
						view.Reactivate();
						AddView(view);
						// Re-adds each attachment without selecting it.
						view.ForEachAttachment(attachment => AddItem<IDisplayContainer>(attachment, false));

						if ( record != null )
						{
							if ( record.Children() != null )
							{
								foreach ( RemovalRecord child in CollectionHelper.Wrap<RemovalRecord>(record.Children()) )
								{
									ObjectRemovalRecord childRecord = (ObjectRemovalRecord) child;
									// Restores the keys of the attachments that RemoveView
									// detached and recorded as children.
									SetObjectKey(childRecord.Object(), childRecord.Key());
								}
							}

							// Restores the key that RemoveView saved and cleared.
							SetObjectKey(view, record.Key());
						}

						// The view matched, nothing else can
						return;
					}

					if ( item is ConnectorView )
					{
						ConnectorView connectorView = item as ConnectorView;
						if ( connectorView.GetLink() == e.Element() )
						{
							// Unlike element views, a link view is added before it is reactivated.
							m_connectorViews.Add(e.Element() as RouteLink, connectorView);
							AddView(connectorView);
							connectorView.Reactivate();
							if ( record != null )
							{
								SetObjectKey(connectorView, record.Key());
							}

							// The view matched, nothing else can
							return;
						}
					}
				}
			}

			// This is just an add new element event, not a reactivation
			ShowObject(e.Element());
		}

		//=========================================================================
		private void model_BeginningTransaction(object sender, ObjectDefinition.TransactionEventArgs e)
		{
			// Only the first push begins a batch. For example, beginning A and then B opens one
			// batch; ending B and then A pops both and ends that batch once.
			m_transactionStack.Push(e.Element());
			if ( m_transactionStack.Count == 1 )
			{
				BeginBatch();
			}
		}

		//=========================================================================
		private void model_EndingTransaction(object sender, ObjectDefinition.TransactionEventArgs e)
		{
			// An element is popped only when it is on top, so an end that does not match the top
			// leaves the stack and the batch open.
			if ( m_transactionStack.Count > 0 && m_transactionStack.Peek() == e.Element() )
			{
				m_transactionStack.Pop();
			}

			// A non-zero offset moves every attachment of the element's view and redraws them and
			// the view, with redraw suspended until all are done.
			Direction3D offset = e.Offset();
			DataSourceInfo view;
			if ( !offset.IsZero() && m_singleElementViews.TryGetValue(e.Element(), out view) )
			{
				using ( SuspendRedraw() )
				{
					view.ForEachAttachment(attachment =>
					{
						attachment.Offset(e.Offset().ToVector3(), ModeKind.Hidden);
						NotifyChanged(attachment, ChangeKind.Appearance, true);
					});
					NotifyChanged(view, ChangeKind.Appearance, true);
				}
			}

			// The batch ends whenever the stack is empty at this point, including an end event
			// that had no matching begin.
			if ( m_transactionStack.Count == 0 )
			{
				EndBatch();
			}
		}

		//=========================================================================
		private void model_TravelDistanceSet(object sender, ObjectDefinition.TravelDistanceEventArgs e)
		{
			// The distance is stored even when it is zero, but the appearance is redrawn only for
			// a non-zero distance.
			DataSourceInfo view;
			if ( m_singleElementViews.TryGetValue(e.Element(), out view) )
			{
				using ( SuspendRedraw() )
				{
					view.SetTravelDistance(e.Distance());

					if ( e.Distance() != 0d )
					{
						NotifyChanged(view, ChangeKind.Appearance, true);
					}
				}
			}
		}

		//=========================================================================
		private void model_ProgressOnPath(object sender, ObjectDefinition.ProgressChangedEventArgs e)
		{
			// Nothing happens unless the element has moved; an element view takes precedence and
			// returns early, and otherwise a link view is updated.
			if ( e.HasMoved() && m_singleElementViews.ContainsKey(e.Element()) )
			{
				DataSourceInfo view = m_singleElementViews[e.Element()];
				view.UpdateProgress();
				NotifyChanged(view, ChangeKind.Appearance, true);
				return;
			}

			if ( e.HasMoved() )
			{
				RouteLink link = e.Element() as RouteLink;
				ConnectorView connectorView;
				if ( link != null && m_connectorViews.TryGetValue(link, out connectorView) )
				{
					// The link view takes the progress from the event, then it and each connected
					// link view are redrawn.
					connectorView.ApplyProgress(e);
					NotifyChanged(connectorView, ChangeKind.Appearance, true);

					// Apply the update to the connected links as well
					foreach ( ConnectorView connected in ConnectedViews(link) )
					{
						NotifyChanged(connected, ChangeKind.Appearance, true);
					}
				}
			}
		}

		//=========================================================================
		private void model_ElementsRemoved(object sender, ObjectDefinition.ElementInfoBase e)
		{
			// An element view is refreshed and then deleted; a link is looked up only when the
			// element has no element view.
			if ( m_singleElementViews.ContainsKey(e.Element()) )
			{
				DataSourceInfo view = m_singleElementViews[e.Element()];
				Refresh(view);
				DeleteObject(view, true);
				return;
			}

			if ( e.Element() is RouteLink && m_connectorViews.ContainsKey(e.Element() as RouteLink) )
			{
				ConnectorView connectorView = m_connectorViews[e.Element() as RouteLink];
				Refresh(connectorView);
				DeleteObject(connectorView, true);
			}
		}

		//=========================================================================
		private RemovalRecord RemoveView(IExportContext2 element)
		{
			// Deactivates the view and detaches its attachments, storing each detach record, the
			// view's key and the view in one ObjectRemovalRecord so the element-added handler can
			// restore them. The key is cleared and the dictionary entry removed; null means the
			// element had no view.
			if ( m_singleElementViews.ContainsKey(element) )
			{
				DataSourceInfo view = m_singleElementViews[element];
				// Deactivate is not the default delete kind, so OnObjectRemoving leaves the
				// attachment list of the view intact and ForEachAttachment below still finds them.
				OnObjectRemoving(view, DeleteKind.Deactivate);
				view.Deactivate();
				base.Remove(view);

				List<RemovalRecord> removals = new List<RemovalRecord>();
				view.ForEachAttachment(attachment => removals.Add(DetachObject(attachment, DeleteKind.Detach)));
				string key = base.GetObjectKey(view);
				SetObjectKey(view, null);
				m_singleElementViews.Remove(element);
				OnObjectRemoved(view, DeleteKind.Deactivate);
				return new ObjectRemovalRecord(view, key, removals);
			}

			return null;
		}

		//=========================================================================
		private RemovalRecord RemoveConnectorView(RouteLink link)
		{
			// The link must have a view, as the indexer throws otherwise; the connected views are
			// read lazily only after the entry is removed, and the record has no child records.
			IEnumerable<ConnectorView> connected = ConnectedViews(link);
			ConnectorView view = m_connectorViews[link];
			OnObjectRemoving(view, DeleteKind.Deactivate);
			base.Remove(view);
			string key = base.GetObjectKey(view);
			SetObjectKey(view, null);
			m_connectorViews.Remove(link);
			// Runs after the link has left m_connectorViews, so agents found only on that link are
			// released.
			PruneAgentInstances();
			OnObjectRemoved(view, DeleteKind.Deactivate);
			foreach ( ConnectorView other in connected )
			{
				NotifyChanged(other, ChangeKind.Appearance, true);
			}

			return new ObjectRemovalRecord(view, key, null);
		}

		//=========================================================================
		// Keeps the removed view with the element, so it can be reused
		//=========================================================================
		private void model_ElementsDeactivating(object sender, ObjectDefinition.ElementAddedEventArgs e)
		{
			// With updates suspended, stores the removal record in the event data under the GUID,
			// where the element-added handler looks for it.
			using ( SuspendUpdates() )
			{
				if ( m_singleElementViews.ContainsKey(e.Element()) )
				{
					e.SetData(QueueInstanceSetGUID, RemoveView(e.Element()));
				}
				else
				{
					RouteLink link = e.Element() as RouteLink;
					if ( link != null && m_connectorViews.ContainsKey(link) )
					{
						e.SetData(QueueInstanceSetGUID, RemoveConnectorView(link));
						// ToArray takes the connected views at this point, after the link view has
						// been removed; each then recalculates its endpoints and is redrawn.
						foreach ( ConnectorView connected in ConnectedViews(link).ToArray() )
						{
							connected.RefreshEndpoints();
							NotifyChanged(connected, ChangeKind.Appearance, true);
						}
					}
				}

				base.InvalidateLayout();
			}
		}

		//=========================================================================
		// Copies the visuals of the source view to the target view
		//=========================================================================
		private void model_TransforationTypeChanged(object sender, ObjectDefinition.TransformationChangedEventArgs e)
		{
			// Copies only when the event asks for it and both elements have a view; display
			// options, label, description and symbols all come from the source.
			if ( !e.ShouldCopy() )
				return;

			using ( SuspendUpdates() )
			{
				DataSourceInfo source = GetViewFor(e.Source());
				DataSourceInfo target = GetViewFor(e.Target());
				if ( source == null || target == null )
					return;

				target.DisplayOptions = source.DisplayOptions;
				target.SetLabel(source.GetLabel());
				target.SetDescription(source.GetDescription());

				// The target's symbol count is matched to the source's by adding or removing its
				// last symbols; a source with 3 and a target with 1 adds two symbols.
				while ( source.SymbolCount() > target.SymbolCount() )
				{
					target.AddSymbol();
				}

				while ( source.SymbolCount() < target.SymbolCount() )
				{
					target.RemoveLastSymbol();
				}

				for ( System.Int32 index = 0; index < source.SymbolCount(); index++ )
				{
					// Each symbol is set at the index made current first, with a new list copied
					// from the source's surface materials.
					target.SetCurrentSymbolIndex(index);
					SymbolInstance symbolInstance = source.Symbols()[index];
					target.SetSymbol(symbolInstance.Symbol, null, new System.Collections.Generic.List<SurfacePathDecoration>(symbolInstance.GetSurfaceMaterialList()));
				}

				// Copy the selected symbol
				target.SetCurrentSymbolIndex(source.Symbols().IndexOf(source.CurrentSymbol));
			}
		}

		//=====================================================================
		private void model_IsStackedChanged(object sender, ObjectDefinition.StackedChangedEventArgs e)
		{
			// Updates stacking, then redraws; elements without a view are ignored.
			DataSourceInfo view = GetViewFor(e.Element());
			if ( view != null )
			{
				view.UpdateStacking();
				NotifyChanged(view, ChangeKind.Appearance, true);
			}
		}

		//=====================================================================
		private void model_FacilityLocationChanged(object sender, ObjectDefinition.ElementInfoBase e)
		{
			// Only the appearance is redrawn; elements without a view are ignored.
			DataSourceInfo view = GetViewFor(e.Element());
			if ( view != null )
			{
				NotifyChanged(view, ChangeKind.Appearance, true);
			}
		}

		private void model_RunSpaceChanged(object sender, ObjectDefinition.RunSpaceChangedEventArgs e)
		{
			// An element view takes precedence; a link view is updated only when the element has
			// no element view.
			if ( m_singleElementViews.ContainsKey(e.Element()) )
			{
				m_singleElementViews[e.Element()].UpdateRunSpace(e.RunSpace(), e.IsActive());
				return;
			}

			if ( e.Element() is RouteLink && m_connectorViews.ContainsKey(e.Element() as RouteLink) )
			{
				m_connectorViews[e.Element() as RouteLink].UpdateRunSpace(e.RunSpace(), e.IsActive());
			}
		}

		//=====================================================================
		private void model_ProcessAdded(object sender, ObjectDefinition.ProcessAddedEventArgs e)
		{
			// Adding a process only changes the layout.
			base.InvalidateLayout();
		}

		//=====================================================================
		private void model_ProcessRemoved(object sender, ObjectDefinition.ProcessAddedEventArgs e)
		{
			// When the removed process is a network it also leaves the shown networks, which
			// redraws their links.
			if ( e.ModelElement() is NetworkElement )
			{
				RemoveNetwork((NetworkElement) e.ModelElement());
			}

			base.InvalidateLayout();
		}

		//=====================================================================
		/// <summary>
		/// The geometry of a link has changed.
		/// </summary>
		private void model_LinkChanged(object sender, ObjectDefinition.ElementInfoBase e)
		{
			// The element must be a RouteLink, as the cast throws otherwise; links without a view
			// are ignored.
			RouteLink link = (RouteLink) e.Element();
			ConnectorView view = null;
			if ( m_connectorViews.TryGetValue(link, out view) )
			{
				view.UpdateVertices();

				// During an active run the link's graphics are updated with the site objects run
				// space, and agent populations are placed again when the link's run space is
				// ending.
				if ( ParentModel().HasActiveRun() )
				{
					DisplayInstance display = base.GetDisplay(view);
					if ( display != null )
					{
						display.UpdateGraphics(UpdateReason.Deferred, Display, this, Vector3.UNIT_SCALE, null, ParentModel().currentRun.SiteObjectsRunSpace(), AnimationUpdateContext);
					}

					LinkElement2 runSpace = ( (ModelElement) link ).FindRunSpace(ParentModel().currentRun.SiteObjectsRunSpace()) as LinkElement2;
					if ( runSpace != null && runSpace.IsEnding() )
					{
						PlaceAgentPopulations();
					}
				}

				NotifyChanged(view, ChangeKind.Appearance, true);

				// Apply the update to the connected links as well
				foreach ( ConnectorView connected in ConnectedViews(e.Element() as RouteLink) )
				{
					// Connected links recalculate their endpoints, since they meet the changed
					// link.
					connected.RefreshEndpoints();
					NotifyChanged(connected, ChangeKind.Appearance, true);
				}

				// If the number of vertices has changed, the selected link has to be redrawn
				if ( Selection().Contains(view) )
				{
					// A null vertex array counts as zero vertices; the selected view is redrawn
					// only when its vertex count differs.
					if ( base.GetVertexCount(view) != ( link.vertices?.Length ?? 0 ) )
					{
						RedrawObject(view, null);
					}
				}
			}
		}

		//=====================================================================
		/// <summary>
		/// A link was just moved.
		/// </summary>
		private void model_LinkMoved(object sender, ObjectDefinition.ElementInfoBase e)
		{
			// Only links with a view are redrawn.
			RouteLink link = e.Element() as RouteLink;
			ConnectorView view;
			if ( link != null && m_connectorViews.TryGetValue(link, out view) )
			{
				NotifyChanged(view, ChangeKind.Appearance, true);
			}
		}

		//=====================================================================
		/// <summary>
		/// A node was just moved to a new location.
		/// </summary>
		private void model_ElementMoved(object sender, ObjectDefinition.ElementInfoBase e)
		{
			// Only FacilityNode elements are handled; other moved elements are ignored here.
			if ( e.Element() is FacilityNode )
			{
				DataSourceInfo view = GetViewFor(e.Element());
				if ( view != null )
				{
					NotifyChanged(view, ChangeKind.Appearance, true);
				}
			}
		}
		#endregion

		#region Agents
		//=====================================================================
		/// <summary>
		/// Releases the graphics of the agents which are no longer on any link.
		/// </summary>
		private void PruneAgentInstances()
		{
			// Every displayed agent starts as an orphan and each traveler found on any shown link
			// is taken out; the rest with graphics are released. For example, displayed {a, b, c}
			// with travelers {a, c} releases b only. Nothing happens without an active run.
			if ( ParentModel().HasActiveRun() )
			{
				List<PopulationAgent> orphans = new List<PopulationAgent>(m_displayedAgents);
				RouteLink.VertexVisitor visitor = (traveler, location, direction, vertices) => orphans.Remove((PopulationAgent) traveler);
				foreach ( RouteLink link in m_connectorViews.Keys )
				{
					link.ForEachTraveler((Storage.ObjectRunSpace) ParentModel().currentRun.SiteObjectsRunSpace(), visitor, Direction3D.Zero, null);
				}

				foreach ( PopulationAgent agent in orphans )
				{
					DisplayHost host;
					if ( m_activeAgentInstances.TryGetValue(agent, out host) )
					{
						m_activeAgentInstances.Remove(agent);
						m_displayedAgents.Remove(agent);
						// The agent's index goes with its graphics, so GetIndex no longer finds it
						// directly.
						IndexMap.Remove((Storage.ObjectRunSpace) agent);
						host.ReleaseGraphics();
					}
				}
			}
		}

		//=====================================================================
		/// <summary>
		/// The graphics shown for <paramref name="agent"/>, if any.
		/// </summary>
		internal DisplayHost GetGraphicsFor(PopulationAgent agent)
		{
			// Returns null for an agent that has no graphics.
			DisplayHost host = null;
			if ( m_activeAgentInstances.TryGetValue(agent, out host) )
			{
				return host;
			}

			return null;
		}

		//=====================================================================
		public IVisualTransform GetAgentDisplay(PopulationAgent agent)
		{
			// First try one we are showing
			DisplayHost host = null;
			// Looks in three places in order: this view's own host for the agent, then the
			// displays held by the other hosts, then every display of the model.
			if ( m_activeAgentInstances.TryGetValue(agent, out host) )
			{
				return host.GetPrimaryDisplay();
			}

			// Then try to find it within the shown agents
			foreach ( DisplayHost other in m_activeAgentInstances.Values )
			{
				IVisualTransform display = other.FindDisplayForAgent(agent);
				if ( display != null )
				{
					return display;
				}
			}

			// Then ask the displays of the model
			foreach ( IAgentDisplayProvider provider in System.Linq.Enumerable.OfType<IAgentDisplayProvider>((System.Collections.IEnumerable) CollectionHelper.Flatten<DisplayInstance>(Displays(), display => display.ChildDisplays)) )
			{
				// The displays and all their child displays are flattened and only those able to
				// give an agent display are asked.
				IVisualTransform display = provider.DisplayForAgent(agent);
				if ( display != null )
				{
					return display;
				}
			}

			return null;
		}

		//=====================================================================
		private Dictionary<Storage.ObjectRunSpace, System.Int32> IndexMap
		{
			// Recreates the dictionary if the field is null, so callers need no null check.
			get
			{
				if ( m_indexes == null )
				{
					m_indexes = new Dictionary<Storage.ObjectRunSpace, System.Int32>();
				}

				return m_indexes;
			}
		}

		//=====================================================================
		internal void SetIndex(Storage.ObjectRunSpace runSpace, System.Int32 index)
		{
			// Overwrites any index already stored for the run space.
			IndexMap[runSpace] = index;
		}

		//=====================================================================
		internal System.Int32 GetIndex(Storage.ObjectRunSpace runSpace)
		{
			// Returns the stored index, else the index of the source entity when both share a
			// definition, cached for next time; -1 means none. For example, a clone of an entity
			// with index 4 gets 4 and stores it.
			System.Int32 index = 0;
			if ( IndexMap.TryGetValue(runSpace, out index) )
			{
				return index;
			}

			// Look up the source entity, if it has the same definition
			TravelingEntity traveler = runSpace as TravelingEntity;
			if ( traveler != null )
			{
				TravelingEntity source = traveler.GetSourceEntity();
				if ( source != null && source.ElementDefinition == traveler.ElementDefinition )
				{
					// Recurses along the chain of source entities until one has an index or the
					// chain ends.
					System.Int32 sourceIndex = GetIndex((Storage.ObjectRunSpace) source);
					if ( sourceIndex != -1 )
					{
						IndexMap[runSpace] = sourceIndex;
						return sourceIndex;
					}
				}
			}

			return -1;
		}

		//=====================================================================
		private void model_RunSpaceDestroyed(object sender, ObjectDefinition.RunSpaceDestroyedEventArgs e)
		{
			// Drops the destroyed run space's index and extra data, so neither outlives it.
			if ( IndexMap.ContainsKey((Storage.ObjectRunSpace) e.RunSpace()) )
			{
				IndexMap.Remove((Storage.ObjectRunSpace) e.RunSpace());
			}

			if ( m_verbVisualProperties.ContainsKey((Storage.ObjectRunSpace) e.RunSpace()) )
			{
				m_verbVisualProperties.Remove((Storage.ObjectRunSpace) e.RunSpace());
			}
		}

		//=========================================================================
		internal ContextStack GetAnimationContext()
		{
			// The same context is returned by AnimationUpdateContext; it places agents through
			// PlaceAgent.
			return m_drawingContext;
		}

		/// <summary>
		/// Helps communicate animation offset.
		/// </summary>
		protected override ContextStack AnimationUpdateContext
		{
			get
			{
				return m_drawingContext;
			}
		}

		//=====================================================================
		/// <summary>
		/// Find the view, if any, of the model which holds the specified object.
		/// </summary>
		public static NetworkModelView FindOwnerView(IExportContext2 element)
		{
			// Null when the element or its parent is null, or the parent's primary context is not
			// a NetworkModelView.
			NetworkModelView view = null;
			if ( element != null && element.Parent != null )
			{
				view = element.Parent.GetPrimaryContext() as NetworkModelView;
			}

			return view;
		}

		/// <summary>
		/// Elements of this definition are looked up here; others go to the view of their own
		/// parent, which gives null when that parent has no NetworkModelView.
		/// </summary>
		public DataSourceInfo ResolveView(IExportContext2 element)
		{
			if ( element.Parent == base.Definition() )
			{
				return GetViewFor(element);
			}

			return FindView(element);
		}

		public static DataSourceInfo FindView(IExportContext2 element)
		{
			NetworkModelView view = FindOwnerView(element);
			if ( view != null )
			{
				return view.GetViewFor(element);
			}

			return null;
		}

		private bool ShouldShowAgent(PopulationAgent agent)
		{
			// An agent that is not a TravelingEntity is always shown.
			TravelingEntity traveler = agent as TravelingEntity;
			if ( traveler != null )
			{
				// A tracked agent at zero speed is hidden when its pending link is missing or has
				// zero height or width.
				if ( traveler.IsTracked() && agent.ShouldReportStatistics().Speed() == 0d )
				{
					if ( traveler.GetPendingLink() == null || traveler.GetPendingLink().SizeHeight() == 0d || traveler.GetPendingLink().SizeWidth() == 0d )
					{
						return false;
					}
				}

				// An untracked agent at zero speed is hidden when it has a primary inlet.
				if ( !traveler.IsTracked() && agent.ShouldReportStatistics().Speed() == 0d && traveler.HasPrimaryInlet() )
				{
					return false;
				}
			}

			return true;
		}

		//=====================================================================
		/// <summary>
		/// Places the graphics of an agent shown on a link.
		/// </summary>
		private void PlaceAgent(PopulationAgent agent, LocationData location, Vector3 offset, Quaternion rotation, LocationData[] vertices, DisplayGroup group)
		{
			// Called for each placed agent; a new agent gets a host and is marked as displayed,
			// and one already shown is taken out of the frame's set so the finish handler does not
			// release it.
			if ( !ShouldShowAgent(agent) )
				return;

			DisplayHost host = null;
			if ( !m_activeAgentInstances.TryGetValue(agent, out host) )
			{
				// ResolveView is passed so the host can find the views of elements from other
				// definitions.
				host = new DisplayHost(agent.ElementDefinition as IExportContext2, Display, this, agent, group, vertices, ResolveView, true);
				m_activeAgentInstances[agent] = host;
				m_displayedAgents.Add(agent);
			}
			else if ( m_agentInstancesWithGraphicsInstances != null )
			{
				// Still shown, so it isn't released at the end of the frame
				m_agentInstancesWithGraphicsInstances.Remove(agent);
			}

			TravelingEntity traveler = agent as TravelingEntity;
			if ( traveler != null && traveler.IsTracked() && traveler.GetPendingLink() != null )
			{
				// A tracked agent with a pending link uses that link's vertices shifted by the
				// offset instead of the vertices given.
				vertices = ( traveler.GetPendingLink().ElementDefinition as RouteLink ).GetAllVertices().Select(vertex => vertex + PointFormatter.ToLocation(offset)).ToArray();
			}

			host.UpdateDisplay(Display, this, Vector3.UNIT_SCALE, vertices, group, (Storage.ObjectRunSpace) agent, GetAnimationContext());

			if ( host.GetPrimaryDisplay() != null )
			{
				// The position is the location plus the offset, and the orientation is the given
				// rotation.
				host.GetPrimaryDisplay().SetPosition(PointFormatter.ToVector(location) + offset);
				host.GetPrimaryDisplay().SetOrientation(rotation);
			}
		}

		//=====================================================================
		private void run_Created(ModelRun run)
		{
			// The tracker needs the run's site objects run space, so it is made only when a
			// current run exists.
			if ( ParentModel() != null && ParentModel().currentRun != null )
			{
				// Can't initialize before the run space is
				m_explorerViewCameraInfo = new AgentPopulationTracker(ParentModel().currentRun.SiteObjectsRunSpace(), this);
			}

			GeometryDisplay.InitializeRandom();

			// When agent instances are hidden, the element views are kept for the run.
			if ( !ShowAgentInstances() )
			{
				KeepObjectsDuringRun();
			}
		}

		//=====================================================================
		internal void ForgetLink(PopulationAgent agent)
		{
			// Takes the agent out of the displayed set and the frame's set, so neither pruning nor
			// the finish handler releases it; its host stays in m_activeAgentInstances.
			m_displayedAgents.Remove(agent);
			if ( m_agentInstancesWithGraphicsInstances != null )
			{
				m_agentInstancesWithGraphicsInstances.Remove(agent);
			}
		}

		//=====================================================================
		internal void MarkLinkChanged(PopulationAgent agent)
		{
			// Only an agent that still has graphics goes back into the displayed set.
			if ( m_activeAgentInstances.ContainsKey(agent) )
			{
				m_displayedAgents.Add(agent);
			}
		}

		//=====================================================================
		/// <summary>
		/// Smooth the transition in animation speed. Default is true.
		/// </summary>
		public bool IsSmoothAnimation()
		{
			return m_smoothAnimation;
		}

		public void SetSmoothAnimation(bool smooth)
		{
			m_smoothAnimation = smooth;
		}

		//=====================================================================
		/// <summary>
		/// Enable optimizations to better support animations within extremely large coordinate spaces. Default is false.
		/// </summary>
		public bool IsLargeWorldOptimized()
		{
			return m_largeWorldSpaceOptimization;
		}

		public void SetLargeWorldOptimized(bool optimized)
		{
			m_largeWorldSpaceOptimization = optimized;
		}

		//=====================================================================
		private void run_FrameStarted(object sender, EventArgs e)
		{
			// Copies the displayed agents; PlaceAgent takes out each one it places, leaving those
			// not placed this frame.
			if ( Display == null )
				return;

			m_agentInstancesWithGraphicsInstances = new HashSet<PopulationAgent>(m_displayedAgents);
		}

		//=====================================================================
		private void run_FrameEnded(object sender, EventArgs e)
		{
			if ( Display == null )
				return;

			// Agents are placed first, then the timeline is advanced to the run's clock.
			PlaceAgentPopulations();

			if ( ParentModel().currentRun != null )
			{
				AnimationTimeline().Update(ParentModel().currentRun.Clock());
			}
		}

		private void PlaceAgentPopulations()
		{
			// Each call places agents through a new ContextStack bound to PlaceAgent rather than
			// m_drawingContext.
			if ( m_explorerViewCameraInfo != null )
				m_explorerViewCameraInfo.PlaceAgents(new ContextStack(PlaceAgent), Vector3.ZERO, null);
		}

		//=====================================================================
		// Releases the agents which were not placed during the frame
		//=====================================================================
		private void run_Finished(object sender, EventArgs e)
		{
			if ( Display == null )
				return;

			// Releases the agents still left in the frame's set, then clears the set; nothing is
			// released when no frame has started.
			if ( m_agentInstancesWithGraphicsInstances != null )
			{
				foreach ( PopulationAgent agent in m_agentInstancesWithGraphicsInstances )
				{
					DisplayHost host;
					if ( m_activeAgentInstances.TryGetValue(agent, out host) && host != null )
					{
						m_activeAgentInstances.Remove(agent);
						m_displayedAgents.Remove(agent);
						host.ReleaseGraphics();
					}
				}

				m_agentInstancesWithGraphicsInstances = null;
			}
		}

		private void ReleaseAgentInstances()
		{
			// Releases all agent graphics and clears the hosts, but leaves m_displayedAgents as it
			// is.
			foreach ( System.Collections.Generic.KeyValuePair<PopulationAgent, DisplayHost> entry in m_activeAgentInstances )
			{
				entry.Value.ReleaseGraphics();
			}

			m_activeAgentInstances.Clear();
		}
		#endregion

		#region General methods
		public override bool SelectedObjectsCanBeDeleted
		{
			get
			{
				// Deletion is refused when any selected element view belongs to an element that
				// has a parent object.
				if ( Selection().AnyMatch(item => ( item as DataSourceInfo )?.GetElement()?.GetParentObject() != null) )
				{
					return false;
				}

				return base.SelectedObjectsCanBeDeleted;
			}
		}

		protected override void ClearExistingObjects()
		{
			// Agent graphics are released after the base has cleared its objects.
			base.ClearExistingObjects();

			ReleaseAgentInstances();
		}

		private void run_Ending(object sender, EventArgs e)
		{
			// Graphics are released while the run is ending; the ended handler then clears the
			// remaining run state.
			ReleaseAgentInstances();
		}

		//=====================================================================
		private void run_Ended(object sender, EventArgs e)
		{
			// Clears all per-run state: hosts, displayed agents, indexes, tracker, timeline, extra
			// data and kept objects.
			m_activeAgentInstances.Clear();
			m_displayedAgents.Clear();
			IndexMap.Clear();
			DisposeCameraInfo();
			AnimationTimeline().Reset();
			m_verbVisualProperties.Clear();

			DisposeKeptObjects();
		}

		//=====================================================================
		private void DisposeCameraInfo()
		{
			if ( m_explorerViewCameraInfo != null )
			{
				m_explorerViewCameraInfo.Dispose();
				m_explorerViewCameraInfo = null;
			}
		}

		//=========================================================================
		/// <summary>
		/// Resolves a link or an object to its view.
		/// </summary>
		private void model_ResolveObject(object sender, ModelSession.ExperimentResolveEventArgs e)
		{
			// Cancels the default resolution and hands back this view's visual for the link or
			// element; the replacement is null when there is no view.
			if ( e.GetTarget() is RouteLink )
			{
				e.SetCancelled(true);
				e.Replacement = (IGridObject) GetNodeView(e.GetTarget() as RouteLink);
				return;
			}

			if ( e.GetTarget() is IExportContext2 )
			{
				e.SetCancelled(true);
				e.Replacement = (IGridObject) GetViewFor(e.GetTarget() as IExportContext2);
			}
		}

		//=====================================================================
		protected override System.Int32 SortValueFor(System.Object item)
		{
			// Links sort lowest at 0, then nodes at 1, attached items at 2 and other element views
			// at 3; any other item uses the base value.
			if ( item is ConnectorView )
			{
				return 0; // Draw links under nodes
			}

			if ( item is DataSourceInfo )
			{
				if ( ( item as DataSourceInfo ).GetElement() is FacilityNode )
				{
					return 1;
				}

				return 3; // Objects on top
			}

			if ( item is AttachableObject && ( item as AttachableObject ).IsAttached )
			{
				return 2;
			}

			return base.SortValueFor(item);
		}

		protected override void OnObjectAdded(IDisplayContainer item)
		{
			// An attachable item with a target joins the attachments of its target's view, which
			// later drive offsets, removal and reactivation.
			AttachableObject attachable = item as AttachableObject;
			if ( attachable != null && attachable.AttachedObject != null )
			{
				DataSourceInfo view = GetViewFor(attachable.AttachedObject);
				if ( view != null )
				{
					view.AddAttachment(item);
				}
			}

			base.OnObjectAdded(item);
		}

		protected override void OnObjectRemoving(IDisplayContainer item, DeleteKind kind)
		{
			AttachableObject attachable = item as AttachableObject;
			// Only the default delete kind detaches the item from its target's view; deactivation
			// and detach keep it listed so it can be restored.
			if ( attachable != null && kind == default(DeleteKind) && attachable.AttachedObject != null )
			{
				DataSourceInfo view = GetViewFor(attachable.AttachedObject);
				if ( view != null )
				{
					view.RemoveAttachment(item);
				}
			}

			base.OnObjectRemoving(item, kind);
		}

		//=========================================================================
		public override ActiveVisual CreateQueue(List<Vector3> points, bool select)
		{
			// The new queue is added through AddItem, which also decides whether it is selected.
			return AddItem<ActiveVisual>(new ActiveVisual(points, this), select);
		}

		//=====================================================================
		public ActiveVisual CreateQueueView(List<Vector3> points, DataSourceInfo view, string name)
		{
			// The queue is attached to the view's element before it is added, so OnObjectAdded can
			// find its target.
			ActiveVisual queue = new ActiveVisual(points, this, name);
			queue.SetAttachedObject(view.GetElement());
			return Add<ActiveVisual>(queue);
		}

		//=====================================================================
		public StatusLabel CreateLinkView(Vector3 start, Vector3 end, DataSourceInfo view)
		{
			// The target is set in the initializer, before Add, so it is in place when
			// OnObjectAdded runs.
			return Add<StatusLabel>(new StatusLabel(start, end, this)
			{
				AttachedTarget = view.GetElement()
			});
		}

		//=====================================================================
		public StatusTableObject CreateRouteView(Vector3 start, Vector3 end, DataSourceInfo view)
		{
			return Add<StatusTableObject>(new StatusTableObject(start, end, this)
			{
				AttachedTarget = view.GetElement()
			});
		}

		//=====================================================================
		public StatusChartPlot CreateLabelView(Vector3 start, Vector3 end, DataSourceInfo view)
		{
			StatusChartPlot plot = new StatusChartPlot(start, end, this);
			plot.SetAssociatedObjectInstance(view.GetElement());
			// The plot starts with an empty title and empty axis labels.
			plot.SetTitle(System.String.Empty);
			plot.SetXAxisLabel(System.String.Empty);
			plot.SetYAxisLabel(System.String.Empty);
			return Add<StatusChartPlot>(plot);
		}

		//=====================================================================
		public StatusChartDisplay CreateAnnotationView(Vector3 start, Vector3 end, DataSourceInfo view, System.String title)
		{
			// The chart is attached to the view's element before Add, like the other status views.
			StatusChartDisplay chart = new StatusChartDisplay(start, end, (ChartContext) this, title);
			chart.SetAssociatedObject(view.GetElement());
			return Add<StatusChartDisplay>(chart);
		}

		//=====================================================================
		public StatusChartBar CreateCalloutView(Vector3 start, Vector3 end, DataSourceInfo view, System.String title)
		{
			StatusChartBar chart = new StatusChartBar(start, end, (ChartContext) this, title);
			chart.BindAssociatedObject(view.GetElement());
			return Add<StatusChartBar>(chart);
		}

		//=====================================================================
		public CircleGauge CreateArcView(Vector3 start, Vector3 end, DataSourceInfo view)
		{
			return Add<CircleGauge>(new CircleGauge(start, end, this)
			{
				AttachedTarget = view.GetElement()
			});
		}

		//=====================================================================
		public LinearGauge CreateSegmentView(Vector3 start, Vector3 end, DataSourceInfo view)
		{
			return Add<LinearGauge>(new LinearGauge(start, end, this)
			{
				AttachedTarget = view.GetElement()
			});
		}

		//=====================================================================
		public RichLabel CreateShapeView(Vector3 start, Vector3 end, DataSourceInfo view)
		{
			return Add<RichLabel>(new RichLabel(start, end, this)
			{
				attachedTarget = view.GetElement()
			});
		}

		//=====================================================================
		public StackedBarObject CreateBoxView(Vector3 start, Vector3 end, DataSourceInfo view)
		{
			StackedBarObject bar = new StackedBarObject(start, end, this);
			bar.SetAttachedTo(view.GetElement());
			return Add<StackedBarObject>(bar);
		}

		//=====================================================================
		public StatusIndicator CreateCircleView(Vector3 start, Vector3 end, DataSourceInfo view)
		{
			StatusIndicator indicator = new StatusIndicator(start, end, this);
			indicator.SetAttachedObject(view.GetElement());
			return Add<StatusIndicator>(indicator);
		}

		//=====================================================================
		/// <summary>
		/// The run space of the site objects, if a run is active.
		/// </summary>
		public Storage.ObjectRunSpace ObjectRunSpace
		{
			get
			{
				// Null when no run is active.
				if ( ParentModel().HasActiveRun() )
				{
					return ParentModel().currentRun.SiteObjectsRunSpace();
				}

				return null;
			}
		}

		//=====================================================================
		/// <summary>
		/// Describes the view or view legend which uses the specified hot key.
		/// </summary>
		public System.String FindItemByKey(System.String hotKey)
		{
			// Named views are searched before view legends, and the first match wins; null means
			// no item uses the key.
			NamedView view = Views().FirstOrDefault(item => item.HotKey == hotKey);

			if ( view != null )
			{
				return System.String.Format(ResourceStrings.ViewHotKeyFormat(), hotKey, view.Name);
			}

			ViewLegend legend = ViewLegendList().FirstOrDefault(item => item.HotKey == hotKey);

			if ( legend != null )
			{
				return System.String.Format(ResourceStrings.LegendHotKeyFormat(), hotKey, legend.Name);
			}

			return null;
		}

		/// <summary>
		/// The named views of this view.
		/// </summary>
		public IList<NamedView> Views()
		{
			// Created on first use, so a view with no named views has no list until one is asked
			// for.
			if ( m_viewsList == null )
			{
				m_viewsList = new NamedViewBindingList(this);
			}

			return m_viewsList;
		}

		/// <summary>
		/// Returns a name for a new view that does not conflict with any existing view.
		/// </summary>
		public System.String NextViewName()
		{
			// Counts up from the current view count until a name is free. For example, with views
			// named View0 and View2 the count is 2, View2 is taken, and View3 is returned; with no
			// views the result is View0.
			System.String prefix = "View";
			System.String name = null;
			System.Int32 count = Views().Count;

			while ( FindNamedView(name = prefix + count.ToString()) != null )
			{
				count++;
			}

			return name;
		}

		private NamedView FindNamedView(System.String name)
		{
			return Views().FirstOrDefault(view => view.Name == name);
		}

		//=========================================================================
		internal void OnViewAdded(NamedView view, System.Int32 index)
		{
			// Each view change refreshes every legend, whatever the view or index.
			foreach ( ViewLegend legend in ViewLegendList() )
			{
				legend.Refresh(); // Settings refreshed, re-apply
			}
		}

		//=========================================================================
		internal void OnViewChanged(NamedView view)
		{
			foreach ( ViewLegend legend in ViewLegendList() )
			{
				legend.Refresh(); // Settings refreshed, re-apply
			}
		}

		//=========================================================================
		internal void OnViewRemoved(NamedView view)
		{
			foreach ( ViewLegend legend in ViewLegendList() )
			{
				legend.Refresh(); // Settings refreshed, re-apply
			}
		}

		//=========================================================================
		/// <summary>
		/// The view legends of this view.
		/// </summary>
		public ViewLegendCollection ViewLegendList()
		{
			// Created on first use; the XML checks call this, so the collection exists after any
			// save or load.
			if ( m_layerSetsList == null )
			{
				m_layerSetsList = new ViewLegendCollection(this);
			}

			return m_layerSetsList;
		}

		//=========================================================================
		public CameraControlElement ViewAnnotationList()
		{
			// Created on first use, like the other lists.
			if ( m_cameraControl == null )
			{
				m_cameraControl = new CameraControlElement(this);
			}

			return m_cameraControl;
		}
		#endregion

		#region Additional visual options
		//=====================================================================
		internal object GetExtraData(Storage.ObjectRunSpace runSpace, IChartDisplayOwner owner)
		{
			Dictionary<IChartDisplayOwner, object> properties = null;
			object value;

			// Null when the run space or owner is null or no value has been set for them.
			if ( runSpace != null && m_verbVisualProperties.TryGetValue(runSpace, out properties) && owner != null && properties.TryGetValue(owner, out value) )
			{
				return value;
			}

			return null;
		}

		//=====================================================================
		internal void SetExtraData(Storage.ObjectRunSpace runSpace, IChartDisplayOwner owner, System.Object value)
		{
			Dictionary<IChartDisplayOwner, object> properties = null;

			// The run space is a dictionary key and cannot be null; the inner dictionary is
			// created on first use and later values overwrite earlier ones.
			if ( !m_verbVisualProperties.TryGetValue(runSpace, out properties) )
			{
				properties = new Dictionary<IChartDisplayOwner, object>();
				m_verbVisualProperties[runSpace] = properties;
			}

			properties[owner] = value;
		}
		#endregion

		#region Copy and cut
		//=====================================================================
		public override System.Boolean CanCopy(IDeletable item)
		{
			// Element views can be copied only when the definition reports the element as a
			// writable object.
			if ( item is DataSourceInfo )
			{
				return base.Definition().IsWritableObject(( item as DataSourceInfo ).GetElement());
			}

			return base.CanCopy(item);
		}

		//=====================================================================
		public override System.Boolean CanCut(IDeletable item)
		{
			// Element views can be cut only when the definition reports the element as writable.
			if ( item is DataSourceInfo )
			{
				return base.Definition().IsWritableElement(( item as DataSourceInfo ).GetElement());
			}

			return base.CanCut(item);
		}

		//=====================================================================
		/// <summary>
		/// Decides whether an item is copied along with the selection.
		/// </summary>
		/// <param name="item">the item being potentially added</param>
		/// <param name="selection">the collection that will be added</param>
		/// <returns>Whether the item should be copied/added</returns>
		public override System.Boolean ShouldCopyWithSelectionSet(IDeletable item, ItemSet selection)
		{
			if ( !base.ShouldCopyWithSelectionSet(item, selection) )
			{
				return false;
			}

			// Attached items are copied with their object, not on their own
			AttachableObject attachable = item as AttachableObject;
			if ( attachable != null )
			{
				// An attachment is left out when its target's view is also in the selection, since
				// it is copied with that view.
				return !selection.AnyMatch(other =>
				{
					DataSourceInfo otherView = other as DataSourceInfo;
					return otherView != null && (object) otherView.GetElement() == (object) attachable.AttachedObject;
				});
			}

			DataSourceInfo view = item as DataSourceInfo;
			if ( view != null && view.GetElement() is FacilityNode )
			{
				FacilityNode node = view.GetElement() as FacilityNode;
				// A node is left out when the view of its parent object is also in the selection.
				if ( node.ParentObject != null && selection.AnyMatch(other =>
				{
					DataSourceInfo otherView = other as DataSourceInfo;
					return otherView != null && (object) otherView.GetElement() == (object) node.ParentObject;
				}) )
				{
					return false;
				}
			}

			return true;
		}

		//=====================================================================
		internal LicenseManager GetModelSettings()
		{
			// A new settings object is made from the definition's context on each call.
			return LicenseManager.Create(base.Definition().Context);
		}
		#endregion

		#region Xml support
		protected override IDeletable CreateReaderFromName(string nodeName, XmlReader reader, global::Xml.XmlReadContext context)
		{
			// The element is read first; flagged content that export rules forbid for a non-root
			// definition removes the instance, otherwise an existing view of the element is
			// returned, and all other cases fall back to the base reader.
			IExportContext2 element = IExportContext2.ReadInstance(reader, (global::Xml.XmlReadContext) context, base.Definition());
			if ( element != null )
			{
				if ( context.HasFlaggedContent() && !GetModelSettings().AllowsExport() && !( element.definition as ObjectDefinition ).IsRoot() )
				{
					base.Definition().RemoveObjectInstance(element).DoneWithObjects();
				}
				else if ( element is RouteLink )
				{
					ConnectorView connectorView = null;
					if ( m_connectorViews.TryGetValue((RouteLink) element, out connectorView) )
					{
						return connectorView;
					}
				}
				else
				{
					DataSourceInfo view = null;
					if ( m_singleElementViews.TryGetValue(element, out view) )
					{
						return view;
					}
				}
			}

			return base.CreateReaderFromName(nodeName, reader, context);
		}

		//=====================================================================
		protected override void AdditionalForEachChildObjectChangeListener(System.Action<IParentChangeListener> action)
		{
			// Passes each element view to the action before the base ones; link views are not
			// passed.
			if ( m_singleElementViews != null )
			{
				foreach ( System.Collections.Generic.KeyValuePair<IExportContext2, DataSourceInfo> entry in m_singleElementViews )
				{
					IParentChangeListener listener = entry.Value;
					if ( listener != null )
					{
						action(listener);
					}
				}
			}

			base.AdditionalForEachChildObjectChangeListener(action);
		}

		//=====================================================================
		internal void WriteObjectXml(XmlWriter writer, SymbolExportWriter context, IExportContext2 element)
		{
			// A link without a view writes nothing, while any other element without a view writes
			// an empty entry in its place.
			if ( element is RouteLink )
			{
				ConnectorView connectorView = null;
				if ( m_connectorViews.TryGetValue(element as RouteLink, out connectorView) )
				{
					connectorView.WriteXml(writer, context);
				}
			}
			else
			{
				DataSourceInfo view = null;

				if ( m_singleElementViews.TryGetValue(element, out view) )
				{
					view.WriteXml(writer, context);
				}
				else
				{
					DataSourceInfo.WriteEmptyXml(writer, context);
				}
			}
		}

		//=====================================================================
		internal System.Boolean ReadObjectXml(System.Xml.XmlReader reader, global::Xml.XmlReadContext context, IExportContext2 element)
		{
			// A link without a view reads nothing and gives false.
			if ( element is RouteLink )
			{
				ConnectorView connectorView = null;
				if ( m_connectorViews.TryGetValue(element as RouteLink, out connectorView) )
				{
					return connectorView.ReadXml(reader, context);
				}
			}
			else
			{
				DataSourceInfo view = null;

				if ( m_singleElementViews.TryGetValue(element, out view) )
				{
					return view.ReadXml(reader, context);
				}

				// This is reached only when no view exists yet; an excluded element gets no view
				// from CreateView, so for it nothing is read and false is returned.
				if ( !HasViewFor(element) && !IsExcluded(element) )
				{
					// Create the view, so the saved visual can be read into it
					SetViewPresence(element, true);
					// The recursion happens once, since the view made above is now found in the
					// dictionary.
					return ReadObjectXml(reader, context, element);
				}
			}

			return false;
		}

		//=====================================================================
		protected override System.Boolean HasAdditionalContentToWriteToXml
		{
			get
			{
				// These tests match the ones in WriteBodyToXml, so the two must be changed
				// together or the written content and this answer will differ.
				if ( base.HasAdditionalContentToWriteToXml ||
						 ( m_viewsList != null && m_viewsList.Count > 0 ) || ViewLegendList().Count > 0 ||
						 ( m_smoothAnimation != DefaultSmoothAnimation ) || ( IsLargeWorldOptimized() != DefaultLargeWorldOptimization ) ||
						 ShowAgentInstances() || ( MinimumNumberOfFramesToDisplayIdleAnimation != 0 ) )
				{
					return true;
				}

				return false;
			}
		}

		//=====================================================================
		/// <summary>
		/// True when the view holds items or settings to write with the model.
		/// </summary>
		public System.Boolean HasXMLToWrite
		{
			get
			{
				// True when the view holds items or has extra settings to write.
				return Items().Count > 0 || HasAdditionalContentToWriteToXml;
			}
		}

		//=====================================================================
		protected override void WriteBodyToXml(XmlWriter writer, SymbolExportWriter context)
		{
			// Writes the base body, then named views, then legends, then animation settings;
			// ReadBodyFromXml tries elements in the same order.
			base.WriteBodyToXml(writer, context);

			// Named views
			if ( m_viewsList != null && m_viewsList.Count > 0 )
			{
				writer.WriteStartElement(NamedViewsElement_1_0);

				foreach ( NamedView view in m_viewsList )
				{
					view.WriteXml(writer, context);
				}

				writer.WriteEndElement();
			}

			// View legends
			ViewLegendList().WriteXml(writer, context);

			// Animation settings
			if ( ( m_smoothAnimation != DefaultSmoothAnimation ) || ( IsLargeWorldOptimized() != DefaultLargeWorldOptimization ) || ShowAgentInstances() ||
					( MinimumNumberOfFramesToDisplayIdleAnimation != 0 ) )
			{
				writer.WriteStartElement(AnimationSetupElement_1_0);
				if ( m_smoothAnimation != DefaultSmoothAnimation )
				{
					XmlFormatter.WriteBoolAttribute(writer, "SmoothAnimation", m_smoothAnimation);
				}

				if ( IsLargeWorldOptimized() != DefaultLargeWorldOptimization )
				{
					XmlFormatter.WriteBoolAttribute(writer, "LargeWorldSpaceOptimization", IsLargeWorldOptimized());
				}

				if ( ShowAgentInstances() )
				{
					XmlFormatter.WriteBoolAttribute(writer, "ShowAgentInstancesWhileRunning", ShowAgentInstances());
				}

				if ( MinimumNumberOfFramesToDisplayIdleAnimation != 0 )
				{
					XmlFormatter.WriteIntAttributeIfChanged(writer, "MinimumNumberOfFramesToDisplayIdleAnimation", MinimumNumberOfFramesToDisplayIdleAnimation, 0);
				}

				writer.WriteEndElement();
			}
		}

		//=====================================================================
		protected override void ReadAttributesFromXml(System.Xml.XmlReader reader, global::Xml.XmlReadContext context)
		{
			// File versions set defaults after the base attributes and before the body, so an
			// AnimationSetup element can still override them. For example, a file of version 50
			// gets smooth animation off and agent instances shown unless its settings say
			// otherwise.
			base.ReadAttributesFromXml(reader, context);

			if ( context.GetFileVersion() < 67 )
			{
				// Before 67, smooth animation was off.
				m_smoothAnimation = false;
			}

			if ( context.GetFileVersion() < 90 )
			{
				// Before 90, agent instances were shown while running.
				SetShowAgentInstances(true);
			}
		}

		//=====================================================================
		protected override System.Boolean ReadBodyFromXml(System.Xml.XmlReader reader, global::Xml.XmlReadContext context)
		{
			// Returns true when the current element was consumed by the base or by one of the
			// readers tried in order below; false leaves the element to the caller.
			if ( base.ReadBodyFromXml(reader, context) )
			{
				return true;
			}

			// Named views
			if ( XmlFormatter.ReadSimpleElement(reader, NamedViewsElement_1_0, null, viewReader =>
			{
				NamedView view = NamedView.FromXml(reader, context, this);
				if ( view != null )
				{
					// Each named view read is added to the list.
					Views().Add(view);
					return true;
				}

				return false;
			}) )
			{
				return true;
			}

			// View legends
			if ( ViewLegendList().ReadXml(reader, context) )
			{
				return true;
			}

			// Animation settings
			if ( XmlFormatter.ReadSimpleElement(reader, AnimationSetupElement_1_0, settingsReader =>
			{
				// Each attribute is applied only when it is present, so settings absent from the
				// file keep their current values.
				XmlFormatter.ReadBoolAttribute(settingsReader, "SmoothAnimation", value => { m_smoothAnimation = value; });
				XmlFormatter.ReadBoolAttribute(settingsReader, "LargeWorldSpaceOptimization", value => { SetLargeWorldOptimized(value); });
				XmlFormatter.ReadBoolAttribute(settingsReader, "ShowAgentInstancesWhileRunning", value => { SetShowAgentInstances(value); });
				XmlFormatter.ReadBoolAttribute(settingsReader, "MinimumNumberOfFramesToDisplayIdleAnimation", (int value) => { base.SetMinimumIdleFrames(value); });
			}, null) )
			{
				return true;
			}

			return false;
		}
		#endregion

		#region Symbol
		protected override bool IncludeInSymbol(IDisplayContainer item, SymbolKind kind)
		{
			// For the default symbol kind only ExternalViewItems marked for the external view are
			// included; other kinds use the base rule.
			if ( kind == default(SymbolKind) )
			{
				ExternalViewItem externalItem = item as ExternalViewItem;
				return externalItem != null && externalItem.UseInExternalView;
			}

			return base.IncludeInSymbol(item, kind);
		}

		protected override void BuildAdditionalThingsIntoSymbol(ref Symbol symbol, SymbolKind kind)
		{
			// The owner view's symbol is built into the same symbol before this view's base
			// content, and that call goes on up the owner chain.
			if ( base.Definition().ParentFacility != null )
			{
				NetworkModelView ownerView = base.Definition().ParentFacility.GetPrimaryContext() as NetworkModelView;
				if ( ownerView != null )
				{
					ownerView.BuildSymbol(ref symbol, kind);
				}
			}

			base.BuildAdditionalThingsIntoSymbol(ref symbol, kind);
		}

		public Symbol GetSymbol()
		{
			// The External symbol is built once and reused until InvalidateSymbol clears it.
			if ( m_symbol == null )
			{
				BuildSymbol(ref m_symbol, SymbolKind.External);
			}

			return m_symbol;
		}

		protected override void InvalidateSymbol()
		{
			// Clearing the cache makes the next GetSymbol rebuild the symbol.
			m_symbol = null;

			base.InvalidateSymbol();
		}
		#endregion

		#region Symbol cache
		//=========================================================================
		/// <summary>
		/// Symbol used for agents.
		/// </summary>
		private Symbol AgentSymbol
		{
			get
			{
				// Created once per view with the flow configuration.
				if ( m_diffuse_agent == null )
				{
					// Can't be static, because it needs the model context.
					m_diffuse_agent = new Symbol(base.Definition().Context);
					Symbol.ConfigureFlow((ChartContext) m_diffuse_agent.GetModel());
				}

				return m_diffuse_agent;
			}
		}

		//=========================================================================
		/// <summary>
		/// Symbol used for all other run spaces.
		/// </summary>
		private Symbol DefaultSymbol
		{
			get
			{
				// Created once per view with the grid configuration.
				if ( m_diffuse_arrival == null )
				{
					// Can't be static, because it needs the model context.
					m_diffuse_arrival = new Symbol(base.Definition().Context);
					Symbol.ConfigureGrid((ChartContext) m_diffuse_arrival.GetModel());
				}

				return m_diffuse_arrival;
			}
		}

		internal Symbol GetSymbolFor(Storage.ObjectRunSpace runSpace)
		{
			// Agents get the flow symbol; every other run space gets the grid symbol.
			if ( runSpace is PopulationAgent )
			{
				return AgentSymbol;
			}

			return DefaultSymbol;
		}

		//=========================================================================
		private MaterialBase AgentMaterial
		{
			get
			{
				// Created once and reused for every agent.
				if ( m_attractor == null )
				{
					m_attractor = Symbol.CreateFlowMaterial();
				}

				return m_attractor;
			}
		}

		internal MaterialBase GetBundleFor(Storage.ObjectRunSpace runSpace)
		{
			// Only agents get a material; other run spaces get null.
			if ( runSpace is PopulationAgent )
			{
				return AgentMaterial;
			}

			return null;
		}
		#endregion

		#region Link items
		/// <summary>
		/// The links in the project, as items that can be listed.
		/// </summary>
		public List<LabelInfo> GetLinkItems()
		{
			// The list is empty when the session has no project; a link without a coordinator gets
			// no icon.
			List<LabelInfo> items = new List<LabelInfo>();

			IEnumerable<LinkElement> links = null;

			if ( ParentModel().Project != null )
			{
				links = ( (ModelDocument) ParentModel().Project ).GetObjectLibrary().ListOfAll<LinkElement>(false, false);
			}

			if ( links != null )
			{
				foreach ( LinkElement link in links )
				{
					items.Add(new LabelInfo(link.Name, link, link.Coordinator != null ? link.Coordinator.Icon : null));
				}
			}

			return items;
		}
		#endregion

		#region Agent instances while running
		//=========================================================================
		public bool ShowAgentInstances()
		{
			// Written to XML only when true.
			return m_showAgentInstancesWhileRunning;
		}

		//=========================================================================
		public void SetShowAgentInstances(bool show)
		{
			m_showAgentInstancesWhileRunning = show;
		}

		//=========================================================================
		// Keeps the views of the elements and their attachments during the run
		//=========================================================================
		private void KeepObjectsDuringRun()
		{
			// Any earlier keeper is disposed first, then element views whose element is an
			// ElementBase are kept together with their attachments. For example, a view with two
			// attachments adds three items.
			DisposeKeptObjects();

			IEnumerable<IDisplayContainer> objects = System.Linq.Enumerable.SelectMany(m_singleElementViews.Values.Where(view => view.GetElement() is ElementBase), view => System.Linq.Enumerable.Concat(System.Linq.Enumerable.Repeat<IDisplayContainer>(view, 1), view.Attachments ?? System.Linq.Enumerable.Empty<IDisplayContainer>()));

			m_disposeAfterRunWithObjects = new ObjectKeeper(this, objects.ToList());
		}

		private void DisposeKeptObjects()
		{
			// Disposes the keeper and clears the field, so a second call does nothing.
			if ( m_disposeAfterRunWithObjects != null )
			{
				m_disposeAfterRunWithObjects.Dispose();
				m_disposeAfterRunWithObjects = null;
			}
		}
		#endregion

		public GalteZa.Graphics.IIntelligentObjectSymbolGraphics GetSymbolGraphicsFor(GalteZa.IIntelligentObject intelligentObject)
		{
			// An element is looked up directly and an adapter through its target; any other
			// object, or an adapter without a target, gives null.
			IExportContext2 element = intelligentObject as IExportContext2;
			if ( element != null )
			{
				return GetViewFor(element);
			}

			FacilityObjectAdapter adapter = intelligentObject as FacilityObjectAdapter;
			if ( adapter != null && adapter.GetTarget() != null )
			{
				return GetViewFor((IExportContext2) adapter.GetTarget());
			}

			return null;
		}

		#region Dispose
		protected override void Dispose(System.Boolean disposing)
		{
			// Only a disposing call releases the tracker, the kept objects and the two cached
			// symbols, clearing each field so a second call does nothing.
			if ( disposing )
			{
				DisposeCameraInfo();
				DisposeKeptObjects();

				if ( m_diffuse_arrival != null )
				{
					m_diffuse_arrival.Dispose();
					m_diffuse_arrival = null;
				}

				if ( m_diffuse_agent != null )
				{
					m_diffuse_agent.Dispose();
					m_diffuse_agent = null;
				}
			}
		}
		#endregion
	}
}
