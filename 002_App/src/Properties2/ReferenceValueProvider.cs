/*
 * Builds the ordered list of names a user can pick for an object reference property.
 * GetValuesUnder gathers matching model objects and facility nodes, matching states, names reached
 * through nested collections, token states when the property sits on a step, and qualifying
 * properties, and puts the null choice in front. The filter helpers check candidates against the
 * property's object type and resource filter. The name builders add the row's object definition
 * name when the property has one.
 */
using System;
using System.Collections.Generic;

using Dorvetec.DorvetecEnums;
using Dorvetec;
using System.Linq;

using System.Collections;

namespace Properties2
{
    internal class ReferenceValueProvider : AllocationModel.IValueLookup
    {
        readonly ModelElements.ObjectReferenceProperty property;
        readonly Bindings.TableRow row;
        public ReferenceValueProvider( ModelElements.ObjectReferenceProperty instance, Bindings.TableRow defn )
        {
            property = instance;
            row = defn;
        }
        public string[] GetValuesUnder( Storage.ObjectDefinition future )
        {
            if ( future == null )
            {
                return null;
            }
            List<string> result = new List<string>( 4 );

            // Only these two groups are sorted together; each later group is added after the sort,
            // in its own order.
            Add( future.Coordinator.GetObjectDefinition().ModelObjects, result, property );
            Add( future.Coordinator.GetObjectDefinition().FacilityNodes, result, property );
            result.Sort();

            // Matching states are added in name order, each qualified by the row's object
            // definition name when there is one, as in state.definition.
            result.AddRange( future.GetStates().OfType<LogExpressions.ElementTypeGridItem>().Where( HasValidElementType ).OrderBy( f => f.Name ).Select( FormatElementName ) );

            // Each nested-collection reference adds names of the form reference.state, or
            // reference.state.definition.
            result.AddRange( future.GetQueryHelper().AllReferences().Where( f => f.Definition() is Textures.NestedCollection ).SelectMany( GetDefinitionElementNames ) );

            // Token state names are offered only when the property's group belongs to a step
            // definition.
            if ( property.Group != null && property.Group.Owner is Tables.StepDefinition )
            {
                result.AddRange( future.GetTokenDefinitions().SelectMany( GetTokenElementNames ).OrderBy( m => m ) );
            }
            List<string> macros = new List<string>( future.GetPropertyNames( IncludeProperty ) );
            macros.Sort();

            result.AddRange( macros );

            // Null Value
            if ( property.NullString != null )
            {
                // Inserted at index 0 after every group has been added, so the null choice comes
                // first, ahead of all the sorted groups.
                result.Insert( 0, property.NullString );
            }
            return result.ToArray();
        }
        /// <summary>
        /// Each item must be an IExportContext2 whose Definition is an ObjectDefinition, or the
        /// cast throws. An item is kept when the property accepts its definition and, when
        /// FilterToResources is set, only if that definition has resource logic.
        /// </summary>
        private void Add( IEnumerable objectList, List<string> result, ModelElements.ObjectReferenceProperty instance )
        {
            foreach ( Storage.IExportContext2 f in objectList )
            {
                Storage.ObjectDefinition fut = (Storage.ObjectDefinition)f.Definition;
                if ( instance.IsValidDefinition( fut ) )
                {
                    if ( !instance.FilterToResources || fut.ResourceLogic )
                    {
                        result.Add( f.InstanceName );
                    }
                }
            }
        }
        /// <summary>
        /// Accepts only states whose element type is an ObjectDefinition that is valid for the
        /// property's object type.
        /// </summary>
        private bool HasValidElementType( LogExpressions.ElementTypeGridItem state )
        {
            return state.ElementType() is Storage.ObjectDefinition a && a.IsValidObjectType( property.GetObjectType() );
        }
        private string FormatElementName( LogExpressions.ElementTypeGridItem state )
        {
            if ( property.GetObjectDefinition( row ) != null )
            {
                return $"{state.Name}.{property.GetObjectDefinition( row ).Name}";
            }
            else
            {
                return state.Name;
            }
        }
        private IEnumerable<string> GetDefinitionElementNames( ReferenceResolver.ReferenceEntry def )
        {
            // Definitions with an empty CollectAssociatedInstances() list contribute no names at all, even if they
            // hold matching elements.
            if ( def.Definition().CollectAssociatedInstances().Count > 0 )
            {
                return def.Definition().GetStates().OfType<LogExpressions.ElementTypeGridItem>().Where( HasValidDefinitionElementType ).Select( o =>
                {
                    if ( property.GetObjectDefinition( row ) != null )
                    {
                        return $"{def.GetName()}.{o.Name}.{property.GetObjectDefinition( row ).Name}";
                    }
                    else
                    {
                        return def.GetName() + "." + o.Name;
                    }
                } ).OrderBy( h => h );
            }
            else
            {
                return Enumerable.Empty<string>();
            }
        }
        private IEnumerable<string> GetTokenElementNames( Definitions.TokenDefinition token )
        {
            return token.GetStates().OfType<LogExpressions.ElementTypeGridItem>().Where( HasValidTokenElementType ).Select( o =>
            {
                if ( property.GetObjectDefinition( row ) != null )
                {
                    return $"{token.Name}.{o.Name}.{property.GetObjectDefinition( row ).Name}";
                }
                else
                {
                    return token.Name + "." + o.Name;
                }

            } );
        }
        private bool HasValidTokenElementType( LogExpressions.ElementTypeGridItem state )
        {
            return state.ElementType() is Storage.ObjectDefinition a && a.IsValidObjectType( property.GetObjectType() );
        }
        private bool HasValidDefinitionElementType( LogExpressions.ElementTypeGridItem state )
        {
            return state.ElementType() is Storage.ObjectDefinition a && a.IsValidObjectType( property.GetObjectType() );
        }
        /// <summary>
        /// Decides which properties appear as choices. The type checks compare exact runtime types,
        /// so a subclass of a listed definition falls through to the general rule. For example, a
        /// TransporterPropertyDefinition is offered when the target object type is Resource, Any,
        /// TransportResource or Custom.
        /// </summary>
        private bool IncludeProperty( PropertyDefinition f )
        {
           ModelElements.ObjectReferenceProperty column = f as ModelElements.ObjectReferenceProperty;

            // ensure we exclude all non-resource properties from selection when the filter applies
            if ( column != null && property.FilterToResources && !column.FilterToResources )
            {
                return false;
            }

            if ( f.GetType() == typeof( Definitions.TransporterPropertyDefinition ) )
            {
                if ( property.GetObjectType() == ValidObjectType.Resource || property.GetObjectType() == ValidObjectType.Any || property.GetObjectType() == ValidObjectType.TransportResource || property.GetObjectType() == ValidObjectType.Custom )
                {
                    return true;
                }
            }

            if ( f.GetType() == typeof( Storage.DynamicObjectReferenceProperty ) )
            {
                if ( property.GetObjectType() == ValidObjectType.Resource || property.GetObjectType() == ValidObjectType.Any )
                {
                    return true;
                }
            }

            if ( f.GetType() == typeof( Definitions.NodePropertyDefinition ) || f.GetType() == typeof( ModelElements.DestinationPropertyDefinition ) )
            {
                if ( property.GetObjectType() == ValidObjectType.Entity || property.GetObjectType() == ValidObjectType.Any )
                {
                    return true;
                }
            }

            // Any other property must be an object reference property with the same object type.
            if ( column == null )
            {
                return false;
            }
            if ( column.GetObjectType() != property.GetObjectType() )
            {
                return false;
            }
            return true;
        }
    }
}
