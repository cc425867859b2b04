/*
 * Resolves property-driven references at run time into run-space elements and objects, events,
 * nodes, table items, lists, state bindings, rate tables, cost centers, changeover matrices and
 * token definitions. Most public overloads are thin wrappers that fill in defaults: the context's
 * own ParentObjectRunSpace when no parent run space is given, and a session index of -1 when none
 * is passed. They then delegate to a few Core methods. A reference that cannot be resolved, or
 * resolves to the wrong kind, is reported through ErrorReporter.ReportPropertyError against the
 * property being resolved, and the caller gets null, default or ListReference2.Empty. Whether an
 * unresolved reference counts as an error is decided per property by ResolveFlag, or by
 * GetDefinitionMode equal to 1.
 */
using System;
using System.Linq;
using AllocationModel;
using Calendars;
using Constraints;
using Definitions;
using Descriptors;
using Experimentation;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using PeriodicStatistics;
using Properties2;
using PropertyGrid;
using Recording;
using Storage;
using Tables;
using Textures;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;
using ElementDefinition = Hosting.ElementDefinition;

namespace Properties
{
   #region ElementResolver

   /// <summary>
   /// Holds no state of its own, so each result depends only on the arguments and on what the
   /// handles, properties and run spaces return.
   /// </summary>
   internal static class ElementResolver
   {
      #region Nested types

      #region ObjectType

      /// <summary>
      /// Selects where ResolveElementCore looks: the context's parent object, its associated
      /// object, or the run space named by a specific property value. The numbers matter because
      /// ResolveElementFromPropertyValue and ResolveElementByProperty cast a stored enum property
      /// value straight to this type. A value outside 0 to 3 reaches the switch's default branch
      /// and yields null without any error.
      /// </summary>
      [System.Reflection.Obfuscation(Exclude = true)]
      public enum ObjectType {
         ParentObject = 0,
         AssociatedObject = 1,
         /// <summary>
         /// SpecificObject and SpecificObjectOrElement share one case in ResolveElementCore. They
         /// differ in which property the later error messages blame, and in which value each
         /// overload passes: the object overloads use SpecificObject, the element overloads use
         /// SpecificObjectOrElement.
         /// </summary>
         SpecificObject = 2,
         SpecificObjectOrElement = 3
      }

      #endregion

      #region StateValueDataType

      /// <summary>
      /// The expected kind of a state binding, checked by
      /// StateVariableDataTypeDoesNotMatchExpectedDataType; its ToString name appears in the
      /// mismatch message. Any has no case in that switch, so it never reports a mismatch.
      /// </summary>
      [System.Reflection.Obfuscation(Exclude = true)]
      public enum StateValueDataType {
         Any = 0,
         Number = 1,
         UnitlessNumber = 2,
         DateTime = 3,
         String = 4,
         ObjectOrElementReference = 5,
         StorageStockReservationReference = 6
      }

      #endregion

      #endregion

      #region Element run spaces

