/*
 * Answers questions about an object definition's place in a tree of definitions, linked upward
 * through ParentFacility and downward through the definitions behind ModelObjects and
 * FacilityNodes. The upward questions are lookup by name or id, depth, least common ancestor and
 * the inheritance relation to another definition; the downward ones are whether this definition or
 * its children are referenced or detachable. It also maps each object class's interface process
 * enum onto the flat Processes list by adding the enum value to a static per-class offset in
 * indexTable. It lists those processes as InterfaceProcessKey entries, which LookupProcess
 * resolves back to processes. GetAutoCompleteChoices gathers names from children, elements,
 * processes, tables, tokens and related definitions into autocomplete choices, steered by the
 * option flags passed in.
 */
namespace Storage
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Calendars;
    using ComponentExtensions;
    using Constraints;
    using DataTable2;
    using Definitions;
    using Experimentation;
    using Expressions2;
    using Localization;
    using LogExpressions;
    using ModelElements;
    using Nodes;
    using Properties2;
    using PropertyGrid;
    using Recording;
    using Support;
    using Textures;
    using ElementRunSpace = LogExpressions.ElementRunSpace;
    using ElementDefinition = Hosting.ElementDefinition;
    using StringExtensions = ComponentExtensions.StringExtensions;
    using ObjectReferenceProperty = ModelElements.ObjectReferenceProperty;
    using ReferenceResolver = Properties2.ReferenceResolver;
