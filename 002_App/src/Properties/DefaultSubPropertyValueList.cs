/*
 * Holds the default sub-property values of one property definition and serves them both as a plain
 * List and through the GalteZa collection interfaces. It is built with the parent definition and
 * its group flags, which Create passes on to each new value. In XML the values sit inside one
 * DefaultDynamicPropertyValues element; that element is written only when the list is non-empty
 * and is read back by parsing each child with DefaultSubPropertyValue.ReadFrom.
 */
using System.Collections.Generic;
using System.Xml;
using Bindings;
using Tables;
using Xml;

namespace Properties
{
  // A list of default sub property values
  internal class DefaultSubPropertyValueList : List<DefaultSubPropertyValue>, GalteZa.IUserRuleDynamicPropertyDefaultValues,
    GalteZa.IDorvetecCollection<GalteZa.IUserRuleDynamicPropertyDefaultValue>,
    GalteZa.IMutableDorvetecCollection<GalteZa.IUserRuleDynamicPropertyDefaultValue>
  {
    private readonly PropertyBagDefinition parent;
    private readonly ContextFlags propertyDefinitions;
    private const string DefaultDynamicPropertyValues = "DefaultDynamicPropertyValues";

    #region lifecycle

    public DefaultSubPropertyValueList( PropertyBagDefinition parent, ContextFlags propertyDefinitions )
      : base()
    {
      this.parent = parent;
      this.propertyDefinitions = propertyDefinitions;
    }
    #endregion


    #region IO

    public void WriteXml( XmlWriter writer, ItemsDocumentWriter symbolList )
    {
      if (Count > 0)
      {
        writer.WriteStartElement( DefaultDynamicPropertyValues );

        foreach (var value in this )
        {
          value.WriteXml( writer, symbolList );
        }
        writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Values parsed here get the parent and flags passed in, not the stored fields. A child that
    /// ReadFrom turns into a value is appended and reported as handled; one it returns null for is
    /// reported as not handled.
    /// </summary>
    public bool ReadXml( XmlReader reader, XmlReadContext symbolList, PropertyBagDefinition parent, ContextFlags propertyDefinitions )
    {
      return XmlFormatter.ReadSimpleElement( reader, DefaultDynamicPropertyValues, null,
        ( XmlReader val ) => {
          DefaultSubPropertyValue def = DefaultSubPropertyValue.ReadFrom( val, symbolList, parent, propertyDefinitions );
          if (def != null)
          {
            this.Add( def );
            return true;
          }
          return false;
        }
      );
    }

    public static DefaultSubPropertyValueList ReadFrom( XmlReader reader, XmlReadContext symbolList,
      PropertyBagDefinition parent, ContextFlags propertyDefinitions )
    {
      // Returns null unless the reader is on the wrapper element, so callers can probe with it.
      if (reader.Name == DefaultDynamicPropertyValues)
      {
        DefaultSubPropertyValueList newDef = new DefaultSubPropertyValueList(parent, propertyDefinitions );
        newDef.ReadXml( reader, symbolList, parent, propertyDefinitions );
        return newDef;
      }
      return null;
    }
    #endregion

    #region collection

    GalteZa.IUserRuleDynamicPropertyDefaultValue GalteZa.IDorvetecCollection<GalteZa.IUserRuleDynamicPropertyDefaultValue>.this[ int index ]
    {
      get { return base[index]; }
    }

    IEnumerator<GalteZa.IUserRuleDynamicPropertyDefaultValue> IEnumerable<GalteZa.IUserRuleDynamicPropertyDefaultValue>.GetEnumerator()
    {
      return ((IEnumerable<DefaultSubPropertyValue>)this).GetEnumerator();
    }

    /// <summary>
    /// Builds the value from the list's own parent and flags and appends it, so it becomes the last
    /// item.
    /// </summary>
    public GalteZa.IUserRuleDynamicPropertyDefaultValue Create()
    {
      DefaultSubPropertyValue value = new DefaultSubPropertyValue( parent, propertyDefinitions );
      base.Add( value );
      return value;
    }

    public bool Remove( GalteZa.IUserRuleDynamicPropertyDefaultValue value )
    {
      // The argument is cast to DefaultSubPropertyValue before the lookup; anything of another
      // type becomes null.
      return base.Remove( value as DefaultSubPropertyValue );
    }

    /// <summary>
    /// Forwards to List.RemoveRange, which throws if index and count run past the end.
    /// </summary>
    void GalteZa.IMutableDorvetecCollection<GalteZa.IUserRuleDynamicPropertyDefaultValue>.RemoveRange( int index, int count )
    {
      RemoveRange( index, count );
    }
    #endregion
  }
}
