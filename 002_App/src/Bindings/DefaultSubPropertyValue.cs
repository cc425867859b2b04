using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Localization;
using PropertyGrid;
using PropertyGrid2;
using Properties2;
using Tables;
using Xml;

namespace Bindings
{
  // A single pair of rule property name and value
  internal class DefaultSubPropertyValue : IGridObject, GalteZa.IUserRuleDynamicPropertyDefaultValue
    {
      private readonly PropertyBagDefinition owner;
      private readonly ContextFlags propertyDefinitions;
      private const string DefaultDynamicPropertyValue = "DefaultDynamicPropertyValue";

      #region constructors and lifecycle

      public DefaultSubPropertyValue( PropertyBagDefinition owner, ContextFlags propertyDefinitions )
      {
        this.owner = owner;
        this.propertyDefinitions = propertyDefinitions;
      }
      #endregion

      #region properties

      public string Name { get; set; }
      public string Value { get; set; }
      #endregion

      #region Helper Methods
      private string[] getRulePropertyNames()
      {
        // Get the known, valid names from the associated rule type's properties
        var ruleStandardDefTypes = owner.GetValues( propertyDefinitions?.Owner as Storage.ObjectDefinition );
        // With no associated rule types the grid offers an empty list rather than null.
        if (ruleStandardDefTypes != null)
        {
          List<string> propertyNames = new List<string>();
          foreach (var propertyTypeName in ruleStandardDefTypes)
          {
            ObjectDefinition propertyDefinition = owner.FindPropBagDefByName( propertyTypeName );
            if (propertyDefinition != null)
            {
              foreach (PropertyDefinition property in propertyDefinition.GetRootPropertyGroup())
              {
                // Hidden properties are left out so they cannot be offered as a default target.
                if (property.Visible)
                {
                  // Several rule types may share a property name; each name appears once in the
                  // list.
                  if (!propertyNames.Contains( property.Name ))
                    propertyNames.Add( property.Name );
                }
              }
            }
          }
          // Names are sorted ordinally by default comparer so the drop-down list is stable
          // regardless of which rule type listed a property first.
          return propertyNames.OrderBy(p => p).ToArray();
        }
        return System.Array.Empty<string>(); // no rule property types
      }
      #endregion


      #region XML


      public void WriteXml( XmlWriter writer, ItemsDocumentWriter symbolList )
      {
        writer.WriteStartElement( DefaultDynamicPropertyValue );
        // Null or empty names and values are not written, so they read back as null rather than as
        // empty strings.
        XmlFormatter.WriteAttributeIfNotEmpty( writer, "Name", Name );
        XmlFormatter.WriteAttributeIfNotEmpty( writer, "Value", Value );
        writer.WriteEndElement();
      }

      public bool ReadXml( XmlReader reader, XmlReadContext symbolList )
      {
        return XmlFormatter.ReadSimpleElement( reader, DefaultDynamicPropertyValue, readXmlBody, null );
      }

      public static DefaultSubPropertyValue ReadFrom( XmlReader reader, XmlReadContext symbolList,
        PropertyBagDefinition parent, ContextFlags propertyDefinitions )
      {
        // Returns null when the reader is on some other element or there is no owner, letting the
        // caller skip it without adding an entry.
        if (reader.Name == DefaultDynamicPropertyValue && parent != null)
        {
          DefaultSubPropertyValue newDef = new DefaultSubPropertyValue( parent, propertyDefinitions );
          newDef.ReadXml( reader, symbolList );
          return newDef;
        }
        return null;
      }

      #endregion

      #region IGridObject

      public string GetGridObjectClassName()
      {
        return "Default Sub Property Value";
      }

      public string GetGridObjectDescription()
      {
        return "The default value override for a sub property of a possible user defined rule.";
      }

      public string GetGridObjectInstanceName()
      {
        return "Default Sub Property Value";
      }

      /// <summary>
      /// Both rows go under the same category; the name row comes first.
      /// </summary>
      public TreeItemList GetGridPropertyItemList(TreeItemList gridItems, ObjectDefinition additionalBag)
      {
        // Get the parent
        TreeItem parentCategory = gridItems.FindOrAdd( ResourceStrings.SStateProperty() );

        // Add in the details of the rule data value now
        gridItems.Add( new TreeItem( ResourceStrings.DefaultDynamicPropertyName(),
          parentCategory, Name, Name,
            Dorvetec.PropertyGridFeel.editlist,
            ResourceStrings.DefaultDynamicPropertyDescription(),
            new DelegatedProperty<string>( this.getName, this.setName, this.getRulePropertyNamesHandler )
        ) );

        gridItems.Add( new TreeItem( ResourceStrings.DefaultDynamicPropertyValue(),
          parentCategory, Value, Value,
            Dorvetec.PropertyGridFeel.edit,
            ResourceStrings.DefaultDynamicPropertyValueDescription(),
            new DelegatedProperty<string>( this.getValue, this.setValue )
        ) );

        return gridItems;
      }

      public override string ToString()
      {
        // Placeholder text stands in for an unset name or value so the list row is never blank.
        return (Name ?? ResourceStrings.DefaultDynamicPropNoProperty())
          + ": " + (Value ?? ResourceStrings.DefaultDynamicPropNoValue());
      }

      #endregion

      #region IO

      private void readXmlBody( XmlReader reader )
      {
        // Both attributes are read through the same helper as plain strings; an absent attribute
        // leaves the property at its current value, which is null for a new instance.
        XmlFormatter.ReadBoolAttribute( reader, "Name", ( string val ) => this.Name = val );
        XmlFormatter.ReadBoolAttribute( reader, "Value", ( string val ) => this.Value = val );
      }

      #endregion

      #region get/set

      private string getName() { return Name; }
      private void setName( string val ) { Name = val; }
      private string[] getRulePropertyNamesHandler() { return getRulePropertyNames(); }
      private string getValue() { return Value; }
      private void setValue( string val ) { Value = val; }

      #endregion
    }
}
