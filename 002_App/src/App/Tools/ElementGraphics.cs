/*
 * Provides the shared base for an element's on-screen graphics: a display group obtained from the
 * host and tied to the owning data source, an optional name label, a breakpoint indicator and an
 * offset. The constructor lets a subclass add its own graphics through CreateAdditionalGraphics,
 * then runs one UpdateGraphics pass with isInitializing set. Each UpdateGraphics call refreshes
 * the label text, adds or removes the breakpoint indicator, and moves the group to the element's
 * design or run-time location plus Offset. DestroyGraphics detaches the group and clears the
 * group, label and indicator references, after which TopLevelDisplays yields nothing.
 */
using System.Collections.Generic;
using System.Linq;
using App.Geometry;
using Behaviors;
using Constraints;
using Expressions;
using ModelHelpers;
using Properties2;
using Schedules;
using Storage;
using Textures;
using DorvetecTypes;
namespace App.Tools
{
    internal abstract class ElementGraphics : DisplayInstance
    {
        protected readonly DataSourceInfo owner;
        protected DisplayGroup displayGroup;
        protected VisualAlignment displayMode;
        /// <summary>
        /// True only during the constructor's first UpdateGraphics pass, so overrides can skip work
        /// there; SymbolGraphics skips updating its child symbol display while it is set.
        /// </summary>
        protected bool isInitializing;
        protected GraphicsNode label;
        protected Indicator breakpointIndicator;
        private Vector3 offset;
        /// <summary>
        /// Virtual calls made here reach a subclass before its constructor body has run, though the
        /// subclass's field initializers have already executed.
        /// </summary>
        protected ElementGraphics(DataSourceInfo owner, IDisplayNode host, ChangeTracker context, VisualAlignment displayMode , Vector3 offset , bool createGraphics = true )
        : base(  )
        {

            this.owner = owner;
            this.Offset = offset;
            this.displayMode=displayMode;
            this.displayGroup = host.GetStyle();
            ((IVisualTransform)this.displayGroup).SetEndpoint( this.owner );
            if(createGraphics)
            {
                this.CreateAdditionalGraphics( host, context );
                this.isInitializing = true;
                // The first pass has no parent group, run space or context stack, so GetRunSpace
                // returns null and GetLocation falls back to the element's stored location.
                this.UpdateGraphics( UpdateReason.Immediate, host, context, Vector3.UNIT_SCALE,null, null, null );
                this.isInitializing = false;
            }
        }
        protected abstract void CreateAdditionalGraphics(IDisplayNode host, ChangeTracker context);
        internal DisplayGroup GetDisplayGroup()
        {
            return this.displayGroup;
        }
        protected virtual bool UseLabel
        {
            get
            {
                // A null owner or element counts as having no parent, so then the label depends
                // only on the display mode being the default.
                return this.displayMode==default(VisualAlignment) && this.owner?.GetElement()?.GetParentObject()==null;
            }
        }
        protected virtual bool UseIndicator
        {
            get
            {
                return this.displayMode==VisualAlignment.Alignment0;
            }
        }
        public GraphicsNode GetLabel()
        {
            return this.label;
        }
        protected virtual bool DoStaticLocationUpdates
        {
            get
            {
                return true;
            }
        }
        protected virtual ObjectRunSpace GetRunSpace(ObjectRunSpace runSpace)
        {
            if(this.owner!=null && runSpace!=null)
            {
                // The as cast turns a found run space that is not an ObjectRunSpace into null.
                return this.owner.GetElement().FindRunSpace( runSpace ) as ObjectRunSpace;
            }
            return null;
        }
        protected virtual ObjectRunSpace GetParentRunSpace(ObjectRunSpace runSpace)
        {
            // Returns the run space unchanged; SymbolGraphics passes this value to its snapshot
            // and animation-binding lookups.
            return runSpace;
        }
        protected virtual string GetLabelContents(ObjectRunSpace runSpace)
        {
            return this.owner?.GetElement()?.InstanceName;
        }
        public virtual void UpdateGraphics(UpdateReason reason, IDisplayNode host, ChangeTracker context, Vector3 scale, DisplayGroup parentGroup, ObjectRunSpace runSpace, ContextStack contextStack)
        {
            if( this.UseLabel && this.label != null)
            {
                this.label.SetText( this.GetLabelContents( runSpace ) );
            }
            if (this.UseIndicator)
            {
                // The indicator is created from the host the first time the element reports a
                // breakpoint, and its icon is reselected on every update so breakpoint state
                // changes show.
                if (this.owner?.GetElement() is IBreakpointHost breakpointHost && breakpointHost.Breakpoint is BreakpointItem breakpoint)
                {
                    if (this.breakpointIndicator == null && host != null)
                    {
                        this.breakpointIndicator = host.GetAnimator();
                        this.displayGroup?.AddChild( this.breakpointIndicator );
                    }
                    this.breakpointIndicator?.SetContent( IndicatorFactory.SelectIcon( breakpoint ), null );
                }
                else if (this.breakpointIndicator!=null)
                {
                    this.displayGroup?.RemoveChild( this.breakpointIndicator );
                    this.breakpointIndicator = null;
                }
            }
            // Subclasses that position themselves can return false from DoStaticLocationUpdates to
            // skip this move.
            if (this.DoStaticLocationUpdates)
            {
                ((IVisualTransform)this.displayGroup)?.MoveTo( PointFormatter.ToVector( this.GetLocation( reason, runSpace ) ) + this.Offset );
            }
        }
        protected LocationData GetLocation(UpdateReason reason, ObjectRunSpace runSpace)
        {
            // The run-time location is used only when there is a run space or a non-default
            // reason, and only if the resolved run space is not a population agent marked as a
            // static parent; every other case uses the element's stored location, or the origin
            // when owner or element is null.
            if(reason!=default(UpdateReason) || runSpace!=null)
            {
                ObjectRunSpace objectRunSpace = this.GetRunSpace( runSpace );
                if (objectRunSpace != null && !(objectRunSpace is PopulationAgent agent && agent.IsAgentPopulationStaticParent))
                {
                    return objectRunSpace.Location;
                }
            }
            return this.owner?.GetElement()?.Location ?? LocationData.Origin;
        }
        public virtual void DestroyGraphics(DisplayGroup parentGroup)
        {
            if(this.displayGroup!=null)
            {
                // With no parent group, unlinking the endpoint set in the constructor is how the
                // group is detached.
                if (parentGroup != null)
                {
                    parentGroup.RemoveChild( this.displayGroup );
                }
                else
                {
                    ((IVisualTransform)this.displayGroup).LinkEndpoint();
                }
                // Clearing these fields makes a second call a no-op.
                this.displayGroup = null;
                this.label = null;
                this.breakpointIndicator = null;
            }
        }
        public IEnumerable<IVisualTransform> TopLevelDisplays
        {
            get
            {
                // Yields at most one display, and nothing after DestroyGraphics.
                if (this.displayGroup!=null)
                {
                    yield return this.displayGroup;
                }
            }
        }
        public Vector3 Offset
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
        public virtual IEnumerable<DisplayInstance> ChildDisplays
        {
            get
            {
                return null;
            }
        }
        public IDisplayContainer Source
        {
            get { return this.owner; }
        }
        public IEnumerable<IMaterial> AppliedMaterials
        {
            get
            {
                // Returns null rather than an empty sequence when the owner has no decoration
                // list; decorations without a nested decoration or material are skipped.
                return this.owner.SurfaceDecorations!=null 
                    ? this.owner.SurfaceDecorations.Select( decoration=>decoration.nestedDecoration?.GetMaterial( null ) ).Where( material=>material!=null ).Select( material=> material) 
                    : null;
            }
        }
    }
}
