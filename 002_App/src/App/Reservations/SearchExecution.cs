/*
 * Runs a configurable search on behalf of a token over one collection of simulation objects or
 * table rows, records the items that match, and can spawn a new token for any chosen match.
 * Initialize reads the search settings once and calls PrepareCollection, which fills the candidate
 * list or, for tables, sets up an optional row map and a reusable probe token, then sets
 * itemCount. Execute resolves the item limit and the 1-based index range, walks that range in the
 * chosen direction, filters with the match condition, and scores with the search expression. It
 * then writes the last index, the match count and the score sum into state variables. SelectMatch
 * and DescribeMatchAt read the resulting match list afterwards, and Reset clears the collected
 * state and releases the probe token so the instance can be initialized again.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using AllocationModel;
using App.Inventory;
using Definitions;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using ModelHelpers;
using Nodes;
using Properties;
using PropertyGrid;
using Routing;
using Scheduling;
using Storage;
using Tables;
using Textures;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace App.Reservations
{
	/// <summary>
	/// Holds all state for one search. Fields filled by Initialize and PrepareCollection are read
	/// later by Execute, and the matches Execute builds are read by SelectMatch.
	/// </summary>
	internal class SearchExecution
	{
		/// <summary>
		/// The searching token. Every evaluation, trace and spawn goes through it or its
		/// ParentRunSpace, and Reset sets it back to null.
		/// </summary>
		public TokenRunSpace2 Context
		{
			get;
			private set;
		}

		/// <summary>
		/// Result of PrepareCollection: false when the source element, list or table cannot be
		/// resolved, or when a list is empty.
		/// </summary>
		public bool IsPrepared
		{
			get;
			private set;
		}

		/// <summary>
		/// Number of matches from the most recent Execute, so valid arguments to SelectMatch and
		/// DescribeMatchAt run from 0 to MatchCount - 1.
		/// </summary>
		public int MatchCount
		{
			get
			{
				return this.matches.Count;
			}
		}

		/// <summary>
		/// Assigned from outside and cleared by Reset; nothing in this class reads it.
		/// </summary>
		internal SearchExecution Parent
		{
			get;
			set;
		}

		public SearchExecution()
		{
		}

		/// <summary>
		/// Most properties are stored unevaluated so Execute can evaluate them against the model
		/// state current at search time. Only the collection type, search type, presence of a match
		/// condition and the copy flag are evaluated here. collectionType and copyRowReferences
		/// must be set before PrepareCollection runs, because it branches on the first and may turn
		/// the second off.
		/// </summary>
		internal void Initialize(TokenRunSpace2 token, EnumGridProperty collectionTypeProperty, EnumGridProperty searchTypeProperty, NumericExpression matchConditionProperty, NumericExpression searchExpressionProperty, ConnectionArgument searchExpressionSumStateProperty, NumericExpression startingIndexProperty, NumericExpression endingIndexProperty, NumericExpression maxItemsProperty, ConnectionArgument savedIndexStateProperty, ConnectionArgument savedCountStateProperty, BoolExpression copyRowReferencesProperty, EntityProperty objectInstance, CollectionArgument objectReference, PropertyGrid.CollectionReference objectList, EnumGridProperty seizingObjectType, ElementPropertyInstance seizingObject, ConnectionArgument queueState, Tables.ChoiceArgument tableName, EnumGridProperty restrictRows, EnumGridProperty rowConflictResolution, NodeListPropertyInstance nodeList, TransporterListInstance transporterList, ItemSelectionValue node, ElementPropertyInstance network, EnumGridProperty resourceType, ElementPropertyInstance resource)
		{
			this.Context = token;
			this.collectionType = (SearchCollectionType)collectionTypeProperty.GetEnumValue(token, token.ParentRunSpace);
			this.searchType = (SearchType)searchTypeProperty.GetEnumValue(token, token.ParentRunSpace);
			this.matchCondition = matchConditionProperty;
			// HasValueFor returns a double, and any nonzero result counts as a condition being
			// present. When it is false, EvaluateCondition accepts every item.
			this.hasMatchCondition = (matchConditionProperty.HasValueFor(token, token.ParentRunSpace) != 0.0);
			this.searchExpression = searchExpressionProperty;
			this.searchExpressionSumState = searchExpressionSumStateProperty;
			this.startingIndexExpression = startingIndexProperty;
			this.endingIndexExpression = endingIndexProperty;
			this.maxItemsExpression = maxItemsProperty;
			this.savedIndexState = savedIndexStateProperty;
			this.savedCountState = savedCountStateProperty;
			// The boolean expression is read as a number, and any value above zero means true.
			this.copyRowReferences = ((double)copyRowReferencesProperty.Evaluate(token, token.ParentRunSpace) > 0.0);
			this.IsPrepared = this.PrepareCollection(objectInstance, objectReference, objectList, seizingObjectType, seizingObject, queueState, tableName, restrictRows, rowConflictResolution, nodeList, transporterList, node, network, resourceType, resource);
		}

		/// <summary>
		/// Each branch resolves its source and returns false if the source is null, empty or not a
		/// table. Otherwise it fills candidates and builds a description of the form "[Type] name"
		/// for tracing. Collection positions are 1-based, so position i is candidates[i - 1]. A
		/// collection type that matches no branch still returns true with zero items.
		/// </summary>
		private bool PrepareCollection(EntityProperty objectInstance, CollectionArgument objectReference, PropertyGrid.CollectionReference objectList, EnumGridProperty seizingObjectType, ElementPropertyInstance seizingObject, ConnectionArgument queueState, Tables.ChoiceArgument tableName, EnumGridProperty restrictRows, EnumGridProperty rowConflictResolution, NodeListPropertyInstance nodeList, TransporterListInstance transporterList, ItemSelectionValue node, ElementPropertyInstance network, EnumGridProperty resourceType, ElementPropertyInstance resource)
		{
			SearchCollectionType type = this.collectionType;
			if (type == SearchCollectionType.ObjectInstance)
			{
				PopulationAgent agent = ElementResolver.ResolveSpecificElement<PopulationAgent>(this.Context, objectInstance, true, false);
				if (agent == null)
				{
					return false;
				}
				// A static population parent is expanded into its individual agents, so each agent
				// becomes its own candidate rather than the parent.
				if (agent.IsAgentPopulationStaticParent)
				{
					this.candidates.AddRange(agent.GetDisplayPath().Agents);
				}
				else
				{
					this.candidates.Add(agent);
				}
				this.description = string.Concat(new string[]
				{
					"[",
					this.collectionType.ToString(),
					"] ",
					agent.HierarchicalName
				});
			}
			else if (type == SearchCollectionType.ObjectReference)
			{
				ObjectRunSpace instance = ElementResolver.ResolveSpecificElement<ObjectRunSpace>(this.Context, objectReference, true, false);
				if (instance == null)
				{
					return false;
				}
				if (instance.IsAgentPopulationStaticParent)
				{
					// Same expansion as the object-instance case, applied to the resolved
					// reference.
					this.candidates.AddRange((instance as PopulationAgent).GetDisplayPath().Agents);
				}
				else
				{
					this.candidates.Add(instance);
				}
				this.description = string.Concat(new string[]
				{
					"[",
					this.collectionType.ToString(),
					"] ",
					instance.HierarchicalName
				});
			}
			else if (type == SearchCollectionType.ObjectList)
			{
				ListReference2 list = ElementResolver.ResolveList(this.Context, objectList, ListType.Object);
				if (list.IsEmpty())
				{
					return false;
				}
				// List items that do not resolve to an ObjectRunSpace are skipped. As a result,
				// itemCount can be smaller than the list length, and later positions shift down.
				foreach (CollectionArgument item in list.GetValues<CollectionArgument>(this.Context.ParentRunSpace, list.GetValue()))
				{
					ObjectRunSpace member = item.ResolveValue(this.Context, list.GetValue(), -1, null) as ObjectRunSpace;
					if (member != null)
					{
						if (member.IsAgentPopulationStaticParent)
						{
							this.candidates.AddRange((member as PopulationAgent).GetDisplayPath().Agents);
						}
						else
						{
							this.candidates.Add(member);
						}
					}
				}
				this.description = string.Concat(new string[]
				{
					"[",
					this.collectionType.ToString(),
					"] ",
					list.GetInstanceName()
				});
			}
			else if (type == SearchCollectionType.SeizedResources)
			{
				ObjectRunSpace owner = ElementResolver.ResolveElementFromPropertyValue<ObjectRunSpace>(this.Context, seizingObjectType, seizingObject, false, false);
				if (owner == null)
				{
					return false;
				}
				// A null seizure list leaves candidates empty but still counts as prepared.
				// Execute then finds nothing and saves a count of zero.
				if (owner.ActiveSeizures != null)
				{
					using (ReadOnlyListView<SeizeRecord>.ListViewEnumerator enumerator = owner.ActiveSeizures.GetListEnumerator())
					{
						while (enumerator.MoveNext())
						{
							SeizeRecord record = enumerator.CurrentItem;
							// Adds whatever each active seize record's GetOrigin returns, one
							// candidate per record.
							this.candidates.Add(record.GetOrigin());
						}
					}
				}
				this.description = string.Concat(new string[]
				{
					"[",
					this.collectionType.ToString(),
					"] ",
					owner.HierarchicalName
				});
			}
			else if (type == SearchCollectionType.QueueState)
			{
				EntityKind queue = ElementResolver.ResolveTyped(this.Context, queueState);
				if (queue == null)
				{
					return false;
				}
				// The queue state appends its own inserted objects directly into candidates.
				queue.AddInsertedObjectsToList(this.candidates);
				this.description = string.Concat(new string[]
				{
					"[",
					this.collectionType.ToString(),
					"] ",
					queue.GetHierarchicalName()
				});
			}
			else if (type == SearchCollectionType.TableRows)
			{
				// Table rows never enter candidates. Rows are addressed by position through
				// rowIndexes, or directly by row number when rowIndexes is null.
				this.table = ElementResolver.ResolveTarget(this.Context, tableName, null);
				if (!this.table.IsTable())
				{
					return false;
				}
				// When row restriction is on, a fence lookup scoped to this token supplies the row
				// subset. The statistics level passed to it comes from a run-context option. If
				// the lookup returns null, rowIndexes stays null and every table row is searched.
				if ((double)restrictRows.Evaluate(this.Context, this.Context.ParentRunSpace) > 0.0)
				{
					RunSpaceTableCache fence = FenceLookup.FindFenceOut(this.table.Group, this.table.Parent, this.Context, null, ((ElementRunSpace)this.Context.ParentRunSpace)?.GetRunContext(), ((ElementRunSpace)this.Context).GetRunContext().SearchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship() ? StatisticsLevel.Level1 : StatisticsLevel.Level0, "Search Execution Check Collection");
					this.rowIndexes = fence?.GetRowIndexes(this.table.Group, this.table.Parent);
				}
				// One probe token is spawned here and reused for every row test in
				// TryMatchTableRow. Reset releases it.
				this.probeToken = this.Context.GetOwner().SpawnToken(this.Context, this.Context.traceInfo, this.Context.ParentOverride, this.Context.DataSourceParent, this.Context.GetPendingTransfer(), this.Context.Allocation, null);
				// With explicit-copy behaviour, the probe is detached and the block below is
				// skipped. In that case rowReferenceSource stays null.
				if (((ElementRunSpace)this.Context).GetRunContext().SearchStepUsesExplicitCopyOverTableRowReferences())
				{
					this.probeToken.SetDetached(true);
				}
				else
				{
					StatisticsLevel level = StatisticsLevel.Level1;
					if (!((ElementRunSpace)this.Context).GetRunContext().SearchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced())
					{
						level = StatisticsLevel.Level0;
					}
					// If the searching token already references this table at the chosen level,
					// copying is switched off. That also changes what SelectMatch passes when it
					// spawns tokens.
					if (this.Context.tableRowReferences.ContainsTable(this.table.Group, this.table.Parent, level))
					{
						this.copyRowReferences = false;
					}
					if (this.copyRowReferences)
					{
						// Makes condition and expression evaluation for rows see the searching
						// token's own row references.
						this.rowReferenceSource = this.Context;
					}
				}
				// The policy SelectMatch applies when linking the found row onto the new token
				// reports a conflict.
				this.conflictResolution = (SetTableRowConflictResolution)rowConflictResolution.GetEnumValue(this.Context, this.Context.ParentRunSpace);
				this.description = string.Concat(new string[]
				{
					"[",
					this.collectionType.ToString(),
					"] ",
					this.table.FullName
				});
			}
			else if (type == SearchCollectionType.NodeList)
			{
				ListReference2 nodes = ElementResolver.ResolveList(this.Context, nodeList, ListType.Node);
				if (nodes.IsEmpty())
				{
					return false;
				}
				foreach (ItemSelectionValue item in nodes.GetValues<ItemSelectionValue>(this.Context, nodes.GetValue()))
				{
					TransferNode transferNode = item.Render(this.Context, nodes.GetValue());
					if (transferNode != null)
					{
						this.candidates.Add(transferNode);
					}
				}
				this.description = string.Concat(new string[]
				{
					"[",
					this.collectionType.ToString(),
					"] ",
					nodes.GetInstanceName()
				});
			}
			else if (type == SearchCollectionType.TransporterList)
			{
				ListReference2 transporters = ElementResolver.ResolveList(this.Context, transporterList, ListType.Transporter);
				if (transporters.IsEmpty())
				{
					return false;
				}
				foreach (CollectionArgument item in transporters.GetValues<CollectionArgument>(this.Context.ParentRunSpace, transporters.GetValue()))
				{
					ObjectRunSpace transporter = item.ResolveValue(this.Context, transporters.GetValue(), -1, null) as ObjectRunSpace;
					if (transporter != null)
					{
						if (transporter.IsAgentPopulationStaticParent)
						{
							this.candidates.AddRange((transporter as PopulationAgent).GetDisplayPath().Agents);
						}
						else
						{
							this.candidates.Add(transporter);
						}
					}
				}
				this.description = string.Concat(new string[]
				{
					"[",
					this.collectionType.ToString(),
					"] ",
					transporters.GetInstanceName()
				});
			}
			else if (type == SearchCollectionType.NodeInboundLinks || type == SearchCollectionType.NodeOutboundLinks)
			{
				TransferNode transferNode = ElementResolver.ResolveSpecificElement<TransferNode>(this.Context, node, false, false);
				if (transferNode == null)
				{
					return false;
				}
				// The path node is looked up in the facility's global network. If none is found,
				// the collection is empty but preparation still succeeds.
				ShortestPathNode pathNode = transferNode.FindPathNode(transferNode.CurrentFacilityRunSpace.GetGlobalNetwork());
				if (pathNode != null)
				{
					if (this.collectionType == SearchCollectionType.NodeInboundLinks)
					{
						this.candidates.AddRange(pathNode.GetIncomingLinks());
					}
					else
					{
						this.candidates.AddRange(pathNode.GetOutgoingLinks());
					}
				}
				this.description = string.Concat(new string[]
				{
					"[",
					this.collectionType.ToString(),
					"] ",
					transferNode.HierarchicalName
				});
			}
			else if (type == SearchCollectionType.NetworkLinks)
			{
				NetworkRunSpace networkRunSpace = ElementResolver.ResolveSpecificElement<NetworkRunSpace>(this.Context, network, false, false);
				if (networkRunSpace == null)
				{
					return false;
				}
				this.candidates.AddRange(networkRunSpace.LinksView);
				this.description = string.Concat(new string[]
				{
					"[",
					this.collectionType.ToString(),
					"] ",
					networkRunSpace.HierarchicalName
				});
			}
			else if (type == SearchCollectionType.ResourceOwners || type == SearchCollectionType.ResourceReservations)
			{
				// ResourceOwners collects the entity of each allocated seize record.
				// ResourceReservations collects the hold node of each reservation.
				ObjectRunSpace resourceObject = ElementResolver.ResolveObjectFromPropertyValue<ObjectRunSpace>(this.Context, resourceType, resource, false);
				if (resourceObject == null)
				{
					return false;
				}
				if (this.collectionType == SearchCollectionType.ResourceOwners)
				{
					using (ReadOnlyListView<SeizeRecord>.ListViewEnumerator enumerator = resourceObject.ResourceState().AllocatedItems().GetListEnumerator())
					{
						while (enumerator.MoveNext())
						{
							SeizeRecord record = enumerator.CurrentItem;
							this.candidates.Add(record.GetEntity());
						}
					}
				}
				else
				{
					using (ReadOnlyListView<TimedHold>.ListViewEnumerator enumerator = resourceObject.ResourceState().Reservations().GetListEnumerator())
					{
						while (enumerator.MoveNext())
						{
							TimedHold hold = enumerator.CurrentItem;
							this.candidates.Add(hold.GetHoldNode());
						}
					}
				}
				this.description = string.Concat(new string[]
				{
					"[",
					this.collectionType.ToString(),
					"] ",
					resourceObject.HierarchicalName
				});
			}
			// For tables, the count is the restricted subset or the full row count. For example,
			// rowIndexes {7, 2, 9} gives 3 even if the table has 100 rows. For everything else,
			// the count is the number of candidates gathered.
			if (this.collectionType == SearchCollectionType.TableRows)
			{
				this.itemCount = (this.rowIndexes == null) ? this.table.GetRowCount() : this.rowIndexes.Length;
			}
			else
			{
				this.itemCount = this.candidates.Count;
			}
			return true;
		}

		/// <summary>
		/// The match list is cleared first, so an aborted search leaves MatchCount at zero. With
		/// itemCount at 0 the search is skipped, but the index, count and sum states are still
		/// written as zeros.
		/// </summary>
		public void Execute()
		{
			if (this.Context.TraceFlag)
			{
				string arg = string.Format(ResourceStrings.SearchStepSearchingCollection(), this.description, this.itemCount.ToString());
				this.Context.traceMethod(this.Context, ScopeKind.Scope0, arg);
			}
			this.matches.Clear();
			if (this.itemCount > 0)
			{
				// The limit is floored and clamped to int range before casting, so 2.7 gives 2 and
				// 1e12 gives int.MaxValue. Without a value the limit is unlimited.
				if (this.maxItemsExpression.HasValueFor(this.Context, this.Context.ParentRunSpace) == 1.0)
				{
					double d = Math.Floor((double)this.maxItemsExpression.Evaluate(this.Context, this.Context.ParentRunSpace));
					if (d > 2147483647.0)
					{
						this.maxItems = int.MaxValue;
					}
					else if (d < -2147483648.0)
					{
						this.maxItems = int.MinValue;
					}
					else
					{
						this.maxItems = (int)d;
					}
				}
				else
				{
					this.maxItems = int.MaxValue;
				}
				// If the range is invalid, an error is reported and the method returns before any
				// state variable is written.
				if (!this.ResolveStartingIndex() || !this.ResolveEndingIndex())
				{
					return;
				}
				if (this.Context.TraceFlag)
				{
					switch (this.searchType)
					{
					case SearchType.Forward:
						this.Context.traceMethod(this.Context, ScopeKind.Scope0, string.Format(ResourceStrings.SearchStepSearchTypeForward(), this.maxItems.ToString()));
						break;
					case SearchType.Backward:
						this.Context.traceMethod(this.Context, ScopeKind.Scope0, string.Format(ResourceStrings.SearchStepSearchTypeBackward(), this.maxItems.ToString()));
						break;
					case SearchType.MinimizeReturnValue:
						this.Context.traceMethod(this.Context, ScopeKind.Scope0, string.Format(ResourceStrings.SearchStepSearchTypeMinimizeExpression(), this.maxItems.ToString(), (this.collectionType == SearchCollectionType.TableRows) ? this.searchExpression.RawValue : this.searchExpression.GetExpressionText(this.Context, this.Context.ParentRunSpace)));
						break;
					case SearchType.MaximizeReturnValue:
						this.Context.traceMethod(this.Context, ScopeKind.Scope0, string.Format(ResourceStrings.SearchStepSearchTypeMaximizeExpression(), this.maxItems.ToString(), (this.collectionType == SearchCollectionType.TableRows) ? this.searchExpression.RawValue : this.searchExpression.GetExpressionText(this.Context, this.Context.ParentRunSpace)));
						break;
					case SearchType.ForwardSumReturnValue:
						this.Context.traceMethod(this.Context, ScopeKind.Scope0, string.Format(ResourceStrings.SearchStepSearchTypeForwardSumExpression(), this.maxItems.ToString(), (this.collectionType == SearchCollectionType.TableRows) ? this.searchExpression.RawValue : this.searchExpression.GetExpressionText(this.Context, this.Context.ParentRunSpace)));
						break;
					case SearchType.BackwardSumReturnValue:
						this.Context.traceMethod(this.Context, ScopeKind.Scope0, string.Format(ResourceStrings.SearchStepSearchTypeBackwardSumExpression(), this.maxItems.ToString(), (this.collectionType == SearchCollectionType.TableRows) ? this.searchExpression.RawValue : this.searchExpression.GetExpressionText(this.Context, this.Context.ParentRunSpace)));
						break;
					}
					this.Context.traceMethod(this.Context, ScopeKind.Scope0, string.Format(ResourceStrings.SearchStepIndexRangeOfSearch(), this.startIndex.ToString(), this.endIndex.ToString()));
				}
				// A limit of zero or less skips scanning entirely. The saved count is then 0 and
				// the saved index is 0.
				if (this.maxItems >= 1)
				{
					switch (this.searchType)
					{
					case SearchType.Forward:
					case SearchType.ForwardSumReturnValue:
						// If startIndex is greater than endIndex, this loop never runs; for
						// example, start 5 and end 2 finds nothing. The loop stops as soon as the
						// limit is reached, so ForwardSum sums only the first N matches.
						for (int i = this.startIndex; i <= this.endIndex; i++)
						{
							SearchExecution.SearchMatch item;
							// Rows are tested by position. Objects are tested as candidates[i - 1]
							// because positions are 1-based.
							if ((this.collectionType == SearchCollectionType.TableRows && this.TryMatchTableRow(i, out item)) || (this.collectionType != SearchCollectionType.TableRows && this.TryMatchObject(i, this.candidates[i - 1], out item)))
							{
								this.matches.Add(item);
							}
							if (this.matches.Count == this.maxItems)
							{
								break;
							}
						}
						break;
					case SearchType.Backward:
					case SearchType.BackwardSumReturnValue:
						// Mirrors the forward loop. A start below the end yields no iterations.
						for (int i = this.startIndex; i >= this.endIndex; i--)
						{
							SearchExecution.SearchMatch item;
							if ((this.collectionType == SearchCollectionType.TableRows && this.TryMatchTableRow(i, out item)) || (this.collectionType != SearchCollectionType.TableRows && this.TryMatchObject(i, this.candidates[i - 1], out item)))
							{
								this.matches.Add(item);
							}
							if (this.matches.Count == this.maxItems)
							{
								break;
							}
						}
						break;
					case SearchType.MinimizeReturnValue:
					case SearchType.MaximizeReturnValue:
						// Minimize and maximize accept the range in either direction. They scan
						// every item, sort, and only then trim to the limit. Ties in score keep
						// the lower index first for an ascending range and the higher index first
						// for a descending one. For example, score 3 at indexes 2 and 5 puts 2
						// first for range 1 to 6, and 5 first for range 6 to 1.
						if (this.endIndex >= this.startIndex)
						{
							for (int j = this.startIndex; j <= this.endIndex; j++)
							{
								SearchExecution.SearchMatch item2;
								if ((this.collectionType == SearchCollectionType.TableRows && this.TryMatchTableRow(j, out item2)) || (this.collectionType != SearchCollectionType.TableRows && this.TryMatchObject(j, this.candidates[j - 1], out item2)))
								{
									this.matches.Add(item2);
								}
							}
							if (this.searchType == SearchType.MinimizeReturnValue)
							{
								this.matches.Sort(SearchExecution.SearchMatch.ScoreAscending);
							}
							else
							{
								this.matches.Sort(SearchExecution.SearchMatch.ScoreDescending);
							}
						}
						else
						{
							for (int k = this.startIndex; k >= this.endIndex; k--)
							{
								SearchExecution.SearchMatch item3;
								if ((this.collectionType == SearchCollectionType.TableRows && this.TryMatchTableRow(k, out item3)) || (this.collectionType != SearchCollectionType.TableRows && this.TryMatchObject(k, this.candidates[k - 1], out item3)))
								{
									this.matches.Add(item3);
								}
							}
							if (this.searchType == SearchType.MinimizeReturnValue)
							{
								this.matches.Sort(SearchExecution.SearchMatch.ScoreAscendingIndexDescending);
							}
							else
							{
								this.matches.Sort(SearchExecution.SearchMatch.ScoreDescendingIndexDescending);
							}
						}
						// Trimming happens after sorting, so the best maxItems matches remain in
						// ranked order.
						if (this.matches.Count > this.maxItems)
						{
							this.matches.RemoveRange(this.maxItems, this.matches.Count - this.maxItems);
						}
						break;
					}
				}
			}
			if (this.Context.TraceFlag)
			{
				foreach (SearchExecution.SearchMatch match in this.matches)
				{
					SearchExecution.SearchMatch current = match;
					this.Context.traceMethod(this.Context, ScopeKind.Scope0, string.Format(ResourceStrings.SearchStepItemFound(), this.DescribeMatch(current), current.Index.ToString()));
				}
				this.Context.traceMethod(this.Context, ScopeKind.Scope0, string.Format(ResourceStrings.SearchStepNumberItemsFound(), this.matches.Count.ToString()));
			}
			// Both flags are cleared before resolution. This stops a state found on the searching
			// token in an earlier run from being written to tokens spawned after this run.
			this.indexStateIsTokenState = false;
			VariableBinding indexState = ElementResolver.ResolveStateOfType(this.Context, this.savedIndexState, ElementResolver.StateValueDataType.UnitlessNumber);
			// A status equal to the enum's default is treated as resolved. Any other status skips
			// saving that value.
			if (indexState.GetStatus() == default)
			{
				if (this.Context.TraceFlag)
				{
					this.Context.traceMethod(this.Context, ScopeKind.Scope0, string.Format(ResourceStrings.SearchStepSavingIndexFound(), indexState.QualifiedName(this.Context)));
				}
				// When the state lives on the searching token itself, SelectMatch later writes
				// each spawned token's own match index into that token's copy.
				this.indexStateIsTokenState = ((object)indexState.Variable.GetRunSpace() == this.Context);
				// Saves the index of the last match in list order. That is the highest found going
				// forward, the lowest going backward, and the worst-ranked kept match for minimize
				// or maximize. It is 0 when nothing matched.
				int lastIndex = (this.matches.Count > 0) ? this.matches[this.matches.Count - 1].Index : 0;
				StateAssignmentHelper.AssignStateVariable(this.Context, new ElementHandle<ConnectionArgument>(this.savedIndexState), indexState, (ExpressionValue)(double)lastIndex);
			}
			VariableBinding countState = ElementResolver.ResolveStateOfType(this.Context, this.savedCountState, ElementResolver.StateValueDataType.UnitlessNumber);
			if (countState.GetStatus() == default)
			{
				if (this.Context.TraceFlag)
				{
					this.Context.traceMethod(this.Context, ScopeKind.Scope0, string.Format(ResourceStrings.SearchStepSavingNumberFound(), countState.QualifiedName(this.Context)));
				}
				StateAssignmentHelper.AssignStateVariable(this.Context, new ElementHandle<ConnectionArgument>(this.savedCountState), countState, (ExpressionValue)(double)this.matches.Count);
			}
			this.sumStateIsTokenState = false;
			// Only expression-based search types save a sum. Plain forward and backward searches
			// score every match as 0.
			if (this.searchType == SearchType.MinimizeReturnValue || this.searchType == SearchType.MaximizeReturnValue || this.searchType == SearchType.ForwardSumReturnValue || this.searchType == SearchType.BackwardSumReturnValue)
			{
				VariableBinding sumState = ElementResolver.ResolveStateOfType(this.Context, this.searchExpressionSumState, ElementResolver.StateValueDataType.Number);
				if (sumState.GetStatus() == default)
				{
					if (this.Context.TraceFlag)
					{
						this.Context.traceMethod(this.Context, ScopeKind.Scope0, string.Format(ResourceStrings.SearchStepSavingSearchExpressionSum(), sumState.QualifiedName(this.Context)));
					}
					this.sumStateIsTokenState = ((object)sumState.Variable.GetRunSpace() == this.Context);
					// Sum types do not reject NaN scores, so a single NaN score makes the saved
					// sum NaN.
					double sum = 0.0;
					foreach (SearchExecution.SearchMatch match in this.matches)
					{
						sum += match.Score;
					}
					StateAssignmentHelper.AssignStateVariable(this.Context, new ElementHandle<ConnectionArgument>(this.searchExpressionSumState), sumState, (ExpressionValue)sum);
				}
			}
		}

		/// <summary>
		/// An explicit value is floored and clamped like the limit, so huge values fail the range
		/// check instead of overflowing the cast. Without a value, backward types start at
		/// itemCount and every other type starts at 1, including minimize and maximize. With
		/// itemCount 4, a start of 0 or 5 is reported as an error and the method returns false.
		/// </summary>
		private bool ResolveStartingIndex()
		{
			if (this.startingIndexExpression.HasValueFor(this.Context, this.Context.ParentRunSpace) == 1.0)
			{
				double d = Math.Floor((double)this.startingIndexExpression.Evaluate(this.Context, this.Context.ParentRunSpace));
				if (d > 2147483647.0)
				{
					this.startIndex = int.MaxValue;
				}
				else if (d < -2147483648.0)
				{
					this.startIndex = int.MinValue;
				}
				else
				{
					this.startIndex = (int)d;
				}
			}
			else if (this.searchType == SearchType.Backward || this.searchType == SearchType.BackwardSumReturnValue)
			{
				this.startIndex = this.itemCount;
			}
			else
			{
				this.startIndex = 1;
			}
			if (this.startIndex < 1 || this.startIndex > this.itemCount)
			{
				ErrorReporter.ReportPropertyError(this.Context, this.startingIndexExpression, string.Format(ResourceStrings.ErrorSearchStepStartingIndexNotInValidRange(), this.itemCount.ToString()));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Mirror of ResolveStartingIndex. The default is 1 for backward types and itemCount
		/// otherwise, and the same range 1 to itemCount is enforced.
		/// </summary>
		private bool ResolveEndingIndex()
		{
			if (this.endingIndexExpression.HasValueFor(this.Context, this.Context.ParentRunSpace) == 1.0)
			{
				double d = Math.Floor((double)this.endingIndexExpression.Evaluate(this.Context, this.Context.ParentRunSpace));
				if (d > 2147483647.0)
				{
					this.endIndex = int.MaxValue;
				}
				else if (d < -2147483648.0)
				{
					this.endIndex = int.MinValue;
				}
				else
				{
					this.endIndex = (int)d;
				}
			}
			else if (this.searchType == SearchType.Backward || this.searchType == SearchType.BackwardSumReturnValue)
			{
				this.endIndex = 1;
			}
			else
			{
				this.endIndex = this.itemCount;
			}
			if (this.endIndex < 1 || this.endIndex > this.itemCount)
			{
				ErrorReporter.ReportPropertyError(this.Context, this.endingIndexExpression, string.Format(ResourceStrings.ErrorSearchStepEndingIndexNotInValidRange(), this.itemCount.ToString()));
				return false;
			}
			return true;
		}

		/// <summary>
		/// The previous link is released first, so the probe references only the row being tested.
		/// Position index maps to zero-based row index - 1, or to rowIndexes[index - 1]; for
		/// example, index 3 with {7, 2, 9} tests row 9.
		/// </summary>
		private bool TryMatchTableRow(int index, out SearchExecution.SearchMatch match)
		{
			this.probeToken.tableRowReferences.Release();
			this.probeToken.tableRowReferences.FormatLink(this.table, this.table.Parent, (FenceToken)((this.rowIndexes == null) ? (index - 1) : this.rowIndexes[index - 1]), this.probeToken);
			if (this.MatchesTokenCondition(this.probeToken))
			{
				// Forward and Backward never evaluate the search expression and score 0. Other
				// types evaluate it on the probe, passing rowReferenceSource.
				double score = (this.searchType == SearchType.Forward || this.searchType == SearchType.Backward) ? 0.0 : (double)this.searchExpression.Evaluate(this.probeToken, this.probeToken.ParentRunSpace, this.rowReferenceSource, null, true, -1);
				// A NaN score rejects the item only for minimize and maximize, so ranking never
				// sees NaN.
				if (double.IsNaN(score) && (this.searchType == SearchType.MinimizeReturnValue || this.searchType == SearchType.MaximizeReturnValue))
				{
					match = SearchExecution.SearchMatch.NoMatch;
					return false;
				}
				match = new SearchExecution.SearchMatch(index, null, score);
				return true;
			}
			else
			{
				match = SearchExecution.SearchMatch.NoMatch;
				return false;
			}
		}

		/// <summary>
		/// Objects are evaluated in the searching token's own context, with the candidate passed as
		/// the object argument instead of spawning a probe.
		/// </summary>
		private bool TryMatchObject(int index, ObjectRunSpace candidate, out SearchExecution.SearchMatch match)
		{
			if (this.MatchesObjectCondition(candidate))
			{
				double score = (this.searchType == SearchType.Forward || this.searchType == SearchType.Backward) ? 0.0 : (double)this.searchExpression.Evaluate(this.Context, this.Context.ParentRunSpace, null, candidate, true, -1);
				if (double.IsNaN(score) && (this.searchType == SearchType.MinimizeReturnValue || this.searchType == SearchType.MaximizeReturnValue))
				{
					match = SearchExecution.SearchMatch.NoMatch;
					return false;
				}
				match = new SearchExecution.SearchMatch(index, candidate, score);
				return true;
			}
			else
			{
				match = SearchExecution.SearchMatch.NoMatch;
				return false;
			}
		}

		private bool MatchesTokenCondition(TokenRunSpace2 token)
		{
			return this.EvaluateCondition(token, this.rowReferenceSource, null);
		}

		private bool MatchesObjectCondition(ObjectRunSpace candidate)
		{
			return this.EvaluateCondition(this.Context, null, candidate);
		}

		/// <summary>
		/// With no match condition every item passes. Otherwise an item passes only when the
		/// evaluated condition is above zero.
		/// </summary>
		private bool EvaluateCondition(TokenRunSpace2 token, ElementRunSpace rowSource, ObjectRunSpace candidate)
		{
			return !this.hasMatchCondition || (double)this.matchCondition.Evaluate(token, token.ParentRunSpace, rowSource, candidate, true, -1) > 0.0;
		}

		/// <summary>
		/// index is 0-based into the ranked match list, not the 1-based collection position. Each
		/// call spawns a fresh token, and row references are copied only when copyRowReferences is
		/// still true after preparation.
		/// </summary>
		public TokenRunSpace2 SelectMatch(int index)
		{
			SearchExecution.SearchMatch match = this.matches[index];
			TokenRunSpace2 token;
			if (this.collectionType == SearchCollectionType.TableRows)
			{
				token = this.Context.GetOwner().SpawnToken(this.Context, this.Context.traceInfo, this.Context.ParentOverride, this.Context.DataSourceParent, this.Context.GetPendingTransfer(), this.Context.Allocation, this.copyRowReferences ? this.Context.tableRowReferences : null);
				if (this.Context.TraceFlag)
				{
					this.Context.traceMethod(this.Context, ScopeKind.Scope0, string.Format(ResourceStrings.SearchStepCreatedTokenForFoundItem(), new object[]
					{
						token.HierarchicalName,
						this.DescribeMatch(match),
						match.Index.ToString()
					}));
				}
				// Unlike the probe, the row handle here is created with a marker. It uses the same
				// position-to-row mapping as TryMatchTableRow.
				FenceToken row = FenceToken.CreateWithMarker((this.rowIndexes == null) ? (match.Index - 1) : this.rowIndexes[match.Index - 1]);
				// A non-null FormatLink result is treated as a conflict. Replace releases the
				// token's links and relinks this row. Stop, and any other policy, leave the token
				// as FormatLink left it.
				if (token.tableRowReferences.FormatLink(this.table, this.table.Parent, row, token) != null)
				{
					if (this.Context.TraceFlag)
					{
						this.Context.traceMethod(this.Context, ScopeKind.Scope0, string.Format(ResourceStrings.SearchStepResolvingSetTableRowConflict(), token.HierarchicalName, this.DescribeMatch(match), this.conflictResolution.ToString()));
					}
					SetTableRowConflictResolution resolution = this.conflictResolution;
					if (resolution != SetTableRowConflictResolution.Stop)
					{
						if (resolution == SetTableRowConflictResolution.Replace)
						{
							token.tableRowReferences.Release();
							token.tableRowReferences.FormatLink(this.table, this.table.Parent, row, token);
						}
					}
				}
			}
			else
			{
				// For objects, the match's candidate goes in the argument position where the table
				// branch passes ParentOverride.
				token = this.Context.GetOwner().SpawnToken(this.Context, this.Context.traceInfo, match.Candidate, this.Context.ParentOverride, this.Context.GetPendingTransfer(), this.Context.Allocation, this.copyRowReferences ? this.Context.tableRowReferences : null);
				if (this.Context.TraceFlag)
				{
					this.Context.traceMethod(this.Context, ScopeKind.Scope0, string.Format(ResourceStrings.SearchStepCreatedTokenForFoundItem(), new object[]
					{
						token.HierarchicalName,
						this.DescribeMatch(match),
						match.Index.ToString()
					}));
				}
			}
			// Writes per-token values only when the saved state belongs to the searching token.
			// Each spawned token then sees its own match index and score rather than the last
			// match or the total.
			if (this.indexStateIsTokenState)
			{
				VariableBinding indexState = ElementResolver.ResolveStateOfType(token, this.savedIndexState, ElementResolver.StateValueDataType.UnitlessNumber);
				indexState.SetTypedValue((ExpressionValue)(double)match.Index);
			}
			if (this.sumStateIsTokenState)
			{
				ElementResolver.ResolveStateOfType(token, this.searchExpressionSumState, ElementResolver.StateValueDataType.Number).SetTypedValue((ExpressionValue)match.Score);
			}
			return token;
		}

		public string DescribeMatchAt(int index)
		{
			return this.DescribeMatch(this.matches[index]);
		}

		/// <summary>
		/// Table matches are shown with a 1-based row number. With rowIndexes, position 1 mapped to
		/// zero-based row 7 displays as "Name[8]". Without rowIndexes, the position already equals
		/// the row number.
		/// </summary>
		private string DescribeMatch(SearchExecution.SearchMatch match)
		{
			if (this.collectionType != SearchCollectionType.TableRows)
			{
				return match.Candidate.HierarchicalName;
			}
			if (this.rowIndexes != null)
			{
				return this.table.FullName + "[" + (this.rowIndexes[match.Index - 1] + 1).ToString() + "]";
			}
			return this.table.FullName + "[" + match.Index.ToString() + "]";
		}

		/// <summary>
		/// The probe token is released through Context's owner, so that release must happen before
		/// Context is set to null. The search and collection types, state arguments, flags and
		/// conflict policy are left unchanged.
		/// </summary>
		internal void Reset()
		{
			this.description = string.Empty;
			this.matchCondition = null;
			this.searchExpression = null;
			this.startingIndexExpression = null;
			this.endingIndexExpression = null;
			this.maxItemsExpression = null;
			this.candidates.Clear();
			this.itemCount = 0;
			this.table = ItemReference.Empty;
			this.rowIndexes = null;
			this.rowReferenceSource = null;
			if (this.probeToken != null)
			{
				this.Context.GetOwner().ReleaseToken(this.probeToken);
				this.probeToken = null;
			}
			this.matches.Clear();
			this.Context = null;
			this.Parent = null;
		}

		/// <summary>
		/// Objects to search, in collection order; position i is candidates[i - 1]. Left empty for
		/// table searches.
		/// </summary>
		private List<ObjectRunSpace> candidates = new List<ObjectRunSpace>();

		private string description;

		private SearchCollectionType collectionType;

		private ItemReference table = ItemReference.Empty;

		/// <summary>
		/// Zero-based table rows for a restricted search, indexed by position - 1. Null means every
		/// row is searched in table order.
		/// </summary>
		private int[] rowIndexes;

		/// <summary>
		/// Searching token passed as the row source during evaluation, or null when row references
		/// are not copied.
		/// </summary>
		private ElementRunSpace rowReferenceSource;

		/// <summary>
		/// Size of the searchable collection, and the upper bound for both start and end index.
		/// </summary>
		private int itemCount;

		private SearchType searchType;

		private NumericExpression searchExpression;

		private ConnectionArgument searchExpressionSumState;

		private NumericExpression maxItemsExpression;

		/// <summary>
		/// Match limit for the current Execute, clamped to int range; int.MaxValue means no limit.
		/// </summary>
		private int maxItems;

		private ConnectionArgument savedIndexState;

		private ConnectionArgument savedCountState;

		/// <summary>
		/// True when the saved-index state belongs to the searching token, telling SelectMatch to
		/// set it on each spawned token.
		/// </summary>
		private bool indexStateIsTokenState;

		/// <summary>
		/// Same as indexStateIsTokenState, for the expression-sum state.
		/// </summary>
		private bool sumStateIsTokenState;

		private NumericExpression startingIndexExpression;

		private int startIndex;

		private NumericExpression endingIndexExpression;

		private int endIndex;

		/// <summary>
		/// Token reused to test each table row; null for non-table searches and after Reset.
		/// </summary>
		private TokenRunSpace2 probeToken;

		private NumericExpression matchCondition;

		private bool hasMatchCondition;

		private bool copyRowReferences;

		private SetTableRowConflictResolution conflictResolution;

		/// <summary>
		/// Matches from the last Execute, in scan order or ranked order. Cleared at the start of
		/// every Execute and by Reset.
		/// </summary>
		private readonly List<SearchExecution.SearchMatch> matches = new List<SearchExecution.SearchMatch>(0);

		/// <summary>
		/// One found item. Index is its 1-based collection position, Candidate is null for table
		/// rows, and Score is 0 for plain forward and backward searches.
		/// </summary>
		private struct SearchMatch
		{
			public SearchMatch(int index, ObjectRunSpace candidate, double score)
			{
				this.Index = index;
				this.Candidate = candidate;
				this.Score = score;
			}

			public static Comparer<SearchExecution.SearchMatch> ScoreAscending
			{
				get
				{
					return SearchExecution.SearchMatch.scoreAscending;
				}
			}

			public static Comparer<SearchExecution.SearchMatch> ScoreDescending
			{
				get
				{
					return SearchExecution.SearchMatch.scoreDescending;
				}
			}

			public static Comparer<SearchExecution.SearchMatch> ScoreAscendingIndexDescending
			{
				get
				{
					return SearchExecution.SearchMatch.scoreAscendingIndexDescending;
				}
			}

			public static Comparer<SearchExecution.SearchMatch> ScoreDescendingIndexDescending
			{
				get
				{
					return SearchExecution.SearchMatch.scoreDescendingIndexDescending;
				}
			}

			/// <summary>
			/// Returned through the out parameter when an item fails. It is never added to the
			/// match list.
			/// </summary>
			public static readonly SearchExecution.SearchMatch NoMatch = new SearchExecution.SearchMatch(-1, null, double.NaN);

			public readonly int Index;

			public readonly ObjectRunSpace Candidate;

			public readonly double Score;

			/// <summary>
			/// Ranks lower scores first, and equal scores by lower index first.
			/// </summary>
			private static readonly Comparer<SearchExecution.SearchMatch> scoreAscending = Comparer<SearchExecution.SearchMatch>.Create(delegate(SearchExecution.SearchMatch y, SearchExecution.SearchMatch z)
			{
				int num = y.Score.CompareTo(z.Score);
				int result;
				if (num != 0)
				{
					result = num;
				}
				else
				{
					result = y.Index.CompareTo(z.Index);
				}
				return result;
			});

			/// <summary>
			/// Swapping the operands of the score comparison ranks higher scores first. Ties still
			/// keep the lower index first.
			/// </summary>
			private static readonly Comparer<SearchExecution.SearchMatch> scoreDescending = Comparer<SearchExecution.SearchMatch>.Create(delegate(SearchExecution.SearchMatch y, SearchExecution.SearchMatch z)
			{
				int num = z.Score.CompareTo(y.Score);
				int result;
				if (num != 0)
				{
					result = num;
				}
				else
				{
					result = y.Index.CompareTo(z.Index);
				}
				return result;
			});

			/// <summary>
			/// Ranks lower scores first, with ties broken by higher index first; used when the
			/// range was scanned backward.
			/// </summary>
			private static readonly Comparer<SearchExecution.SearchMatch> scoreAscendingIndexDescending = Comparer<SearchExecution.SearchMatch>.Create(delegate(SearchExecution.SearchMatch y, SearchExecution.SearchMatch z)
			{
				int num = y.Score.CompareTo(z.Score);
				int result;
				if (num != 0)
				{
					result = num;
				}
				else
				{
					result = z.Index.CompareTo(y.Index);
				}
				return result;
			});

			/// <summary>
			/// Ranks higher scores first, with ties broken by higher index first, for
			/// backward-scanned maximize searches.
			/// </summary>
			private static readonly Comparer<SearchExecution.SearchMatch> scoreDescendingIndexDescending = Comparer<SearchExecution.SearchMatch>.Create(delegate(SearchExecution.SearchMatch y, SearchExecution.SearchMatch z)
			{
				int num = z.Score.CompareTo(y.Score);
				int result;
				if (num != 0)
				{
					result = num;
				}
				else
				{
					result = z.Index.CompareTo(y.Index);
				}
				return result;
			});
		}
	}
}
