/*
 * Keeps one RepeatUsage for each repeat part of a path decorator, mirroring that list through
 * ListChanged events, and raises Changed when parts or extrusions change. Version counters let
 * displays notice changes on their next update instead of reacting at once. RepeatInstanceDisplay
 * keeps one UsageDisplay for each usage whose part has content items, and rebuilds that set when
 * the usages version moves. Each UsageDisplay pushes the shared vertices, repeat spacing and scale
 * to its graphics target and applies that usage's surface links. Links are written and read per
 * usage, keyed by the usage's index, so ReadXml must run after the constructor has built Usages.
 */
namespace Decorations
{
	using Xml;
	using App.Geometry;
	using Behaviors;
	using App.Tools;
	using Expressions;
	using DorvetecTypes;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Globalization;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Xml;
	using Visuals;
	using Storage;

	internal sealed class RepeatDisplay : IDisposable, INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Source of the repeat parts and extrusions that this object watches; both lists are
		/// subscribed to in the constructor.
		/// </summary>
		private App.Tools.PathDecorator pathDecorator;

		/// <summary>
		/// Passed unchanged to SetRepeat on every usage graphics target.
		/// </summary>
		private bool repeatFlag;

		/// <summary>
		/// The handler delegates are stored so that the same instances can be unsubscribed in
		/// Detach and Dispose.
		/// </summary>
		private ListChangedEventHandler repeatPartsChangedHandler;

		private ListChangedEventHandler extrusionsChangedHandler;

		/// <summary>
		/// Goes up by one on each extrusion add, delete or change, and is exposed through
		/// LinkVersion.
		/// </summary>
		private int linkVersion;

		private IEnumerable<Vector3> vertices;

		/// <summary>
		/// Takes the last vertex version a display has seen and returns whether it should reload
		/// its points, plus the version to remember.
		/// </summary>
		private Func<int, Tuple<bool, int>> offsetFunction;

		/// <summary>
		/// Goes up by one on each repeat part add, delete or change; RepeatInstanceDisplay compares
		/// it with its own lastUsagesVersion.
		/// </summary>
		private int usagesVersion;

		public const string UsagesElementName = "RepeatUsages";

		/// <summary>
		/// Entry i pairs with repeat part i; that index is also what gets written to XML as Index.
		/// </summary>
		public List<RepeatUsage> Usages = new List<RepeatUsage>();

		private double scale = 1;

		/// <summary>
		/// Detach and Attach work as a pair: calling Attach twice subscribes twice, because += adds
		/// the delegate again.
		/// </summary>
		public void Detach()
		{
			this.pathDecorator.GetRepeatParts().ListChanged -= this.repeatPartsChangedHandler;
			this.pathDecorator.GetExtrusions().ListChanged -= this.extrusionsChangedHandler;
		}

		public void Attach()
		{
			this.pathDecorator.GetRepeatParts().ListChanged += this.repeatPartsChangedHandler;
			this.pathDecorator.GetExtrusions().ListChanged += this.extrusionsChangedHandler;
		}

		/// <summary>
		/// Usages is filled from the parts already present before subscribing, so later ItemAdded
		/// events only add to it.
		/// </summary>
		public RepeatDisplay(App.Tools.PathDecorator decorator, bool flag)
		{
			this.pathDecorator = decorator;
			this.repeatFlag = flag;

			foreach (App.Tools.PathDecorator.RepeatPart part in this.pathDecorator.GetRepeatParts())
			{
				this.Usages.Add(new RepeatUsage(this, part));
			}

			this.repeatPartsChangedHandler = this.OnRepeatPartsChanged;
			this.extrusionsChangedHandler = this.OnExtrusionsChanged;
			this.pathDecorator.GetRepeatParts().ListChanged += this.repeatPartsChangedHandler;
			this.pathDecorator.GetExtrusions().ListChanged += this.extrusionsChangedHandler;
		}

		/// <summary>
		/// Also drops every Changed subscriber; PropertyChanged subscribers are kept.
		/// </summary>
		public void Dispose()
		{
			this.pathDecorator.GetRepeatParts().ListChanged -= this.repeatPartsChangedHandler;
			this.pathDecorator.GetExtrusions().ListChanged -= this.extrusionsChangedHandler;
			this.Changed = null;
		}

