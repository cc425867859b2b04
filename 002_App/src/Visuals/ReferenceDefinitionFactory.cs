/*
 * Builds and updates property definitions for the rows of a repeat group of process input
 * arguments, choosing each definition's class from the value type held in the row's third column.
 * CreateDefinition picks the class for a new row, and UpdateDefinition resets the name, display
 * name, description and default string of an existing definition. NeedsDifferentType reports when
 * a row's value type no longer fits the definition's class. Its checks run in the same order as
 * those in CreateDefinition, and the two must stay matched, or a newly created definition would at
 * once be reported as needing another class.
 */
using System;
using System.Linq;
using Bindings;
using Constraints;
using DataTable2;
using Experimentation;
using Hosting;
using Localization;
using ModelElements;
using Nodes;
using Properties2;
using Quantities;
using Resources2;
using Support;
using Textures;
using ObjectReferenceProperty = ModelElements.ObjectReferenceProperty;
using ExpressionProperty = Storage.ExpressionProperty;
using DynamicObjectReferenceProperty = Storage.DynamicObjectReferenceProperty;
using LinkPropertyDefinition = Storage.LinkPropertyDefinition;
using ElementTypeGridItem = LogExpressions.ElementTypeGridItem;
using ElementReferenceProperty = LogExpressions.ElementReferenceProperty;
using TransporterPropertyDefinition = Definitions.TransporterPropertyDefinition;
using NodePropertyDefinition = Definitions.NodePropertyDefinition;
using StringStateDefinition = Tables.StringStateDefinition;

namespace Visuals
{
    internal class ReferenceDefinitionFactory : ListDefinitionSynchronizer
    {
        /// <summary>
        /// The process element passed to the constructor, returned by GetDefinitionOwner.
        /// </summary>
        private readonly Definitions.ProcessElement owner;

        public ReferenceDefinitionFactory(Definitions.ProcessElement process, Tables.RepeatGroup group, ServiceContainer services)
            : base(process.Name, group, services)
        {
            this.owner = process;
        }

        /// <summary>
        /// Element items with no type, or with exactly the base ElementDefinition type, get an
        /// ExpressionProperty with an empty default. Nodes, transporters, links, entities, nested
        /// collections and objects get their own reference definitions. Any other element type gets
        /// an ElementReferenceProperty only if some definition in Context has the same runtime
        /// type.
        /// </summary>
        protected override PropertyDefinition CreateDefinition(TableRow row)
        {
            PropertyDefinition definition = null;
            // Column 2 must hold a ConnectionArgument; its expression, which may be null, is the
            // row's value type.
            StateVariableDefinition valueType = (row[2] as ConnectionArgument).GetExpression();
            if (valueType != null)
            {
                if (valueType is ElementTypeGridItem elementItem)
                {
                    // An exact type comparison: subclasses of ElementDefinition do not match here
                    // and go on to the is checks, where the first match wins.
                    if (elementItem.ElementType() == null || elementItem.ElementType().GetType() == typeof(ElementDefinition))
                    {
                        definition = new ExpressionProperty(row[0].Name)
                        {
                            DefaultString = ""
                        };
                    }
                    else if (elementItem.ElementType() is NodeObject)
                    {
                        definition = new NodePropertyDefinition(row[0].Name);
                    }
                    else if (elementItem.ElementType() is TransporterDefinition)
                    {
                        definition = new TransporterPropertyDefinition(row[0].Name);
                    }
                    else if (elementItem.ElementType() is LinkElement)
                    {
                        definition = new LinkPropertyDefinition(row[0].Name);
                    }
                    else if (elementItem.ElementType() is EntityDefinition)
                    {
                        // Entity types and nested collections both use
                        // DynamicObjectReferenceProperty, and NeedsDifferentType accepts that
                        // class for both.
                        definition = new DynamicObjectReferenceProperty(row[0].Name);
                    }
                    else if (elementItem.ElementType() is NestedCollection)
                    {
                        definition = new DynamicObjectReferenceProperty(row[0].Name);
                    }
                    else if (elementItem.ElementType() is Storage.ObjectDefinition)
                    {
                        definition = new ObjectReferenceProperty(row[0].Name);
                    }
                    else
                    {
                        ElementDefinition targetType = elementItem.ElementType();
                        // The match is on the exact runtime type, not on assignability; the first
                        // matching definition supplies the element type for the reference
                        // property.
                        Func<ElementDefinition, bool> predicate = (ElementDefinition n) => n.GetType() == targetType.GetType();
                        ElementDefinition match = ElementDefinition.GetAllDefinitions(Context).Where(predicate).FirstOrDefault();
                        if (match != null)
                        {
                            definition = new ElementReferenceProperty(row[0].Name, match.ElementType);
                        }
                    }
                }
            }
            // Reached for rows with no value type, for non-element value types, and for element
            // types with no matching definition. The fallback's default is an empty string literal
            // for string states and 0.0 otherwise.
            if (definition == null)
            {
                ExpressionProperty fallback = new ExpressionProperty(row[0].Name);
                fallback.SetUnitType(NumericProperty.NumericPropertyUnitType.PropertyReferenced);
                fallback.DefaultString = ((valueType != null && valueType is StringStateDefinition) ? "\"\"" : "0.0");
                definition = fallback;
            }
            // Display name and description are applied last, so every branch gets them.
            UpdateProperty(definition, row);
            return definition;
        }

