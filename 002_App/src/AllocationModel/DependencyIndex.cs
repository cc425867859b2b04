using Bindings;
using Dorvetec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AllocationModel
{
    /// <summary>
    /// Helper class to resolve resource allocation dependencies based on original resource assignment dependencies.
    /// </summary>
	internal sealed class DependencyIndex
	{

		/// <summary>
		/// Constructs the resolver using the dependencies within the provided collection.
		/// </summary>
		public DependencyIndex(AllocationDependencyList deps)
		{
			_deps = deps;
			foreach (AllocationDependency dep in _deps)
			{
				AddDependency(dep);
			}
		}

		/// <summary>
		/// Add a requirement to the collection. If the parallel flag is true, then this requirement will be
		/// added to its own list. That list can be used to identify what the potential other procedure path
		/// was, while the normal order list will be what the final permutation is.
		/// </summary>
		/// <param name="requirement">The requirement to add.</param>
		/// <param name="isParallel">If this is true, add the requirement to a parallel collection.</param>
		internal void AddDependency(AllocationDependency requirement, bool isParallel = false)
		{
			// Rules lacking a resource, candidate or follows entity are dropped; the seize
			// location may be blank.
			if (string.IsNullOrWhiteSpace(requirement.ResourceOrListName) ||
				string.IsNullOrWhiteSpace(requirement.CandidateEntity) ||
				string.IsNullOrWhiteSpace(requirement.FollowsEntity))
			{
				// Invalid dependency.  Skip.
				return;
			}

			// Determine which set of dependencies to add to (Normal or Parallel)
			var setOfDependencies = isParallel ? _parallelRequirements : _requirements;

			// Determine resource
			var resourceName = requirement.ResourceOrListName;
			Dictionary<EntityKey, List<string>> resourceRequirementsByCandidateEntity;
			if (!setOfDependencies.TryGetValue(resourceName, out resourceRequirementsByCandidateEntity))
			{
				resourceRequirementsByCandidateEntity = new Dictionary<EntityKey, List<string>>();
				setOfDependencies[resourceName] = resourceRequirementsByCandidateEntity;
			}

			// A blank seize location becomes the empty string in the key, so null and whitespace
			// match the same rules.
			var candidateEntityKey = new EntityKey(requirement.CandidateEntity, requirement.SeizeLocation);

			// Determine candidate entity requirements
			List<string> requirementEntities;
			if (!resourceRequirementsByCandidateEntity.TryGetValue(candidateEntityKey, out requirementEntities))
			{
				requirementEntities = new List<string>();
				resourceRequirementsByCandidateEntity[candidateEntityKey] = requirementEntities;
			}
			// The follows entity is repeated once per required prior use, e.g. a count of 3 adds
			// three copies and needs three seizes before the list empties.
			requirementEntities.AddRange(Enumerable.Repeat(requirement.FollowsEntity, requirement.PriorUsageCount));

			// According to the definition of the old ordinal constraint, the candidate entity is not allowed to
			// seize the resource when the initiator entity can do so in parallel. So we'll make it coupled both ways
			if (isParallel)
			{
				HashSet<EntityKey> resourceForbiddenCandidates;
				if (!_forbiddenParallelRequirements.TryGetValue(resourceName, out resourceForbiddenCandidates))
				{
					resourceForbiddenCandidates = new HashSet<EntityKey>();
					_forbiddenParallelRequirements[resourceName] = resourceForbiddenCandidates;
				}

				// The candidate itself is taken off the forbidden set, since it now has its own
				// parallel rule.
				resourceForbiddenCandidates.Remove(candidateEntityKey);

				//If the candidate entity is currently allowed to seize this resource in parallel, the other direction is prevented
				var keyToPrevent = new EntityKey(requirement.FollowsEntity, requirement.SeizeLocation);
				// Coupling both ways: if the follows entity already has a rule of its own the pair
				// is no longer forbidden, otherwise it is marked forbidden.
				if (resourceRequirementsByCandidateEntity.ContainsKey(keyToPrevent))
				{
					resourceForbiddenCandidates.Remove(keyToPrevent);
				}
				else
				{
					resourceForbiddenCandidates.Add(keyToPrevent);
				}
			}

			// Add candidate entity to following entities
			Dictionary<EntityKey,List<CandidateGroup>> resourceRequirementsByFollowsEntity;
			if (!_forwardLinksToFollowingEntities.TryGetValue(resourceName, out resourceRequirementsByFollowsEntity))
			{
				resourceRequirementsByFollowsEntity = new Dictionary<EntityKey, List<CandidateGroup>>();
				_forwardLinksToFollowingEntities[resourceName] = resourceRequirementsByFollowsEntity;
			}


			// Determine candidates for entity
			var followsEntityKey = new EntityKey(requirement.FollowsEntity, requirement.SeizeLocation);
			List<CandidateGroup> candidatesForEntity;
			if (!resourceRequirementsByFollowsEntity.TryGetValue(followsEntityKey, out candidatesForEntity))
			{
				candidatesForEntity = new List<CandidateGroup>();
				resourceRequirementsByFollowsEntity[followsEntityKey] = candidatesForEntity;
			}
			// The group shares the same list object held in the requirement table, so removals
			// through the forward links empty the list the status check reads.
			candidatesForEntity.Add(new CandidateGroup(requirement.CandidateEntity, requirementEntities));
		}

		/// <summary>
		/// Determines if the seize should be permitted.
		/// </summary>
		/// <param name="entityThatIsSeizing">Name of entity that is attempting to seize the resource.</param>
		/// <param name="resourceName">Name of resource being seized.</param>
		/// <param name="seizeLocation">Name of location the resource is being seized from</param>
		/// <returns>True if seize should be permitted.</returns>
		public bool IsAllowed(string entityThatIsSeizing, string resourceName, string seizeLocation)
		{
			// An exact location match is tried first; only when that gives no answer is the
			// location-free rule consulted.
			var result = TryGetStatus(entityThatIsSeizing, resourceName, seizeLocation);
			if (result != null) { return result.Value; }

			result = TryGetStatus(entityThatIsSeizing, resourceName, null);

			// With no matching rule at all the seize is allowed.
			return !result.HasValue || result.Value;

		}

		/// <summary>
		/// Determines if the seize should be permitted.
		/// </summary>
		/// <param name="entityThatIsSeizing">Name of entity that is attempting to seize the resource.</param>
		/// <param name="resourceName">Name of resource being seized.</param>
		/// <param name="seizeLocation">Name of location the resource is being seized from</param>
		/// <returns>  Null means no matching dependency, false means do not permit, true means permit
		/// </returns>
		public bool? TryGetStatus(string entityThatIsSeizing, string resourceName, string seizeLocation)
		{
			string resource = resourceName;


			//If Permitted
			if (_parallelRequirements != null && _parallelRequirements.Count > 0)
			{
				Dictionary<EntityKey, List<string>> listDict;
				if (_parallelRequirements.TryGetValue(resource, out listDict))
				{
					List<string> list = null;
					EntityKey key = new EntityKey(entityThatIsSeizing, seizeLocation);

					if (listDict.TryGetValue(key, out list))
					{
						// An empty list means every required prior seize has happened.
						if (!list.Any())
						{
							return true;
						}
						return false;
					}


					//Now this part is about breaking preemption....
					if (listDict.Any(p => p.Value.Count > 0))
					{
						//If the dictionary has a non-empty list in it already, we are currently preempted
						//and can only permit this seize if the candidate entity is actually allowed to do this.
						HashSet<EntityKey> forbiddenDictionary;
						if (_forbiddenParallelRequirements.TryGetValue(resource, out forbiddenDictionary))
						{
							//So if we are forbidden to preempt the other entity and steal its resources, we are allowed to seize the resource
							//since it is actually free.
							if (forbiddenDictionary.Contains(key))
							{
								return true;
							}
						}
						// Otherwise the entity's own normal rules below decide.
					}
				}
			}

			if (_requirements != null && _requirements.Count > 0)
			{
				Dictionary<EntityKey, List<string>> listDict;
				if (_requirements.TryGetValue(resource, out listDict))
				{
					List<string> list = null;
					EntityKey key = new EntityKey(entityThatIsSeizing, seizeLocation);
					if (listDict.TryGetValue(key, out list))
					{
						if (!list.Any())
						{
							// A fulfilled normal rule is removed after the first allowed check, so
							// later checks for this key return null.
							listDict.Remove(key);
							return true;
						}
						return false;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// If every entry in the parallel requirements is empty (all dependencies have already been
		/// fulfilled so there are no requirements), clears them to reduce the amount of things to search
		/// to a minimum.  In a parallel model, every entity will be permitted to seize in parallel (once),
		/// and then at the end this cleans it all up, preventing future failed attempts to seize in parallel.
		/// </summary>
		private void Cleanup()
		{
			if (_parallelRequirements == null)
			{
				return;
			}

			foreach (var resourceDictionary in _parallelRequirements)
			{
				foreach (var entityRequirements in resourceDictionary.Value)
				{
					// Returns as soon as one list still has entries; parallel rules are cleared
					// only when all are fulfilled.
					if (entityRequirements.Value.Any()) { return; }
				}
			}
			_parallelRequirements.Clear();
		}

		/// <summary>
		/// Notifies this helper that the provided entity has seized the specified resource.
		/// </summary>
		/// <param name="entityName">The name of the entity that seized the resource.</param>
		/// <param name="resourceOrListName">The name of the resource or list.</param>
		/// <param name="seizeLocation">The seize location</param>
		public FactoryStage GetStatus(string entityName, string resourceOrListName, string seizeLocation)
		{
			var ret = FactoryStage.Stage0;
			var fixedNodes = RemoveCandidate(entityName, resourceOrListName, seizeLocation);
			var hasSubsequentSeizeLocation = false;
			if (!string.IsNullOrWhiteSpace(seizeLocation))
			{
				// A seize at a named location also counts against rules written without a
				// location.
				hasSubsequentSeizeLocation = RemoveCandidate(entityName, resourceOrListName, null);
			}

			if (fixedNodes || hasSubsequentSeizeLocation)
			{
				return FactoryStage.Stage1;
			}

			return ret;
		}

		/// <summary>
		/// Removes the entity from the requirements of the candidates that follow it.
		/// </summary>
		/// <param name="entityName">The entity that seized the resource.</param>
		/// <param name="resourceOrListName">Name of the resource or list.</param>
		/// <param name="seizeLocation">The seize location.</param>
		/// <returns>True if a candidate's requirements became fulfilled.</returns>
		public bool RemoveCandidate(string entityName, string resourceOrListName, string seizeLocation)
		{
			var ret = false;
			var resource = resourceOrListName;
			Dictionary<EntityKey, List<CandidateGroup>> list;
			if (_forwardLinksToFollowingEntities.TryGetValue(resource, out list))
			{
				var key = new EntityKey(entityName, seizeLocation);
				List<CandidateGroup> candidates;
				if (list.TryGetValue(key, out candidates))
				{
					foreach (var candidRequire in candidates)
					{
						var prevCount = candidRequire.GetEntities().Count;
						// Removes only one copy, so a count of N needs N seizes.
						candidRequire.GetEntities().Remove(entityName);

						// True only on the transition from one remaining entry to none, so
						// already-empty lists do not report again.
						if (prevCount == 1 && candidRequire.GetEntities().Count == 0)
						{
							Cleanup();
							ret = true;
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Immutable value type that identifies a resource seize context for dependency resolution.
		/// </summary>
		private readonly struct EntityKey : IEquatable<EntityKey>
		{
			private readonly string _candidateEntity;
			private readonly string _seizeLocation;

			/// <summary>
			/// Constructs a seize key from an entity name and seize location.
			/// </summary>
			public EntityKey(string candidateEntity, string seizeLocation)
			{
				_candidateEntity = candidateEntity;
				_seizeLocation = string.IsNullOrWhiteSpace(seizeLocation) ? string.Empty : seizeLocation;
			}

			/// <summary>
			/// Gets the entity name, suitable for string comparisons.
			/// </summary>
			public readonly string GetEntity()
			{
				return _candidateEntity;
			}

			/// <summary>
			/// Gets the seize location, never null or whitespace and suitable for string comparisons.
			/// </summary>
			public readonly string GetLocation()
			{
				return _seizeLocation;
			}

			/// <summary>
			/// Returns the hash code for these attributes by XOR-ing the entity's hash code with the seize location's.
			/// </summary>
			public override int GetHashCode()
			{
				// The location is never null, and rules without a follows entity are skipped when
				// added, so both hash codes are available for keys built from stored rules.
				return (GetEntity().GetHashCode() ^ GetLocation().GetHashCode());
			}

			/// <summary>
			/// Compares this EntityKey to another.
			/// </summary>
			/// <param name="other">The other object to compare to.</param>
			/// <returns></returns>
			public bool Equals(EntityKey other)
			{
				return GetEntity() == other.GetEntity() && GetLocation() == other.GetLocation();
			}

		}

		private readonly struct CandidateGroup
		{
			private readonly List<string> _requirements;
			private readonly string _candidateEntity;

			/// <summary>
			/// Constructs a CandidateGroup.
			/// </summary>
			/// <param name="name">Name of the candidate entity.</param>
			/// <param name="reqts">The requirements the candidate entity has to fulfill to be allowed to seize.</param>
			public CandidateGroup(string name, List<string> reqts)
			{
				_candidateEntity = name;
				_requirements = reqts;
			}

			/// <summary>
			/// Gets the requirements collection. Do not modify values, just the size of collection.
			/// </summary>
			public readonly List<string> GetEntities()
			{
				return _requirements;
			}

			/// <summary>
			/// Gets the candidate entity name.
			/// </summary>
			public readonly string GetCandidate()
			{
				return _candidateEntity;
			}
		}



		/// <summary>
		/// The dependency template we're considering as our original list of requirements
		/// </summary>
		private readonly AllocationDependencyList _deps;

		/// <summary>
		/// A dictionary with the resource or list name as the key.  Each resource name points to a child
		/// dictionary, which has Entity/Location for the key and path entity as the value.
		/// </summary>
		private readonly Dictionary<string, Dictionary<EntityKey,List<string>>> _requirements = new Dictionary<string, Dictionary<EntityKey, List<string>>>();

		/// <summary>
		/// A dictionary with the resource or list name as the key.  Each resource name points to a child
		/// dictionary, which has Entity/Location for the key and path entity as the value.
		/// </summary>
		private readonly Dictionary<string, Dictionary<EntityKey,List<string>>> _parallelRequirements = new Dictionary<string, Dictionary<EntityKey, List<string>>>();

		/// <summary>
		/// A dictionary with the resource or list name as the key.  Each resource name points to a set
		/// of forbidden Entity/Location keys.
		/// </summary>
		private readonly Dictionary<string, HashSet<EntityKey>> _forbiddenParallelRequirements = new Dictionary<string, HashSet<EntityKey>>();

		/// <summary>
		/// A dictionary with resource name as the key. Each resource name points to a child dictionary, which has Entity/Location for the key and the candidates as the value.
		/// </summary>
		private readonly Dictionary<string, Dictionary<EntityKey, List<CandidateGroup>>> _forwardLinksToFollowingEntities = new Dictionary<string, Dictionary<EntityKey, List<CandidateGroup>>>();
	}
}