		public App.Tools.PathDecorator RepeatPart
		{
			get
			{
				return this.pathDecorator;
			}
		}

		private void OnChanged()
		{
			if (this.Changed != null)
			{
				this.Changed(this.pathDecorator);
			}
		}

		public event Action<App.Tools.PathDecorator> Changed;

		/// <summary>
		/// An added part gets a new usage appended to the end of Usages, while a deletion removes
		/// the usage at e.NewIndex. Other change kinds leave Usages and the version alone, but
		/// Changed is raised in every case.
		/// </summary>
		private void OnRepeatPartsChanged(object sender, ListChangedEventArgs e)
		{
			switch (e.ListChangedType)
			{
				case ListChangedType.ItemAdded:
					this.Usages.Add(new RepeatUsage(this, ((IList<App.Tools.PathDecorator.RepeatPart>)sender)[e.NewIndex]));
					this.usagesVersion++;
					break;

				case ListChangedType.ItemDeleted:
					this.Usages.RemoveAt(e.NewIndex);
					this.usagesVersion++;
					break;

				case ListChangedType.ItemChanged:
					this.usagesVersion++;
					break;
			}

			this.OnChanged();
		}

		public int LinkVersion
		{
			get
			{
				return this.linkVersion;
			}
		}

		/// <summary>
		/// linkVersion still goes up for an ItemChangedArgs event of a matching type, but Changed
		/// is not raised for it.
		/// </summary>
		private void OnExtrusionsChanged(object sender, ListChangedEventArgs e)
		{
			switch (e.ListChangedType)
			{
				case ListChangedType.ItemAdded:
				case ListChangedType.ItemDeleted:
				case ListChangedType.ItemChanged:
					this.linkVersion++;
					break;
			}

			if (!(e is ItemChangedArgs))
			{
				this.OnChanged();
			}
		}

		public IEnumerable<Vector3> Vertices
		{
			get
			{
				return this.vertices;
			}

			set
			{
				this.OnPropertyChanging("Vertices");
				this.vertices = value;
				this.OnPropertyChanged("Vertices");
			}
		}

		public Func<int, Tuple<bool, int>> OffsetFunction
		{
			get
			{
				return this.offsetFunction;
			}

			set
			{
				this.offsetFunction = value;
			}
		}

		/// <summary>
		/// With no function set this returns (true, -1), so every UsageDisplay update reloads its
		/// points.
		/// </summary>
		private Tuple<bool, int> EvaluateOffsetFunction(int version)
		{
			if (this.offsetFunction != null)
			{
				return this.offsetFunction(version);
			}

			return Tuple.Create(true, -1);
		}

		/// <summary>
		/// Draws the path as a polyline with the decorator's extrusions, adds a temporary display
		/// for each usage, renders the thumbnail, then tears the usage displays down. Returns null
		/// when library is null.
		/// </summary>
		internal Image RenderImage(IDisplayLibrary library, int width, int height)
		{
			Image image = null;
			if (library != null)
			{
				using (IDisplayNode node = library.GetDisplayFor(MaterialChannel.Channel1))
				{
					IShapeRenderer renderer = node.GetMaterialSet();
					((IDrawable)renderer).SetPoints(this.vertices.ToList<Vector3>());
					renderer.DrawPolyline(
						1.0,
						EvlaRex.LineStyle.Solid,
						0u,
						(IList<Extrusion>)this.pathDecorator.GetExtrusions(),
						1.0,
						VisualKind.Kind0,
						0.0,
						0.0,
						true);
					// The usage displays are kept until after RenderThumbnail so they appear in
					// the image; they are destroyed with a null group, which links their endpoints
					// instead of removing them from a group.
					List<DisplayInstance> list = new List<DisplayInstance>();
					foreach (RepeatUsage usage in this.Usages)
					{
						list.Add(usage.CreateUsageDisplay(node, null, VisualAlignment.Alignment0, Vector3.ZERO));
					}

					image = node.RenderThumbnail(width, height);
					foreach (DisplayInstance display in list)
					{
						display.DestroyGraphics(null);
					}

					((IVisualTransform)renderer).LinkEndpoint();
				}
			}

			return image;
		}

