/*
 * Adapts an add-in element definition to the host's element definition type. It holds the lookup
 * result, its type id and a name-to-function map. One constructor takes a loaded result and
 * registers an ElementSchema on it. The other takes only an id and resolves it through the loader
 * kept in project slot Slot16. Functions the add-in declares through the schema are wrapped with
 * error handling and stored in the map, and DefaultDefinition caches one instance per type id in a
 * per-project dictionary in Slot17.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace Definitions
{
	internal class ElementDefinition : Hosting.ElementDefinition
	{
		private ModelHelpers.DefinitionResult _definition;
		private Guid _pathElementTypeId;
		/// <summary>
		/// Never edited in place: SetFunction publishes a new read-only map, so readers holding the
		/// old one keep a stable view.
		/// </summary>
		private ReadOnlyDictionary<string, App.Collections.FunctionInfo> _nameToFunctionHashmap =
			new ReadOnlyDictionary<string, App.Collections.FunctionInfo>(new Dictionary<string, App.Collections.FunctionInfo>());

		public ElementDefinition(ModelHelpers.DefinitionResult definition, Constraints.ServiceContainer project)
			: base(definition.definition.Name, project)
		{
			_definition = definition;
			_pathElementTypeId = _definition.definition.UniqueID;
			// Gives the add-in a schema bound to this object, through which it can add functions
			// to this map.
			_definition.definition.DefineSchema(new ElementSchema(this));
		}

		public ElementDefinition(Guid pathElementTypeId, Constraints.ServiceContainer project)
			: base("UserDefined", project)
		{
			_pathElementTypeId = pathElementTypeId;

			// look up the definition object
			RefreshMyDefinition();
		}

		/// <summary>
		/// Without a loader in Slot16 nothing changes; otherwise the loader's result is stored even
		/// when its definition is null, and the name is copied only when a definition came back.
		/// </summary>
		private void RefreshMyDefinition()
		{
			// for definitions in MY project,
			//     look up the definition object
			ModelHelpers.DefinitionLookup pluginManager = GetDefinitionLoader(Context);
			if (pluginManager != null)
			{
				_definition = pluginManager.GetDefinitionFor(_pathElementTypeId);

				// leave name alone, if it is not available
				if (_definition.definition != null)
				{
					Name = _definition.definition.Name;
				}
			}
		}

		public Guid GetDefinitionId()
		{
			return this._pathElementTypeId;
		}

		internal GalteZa.Extensions.IElementDefinition GetElementDefinition()
		{
			return this._definition.definition;
		}

		internal bool IsPublished()
		{
			return this._definition.IsPrimary;
		}

		/// <summary>
		/// Supplies an empty dictionary when the Slot17 cache has not been created yet.
		/// </summary>
		private static readonly Func<Constraints.ServiceContainer, Dictionary<Guid, ElementDefinition>> _getAllInvalidDefinitionsInProjectHandler = (project) =>
		{
			return new Dictionary<Guid, ElementDefinition>();
		};


		/// <summary>
		/// The lock keeps two callers from both missing and caching different instances for the
		/// same id.
		/// </summary>
		public override Hosting.ElementDefinition DefaultDefinition
		{
			get
			{
				Dictionary<Guid, ElementDefinition> invalidDefinitions = Context.GetOrCreateSlot<Dictionary<Guid, ElementDefinition>>(Constraints.ServiceContainer.ServiceSlot.Slot17, _getAllInvalidDefinitionsInProjectHandler);
				lock (invalidDefinitions)
				{
					ElementDefinition defaultDefinition = null;
					if (!invalidDefinitions.TryGetValue(_pathElementTypeId, out defaultDefinition))
					{
						// Without a definition this instance itself is cached; otherwise a fresh
						// instance is built from the same result, which registers another schema
						// on that definition.
						if (_definition.definition == null)
						{
							// not found, store the current instance
							defaultDefinition = this;
                        }
						else
						{
							// load the version found on my machine
							defaultDefinition = new ElementDefinition(_definition, Context);
                        }

                        invalidDefinitions[_pathElementTypeId] = defaultDefinition;

					}

					return defaultDefinition;
				}
			}
		}



		/// <summary>
		/// Empties the slot behind DefaultDefinition's cache.
		/// </summary>
		public static void GetDefinition(Constraints.ServiceContainer project)
		{
			project.SetSlot(Constraints.ServiceContainer.ServiceSlot.Slot17, null);
		}


		/// <summary>
		/// Must be set through SetDefinitionLoader before the id-based constructor can find
		/// anything.
		/// </summary>
		public static ModelHelpers.DefinitionLookup GetDefinitionLoader(Constraints.ServiceContainer project)
		{
			return project.GetSlot<ModelHelpers.DefinitionLookup>(Constraints.ServiceContainer.ServiceSlot.Slot16);
		}
		public static void SetDefinitionLoader(Constraints.ServiceContainer project, ModelHelpers.DefinitionLookup value)
		{
			project.SetSlot(Constraints.ServiceContainer.ServiceSlot.Slot16, value);
		}

		public override Bindings.ObjectInstance CreateInstance(string name)
		{
			return new ElementInstance3(this, name, Dorvetec.DorvetecEnums.ElementScope.Public);
		}

		public override Type ElementType
		{
			get { return typeof(ElementInstance3); }
		}

		public override Type RunSpaceType
		{
			get { return typeof(AddInElementHost); }
		}


		public override ReadOnlyDictionary<string, App.Collections.FunctionInfo> NameToFunctionHashmap
		{
			get { return _nameToFunctionHashmap; }
		}

		/// <summary>
		/// Copies the map, adds or overwrites the entry, then swaps in a new wrapper; a repeated
		/// name keeps only the last function.
		/// </summary>
		private void SetFunction(string name, App.Collections.FunctionInfo functionInfo)
		{
			Dictionary<string, App.Collections.FunctionInfo> myHash = new Dictionary<string, App.Collections.FunctionInfo>(_nameToFunctionHashmap);
			myHash[name] = functionInfo;
			_nameToFunctionHashmap = new ReadOnlyDictionary<string, App.Collections.FunctionInfo>(myHash);
		}

		private class ElementFunctionTable : GalteZa.IElementFunctions
		{
			private readonly ElementDefinition _definition;

			public ElementFunctionTable(ElementDefinition definition)
			{
				_definition = definition;
			}

			public void AddSimpleRealNumberFunction(string functionName, string returnTypeName, GalteZa.DorvetecSimpleRealNumberFunc refreshHandler)
			{
				AddFunction(functionName, returnTypeName, (r) => (Expressions2.ExpressionValue)refreshHandler(r));
			}

			public void AddSimpleStringFunction(string functionName, string returnTypeName, GalteZa.DorvetecSimpleStringFunc refreshHandler)
			{
				AddFunction(functionName, returnTypeName, (r) => (Expressions2.ExpressionValue)refreshHandler(r));
			}

			private void AddFunction(string functionName, string returnTypeName, System.Func<object, Expressions2.ExpressionValue> refreshHandler)
			{

				// The engine calls this with a run space; the add-in delegate receives that run
				// space's Element instead.
				Expressions2.ExpressionValue funcHandler(LogExpressions.ElementRunSpace rsRaw, Calendars.ExecutionContext specificRunSpaceContext)
				{
					AddInElementHost runSpace = rsRaw as AddInElementHost;

					try
					{
						return refreshHandler(runSpace.Element);
					}
					catch (Exception ex)
					{
						// With rethrow on, the original exception propagates; otherwise it is
						// reported with the function and element names and the call yields
						// ExpressionValue.Any.
						if (runSpace.IsRethrowEnabled)
						{
							throw;
						}

						Properties.ErrorReporter.ReportErrorInContext(runSpace, string.Format(
									"Exception in '{0}' function of '{1}', exception message: {2}",
									functionName,
									runSpace.HierarchicalName,
									ex.Message));


					}

					return Expressions2.ExpressionValue.Any;

				}

				// displayName takes the return type name and fullName the function name.
				App.Collections.FunctionInfo functionInfo = App.Collections.FunctionInfo.Empty;
				functionInfo.displayName
					= returnTypeName;
				functionInfo.fullName
					= functionName;
				functionInfo.parameterInfo
					= new App.Collections.ExpressionNoArgsCallback(funcHandler);

				_definition.SetFunction(functionName, functionInfo);

			}
		}

		private class ElementSchema : GalteZa.IElementSchema
		{
			private ElementDefinition _definition;

			public ElementSchema(ElementDefinition definition)
			{
				_definition = definition;
			}

			public GalteZa.IPropertyDefinitions PropertyDefinitions
			{
				get { return _definition.propertyGroup; }
			}

			public GalteZa.IStateDefinitions StateDefinitions
			{
				get { return _definition.GetStates(); }
			}

			public GalteZa.IEventDefinitions EventDefinitions
			{
				get { return _definition.GetEvents(); }
			}

			public GalteZa.IElementFunctions ElementFunctions
			{
				// A new table per access, but all of them write into the same owning definition.
				get { return new ElementFunctionTable(_definition); }
			}
		}
	}
}