      /// <summary>
      /// Takes objectType as given rather than reading it from a property. A null enum property
      /// becomes an Empty handle, so error messages for parent or associated lookups fall back to
      /// "&lt;undefined&gt;" for the property name.
      /// </summary>
      public static TElementRunSpace ResolveElement<TElementRunSpace>(ExecutionContext runSpaceElement, ObjectType objectType, EnumGridProperty objectTypePropertyInstance = null, bool allowAgentStaticPopulationParent = false, bool allowNull = false)
            where TElementRunSpace : ElementRunSpace {
         return ElementResolver.ResolveElementCore<TElementRunSpace, PropertyInstance>(runSpaceElement, objectType, (objectTypePropertyInstance != null ? new ElementHandle<EnumGridProperty>(objectTypePropertyInstance) : ElementHandle<EnumGridProperty>.Empty), ElementHandle<PropertyInstance>.Empty, runSpaceElement.ParentObjectRunSpace, -1, allowAgentStaticPopulationParent, allowNull);
      }
      /// <summary>
      /// Reads the enum property's current value in this context and uses it as the ObjectType. The
      /// enum property must not be null, since GetEnumValue is called on it directly.
      /// </summary>
      public static TElementRunSpace ResolveElementFromPropertyValue<TElementRunSpace>(ExecutionContext runSpaceElement, EnumGridProperty objectTypePropertyInstance, PropertyInstance propertyInstance, bool allowAgentStaticPopulationParent = false, bool allowNull = false)
            where TElementRunSpace : ElementRunSpace {
         ObjectType objectType = (ObjectType)objectTypePropertyInstance.GetEnumValue(runSpaceElement, runSpaceElement.ParentObjectRunSpace);
         return ElementResolver.ResolveElementCore<TElementRunSpace, PropertyInstance>(runSpaceElement, objectType, new ElementHandle<EnumGridProperty>(objectTypePropertyInstance), new ElementHandle<PropertyInstance>(propertyInstance), runSpaceElement.ParentObjectRunSpace, -1, allowAgentStaticPopulationParent, allowNull);
      }
      /// <summary>
      /// Fixes the object type to SpecificObjectOrElement, so the element always comes from
      /// propertyInstance and no enum property is involved.
      /// </summary>
      public static TElementRunSpace ResolveSpecificElement<TElementRunSpace>(ExecutionContext runSpaceElement, PropertyInstance propertyInstance, bool allowAgentStaticPopulationParent = false, bool allowNull = false)
            where TElementRunSpace : ElementRunSpace {
         return ElementResolver.ResolveElementCore<TElementRunSpace, PropertyInstance>(runSpaceElement, ObjectType.SpecificObjectOrElement, ElementHandle<EnumGridProperty>.Empty, new ElementHandle<PropertyInstance>(propertyInstance), runSpaceElement.ParentObjectRunSpace, -1, allowAgentStaticPopulationParent, allowNull);
      }
      /// <summary>
      /// A null parentObjectRunSpaceElement falls back to the context's parent object. The chosen
      /// run space is the one the property is evaluated against.
      /// </summary>
      public static TElementRunSpace ResolveSpecificElementInRunSpace<TElementRunSpace>(ExecutionContext runSpaceElement, PropertyInstance propertyInstance, ObjectRunSpace parentObjectRunSpaceElement, bool allowAgentStaticPopulationParent = false, bool allowNull = false)
            where TElementRunSpace : ElementRunSpace {
         return ElementResolver.ResolveElementCore<TElementRunSpace, PropertyInstance>(runSpaceElement, ObjectType.SpecificObjectOrElement, ElementHandle<EnumGridProperty>.Empty, new ElementHandle<PropertyInstance>(propertyInstance), parentObjectRunSpaceElement ?? runSpaceElement.ParentObjectRunSpace, -1, allowAgentStaticPopulationParent, allowNull);
      }
      /// <summary>
      /// Like ResolveElementFromPropertyValue, but it works through handles and reads the enum with
      /// ResolveEnum for the given session index.
      /// </summary>
      public static TElementRunSpace ResolveElementByProperty<TElementRunSpace, TPropertyInstance>(ExecutionContext runSpaceElement, ElementHandle<EnumGridProperty> objectTypePropertyInstance, ElementHandle<TPropertyInstance> specificObjectOrElementPropertyInstance, int sessionIndex, bool allowAgentStaticPopulationParent = false, bool allowNull = false)
            where TElementRunSpace : ElementRunSpace
            where TPropertyInstance : PropertyInstance {
         ObjectType objectType = (ObjectType)objectTypePropertyInstance.ResolveEnum(runSpaceElement, runSpaceElement.ParentObjectRunSpace, sessionIndex);
         return ElementResolver.ResolveElementCore<TElementRunSpace, TPropertyInstance>(runSpaceElement, objectType, objectTypePropertyInstance, specificObjectOrElementPropertyInstance, runSpaceElement.ParentObjectRunSpace, sessionIndex, allowAgentStaticPopulationParent, allowNull);
      }
      /// <summary>
      /// The fullest overload: it passes every argument straight through, including a
      /// caller-supplied parent run space that is not replaced when null.
      /// </summary>
      public static TElementRunSpace ResolveElementWithSource<TElementRunSpace, TPropertyInstance>(ExecutionContext runSpaceElement, ObjectType objectType, ElementHandle<EnumGridProperty> objectTypePropertyInstance, ElementHandle<TPropertyInstance> specificObjectOrElementPropertyInstance, ObjectRunSpace parentObjectRunSpaceElement, int sessionIndex, bool allowAgentStaticPopulationParent = false, bool allowNull = false)
            where TElementRunSpace : ElementRunSpace
            where TPropertyInstance : PropertyInstance {
         return ElementResolver.ResolveElementCore<TElementRunSpace, TPropertyInstance>(runSpaceElement, objectType, objectTypePropertyInstance, specificObjectOrElementPropertyInstance, parentObjectRunSpaceElement, sessionIndex, allowAgentStaticPopulationParent, allowNull);
      }
      /// <summary>
      /// Same as ResolveElementWithSource, but the parent run space is always the context's
      /// ParentObjectRunSpace.
      /// </summary>
      public static TElementRunSpace ResolveElementWithSourceIndex<TElementRunSpace, TPropertyInstance>(ExecutionContext runSpaceElement, ObjectType objectType, ElementHandle<EnumGridProperty> objectTypePropertyInstance, ElementHandle<TPropertyInstance> specificObjectOrElementPropertyInstance, int sessionIndex, bool allowAgentStaticPopulationParent = false, bool allowNull = false)
            where TElementRunSpace : ElementRunSpace
            where TPropertyInstance : PropertyInstance {
         return ElementResolver.ResolveElementCore<TElementRunSpace, TPropertyInstance>(runSpaceElement, objectType, objectTypePropertyInstance, specificObjectOrElementPropertyInstance, runSpaceElement.ParentObjectRunSpace, sessionIndex, allowAgentStaticPopulationParent, allowNull);
      }
      /// <summary>
      /// Handle-based counterpart of ResolveSpecificElement, with an explicit session index.
      /// </summary>
      public static TElementRunSpace ResolveSpecificElementByProperty<TElementRunSpace, TPropertyInstance>(ExecutionContext runSpaceElement, ElementHandle<TPropertyInstance> specificObjectOrElementPropertyInstance, int sessionIndex, bool allowAgentStaticPopulationParent = false, bool allowNull = false)
            where TElementRunSpace : ElementRunSpace
            where TPropertyInstance : PropertyInstance {
         return ElementResolver.ResolveElementCore<TElementRunSpace, TPropertyInstance>(runSpaceElement, ObjectType.SpecificObjectOrElement, ElementHandle<EnumGridProperty>.Empty, specificObjectOrElementPropertyInstance, runSpaceElement.ParentObjectRunSpace, sessionIndex, allowAgentStaticPopulationParent, allowNull);
      }
      /// <summary>
      /// Handle-based counterpart of ResolveSpecificElementInRunSpace; a null parent run space
      /// falls back to the context's.
      /// </summary>
      public static TElementRunSpace ResolveSpecificElementInContext<TElementRunSpace, TPropertyInstance>(ExecutionContext runSpaceElement, ElementHandle<TPropertyInstance> specificObjectOrElementPropertyInstance, ObjectRunSpace parentObjectRunSpaceElement, int sessionIndex, bool allowAgentStaticPopulationParent = false, bool allowNull = false)
            where TElementRunSpace : ElementRunSpace
            where TPropertyInstance : PropertyInstance {
         return ElementResolver.ResolveElementCore<TElementRunSpace, TPropertyInstance>(runSpaceElement, ObjectType.SpecificObjectOrElement, ElementHandle<EnumGridProperty>.Empty, specificObjectOrElementPropertyInstance, parentObjectRunSpaceElement ?? runSpaceElement.ParentObjectRunSpace, sessionIndex, allowAgentStaticPopulationParent, allowNull);
      }
      /// <summary>
      /// Finds the run space for objectType, then casts it to TElementRunSpace. It substitutes or
      /// rejects a static population parent. Every failure path returns default(TElementRunSpace),
      /// which is null because of the class constraint. Errors are reported unless allowNull
      /// suppresses the null-reference case. Type and static-parent errors are reported regardless
      /// of allowNull.
      /// </summary>
      private static TElementRunSpace ResolveElementCore<TElementRunSpace, TPropertyInstance>(ExecutionContext runSpaceElement, ObjectType objectType, ElementHandle<EnumGridProperty> objectTypePropertyInstance, ElementHandle<TPropertyInstance> specificObjectOrElementPropertyInstance, ObjectRunSpace parentObjectRunSpaceElement, int sessionIndex, bool allowAgentStaticPopulationParent, bool allowNull)
            where TElementRunSpace : ElementRunSpace
            where TPropertyInstance : PropertyInstance {
         ElementRunSpace runSpace = null;
         switch ( objectType ) {
         // A missing parent object returns immediately. An error is reported first unless
         // allowNull is set.
         case ObjectType.ParentObject:
            runSpace = runSpaceElement.ParentObjectRunSpace;
            if ( runSpace == null ) {
               if ( !allowNull ) {
                  ErrorReporter.ReportPropertyError(runSpaceElement, objectTypePropertyInstance.GetTarget(), String.Format(ResourceStrings.ErrorRuntimeReferenceNullOrUndefinedReferenceException(), objectType.ToString(), (objectTypePropertyInstance.HasTarget() ? objectTypePropertyInstance.GetTarget().GetName() : "<undefined>")));
               }
               return default(TElementRunSpace);
            }
            break;
         // Unlike the parent case, a null associated object does not return here. It falls through
         // to the null check after the switch, which returns default whether or not an error was
         // reported.
         case ObjectType.AssociatedObject:
            runSpace = runSpaceElement.AssociatedObjectRunSpace;
            if ( runSpace == null && !allowNull ) {
               ErrorReporter.ReportPropertyError(runSpaceElement, objectTypePropertyInstance.GetTarget(), String.Format(ResourceStrings.ErrorRuntimeReferenceNullOrUndefinedReferenceException(), objectType.ToString(), (objectTypePropertyInstance.HasTarget() ? objectTypePropertyInstance.GetTarget().GetName() : "<undefined>")));
            }
            break;
         case ObjectType.SpecificObject:
         case ObjectType.SpecificObjectOrElement:
            // If the specific property handle has no target, runSpace stays null and the method
            // returns default after the switch without reporting anything.
            if ( specificObjectOrElementPropertyInstance.HasTarget() ) {
               runSpace = (ElementRunSpace)specificObjectOrElementPropertyInstance.Resolve(runSpaceElement, parentObjectRunSpaceElement, sessionIndex);
               if ( runSpace == null ) {
                  // A null resolution is only an error when the property's ResolveFlag is set for
                  // this context and session and allowNull is false. The message shows the
                  // property's expression text (ResolveText) next to its name.
                  if ( specificObjectOrElementPropertyInstance.ResolveFlag(runSpaceElement, parentObjectRunSpaceElement, sessionIndex) && !allowNull ) {
                     ErrorReporter.ReportPropertyError(runSpaceElement, specificObjectOrElementPropertyInstance.GetTarget(), String.Format(ResourceStrings.ErrorRuntimeReferenceNullOrUndefinedReferenceException(), specificObjectOrElementPropertyInstance.ResolveText(runSpaceElement, parentObjectRunSpaceElement, sessionIndex, true, false), specificObjectOrElementPropertyInstance.GetTarget().GetName()));
                  }
                  return default(TElementRunSpace);
               }
            }
            break;
         default:
            return default(TElementRunSpace);
         }
         if ( runSpace == null ) {
            return default(TElementRunSpace);
         }
         // An as-cast, so a run space of another type becomes null here rather than throwing.
         TElementRunSpace result = runSpace as TElementRunSpace;
         if ( result == null ) {
            // These services are used only to look up a definition name for the mismatch message.
            // They come from the enum property's target, or else from the parent run space's
            // definition when that is an ObjectDefinition. If both are missing, services is null.
            ServiceContainer services = objectTypePropertyInstance.GetTarget()?.Services
               ?? ((parentObjectRunSpaceElement != null ? parentObjectRunSpaceElement.ElementDefinition.definition : null) as ObjectDefinition)?.Context;
            ElementDefinition runSpaceDefinition = ElementResolver.FindRunSpaceDefinition(typeof(TElementRunSpace), services);
            // Blames the specific-object property for the specific cases and the enum property
            // otherwise. Either may be null, which turns into "<undefined>" in the message.
            PropertyInstance propertyWithTypeMismatch = objectType == ObjectType.SpecificObject || objectType == ObjectType.SpecificObjectOrElement ? specificObjectOrElementPropertyInstance.GetTarget() : objectTypePropertyInstance.GetTarget();
            ErrorReporter.ReportPropertyError(runSpaceElement, propertyWithTypeMismatch, String.Format(ResourceStrings.ErrorRuntimeReferenceElementReferenceTypeMismatchException(), runSpace.HierarchicalName, propertyWithTypeMismatch?.GetName() ?? "<undefined>", runSpaceDefinition?.Name ?? "<undefined>"));
            return default(TElementRunSpace);
         }
         // A static population parent stands for a whole collection of agents. Unless the caller
         // allows that, it is replaced by the collection's only agent when facility view is off
         // and the collection holds exactly one agent. For example, one agent resolves to that
         // agent, while three agents, or facility view on, report an invalid entity reference and
         // return null.
         if ( result.IsAgentPopulationStaticParent && !allowAgentStaticPopulationParent ) {
            EntityPool staticParentCollection = (result as PopulationAgent).GetDisplayPath();
            if ( !staticParentCollection.FacilityViewEnabled() && staticParentCollection.Agents.Count == 1 ) {
               result = staticParentCollection.Agents[0] as TElementRunSpace;
            }
            else {
               PropertyInstance propertyWithArrayErrorUsage = objectType == ObjectType.SpecificObject || objectType == ObjectType.SpecificObjectOrElement ? specificObjectOrElementPropertyInstance.GetTarget() : objectTypePropertyInstance.GetTarget();
               ErrorReporter.ReportPropertyError(runSpaceElement, propertyWithArrayErrorUsage, String.Format(ResourceStrings.ErrorRuntimeReferenceInvalidEntityTypeReferenceException(), result.HierarchicalName, propertyWithArrayErrorUsage?.GetName() ?? "<undefined>"));
               return default(TElementRunSpace);
            }
         }
         return result;
      }

