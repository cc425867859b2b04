/*
 * Collects the names that can be offered for state references under a model definition and returns
 * them as an array of dotted paths. GetValuesUnder is the only entry point. It walks the
 * definition's own states, its elements, child objects and facility nodes (recursing through
 * addObject and addFiles), and its schedule tables. When _SortNames is false it also walks
 * referenced nested collections, the project's other models and token definitions. Each state
 * passes through addItem or addToList, which apply the variables-only and reference-type filters
 * and put the state name plus one name per parameter into a shared HashSet, so each path appears
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bindings {
	class ValueNameCollector: AllocationModel.IValueLookup {
		/// <summary>
		/// _VariablesOnly drops read-only states and read-only parameters. _SortNames, when true,
		/// makes GetValuesUnder skip the referenced-model, project and token sources.
		/// </summary>
		private readonly bool _VariablesOnly, _SortNames;
		/// <summary>
		/// When set, GetValuesUnder lists only the states of this element's token template and
		/// ignores the rest of the definition passed in.
		/// </summary>
		private readonly Definitions.ProcessElement _SearchFilterModel;
		private readonly Dorvetec.DorvetecEnums.StateReferenceType _StateType;
		/// <summary>
		/// When not null, this is inserted as the first array entry, ahead of the sorted names.
		/// </summary>
		private string _CompletionFilter;


		public ValueNameCollector(string completionFilter, bool variablesOnly, bool sortNames, Dorvetec.DorvetecEnums.StateReferenceType searchFilter, Definitions.ProcessElement filterModel) {
			_CompletionFilter = completionFilter;
			_VariablesOnly = variablesOnly;
			_SortNames = sortNames;
			_StateType = searchFilter;
			_SearchFilterModel = filterModel;
		}
		/// <summary>
		/// Decides whether a state fits the requested reference type. All and Numeric accept every
		/// state, and most other types require a particular state class. The two writable array
		/// types also check the queue's insert and remove abilities, and any type not listed in the
		/// switch is rejected.
		/// </summary>
		private bool searchFilter(StateVariableDefinition ruleBase) {
			switch (_StateType) {
				case Dorvetec.DorvetecEnums.StateReferenceType.All:
					return true;
				case Dorvetec.DorvetecEnums.StateReferenceType.Numeric:
					return true;
				case Dorvetec.DorvetecEnums.StateReferenceType.List:
					if (ruleBase is Storage.RateObject) {
						return true;
					}
					break;
				case Dorvetec.DorvetecEnums.StateReferenceType.Table:
					if (ruleBase is ModelElements.ConveyorElement) {
						return true;
					}
					break;
				case Dorvetec.DorvetecEnums.StateReferenceType.Timer:
					if (ruleBase is Nodes.PoseObject) {
						return true;
					}
					break;
				case Dorvetec.DorvetecEnums.StateReferenceType.Array:
					if (ruleBase is ModelElements.QueueStateBase) {
						return true;
					}
					break;
				case Dorvetec.DorvetecEnums.StateReferenceType.WritableArray:
					ModelElements.QueueStateBase localRuleBase = ruleBase as ModelElements.QueueStateBase;
					// WritableArray needs both insert and remove, while the next case needs only
					// remove.
					if (localRuleBase != null && localRuleBase.CanInsert && localRuleBase.CanRemove) {
						return true;
					}
					break;
				case Dorvetec.DorvetecEnums.StateReferenceType.WritableArrayAndRemovable:
					ModelElements.QueueStateBase arrayRuleItem = ruleBase as ModelElements.QueueStateBase;
					if (arrayRuleItem != null && arrayRuleItem.CanRemove) {
						return true;
					}
					break;
				case Dorvetec.DorvetecEnums.StateReferenceType.FileWriter:
					if (ruleBase is LogExpressions.ElementTypeGridItem) {
						return true;
					}
					break;
				case Dorvetec.DorvetecEnums.StateReferenceType.FileWriterAndFilePath:
					LogExpressions.ElementTypeGridItem fileItem = ruleBase as LogExpressions.ElementTypeGridItem;
					// Accepts an element reference state only when its element type is the storage
					// area definition of the state's own model context.
					if (fileItem != null && fileItem.ElementType() == Hosting.ElementDefinition.GetDefinition<App.Inventory.StorageAreaElement>(ruleBase.GetModelContext())) {
						return true;
					}
					break;
				case Dorvetec.DorvetecEnums.StateReferenceType.Schedule:
					if (ruleBase is Experimentation.ServerElement) {
						return true;
					}
					break;
			}
			return false;
		}
		/// <summary>
		/// Adds a state and its parameters under a prefix that is quoted first, for prefixes that
		/// are a single raw name (table, token, reference or model name). If the validator rejects
		/// "Table 1", state "Count" with parameter "Rate" yields "`Table 1`.Count" and "`Table
		/// 1`.Count.Rate".
		/// </summary>
		private void addItem(HashSet<string> list, string prefix, StateVariableDefinition ruleBase) {
			// In variables-only mode read-only states are skipped; otherwise every state is tried.
			if (!_VariablesOnly || (_VariablesOnly && !ruleBase.GetIsReadOnly())) {
				if (searchFilter(ruleBase)) {
					string output;
					if (prefix.Length > 0) {
						// The quoted prefix is stored back so that the parameter names below use
						// it too.
						prefix = this.quoteName(prefix);
						output = prefix + "." + ruleBase.RawName;
					}
					else {
						output = ruleBase.RawName;
					}
					if (!list.Contains(output)) {
						list.Add(output);
					}
					if (ruleBase.Parameters != null) {
						// paramCounter tracks the position in Parameters, which
						// ParameterIsReadOnly takes as its index.
						int paramCounter = 0;
						foreach (Properties.NameValue row in ruleBase.Parameters) {
							if (!_VariablesOnly || !ruleBase.ParameterIsReadOnly(paramCounter)) {
								if (prefix.Length > 0) {
									output = prefix + "." + ruleBase.RawName + "." + row.name;
								}
								else {
									output = ruleBase.RawName + "." + row.name;
								}
								if (!list.Contains(output)) {
									list.Add(output);
								}
							}
							paramCounter++;
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns the name unchanged when the validator accepts it, or when it splits at '@' into
		/// exactly two parts that are each valid. Anything else is wrapped in backticks, so "Bin 2"
		/// becomes "`Bin 2`" if rejected. BacktickInsensitiveComparer ignores those backticks again
		/// when sorting.
		/// </summary>
		private string quoteName(string input) {
			string error = null;
			if (Xml.NameValidator.IsValidName(input, false, ref error, false)) {
				return input;
			}

			string[] substring = input.Split('@');
			if (substring.Length == 2 &&
				Xml.NameValidator.IsValidName(substring[0], false, ref error, false) &&
				Xml.NameValidator.IsValidName(substring[1], false, ref error, false)) {
				return input;
			}

			return ("`"+input+"`");
		}
		/// <summary>
		/// Same filtering and output as addItem, except that the prefix is used as given, because
		/// callers pass a path whose segments appendPath has already quoted.
		/// </summary>
		private void addToList(HashSet<string> list, string prefix, StateVariableDefinition ruleBase) {
			if (!_VariablesOnly || (_VariablesOnly && !ruleBase.GetIsReadOnly())) {
				if (searchFilter(ruleBase)) {
					string output;
					if (prefix.Length > 0) {
						output = prefix + "." + ruleBase.RawName;
					}
					else {
						output = ruleBase.RawName;
					}
					if (!list.Contains(output)) {
						list.Add(output);
					}
					if (ruleBase.Parameters != null) {
						int paramCounter = 0;
						foreach (Properties.NameValue row in ruleBase.Parameters) {
							if (!_VariablesOnly || !ruleBase.ParameterIsReadOnly(paramCounter)) {
								if (prefix.Length > 0) {
									output = prefix + "." + ruleBase.RawName + "." + row.name;
								}
								else {
									output = ruleBase.RawName + "." + row.name;
								}
								if (!list.Contains(output)) {
									list.Add(output);
								}
							}
							paramCounter++;
						}
					}
				}
			}
		}
		/// <summary>
		/// Joins a quoted name onto a dotted path, and an empty prefix yields just the quoted name.
		/// For example, "" and "Area" give "Area", then "Area" and "Bin 2" give "Area.`Bin 2`" if
		/// the validator rejects "Bin 2".
		/// </summary>
		private string appendPath(string prefix, string name) {
			string nameAfterquoteName = quoteName(name);
			if (prefix.Length > 0) {
				return prefix + "." + nameAfterquoteName;
			}
			return nameAfterquoteName;
		}
		private void addVariables(HashSet<string> strings, LogExpressions.ModelElement folder, string prefix = "") {
			// Elements of these three kinds add no names, not even for their states.
			if (folder is Textures.ElementBase || folder is Nodes.VolumeElement || folder is Nodes.TransporterElement) {
				return;
			}
			string path = this.appendPath(prefix, folder.InstanceName);
			// Private states are left out; the rest go through addToList under the element's path.
			foreach (StateVariable2 e in folder.States) {
				if (!e.Definition.GetIsPrivate()) {
					this.addToList(strings, path, e.Definition);
				}
			}
		}
		/// <summary>
		/// Adds the public elements, child objects and facility nodes of a definition under prefix.
		/// Together with addObject it goes one nesting level deeper per call, extending the path by
		/// each object's instance name.
		/// </summary>
		private void addFiles(HashSet<string> exposedReferences, Storage.ObjectDefinition file, string prefix) {
			file.ForEachElement(element => {
				if (element.IsPublic()) {
					this.addVariables(exposedReferences, element, prefix);
				}
			});

			foreach (Storage.IExportContext2 childObject in file.ModelObjects) {
				if (childObject.IsPublic()) {
					this.addObject(exposedReferences, childObject, prefix);
				}
			}
			foreach (Nodes.FacilityNode node in file.FacilityNodes) {
				if (node.IsPublic()) {
					this.addObject(exposedReferences, (Storage.IExportContext2)node, prefix);
				}
			}
		}
		/// <summary>
		/// Skips the same three kinds as addVariables, then descends into the object's definition
		/// with its quoted instance name appended. For example, prefix "Cell" and object "Robot"
		/// give the path "Cell.Robot" for everything inside.
		/// </summary>
		private void addObject(HashSet<string> exposedReferences, Storage.IExportContext2 childObject, string prefix = "") {
			if (childObject is Textures.ElementBase || childObject is Nodes.VolumeElement || childObject is Nodes.TransporterElement) {
				return;
			}
			string path = this.appendPath(prefix, childObject.InstanceName);
			this.addFiles(exposedReferences, (Storage.ObjectDefinition)childObject.Definition, path);
		}
		/// <summary>
		/// Returns null for a null definition. Otherwise it returns the set ordered
		/// case-insensitively without regard to backticks, followed by the definition's state
		/// reference property names. Those names are sorted the same way but kept after the others,
		/// and the completion filter, if any, sits at index 0.
		/// </summary>
		public string[] GetValuesUnder(Storage.ObjectDefinition file) {
			if (file == null) {
				return null;
			}
			Properties.BacktickInsensitiveComparer ordinalComparer = new Properties.BacktickInsensitiveComparer();

			HashSet<string> exposedReferences = new HashSet<string>();

			// With a filter model, only its token template's states are returned, sorted, without
			// property names or completion filter. A missing template yields an empty array.
			if (_SearchFilterModel != null) {
				Definitions.TokenDefinition token = _SearchFilterModel.GetTokenTemplate();
				if (token != null) {
					this.addTokenStates(token, exposedReferences);
				}
				return exposedReferences.OrderBy(e => e, ordinalComparer).ToArray();
			}

			// The definition's own states get no prefix and no private check. Top-level elements,
			// objects and nodes are added without the IsPublic check that addFiles applies at
			// deeper levels.
			foreach (StateVariableDefinition exposedStateName in file.GetStates()) {
				this.addItem(exposedReferences, "", exposedStateName);
			}
			file.ForEachElement(e => this.addVariables(exposedReferences, e));
			foreach (Storage.IExportContext2 childObject in file.ModelObjects) {
				this.addObject(exposedReferences, childObject, "");
			}
			foreach (Storage.IExportContext2 node in file.FacilityNodes) {
				this.addObject(exposedReferences, node, "");
			}
			// Each schedule table's states are prefixed with the table's name.
			foreach (Tables.BoundTable table in file.GetScheduleHelper()) {
				table.GetModel().ForEachState(state => this.addItem(exposedReferences, table.Name, state));
			}

			List<Textures.NestedCollection> referencedModels = new List<Textures.NestedCollection>();
			// These extra sources are gathered only when _SortNames is false.
			if (!_SortNames) {
				foreach (Properties2.ReferenceResolver.ReferenceEntry entry in file.GetQueryHelper().AllReferences().Where(e => e.Definition() is Textures.NestedCollection)) {
					// Only nested collections with at least one instance contribute, adding their
					// non-private states under the reference name and joining referencedModels.
					if (entry.Definition().GetInstances().Count > 0) {
						foreach (StateVariableDefinition state in entry.Definition().GetStates()) {
							if (!state.GetIsPrivate()) {
								this.addItem(exposedReferences, entry.GetName(), state);
							}
						}
						referencedModels.Add(entry.Definition() as Textures.NestedCollection);
					}
				}

				App.Experiments.ProjectInfo project = file.Coordinator.Project;
				if (project != null) {
					// Non-private states of the project's other models are prefixed with that
					// model's definition name.
					for (int i = 0; i < project.GetModelCount(); i++) {
						App.Experiments.ModelSession session = project.GetModel(i);
						if (session.GetObjectDefinition().GetModelId() != file.GetModelId()) {
							if (referencedModels.Find(e => e.GetModelId() == file.GetModelId()) == null) {
								foreach (StateVariableDefinition state in session.GetObjectDefinition().GetStates()) {
									if (!state.GetIsPrivate()) {
										this.addItem(exposedReferences, session.GetObjectDefinition().Name, state);
									}
								}
							}
						}
					}
				}
				// The context's default token definition is added first, then each token the
				// definition declares; repeated names collapse in the set.
				this.addTokenStates(Definitions.TokenDefinition.GetDefinition(file.Context), exposedReferences);
				foreach (Definitions.TokenDefinition token in file.GetTokenDefinitions()) {
					this.addTokenStates(token, exposedReferences);
				}
			}

			// Sort and Add all the Exposed references to the return list
			List<string> output = exposedReferences.OrderBy(e=>e, ordinalComparer).ToList();

			// Only properties whose exact runtime type is StateReferenceProperty count, so
			// subclasses fail the type equality.
			List<string> stateReferenceNames = new List<string>(file.GetPropertyNames(p => p.GetType() == typeof(Definitions.StateReferenceProperty)));
			stateReferenceNames.Sort(ordinalComparer);
			output.AddRange(stateReferenceNames);
			// Add Completion preFix filter
			if (_CompletionFilter != null) {
				output.Insert(0, _CompletionFilter);
			}
			return output.ToArray();
		}
		/// <summary>
		/// Adds every state of the token, private ones included, prefixed by the token's name
		/// through addItem.
		/// </summary>
		private void addTokenStates(Definitions.TokenDefinition token, HashSet<string> exposedReferences) {
			foreach (StateVariableDefinition state in token.GetStates()) {
				this.addItem(exposedReferences, token.Name, state);
			}
		}

	}
}
