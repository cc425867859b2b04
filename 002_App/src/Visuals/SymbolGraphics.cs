/*
 * Draws an element as its current symbol inside the base display group, adding a text indicator,
 * an optional flow-material ellipse and, at run time, tracked agent placement. UpdateGraphics runs
 * in one of two modes: with no run space and the default reason it resets run-time state and
 * follows the owner's design symbol, size and orientation; otherwise it follows the resolved run
 * space, swapping symbols from snapshots and scaling from run-time sizes. Both modes then refresh
 * the text indicator and finish with the base update for label, breakpoint and position. Symbol
 * changes go through RebuildSymbolDisplay, which builds the new child display before destroying
 * the old one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using App.Geometry;
using App.Tools;
using Behaviors;
using Buffers;
using Decorations;
using Experimentation;
using Expressions;
using ModelHelpers;
using Storage;
using Textures;
using DorvetecTypes;
using EvlaRex;
namespace Visuals
{
	internal class SymbolGraphics : ElementGraphics, IDisposable
	{

		private DisplayInstance symbolDisplay;
		/// <summary>
		/// -1 means no run-time symbol version yet; it is passed to GetSymbolSnapshot, replaced by
		/// the run space ordinal after each snapshot and reset on every design-mode update.
		/// </summary>
		private int symbolVersion = -1;
		private string statusText;
		private string snapshotLabel;
		private string combinedText;
		private Indicator textIndicator;
		private AgentPopulationTracker agentTracker;
		/// <summary>
		/// Makes tracker creation a single attempt per run, even when that attempt yields no
		/// tracker; a design-mode update clears it.
		/// </summary>
		private bool agentTrackerChecked;
		private Ellipse flowEllipse;
		/// <summary>
		/// The first two SetShape arguments are the element's depth and width times this factor, so
		/// 2 and 4 become 3 and 6.
		/// </summary>
		private const double FlowEllipseScale = 1.5;
        private SymbolInstance currentSymbol;
        /// <summary>
        /// Compared before each SetScale call so the group is rescaled only when the computed size
        /// changes.
        /// </summary>
        protected Vector3 currentScale = Vector3.UNIT_SCALE;
        /// <summary>
        /// Field initializers such as symbolVersion and currentScale run before the base
        /// constructor, so they are set when it calls CreateAdditionalGraphics and UpdateGraphics;
        /// this body runs only after that first update.
        /// </summary>
        public SymbolGraphics(DataSourceInfo owner, IDisplayNode host, ChangeTracker context, VisualAlignment displayMode, Vector3 offset , bool createGraphics = true)
         : base(owner, host, context, displayMode, offset, createGraphics)
        {
            
        }
        /// <summary>
        /// Feeds the child symbol display its position, rotation, scale and layout; recreated with
        /// each symbol rebuild.
        /// </summary>
        private SymbolAdapter symbolAdapter;
        protected override void CreateAdditionalGraphics(IDisplayNode host , ChangeTracker context) 
        {
			if(this.UseLabel)
            {
				// The label is created only when the base rules allow one, and starts with the
				// element's instance name.
				this.label = this.CreateInitialLabel( host );
				if (this.label != null)
				{
					this.displayGroup?.AddChild( this.label );
					this.label.SetText( this.owner.GetElement().InstanceName );
				}
            }
			this.currentSymbol = this.GetInitialStaticSymbol( context );
			// Both text sources start empty, so the first indicator shows only what the first
			// update supplies.
			this.snapshotLabel = null;
			this.statusText = null;
			this.RebuildSymbolDisplay( host, context );
        }
		protected virtual GraphicsNode CreateInitialLabel(IDisplayNode host)
		{
			return host.GetFaceList();
		}
		protected virtual SymbolInstance GetInitialStaticSymbol(ChangeTracker context)
		{
			return this.owner.CurrentSymbol;
		}
		/// <summary>
		/// Joins the snapshot label and status text with a newline, or uses whichever exists alone;
		/// label A and status B show as A above B, and with neither the indicator is removed from
		/// the group and dropped.
		/// </summary>
		private void UpdateTextIndicator(IDisplayNode host) 
        {
            this.combinedText = null;
            if(this.snapshotLabel!=null && this.statusText!=null)
            {
                this.combinedText = string.Join( Environment.NewLine, this.snapshotLabel, this.statusText );
            }
            else if(this.snapshotLabel!=null)
            {
                this.combinedText = this.snapshotLabel;
            }
            else if (this.statusText != null) 
            {
                this.combinedText = this.statusText;
            }
            if(this.combinedText==null)
            {
                if (this.textIndicator != null && this.displayGroup != null)
                {
                    this.displayGroup.RemoveChild( this.textIndicator );
                }
                this.textIndicator = null;
            }
            else
            {
                // A new indicator comes from the host and is attached only while the display group
                // still exists.
                if (this.textIndicator == null)
                {
                    this.textIndicator = host.GetAnimator();
                    this.textIndicator.SetContent( SymbolGraphics.labelImage, this.combinedText );
                    if (this.displayGroup !=null)
                    {
                        this.displayGroup.AddChild( this.textIndicator );
                    }
                }
                else
                {
                    this.textIndicator.SetContent( SymbolGraphics.labelImage, this.combinedText );
                }
            }
        }
		protected virtual bool PutStaticSymbolInGroup
		{
			get
			{
				return true;
			}
		}
        /// <summary>
        /// Null by default, which makes the adapter use unit layout scale and no local parameters.
        /// </summary>
        protected virtual List<Vector3> LayoutVertices
        {
            get
            {
                return null;
            }
        }
		protected virtual IPositionable LinearSourceObject
		{
			get
			{
				return null;
			}
		}
		private void RebuildSymbolDisplay(IDisplayNode host, ChangeTracker context)
		{
			// The old display is kept until the new one is built and attached, then destroyed
			// against the same group choice it was added with.
			DisplayInstance previous = this.symbolDisplay;
			this.symbolDisplay = null;
			this.symbolAdapter = null;
			if (this.currentSymbol != null)
			{
				this.symbolAdapter = new SymbolAdapter( this.owner, this.currentSymbol);
				// The adapter starts at unit layout scale; run-time updates later pass
				// currentScale.
				this.symbolAdapter.SetLayout(this.LayoutVertices, Vector3.UNIT_SCALE);
				this.symbolDisplay = this.currentSymbol.CreateInstanceDisplay( this.symbolAdapter, host, context, VisualAlignment.Alignment1,Vector3.ZERO, this.LinearSourceObject );
				if (this.PutStaticSymbolInGroup)
				{
					foreach (IVisualTransform current in this.symbolDisplay.TopLevelDisplays)
					{
						this.displayGroup?.AddChild( current );
					}
					// Highlight is copied from the context only when that context is the owner's
					// own.
					if (this.owner.Context == context)
					{
						((IVisualTransform)this.displayGroup)?.SetHighlighted( context.GetHighlight( this.owner ) );
					}
				}
			}
			if (previous != null)
			{
				// A display that was not put into the group is destroyed with no parent group.
				previous.DestroyGraphics( this.PutStaticSymbolInGroup ? this.displayGroup : null );
			}
		}
		protected virtual bool UseFlowMaterialEllipse
		{
			get
			{
				return this.displayMode == VisualAlignment.Alignment0;
			}
		}
		public override void UpdateGraphics(UpdateReason reason, IDisplayNode host, ChangeTracker context, Vector3 scale, DisplayGroup parentGroup, ObjectRunSpace runSpace, ContextStack contextStack)
		{
			if (this.UseFlowMaterialEllipse)
			{
				// The ellipse is made on demand from the host with its own endpoint and is never
				// added to the display group, so it is moved separately below and unlinked when no
				// longer shown.
				if (this.owner.ShowsFlowEllipse())
				{
					if (this.flowEllipse == null)
					{
						this.flowEllipse = host.GetRenderState();
						((IVisualTransform)this.flowEllipse).SetEndpoint( new EllipseMaterialTarget( this.owner ) );
					}
				}
				else
				{
					if (this.flowEllipse != null)
					{
						((IVisualTransform)this.flowEllipse).LinkEndpoint();
						this.flowEllipse = null;
					}
				}
				if (this.flowEllipse != null)
				{
					((IVisualTransform)this.flowEllipse).MoveTo( PointFormatter.ToVector( this.GetLocation( reason, runSpace ) ) + this.Offset);
					// The fifth SetShape argument is 5 percent of the smaller of depth and width;
					// for depth 2 and width 4 that is 0.1.
					double val = Math.Min( this.owner.GetElement().Size.Depth, this.owner.GetElement().Size.Width );
					this.flowEllipse.SetShape( this.owner.GetElement().Size.Depth * FlowEllipseScale, this.owner.GetElement().Size.Width * FlowEllipseScale, 4294967295u, 0.0, val * 0.05, LineStyle.Solid, 0u, 0.0, true );
					// The ellipse material follows the current symbol's flow decoration and is
					// cleared when the symbol has none; with no current symbol it is left
					// unchanged.
					if (this.flowEllipse is ISubpartMaterialApplier applier && this.owner.CurrentSymbol != null)
					{
						if (this.owner.CurrentSymbol.FlowDecoration != null)
						{
							applier.ApplyMaterial( null, 0, this.owner.CurrentSymbol.FlowDecoration.GetMaterial( host.ParentGroup ) );
						}
						else
						{
							applier.ApplyMaterial( null, 0, null );
						}
					}
				}
			}
            // The owner and the status text are refreshed on every update in both modes.
            this.owner.Refresh(PropertyGrid.RefreshReason.Full);
            this.statusText = this.owner.GetElement().GetStatusText();
			// Design mode: no run space and the default reason.
			if(runSpace==null && reason==default(UpdateReason))
            {
                // Returning to design mode discards the snapshot version, tracker and snapshot
                // label, so the next run starts fresh.
                this.symbolVersion = -1;
                if(this.agentTracker!=null)
                {
                    this.agentTracker.Dispose();
                    this.agentTracker = null;
                }
                this.agentTrackerChecked = false;
                this.snapshotLabel = null;
                // The symbol is rebuilt only when the owner's symbol object differs from the one
                // displayed.
                if(this.owner.CurrentSymbol != this.currentSymbol)
                {
                    this.currentSymbol = this.owner.CurrentSymbol;
                    this.RebuildSymbolDisplay( host, context );
                }
                if(this.owner.CurrentSymbol!=null)
                {
                    this.displayGroup?.SetOrientation(Quaternion.UprightOrientationFromDirection( this.owner.CurrentSymbol.GetRotationDirection() ));
                }
                // Without a current symbol the scale stays as it was.
                Vector3 vector3= this.owner.CurrentSymbol?.ComputeSymbolSize( this.owner.GetElement().Size.Depth, this.owner.GetElement().Size.Width, this.owner.GetElement().Size.Height )??this.currentScale;
                if (this.currentScale != vector3)
                {
                    this.displayGroup?.SetScale( vector3 );
                    this.currentScale = vector3;
                }
				// Skipped during the constructor's pass, since CreateAdditionalGraphics built the
				// child display just before.
				if (!this.isInitializing)
				{
					this.symbolDisplay?.UpdateGraphics( reason, host, context, scale, this.displayGroup, runSpace, contextStack );
				}
            }
			else
			{
				// Run-time mode: the owner's element resolves the matching object run space, which
				// may be null.
				ObjectRunSpace objectRunSpace = this.GetRunSpace( runSpace );
				bool flag = false;
				LinkSnapshot snapshot;
				// The tracker is attempted once per run and made only when the primary context
				// view has an external-view item in use, a run space was resolved and the update
				// context is itself a network view; flag marks a tracker made on this pass.
				if (this.agentTracker == null && !this.agentTrackerChecked)
				{
					NetworkModelView modelView = ((ObjectDefinition)this.owner.GetElement().definition).GetPrimaryContext() as NetworkModelView;
					if (modelView != null)
					{
						if (modelView.ExistingObjects.OfType<ExternalViewItem>().Where(item => item.UseInExternalView).Any<ExternalViewItem>() && objectRunSpace != null)
						{
							NetworkModelView contextView = context as NetworkModelView;
							if (contextView != null)
							{
								this.agentTracker = new AgentPopulationTracker( objectRunSpace, contextView );
								flag = true;
							}
						}
					}
					this.agentTrackerChecked = true;
				}
				if (this.agentTracker != null && this.currentSymbol != null)
				{
                    // Agents are placed relative to the negated symbol center from
                    // GetSymbolOffset.
                    Vector3 offset = this.GetSymbolOffset();
					if (contextStack != null)
					{
						this.agentTracker.PlaceAgents( contextStack, offset, this.displayGroup );
					}
					if (flag)
					{
						// A tracker created on this pass refreshes everything once.
						this.agentTracker.RefreshAll();
					}
				}
				snapshot = LinkSnapshot.Empty;
				if (objectRunSpace != null)
				{
					// The snapshot is requested with the last version seen; a snapshot symbol
					// different from the displayed one triggers a rebuild, and the run space
					// ordinal becomes the version for the next call.
					snapshot = this.owner.GetSymbolSnapshot( objectRunSpace, this.GetParentRunSpace( runSpace ), this.symbolVersion );
					if (snapshot.Element != null && snapshot.Element != this.currentSymbol)
					{
						this.currentSymbol = snapshot.Element;
						this.RebuildSymbolDisplay( host, context );
					}
					this.symbolVersion = objectRunSpace.GetOrdinal();
				}
				if (objectRunSpace is FixedObjectRunSpace fixedRunSpace)
				{
					// Fixed run spaces supply their own orientation direction at run time.
					this.displayGroup?.SetOrientation(Quaternion.UprightOrientationFromDirection( fixedRunSpace.OrientationDirection.Vector() ));
				}
				// With no run space the snapshot stays Empty, and its label is assigned the same
				// way.
				this.snapshotLabel = snapshot.Label;
				if (this.currentSymbol != null && this.displayGroup != null && objectRunSpace != null)
				{
					// The run-time size is divided by the parent scale so the group scale is
					// relative: a computed size of 4 under a parent scale of 2 gives 2.
					Vector3 vector3 = this.currentSymbol.ComputeSymbolSize( objectRunSpace.SizeLength(), objectRunSpace.SizeHeight(), objectRunSpace.SizeWidth() ) / scale;
					if (vector3 != this.currentScale)
					{
						this.displayGroup.SetScale( vector3 );
						this.currentScale = vector3;
					}
				}
				Vector3 displayScale = scale;
				// Population agents get the parent scale times the group scale, so with the
				// numbers above the child display sees 4.
				if (objectRunSpace is PopulationAgent)
				{
					displayScale = scale * this.currentScale;
				}
				// Run-time child updates need a run space and a context stack and are skipped
				// during construction.
				if (!this.isInitializing && this.symbolDisplay != null && objectRunSpace != null && contextStack != null)
				{
                    // The layout is refreshed with the current scale before each child update,
                    // which changes SymbolScale only when layout vertices exist.
                    this.symbolAdapter?.SetLayout( this.LayoutVertices, this.currentScale );
					// An animation binding for the run space and its parent run space is passed
					// only when the display accepts one and the owner uses bindings.
					if (this.symbolDisplay is IDisplayUpdater updater && this.owner.UsesAnimationBinding())
					{
						AnimationBinding binding = this.owner.GetAnimationBinding( objectRunSpace, this.GetParentRunSpace( runSpace ) );
						updater.UpdateGraphics( reason, host, context, displayScale, this.displayGroup, objectRunSpace, contextStack, binding );
					}
					else
					{
						this.symbolDisplay.UpdateGraphics( reason, host, context, displayScale, this.displayGroup, objectRunSpace, contextStack );
					}
				}
			}
			this.UpdateTextIndicator( host );
			// The base update comes last, after the text indicator, to refresh the label and
			// breakpoint and move the group.
			base.UpdateGraphics( reason, host, context, scale, parentGroup, runSpace, contextStack );
		}
        /// <summary>
        /// Returns the negated center of the override symbol, else of the current symbol, else
        /// zero; when the owner has no explicit origin the current symbol's center wins even over
        /// an override. A center of (1, 0, 2) gives (-1, 0, -2).
        /// </summary>
        internal Vector3 GetSymbolOffset()
        {
            Symbol overrideSymbol = this.owner.OverrideSymbol;
            Vector3 center= (overrideSymbol != null ? -overrideSymbol.GetCenter() : -this.currentSymbol?.Symbol?.GetCenter()) ?? Vector3.ZERO;
            if (!this.owner.HasExplicitOrigin() && this.currentSymbol?.Symbol != null)
            {
                center = -this.currentSymbol.Symbol.GetCenter();
            }
            return center;
        }
		public override void DestroyGraphics(DisplayGroup parentGroup)
		{
			if (this.symbolDisplay != null)
			{
				// Destroyed against the same group choice used when it was attached.
				this.symbolDisplay.DestroyGraphics( this.PutStaticSymbolInGroup ? this.displayGroup : null );
				this.symbolDisplay = null;
			}
			if (this.flowEllipse != null)
			{
				if (parentGroup != null)
				{
					parentGroup.RemoveChild( this.flowEllipse );
				}
				else
				{
					((IVisualTransform)this.flowEllipse).LinkEndpoint();
				}
				this.flowEllipse = null;
			}
			// The text indicator is a child of the display group, so only its reference is cleared
			// before the base detaches the group; the agent tracker is released only by Dispose.
			this.textIndicator = null;
			base.DestroyGraphics( parentGroup );
		}
		public override IEnumerable<DisplayInstance> ChildDisplays
		{
			get
			{
				if (this.symbolDisplay!=null)
				{
					yield return this.symbolDisplay;
				}
			}
		}
		/// <summary>
		/// Exposes the chosen symbol instance to the child display, adding the layout vertices and
		/// layout scale set by SetLayout.
		/// </summary>
		private class SymbolAdapter : SymbolInstance.SymbolHandler
		{
			private readonly DataSourceInfo owner;
			private readonly SymbolInstance symbolInstance;
			private List<Vector3> vertices;
			private bool useLocalParameters;
			public Vector3 Location
			{
				get
				{
					return this.symbolInstance.GetCenterPoint();
				}
			}
			public List<Vector3> LinearLayoutVertices
			{
				get
				{
					return this.vertices;
				}
			}
			public IDisplayContainer NotifyObject
			{
				get
				{
					// Falls back to the symbol instance itself when it has no interaction owner.
					return (IDisplayContainer)this.symbolInstance.InteractionOwner ?? this.symbolInstance;
				}
			}
			public Quaternion RotationOrientation
			{
				get
				{
					return this.symbolInstance.GetRotation();
				}
			}
			public Vector3 RotationDirection
			{
				get
				{
					return this.symbolInstance.GetRotationDirection();
				}
			}
            public bool UseLocalParameters
            {
                get
                {
                    return useLocalParameters;
                }
            }
			public bool IsAnimated
			{
				get
				{
					return this.symbolInstance.IsAnimated;
				}
			}
			public Symbol Symbol
			{
				get
				{
					return this.symbolInstance.Symbol;
				}
			}
            public Vector3 SymbolScale
            {
                get
                {
                    // The layout scale stays unit unless layout vertices were supplied to
                    // SetLayout.
                    return this.symbolInstance.GetScale() * this.layoutScale;
                }
            }
			public IEnumerable<SurfacePathDecoration> SurfaceMaterials
			{
				get
				{
					return this.symbolInstance.GetSurfaceMaterials();
				}
			}
			private Vector3 layoutScale = Vector3.UNIT_SCALE;
            public SymbolAdapter(DataSourceInfo owner, SymbolInstance symbolInstance)
			{
				this.owner = owner;
				this.symbolInstance = symbolInstance;
			}
            /// <summary>
            /// The given scale and local parameters apply only when vertices are supplied; null
            /// vertices reset both.
            /// </summary>
            public void SetLayout(List<Vector3> vertices , Vector3 scale)
            {
                this.vertices = vertices;
                if(this.vertices==null)
                {
                    this.layoutScale = Vector3.UNIT_SCALE;
                    this.useLocalParameters = false;
                }
                else
                {
                    this.layoutScale = scale;
                    this.useLocalParameters = true;
                }
            }
			public void UpdateMaterials(DisplayBuilder graphic, IDisplayNode host, DisplayInstance display)
			{
				this.symbolInstance.ApplyMaterials( graphic, host, display );
			}
		}
		/// <summary>
		/// Disposes the agent tracker; graphics are released separately by DestroyGraphics.
		/// </summary>
		public void Dispose()
		{
            this.ReleaseManagedResources( true );
            GC.SuppressFinalize( this );
		}
		protected virtual void ReleaseManagedResources(bool disposing)
		{
			if (disposing && this.agentTracker != null)
			{
				this.agentTracker.Dispose();
				this.agentTracker = null;
			}
		}
        /// <summary>
        /// Loaded once for the type and shared by every text indicator.
        /// </summary>
        private static System.Drawing.Bitmap labelImage = global::Localization.ResourceStrings.GetLabelImage();
        /// <summary>
        /// Endpoint for the flow ellipse: it has no position of its own and ignores offsets, and
        /// material set through it goes to the owner's current symbol flow decoration.
        /// </summary>
        private class EllipseMaterialTarget : IPositionable, IBounded
        {
            private readonly DataSourceInfo owner;
            public EllipseMaterialTarget(DataSourceInfo owner)
            {
                this.owner = owner;
            }
            public void Offset(Vector3 delta, ModeKind mode)
            {
            }
            public Vector3 Position
            {
                get
                {
                    return Vector3.ZERO;
                }
            }
            /// <summary>
            /// Replaces the flow decoration and, when Tag is not null, the explicit-flow flag,
            /// notifies the owner's context, and returns a wrapper of the previous material and
            /// flag; with no current symbol nothing changes and null is returned.
            /// </summary>
            public ResultWrapper? SetMaterial(IList<IDisplayContainer> items, int index, ResultWrapper value)
            {
                if (this.owner.CurrentSymbol!=null)
                {
                    bool explicitFlow = this.owner.CurrentSymbol.GetExplicitFlow();
                    MaterialBase oldMaterial = this.owner.CurrentSymbol.FlowDecoration;
                    this.owner.CurrentSymbol.FlowDecoration = value.Result;
                    if (value.Tag!=null)
                    {
                        this.owner.CurrentSymbol.SetExplicitFlow( (bool)value.Tag );
                    }
                    this.owner.Context.NotifyChanged( this.owner, ChangeTracker.ChangeKind.Material, true );
                    return new ResultWrapper( oldMaterial, explicitFlow );
                }
                return null;
            }
        }
	}
}