      #endregion

      #region Object run spaces

      /// <summary>
      /// The object overloads mirror the element ones but have no allowNull parameter.
      /// ResolveObjectCore always passes allowNull false, so a missing parent, associated or
      /// flagged specific object is always reported.
      /// </summary>
      public static TObjectRunSpace ResolveObject<TObjectRunSpace>(ExecutionContext runSpaceElement, ObjectType objectType, EnumGridProperty objectTypePropertyInstance = null, bool allowAgentStaticPopulationParent = false)
            where TObjectRunSpace : ObjectRunSpace {
         return ElementResolver.ResolveObjectCore<TObjectRunSpace, PropertyInstance>(runSpaceElement, objectType, (objectTypePropertyInstance != null ? new ElementHandle<EnumGridProperty>(objectTypePropertyInstance) : ElementHandle<EnumGridProperty>.Empty), ElementHandle<PropertyInstance>.Empty, runSpaceElement.ParentObjectRunSpace, -1, allowAgentStaticPopulationParent);
      }
      /// <summary>
      /// The object type comes from the enum property's value in this context. The enum property
      /// must therefore be non-null.
      /// </summary>
      public static TObjectRunSpace ResolveObjectFromPropertyValue<TObjectRunSpace>(ExecutionContext runSpaceElement, EnumGridProperty objectTypePropertyInstance, PropertyInstance objectInstancePropertyInstance, bool allowAgentStaticPopulationParent = false)
            where TObjectRunSpace : ObjectRunSpace {
         ObjectType objectType = (ObjectType)objectTypePropertyInstance.GetEnumValue(runSpaceElement, runSpaceElement.ParentObjectRunSpace);
         return ElementResolver.ResolveObjectCore<TObjectRunSpace, PropertyInstance>(runSpaceElement, objectType, new ElementHandle<EnumGridProperty>(objectTypePropertyInstance), new ElementHandle<PropertyInstance>(objectInstancePropertyInstance), runSpaceElement.ParentObjectRunSpace, -1, allowAgentStaticPopulationParent);
      }
      /// <summary>
      /// Fixes the object type to SpecificObject and reads the object from
      /// objectInstancePropertyInstance.
      /// </summary>
      public static TObjectRunSpace ResolveSpecificObject<TObjectRunSpace>(ExecutionContext runSpaceElement, PropertyInstance objectInstancePropertyInstance, bool allowAgentStaticPopulationParent = false)
            where TObjectRunSpace : ObjectRunSpace {
         return ElementResolver.ResolveObjectCore<TObjectRunSpace, PropertyInstance>(runSpaceElement, ObjectType.SpecificObject, ElementHandle<EnumGridProperty>.Empty, new ElementHandle<PropertyInstance>(objectInstancePropertyInstance), runSpaceElement.ParentObjectRunSpace, -1, allowAgentStaticPopulationParent);
      }
      /// <summary>
      /// A null parentObjectRunSpaceElement falls back to the context's parent object.
      /// </summary>
      public static TObjectRunSpace ResolveSpecificObjectInRunSpace<TObjectRunSpace>(ExecutionContext runSpaceElement, PropertyInstance objectInstancePropertyInstance, ObjectRunSpace parentObjectRunSpaceElement, bool allowAgentStaticPopulationParent = false)
            where TObjectRunSpace : ObjectRunSpace {
         return ElementResolver.ResolveObjectCore<TObjectRunSpace, PropertyInstance>(runSpaceElement, ObjectType.SpecificObject, ElementHandle<EnumGridProperty>.Empty, new ElementHandle<PropertyInstance>(objectInstancePropertyInstance), parentObjectRunSpaceElement ?? runSpaceElement.ParentObjectRunSpace, -1, allowAgentStaticPopulationParent);
      }
      /// <summary>
      /// Handle-based SpecificObject lookup for a given session index, evaluated in the context's
      /// parent object.
      /// </summary>
      public static TObjectRunSpace ResolveObjectByProperty<TObjectRunSpace, TPropertyInstance>(ExecutionContext runSpaceElement, ElementHandle<TPropertyInstance> objectInstancePropertyInstance, int sessionIndex, bool allowAgentStaticPopulationParent = false)
            where TObjectRunSpace : ObjectRunSpace
            where TPropertyInstance : PropertyInstance {
         return ElementResolver.ResolveObjectCore<TObjectRunSpace, TPropertyInstance>(runSpaceElement, ObjectType.SpecificObject, ElementHandle<EnumGridProperty>.Empty, objectInstancePropertyInstance, runSpaceElement.ParentObjectRunSpace, sessionIndex, allowAgentStaticPopulationParent);
      }
      /// <summary>
      /// Same as ResolveObjectByProperty, but evaluated in the given parent run space, or in the
      /// context's when that is null.
      /// </summary>
      public static TObjectRunSpace ResolveObjectByPropertyInRunSpace<TObjectRunSpace, TPropertyInstance>(ExecutionContext runSpaceElement, ElementHandle<TPropertyInstance> objectInstancePropertyInstance, ObjectRunSpace parentObjectRunSpaceElement, int sessionIndex, bool allowAgentStaticPopulationParent = false)
            where TObjectRunSpace : ObjectRunSpace
            where TPropertyInstance : PropertyInstance {
         return ElementResolver.ResolveObjectCore<TObjectRunSpace, TPropertyInstance>(runSpaceElement, ObjectType.SpecificObject, ElementHandle<EnumGridProperty>.Empty, objectInstancePropertyInstance, parentObjectRunSpaceElement ?? runSpaceElement.ParentObjectRunSpace, sessionIndex, allowAgentStaticPopulationParent);
      }
      /// <summary>
      /// Runs the element resolution first and then applies two object-only checks. Each failing
      /// check reports an error and returns null, so a non-null result has a resource state and is
      /// not an agent whose display path has facility view enabled.
      /// </summary>
      private static TObjectRunSpace ResolveObjectCore<TObjectRunSpace, TPropertyInstance>(ExecutionContext runSpaceElement, ObjectType objectType, ElementHandle<EnumGridProperty> objectTypePropertyInstance, ElementHandle<TPropertyInstance> objectInstancePropertyInstance, ObjectRunSpace parentObjectRunSpaceElement, int sessionIndex, bool allowAgentStaticPopulationParent)
            where TObjectRunSpace : ObjectRunSpace
            where TPropertyInstance : PropertyInstance {
         TObjectRunSpace result = ElementResolver.ResolveElementCore<TObjectRunSpace, TPropertyInstance>(runSpaceElement, objectType, objectTypePropertyInstance, objectInstancePropertyInstance, parentObjectRunSpaceElement, sessionIndex, allowAgentStaticPopulationParent, false);
         if ( result != null ) {
            PopulationAgent runSpaceObjectAsAgent;
            // An object without a resource state is reported as an invalid resource reference.
            if ( result.ResourceState() == null ) {
               PropertyInstance propertyWithNotAssociatedWithObject = objectType == ObjectType.SpecificObject || objectType == ObjectType.SpecificObjectOrElement ? objectInstancePropertyInstance.GetTarget() : objectTypePropertyInstance.GetTarget();
               ErrorReporter.ReportPropertyError(runSpaceElement, propertyWithNotAssociatedWithObject, String.Format(ResourceStrings.ErrorRuntimeReferenceInvalidResourceReferenceException(), result.HierarchicalName, propertyWithNotAssociatedWithObject?.GetName() ?? "<undefined>"));
               return default(TObjectRunSpace);
            }
            runSpaceObjectAsAgent = result as PopulationAgent;
            // An agent whose collection has facility view enabled is reported as having no static
            // parent object.
            if ( runSpaceObjectAsAgent != null && runSpaceObjectAsAgent.GetDisplayPath().FacilityViewEnabled() ) {
               PropertyInstance propertyWithNoStaticParentObject = objectType == ObjectType.SpecificObject || objectType == ObjectType.SpecificObjectOrElement ? objectInstancePropertyInstance.GetTarget() : objectTypePropertyInstance.GetTarget();
               ErrorReporter.ReportPropertyError(runSpaceElement, propertyWithNoStaticParentObject, String.Format(ResourceStrings.ErrorRuntimeReferenceNoStaticParentException(), result.HierarchicalName, propertyWithNoStaticParentObject?.GetName() ?? "<undefined>"));
               return default(TObjectRunSpace);
            }
         }
         return result;
      }

