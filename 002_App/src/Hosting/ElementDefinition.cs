/*
 * Provides the abstract base for element definitions. Each instance builds a default property
 * schema and owns its state and event collections, and static helpers cache definitions and
 * built-in function tables per ServiceContainer. Definitions are created by reflection through a
 * constructor that takes the container, cached per type in container slot 5, and gathered for all
 * derived types into a list in slot 0. FindDefinition searches that list before falling back to a
 * user-defined definition loader. Built-in functions are found from attributes on public static
 * methods, wrapped as callbacks returning ExpressionValue, and cached per type in slot 1. The
 * autocomplete members read the states and those function tables to resolve typed text and build
 * choice lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using App.Collections;
using Bindings;
using Calendars;
using Constraints;
using Expressions2;
using Licensing;
using Localization;
using ModelHelpers;
using Properties2;
using Recording;
using Storage;
using Support;
using Xml;
using LogExpressions;
using StateCollection = Bindings.StateCollection;
using EventDefinition = Recording.EventDefinition;

namespace Hosting
{
    /// <summary>
    /// The base class of all elements.
    /// </summary>
    internal abstract class ElementDefinition : Bindings.ObjectDefinition
    {
        /// <summary>
        /// Runtime type of the element this definition describes; being abstract, every concrete
        /// subclass must supply it.
        /// </summary>
        public abstract Type ElementType { get; }

        /// <summary>
        /// Type used for the element's run space; also abstract, so every concrete subclass must
        /// name one.
        /// </summary>
        public abstract Type RunSpaceType { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ElementDefinition(string name, ServiceContainer appContext) : base(name, appContext)
        {
            // The state and event collections are created before any schema is defined, so schema
            // code that reads them finds them in place; both receive this definition and are held
            // in readonly fields for its lifetime.
            this.states = new StateCollection(this);
            this.events = new EventCollection(this);
            // DefineSchemaInConstructor is a virtual call made from the base constructor, so an
            // override runs before the derived constructor body and cannot rely on fields that
            // body sets.
            if (this.DefineSchemaInConstructor)
            {
                this.DefineDefaultSchema();
            }
        }

        /// <summary>
        /// Defaults to true, so the default schema is built during construction; a subclass
        /// returning false skips that step here.
        /// </summary>
        protected virtual bool DefineSchemaInConstructor { get { return true; } }

        /// <summary>
        /// Overwrite this to define the schema for your element definition.  This will only be called if DefineSchemaInConstructor returns false.
        /// </summary>
        protected virtual void DefineSchema() { this.DefineDefaultSchema(); }

        /// <summary>
        /// Builds the default schema: twenty-one property groups and one boolean property, all
        /// added to the propertyGroup inherited from the base class. Each group is identified by
        /// the resource string assigned to Name, not by the local variable that holds it.
        /// </summary>
        private void DefineDefaultSchema()
        {
            // This group and most others start expanded; nine start collapsed: population,
            // reporting and logging, stopping conditions, handling and storage, financials with
            // its two subgroups, add-on triggers and advanced options. This first group has no
            // Description, unlike the rest.
            PropertyGroup generalPropertyCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_BasicLogic,
                InitiallyExpanded = true
            };
            // From here on each group reuses its name string as its description, except the two
            // financial subgroups, which take separate CategoryDescription strings.
            PropertyGroup guiPropertyCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_ProcessLogic,
                Description = ResourceStrings.CategoryName_ProcessLogic,
                InitiallyExpanded = true
            };
            PropertyGroup displayValuePropertyCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_CrossingLogic,
                Description = ResourceStrings.CategoryName_CrossingLogic,
                InitiallyExpanded = true
            };
            PropertyGroup materialHandlingPropertyCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_TransportLogic,
                Description = ResourceStrings.CategoryName_TransportLogic,
                InitiallyExpanded = true
            };
            PropertyGroup entityBehaviorPropertyCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_TravelLogic,
                Description = ResourceStrings.CategoryName_TravelLogic,
                InitiallyExpanded = true
            };
            PropertyGroup entityPicturesPropertyCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_RoutingLogic,
                Description = ResourceStrings.CategoryName_RoutingLogic,
                InitiallyExpanded = true
            };
            // The destination and network-path routing groups are separate top-level groups; no
            // parent is set for them, unlike the financial subgroups.
            PropertyGroup entityVisibilityMetricsPropertyCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_RoutingLogicDestination,
                Description = ResourceStrings.CategoryName_RoutingLogicDestination,
                InitiallyExpanded = true
            };
            PropertyGroup fonts = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_RoutingLogicNetworkPath,
                Description = ResourceStrings.CategoryName_RoutingLogicNetworkPath,
                InitiallyExpanded = true
            };
            // The population group starts collapsed.
            PropertyGroup advancedCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_Population,
                Description = ResourceStrings.CategoryName_Population,
                InitiallyExpanded = false
            };
            PropertyGroup labelShapeCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_StatisticElement,
                Description = ResourceStrings.CategoryName_StatisticElement,
                InitiallyExpanded = true
            };
            PropertyGroup logicCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_TimePeriodPattern,
                Description = ResourceStrings.CategoryName_TimePeriodPattern,
                InitiallyExpanded = true
            };
            PropertyGroup statesCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_ReportingAndLogging,
                Description = ResourceStrings.CategoryName_ReportingAndLogging,
                InitiallyExpanded = false
            };
            PropertyGroup eventsCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_StoppingConditions,
                Description = ResourceStrings.CategoryName_StoppingConditions,
                InitiallyExpanded = false
            };
            PropertyGroup mapDesignations = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_InputFlowControl,
                Description = ResourceStrings.CategoryName_InputFlowControl,
                InitiallyExpanded = true
            };
            PropertyGroup controls = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_HandlingAndStorageCharacteristics,
                Description = ResourceStrings.CategoryName_HandlingAndStorageCharacteristics,
                InitiallyExpanded = false
            };
            PropertyGroup fileLinkingCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_Financials,
                Description = ResourceStrings.CategoryName_Financials,
                InitiallyExpanded = false
            };
            // Transport-cost subgroup: its description comes from a dedicated description string
            // rather than repeating the name.
            PropertyGroup dlllLinkingCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_FinancialsTransportCosts,
                Description = ResourceStrings.CategoryDescription_FinancialsTransportCosts,
                InitiallyExpanded = false
            };
            // SetParentGroup makes the transport-cost group a child of the financials group; it is
            // still passed to AddGroup later like the top-level groups.
            dlllLinkingCategory.SetParentGroup(fileLinkingCategory);
            PropertyGroup excelLinkingCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_FinancialsResourceCosts,
                Description = ResourceStrings.CategoryDescription_FinancialsResourceCosts,
                InitiallyExpanded = false
            };
            // The resource-cost group becomes the second child of the financials group.
            excelLinkingCategory.SetParentGroup(fileLinkingCategory);
            PropertyGroup schemaPropertiesCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_ShortestPathsLogic,
                Description = ResourceStrings.CategoryName_ShortestPathsLogic,
                InitiallyExpanded = true
            };
            PropertyGroup expressionsCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_AddOnProcessTriggers,
                Description = ResourceStrings.CategoryName_AddOnProcessTriggers,
                InitiallyExpanded = false
            };
            PropertyGroup libraryCategory = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_AdvancedOptions,
                Description = ResourceStrings.CategoryName_AdvancedOptions,
                InitiallyExpanded = false
            };
            // Groups are added in declaration order, with the two financial children directly
            // following their parent.
            this.propertyGroup.AddGroup(generalPropertyCategory);
            this.propertyGroup.AddGroup(guiPropertyCategory);
            this.propertyGroup.AddGroup(displayValuePropertyCategory);
            this.propertyGroup.AddGroup(materialHandlingPropertyCategory);
            this.propertyGroup.AddGroup(entityBehaviorPropertyCategory);
            this.propertyGroup.AddGroup(entityPicturesPropertyCategory);
            this.propertyGroup.AddGroup(entityVisibilityMetricsPropertyCategory);
            this.propertyGroup.AddGroup(fonts);
            this.propertyGroup.AddGroup(advancedCategory);
            this.propertyGroup.AddGroup(labelShapeCategory);
            this.propertyGroup.AddGroup(logicCategory);
            this.propertyGroup.AddGroup(statesCategory);
            this.propertyGroup.AddGroup(eventsCategory);
            this.propertyGroup.AddGroup(mapDesignations);
            this.propertyGroup.AddGroup(controls);
            this.propertyGroup.AddGroup(fileLinkingCategory);
            this.propertyGroup.AddGroup(dlllLinkingCategory);
            this.propertyGroup.AddGroup(excelLinkingCategory);
            this.propertyGroup.AddGroup(schemaPropertiesCategory);
            this.propertyGroup.AddGroup(expressionsCategory);
            this.propertyGroup.AddGroup(libraryCategory);
            // The ReportStatistics property is added last, after all groups exist; its category is
            // the General name string, which none of the groups above uses.
            this.propertyGroup.Add((PropertyDefinition)this.CreateReportStatistics());
        }

        /// <summary>
        /// Returns a new BooleanPropertyDefinition named ReportStatistics on every call, so each
        /// caller gets its own instance.
        /// </summary>
        protected BooleanPropertyDefinition CreateReportStatistics()
        {
            string label = ResourceStrings.ElementReportStatisticsDisplayName;
            string detailedDescription = ResourceStrings.ElementReportStatisticsDescription;
            string category = ResourceStrings.CategoryName_General;
            // DefaultString is textual; here it holds the literal True, so the property starts
            // switched on.
            string defaultString = "True";
            return new BooleanPropertyDefinition("ReportStatistics")
            {
                DisplayName = label,
                Description = detailedDescription,
                CategoryName = category,
                DefaultString = defaultString
            };
        }

        /// <summary>
        /// Overwrite this to define how the grid object will appear in the nav bar.
        /// </summary>
        public override string GetGridObjectClassName()
        {
            // The resource format string receives the element Name after SplitCamelCase, so the
            // nav-bar text follows the definition's name.
            return string.Format(ResourceStrings.ElementDefinitionClassName, StringExtensions.SplitCamelCase(this.Name));
        }

        /// <summary>
        /// The list of state definitions on the object.
        /// </summary>
        public StateCollection GetStates() { return this.states; }
        /// <summary>
        /// Set once in the constructor; GetStates hands out this same collection, so callers work
        /// on the definition's states directly, not on a copy.
        /// </summary>
        private readonly StateCollection states;

        /// <summary>
        /// The list of event definitions on the object.
        /// </summary>
        public EventCollection GetEvents() { return this.events; }
        /// <summary>
        /// Follows the same pattern as states: created in the constructor and returned as-is by
        /// GetEvents.
        /// </summary>
        private readonly EventCollection events;

        /// <summary>
        /// Overrides the base flag to true for every element definition unless a subclass overrides
        /// it again.
        /// </summary>
        public override bool IsJustAFactory { get { return true; } }

        /// <summary>
        /// Called when a new state is added to this element definition.
        /// </summary>
        public virtual void NotifyStateAdded(StateCollection stateDefinitions, StateVariableDefinition state, int stateIndex) { }

        /// <summary>
        /// Called when a state has been removed from this element definition.
        /// </summary>
        public virtual void NotifyStateRemoved(StateCollection stateDefinitions, StateVariableDefinition state) { }

        /// <summary>
        /// Called when a state has been moved.
        /// </summary>
        public virtual void NotifyStateMoved(StateCollection stateDefinitions, StateVariableDefinition state, int oldIndex, int newIndex) { }

        /// <summary>
        /// Called when a state has been replaced with a new state definition.
        /// </summary>
        public virtual void NotifyStateReplaced(StateCollection stateDefinitions, int index, StateVariableDefinition oldState, StateVariableDefinition newState) { }

        /// <summary>
        /// Called when the name of the given state has been changed.
        /// </summary>
        public virtual void NotifyStateDefinitionRenamed(StateVariableDefinition state, string oldName) { }

        /// <summary>
        /// Called when the dimensions of the given state have been changed.
        /// </summary>
        public virtual void NotifyStateDefinitionChangedDimensions(StateVariableDefinition state) { }

        /// <summary>
        /// Called when a new event is added to this element definition.
        /// </summary>
        public virtual void NotifyEventAdded(EventCollection eventDefinitions, Recording.EventDefinition _event, int eventIndex) { }

        /// <summary>
        /// Called when an event has been removed from this element definition.
        /// </summary>
        public virtual void NotifyEventRemoved(EventCollection eventDefinitions, Recording.EventDefinition _event) { }

        /// <summary>
        /// Called when an event has been moved.
        /// </summary>
        public virtual void NotifyEventMoved(EventCollection eventDefinitions, Recording.EventDefinition _event, int oldIndex, int newIndex) { }

        /// <summary>
        /// Called when an event has been replaced with a new event definition.
        /// </summary>
        public virtual void NotifyEventReplaced(EventCollection eventDefinitions, int index, Recording.EventDefinition oldEvent, Recording.EventDefinition newEvent) { }

        /// <summary>
        /// Called when the name of the given event has been changed.
        /// </summary>
        public virtual void NotifyEventDefinitionRenamed(Recording.EventDefinition _event, string oldName) { }

        /// <summary>
        /// Returns the definition of this type of element that the GUI would use should it need to create an
        /// entity of the given type.
        /// </summary>
        public virtual ElementDefinition DefaultDefinition { get { return GetCachedDefinition(this.GetType(), this.Context); } }

        /// <summary>
        /// Gets an element definition for a given type
        /// </summary>
        public static T GetDefinition<T>(ServiceContainer appContext) where T : ElementDefinition
        {
            // Looks up the cached definition keyed by typeof(T) and casts it back; the first call
            // for a type builds it through CreateDefinition.
            return (T)GetCachedDefinition(typeof(T), appContext);
        }

        /// <summary>
        /// Returns the definition of the given type of element that the GUI would use should it need to create an
        /// entity of the given type.
        /// </summary>
        protected static ElementDefinition GetCachedDefinition(Type elementType, ServiceContainer appContext)
        {
            // The per-type cache is taken from slot 5 of the container passed in, so definitions
            // are cached per container.
            Dictionary<Type, ElementDefinition> dictionary = appContext.GetOrCreateSlot<Dictionary<Type, ElementDefinition>>(ServiceContainer.ServiceSlot.Slot5, definitionCacheFactory);

            // Lookup, creation and insertion all happen under one lock on the dictionary, so
            // concurrent requests for the same type share one instance; the definition's
            // constructor also runs inside this lock.
            lock (dictionary)
            {
                ElementDefinition definition;
                if (!dictionary.TryGetValue(elementType, out definition))
                {
                    // On a miss the definition is created and stored before returning; if the
                    // constructor throws, nothing is stored and the exception reaches the caller.
                    definition = CreateDefinition(elementType, appContext);
                    dictionary[elementType] = definition;
                }

                return definition;
            }
        }

        /// <summary>
        /// Creates an instance by reflection, binding public or non-public instance constructors
        /// and passing the container as the single argument; a type with no constructor accepting
        /// one ServiceContainer fails here with a reflection exception.
        /// </summary>
        private static ElementDefinition CreateDefinition(Type elementType, ServiceContainer appContext)
        {
            return (ElementDefinition)Activator.CreateInstance(elementType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
              new object[] { appContext }, null);
        }

        /// <summary>
        /// Factory for the slot-5 cache: it produces an empty dictionary that GetCachedDefinition
        /// fills lazily.
        /// </summary>
        private static readonly Func<ServiceContainer, Dictionary<Type, ElementDefinition>> definitionCacheFactory = delegate { return new Dictionary<Type, ElementDefinition>(); };

        /// <summary>
        /// Factory for the slot-0 list; it runs the full harvest, so building that slot scans every
        /// derived type AssemblyTracker reports.
        /// </summary>
        private static readonly Func<ServiceContainer, List<ElementDefinition>> definitionListFactory = delegate (ServiceContainer appContext)
        {
            return HarvestElementDefinitions(appContext);
        };

        /// <summary>
        /// Walks each type AssemblyTracker reports as derived from ElementDefinition, skips the
        /// excluded ones, and collects each remaining type's default definition; console tracing
        /// happens only while GetTraceDiscovery is true.
        /// </summary>
        private static List<ElementDefinition> HarvestElementDefinitions(ServiceContainer appContext)
        {
            List<ElementDefinition> elements = new List<ElementDefinition>();

            if (AssemblyTracker.GetTraceDiscovery())
            {
                Console.WriteLine("Attempted to harvest all elements....");
            }

            // The callback runs once per reported type; a type that fails any step is skipped
            // rather than stopping the harvest.
            AssemblyTracker.ForEachDerivedType<ElementDefinition>(delegate (Type et)
            {
                // Five specific definition types are skipped by identity, and every subclass of
                // Storage.ObjectDefinition is skipped too, so only the remaining derived types are
                // instantiated.
                if (
                    // Always ignore these element types
                    (et != typeof(Definitions.ElementDefinition)) &&
                    (et != typeof(Resources2.ElementDefinition2)) &&
                    (et != typeof(Definitions.TokenDefinition)) &&
                    (et != typeof(Definitions.TableStateDefinition)) &&
                    (et != typeof(Storage.ObjectDefinition)) &&
                    (!et.IsSubclassOf(typeof(Storage.ObjectDefinition))))
                {
                    try
                    {
                        if (AssemblyTracker.GetTraceDiscovery())
                        {
                            Console.WriteLine($"Found element type '{et.Name}'");
                        }

                        // A fresh instance is made only to reach DefaultDefinition; what goes into
                        // the list is that property's value, which in the base implementation is
                        // the cached instance for this type rather than e itself.
                        ElementDefinition e = CreateDefinition(et, appContext);
                        // A subclass can override DefaultDefinition to return null; such types are
                        // left out of the list.
                        if (e.DefaultDefinition != null)
                        {
                            if (AssemblyTracker.GetTraceDiscovery())
                            {
                                Console.WriteLine($"Created element def '{e.DefaultDefinition.Name}'");
                            }
                            // DefaultDefinition is read again here; with the base implementation
                            // both reads return the same cached object.
                            elements.Add(e.DefaultDefinition);
                        }
                        else
                        {
                            if (AssemblyTracker.GetTraceDiscovery())
                            {
                                Console.WriteLine("Element does not have default definition!");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from construction or from DefaultDefinition is swallowed,
                        // so one failing type drops out while the harvest goes on; details appear
                        // only with discovery tracing on.
                        if (AssemblyTracker.GetTraceDiscovery())
                        {
                            Console.WriteLine($"Problem loading {et.Name}. Message: {ex.Message}. Stack trace: {ex.StackTrace}");
                        }
                    }
                }
            });

            if (AssemblyTracker.GetTraceDiscovery())
            {
                Console.WriteLine("... Harvested all elements");
            }

            // The list is empty when no type survives, but it is never null.
            return elements;
        }

        /// <summary>
        /// Returns the list of element definitions for all known elements.
        /// </summary>
        public static List<ElementDefinition> GetAllDefinitions(ServiceContainer appContext)
        {
            // Uses slot 0 with the harvest factory, so all callers passing this container share
            // the list kept there, and building it costs a full harvest.
            return appContext.GetOrCreateSlot<List<ElementDefinition>>(ServiceContainer.ServiceSlot.Slot0, definitionListFactory);
        }

        /// <summary>
        /// Creates an element definition for specified element type.
        /// </summary>
        /// <param name="definitionName">For user-derived element types, this may be the definition's GUID. For all others, it is the element name.</param>
        public static ElementDefinition FindDefinition(string definitionName, ServiceContainer appContext)
        {
            // The harvested list is searched first, by case-insensitive name; the first match in
            // harvest order wins.
            ElementDefinition foundElement = null;

            foreach (ElementDefinition elementDef in GetAllDefinitions(appContext))
            {
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(elementDef.Name, definitionName))
                {
                    foundElement = elementDef;
                    break;
                }
            }

            if (foundElement != null)
            {
                // The caller gets the match's DefaultDefinition, not the list entry itself, so an
                // override of that property decides the result.
                return foundElement.DefaultDefinition;
            }

            // Reaching this point means no harvested definition has this name; the code below
            // tries user-defined definitions.
            if( AssemblyTracker.GetTraceDiscovery() )
            {
                Console.WriteLine($"Could not find element definition for '{definitionName}'");
            }

            try
            {
                // Try to find a user defined element with the same name.
                DefinitionLookup userDefinedElementLibrary = Definitions.ElementDefinition.GetDefinitionLoader(appContext);
                // Without a loader, no user definitions can be consulted and the method ends with
                // null.
                if (userDefinedElementLibrary != null)
                {
                    DefinitionResult token = default(DefinitionResult);
                    Guid tokenGuid = Guid.Empty;
                    // A name that parses as a GUID is looked up by GUID; any other string is
                    // looked up by name.
                    if( Guid.TryParse(definitionName, out tokenGuid) )
                    {
                        token = userDefinedElementLibrary.GetDefinitionFor(tokenGuid);
                    }
                    else
                    {
                        token = userDefinedElementLibrary.GetDefinitionFor(definitionName);
                    }

                    // A lookup that finds nothing leaves definition null, and the method falls through to
                    // return null.
                    if (token.definition != null )
                    {
                        // The found result is wrapped in a Definitions.ElementDefinition, and that
                        // wrapper's DefaultDefinition is returned.
                        return new Definitions.ElementDefinition(token, appContext).DefaultDefinition;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the loader or the wrapping are logged through Trace and become a
                // null result instead of propagating.
                Trace.TraceError($"Exception attempting to find user defined element. Message: {ex.Message}. Stack trace: {ex.StackTrace}");
            }

            // Null means neither the harvested list nor the user loader produced a definition.
            return null;
        }

        /// <summary>
        /// This is an internal-only method which a derived class can override to specify (internally)
        /// member values/properties which should be copied from this element instance into an
        /// Element, which is being created as part of a spreadsheet build or clone operation.
        /// </summary>
        protected override Type AdditionalPropertiesForSpreadsheetInstanceType { get { return typeof(ModelElement); } }

        /// <summary>
        /// Returns the state given the binding string for a state token.
        /// </summary>
        /// <returns>Returns null if the token could not be resolved.</returns>
        public virtual StateVariableDefinition StateForBinding(string binding)
        {
            // Base default: no binding string resolves to a state; subclasses that support state
            // tokens override it.
            return null;
        }

        /// <summary>
        /// Returns the event given the binding string for a configurable property's event token.
        /// </summary>
        /// <returns>Returns null if the token could not be resolved.</returns>
        public virtual Recording.EventDefinition HasAdditionalProperty(string binding)
        {
            // Base default returns null for every binding.
            return null;
        }

        /// <summary>
        /// Returns a configurable property 
        /// </summary>
        public virtual PropertyDefinition GetPropertyForLoad(string name, XmlReadContext loadContext)
        {
            // Base default returns null, so no extra property is supplied during load.
            return null;
        }

        /// <summary>
        /// Factory for the slot-1 cache, which maps element types to their read-only function maps.
        /// </summary>
        private static readonly Func<ServiceContainer, Dictionary<Type, ReadOnlyDictionary<string, FunctionInfo>>> functionCacheFactory = delegate
        {
            return new Dictionary<Type, ReadOnlyDictionary<string, FunctionInfo>>();
        };

        /// <summary>
        /// Uses the same cache pattern as GetCachedDefinition, but in slot 1: a type's map is built
        /// under a lock and reused from then on.
        /// </summary>
        private static ReadOnlyDictionary<string, FunctionInfo> GetFunctionMap(Type elementType, ServiceContainer appContext)
        {
            // Get all the functions
            Dictionary<Type, ReadOnlyDictionary<string, FunctionInfo>> containerDictionaries = 
                appContext.GetOrCreateSlot<Dictionary<Type, ReadOnlyDictionary<string, FunctionInfo>>>(
                    ServiceContainer.ServiceSlot.Slot1, functionCacheFactory);
            lock (containerDictionaries)
            {
                ReadOnlyDictionary<string, FunctionInfo> definition;
                if (!containerDictionaries.TryGetValue(elementType, out definition))
                {
                    // BuildFunctionMap throws on a bad function declaration; nothing is stored in
                    // that case, so the next call tries again and throws again.
                    definition = BuildFunctionMap(elementType, appContext);
                    containerDictionaries[elementType] = definition;
                }

                return definition;
            }
        }

        /// <summary>
        /// Scans the type's public static methods, inherited ones included through
        /// FlattenHierarchy, and turns each method carrying a function attribute into a
        /// FunctionInfo keyed by name without regard to case.
        /// </summary>
        private static ReadOnlyDictionary<string, FunctionInfo> BuildFunctionMap(Type elementType, ServiceContainer appContext)
        {
            // Keys compare with InvariantCultureIgnoreCase, so a function registered as Count is
            // also found as count or COUNT, and two methods whose names differ only in case
            // collide.
            Dictionary<string, FunctionInfo> d = new Dictionary<string, FunctionInfo>(
                StringComparer.InvariantCultureIgnoreCase);

            // Get all the functions
            foreach (MethodInfo info in elementType.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy))
            {
                // Only attributes declared directly on the method are read, not inherited ones.
                object[] atts = info.GetCustomAttributes(false);

                // Methods without attributes are skipped at once.
                if (atts.Length != 0)
                {
                    // One FunctionInfo gathers data from all of this method's attributes, so a
                    // function attribute and a namespace attribute on the same method fill a
                    // single entry.
                    FunctionInfo funcDef = FunctionInfo.Empty;
                    for (int i = 0; i < atts.Length; ++i)
                    {
                        object att = atts[i];
                        if (att is Dorvetec.Containers.ElementFunctionAttributeBase)
                        {
                            Dorvetec.Containers.ElementFunctionAttributeBase elementFunctionAtt = (Dorvetec.Containers.ElementFunctionAttributeBase)att;
                            // The attribute's Name takes precedence over the method name; a null
                            // Name falls back to info.Name.
                            funcDef.fullName = (elementFunctionAtt.Name != null) ? elementFunctionAtt.Name : info.Name;
                            funcDef.implementation = info;

                            // Arguments decides the delegate shape. With an argument list, the
                            // method must take a run space, a context and an argument array, and
                            // the callback goes into helpInfo. Without one, it takes a run space
                            // and a context, and the callback goes into parameterInfo.
                            if (elementFunctionAtt.Arguments != null)
                            {
                                funcDef.parameterNames = elementFunctionAtt.Arguments;

                                // ExpressionValue returns are bound directly and double returns
                                // are wrapped, so every stored callback returns ExpressionValue;
                                // any other return type throws ApplicationException naming the
                                // class and the function.
                                if (info.ReturnType == typeof(ExpressionValue))
                                {
                                    // CreateDelegate throws if the method's parameters do not fit
                                    // the callback type, which aborts building the whole map.
                                    funcDef.helpInfo = (ExpressionCallback)Delegate.CreateDelegate(typeof(ExpressionCallback), info);
                                }
                                else if (info.ReturnType == typeof(double))
                                {
                                    NumericCallback method = (NumericCallback)Delegate.CreateDelegate(
                                        typeof(NumericCallback), info);
                                    // The lambda captures the typed delegate; for example, a
                                    // method returning 2.5 gives the caller new
                                    // ExpressionValue(2.5).
                                    funcDef.helpInfo = (ElementRunSpace element, ExecutionContext token, ExpressionValue[] args) => new ExpressionValue(method(element, token, args));
                                }
                                else
                                {
                                    throw new System.ApplicationException(string.Format("Class '{0}': Built-in function '{1}' has an invalid expression return type.",
                                        info.DeclaringType.Name, funcDef.fullName));
                                }
                            }
                            else if (info.ReturnType == typeof(ExpressionValue))
                            {
                                funcDef.parameterInfo = (ExpressionNoArgsCallback)Delegate.CreateDelegate(typeof(ExpressionNoArgsCallback), info);
                            }
                            else if (info.ReturnType == typeof(double))
                            {
                                NumericNoArgsCallback method = (NumericNoArgsCallback)Delegate.CreateDelegate(
                                    typeof(NumericNoArgsCallback), info);
                                // No-argument functions returning double are wrapped the same way,
                                // converting the numeric result to ExpressionValue.
                                funcDef.parameterInfo = (ElementRunSpace element, ExecutionContext token) => new ExpressionValue(method(element, token));
                            }
                            else
                            {
                                throw new System.ApplicationException(string.Format("Class '{0}': Built-in function '{1}' has an invalid expression return type.",
                                    info.DeclaringType.Name, funcDef.fullName));
                            }

                            // Display text comes first from the resource manager, under a key that
                            // BuildDescriptionKey builds from the declaring type and the function
                            // name.
                            if (elementFunctionAtt.LocalizedDescriptionResourceManager != null)
                            {
                                funcDef.displayName =
                                  elementFunctionAtt.LocalizedDescriptionResourceManager.GetString(
                                    FunctionLookup.BuildDescriptionKey(info.DeclaringType, funcDef.fullName, appContext));
                            }

                            // With no resource manager, or when the lookup yields null or
                            // whitespace, the attribute's plain Description is used instead.
                            if (string.IsNullOrWhiteSpace(funcDef.displayName))
                            {
                                funcDef.displayName = elementFunctionAtt.Description;
                            }

                            // These flags are paired by assignment, not by name: usesDimensions
                            // takes IsDeprecated, isOptional takes IsResourceFunction, allowsNull
                            // takes IsPopulationFunction, isStatistic takes IsStatisticFunction
                            // and isAdvanced takes IsWorkstationFunction.
                            funcDef.usesDimensions = elementFunctionAtt.IsDeprecated;

                            funcDef.resultType = elementFunctionAtt.ExpressionResultTypeHint;

                            funcDef.isOptional = elementFunctionAtt.IsResourceFunction;
                            funcDef.allowsNull = elementFunctionAtt.IsPopulationFunction;
                            funcDef.isStatistic = elementFunctionAtt.IsStatisticFunction;
                            funcDef.isAdvanced = elementFunctionAtt.IsWorkstationFunction;

                            // The unit type and the dynamic-units flag are copied as given.
                            funcDef.unitType = elementFunctionAtt.UnitType;
                            funcDef.supportsUnits = elementFunctionAtt.HasDynamicUnits;

                            // A function returning an element reference is marked isHidden;
                            // autocomplete later offers an ExpressionResultAutoComplete for such
                            // functions.
                            if (elementFunctionAtt.ElementReferenceReturnType != null)
                            {
                                funcDef.isHidden = true;

                                // Here isDeprecated takes IsPopulationParentReference.
                                funcDef.isDeprecated = elementFunctionAtt.IsPopulationParentReference;

                                TypeInfoHolder elementRefDef = new TypeInfoHolder();
                                elementRefDef.SetSystemType(elementFunctionAtt.ElementReferenceReturnType);
                                // The data type is the harvested definition whose runtime type
                                // equals the declared return type, and Find yields null if there
                                // is none; this call can run the slot-0 harvest while the slot-1
                                // lock is held.
                                elementRefDef.SetDataType(GetAllDefinitions(appContext).Find(delegate (ElementDefinition e)
                                { return (e.GetType() == elementFunctionAtt.ElementReferenceReturnType); }));
                                funcDef.typeInfo = elementRefDef;
                            }
                        }
                        else if (att is Dorvetec.Containers.FunctionNamespaceAttributeBase)
                        {
                            Dorvetec.Containers.FunctionNamespaceAttributeBase namespaceAtt = (Dorvetec.Containers.FunctionNamespaceAttributeBase)att;
                            // A namespace attribute sets the choice info's name; its category text
                            // follows the same fallback as the display name, resource string first
                            // and Description second.
                            funcDef.choiceInfo.name = namespaceAtt.Name;

                            if (namespaceAtt.LocalizedDescriptionResourceManager != null)
                            {
                                funcDef.choiceInfo.category =
                                  namespaceAtt.LocalizedDescriptionResourceManager.GetString(
                                    FunctionLookup.BuildDescriptionKey(info.DeclaringType, funcDef.choiceInfo.name, appContext));
                            }

                            if (string.IsNullOrWhiteSpace(funcDef.choiceInfo.category))
                            {
                                funcDef.choiceInfo.category = namespaceAtt.Description;
                            }

                            // The namespace's rank is its AutoCompleteChoiceIconIndex, later used
                            // as the priority of the namespace choice.
                            funcDef.choiceInfo.rank = namespaceAtt.AutoCompleteChoiceIconIndex;
                        }
                    }

                    // An entry is stored only when fullName is non-empty after all of the method's
                    // attributes have been read.
                    if (!string.IsNullOrEmpty(funcDef.fullName))
                    {
                        // A second method with the same name, compared without case, throws
                        // InvalidOperationException; inherited static methods count too, so a
                        // derived type cannot reuse a base function's name.
                        if (d.ContainsKey(funcDef.fullName))
                        {
                            throw new System.InvalidOperationException(string.Format("Class '{0}': Found more than one built-in function named '{1}'.",
                                info.DeclaringType.Name, funcDef.fullName));
                        }

                        d[funcDef.fullName] = funcDef;
                    }
                }
            }

            // The finished map is wrapped read-only, so the instance shared through slot 1 cannot
            // be changed through it.
            return new ReadOnlyDictionary<string, FunctionInfo>(d);
        }

        /// <summary>
        /// Gets a read-only collection of built-in functions on this element, indexed by their case-insensitive name.
        /// </summary>
        public virtual ReadOnlyDictionary<string, FunctionInfo> NameToFunctionHashmap
        {
            // Fetches the per-type map once and keeps it on this instance; later reads return the
            // stored reference without locking.
            get
            {
                if (this.functionMap == null)
                {
                    Type objType = this.GetType();
                    // Uses the runtime type, so each subclass gets its own map, which includes the
                    // public static functions it inherits.
                    this.functionMap = GetFunctionMap(objType, this.Context);
                }

                return this.functionMap;
            }
        }
        /// <summary>
        /// Null until NameToFunctionHashmap is first read.
        /// </summary>
        private ReadOnlyDictionary<string, FunctionInfo> functionMap;


        /// <summary>
        /// Returns the ExpressionResultCollection providers for this element.
        /// </summary>
        public IReadOnlyList<ITableSource> GetExpressionProviders()
        {
            // Built on the first call from BuildExpressionResultCollectionProviders, whose result
            // is copied into a new list; the virtual method therefore runs once per instance, and
            // later changes to its source do not show through.
            if (this.expressionProviders == null)
            {
                this.expressionProviders = new System.Collections.ObjectModel.ReadOnlyCollection<ITableSource>(
                    new List<ITableSource>(
                        BuildExpressionResultCollectionProviders() ) );
            }
            return this.expressionProviders;
        }
        private IReadOnlyList<ITableSource> expressionProviders;


        /// <summary>
        /// Returns a list with the expression result collection providers for this element.
        /// </summary>
        protected virtual IEnumerable<ITableSource> BuildExpressionResultCollectionProviders()
        {
            // Base default: no providers, which gives an empty read-only list.
            return Array.Empty<ITableSource>();
        }

        /// <summary>
        /// Overwrite this to disable a custom event (ex, Initialized, Selected, BeforeRunExecution) from appearing as dynamically updatable.
        /// </summary>
        public virtual bool CanShowInEventNameLists(Recording.EventDefinition _event) { return true; }

        /// <summary>
        /// Returns true if this element has state variables or statistics
        /// </summary>
        public bool HasStatisticsOrResources()
        {
            // Returns true as soon as one state is a statistic variable or holds statistic
            // variables or functions.
            foreach (StateVariableDefinition stateDefinition in this.GetStates())
            {
                if (stateDefinition.IsStatisticVariable() || stateDefinition.HasStatisticVariablesOrFunctions)
                {
                    return true;
                }
            }

            // Otherwise the answer depends on whether FunctionLookup lists any function for this
            // element under these filter arguments; with no such states and no such functions the
            // result is false.
            return (FunctionLookup.ListFunctionNames(this, null, true, false, true, true, true, true).Count > 0);
        }

        #region AutoComplete Implementation
        /// <summary>
        /// The single-argument form treats the name as belonging to a user definition.
        /// </summary>
        public override string GetUniqueName(string name)
        {
            return this.GetUniqueName(name, true);
        }

        /// <summary>
        /// Base default returns the name unchanged; subclasses that need uniqueness override it.
        /// </summary>
        public virtual string GetUniqueName(string name, bool isUserDefinition)
        {
            return name;
        }

        /// <summary>
        /// Resolves typed text to a provider, checking in order: the keyword, a state name, a
        /// unique function name, a function name with its argument part removed, and finally the
        /// base class.
        /// </summary>
        public override IAutoCompleteProvider GetAutoCompleteObject(string text, AutoCompleteOptions flags, Storage.ObjectDefinition session)
        {
            // The keyword check runs before the state check, so a state named like the keyword is
            // never returned here.
            if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(text, IsKeywordCompletion.Keyword))
            {
                return new IsKeywordCompletion();
            }

            // Is it an element state?
            foreach (StateVariableDefinition stateDefinition in this.GetStates())
            {
                // The first state whose name matches under IsSameIgnoreCaseAlt is returned as its
                // own provider.
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(text, stateDefinition.Name))
                {
                    return stateDefinition;
                }
            }

            // Is it a function?
            foreach (string func in FunctionLookup.GetUniqueFunctionNames(this, null, true, true, true, true, true, true))
            {
                // A match here returns an ObjectPathAutoComplete carrying the function name and
                // the caller's flags.
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(text, func))
                {
                    return new ObjectPathAutoComplete(this, func, flags);
                }
            }

            // Support partial matching for function name + namespaces, as these are not complete here.
            string subText = text.Contains("(") ? text.Substring(0, text.IndexOf("(")) : text;

            // Is it a function with namespace?
            foreach (string function in FunctionLookup.GetFunctionNames(this, null, true, true, true, true, true, true))
            {
                // subText is the text up to its first '(', or the whole text when there is none,
                // so "Ns.F(1, 2)" is compared as "Ns.F".
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(subText, function))
                {
                    // The FunctionInfo is fetched with subText, the same string that just matched.
                    FunctionInfo definition = FunctionLookup.GetFunction(this, subText);

                    // Hidden functions get an ExpressionResultAutoComplete built from the
                    // definition; other functions get a shared completion provider chosen by
                    // result type.
                    if (definition.isHidden)
                    {
                        return new ExpressionResultAutoComplete(definition);
                    }
                    else if (definition.resultType == Dorvetec.ExpressionResultType.Location)
                    {
                        return LocationCompletionProvider.GetInstance();
                    }
                    else if (definition.resultType == Dorvetec.ExpressionResultType.ScheduleReference)
                    {
                        return DateTimeCompletion.Instance;
                    }
                    else if (definition.resultType == Dorvetec.ExpressionResultType.TaskReference)
                    {
                        return TokenCompletion.Instance;
                    }
                    else if (definition.resultType == Dorvetec.ExpressionResultType.StockReplenishmentOrderReference)
                    {
                        return StockReplenishmentOrderAutoComplete.Instance();
                    }
                    else if (definition.resultType == Dorvetec.ExpressionResultType.StockRequirementReference)
                    {
                        return StockRequirementAutoComplete.Instance();
                    }
                    else if (definition.resultType == Dorvetec.ExpressionResultType.StorageStockReservationReference)
                    {
                        return StorageStockReservationAutoComplete.Instance();
                    }
                    // A matching function whose result type has no provider yields null here,
                    // without falling through to the base class.
                    return null;
                }
            }

            // Reached only when nothing above matched.
            return base.GetAutoCompleteObject(text, flags, session);
        }

        /// <summary>
        /// Adds state choices, plus the keyword and Name choices when IncludeTables is clear, then
        /// this element's function choices, then whatever the base class adds.
        /// </summary>
        public override void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, Storage.ObjectDefinition session)
        {
            // The two branches split on IncludeTables: with it set, only statistic-related states
            // are listed; without it, every permitted state is listed and two fixed choices are
            // added.
            if ((flags & AutoCompleteOptions.IncludeTables) != 0)
            {
                // In both branches IncludeObjects suppresses all state choices.
                if ((flags & AutoCompleteOptions.IncludeObjects) == 0)
                {
                    foreach (StateVariableDefinition stateDefinition in this.GetStates())
                    {
                        // A private state passes only when IncludeStates is set.
                        if (!stateDefinition.GetIsPrivate() || ((flags & AutoCompleteOptions.IncludeStates) != 0))
                        {
                            // A statistic variable passes only when IncludeLists is set; other
                            // states always pass this test.
                            if (((flags & AutoCompleteOptions.IncludeLists) != 0) || (!stateDefinition.IsStatisticVariable()))
                            {
                                // In the table branch a state must also be a statistic variable or
                                // hold statistic variables or functions.
                                if (stateDefinition.IsStatisticVariable() || stateDefinition.HasStatisticVariablesOrFunctions)
                                {
                                    // The virtual CanShowStateAutoCompleteChoice lets a subclass
                                    // veto a state in both branches.
                                    if (this.CanShowStateAutoCompleteChoice(stateDefinition))
                                    {
                                        AutoCompleteChoice choice = new AutoCompleteChoice(stateDefinition.Name, stateDefinition.GetAutoCompleteChoiceType(), (int)stateDefinition.GetAutoCompleteGroup(), stateDefinition.Description, null);
                                        // Preferred flags statistic variables and marked flags
                                        // states holding statistics; one state can carry both.
                                        choice.SetPreferred(stateDefinition.IsStatisticVariable());
                                        choice.SetMarked(stateDefinition.HasStatisticVariablesOrFunctions);
                                        choices.Add(choice);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if ((flags & AutoCompleteOptions.IncludeObjects) == 0)
                {
                    foreach (StateVariableDefinition stateDefinition in this.GetStates())
                    {
                        if (!stateDefinition.GetIsPrivate() || ((flags & AutoCompleteOptions.IncludeStates) != 0))
                        {
                            if (((flags & AutoCompleteOptions.IncludeLists) != 0) || (!stateDefinition.IsStatisticVariable()))
                            {
                                if (this.CanShowStateAutoCompleteChoice(stateDefinition))
                                {
                                    AutoCompleteChoice choice = new AutoCompleteChoice(stateDefinition.Name, stateDefinition.GetAutoCompleteChoiceType(), (int)stateDefinition.GetAutoCompleteGroup(), stateDefinition.Description, null);
                                    // In this branch every listed state is both preferred and
                                    // marked.
                                    choice.SetPreferred(true);
                                    choice.SetMarked(true);
                                    choices.Add(choice);
                                }
                            }
                        }
                    }
                }

                // Add functions too
                AutoCompleteChoice keywordChoice = new AutoCompleteChoice(IsKeywordCompletion.Keyword, Dorvetec.AutoCompleteChoiceType.Keyword, 33, IsKeywordCompletion.Description, null);
                // The keyword choice has priority 33 and is marked; the Name choice below has
                // priority 2 and is preferred. Both are added whenever IncludeTables is clear,
                // whatever IncludeObjects is.
                keywordChoice.SetMarked(true);
                choices.Add(keywordChoice);
                AutoCompleteChoice nameChoice = new AutoCompleteChoice("Name", Dorvetec.AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForName(), null);
                nameChoice.SetPreferred(true);
                choices.Add(nameChoice);
            }

            // Called with a null namespace, so top-level namespaces and functions are listed.
            this.AddAutoCompleteChoices(choices, null, flags);

            base.GetAutoCompleteChoices(choices, flags, session);
        }

        /// <summary>
        /// Lists the namespaces and then the functions under functionNamespace, null or empty
        /// meaning the top level, merging any name that is both a namespace and a function into one
        /// choice.
        /// </summary>
        internal void AddAutoCompleteChoices(List<AutoCompleteChoice> choices, string functionNamespace, AutoCompleteOptions flags)
        {
            // The first three booleans come from flags: true when IncludeObjects is clear, true
            // when IncludeTables is clear, true when IncludeLists is set; the same arguments are
            // reused below so both lists are filtered alike.
            ICollection<string> functionNames = FunctionLookup.GetUniqueFunctionNames(this, functionNamespace, ((flags & AutoCompleteOptions.IncludeObjects) == 0), ((flags & AutoCompleteOptions.IncludeTables) == 0), ((flags & AutoCompleteOptions.IncludeLists) != 0), this.CanShowResourceRelatedAutoCompleteChoices, true, this.CanShowWorkstationRelatedAutoCompleteChoices);
            foreach (string functionNamespaceName in functionNames)
            {
                // Under a non-empty functionNamespace the lookup uses a dotted path, so namespace
                // A and entry B are looked up as "A.B".
                ChoiceInfo functionNamespaceDefinition = (string.IsNullOrEmpty(functionNamespace)) ?
                                        FunctionLookup.FindFunctionMatch(this, functionNamespaceName) :
                                        FunctionLookup.FindFunctionMatch(this, functionNamespace + "." + functionNamespaceName);
                // The namespace's rank becomes the choice priority and its category becomes the
                // help text.
                AutoCompleteChoice namespaceChoice = new AutoCompleteChoice(functionNamespaceName, Dorvetec.AutoCompleteChoiceType.Namespace, functionNamespaceDefinition.rank,
                                                   functionNamespaceDefinition.category, null);
                namespaceChoice.SetMarked(true);
                choices.Add(namespaceChoice);
            }

            // Functions are listed with the same filter arguments as the namespaces above.
            foreach (string functionName in FunctionLookup.GetFunctionNames(this, functionNamespace, ((flags & AutoCompleteOptions.IncludeObjects) == 0), ((flags & AutoCompleteOptions.IncludeTables) == 0), ((flags & AutoCompleteOptions.IncludeLists) != 0), this.CanShowResourceRelatedAutoCompleteChoices, true, this.CanShowWorkstationRelatedAutoCompleteChoices))
            {
                FunctionInfo function = (string.IsNullOrEmpty(functionNamespace)) ?
                                        FunctionLookup.GetFunction(this, functionName) :
                                        FunctionLookup.GetFunction(this, functionNamespace + "." + functionName);
                // When a function shares its name with a namespace, the namespace choice added
                // above is reused instead of adding a second choice.
                if (functionNames.Contains(functionName))
                {
                    // Find returns the first choice whose label matches under IsSameIgnoreCaseAlt,
                    // which can be any earlier entry in the list, not only one added by this call.
                    AutoCompleteChoice namespaceAutoCompleteChoice = choices.Find(e => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(e.GetLabel(), functionName));
                    // Only a choice still at priority -1 is converted; once converted it carries
                    // the function's result code, so a later function with the same name leaves it
                    // alone.
                    if (namespaceAutoCompleteChoice.GetPriority() == -1)
                    {
                        namespaceAutoCompleteChoice.SetChoiceType(function.GetChoiceType());
                        namespaceAutoCompleteChoice.SetPriority(function.GetResultCode());
                        namespaceAutoCompleteChoice.SetPreferred(true);
                        // The help text becomes the function's description, replacing the
                        // namespace category.
                        namespaceAutoCompleteChoice.SetHelpText(function.displayName);   // replace function's namespace description if this function name is the same.
                    }
                }
                else
                {
                    // Any other function gets a new choice labelled with its display signature,
                    // with the result code as priority.
                    AutoCompleteChoice functionChoice = new AutoCompleteChoice(function.GetDisplaySignature(), function.GetChoiceType(), function.GetResultCode(), function.displayName, null);
                    functionChoice.SetPreferred(true);
                    // The choice is marked when the function is hidden or its result type is one
                    // of the listed reference kinds.
                    functionChoice.SetMarked(function.isHidden ||
                        function.resultType == Dorvetec.ExpressionResultType.Location ||
                        function.resultType == Dorvetec.ExpressionResultType.ScheduleReference ||
                        function.resultType == Dorvetec.ExpressionResultType.TaskReference ||
                        function.resultType == Dorvetec.ExpressionResultType.StockReplenishmentOrderReference ||
                        function.resultType == Dorvetec.ExpressionResultType.StockRequirementReference ||
                        function.resultType == Dorvetec.ExpressionResultType.StorageStockReservationReference ||
                        function.resultType == Dorvetec.ExpressionResultType.InventoryStockReservationReference);
                    choices.Add(functionChoice);
                }
            }

            // In table mode the namespace choices are re-prioritised after everything else has
            // been added.
            if ((flags & AutoCompleteOptions.IncludeTables) != 0)
            {
                foreach (string function in functionNames)
                {
                    AutoCompleteChoice namespaceAutoCompleteChoice = choices.Find(e => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(e.GetLabel(), function));
                    // A priority of 37 is kept; any other value becomes 45.
                    if (namespaceAutoCompleteChoice.GetPriority() != 37)
                    {
                        namespaceAutoCompleteChoice.SetPriority(45);
                    }
                    // Empty help text is filled from the function of the same name, using the same
                    // dotted-path rule as above.
                    if (string.IsNullOrEmpty(namespaceAutoCompleteChoice.GetHelpText()))
                    {
                        FunctionInfo functionDefinition = (string.IsNullOrEmpty(functionNamespace)) ? FunctionLookup.GetFunction(this, function) : FunctionLookup.GetFunction(this, functionNamespace + "." + function);
                        namespaceAutoCompleteChoice.SetHelpText(functionDefinition.displayName);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrite to return true if the element supports resource auto complete choices.
        /// </summary>
        public virtual bool CanShowResourceRelatedAutoCompleteChoices { get { return false; } }

        /// <summary>
        /// Overwrite to return true if the element supports workstation auto complete choices.
        /// </summary>
        public virtual bool CanShowWorkstationRelatedAutoCompleteChoices { get { return false; } }

        /// <summary>
        /// Override to add an auto complete choice for a specified state. Return false if it should not be added to choices list.
        /// </summary>
        public virtual bool CanShowStateAutoCompleteChoice(StateVariableDefinition state)
        {
            // Base default: every state may be shown.
            return true;
        }

        /// <summary>
        /// Overwrite to return the auto complete choices type for this definition class.
        /// </summary>
        public virtual Dorvetec.AutoCompleteChoiceType AutoCompleteChoiceType { get { return Dorvetec.AutoCompleteChoiceType.ElementReference; } }

        /// <summary>
        /// Overwrite to return the auto complete choices icon index for this definition class.
        /// </summary>
        public virtual ValueKind AutoCompleteChoiceIconIndex { get { return ValueKind.Value5; } }
        #endregion
    }
}
