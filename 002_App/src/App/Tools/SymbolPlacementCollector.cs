/*
 * Places one symbol in the chart from a single collected point, and shows a floating preview of it
 * while the pointer moves. AdjustLastPoint builds the preview on its first call and afterwards
 * only moves it. CollectPoint adds the real symbol instance, applies the chosen look, and tears
 * the preview down through CancelCollection. FinishCollection also tears down the preview but
 * places nothing, so a symbol is added only through CollectPoint.
 */
using System.Collections.Generic;
using System.Linq;
using App.Geometry;
using Behaviors;
using Decorations;
using Experimentation;
using Expressions;
using Visuals;

namespace App.Tools
{
    internal class SymbolPlacementCollector : IPointCollector
    {
        /// <summary>
        /// Preview state. All three fields stay null until AdjustLastPoint runs while a display
        /// exists. CancelCollection resets them, so the next AdjustLastPoint rebuilds the preview
        /// from scratch.
        /// </summary>
        private DisplayGroup previewGroup;
        private DisplayBuilder previewBuilder;
        private List<DisplayInstance> previewDisplays;
        private readonly ChartContext context;
        private readonly Symbol symbol;
        /// <summary>
        /// Optional look name. When it is null, neither the placed instance nor the preview gets
        /// look materials. A name the symbol does not know is ignored the same way.
        /// </summary>
        private readonly string lookName;
        public SymbolPlacementCollector(ChartContext context, Symbol symbol, string lookName)
        {
            this.context = context;
            this.symbol = symbol;
            this.lookName = lookName;
        }
        public PointCollectionResult CollectPoint(DorvetecTypes.Vector3 position, IDisplayContainer container, CollectionState state)
        {
            SymbolInstance instance = this.context.AddSymbol(position, this.symbol);
            if (this.lookName != default)
            {
                SymbolLook look = this.symbol.FindLook(this.lookName);
                if (look != default)
                {
                    instance.SetSymbolLook(look, true);
                }
            }
            CancelCollection();
            return PointCollectionResult.FromPoint(instance);
        }

        public void AdjustLastPoint(DorvetecTypes.Vector3 position, CollectionState state)
        {
            // The preview is built once per collection. If the chart has no display yet, nothing
            // is built, and the null-conditional MoveTo below does nothing.
            if (previewBuilder == null && context.Display != null)
            {
                previewGroup = context.Display.GetStyle();
                previewBuilder = context.Display.GetBoundaryGroup();
                previewBuilder.SetContent(symbol.BuildDisplay(context.Display));
                previewGroup.AddChild(previewBuilder);
                // Each non-symbol object of the symbol gets its own display instance at the
                // origin. Their top-level visuals are parented to the group further down, so
                // moving the group places them.
                previewDisplays = symbol.EnumerateNonSymbolObjects().Select(CreatePreviewDisplay).ToList();
                List<SurfacePathDecoration> decorations = new List<SurfacePathDecoration>();
                SymbolInstance.CollectSpecializedDecorations(symbol, decorations);
                // Specialized decorations are applied before the look materials. Both passes cover
                // the builder, the preview displays and the symbol's own displays.
                if (decorations.Count > 0)
                {
                    SymbolInstance.ApplyMaterialsTo(previewBuilder, context.Display, default(DisplayInstance), this.previewDisplays.Concat(this.symbol.GetDisplays()), decorations);
                }
                if (lookName != default)
                {
                    SymbolLook look = symbol.FindLook(lookName);
                    if (look != default)
                    {
                        SymbolInstance.ApplyMaterialsTo(previewBuilder, context.Display, default(DisplayInstance), this.previewDisplays.Concat(this.symbol.GetDisplays()), look.Materials());
                    }
                }
                foreach (DisplayInstance display in this.previewDisplays)
                {
                    foreach (IVisualTransform topLevel in display.TopLevelDisplays)
                    {
                        this.previewGroup.AddChild(topLevel);
                    }
                }
            }
            ((IVisualTransform)previewGroup)?.MoveTo(position);
        }

        /// <summary>
        /// Finishing never adds a symbol.
        /// </summary>
        public PointResult FinishCollection(ChangeTracker tracker, DorvetecTypes.Vector3 position)
        {
            CancelCollection();
            return PointResult.SkipResult;
        }

        public void CancelCollection()
        {
            // Teardown runs in a fixed order: the preview displays release their graphics from the
            // group, then the builder is detached, then LinkEndpoint is called on the group. Each
            // step is null-guarded, so a second call, or a call before any preview exists, does
            // nothing.
            if (this.previewDisplays != default)
            {
                foreach (DisplayInstance display in this.previewDisplays)
                {
                    display.DestroyGraphics(this.previewGroup);
                }
                this.previewDisplays = default;
            }
            if (this.previewBuilder != default)
            {
                this.previewGroup?.RemoveChild(this.previewBuilder);
                this.previewBuilder = default;
            }
            if (this.previewGroup != default)
            {
                ((IVisualTransform)this.previewGroup).LinkEndpoint();
                this.previewGroup = default;
            }
        }
        private DisplayInstance CreatePreviewDisplay(IDisplayContainer container)
        {
            return container.CreateDisplayInstance(this.context.Display, this.context, VisualAlignment.Alignment0, DorvetecTypes.Vector3.ZERO);
        }
    }
}