      #endregion

      #region Utility methods

      #region FindRunSpaceDefinition

      /// <summary>
      /// Looks up the definition whose RunSpaceType equals interfaceType exactly, so a definition
      /// registered for a base or derived type does not match. When none matches, a fixed set of
      /// types has its own fallback lookup. Any other type yields null, and the caller's message
      /// then shows "&lt;undefined&gt;".
      /// </summary>
      private static ElementDefinition FindRunSpaceDefinition(System.Type interfaceType, ServiceContainer services) {
         ElementDefinition runSpaceData = (from rsd in ElementDefinition.GetAllDefinitions(services) where rsd.RunSpaceType == interfaceType select rsd).FirstOrDefault<ElementDefinition>();
         if ( runSpaceData == null ) {
            // This check stands apart from the else-if chain below. None of those branches tests
            // the same type, so a TokenRunSpace2 result is kept.
            if ( interfaceType == typeof(TokenRunSpace2) ) {
               runSpaceData = TokenDefinition.GetDefinition(services);
            }
            if ( interfaceType == typeof(ObjectRunSpace) ) {
               runSpaceData = ObjectDefinition.GetDefinition(services);
            }
            else if ( interfaceType == typeof(FixedObjectRunSpace) ) {
               runSpaceData = FixedObjectDefinition.GetOrCreate(services);
            }
            else if ( interfaceType == typeof(LinkElement2) ) {
               runSpaceData = LinkElement.GetOrCreate(services);
            }
            else if ( interfaceType == typeof(TransferNode) ) {
               runSpaceData = NodeObject.GetOrCreate(services);
            }
            else if ( interfaceType == typeof(PopulationAgent) ) {
               runSpaceData = NestedCollection.GetOrAddDefinition(services);
            }
            else if ( interfaceType == typeof(TravelingEntity) ) {
               runSpaceData = EntityDefinition.GetOrAddDefinition(services);
            }
            else if ( interfaceType == typeof(TransporterRunSpace) ) {
               runSpaceData = TransporterDefinition.GetOrAddDefinition(services);
            }
         }
         return runSpaceData;
      }
      #endregion

