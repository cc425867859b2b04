/*
 * Places nodes at picked points: AdjustLastPoint moves a lazily created, colored outline to follow
 * the pointer, and CollectPoint positions the node, builds its visual and returns it. Each
 * collected point clears the shared preview and element fields, so a constructor-supplied element
 * is used for the first point only.
 */
namespace App.Tools
{
	internal class PathPointCollector : Behaviors.IPointCollector
	{
		private Expressions.IColorable preview;

		private Textures.ExternalInfoProvider provider;

		private ModelElements.ExternalNodeElement element;

		public PathPointCollector(Textures.ExternalInfoProvider provider)
			: this(provider, null)
		{
		}

		public PathPointCollector(Textures.ExternalInfoProvider provider, ModelElements.ExternalNodeElement element)
		{
			this.provider = provider;
			this.element = element;
		}

		public Behaviors.PointCollectionResult CollectPoint(DorvetecTypes.Vector3 point, IDisplayContainer container, Behaviors.CollectionState state)
		{
			if (element == null)
			{
				// The provider must also be a ModelContext here, or the cast throws.
				element = ((Visuals.ModelContext)provider).Definition().CreateNode();
				element.SetLocation(App.Geometry.PointFormatter.ToLocation(point));
			}
			else
			{
				element.SetLocation(App.Geometry.PointFormatter.ToLocation(point));
			}
			Visuals.NodeClassVisual visual = provider.CreateVisual(element);
			// Clearing only after the visual is built means the next point gets a new node and a
			// new outline.
			ResetCollection();
			return Behaviors.PointCollectionResult.FromPoint((IDisplayContainer)visual);
		}

		public void AdjustLastPoint(DorvetecTypes.Vector3 point, Behaviors.CollectionState state)
		{
			if (preview == null)
			{
				// The color is set only when the outline is created, from the element held at that
				// moment.
				preview = provider.Display.GetOutline();
				if (element != null && element.NodeReference != null)
				{
					preview.SetColor(element.NodeReference.GetNodeColor());
				}
				else
				{
					preview.SetColor(Nodes.NodeObject.DefaultColor);
				}
			}
			((App.Geometry.IVisualTransform)preview).MoveTo(point);
		}

		private void ResetCollection()
		{
			if (preview != null)
			{
				((App.Geometry.IVisualTransform)preview).LinkEndpoint();
				preview = null;
			}
			element = null;
		}

		public Behaviors.PointResult FinishCollection(App.Geometry.ChangeTracker tracker, DorvetecTypes.Vector3 point)
		{
			// Finishing adds no point; it discards pending state exactly as cancelling does.
			CancelCollection();
			return Behaviors.PointResult.SkipResult;
		}

		public void CancelCollection()
		{
			ResetCollection();
		}
	}
}