        private void UpdateProperty(PropertyDefinition definition, TableRow row)
        {
            // The display name is the name split at camel-case boundaries; the description puts
            // the names in the row's first two columns into the input-argument text format.
            definition.DisplayName = StringExtensions.SplitCamelCase(definition.Name);
            definition.Description = string.Format(ResourceStrings.ProcessInputArgumentDescriptionTextFormat(), row[0].Name, row[1].Name);
        }

        /// <summary>
        /// Renames the definition after its row and resets its default string according to the
        /// value type; when there is no value type, the default string is left as it was.
        /// </summary>
        protected override void UpdateDefinition(PropertyDefinition definition, TableRow row)
        {
            definition.Name = row[0].Name;
            UpdateProperty(definition, row);
            StateVariableDefinition valueType = (row[2] as ConnectionArgument).GetExpression();
            if (valueType != null)
            {
                if (valueType is StringStateDefinition)
                {
                    definition.DefaultString = "\"\"";
                }
                else if (valueType is ElementTypeGridItem)
                {
                    definition.DefaultString = "";
                }
                else
                {
                    definition.DefaultString = "0.0";
                }
            }
        }

        /// <summary>
        /// Returns true when the row's value type calls for a different definition class from the
        /// one held.
        /// </summary>
        protected override bool NeedsDifferentType(TableRow row, PropertyDefinition definition)
        {
            StateVariableDefinition valueType = (row[2] as ConnectionArgument).GetExpression();
            if (valueType != null)
            {
                if (valueType is ElementTypeGridItem elementItem)
                {
                    if (elementItem.ElementType() == null || elementItem.ElementType().GetType() == typeof(ElementDefinition))
                    {
                        // An element item with no type, or with the base type, needs an
                        // ExpressionProperty, matching the first branch of CreateDefinition.
                        return !(definition is ExpressionProperty);
                    }
                    if (elementItem.ElementType() is NodeObject)
                    {
                        return !(definition is NodePropertyDefinition);
                    }
                    if (elementItem.ElementType() is TransporterDefinition)
                    {
                        return !(definition is TransporterPropertyDefinition);
                    }
                    if (elementItem.ElementType() is LinkElement)
                    {
                        return !(definition is LinkPropertyDefinition);
                    }
                    if (elementItem.ElementType() is EntityDefinition)
                    {
                        return !(definition is DynamicObjectReferenceProperty);
                    }
                    if (elementItem.ElementType() is NestedCollection)
                    {
                        return !(definition is DynamicObjectReferenceProperty);
                    }
                    if (elementItem.ElementType() is Storage.ObjectDefinition)
                    {
                        return !(definition is ObjectReferenceProperty);
                    }
                    // A definition that is not an ElementReferenceProperty needs replacing unless
                    // it is an ExpressionProperty and no definition in Context has the element's
                    // runtime type, which is the case where CreateDefinition itself falls back to
                    // an ExpressionProperty.
                    ElementDefinition elementType = elementItem.ElementType();
                    ElementReferenceProperty referenceProperty = definition as ElementReferenceProperty;
                    if (referenceProperty == null)
                    {
                        return !(definition is ExpressionProperty) || ElementDefinition.GetAllDefinitions(Context).Any(n => n.GetType() == elementType.GetType());
                    }
                    // An existing reference property needs replacing when its element definition's
                    // runtime type differs from the row's type.
                    if (referenceProperty.GetElementDefinition().GetType() != elementType.GetType())
                    {
                        return true;
                    }
                    return false;
                }
                // Any other row with an expression reports a change unless the definition is an
                // ExpressionProperty.
                if (!(definition is ExpressionProperty))
                {
                    return true;
                }
            }
            // Rows with no value type never report a change, whatever the definition's class.
            return false;
        }

        internal Definitions.ProcessElement GetDefinitionOwner()
        {
            return owner;
        }

        /// <summary>
        /// Each instance created is a ProcessInputGridObject linked back to this factory.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            return new ProcessInputGridObject(this, name);
        }
    }
}