      #region ResolveEvent

      public static EventSource ResolveEvent(ExecutionContext runSpaceElement, LogExpressions.EventDefinition eventProperty) {
         return ElementResolver.ResolveEventByProperty(runSpaceElement, new ElementHandle<LogExpressions.EventDefinition>(eventProperty), -1);
      }
      /// <summary>
      /// Returns whatever ResolveEvent produced, null included. An error is reported only when the
      /// event is null and the property's ResolveFlag is set.
      /// </summary>
      public static EventSource ResolveEventByProperty(ExecutionContext runSpaceElement, ElementHandle<LogExpressions.EventDefinition> eventPropertyInstance, int sessionIndex) {
         EventSource result = eventPropertyInstance.ResolveEvent(runSpaceElement, runSpaceElement.ParentObjectRunSpace, sessionIndex);
         if ( result == null && eventPropertyInstance.ResolveFlag(runSpaceElement, runSpaceElement.ParentObjectRunSpace, sessionIndex) ) {
            ErrorReporter.ReportPropertyError(runSpaceElement, eventPropertyInstance.GetTarget(), String.Format(ResourceStrings.ErrorRuntimeReferenceNullOrUndefinedReferenceException(), eventPropertyInstance.ResolveText(runSpaceElement, runSpaceElement.ParentObjectRunSpace, sessionIndex, true, false), eventPropertyInstance.GetTarget().GetName()));
         }
         return result;
      }
      #endregion

      #region ResolveNode

      public static TransferNode ResolveNode(ExecutionContext runSpaceElement, ElementHandle<ItemSelectionValue> nodePropertyInstance, int sessionIndex) {
         return ElementResolver.ResolveNodeCore(runSpaceElement, nodePropertyInstance, runSpaceElement.ParentObjectRunSpace, sessionIndex);
      }
      /// <summary>
      /// A null parentObjectRunSpaceElement falls back to the context's parent object before
      /// ResolveNodeCore runs.
      /// </summary>
      public static TransferNode ResolveNodeInRunSpace(ExecutionContext runSpaceElement, ElementHandle<ItemSelectionValue> nodePropertyInstance, ObjectRunSpace parentObjectRunSpaceElement, int sessionIndex) {
         return ElementResolver.ResolveNodeCore(runSpaceElement, nodePropertyInstance, parentObjectRunSpaceElement ?? runSpaceElement.ParentObjectRunSpace, sessionIndex);
      }
      /// <summary>
      /// Same pattern as the event lookup: a null node is reported only when ResolveFlag is set,
      /// and the null is still returned.
      /// </summary>
      private static TransferNode ResolveNodeCore(ExecutionContext runSpaceElement, ElementHandle<ItemSelectionValue> nodePropertyInstance, ObjectRunSpace parentObjectRunSpaceElement, int sessionIndex) {
         TransferNode result = nodePropertyInstance.ResolveNode(runSpaceElement, parentObjectRunSpaceElement, sessionIndex);
         if ( result == null && nodePropertyInstance.ResolveFlag(runSpaceElement, parentObjectRunSpaceElement, sessionIndex) ) {
            ErrorReporter.ReportPropertyError(runSpaceElement, nodePropertyInstance.GetTarget(), String.Format(ResourceStrings.ErrorRuntimeReferenceNullOrUndefinedReferenceException(), nodePropertyInstance.ResolveText(runSpaceElement, parentObjectRunSpaceElement, sessionIndex, true, false), nodePropertyInstance.GetTarget().GetName()));
         }
         return result;
      }
      #endregion

      #region ResolveTarget
      /// <summary>
      /// Resolves a choice property to an item reference. A result that is not a table counts as
      /// undefined only when the property's definition mode is 1. The result is returned either
      /// way, so callers must check it themselves.
      /// </summary>
      public static ItemReference ResolveTarget(ExecutionContext runSpaceElement, Tables.ChoiceArgument choiceProperty, ObjectRunSpace parentObjectRunSpaceElement = null) {
         parentObjectRunSpaceElement = parentObjectRunSpaceElement ?? runSpaceElement.ParentObjectRunSpace;
         ItemReference result = choiceProperty.ResolveItem(runSpaceElement, parentObjectRunSpaceElement);
         if ( !result.IsTable() && choiceProperty.GetDefinitionMode(runSpaceElement, parentObjectRunSpaceElement) == 1d ) {
            ErrorReporter.ReportPropertyError(runSpaceElement, choiceProperty, String.Format(ResourceStrings.ErrorRuntimeReferenceNullOrUndefinedReferenceException(), choiceProperty.GetExpressionText(runSpaceElement, parentObjectRunSpaceElement), choiceProperty.GetName()));
         }
         return result;
      }
      #endregion