		/// <summary>
		/// Only parts[0] is used to find the owning usage, and the first usage whose content
		/// contains it wins. Returns the decoration that was replaced, or null, and throws
		/// ArgumentException when no usage contains the part.
		/// </summary>
		internal ResultWrapper FindChildDisplay(IList<IDisplayContainer> parts, int surface, ResultWrapper decoration)
		{
			IDisplayContainer first = parts[0];
			foreach (RepeatUsage usage in this.Usages)
			{
				if (usage.Usage.GetContent().Items()
					.Contains(first))
				{
					return usage.ReplaceLink(parts, surface, decoration);
				}
			}

			throw new ArgumentException("Child part not found in repeat parts");
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		private void OnPropertyChanging(string propertyName)
		{
			if (this.PropertyChanging != null)
			{
				this.PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
			}
		}

		internal DisplayInstance CreateDisplay(IDisplayNode node, ChangeTracker tracker, VisualAlignment alignment, Vector3 offset)
		{
			return new RepeatInstanceDisplay(this, node, tracker, alignment, offset);
		}

		/// <summary>
		/// Writes no element when there are no usages; each usage also skips itself when it has no
		/// links.
		/// </summary>
		public void WriteXml(XmlWriter writer, SymbolExportWriter context)
		{
			if (this.Usages != null && this.Usages.Count > 0)
			{
				writer.WriteStartElement(UsagesElementName);
				this.Usages.ForEach(delegate(RepeatUsage usage)
				{
					usage.WriteXml(writer, context);
				});

				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Each child is read through ReadUsage, which fills an existing usage by its index rather
		/// than adding a new one.
		/// </summary>
		public void ReadXml(XmlReader reader, XmlReadContext context)
		{
			XmlFormatter.ReadSimpleElement(
				reader,
				UsagesElementName,
				null,
				(XmlReader bodyReader) => RepeatUsage.ReadUsage(reader, context, this) != null);
		}

		public double Scale
		{
			get
			{
				return this.scale;
			}

			set
			{
				this.scale = value;
			}
		}

		/// <summary>
		/// Pairs one repeat part with the surface decorations (links) applied to subparts of its
		/// content.
		/// </summary>
		public class RepeatUsage
		{
			private RepeatDisplay owner;

			private App.Tools.PathDecorator.RepeatPart part;

			/// <summary>
			/// Each link holds a subpart path, a surface id and a nested decoration; ReplaceLink
			/// keeps at most one link for each matching path and surface.
			/// </summary>
			private List<SurfacePathDecoration> links = new List<SurfacePathDecoration>();

			private const string UsageElementName = "RepeatUsage";

			public App.Tools.PathDecorator.RepeatPart Usage
			{
				get
				{
					return this.part;
				}
			}

			public RepeatUsage(RepeatDisplay owner, App.Tools.PathDecorator.RepeatPart part)
			{
				this.owner = owner;
				this.part = part;
			}

			public List<SurfacePathDecoration> Links
			{
				get
				{
					return this.links;
				}
			}

			/// <summary>
			/// Removes any link that matches parts and surface, then appends the new one. Example:
			/// calling with decoration A and then B for the same path returns null and then A,
			/// leaving a single link holding B. Passing a null decoration stores a link that
			/// ApplyLinks will apply once and then drop.
			/// </summary>
			internal ResultWrapper ReplaceLink(IList<IDisplayContainer> parts, int surface, ResultWrapper decoration)
			{
				MaterialBase previous = null;
				int index = this.links.FindIndex(delegate(SurfacePathDecoration link)
				{
					return link.Matches(parts, surface);
				});

				if (index != -1)
				{
					previous = this.links[index].nestedDecoration;
					this.links.RemoveAt(index);
				}

				this.links.Add(new SurfacePathDecoration
				{
					subparts = new List<IDisplayContainer>(parts), surfaceId = surface, nestedDecoration = (MaterialBase)decoration
				});
				return (ResultWrapper)previous;
			}

			/// <summary>
			/// Does nothing when the graphics target does not implement ISubpartMaterialApplier. A
			/// link with no nested decoration applies a null material, and RemoveAll then drops it,
			/// so a cleared surface is reset once and forgotten.
			/// </summary>
			internal void ApplyLinks(ISubpartMaterialApplier applier, IDisplayNode node, RepeatUsage.UsageDisplay usageDisplay)
			{
				if (applier != null)
				{
					foreach (SurfacePathDecoration current in this.links)
					{
						applier.ApplyMaterial(this.FindTopLevelDisplays((IEnumerable<IDisplayContainer>)current.subparts, usageDisplay).ToList<IVisualTransform>(), current.surfaceId, (current.nestedDecoration != null) ? current.nestedDecoration.GetMaterial(node.ParentGroup) : null);
					}

					this.links.RemoveAll(delegate(SurfacePathDecoration link)
					{
						return link.nestedDecoration == null;
					});
				}
			}

			/// <summary>
			/// Treats parts as a path down the display tree: each part is looked up among the
			/// current display's children, and on a match the child's first top-level display is
			/// yielded and the search moves into that child. For [A, B], A is found under the usage
			/// display, then B is searched among A's children; a part that is not found is skipped
			/// and the search stays at the same level.
			/// </summary>
			private IEnumerable<IVisualTransform> FindTopLevelDisplays(IEnumerable<IDisplayContainer> parts, DisplayInstance display)
			{
				foreach (IDisplayContainer part in parts)
				{
					IDisplayContainer item = part;
					DisplayInstance child = display.ChildDisplays.FirstOrDefault((DisplayInstance candidate) => candidate.Source == item);
					if (child != null)
					{
						yield return child.TopLevelDisplays.FirstOrDefault<IVisualTransform>();
						display = child;
					}
				}

				yield break;
			}

			/// <summary>
			/// Index is this usage's position in the owner's Usages, which ReadUsage uses to find
			/// it again.
			/// </summary>
			internal void WriteXml(XmlWriter writer, SymbolExportWriter context)
			{
				if (this.links != null && this.links.Count > 0)
				{
					writer.WriteStartElement(UsageElementName);
					XmlFormatter.WriteAttribute(
						writer,
						"Index",
						this.owner.Usages.IndexOf(this).ToString(CultureInfo.InvariantCulture));
					this.links.ForEach(delegate(SurfacePathDecoration link)
					{
						link.WriteXml(writer, context, this.part.GetContent());
					});

					writer.WriteEndElement();
				}
			}

			/// <summary>
			/// The begin callback swaps in a fresh list, so links read from XML replace the current
			/// ones instead of being added to them.
			/// </summary>
			internal void ReadXml(XmlReader reader, XmlReadContext context)
			{
				XmlFormatter.ReadElementWithoutEmptyBody(
					reader,
					UsageElementName,
					null,
					delegate
					{
						this.links = new List<SurfacePathDecoration>();
						return null;
					},
					(XmlReader bodyReader) => SurfacePathDecoration.ReadXml(bodyReader, context, () => this.part.GetContent(), delegate(SurfacePathDecoration link)
					{
						this.links.Add(link);
					}),
					null);
			}

			/// <summary>
			/// Returns null when the element is not RepeatUsage or Index is missing, unparsable, or
			/// not below Usages.Count.
			/// </summary>
			internal static RepeatUsage ReadUsage(XmlReader reader, XmlReadContext context, RepeatDisplay owner)
			{
				if (reader.Name == "RepeatUsage")
				{
					int index = -1;
					string attribute = reader.GetAttribute("Index");
					if (!string.IsNullOrEmpty(attribute))
					{
						var parsed = int.TryParse(
							attribute,
							NumberStyles.Any,
							CultureInfo.InvariantCulture,
							out index);

						if (parsed && index < owner.Usages.Count)
						{
							RepeatUsage usage = owner.Usages[index];
							usage.ReadXml(reader, context);
							return usage;
						}
					}
				}

				return null;
			}

			public IEnumerable<DisplayInstance> Displays
			{
				get
				{
					return this.part.GetInstances();
				}
			}

			/// <summary>
			/// True when the part's content has at least one item; the links list is not checked.
			/// </summary>
			public bool HasLinks
			{
				get
				{
					return this.part.GetContent().Items()
						.Count > 0;
				}
			}

			internal DisplayInstance CreateUsageDisplay(IDisplayNode node, ChangeTracker tracker, VisualAlignment alignment, Vector3 offset)
			{
				return new UsageDisplay(this, node, tracker, offset);
			}

			/// <summary>
			/// Draws one usage along the shared vertices through a single graphics target taken
			/// from the node.
			/// </summary>
			internal class UsageDisplay : DisplayInstance
			{
				private RepeatUsage usage;

				/// <summary>
				/// Last version returned by the offset function; int.MinValue is what gets passed
				/// on the first update.
				/// </summary>
				private int vertexVersion = int.MinValue;

				private Vector3 offset;

				private GraphicsTarget graphicsTarget;

				private IVisualSession currentSession;

				/// <summary>
				/// Runs an immediate update, so points, repeat settings and links are applied as
				/// soon as the display is created.
				/// </summary>
				public UsageDisplay(RepeatUsage usage, IDisplayNode node, ChangeTracker tracker, Vector3 offset)
				{
					this.usage = usage;
					this.Offset = offset;
					this.graphicsTarget = node.GetLabelInfo();

					this.UpdateGraphics(
						UpdateReason.Immediate,
						node,
						tracker,
						Vector3.UNIT_SCALE,
						null,
						null,
						null);
				}

				public void UpdateGraphics(
					UpdateReason reason,
					IDisplayNode node,
					ChangeTracker tracker,
					Vector3 scaling,
					DisplayGroup group,
					ObjectRunSpace runSpace,
					ContextStack contextStack)
				{
					// The target's content is only reset when the part returns a different session
					// object than last time.
					IVisualSession session = this.usage.Usage
						.CreateDisplay(node);

					if (!ReferenceEquals(this.currentSession, session))
					{
						this.graphicsTarget.SetContent(session);
						this.currentSession = session;
					}

					// When Item1 is false the earlier points stay in place; repeat settings and
					// links are still applied on every call.
					Tuple<bool, int> tuple = this.usage.owner.EvaluateOffsetFunction(this.vertexVersion);

					if (tuple.Item1)
					{
						this.vertexVersion = tuple.Item2;
						var source = this.usage.owner.Vertices;
						// Each vertex is shifted by Offset, for example (2,3,4) with offset
						// (1,0,0) becomes (3,3,4).
						if (this.Offset != Vector3.ZERO)
						{
							source = source.Select<Vector3, Vector3>(this.AddOffset)
								.ToList<Vector3>();
						}

						this.graphicsTarget.SetPoints(source.ToList<Vector3>());
					}

					this.graphicsTarget.SetRepeat(
						this.usage.Usage
							.GetSpaceBetween(),
						this.usage.owner.repeatFlag,
						this.usage.owner.Scale);

					this.usage.ApplyLinks(
						this.graphicsTarget as ISubpartMaterialApplier,
						node,
						this);
				}

				/// <summary>
				/// With a group the target is removed from it, otherwise its endpoint is linked;
				/// the target is then set to null, so a second call does nothing.
				/// </summary>
				public void DestroyGraphics(DisplayGroup group)
				{
					if (this.graphicsTarget != null)
					{
						if (group != null)
						{
							group.RemoveChild(this.graphicsTarget);
						}
						else
						{
							((IVisualTransform)this.graphicsTarget).LinkEndpoint();
						}

						this.graphicsTarget = null;
					}
				}

				public IEnumerable<IVisualTransform> TopLevelDisplays
				{
					get
					{
						yield return this.graphicsTarget;
						yield break;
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

				private Vector3 AddOffset(Vector3 vertex)
				{
					return vertex + this.Offset;
				}

				public IEnumerable<DisplayInstance> ChildDisplays
				{
					get
					{
						return this.usage.Displays;
					}
				}

				public IDisplayContainer Source
				{
					get
					{
						return null;
					}
				}

				/// <summary>
				/// Takes the non-null materials from this usage's decorated links, then adds the
				/// materials of every instance of the part, treating a null list as empty.
				/// </summary>
				public IEnumerable<IMaterial> AppliedMaterials
				{
					get
					{
						return (from link in this.usage.links
							where link.nestedDecoration != null
							select link.nestedDecoration.GetMaterial(null)).Where<IMaterial>((IMaterial material) => material != null)
						.Concat(from display in this.usage.Displays
							from material in display.AppliedMaterials ?? Enumerable.Empty<IMaterial>()
							select material);
					}
				}
			}
		}

		/// <summary>
		/// Shows every usage that has content, keeping their displays in step with the owner's
		/// usages version.
		/// </summary>
		private class RepeatInstanceDisplay : DisplayInstance
		{
			private RepeatDisplay owner;

			/// <summary>
			/// Keyed by usage; holds only usages whose HasLinks was true at the last rebuild.
			/// </summary>
			private Dictionary<RepeatUsage, DisplayInstance> displays = new Dictionary<RepeatUsage, DisplayInstance>();

			/// <summary>
			/// Starts at -1, which differs from the owner's initial 0, so the first update always
			/// reconciles.
			/// </summary>
			private int lastUsagesVersion = -1;

			private VisualAlignment alignment;

			private Vector3 offset;

			public RepeatInstanceDisplay(RepeatDisplay owner, IDisplayNode node, ChangeTracker tracker, VisualAlignment alignment, Vector3 offset)
			{
				this.owner = owner;
				this.alignment = alignment;
				this.Offset = offset;
				foreach (RepeatUsage usage in from candidate in this.owner.Usages
					where candidate.HasLinks
					select candidate)
				{
					DisplayInstance value = usage.CreateUsageDisplay(node, tracker, alignment, this.Offset);
					this.displays[usage] = value;
				}
			}

			public void UpdateGraphics(
				UpdateReason reason,
				IDisplayNode node,
				ChangeTracker tracker,
				Vector3 scaling,
				DisplayGroup group,
				ObjectRunSpace runSpace,
				ContextStack contextStack)
			{
				// Displays for usages that no longer qualify are destroyed, and new usages get
				// displays whose top-level visuals are added to group when one is given. Both key
				// sets are turned into arrays first, because the dictionary is changed inside the
				// loops.
				if (this.lastUsagesVersion != this.owner.usagesVersion)
				{
					IEnumerable<RepeatUsage> enumerable = from candidate in this.owner.Usages
						where candidate.HasLinks
						select candidate;

					RepeatUsage[] array = enumerable.Except(this.displays.Keys)
						.ToArray<RepeatUsage>();

					foreach (
						RepeatUsage current in
						this.displays.Keys.Except(enumerable)
							.ToArray<RepeatUsage>())
					{
						DisplayInstance removed = this.displays[current];
						this.displays.Remove(current);
						removed.DestroyGraphics(group);
					}

					foreach (RepeatUsage usage in array)
					{
						DisplayInstance added = usage.CreateUsageDisplay(node, tracker, this.alignment, this.Offset);
						this.displays[usage] = added;
						if (group != null)
						{
							foreach (IVisualTransform topLevel in added.TopLevelDisplays)
							{
								group.AddChild(topLevel);
							}
						}
					}

					this.lastUsagesVersion = this.owner.usagesVersion;
				}

				// Newly added displays were already updated in their constructor and are updated
				// again here.
				foreach (DisplayInstance display in this.displays.Values)
				{
					display.UpdateGraphics(reason, node, tracker, scaling, group, runSpace, contextStack);
				}
			}

			/// <summary>
			/// Sets displays to null, so a second call does nothing.
			/// </summary>
			public void DestroyGraphics(DisplayGroup group)
			{
				if (this.displays != null)
				{
					foreach (DisplayInstance display in this.displays.Values)
					{
						display.DestroyGraphics(group);
					}

					this.displays = null;
				}
			}

			public IEnumerable<IVisualTransform> TopLevelDisplays
			{
				get
				{
					return this.displays.Values.SelectMany<DisplayInstance, IVisualTransform>((DisplayInstance display) => display.TopLevelDisplays);
				}
			}

			/// <summary>
			/// Pushes the new offset to each existing usage display; displays created later get it
			/// through CreateUsageDisplay.
			/// </summary>
			public Vector3 Offset
			{
				get
				{
					return this.offset;
				}

				set
				{
					this.offset = value;
					foreach (DisplayInstance display in this.displays.Values)
					{
						display.Offset = value;
					}
				}
			}

			public IEnumerable<DisplayInstance> ChildDisplays
			{
				get
				{
					return this.displays.Values.SelectMany((DisplayInstance display) => display.ChildDisplays);
				}
			}

			public IDisplayContainer Source
			{
				get
				{
					return null;
				}
			}

			public IEnumerable<IMaterial> AppliedMaterials
			{
				get
				{
					return this.displays.Values.SelectMany<DisplayInstance, IMaterial>((DisplayInstance display) => display.AppliedMaterials);
				}
			}
		}
	}
}
