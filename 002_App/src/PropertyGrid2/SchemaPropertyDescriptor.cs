/*
 * Exposes one add-in schema property as a PropertyDescriptor so that a grid can show and edit it
 * on any PropertyValueProvider row. Reads and writes go straight to the provider's
 * GetPropertyValue and SetPropertyValue, with the schema property as key, and the value type comes
 * from the schema. The Attributes getter picks an editor marker from the kind of schema property.
 * Resetting and serialization are switched off, and the read-only state is fixed at construction.
 */
using System;
using System.ComponentModel;

namespace PropertyGrid2
{
    class SchemaPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// The schema property this column stands for; its Name becomes the descriptor's name.
        /// </summary>
        readonly ModelHelpers.AddInPropertyBase schemaProperty;
        /// <summary>
        /// Set once by the constructor; PropertyBindingList passes true when the license manager
        /// reports that the model cannot be edited.
        /// </summary>
        bool isReadOnly;

        public ModelHelpers.AddInPropertyBase GetSchemaProperty()
        {
#line 44 "Properties2/SchemaPropertyDescriptor.cs"
            return schemaProperty;
        }
        
        public override Type ComponentType
        {
            get
            {
#line 48 "Properties2/SchemaPropertyDescriptor.cs"
                // Fixed to PropertyValueProvider, the base type that every PropertyBindingList row
                // must derive from.
                return typeof(Properties2.PropertyValueProvider);
            }
        }
        
        public override bool IsReadOnly
        {
            get
            {
#line 52 "Properties2/SchemaPropertyDescriptor.cs"
                return isReadOnly;
            }
        }
        
        public override Type PropertyType
        {
            get
            {
#line 56 "Properties2/SchemaPropertyDescriptor.cs"
                // Asked of the schema property each time rather than stored.
                return this.GetSchemaProperty().GetValueType();
            }
        }

        /// <summary>
        /// No attributes are given to the base; the Attributes getter below supplies them according
        /// to the kind of schema property.
        /// </summary>
        public SchemaPropertyDescriptor(ModelHelpers.AddInPropertyBase schemaProperty, bool isReadOnly) : base(schemaProperty.Name, null)
        {
#line 59 "Properties2/SchemaPropertyDescriptor.cs"
            this.schemaProperty = schemaProperty;
#line 60 "Properties2/SchemaPropertyDescriptor.cs"
            this.isReadOnly = isReadOnly;
        }

        public override AttributeCollection Attributes
        {
            get
            {
#line 70 "Properties2/SchemaPropertyDescriptor.cs"
                // The checks run in order and the first match wins, so a schema property that
                // matches several types gets the editor of the earliest check.
                if (this.GetSchemaProperty() is ValueProviders.ListAddInProperty)
                {
#line 71 "Properties2/SchemaPropertyDescriptor.cs"
                    return new AttributeCollection(new[] { new Dorvetec.Containers.SpecialEditorAttribute(AllocationModel.FactoryCode.Code0) });
                }
#line 73 "Properties2/SchemaPropertyDescriptor.cs"
                else if (this.GetSchemaProperty() is ValueProviders.FileAddInProperty fileProperty)
                {
#line 75 "Properties2/SchemaPropertyDescriptor.cs"
                    // File properties get one of two editors, depending on whether a location
                    // handler is present.
                    if (fileProperty.HasGetLocationHandler())
                    {
#line 76 "Properties2/SchemaPropertyDescriptor.cs"
                        return new AttributeCollection(new[]
                            { new Dorvetec.Containers.SpecialEditorAttribute(AllocationModel.FactoryCode.Code8) });
                    }
#line 78 "Properties2/SchemaPropertyDescriptor.cs"
                    else
                    {
#line 79 "Properties2/SchemaPropertyDescriptor.cs"
                        return new AttributeCollection(new[]
                            { new Dorvetec.Containers.SpecialEditorAttribute(AllocationModel.FactoryCode.Code9) });
                    }
                }
#line 81 "Properties2/SchemaPropertyDescriptor.cs"
                else if (this.GetSchemaProperty() is ValueProviders.FilesLocationAddInProperty)
                {
#line 83 "Properties2/SchemaPropertyDescriptor.cs"
                    return new AttributeCollection(new[] { new Dorvetec.Containers.SpecialEditorAttribute(AllocationModel.FactoryCode.Code10) });
                }
#line 85 "Properties2/SchemaPropertyDescriptor.cs"
                else if (this.GetSchemaProperty() is ValueProviders.NameValuePairsAddInProperty)
                {
#line 87 "Properties2/SchemaPropertyDescriptor.cs"
                    return new AttributeCollection(new[] { new Dorvetec.Containers.SpecialEditorAttribute(AllocationModel.FactoryCode.Code11) });
                }
#line 89 "Properties2/SchemaPropertyDescriptor.cs"
                else if (this.GetSchemaProperty() is ValueProviders.XsltAddInProperty)
                {
#line 91 "Properties2/SchemaPropertyDescriptor.cs"
                    return new AttributeCollection(new[] { new Dorvetec.Containers.SpecialEditorAttribute(AllocationModel.FactoryCode.Code12) });
                }
#line 93 "Properties2/SchemaPropertyDescriptor.cs"
                else if(this.GetSchemaProperty() is ValueProviders.StringAddInProperty stringProperty && stringProperty.IsMultiLine)
                {
#line 95 "Properties2/SchemaPropertyDescriptor.cs"
                    // Only multi-line string properties get a special editor; single-line ones
                    // fall through to the base attributes.
                    return new AttributeCollection(new[] { new Dorvetec.Containers.SpecialEditorAttribute(AllocationModel.FactoryCode.Code13)});
                }
#line 97 "Properties2/SchemaPropertyDescriptor.cs"
                else if (this.GetSchemaProperty() is ValueProviders.CredentialAddInProperty)
                {
#line 99 "Properties2/SchemaPropertyDescriptor.cs"
                    return new AttributeCollection(new[]
                        {new Dorvetec.Containers.SpecialEditorAttribute(AllocationModel.FactoryCode.Code14)});
                }
#line 101 "Properties2/SchemaPropertyDescriptor.cs"
                // Any other schema property gets no editor marker and keeps the base attributes.
                return base.Attributes;
            }
        }

        public override object GetValue(object component)
        {
#line 130 "Properties2/SchemaPropertyDescriptor.cs"
            // Components that are not a PropertyValueProvider read as null.
            if (component is Properties2.PropertyValueProvider provider)
            {
#line 132 "Properties2/SchemaPropertyDescriptor.cs"
                return provider.GetPropertyValue(this.GetSchemaProperty());
            }
#line 134 "Properties2/SchemaPropertyDescriptor.cs"
            return null;
        }

        public override void SetValue(object component, object value)
        {
#line 140 "Properties2/SchemaPropertyDescriptor.cs"
            // Writes to any other component are ignored without error.
            if (component is Properties2.PropertyValueProvider provider)
            {
#line 142 "Properties2/SchemaPropertyDescriptor.cs"
                provider.SetPropertyValue(this.GetSchemaProperty(), value);
            }
        }
        
        public override bool CanResetValue(object component)
        {
#line 148 "Properties2/SchemaPropertyDescriptor.cs"
            // Because this returns false, a grid offers no reset, which is why ResetValue below is
            // left empty.
            return false;
        }
        
        public override void ResetValue(object component)
        {
        }
        
        public override bool ShouldSerializeValue(object component)
        {
#line 158 "Properties2/SchemaPropertyDescriptor.cs"
            // Returns false for every component, so the value is never reported as one to persist
            // or to mark as changed from its default.
            return false;
        }
    }
}