      #region ResolveAssignment
      public static ItemReference ResolveAssignment(ExecutionContext runSpaceElement, RepeatGroup repeatGroupProperty) {
         return ElementResolver.ResolveAssignmentInElement(runSpaceElement, repeatGroupProperty, null);
      }
      /// <summary>
      /// The parent run space comes from the given element's ParentRunSpace, or from the context
      /// when no element is given. ResolveTable may fill in tableRunSpace and replace
      /// elementRunSpace through ref, and it outputs the selection. The group is resolved
      /// separately. The returned reference prefers the table's run space over the group's. Nothing
      /// in this method reports an error.
      /// </summary>
      public static ItemReference ResolveAssignmentInElement(ExecutionContext runSpaceElement, RepeatGroup repeatGroupProperty, ElementRunSpace elementRunSpace) {
         ObjectRunSpace parentObjectRunSpace = elementRunSpace != null ? elementRunSpace.ParentRunSpace : runSpaceElement.ParentObjectRunSpace;
         ObjectRunSpace tableRunSpace = null;
         string selection;
         BoundTable table = repeatGroupProperty.ResolveTable(runSpaceElement, parentObjectRunSpace, ref tableRunSpace, ref elementRunSpace, out selection);
         ObjectRunSpace groupRunSpace = null;
         RepeatGroup group = repeatGroupProperty.ResolveGroup(parentObjectRunSpace, ref groupRunSpace);
         return new ItemReference(table, group, tableRunSpace ?? groupRunSpace, elementRunSpace, selection);
      }
      #endregion

      #region ResolveList
      /// <summary>
      /// Evaluates in the context's parent object with session index -1, and checks the result
      /// against expectedListType.
      /// </summary>
      public static ListReference2 ResolveList(ExecutionContext runSpaceElement, PropertyInstance listProperty, Dorvetec.ListType expectedListType) {
         return ResolveListCore<PropertyInstance>(runSpaceElement, new ElementHandle<PropertyInstance>(listProperty), -1, runSpaceElement.ParentObjectRunSpace, expectedListType);
      }
      public static ListReference2 ResolveListInRunSpace(ExecutionContext runSpaceElement, PropertyInstance listProperty, ObjectRunSpace parentObjectRunSpaceElement, Dorvetec.ListType expectedListType) {
         return ResolveListCore<PropertyInstance>(runSpaceElement, new ElementHandle<PropertyInstance>(listProperty), -1, parentObjectRunSpaceElement, expectedListType);
      }
      public static ListReference2 ResolveListByProperty(ExecutionContext runSpaceElement, ElementHandle<PropertyGrid.CollectionReference> listPropertyInstance, int sessionIndex, Dorvetec.ListType expectedListType) {
         return ResolveListCore<CollectionReference>(runSpaceElement, listPropertyInstance, sessionIndex, runSpaceElement.ParentObjectRunSpace, expectedListType);
      }

      /// <summary>
      /// Evaluates the list property, then checks two things: that the value really is a list
      /// reference with a known list type, and that this type is compatible with the expected one.
      /// Each failure returns ListReference2.Empty. Only the first failure's report depends on
      /// ResolveFlag; a type mismatch is always reported.
      /// </summary>
      private static ListReference2 ResolveListCore<TPropertyInstance>(ExecutionContext runSpaceElement, ElementHandle<TPropertyInstance> listPropertyInstance, int sessionIndex, ObjectRunSpace parentObjectRunSpaceElement, Dorvetec.ListType expectedListType) where TPropertyInstance : PropertyInstance {
         if ( listPropertyInstance.IsSameTarget(runSpaceElement, parentObjectRunSpaceElement, sessionIndex) ) {
            ErrorReporter.ReportPropertyError(runSpaceElement, listPropertyInstance.GetTarget(), String.Format(ResourceStrings.ErrorRuntimeReferenceUndefinedListException(), listPropertyInstance.GetReference().Name, listPropertyInstance.GetTarget().GetName()));
         }
         Expressions2.ExpressionValue result = listPropertyInstance.Resolve(runSpaceElement, parentObjectRunSpaceElement, sessionIndex);
         // GetList is called before ResultType is checked, so the nullable list type also serves
         // as an unresolved signal: no value means no usable list.
         Dorvetec.ListType? resultingListType = result.GetList().GetListType();
         if ( result.ResultType != Dorvetec.ExpressionResultType.ListReference || !resultingListType.HasValue ) {
            if ( listPropertyInstance.ResolveFlag(runSpaceElement, parentObjectRunSpaceElement, sessionIndex) ) {
               ErrorReporter.ReportPropertyError(runSpaceElement, listPropertyInstance.GetTarget(), String.Format(ResourceStrings.ErrorRuntimeReferenceNullOrUndefinedReferenceException(), listPropertyInstance.ResolveText(runSpaceElement, parentObjectRunSpaceElement, sessionIndex, true, false), listPropertyInstance.GetTarget().GetName()));
            }
            return ListReference2.Empty;
         }
         // Compatibility is decided by ListTypeExtensions.IsCompatibleWith, not by equality. The
         // message names the list instance, the property and the expected type.
         if ( !ListTypeExtensions.IsCompatibleWith(resultingListType.Value, expectedListType) ) {
            ErrorReporter.ReportPropertyError(runSpaceElement, listPropertyInstance.GetTarget(), String.Format(ResourceStrings.ErrorRuntimeReferenceListReferenceTypeMismatchException(), result.GetList().GetInstanceName(), listPropertyInstance.GetTarget().GetName(), expectedListType.ToString()));
            return ListReference2.Empty;
         }
         return result.GetList();
      }

      #endregion