using BoundTable = Tables.BoundTable;

    internal partial class ObjectDefinition : ElementDefinition, GalteZa.IModel, GalteZa.IElementObjects, GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>, GalteZa.IDorvetecCollection<GalteZa.IElementObject>, IEnumerable<GalteZa.IElementObject>, System.Collections.IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>, GalteZa.IFacility, GalteZa.IIntelligentObjects, GalteZa.INamedDorvetecCollection<GalteZa.IIntelligentObject>, GalteZa.IDorvetecCollection<GalteZa.IIntelligentObject>, IEnumerable<GalteZa.IIntelligentObject>, GalteZa.IExperiments, GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>, GalteZa.IDorvetecCollection<GalteZa.IExperiment>, IEnumerable<GalteZa.IExperiment>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IRunSetup, GalteZa.Extensions.IGenericQuery
    {
        /// <summary>
        /// Counts the ContainerRunSpace entries among the object run space's element run spaces and
        /// returns the count as a Double; a null ElementRunSpaces list gives 0. The run space must
        /// be an ObjectRunSpace, since the as-cast result is dereferenced directly.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("Elements.NumberItems.Containers")]
        public static Double CountItemElements(ElementRunSpace runSpace, ExecutionContext context)
        {
            ObjectRunSpace objectRunSpace = runSpace as ObjectRunSpace;
            if (objectRunSpace.ElementRunSpaces != null)
            {
                int itemCount = 0;
                foreach (ElementRunSpace element in objectRunSpace.ElementRunSpaces)
                {
                    if (element is ContainerRunSpace)
                    {
                        itemCount++;
                    }
                }
                return itemCount;
            }
            return 0;
        }
        /// <summary>
        /// Returns the current time of the run space's model context in hours, as reported by
        /// CurrentHours.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("TimeNow", UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static Double GetCurrentTime(ElementRunSpace runSpace, ExecutionContext context) => runSpace.GetModelContext().CurrentHours();

        /// <summary>
        /// Two definitions share a type when their GetModelId values are equal, wherever each sits
        /// in the tree.
        /// </summary>
        public bool HasSameTypeId(ObjectDefinition other) => GetModelId() == other.GetModelId();
        /// <summary>
        /// Stricter than HasSameTypeId: both must also sit at the same nesting depth, so the same
        /// type nested at another depth does not match.
        /// </summary>
        public bool HasSameDefinition(ObjectDefinition other) => HasSameTypeId(other) && GetNestingDepth() == other.GetNestingDepth();
        /// <summary>
        /// True when the other definition's model id equals this definition's BaseTypeId; overrides
        /// can change this test.
        /// </summary>
        protected virtual bool IsImplicitlySubclassedFrom(ObjectDefinition other) => other.GetModelId() == BaseTypeId;
        /// <summary>
        /// Only a root, one with no ParentFacility, can report an implicit base class; a nested
        /// definition gets null here even if ImplicitBaseClassCore would supply one.
        /// </summary>
        public ObjectDefinition GetImplicitBaseClass() => IsRoot() ? ImplicitBaseClassCore : null;
        /// <summary>
        /// Subclasses override this to supply the implicit base; the default has none.
        /// </summary>
        protected virtual ObjectDefinition ImplicitBaseClassCore => null;
        /// <summary>
        /// Classifies this definition against another. A null other gives Alpha. Matching type ids
        /// give Gamma at equal nesting depth and Beta otherwise. If the types differ, the question
        /// passes to the parent facility, so the walk climbs until a match or the root. Only at the
        /// root is the implicit base tested, which gives Gamma. Example: a definition whose
        /// grandparent has other's type id returns the grandparent's answer, Beta or Gamma by
        /// depth. A root with no match gives Alpha.
        /// </summary>
        public DefinitionRelation GetInheritanceRelation(ObjectDefinition other)
        {
            if (other is not null)
            {
                if (other.HasSameTypeId(this))
                {
                    // Same type at a different depth, such as this type nested one level deeper,
                    // gives Beta.
                    return GetNestingDepth() != other.GetNestingDepth() ? DefinitionRelation.Beta : DefinitionRelation.Gamma;
                }
                ObjectDefinition parent = ParentFacility;
                if (parent is not null)
                {
                    // Returning here means a nested definition's own implicit base is never
                    // tested; only the root's base is tested.
                    return parent.GetInheritanceRelation(other);
                }
                // Only roots reach this test, which compares other's model id with this
                // definition's BaseTypeId.
                if (IsImplicitlySubclassedFrom(other))
                {
                    return DefinitionRelation.Gamma;
                }
            }
            return DefinitionRelation.Alpha;
        }
        /// <summary>
        /// Depth-first search through the definitions behind ModelObjects, recursing into each. It
        /// returns true as soon as any of them, at any depth, has other's type id. The definition
        /// itself is not compared, only its children, and an empty ModelObjects gives false. Each
        /// modelObject.definition must be an ObjectDefinition or the cast throws
        /// InvalidCastException.
        /// </summary>
        public bool HasDescendant(ObjectDefinition other)
        {
            foreach (IExportContext2 modelObject in ModelObjects)
            {
                ObjectDefinition definition = (ObjectDefinition)modelObject.definition;
                if (definition.HasSameTypeId(other) || definition.HasDescendant(other))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Linear search of the static FirstIdSet array for this definition's model id; the helpers
        /// below do the same for the second and third sets.
        /// </summary>
        public bool IsOwnIdInFirstSet() => Array.IndexOf(FirstIdSet, GetModelId()) != -1;
        static bool IsInFirstIdSet(Guid id) => Array.IndexOf(FirstIdSet, id) != -1;
        static bool IsInSecondIdSet(Guid id) => Array.IndexOf(SecondIdSet, id) != -1;
        static bool IsInThirdIdSet(Guid id) => Array.IndexOf(ThirdIdSet, id) != -1;
        public bool IsOwnIdInSecondSet() => IsInSecondIdSet(GetModelId());
        public bool IsOwnIdInThirdSet() => IsInThirdIdSet(GetModelId());
        /// <summary>
        /// Detachable only when there is a parent whose id lies in the first or second id set, and
        /// this definition owns none of the checked contents. For Elements, states, events,
        /// ModelObjects, FacilityNodes and the root property group, only the last entry's owner is
        /// compared. Every process is checked in the closing loop. Any owned entry found returns
        /// false at once.
        /// </summary>
        public bool IsDetachable()
        {
            if (ParentFacility is null)
            {
                // no parent
                return false;
            }
            else if (!ParentFacility.IsOwnIdInFirstSet() && !ParentFacility.IsOwnIdInSecondSet())
            {
                // Reached when the parent's id is in neither the first nor the second id set.
                return false;
            }
            else if (Elements.Count > 0 && Elements[^1].Parent == this)
            {
                return false;
            }
            else if (GetStates().Count > 0 && GetStates().GetStateAt(GetStates().Count - 1).OwnerReference == GetStates())
            {
                // States and events record their owning collection rather than this definition, so
                // the last entry's owner is compared with the collection returned by GetStates or
                // GetEvents.
                return false;
            }
            else if (GetEvents().Count > 0 && GetEvents().GetEventAt(GetEvents().Count - 1).Owner == GetEvents())
            {
                return false;
            }
            else if (ModelObjects.Count > 0 && ModelObjects[^1].Parent == this)
            {
                return false;
            }
            else if (FacilityNodes.Count > 0 && FacilityNodes[^1].Parent == this)
            {
                return false;
            }
            else if (GetRootPropertyGroup().Count > 0 && GetRootPropertyGroup()[^1].Group == GetRootPropertyGroup())
            {
                // The root property group follows the same pattern: its last entry's Group must be
                // the root group itself to count as owned.
                return false;
            }
            // Unlike the collections above, every process is inspected, not just the last one.
            foreach (ProcessElement process in Processes)
            {
                if (process.Parent == this)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// An own id in the first set, or IsCurrentRevision, answers true at once, without looking
        /// at processes or children. Otherwise, any process with a non-negative
        /// interfaceProcessIndex that is not an override makes the result false. A null Processes
        /// list skips that test. Failing both, the answer comes from AllChildrenUnreferenced, which
        /// recurses back into this method.
        /// </summary>
        public bool IsUnreferenced()
        {
            if (IsOwnIdInFirstSet() || IsCurrentRevision())
            {
                return true;
            }
            else if (Processes != null && Processes.Count(process => process.interfaceProcessIndex >= 0 && !process.isOverride) > 0)
            {
                return false;
            }
            return AllChildrenUnreferenced();
        }
        /// <summary>
        /// True only when every definition behind ModelObjects and FacilityNodes passes
        /// IsUnreferenced, and true when there are no children. Together with IsUnreferenced, this
        /// recurses down the whole child tree and stops at the first referenced child.
        /// </summary>
        public bool AllChildrenUnreferenced()
        {
            foreach (IExportContext2 modelObject in ModelObjects)
            {
                if (((ObjectDefinition)modelObject.definition).IsUnreferenced() == false)
                {
                    return false;
                }
            }
            foreach (FacilityNode node in FacilityNodes)
            {
                if (((ObjectDefinition)node.definition).IsUnreferenced() == false)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Builds a comma-separated list of child definitions that fail IsUnreferenced, drawn from
        /// both ModelObjects and FacilityNodes. The HashSet keeps the same definition object,
        /// reached through both lists or through two children, from being named twice. With none
        /// referenced, the result is an empty string.
        /// </summary>
        public string ListReferencedChildNames()
        {
            var items = new HashSet<ObjectDefinition>();
            foreach (var modelObject in ModelObjects)
            {
                ObjectDefinition definition = (ObjectDefinition)modelObject.definition;
                if (!definition.IsUnreferenced()) items.Add(definition);
            }
            foreach (var node in FacilityNodes)
            {
                ObjectDefinition definition = (ObjectDefinition)node.definition;
                if (!definition.IsUnreferenced()) items.Add(definition);
            }
            return string.Join(", ", items.Select(item => item.Name));
        }
        /// <summary>
        /// A definition without a ParentFacility is a root; several methods below stop or branch on
        /// this.
        /// </summary>
        public bool IsRoot() => ParentFacility == null;
        /// <summary>
        /// Searches this definition, then its ancestors nearest first, for one whose Name equals
        /// name under ordinal, case-sensitive string equality. Children are never searched. Returns
        /// null once the root is passed without a match.
        /// </summary>
        public ObjectDefinition FindByName(string name)
        {
            if (name == Name)
            {
                return this;
            }
            else if (ParentFacility != null)
            {
                return ParentFacility.FindByName(name);
            }
            return null;
        }
        /// <summary>
        /// Same upward walk as FindByName, but matching GetModelId, so the nearest ancestor, or
        /// this definition itself, with that id wins.
        /// </summary>
        public ObjectDefinition FindById(Guid id)
        {
            if (id == GetModelId())
            {
                return this;
            }
            else if (ParentFacility != null)
            {
                return ParentFacility.FindById(id);
            }
            return null;
        }
        /// <summary>
        /// Requires a parent; on a root, ParentFacility is null and reading Name throws
        /// NullReferenceException.
        /// </summary>
        public string GetParentName() => ParentFacility.Name;
        /// <summary>
        /// Recursive depth: a root gives 0, its child 1, a grandchild 2. CountAncestors below
        /// computes the same number with a loop.
        /// </summary>
        public int GetNestingLevel2()
        {
            if (ParentFacility == null)
            {
                return 0;
            }
            return ParentFacility.GetNestingLevel2() + 1;
        }
        /// <summary>
        /// Iterative count of ParentFacility links up to the root; for a grandchild the loop runs
        /// twice and returns 2, matching GetNestingLevel2.
        /// </summary>
        public int CountAncestors()
        {
            int num = 0;
            ObjectDefinition ancestor = ParentFacility;
            while (ancestor != null)
            {
                num++;
                ancestor = ancestor.ParentFacility;
            }
            return num;
        }
        /// <summary>
        /// The least common ancestor.
        /// </summary>
        public ObjectDefinition FindCommonAncestor(ObjectDefinition other)
        {
            // The outer loop walks other's chain, starting at other itself, and the inner loop
            // walks this definition's chain. The result is therefore the nearest ancestor of other
            // that matches anything above this. A match needs HasSameDefinition, meaning equal
            // type id and equal depth, and the inner definition is returned. Example: for siblings
            // under P, other never matches this or P, then outer becomes P, inner climbs to P, and
            // P is returned. Null means the chains share nothing.
            ObjectDefinition outer = other;
            while (outer != null)
            {
                ObjectDefinition inner = this;
                while (inner != null)
                {
                    if (outer.HasSameDefinition(inner))
                    {
                        return inner;
                    }
                    // Two different facilities or processes could have the same defined name; check if their implicit derivation matches.
                    if (outer.IsRoot() && inner.IsRoot())
                    {
                        // When outer's BaseTypeId is inner's model id, inner is the shared base
                        // and is returned; the next test is the mirror case, returning outer.
                        if (outer.IsImplicitlySubclassedFrom(inner))
                        {
                            return inner;
                        }
                        if (inner.IsImplicitlySubclassedFrom(outer))
                        {
                            return outer;
                        }
                    }
                    inner = inner.ParentFacility;
                }
                outer = outer.ParentFacility;
            }
            return null;
        }
        /// <summary>
        /// Collects the definitions reachable through the query helper's references,
        /// AllReferencesWithSources first and then ModelReferences, keeping those the filter
        /// accepts; a null filter accepts all. Entries are keyed by name ignoring case, so a later
        /// entry replaces an earlier one with the same name. A ModelReferences entry therefore wins
        /// over a same-named earlier entry. The dictionary is filled during the call, not lazily.
        /// </summary>
        internal IEnumerable<ObjectDefinition> CreateDisposableScope(Func<ObjectDefinition, bool> filter = null)
        {
            var visited = new Dictionary<string, ObjectDefinition>(StringComparer.OrdinalIgnoreCase);
            foreach (ReferenceResolver.ReferenceEntry entry in GetQueryHelper().AllReferencesWithSources())
            {
                if (filter == null || filter(entry.Definition()))
                {
                    visited[entry.GetName()] = entry.Definition();
                }
            }
            foreach (ReferenceResolver.ReferenceEntry entry in GetQueryHelper().ModelReferences())
            {
                if (filter == null || filter(entry.Definition()))
                {
                    visited[entry.GetName()] = entry.Definition();
                }
            }
            return visited.Values;
        }
        /// <summary>
        /// Narrows CreateDisposableScope(filter) to definitions for which
        /// OtherModelFilter.IsOtherModelInState is true with Model set to the passed model. The
        /// scope is built at call time, but the Where runs only when the result is enumerated, and
        /// again on each enumeration.
        /// </summary>
        internal IEnumerable<ObjectDefinition> GetDefinitionsRelatedTo(ObjectDefinition model, Func<ObjectDefinition, bool> filter = null)
        {
            OtherModelFilter related = new OtherModelFilter();
            related.Model = model;
            return CreateDisposableScope(filter).Where(related.IsOtherModelInState);
        }
        /// <summary>
        /// Returns a new list each call: the token definitions, followed by the definition
        /// TokenDefinition.GetDefinition gives for this definition's Context, which is always last.
        /// </summary>
        internal List<TokenDefinition> GetTokenList()
        {
            List<TokenDefinition> all = GetTokenDefinitions().ToList();
            all.Add(TokenDefinition.GetDefinition(Context));
            return all;
        }
        /// <summary>
        /// Maps each of seven object classes to the enum type naming its interface processes. Any
        /// other value gives null, and the Enum calls that receive null throw
        /// ArgumentNullException.
        /// </summary>
        static Type GetInterfaceProcessType(Dorvetec.ObjectClass objectClass)
        {
            Type result = null;
            switch (objectClass)
            {
                case (Dorvetec.ObjectClass.Object):
                result = typeof(Dorvetec.Containers.ObjectInterfaceProcess);
                break;
                case (Dorvetec.ObjectClass.Fixed):
                result = typeof(Dorvetec.Containers.FixedInterfaceProcess);
                break;
                case (Dorvetec.ObjectClass.Link):
                result = typeof(Dorvetec.Containers.LinkInterfaceProcess);
                break;
                case (Dorvetec.ObjectClass.Node):
                result = typeof(Dorvetec.Containers.NodeInterfaceProcess);
                break;
                case (Dorvetec.ObjectClass.Agent):
                result = typeof(Dorvetec.Containers.AgentInterfaceProcess);
                break;
                case (Dorvetec.ObjectClass.Entity):
                result = typeof(Dorvetec.Containers.EntityInterfaceProcess);
                break;
                case (Dorvetec.ObjectClass.Transporter):
                result = typeof(Dorvetec.Containers.TransporterInterfaceProcess);
                break;
            }
            return result;
        }
        /// <summary>
        /// The default name for an interface process (such as a movement process ("Move Entity", for example), with the specified classification (Link, Node, or Agent) and Id.
        /// </summary>
        public static string GetProcessName(Dorvetec.ObjectClass objectClass, int id) => Enum.GetName(GetInterfaceProcessType(objectClass), id);
        /// <summary>
        /// Returns the Id of the interface process (enum value) with the specified name (such as a movement process ("Move Entity", for example), and element classification (Link, Node, or Agent)
        /// </summary>
        public static int GetProcessIndex(Dorvetec.ObjectClass objectClass, string name)
        {
            // Returns the position of the first name matching under
            // StringExtensions.IsSameIgnoreCaseAlt, or -1 if none matches. Enum.GetNames orders
            // names by underlying value, so the position equals the enum value only when the
            // values run 0, 1, 2 without gaps. GetProcessName maps the other way with
            // Enum.GetName, which gives null for an id that no member has.
            string[] names = Enum.GetNames(GetInterfaceProcessType(objectClass));
            for (int i = 0; i < (names?.Length ?? 0); i++)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(name, names[i]))
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Sums the member counts of each listed class's interface process enum. No classes gives
        /// 0, and a class listed twice is counted twice.
        /// </summary>
        public static int CountProcesses(params Dorvetec.ObjectClass[] interfaceProcessObjectClasses)
        {
            int num = 0;
            foreach (Dorvetec.ObjectClass interfaceProcessObjectClass in interfaceProcessObjectClasses)
            {
                Type type = GetInterfaceProcessType(interfaceProcessObjectClass);
                num += Enum.GetValues(type).Length;
            }
            return num;
        }
        static int[] BuildProcessCounts()
        {
            // Each entry is the total member count of the listed classes' interface process enums.
            // For example, array[2] is the count for Object plus the count for Agent. A new
            // Dorvetec.ObjectClass[1] holds one element with the enum's zero value.
            int[] array = new int[7];
            // Index 0 stays 0; indexes 1 and 5 receive the same total, as do indexes 4 and 6.
            array[0] = 0;
            array[1] = CountProcesses(new Dorvetec.ObjectClass[1]);
            array[6] = CountProcesses(new Dorvetec.ObjectClass[2]
            {
                Dorvetec.ObjectClass.Object,
                Dorvetec.ObjectClass.Fixed
            });
            array[4] = CountProcesses(new Dorvetec.ObjectClass[2]
            {
                Dorvetec.ObjectClass.Object,
                Dorvetec.ObjectClass.Fixed
            });
            array[5] = CountProcesses(new Dorvetec.ObjectClass[1]);
            array[2] = CountProcesses(new Dorvetec.ObjectClass[2]
            {
                Dorvetec.ObjectClass.Object,
                Dorvetec.ObjectClass.Agent
            });
            array[3] = CountProcesses(new Dorvetec.ObjectClass[3]
            {
                Dorvetec.ObjectClass.Object,
                Dorvetec.ObjectClass.Agent,
                Dorvetec.ObjectClass.Entity
            });
            return array;
        }

        /// <summary>
        /// Example: with an offset of 10 for the class and an id of 2, the process sits at
        /// Processes[12]. indexTable is static, so the same offsets apply to every definition's
        /// Processes list.
        /// </summary>
        static int ComputeProcessIndex(Dorvetec.ObjectClass objectClass, int id)
        {
            // The flat index into Processes is a per-class offset from indexTable plus the enum id. The
            // id must be a value of that class's interface process enum, or the lookup lands on
            // another class's process or runs past the end.
            return indexTable[(int)objectClass] + id;
        }

        /// <summary>
        /// Returns the process at the computed flat index as it stands, without a DetachProcess
        /// call; GetProcessElement is the detaching variant.
        /// </summary>
        public ProcessElement GetInterfaceProcess(Dorvetec.ObjectClass objectClass, int id)
        {
            int index = ComputeProcessIndex(objectClass, id);
            return Processes[index];
        }

        /// <summary>
        /// Each typed overload fixes the object class from the enum type, so an id cannot be paired
        /// with another class's offset.
        /// </summary>
        public ProcessElement GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess process)
        {
            return this.GetInterfaceProcess(Dorvetec.ObjectClass.Object, (int)process);
        }

        public ProcessElement GetInterfaceProcess(Dorvetec.Containers.FixedInterfaceProcess process)
        {
            return this.GetInterfaceProcess(Dorvetec.ObjectClass.Fixed, (int)process);
        }

        public ProcessElement GetInterfaceProcess(Dorvetec.Containers.LinkInterfaceProcess process)
        {
            return this.GetInterfaceProcess(Dorvetec.ObjectClass.Link, (int)process);
        }
        public ProcessElement GetInterfaceProcess(Dorvetec.Containers.NodeInterfaceProcess process)
        {
            return this.GetInterfaceProcess(Dorvetec.ObjectClass.Node, (int)process);
        }
        public ProcessElement GetInterfaceProcess(Dorvetec.Containers.AgentInterfaceProcess process)
        {
            return this.GetInterfaceProcess(Dorvetec.ObjectClass.Agent, (int)process);
        }
        public ProcessElement GetInterfaceProcess(Dorvetec.Containers.EntityInterfaceProcess process)
        {
            return this.GetInterfaceProcess(Dorvetec.ObjectClass.Entity, (int)process);
        }
        public ProcessElement GetInterfaceProcess(Dorvetec.Containers.TransporterInterfaceProcess process)
        {
            return this.GetInterfaceProcess(Dorvetec.ObjectClass.Transporter, (int)process);
        }

        /// <summary>
        /// Same lookup as GetInterfaceProcess, but the found process is passed through
        /// DetachProcess with true, and that result is returned.
        /// </summary>
        public ProcessElement GetProcessElement(Dorvetec.ObjectClass objectClass, int id)
        {
            int index = ComputeProcessIndex(objectClass, id);
            var process = Processes[index];
            return this.DetachProcess(process, true);
        }

        /// <summary>
        /// Overrides return true to keep values 1 and 2 in the list built below.
        /// </summary>
        protected virtual bool ShowCreatedDestroyingProcesses => false;
        /// <summary>
        /// Fills infos with one InterfaceProcessKey per ObjectInterfaceProcess member, minus hidden
        /// ones. Values 1 and 2 are hidden unless ShowCreatedDestroyingProcesses is true, and 3, 4,
        /// 5, 6, 9 and 10 unless ResourceLogic is set; both lists can apply at once.
        /// AddProcessInfos compares these numbers with each member's integer value. The method is
        /// virtual, so overrides can list further classes.
        /// </summary>
        public virtual void GetInterfaceProcessInformation(ICollection<INamedIndexed> infos)
        {
            List<int> processesToHide = new List<int>();
            if (!ShowCreatedDestroyingProcesses)
            {
                processesToHide.AddRange(new int[] { 1, 2 });
            }
            if (!ResourceLogic)
            {
                processesToHide.AddRange(new int[] { 3, 4, 6, 9, 10, 5 });
            }

            AddProcessInfos(infos, typeof(Dorvetec.Containers.ObjectInterfaceProcess), Dorvetec.ObjectClass.Object, processesToHide);
        }
        /// <summary>
        /// Resolves a key made by AddProcessInfos back to its process; info must be an
        /// InterfaceProcessKey, or the cast throws InvalidCastException. A process not in use is
        /// returned directly with IsActive false. A process in use is returned only when detach is
        /// true, through GetProcessElement, with IsActive true. With detach false, Component is
        /// null. IsActive thus reports that a detach happened.
        /// </summary>
        public ProcessLookupResult LookupProcess(INamedIndexed info, bool detach)
        {
            InterfaceProcessKey key = (InterfaceProcessKey)info;
            bool detached = false;
            int index = ComputeProcessIndex(key.GetObjectClass(), key.Index);
            ProcessElement process = null;
            if (Processes[index].IsInUse())
            {
                if (detach)
                {
                    process = GetProcessElement(key.GetObjectClass(), key.Index);
                    detached = true;
                }
            }
            else
            {
                process = Processes[index];
            }
            return new ProcessLookupResult { Component = process, IsActive = detached };
        }
        /// <summary>
        /// The overload with no exclusions; casting null to List&lt;int&gt; selects the
        /// four-argument overload.
        /// </summary>
        protected void AddProcessInfos(ICollection<INamedIndexed> infos, Type processType, Dorvetec.ObjectClass objectClass)
        {
            AddProcessInfos(infos, processType, objectClass, null as List<int>);
        }
        /// <summary>
        /// Adds a key for each value of the enum type, in Enum.GetValues order, skipping values in
        /// excluded; a null excluded skips none. Each key carries the value, its name and the
        /// object class, which LookupProcess later feeds to ComputeProcessIndex.
        /// </summary>
        protected void AddProcessInfos(ICollection<INamedIndexed> infos, Type processType, Dorvetec.ObjectClass objectClass, List<int> excluded)
        {
            foreach (int item in Enum.GetValues(processType))
            {
                if (excluded == null || !excluded.Contains(item))
                {
                    infos.Add(new InterfaceProcessKey(item, Enum.GetName(processType, item), objectClass));
                }
            }
        }

        /// <summary>
        /// With IncludeTables, the list is narrower: elements and schedule tables appear only when
        /// they report statistics or resources, and definitions only under IncludeStatus. No choice
        /// in that list is marked preferred. Otherwise, the full list is built, with most choices
        /// preferred and with processes, tokens, keywords and foreign tables added. IncludeObjects
        /// suppresses this class's own entries in both branches, though the second branch still
        /// calls AddAutoCompleteChoices. The base class adds its choices last in every case.
        /// </summary>
        public override void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, ObjectDefinition model)
        {
            if (options.HasFlag(AutoCompleteOptions.IncludeTables))
            {
                if (!options.HasFlag(AutoCompleteOptions.IncludeObjects))
                {
                    foreach (IExportContext2 modelObject in ModelObjects)
                    {
                        // A child whose owner property is an ObjectReferenceProperty in Event1
                        // reference mode is left out unless IncludeSchedules is set. A missing
                        // owner property or definition makes the test false, so that child stays.
                        if ((modelObject.GetOwnerProperty()?.GetDefinition() as ObjectReferenceProperty)?.GetReferenceMode() == TableEventKind.Event1 && !options.HasFlag(AutoCompleteOptions.IncludeSchedules))
                        {
                            continue;
                        }
                        // Non-public children appear only with IncludeStates; the same rule
                        // applies to each later list that tests IsPublic.
                        if (modelObject.IsPublic() || options.HasFlag(AutoCompleteOptions.IncludeStates))
                        {
                            string description = modelObject.Description;
                            // An ElementBase child gets a blank line and a note naming its
                            // instance appended to its description; with an empty description, the
                            // note stands alone.
                            if (modelObject is ElementBase)
                            {
                                if (!string.IsNullOrEmpty(description))
                                {
                                    description += "\n\n";
                                }
                                description += string.Format(ResourceStrings.AutoCompleteChoiceAgentInstanceToolTipDescriptionNote(), modelObject.InstanceName);
                            }
                            AutoCompleteChoice choice = new AutoCompleteChoice(modelObject.Name, modelObject.AutoCompleteChoiceType, (int)modelObject.AutoCompleteChoiceIconIndex, description);
                            choice.SetMarked(true);
                            choices.Add(choice);
                        }
                    }
                    // Nodes come from objectsList() here; a node is also skipped when its
                    // ParentObject's owner property is in Event1 mode.
                    foreach (FacilityNode node in objectsList())
                    {
                        if (((node.GetOwnerProperty()?.GetDefinition() as ObjectReferenceProperty)?.GetReferenceMode() == TableEventKind.Event1 || (node.ParentObject?.GetOwnerProperty()?.GetDefinition() as ObjectReferenceProperty)?.GetReferenceMode() == TableEventKind.Event1) && !options.HasFlag(AutoCompleteOptions.IncludeSchedules))
                        {
                            continue;
                        }
                        if (node.IsPublic() || options.HasFlag(AutoCompleteOptions.IncludeStates))
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(node.Name, node.AutoCompleteChoiceType, (int)node.AutoCompleteChoiceIconIndex, node.Description);
                            choice.SetMarked(true);
                            choices.Add(choice);
                        }
                    }
                    // External nodes are listed by InstanceName without a public or Event1 test; a
                    // blank or whitespace description is replaced by a default naming the
                    // instance.
                    foreach (ExternalNodeElement externalNode in transferPointsList())
                    {
                        string description = externalNode.Description;
                        if (string.IsNullOrWhiteSpace(externalNode.Description))
                        {
                            description = string.Format(ResourceStrings.DefaultExternalNodeInstanceDescription(), externalNode.InstanceName);
                        }
                        AutoCompleteChoice choice = new AutoCompleteChoice(externalNode.InstanceName, Dorvetec.AutoCompleteChoiceType.NodeReference, 21, description);
                        choice.SetMarked(true);
                        choices.Add(choice);
                    }
                    foreach (ModelElement element in Elements)
                    {
                        // A null ElementProperty counts as false, so the element is kept.
                        if ((element.ElementProperty?.GetDefinition().IsRepeatGroupField() ?? false) && !options.HasFlag(AutoCompleteOptions.IncludeSchedules))
                        {
                            continue;
                        }
                        if (element.IsPublic() || options.HasFlag(AutoCompleteOptions.IncludeStates))
                        {
                            // In this branch, an element is offered only when its definition is an
                            // ElementDefinition that reports statistics or resources.
                            if (element.Definition is ElementDefinition elementDefinition && elementDefinition.HasStatisticsOrResources())
                            {
                                AutoCompleteChoice choice = new AutoCompleteChoice(element.Name, element.AutoCompleteChoiceType, (int)element.AutoCompleteChoiceIconIndex,
                                    element.Description);
                                choice.SetMarked(true);
                                choices.Add(choice);
                            }
                        }
                    }
                    // Definition choices use the reference name from the query helper. PrefixMatch
                    // and ContainsMatch each run their own pass over a freshly built scope, so
                    // both passes run when both flags are set. Only the PrefixMatch pass appends
                    // the reference-name note to the description.
                    if (options.HasFlag(AutoCompleteOptions.IncludeStatus))
                    {
                        if (options.HasFlag(AutoCompleteOptions.PrefixMatch))
                        {
                            foreach (ObjectDefinition definition in CreateDisposableScope(new Func<ObjectDefinition, bool>(IsOfferedDefinition)))
                            {
                                string reference = GetQueryHelper().GetReferenceNameForDefinition(definition);
                                var description = definition.Description;
                                if (!string.IsNullOrEmpty(description))
                                {
                                    description += "\n\n";
                                }
                                description += string.Format(ResourceStrings.AutoCompleteChoiceObjectDefinitionToolTipDescriptionNote(), reference);
                                AutoCompleteChoice choice = new AutoCompleteChoice(reference, definition.AutoCompleteChoiceType, (int)definition.AutoCompleteChoiceIconIndex, description);
                                choice.SetMarked(true);
                                choices.Add(choice);
                            }
                        }
                        if (options.HasFlag(AutoCompleteOptions.ContainsMatch))
                        {
                            foreach (ObjectDefinition definition in CreateDisposableScope(new Func<ObjectDefinition, bool>(IsOfferedDefinition)))
                            {
                                string reference = GetQueryHelper().GetReferenceNameForDefinition(definition);
                                AutoCompleteChoice choice = new AutoCompleteChoice(reference, definition.AutoCompleteChoiceType, (int)definition.AutoCompleteChoiceIconIndex,
                                    definition.Description);
                                choice.SetMarked(true);
                                choices.Add(choice);
                            }
                        }
                    }
                    // Schedule tables are kept only when their model's instance factory reports
                    // statistics or resources.
                    foreach (BoundTable table in GetScheduleHelper())
                    {
                        if (table.GetModel().GetInstanceFactory().HasStatisticsOrResources())
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(table.Name, Dorvetec.AutoCompleteChoiceType.Table,
                                12, table.Description);
                            choice.SetMarked(true);
                            choices.Add(choice);
                        }
                    }
                    // One namespace entry, named and described by the MathCompletionProvider
                    // instance.
                    if (options.HasFlag(AutoCompleteOptions.ExactMatch))
                    {
                        AutoCompleteChoice choice = new AutoCompleteChoice(MathCompletionProvider.GetInstance().Name(), Dorvetec.AutoCompleteChoiceType.Namespace,
                            3, MathCompletionProvider.GetInstance().HelpTopic());
                        choice.SetMarked(true);
                        choices.Add(choice);
                    }
                }
            }
            else
            {
                // The full list starts with the same child entries as the narrower one, now also
                // marked preferred.
                if (!options.HasFlag(AutoCompleteOptions.IncludeObjects))
                {
                    foreach (IExportContext2 modelObject in ModelObjects)
                    {
                        if ((modelObject.GetOwnerProperty()?.GetDefinition() as ObjectReferenceProperty)?.GetReferenceMode() == TableEventKind.Event1 && !options.HasFlag(AutoCompleteOptions.IncludeSchedules))
                        {
                            continue;
                        }
                        if (modelObject.IsPublic() || options.HasFlag(AutoCompleteOptions.IncludeStates))
                        {
                            string description = modelObject.Description;
                            if (modelObject is ElementBase)
                            {
                                if (!string.IsNullOrEmpty(description))
                                {
                                    description += "\n\n";
                                }
                                description += string.Format(ResourceStrings.AutoCompleteChoiceAgentInstanceToolTipDescriptionNote(), modelObject.InstanceName);
                            }
                            AutoCompleteChoice choice = new AutoCompleteChoice(modelObject.Name, modelObject.AutoCompleteChoiceType, (int)modelObject.AutoCompleteChoiceIconIndex, description);
                            choice.SetMarked(true);
                            choice.SetPreferred(true);
                            choices.Add(choice);
                        }
                    }
                    // This branch walks FacilityNodes, while the tables branch walks objectsList().
                    foreach (FacilityNode node in FacilityNodes)
                    {
                        if (((node.GetOwnerProperty()?.GetDefinition() as ObjectReferenceProperty)?.GetReferenceMode() == TableEventKind.Event1 || (node.ParentObject?.GetOwnerProperty()?.GetDefinition() as ObjectReferenceProperty)?.GetReferenceMode() == TableEventKind.Event1) && !options.HasFlag(AutoCompleteOptions.IncludeSchedules))
                        {
                            continue;
                        }
                        if (node.IsPublic() || options.HasFlag(AutoCompleteOptions.IncludeStates))
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(node.Name, node.AutoCompleteChoiceType, (int)node.AutoCompleteChoiceIconIndex, node.Description);
                            choice.SetMarked(true);
                            choice.SetPreferred(true);
                            choices.Add(choice);
                        }
                    }
                    // Unlike the narrower list, definitions are offered here without needing
                    // IncludeStatus.
                    if (options.HasFlag(AutoCompleteOptions.PrefixMatch))
                    {
                        foreach (ObjectDefinition definition in CreateDisposableScope(new Func<ObjectDefinition, bool>(IsOfferedDefinition)))
                        {
                            string reference = GetQueryHelper().GetReferenceNameForDefinition(definition);
                            var description = definition.Description;
                            if (!string.IsNullOrEmpty(description))
                            {
                                description += "\n\n";
                            }
                            description += string.Format(ResourceStrings.AutoCompleteChoiceObjectDefinitionToolTipDescriptionNote(), reference);
                            AutoCompleteChoice choice = new AutoCompleteChoice(reference, definition.AutoCompleteChoiceType, (int)definition.AutoCompleteChoiceIconIndex, description);
                            choice.SetMarked(true);
                            choice.SetPreferred(true);
                            choices.Add(choice);
                        }
                    }
                    if (options.HasFlag(AutoCompleteOptions.ContainsMatch))
                    {
                        foreach (ObjectDefinition definition in CreateDisposableScope(new Func<ObjectDefinition, bool>(IsOfferedDefinition)))
                        {
                            string reference = GetQueryHelper().GetReferenceNameForDefinition(definition);
                            AutoCompleteChoice choice = new AutoCompleteChoice(reference, definition.AutoCompleteChoiceType, (int)definition.AutoCompleteChoiceIconIndex,
                                definition.Description);
                            choice.SetMarked(true);
                            choice.SetPreferred(true);
                            choices.Add(choice);
                        }
                    }
                    // Elements here skip the statistics-or-resources test that the narrower list
                    // applies.
                    foreach (ModelElement element in Elements)
                    {
                        if ((element.ElementProperty?.GetDefinition().IsRepeatGroupField() ?? false) && !options.HasFlag(AutoCompleteOptions.IncludeSchedules))
                        {
                            continue;
                        }
                        if (element.IsPublic() || options.HasFlag(AutoCompleteOptions.IncludeStates))
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(element.Name, element.AutoCompleteChoiceType, (int)element.AutoCompleteChoiceIconIndex, element.Description);
                            choice.SetMarked(true);
                            choice.SetPreferred(true);
                            choices.Add(choice);
                        }
                    }
                    // Interface processes that are not overrides are left out, by the same test
                    // IsUnreferenced uses; overrides and processes without an interface index
                    // remain.
                    foreach (ProcessElement process in Processes)
                    {
                        if (process.interfaceProcessIndex >= 0 && !process.isOverride)
                        {
                            continue;
                        }
                        if (process.IsPublic() || options.HasFlag(AutoCompleteOptions.IncludeStates))
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(process.Name, process.AutoCompleteChoiceType, (int)process.AutoCompleteChoiceIconIndex, process.Description);
                            choice.SetMarked(true);
                            choice.SetPreferred(true);
                            choices.Add(choice);
                        }
                    }
                    // The CandidateCompletion keyword is marked but not set preferred.
                    if (options.HasFlag(AutoCompleteOptions.IncludeExperiments))
                    {
                        AutoCompleteChoice choice = new AutoCompleteChoice(CandidateCompletion.Keyword, Dorvetec.AutoCompleteChoiceType.Keyword,
                            46, CandidateCompletion.Description);
                        choice.SetMarked(true);
                        choices.Add(choice);
                    }
                    // Every schedule table is listed here, without the statistics filter.
                    foreach (BoundTable table in GetScheduleHelper())
                    {
                        AutoCompleteChoice choice = new AutoCompleteChoice(table.Name, Dorvetec.AutoCompleteChoiceType.Table, 12, table.Description);
                        choice.SetMarked(true);
                        choices.Add(choice);
                    }
                    // IncludeForeign adds changeover matrices and lookup tables with index syntax
                    // appended to the name, plus schedules, exceptions described by Summary, and
                    // input parameters. Matrices, lookup tables and parameters are left unmarked
                    // but preferred.
                    if (options.HasFlag(AutoCompleteOptions.IncludeForeign))
                    {
                        foreach (ChangeoverMatrix matrix in getRunSetup())
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(matrix.Name + "[row,col]", Dorvetec.AutoCompleteChoiceType.ChangeoverMatrix,
                                24, matrix.Description);
                            choice.SetMarked(false);
                            choice.SetPreferred(true);
                            choices.Add(choice);
                        }
                        foreach (LookupTable lookupTable in getObjectCollection())
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(lookupTable.Name + "[x]", Dorvetec.AutoCompleteChoiceType.LookupTable,
                                13, lookupTable.Description);
                            choice.SetMarked(false);
                            choice.SetPreferred(true);
                            choices.Add(choice);
                        }
                        foreach (WorkSchedule item in getExperimentSetup().GetSchedules())
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(item.Name, Dorvetec.AutoCompleteChoiceType.Schedule,
                                22, item.Description);
                            choice.SetMarked(true);
                            choices.Add(choice);
                        }
                        foreach (TableSchedule item in getExperimentSetup().GetExceptions())
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(item.Name, Dorvetec.AutoCompleteChoiceType.Schedule,
                                22, item.Summary);
                            choice.SetMarked(true);
                            choices.Add(choice);
                        }
                        foreach (InputParameter item in GetIndexHelper())
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(item.Name, Dorvetec.AutoCompleteChoiceType.InputParameter,
                                23, item.Description);
                            choice.SetMarked(false);
                            choice.SetPreferred(true);
                            choices.Add(choice);
                        }
                    }
                    // Lists and the List keyword appear only when the process helper holds at
                    // least one entry.
                    if (options.HasFlag(AutoCompleteOptions.IncludeBlank) && GetProcessHelper().Count > 0)
                    {
                        foreach (ObjectList list in GetProcessHelper())
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(list.Name, list.AutoCompleteChoiceType, (int)list.AutoCompleteChoiceIconIndex, list.Description);
                            choice.SetMarked(false);
                            choice.SetPreferred(true);
                            choices.Add(choice);
                        }
                        AutoCompleteChoice listChoice = new AutoCompleteChoice("List", Dorvetec.AutoCompleteChoiceType.Keyword,
                            14,
                            ResourceStrings.DescriptionForListKeyword());
                        listChoice.SetMarked(true);
                        choices.Add(listChoice);
                    }
                    // The default token type comes first, described by the definition for the
                    // passed model's Context, so model must not be null here; each declared token
                    // follows.
                    if (options.HasFlag(AutoCompleteOptions.IncludeStatus))
                    {
                        AutoCompleteChoice defaultTokenChoice = new AutoCompleteChoice(TokenDefinition.DefaultTokenTypeName, Dorvetec.AutoCompleteChoiceType.TokenReference,
                            16, TokenDefinition.GetDefinition(model.Context).Description);
                        defaultTokenChoice.SetMarked(true);
                        defaultTokenChoice.SetPreferred(true);
                        choices.Add(defaultTokenChoice);
                        foreach (var token in GetTokenDefinitions())
                        {
                            AutoCompleteChoice choice = new AutoCompleteChoice(token.Name, Dorvetec.AutoCompleteChoiceType.TokenReference,
                                16,
                                token.Description);
                            choice.SetMarked(true);
                            choice.SetPreferred(true);
                            choices.Add(choice);
                        }
                    }
                    foreach (ExternalNodeElement externalNode in transferPointsList())
                    {
                        string description = externalNode.Description;
                        if (string.IsNullOrWhiteSpace(externalNode.Description))
                        {
                            description = string.Format(ResourceStrings.DefaultExternalNodeInstanceDescription(), externalNode.InstanceName);
                        }
                        AutoCompleteChoice choice = new AutoCompleteChoice(externalNode.InstanceName, Dorvetec.AutoCompleteChoiceType.NodeReference,
                            21, description);
                        choice.SetMarked(true);
                        choice.SetPreferred(true);
                        choices.Add(choice);
                    }
                    // ExactMatch adds the keyword, namespace and reference choice sequences, in
                    // that order.
                    if (options.HasFlag(AutoCompleteOptions.ExactMatch))
                    {
                        choices.AddRange(YieldKeywordChoices());
                        choices.AddRange(YieldNamespaceChoices());
                        choices.AddRange(YieldReferenceChoices());
                    }
                }
                // Runs for any options reaching this branch, IncludeObjects included.
                this.AddAutoCompleteChoices(choices);
            }

            // The base class adds its choices after this class's, whichever branch ran.
            base.GetAutoCompleteChoices(choices, options, model);
        }
    }
}
