/*
 * Lays out a process's step flow as a grid of exit hosts, rebuilds that grid whenever the process
 * changes, and turns grid cells back into model edits and selections. Each edit builds a new flow
 * tree from the process's begin step, changes it through FlowNode helpers, and passes it to
 * Rebuild, which lays it out and fills the cells. PlaceRoute, MoveRoute and ResolveExit take a
 * RouteAction: Commit changes the flow, while Preview fills a RouteResult or returns a target.
 * Click handling and multi-step selection analysis read the same grid and the live step links.
 * Change notices go through NotifyChanged, which an open BeginUpdate scope can hold back until
 * disposal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using GalteZa;

namespace Decorations
{
	internal class RouteGraph
	{
		/// <summary>
		/// Registered with this graph in the constructor; it supplies selection state, the pending
		/// colour and pending-step handling.
		/// </summary>
		private readonly App.Tools.ProcessSelection selection;

		private readonly Definitions.ProcessElement process;

		/// <summary>
		/// Indexed [depth, height] by each layout node's position; slots with no layout node stay
		/// null, and the whole grid is null only while Rebuild is running.
		/// </summary>
		private StepExitHost[,] cells;

		/// <summary>
		/// Reset to 0 at the start of each Rebuild; the layout pass receives this graph, and the
		/// row count uses the larger of this field and the root's depth.
		/// </summary>
		public int MaxDepth = 0;

		/// <summary>
		/// Cleared at the start of every Rebuild.
		/// </summary>
		private List<LayoutNode> nodes = new List<LayoutNode>();

		/// <summary>
		/// Set after PlaceRoute commits a new step; ClearPendingRoute then rebuilds the grid from
		/// the process alone.
		/// </summary>
		private bool hasPendingRoute = false;

		private IBounds strategy;

		/// <summary>
		/// Non-null only while a BeginUpdate scope is open; NotifyChanged then marks it dirty
		/// instead of raising Changed.
		/// </summary>
		private UpdateScope updateScope;

		public event Action<RouteGraph> Changed;

		public event Action Invalidated;

		public event EventHandler<ImageEventArgs> ImageRequested;

		public RouteGraph(Definitions.ProcessElement process, App.Tools.ProcessSelection selection)
		{
			// Only process is checked here, but selection is used on the next lines, so it must
			// not be null either.
			if (process == null)
			{
				throw new System.ArgumentException();
			}
			this.process = process;
			this.selection = selection;
			this.selection.AddEntry(this);
			this.process.AddStepsChangedHandler(new System.Action<Definitions.ProcessElement>(this.OnProcessChanged));
			// Parent is dereferenced without a check; when there is no coordinator, no run
			// handlers are attached.
			App.Experiments.ModelSession session = this.process.Parent.Coordinator;
			if (session != null)
			{
				session.AddRunStartingHandler(new CancelEventHandler(this.OnRunStarting));
				session.AddRunEndedHandler(new EventHandler(this.OnRunEnded));
				session.AddRunFinishedHandler(new EventHandler(this.OnRunFinished));
				session.AddRunUpdatedHandler(new EventHandler(this.OnRunUpdated));
			}
			this.Rebuild(this.CreateRootNode(), true);
		}

		public Definitions.ProcessElement Element
		{
			get
			{
				return this.process;
			}
		}

		public bool IsElement(Definitions.ProcessElement element)
		{
			return this.process == element;
		}

		public App.Tools.ProcessSelection Host
		{
			get
			{
				return this.selection;
			}
		}

		public StepExitHost[,] Cells
		{
			get
			{
				return this.cells;
			}
		}

		public string ElementName
		{
			get
			{
				return this.process.InstanceName;
			}
		}

		public string ElementDescription
		{
			get
			{
				return this.process.Description;
			}
		}

		public int ElementIndex
		{
			get
			{
				return this.process.GetActiveRunSpaceCount();
			}
		}

		public int CountLinksTo(Tables.ModelStep step)
		{
			int count = 0;
			// If any link in the parent, coordinator or current-run chain is null, sequence is
			// null and the count is 0.
			Definitions.StepSequence sequence = this.process.Parent?.Coordinator?.currentRun?.SiteObjectsRunSpace().ProcessRunSpaces[this.process.RunSpaceIndex];
			if (sequence != null)
			{
				using (Definitions.StepSequence.TokenEnumerator tokens = sequence.GetTokenEnumerator())
				{
					while (tokens.MoveNext())
					{
						Definitions.TokenRunSpace2 token = tokens.Current;
						// Tokens with no trace info are skipped; only tokens that point at exactly
						// this step are counted.
						if (token.traceInfo != null && token.traceInfo == step)
						{
							count++;
						}
					}
				}
			}
			return count;
		}

		public int ReferenceCount
		{
			get
			{
				// The result is only ever 0 or 1: it is 1 when the run space host has a non-empty
				// event name or is a reference.
				if (this.process.GetRunSpaceHost().GetEventName().Length > 0 || this.process.GetRunSpaceHost().IsAReference())
				{
					return 1;
				}
				return 0;
			}
		}

		public string LabelAt(int index)
		{
			return this.process.GetRunSpaceHost().ReferenceName;
		}

		public bool IsActiveElement
		{
			get
			{
				return this.selection.GetSingleSelectedProcess() == this.process;
			}
		}

		public bool IsSelected
		{
			get
			{
				return this.selection.IsProcessSelected(this.process);
			}
		}

		public bool CanInsert
		{
			get
			{
				return this.process.IsDescendantOfRoot(this.selection.Model).IsOtherObject;
			}
		}

		public bool CanRemove
		{
			get
			{
				return this.process.IsDescendantOfRoot(this.selection.Model).IsLocalOverride;
			}
		}

		public bool CanMove
		{
			get
			{
				return this.process.IsDescendantOfRoot(this.selection.Model).HasInterfaceProcess;
			}
		}

		/// <summary>
		/// True if this process's session has an active run, or if any other session of the same
		/// project does.
		/// </summary>
		private bool IsAnyRunActive
		{
			get
			{
				App.Experiments.ModelSession session = this.process.Parent.Coordinator;
				if (session != null)
				{
					if (session.HasActiveRun())
					{
						return true;
					}
					App.Experiments.ProjectInfo project = session.Project;
					if (project != null)
					{
						foreach (App.Experiments.ModelSession other in project.Sessions)
						{
							if (other.HasActiveRun())
							{
								return true;
							}
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Passed into every SetSelection call made by this graph.
		/// </summary>
		public bool IsConstrained
		{
			get
			{
				return this.CanInsert || this.IsAnyRunActive;
			}
		}

		public List<LayoutNode> Nodes
		{
			get
			{
				return this.nodes;
			}
		}

		/// <summary>
		/// Each call starts from a new root and an empty step-to-node dictionary, so edits are
		/// applied to a flow tree built from the current begin step.
		/// </summary>
		private FlowNode CreateRootNode()
		{
			return new FlowNode((Tables.ModelStep)this.process.GetBeginStep(), new Dictionary<Tables.ModelStep, FlowNode>());
		}

		/// <summary>
		/// Lays out the tree from root, sizes the grid to fit, and creates one host per layout node
		/// collected in the dictionary, placing each at [Depth, Height]. Pass notify as false when
		/// the caller will raise Changed itself or only needs the grid for a lookup.
		/// </summary>
		private void Rebuild(FlowNode root, bool notify)
		{
			this.nodes.Clear();
			this.cells = null;
			this.MaxDepth = 0;
			Dictionary<FlowNode, LayoutNode> dictionary = new Dictionary<FlowNode, LayoutNode>();
			LayoutNode rootLayout = new LayoutNode(this, dictionary, root, 0, 0);
			// Example: a root with MaxDepth 3 and MaxHeight 1, and this field still 0, gives a
			// grid of 4 rows by 2 columns.
			int rows = System.Math.Max(rootLayout.MaxDepth, this.MaxDepth) + 1;
			int columns = rootLayout.MaxHeight + 1;
			this.cells = new StepExitHost[rows, columns];
			foreach (LayoutNode layoutNode in dictionary.Values)
			{
				StepExitHost host = null;
				// Nodes with a non-default Kind get a plain host with only a main exit;
				// default-Kind nodes are steps and get a highlighted host with three exits and
				// display state.
				if (layoutNode.Node.Kind != default(AlignmentMode))
				{
					host = new StepExitHost(this);
					host.MainExit.ApplyLayoutSlot(layoutNode.MainSlot);
				}
				else
				{
					App.Tools.HighlightedExitHost highlighted = new App.Tools.HighlightedExitHost(this);
					host = highlighted;
					host.Name = layoutNode.Node.Name;
					host.Label = layoutNode.Node.InstanceName;
					// A node with no model step is drawn highlighted.
					if (layoutNode.Node.Element == null)
					{
						highlighted.Highlighted = true;
					}
					host.MainExit.ApplyLayoutSlot(layoutNode.MainSlot);
					highlighted.AlternateExit.ApplyLayoutSlot(layoutNode.AlternateSlot);
					highlighted.SecondAlternateExit.ApplyLayoutSlot(layoutNode.SecondSlot);
					highlighted.Selected = layoutNode.IsBreakpoint;
					highlighted.Visible = layoutNode.IsMarked;
					highlighted.Enabled = layoutNode.IsSelected;
					highlighted.Tint = layoutNode.Tint;
					highlighted.Caption = layoutNode.Caption;
					// For such a node, the node's own IsMarked replaces the visibility taken from
					// the layout node.
					if (layoutNode.Node.Element == null)
					{
						highlighted.Visible = layoutNode.Node.IsMarked;
					}
				}
				host.Kind = layoutNode.Node.Kind;
				host.Layout = layoutNode;
				// If two layout nodes share a position, the one enumerated later is the one kept.
				this.cells[layoutNode.Depth, layoutNode.Height] = host;
			}
			if (notify)
			{
				this.NotifyChanged();
			}
		}

		/// <summary>
		/// Scans row by row and returns the first cell whose node holds step; ExitSpan.Origin is
		/// returned both when nothing matches and when there is no grid.
		/// </summary>
		public ExitSpan FindCell(Tables.ModelStep step)
		{
			if (this.cells != null)
			{
				for (int i = 0; i < this.cells.GetLength(0); i++)
				{
					for (int j = 0; j < this.cells.GetLength(1); j++)
					{
						if (this.cells[i, j] != null && this.cells[i, j].Layout != null && this.cells[i, j].Layout.Node != null && this.cells[i, j].Layout.Node.Element == step)
						{
							return new ExitSpan(i, j);
						}
					}
				}
			}
			return ExitSpan.Origin;
		}

		private bool IsInBounds(int row, int column)
		{
			// Expects cells to be built; every caller runs after a Rebuild.
			return row >= 0 && row < this.cells.GetLength(0) && column >= 0 && column < this.cells.GetLength(1);
		}

		/// <summary>
		/// A Justify cell stands for an exit link, so node is moved onto that link's source step
		/// and exit type; any other cell has node attached after the cell's step through its main
		/// exit, and only if node is enabled.
		/// </summary>
		private void LinkToCell(StepExitHost host, FlowNode root, FlowNode node)
		{
			if (host.Layout.Node.Kind == AlignmentMode.Justify)
			{
				FlowNode.FlowLink link = host.Layout.Node.Incoming[0];
				FlowNode.MoveExitLink(root, node, link.Source.Element, link.ExitType);
			}
			else if (node.IsEnabled)
			{
				FlowNode.MoveMainLink(root, node, host.Layout.Node.Element, global::Dorvetec.Containers.StepExitType.Main);
			}
		}

		/// <summary>
		/// Justify cells give a Linked result that names the incoming link's source step and exit
		/// type; other cells give a Standalone result whose Exit is the cell's step.
		/// </summary>
		private void ConfigureResult(StepExitHost host, Tables.ModelStep step, RouteResult result)
		{
			if (host.Layout.Node.Kind == AlignmentMode.Justify)
			{
				FlowNode.FlowLink link = host.Layout.Node.Incoming[0];
				result.Kind = LinkKind.Linked;
				result.ExitType = link.ExitType;
				result.Target = link.Source.Element;
			}
			else
			{
				Tables.ModelStep exit = host.Layout.Node.Element;
				result.Exit = exit;
				result.Kind = LinkKind.Standalone;
			}
		}

		/// <summary>
		/// Commit inserts a new node built from definition at the cell and leaves it pending;
		/// Preview fills the result without moving anything in the grid. Cells out of range, the
		/// origin cell and empty cells leave the result empty.
		/// </summary>
		public RouteResult PlaceRoute(Tables.StepDefinition definition, ExitSpan cell, RouteAction action)
		{
			RouteResult result = new RouteResult();
			// Any earlier pending route is dropped without notifying; notify becomes true if a
			// rebuild happened, so listeners still hear of it unless a branch below notifies
			// itself.
			bool notify = this.ClearPendingRoute(false);
			this.hasPendingRoute = false;
			if (this.IsInBounds(cell.X(), cell.Y()))
			{
				// The root layout node is built at 0, 0, so that cell is never a target.
				if (cell.X() != 0 || cell.Y() != 0)
				{
					StepExitHost host = this.cells[cell.X(), cell.Y()];
					if (host != null)
					{
						if (action == RouteAction.Commit)
						{
							FlowNode root = this.CreateRootNode();
							// Without a selection the new node gets Color.Empty.
							this.LinkToCell(host, root, FlowNode.FromDefinition(definition, ((this.selection != null) ? this.selection.GetPendingColor() : System.Drawing.Color.Empty)));
							this.Rebuild(root, true);
							this.hasPendingRoute = true;
							// Rebuild has already raised Changed.
							notify = false;
						}
						else if (action == RouteAction.Preview)
						{
							Textures.MultipleItemDefinition multiple = definition as Textures.MultipleItemDefinition;
							if (multiple != null)
							{
								// A disabled multiple-item definition over a cell that holds a
								// step yields an empty read result and no link details.
								if (!multiple.Enabled && host.Layout.Node.Element != null)
								{
									result.Route = new App.Tools.ProcessSelection.StepReadResult();
								}
								else if (this.selection != null)
								{
									result.Route = this.selection.ReadStepForProcess(this.process);
									result.Element = this.process;
									this.ConfigureResult(host, null, result);
									notify = false;
								}
							}
							else
							{
								// This Preview branch adds a new step to the process and hands it
								// to the selection as the pending step.
								result.Source = this.process.AddElement(definition, null);
								if (this.selection != null)
								{
									this.selection.ApplyPendingStep(result.Source);
								}
								result.Element = this.process;
								this.ConfigureResult(host, result.Source, result);
								notify = false;
							}
						}
					}
				}
			}
			if (notify)
			{
				this.NotifyChanged();
			}
			return result;
		}

		/// <summary>
		/// Rebuilds from the process without notifying and reports whether a rebuild happened;
		/// resetting hasPendingRoute is left to the caller, as PlaceRoute does.
		/// </summary>
		public bool ClearPendingRoute(bool force)
		{
			if (this.hasPendingRoute)
			{
				this.Rebuild(this.CreateRootNode(), false);
				return true;
			}
			return false;
		}

		public bool HasPendingRoute
		{
			get
			{
				return this.hasPendingRoute;
			}
		}

		/// <summary>
		/// Token handlers, end steps and steps of other processes are ignored and give an empty
		/// result, as does dropping a step on the cell it already occupies.
		/// </summary>
		public RouteResult MoveRoute(Tables.ModelStep step, ExitSpan cell, RouteAction action)
		{
			RouteResult result = new RouteResult();
			if (!(step is AddInLoading.ProcessTokenHandler) && !(step is Steps.EndInstance) && step.Container == this.Element)
			{
				bool notify = true;
				// Rebuilt first so FindCell compares against the current layout.
				this.Rebuild(this.CreateRootNode(), false);
				if (cell != this.FindCell(step))
				{
					FlowNode root = this.CreateRootNode();
					// The grid is rebuilt without the moved step, so the target cell is looked up
					// in that layout.
					FlowNode detached = FlowNode.DetachNode(root, step);
					this.Rebuild(root, false);
					if (this.IsInBounds(cell.X(), cell.Y()) && (cell.X() != 0 || cell.Y() != 0))
					{
						StepExitHost host = this.cells[cell.X(), cell.Y()];
						if (host != null)
						{
							if (action == RouteAction.Commit)
							{
								this.LinkToCell(host, root, detached);
								this.Rebuild(root, true);
								notify = false;
							}
							else if (action == RouteAction.Preview)
							{
								result.Source = step;
								result.Element = this.process;
								this.ConfigureResult(host, step, result);
								// If the step is already linked that way, the full layout is
								// restored; otherwise the grid keeps the layout without the step.
								if (result.IsConnected)
								{
									this.Rebuild(this.CreateRootNode(), false);
								}
								notify = false;
							}
						}
					}
					// Reached for out-of-range, origin or empty cells: the full layout is restored
					// and listeners are notified.
					if (notify)
					{
						this.Rebuild(this.CreateRootNode(), false);
						this.NotifyChanged();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The target is the step in the given cell, or null for out-of-range, origin or empty
		/// cells. Commit points the step's exit at that target, which may be null, and returns
		/// null. Preview returns the target and changes nothing.
		/// </summary>
		public Tables.ModelStep ResolveExit(Tables.ModelStep step, global::Dorvetec.Containers.StepExitType exitType, ExitSpan cell, RouteAction action)
		{
			this.Rebuild(this.CreateRootNode(), false);
			Tables.ModelStep target = null;
			if (this.IsInBounds(cell.X(), cell.Y()) && (cell.X() != 0 || cell.Y() != 0))
			{
				StepExitHost host = this.cells[cell.X(), cell.Y()];
				if (host != null)
				{
					target = host.Layout.Node.Element;
				}
			}
			if (action == RouteAction.Commit)
			{
				FlowNode root = this.CreateRootNode();
				FlowNode.ReplaceExitTarget(root, step, exitType, target);
				this.Rebuild(root, true);
			}
			else if (action == RouteAction.Preview)
			{
				return target;
			}
			return null;
		}

		public ElementStepPair DetachStep()
		{
			ElementStepPair pair = default(ElementStepPair);
			// Only a single selected step that belongs to this process and is neither a token
			// handler nor an end step can be detached; otherwise the default pair is returned.
			if (this.selection.GetSingleSelectedStep() != null && this.process.GetSteps().Contains(this.selection.GetSingleSelectedStep()) && !(this.selection.GetSingleSelectedStep() is AddInLoading.ProcessTokenHandler) && !(this.selection.GetSingleSelectedStep() is Steps.EndInstance))
			{
				pair = new ElementStepPair(this.process, this.selection.GetSingleSelectedStep());
				// The selection keeps the process but no longer has a step.
				this.selection.SetSelection(this.process, null, global::Dorvetec.Containers.StepExitType.None, this.IsConstrained, false, false, false);
			}
			return pair;
		}

		/// <summary>
		/// Checks whether the selected steps form one contiguous block and finds where it is entered and left.
		/// </summary>
		public bool TryResolveSelection(bool allowMultipleExits, out Tables.ModelStep mainSource, out Tables.ModelStep exitStep, out global::Dorvetec.Containers.StepExitType exitType, out Tables.ModelStep previousStep, out Tables.ModelStep nextStep)
		{
			mainSource = null;
			exitStep = null;
			exitType = global::Dorvetec.Containers.StepExitType.None;
			previousStep = null;
			nextStep = null;
			if (!this.selection.HasMultipleSteps())
			{
				return false;
			}
			Scheduling.ReadOnlySetView<Tables.ModelStep> selected = Scheduling.ReadOnlySetExtensions.AsReadOnly<Tables.ModelStep>(new HashSet<Tables.ModelStep>(this.selection.GetSelectedSteps())); //Selected Model Steps
			HashSet<Tables.ModelStep> connected = new HashSet<Tables.ModelStep>();
			// Example: with A, B and D selected and flow A→B→C→D, the walk from A reaches only A
			// and B because C is outside the selection, so the sets differ and the method returns
			// false.
			this.CollectConnected(selected.First(), selected, connected); //Does this string together the selected model steps to make sure it is contiguous
			if (!connected.SetEquals(selected))
			{
				return false;
			}
			mainSource = this.FindMainSource(selected); //main source position
			if (mainSource == null)
			{
				return false;
			}
			previousStep = this.FindPreviousStep(selected, mainSource);
			using (Scheduling.ReadOnlySetView<Tables.ModelStep>.SetViewEnumerator steps = selected.GetEnumeratorView())
			{
				while (steps.MoveNext())
				{
					Tables.ModelStep step = steps.Current;
					if (step.Container != this.Element)
					{
						return false;
					}
					if (step is AddInLoading.ProcessTokenHandler)
					{
						return false;
					}
					// Each exit that leaves the selection is a candidate next step. Without
					// allowMultipleExits, a second leaving exit fails, even if it leads to the
					// same step.
					Tables.ModelStep following = step.PrimaryExit.Target?.entryPoint;
					if (following != null && !selected.ContainsItem(following))
					{
						if (!allowMultipleExits && nextStep != null)
						{
							return false;
						}
						nextStep = following;
					}
					following = step.AlternateExit?.Target?.entryPoint; //alt
					if (following != null && !selected.ContainsItem(following))
					{
						if (!allowMultipleExits && nextStep != null)
						{
							return false;
						}
						nextStep = following;
					}
				}
			}
			// If the exit route found from the main source continues to a step outside the
			// selection, that step replaces the next step chosen above.
			Tables.ModelStep.ExitRoute route = mainSource.FindExitRoute(selected, new HashSet<Tables.ModelStep>(), true);
			if (route.Step != null)
			{
				Tables.ModelStep next = route.GetNextStep();
				if (next != null && !selected.ContainsItem(next))
				{
					nextStep = next;
				}
			}
			exitStep = route.Step;
			exitType = route.ExitKind;
			return true;
		}

		/// <summary>
		/// A recursive depth-first fill that follows incoming connectors and both outgoing exits
		/// but never leaves the selected set; connected also serves as the visited set, so cycles
		/// end.
		/// </summary>
		private void CollectConnected(Tables.ModelStep step, Scheduling.ReadOnlySetView<Tables.ModelStep> selectedSteps, HashSet<Tables.ModelStep> connected)
		{
			if (selectedSteps.ContainsItem(step) && !connected.Contains(step))
			{
				connected.Add(step);
				foreach (ModelElements.Connector connector in step.Routing.entries)
				{
					if (connector.Owner != null)
					{
						this.CollectConnected(connector.Owner, selectedSteps, connected);
					}
				}
				if (step.PrimaryExit.Target != null)
				{
					this.CollectConnected(step.PrimaryExit.Target.entryPoint, selectedSteps, connected);
				}
				if (step.AlternateExit?.Target != null)
				{
					this.CollectConnected(step.AlternateExit?.Target.entryPoint, selectedSteps, connected);
				}
			}
		}

		/// <summary>
		/// Finds the selected step that is entered only from outside the selection, or else the one closest to the start.
		/// </summary>
		private Tables.ModelStep FindMainSource(Scheduling.ReadOnlySetView<Tables.ModelStep> selectedSteps)
		{
			// TrueForAll is true on an empty list, so a selected step with no entries also counts
			// as entered only from outside.
			var list = selectedSteps.Where(step => step.Routing.entries.TrueForAll(connector => !selectedSteps.ContainsItem(connector.Owner))).ToList();
			if (list.Count() == 1)
			{
				return list.First();
			}
			Dictionary<Tables.ModelStep, int> depthByStep = new Dictionary<Tables.ModelStep, int>();
			// In Before order, the first visited step gets depth 0 and every later step gets one
			// more than its first entry that already has a depth. Example: begin→S→T with T also
			// reachable from U gives S 0, T 1.
			this.Traverse(VisitTiming.Before, step =>
			{
				if (depthByStep.Count == 0)
				{
					depthByStep.Add(step, 0);
					return;
				}
				var previous = step.Routing.entries.Where(connector => depthByStep.ContainsKey(connector.Owner)).First().Owner;
				depthByStep.Add(step, depthByStep[previous] + 1);
			}); //Records for each step the number of main steps from the start.
			Tables.ModelStep[] array = selectedSteps.OrderBy(step => depthByStep[step]).ToArray();
			var first = array[0];
			// Only a single shallowest step is accepted; if the two shallowest steps tie, there is
			// no main source.
			if (depthByStep[array[1]] > depthByStep[first])
			{
				return first;
			}
			return null;
		}

		private Tables.ModelStep FindPreviousStep(Scheduling.ReadOnlySetView<Tables.ModelStep> stepInstances, Tables.ModelStep step)
		{
			// An outside step entering through its main exit is preferred; otherwise one entering
			// through its alternate exit; otherwise null.
			Tables.ModelStep previous = step.Routing.entries.FirstOrDefault(this.IsExternalMainSource)?.Owner;
			if (previous == null)
			{
				previous = step.Routing.entries.FirstOrDefault(this.IsExternalAlternateSource)?.Owner;
			}
			return previous;
		}

		/// <summary>
		/// Walks depth first from the step after the begin step's primary exit, so the begin step
		/// itself is never visited. Alternate exits are followed before primary ones, and the
		/// visited set stops cycles.
		/// </summary>
		public void Traverse(VisitTiming timing, Action<Tables.ModelStep> action)
		{
			HashSet<Tables.ModelStep> visited = new HashSet<Tables.ModelStep>();
			Tables.ModelStep first = this.process.GetBeginStep().PrimaryExit?.Target?.entryPoint;
			if (first != null)
			{
				Visit(first, action);
			}

			void Visit(Tables.ModelStep step, Action<Tables.ModelStep> visit)
			{
				if (visited.Contains(step))
				{
					return;
				}
				visited.Add(step);
				if (timing == VisitTiming.Before)
				{
					visit(step);
				}
				Tables.ModelStep next = step.AlternateExit?.Target?.entryPoint; //alt
				if (next != null)
				{
					Visit(next, visit);
				}
				if (timing == VisitTiming.Between)
				{
					visit(step);
				}
				next = step.PrimaryExit?.Target?.entryPoint; //main
				if (next != null)
				{
					Visit(next, visit);
				}
				if (timing == VisitTiming.After)
				{
					visit(step);
				}
			}
		}

		/// <summary>
		/// Same row-by-row scan as FindCell, but it returns the host and expects every filled cell
		/// to have a layout and node.
		/// </summary>
		private StepExitHost FindHost(Tables.ModelStep step)
		{
			if (this.cells != null)
			{
				for (int i = 0; i < this.cells.GetLength(0); i++)
				{
					for (int j = 0; j < this.cells.GetLength(1); j++)
					{
						StepExitHost host = this.cells[i, j];
						if (host != null && host.Layout.Node.Element == step)
						{
							return host;
						}
					}
				}
			}
			return null;
		}

		private bool TrySelectExit(int row, int column, StepExitHost host, StepExitHost.ExitTracker tracker, global::Dorvetec.Containers.StepExitType exitType)
		{
			// Succeeds only when this exit's tracked span is the clicked cell and that cell is
			// entered by more than one link; the step and exit type are then selected.
			if (tracker.Span == new ExitSpan(row, column) && this.cells[row, column].Layout.Node.Incoming.Count > 1)
			{
				this.selection.SetSelection(this.process, host.Layout.Node.Element, exitType, this.IsConstrained, false, false, false);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Handles a click on a cell. A step cell needs a non-default kind, and any cell is
		/// accepted when overrideKind is set. For an Auxiliary click with one selected step, the
		/// exits of that step that lead into this cell are tried first: alternate, then second
		/// alternate, then main. A Justify cell then selects its incoming link, and other cells
		/// select their step with extend and toggle. A miss clears the step selection and returns
		/// false.
		/// </summary>
		public bool TryRoute(int row, int column, DisplayKind kind, DisplayKind overrideKind, bool extend, bool toggle)
		{
			if (this.IsInBounds(row, column) && this.cells[row, column] != null && ((this.cells[row, column].Kind == default(AlignmentMode) && kind != default(DisplayKind)) || overrideKind != default(DisplayKind)))
			{
				if (this.selection.GetSingleSelectedStep() != null && ((this.cells[row, column].Kind == default(AlignmentMode) && kind == DisplayKind.Auxiliary) || overrideKind == DisplayKind.Auxiliary))
				{
					StepExitHost host = this.FindHost(this.selection.GetSingleSelectedStep());
					if (host != null)
					{
						if (host is App.Tools.HighlightedExitHost && (this.TrySelectExit(row, column, host, ((App.Tools.HighlightedExitHost)host).AlternateExit, global::Dorvetec.Containers.StepExitType.Alternate) || this.TrySelectExit(row, column, host, ((App.Tools.HighlightedExitHost)host).SecondAlternateExit, global::Dorvetec.Containers.StepExitType.SecondAlternate)))
						{
							return true;
						}
						if (this.TrySelectExit(row, column, host, host.MainExit, global::Dorvetec.Containers.StepExitType.Main))
						{
							return true;
						}
					}
				}
				FlowNode node = this.cells[row, column].Layout.Node;
				if (node.Kind == AlignmentMode.Justify)
				{
					this.selection.SetSelection(this.process, node.Incoming[0].Source.Element, node.Incoming[0].ExitType, this.IsConstrained, false, false, false);
				}
				else
				{
					this.selection.SetSelection(this.process, node.Element, global::Dorvetec.Containers.StepExitType.None, this.IsConstrained, false, extend, toggle);
				}
				return true;
			}
			this.selection.SetSelection(this.process, null, global::Dorvetec.Containers.StepExitType.None, this.IsConstrained, false, extend, toggle);
			return false;
		}

		/// <summary>
		/// Get step based on the position in the layout diagram
		/// </summary>
		public Tables.ModelStep GetStepAt(int row, int column)
		{
			// Only step cells (default Kind) return a step; exit-link cells and empty cells give
			// null.
			if (this.IsInBounds(row, column) && this.cells[row, column] != null && this.cells[row, column].Kind == default(AlignmentMode))
			{
				return this.cells[row, column].Layout.Node.Element;
			}
			return null;
		}

		public bool IsAcceptedBy(Tables.ModelStep step)
		{
			if (step == null)
			{
				return false;
			}
			return this.selection.IsStepSelected(step);
		}

		public IBounds Strategy
		{
			get
			{
				return this.strategy;
			}
			set
			{
				this.strategy = value;
			}
		}

		/// <summary>
		/// While the returned scope is open, NotifyChanged calls are collapsed into one Changed
		/// event raised when the scope is disposed, and only if any call happened.
		/// </summary>
		public IDisposable BeginUpdate()
		{
			return new UpdateScope(this);
		}

		public void NotifyChanged()
		{
			if (this.updateScope != null)
			{
				this.updateScope.MarkDirty();
				return;
			}
			if (this.Changed != null)
			{
				// Read into a local so the delegate cannot change between the check and the call.
				var changed = this.Changed;
				changed(this);
			}
		}

		public void RaiseInvalidated()
		{
			if (this.Invalidated != null)
			{
				var invalidated = this.Invalidated;
				invalidated();
			}
		}

		public Image RequestImage()
		{
			ImageEventArgs args = new ImageEventArgs();
			// The picture stays null when there is no handler or no handler sets it.
			if (this.ImageRequested != null)
			{
				this.ImageRequested(this, args);
			}
			return args.Picture;
		}

		/// <summary>
		/// Any change to the process's steps rebuilds the layout and raises Changed.
		/// </summary>
		private void OnProcessChanged(Definitions.ProcessElement element)
		{
			this.Rebuild(this.CreateRootNode(), true);
		}

		/// <summary>
		/// Run start and end raise Changed; run finish and update below raise only Invalidated.
		/// </summary>
		private void OnRunStarting(object sender, CancelEventArgs e)
		{
			this.NotifyChanged();
		}

		private void OnRunEnded(object sender, EventArgs e)
		{
			this.NotifyChanged();
		}

		private void OnRunFinished(object sender, EventArgs e)
		{
			this.RaiseInvalidated();
		}

		private void OnRunUpdated(object sender, EventArgs e)
		{
			this.RaiseInvalidated();
		}

		private bool IsExternalMainSource(ModelElements.Connector connector)
		{
			return !this.selection.GetSelectedSteps().Contains(connector.Owner) && connector.Owner?.GetExitType(connector) == global::Dorvetec.Containers.StepExitType.Main;
		}

		private bool IsExternalAlternateSource(ModelElements.Connector connector)
		{
			return !this.selection.GetSelectedSteps().Contains(connector.Owner) && connector.Owner?.GetExitType(connector) == global::Dorvetec.Containers.StepExitType.Alternate;
		}

		public enum RouteAction : int
		{
			Commit = 0,
			Preview = 1,
		}

		public enum LinkKind : int
		{
			Standalone = 0,
			Linked = 1,
		}

		public class RouteResult
		{
			private Tables.ModelStep source;

			private App.Tools.ProcessSelection.StepReadResult route;

			private Definitions.ProcessElement element;

			private Tables.ModelStep target;

			private Tables.ModelStep exit;

			private LinkKind kind;

			private global::Dorvetec.Containers.StepExitType exitType;

			public Tables.ModelStep Source
			{
				get
				{
					return this.source;
				}
				set
				{
					this.source = value;
				}
			}

			public App.Tools.ProcessSelection.StepReadResult Route
			{
				get
				{
					return this.route;
				}
				set
				{
					this.route = value;
				}
			}

			public Definitions.ProcessElement Element
			{
				get
				{
					return this.element;
				}
				set
				{
					this.element = value;
				}
			}

			public Tables.ModelStep Target
			{
				get
				{
					return this.target;
				}
				set
				{
					this.target = value;
				}
			}

			public Tables.ModelStep Exit
			{
				get
				{
					return this.exit;
				}
				set
				{
					this.exit = value;
				}
			}

			public LinkKind Kind
			{
				get
				{
					return this.kind;
				}
				set
				{
					this.kind = value;
				}
			}

			public global::Dorvetec.Containers.StepExitType ExitType
			{
				get
				{
					return this.exitType;
				}
				set
				{
					this.exitType = value;
				}
			}

			/// <summary>
			/// Standalone: true when Source's primary exit already targets Exit. Linked: true when
			/// the chosen exit of Target is already among Source's entries. Source, and Exit or
			/// Target, must be set, as MoveRoute does before reading this.
			/// </summary>
			public bool IsConnected
			{
				get
				{
					LinkKind kind = this.Kind;
					switch (kind)
					{
					case LinkKind.Standalone:
						return this.Source.PrimaryExit.Target == this.Exit.Routing;
					case LinkKind.Linked:
						{
							global::Dorvetec.Containers.StepExitType exitType = this.ExitType;
							switch (exitType)
							{
							case global::Dorvetec.Containers.StepExitType.Main:
								return this.Source.Routing.entries.Contains(this.Target.PrimaryExit);
							case global::Dorvetec.Containers.StepExitType.Alternate:
								return this.Source.Routing.entries.Contains(this.Target.AlternateExit);
							case global::Dorvetec.Containers.StepExitType.SecondAlternate:
								return this.Source.Routing.entries.Contains(this.Target.SecondAlternateExit);
							default:
								return false;
							}
						}
					default:
						return false;
					}
				}
			}
		}

		public struct ElementStepPair
		{
			private readonly Definitions.ProcessElement element;

			private readonly Tables.ModelStep step;

			public ElementStepPair(Definitions.ProcessElement element, Tables.ModelStep step)
			{
				this.element = element;
				this.step = step;
			}

			public readonly Definitions.ProcessElement Element
			{
				get
				{
					return this.element;
				}
			}

			public readonly Tables.ModelStep Step
			{
				get
				{
					return this.step;
				}
			}
		}

		/// <summary>
		/// Registers itself on the graph when constructed and clears that registration on Dispose,
		/// then raises one Changed if MarkDirty was called in between.
		/// </summary>
		private class UpdateScope : IDisposable
		{
			private readonly RouteGraph graph;

			private bool isDirty;

			public UpdateScope(RouteGraph graph)
			{
				this.graph = graph;
				this.graph.updateScope = this;
			}

			public void MarkDirty()
			{
				this.isDirty = true;
			}

			public void Dispose()
			{
				this.graph.updateScope = null;
				if (this.isDirty)
				{
					this.graph.NotifyChanged();
				}
			}
		}

		public class ImageEventArgs : EventArgs
		{
			private Image picture;

			public Image Picture
			{
				get
				{
					return this.picture;
				}
				set
				{
					this.picture = value;
				}
			}
		}

		/// <summary>
		/// Chooses when Traverse calls its action on a step: before both exits are followed,
		/// between the alternate and primary exits, or after both.
		/// </summary>
		public enum VisitTiming : int
		{
			Before = 0,
			Between = 1,
			After = 2,
		}
	}
}