      #region ResolveState
      /// <summary>
      /// The default form: any data type, no unit check, session -1, evaluated in the context's
      /// parent object.
      /// </summary>
      public static VariableBinding ResolveState(ExecutionContext runSpaceElement, ConnectionArgument stateProperty) {
         return ElementResolver.ResolveStateCore(runSpaceElement, new ElementHandle<ConnectionArgument>(stateProperty), -1, runSpaceElement.ParentObjectRunSpace, StateValueDataType.Any, null);
      }
      /// <summary>
      /// Like ResolveState, but evaluated in the given parent run space. A null here is passed
      /// through as-is rather than replaced.
      /// </summary>
      public static VariableBinding ResolveStateInRunSpace(ExecutionContext runSpaceElement, ConnectionArgument stateProperty, ObjectRunSpace parentObjectRunSpaceElement) {
         return ElementResolver.ResolveStateCore(runSpaceElement, new ElementHandle<ConnectionArgument>(stateProperty), -1, parentObjectRunSpaceElement, StateValueDataType.Any, null);
      }
      /// <summary>
      /// Adds a data-type check; no unit check.
      /// </summary>
      public static VariableBinding ResolveStateOfType(ExecutionContext runSpaceElement, ConnectionArgument stateProperty, ElementResolver.StateValueDataType expectedStateValueDataType) {
         return ElementResolver.ResolveStateCore(runSpaceElement, new ElementHandle<ConnectionArgument>(stateProperty), -1, runSpaceElement.ParentObjectRunSpace, expectedStateValueDataType, null);
      }
      /// <summary>
      /// Handle-based, any data type, for the given session index.
      /// </summary>
      public static VariableBinding ResolveStateByProperty(ExecutionContext runSpaceElement, ElementHandle<ConnectionArgument> statePropertyInstance, int sessionIndex) {
         return ElementResolver.ResolveStateCore(runSpaceElement, statePropertyInstance, sessionIndex, runSpaceElement.ParentObjectRunSpace, ElementResolver.StateValueDataType.Any, null);
      }
      /// <summary>
      /// Handle-based with a data-type check.
      /// </summary>
      public static VariableBinding ResolveStateByPropertyOfType(ExecutionContext runSpaceElement, ElementHandle<ConnectionArgument> statePropertyInstance, int sessionIndex, ElementResolver.StateValueDataType expectedStateValueDataType) {
         return ElementResolver.ResolveStateCore(runSpaceElement, statePropertyInstance, sessionIndex, runSpaceElement.ParentObjectRunSpace, expectedStateValueDataType, null);
      }
      /// <summary>
      /// The only overload that also checks the binding's unit against
      /// expectedResultingConvertedUnitType.
      /// </summary>
      public static VariableBinding ResolveStateWithUnit(ExecutionContext runSpaceElement, ElementHandle<ConnectionArgument> statePropertyInstance, int sessionIndex, ElementResolver.StateValueDataType expectedStateValueDataType, Dorvetec.DorvetecEnums.UnitType expectedResultingConvertedUnitType) {
         return ElementResolver.ResolveStateCore(runSpaceElement, statePropertyInstance, sessionIndex, runSpaceElement.ParentObjectRunSpace, expectedStateValueDataType, expectedResultingConvertedUnitType);
      }
      /// <summary>
      /// Returns the binding in every case, even after reporting errors, so callers must still
      /// inspect its status. A status of None is reported only when ResolveFlag is set. Unresolved
      /// is always reported, as an index-out-of-range error. The data-type and unit checks only
      /// fire for a binding whose status is the default ValueStatus value.
      /// </summary>
      private static VariableBinding ResolveStateCore(ExecutionContext runSpaceElement, ElementHandle<ConnectionArgument> statePropertyInstance, int sessionIndex, ObjectRunSpace parentObjectRunSpaceElement, ElementResolver.StateValueDataType expectedStateValueDataType, Dorvetec.DorvetecEnums.UnitType? expectedResultingConvertedUnitType) {
         VariableBinding result = statePropertyInstance.ResolveVariableBinding(runSpaceElement, parentObjectRunSpaceElement, sessionIndex);
         if ( result.GetStatus() == VariableBinding.ValueStatus.None ) {
            if ( statePropertyInstance.ResolveFlag(runSpaceElement, parentObjectRunSpaceElement, sessionIndex) ) {
               ErrorReporter.ReportPropertyError(runSpaceElement, statePropertyInstance.GetTarget(), String.Format(ResourceStrings.ErrorRuntimeReferenceNullOrUndefinedReferenceException(), statePropertyInstance.ResolveText(runSpaceElement, parentObjectRunSpaceElement, sessionIndex, true, false), statePropertyInstance.GetTarget().GetName()));
            }
         }
         else if ( result.GetStatus() == VariableBinding.ValueStatus.Unresolved ) {
            ErrorReporter.ReportPropertyError(runSpaceElement, statePropertyInstance.GetTarget(), String.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), statePropertyInstance.GetTarget().GetName()));
         }
         if ( StateVariableDataTypeDoesNotMatchExpectedDataType(result, expectedStateValueDataType) ) {
            ErrorReporter.ReportPropertyError(runSpaceElement, statePropertyInstance.GetTarget(), String.Format(ResourceStrings.ErrorRuntimeReferenceDataTypeMismatchException(), result.VariableName, statePropertyInstance.GetTarget().GetName(), expectedStateValueDataType.ToString()));
         }
         if ( StateVariableDataTypeUnitTypeDoesNotMatchExpectedDataTypeUnitType(result, expectedResultingConvertedUnitType) ) {
            ErrorReporter.ReportPropertyError(runSpaceElement, statePropertyInstance.GetTarget(), String.Format(ResourceStrings.ErrorRuntimeReferenceUnitTypeMismatchException(), result.VariableName, statePropertyInstance.GetTarget().GetName(), expectedResultingConvertedUnitType.ToString()));
         }
         return result;
      }
      /// <summary>
      /// Applies only when the binding's status is the default ValueStatus value; any other status
      /// returns false. Number and UnitlessNumber compare against the default ExpressionResultType,
      /// and UnitlessNumber also requires the default unit. DateTime looks only at the unit being
      /// Time. For example, expecting String on a binding whose ResultType is ElementReference
      /// returns true, and a mismatch is reported.
      /// </summary>
      private static bool StateVariableDataTypeDoesNotMatchExpectedDataType(VariableBinding sva, StateValueDataType expectedStateValueDataType) {
         if ( sva.GetStatus() == default(VariableBinding.ValueStatus) ) {
            switch ( expectedStateValueDataType ) {
            case StateValueDataType.Number:
               return sva.ResultType != default(Dorvetec.ExpressionResultType);
            case StateValueDataType.UnitlessNumber:
               return sva.ResultType != default(Dorvetec.ExpressionResultType) || sva.Unit != default(Dorvetec.DorvetecEnums.UnitType);
            case StateValueDataType.DateTime:
               return sva.Unit != Dorvetec.DorvetecEnums.UnitType.Time;
            case StateValueDataType.String:
               return sva.ResultType != Dorvetec.ExpressionResultType.String;
            case StateValueDataType.ObjectOrElementReference:
               return sva.ResultType != Dorvetec.ExpressionResultType.ElementReference;
            case StateValueDataType.StorageStockReservationReference:
               return sva.ResultType != Dorvetec.ExpressionResultType.StorageStockReservationReference;
            }
         }
         return false;
      }
      /// <summary>
      /// True only for a default-status binding when a unit was requested and differs from the
      /// binding's unit. For example, requesting no unit (null) always gives false.
      /// </summary>
      private static bool StateVariableDataTypeUnitTypeDoesNotMatchExpectedDataTypeUnitType(VariableBinding sva, Dorvetec.DorvetecEnums.UnitType? expectedResultingConvertedUnitType) {
         return sva.GetStatus() == default(VariableBinding.ValueStatus) && expectedResultingConvertedUnitType.HasValue && sva.Unit != expectedResultingConvertedUnitType.GetValueOrDefault();
      }
      #endregion

      #region ResolveTyped
      /// <summary>
      /// Evaluates the property with no element run space and keeps the value only if it is an
      /// EntityKind. A value of another type therefore becomes null, and in definition mode 1 it is
      /// reported as an undefined reference.
      /// </summary>
      public static EntityKind ResolveTyped(ExecutionContext runSpaceElement, ConnectionArgument stateProperty) {
         EntityKind result = stateProperty.ResolveValue(runSpaceElement, runSpaceElement.ParentObjectRunSpace, (ElementRunSpace)null) as EntityKind;
         if ( result == null && stateProperty.GetDefinitionMode(runSpaceElement, runSpaceElement.ParentObjectRunSpace) == 1d ) {
            ErrorReporter.ReportPropertyError(runSpaceElement, stateProperty, String.Format(ResourceStrings.ErrorRuntimeReferenceNullOrUndefinedReferenceException(), stateProperty.GetExpressionText(runSpaceElement, runSpaceElement.ParentObjectRunSpace), stateProperty.GetName()));
         }
         return result;
      }
      #endregion

      #region ResolveRateTable
      /// <summary>
      /// A null rate table is reported only when the property's definition mode is 1; the result is
      /// returned either way.
      /// </summary>
      public static RateTable ResolveRateTable(ExecutionContext runSpaceElement, RateTableProperty rateTableProperty) {
         RateTable result = rateTableProperty.ResolveRateTable(runSpaceElement, runSpaceElement.ParentObjectRunSpace);
         if ( result == null && rateTableProperty.GetDefinitionMode(runSpaceElement, runSpaceElement.ParentObjectRunSpace) == 1d ) {
            ErrorReporter.ReportPropertyError(runSpaceElement, rateTableProperty, String.Format(ResourceStrings.ErrorRuntimeReferenceNullOrUndefinedReferenceException(), rateTableProperty.GetExpressionText(runSpaceElement, runSpaceElement.ParentObjectRunSpace), rateTableProperty.GetName()));
         }
         return result;
      }
      #endregion

      #region ResolveCostCenter
      /// <summary>
      /// ResolveSpecificElement runs with allowNull false, so an unresolved flagged reference has
      /// already been reported when this returns null. A resolved element that is not an
      /// ICostCenter gets a type-mismatch report naming the cost center definition, and the as-cast
      /// makes the return value null.
      /// </summary>
      public static ICostCenter ResolveCostCenter(ExecutionContext runSpaceElement, ElementPropertyInstance elementProperty) {
         ElementRunSpace runSpaceObject = ElementResolver.ResolveSpecificElement<ElementRunSpace>(runSpaceElement, elementProperty, false, false);
         if ( runSpaceObject == null ) {
            return null;
         }
         var result = runSpaceObject as ICostCenter;
         if ( !(runSpaceObject is ICostCenter) ) {
            ErrorReporter.ReportPropertyError(runSpaceElement, elementProperty, String.Format(ResourceStrings.ErrorRuntimeReferenceElementReferenceTypeMismatchException(), runSpaceObject.HierarchicalName, elementProperty.GetName(), CostCenterDefinition.GetDefinition(elementProperty.Services).Name));
         }
         return result;
      }
      #endregion

      #region ResolveChangeoverMatrix
      public static ChangeoverMatrix ResolveChangeoverMatrix(ExecutionContext runSpaceElement, ChangeoverMatrixDefinition changeoverMatrixProperty) {
         return ElementResolver.ResolveChangeoverMatrixByProperty(runSpaceElement, new ElementHandle<ChangeoverMatrixDefinition>(changeoverMatrixProperty), -1);
      }
      /// <summary>
      /// A null matrix is reported only when ResolveFlag is set for this session; the null is still
      /// returned.
      /// </summary>
      public static ChangeoverMatrix ResolveChangeoverMatrixByProperty(ExecutionContext runSpaceElement, ElementHandle<ChangeoverMatrixDefinition> changeoverMatrixPropertyInstance, int sessionIndex) {
         ChangeoverMatrix result = changeoverMatrixPropertyInstance.ResolveChangeoverMatrix(runSpaceElement, runSpaceElement.ParentObjectRunSpace, sessionIndex);
         if ( result == null && changeoverMatrixPropertyInstance.ResolveFlag(runSpaceElement, runSpaceElement.ParentObjectRunSpace, sessionIndex) ) {
            ErrorReporter.ReportPropertyError(runSpaceElement, changeoverMatrixPropertyInstance.GetTarget(), String.Format(ResourceStrings.ErrorRuntimeReferenceNullOrUndefinedReferenceException(), changeoverMatrixPropertyInstance.ResolveText(runSpaceElement, runSpaceElement.ParentObjectRunSpace, sessionIndex, true, false), changeoverMatrixPropertyInstance.GetTarget().GetName()));
         }
         return result;
      }
      #endregion

      #region ResolveTokenDefinition
      /// <summary>
      /// The referenced definition does not depend on the context; the context is used only for the
      /// definition-mode check and for the expression text in the message.
      /// </summary>
      public static TokenDefinition ResolveTokenDefinition(ExecutionContext runSpaceElement, DataTable2.TokenDefinitionProperty tokenProperty) {
         TokenDefinition result = tokenProperty.GetReferencedDefinition() as TokenDefinition;
         if ( result == null && tokenProperty.GetDefinitionMode(runSpaceElement, runSpaceElement.ParentObjectRunSpace) == 1d ) {
            ErrorReporter.ReportPropertyError(runSpaceElement, tokenProperty, String.Format(ResourceStrings.ErrorRuntimeReferenceNullOrUndefinedReferenceException(), tokenProperty.GetExpressionText(runSpaceElement, runSpaceElement.ParentObjectRunSpace), tokenProperty.GetName()));
         }
         return result;
      }
      #endregion
      #endregion


   }

   #endregion
}
