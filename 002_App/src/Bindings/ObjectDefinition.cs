/*
 * Abstract base for a kind of object: it holds a name, a description, a root property group of
 * property definitions, and the list of live instances. ObjectInstance's constructor adds each new
 * instance to that list, unless IsJustAFactory is true, and takes a generated name from this
 * class's counter when it is given none. The grid and auto-complete members read the root group.
 * Property categories come first, then each visible property. Additional property descriptors are
 * built once, from a subclass-supplied type, and then cached. The Notify* members are empty hooks
 * for subclasses.
 */
namespace Bindings
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Dorvetec;
    using Dorvetec.Containers;
    using AllocationModel;
    using Constraints;
    using Expressions2;
    using ModelElements;
    using Properties2;
    using PropertyGrid;
    using PropertyGrid2;
    using Xml;

    internal abstract class ObjectDefinition : IGridObject, IAutoCompleteProvider, INameValidator
    {
    #region Member Data
        private string _name;
        /// <summary>
        /// Counter for generated instance names. ObjectInstance bumps it before it uses it, so with
        /// Name "Pump" and the counter at 2, the next unnamed instance becomes "Pump3" and the
        /// counter is left at 3.
        /// </summary>
        private int _PropertyBagInstancesList_ActualRowCount;
        /// <summary>
        /// Root group of property definitions, created in the constructor with this definition as
        /// its owner; each instance's TableRow is built from it.
        /// </summary>
        protected ContextFlags propertyGroup;
        /// <summary>
        /// Live instances of this definition. GetInstances hands out this same list, and
        /// ObjectInstance adds itself to it and removes itself directly.
        /// </summary>
        private List<ObjectInstance> _PropertyBagInstancesList;
        private string _description;
        private readonly ServiceContainer _context;
        /// <summary>
        /// Stays null until the first GetAdditionalPropertyDescriptors call and is reused after
        /// that, so the result reflects AdditionalPropertiesForSpreadsheetInstanceType as it was at
        /// that first call.
        /// </summary>
        private List<PropertyDescriptor> _additionalProperties;
    #endregion // Member Data

    #region Constructors & Destructors
        public ObjectDefinition(string name, ServiceContainer context)
        {
            _context = context;
            _name = name;
            propertyGroup = new ContextFlags( this, null );
            _PropertyBagInstancesList = new List<ObjectInstance>();
            _description = string.Empty;
        }
    #endregion // Constructors & Destructors

        public abstract ObjectInstance CreateInstance(string name);

    #region Properties
        public virtual string Name
        {
            get { return _name; }
            set 
            { 
                _name = value;
            }
        }

        public ServiceContainer Context
        {
            get { return _context; }
        }

        public virtual string ExpressionIdentifier { get { return Name; } }

        public string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// Description has no setter, so this is the only way to change it; the hook runs even when
        /// the value is unchanged.
        /// </summary>
        public void SetDescription(string description)
        {
            _description = description;
            OnDescriptionChanged();
        }

        protected virtual void OnDescriptionChanged()
        {
        }

        public int UniqueCounter()
        {
            return _PropertyBagInstancesList_ActualRowCount;
        }

        public void SetUniqueCounter(int counter)
        {
            _PropertyBagInstancesList_ActualRowCount = counter;
        }

        public ContextFlags GetRootPropertyGroup()
        {
            return propertyGroup;
        }

        /// <summary>
        /// The base version ignores pgClass and always answers with the root group.
        /// </summary>
        public virtual ContextFlags GetPropertyGroupDefinition(PropertyGroupClass pgClass)
        {
            return GetRootPropertyGroup( );
        }

        public List<ObjectInstance> GetInstances()
        {
            return _PropertyBagInstancesList;
        }

        public virtual List<ObjectInstance> AllAssociatedInstancesOfThisPropertyBagList
        {
            get
            {
                return GetInstances();
            }
        }

        /// <summary>
        /// List.Remove drops only the first matching reference and does nothing when the instance
        /// is not in the list.
        /// </summary>
        public virtual void DestroyInstance(ObjectInstance instance)
        {
            _PropertyBagInstancesList.Remove( instance );
        }

        public virtual string GetGridObjectClassName()
        {
            return Name + " Definition";
        }

        public virtual string GetGridObjectDescription()
        {
            return Description;
        }

        public virtual string GetGridObjectInstanceName()
        {
            return Name;
        }

        /// <summary>
        /// When true, instances are neither added to nor removed from the instance list, so
        /// GetInstances never sees them.
        /// </summary>
        public virtual bool IsJustAFactory
        {
	        get { return false; }
        }

        /// <summary>
        /// Category items are added before any property items so that a property's parent lookups
        /// can find them. For a category that has a parent group, the parent item is found by name
        /// or added first.
        /// </summary>
        public virtual TreeItemList GetGridPropertyItemList(TreeItemList collection, ObjectDefinition factory)
        {
            //************* Property Group Definitions ****************
            foreach( PropertyGroup propGroupDefinition in propertyGroup.GetCategories( ) )
            {
                TreeItem item = null;
                if( propGroupDefinition.ParentGroup() != null )
                {
                    item = collection.FindOrAdd( propGroupDefinition.ParentGroup().Name );
                }
                collection.Add( TreeItem.Create( propGroupDefinition.Name, propGroupDefinition.DisplayName( ), item, propGroupDefinition.Description, propGroupDefinition.InitiallyExpanded ) );
            }

            foreach( PropertyDefinition propDefinition in propertyGroup.GetDefinitionCursor( ) )
            {
                TreeItem i = propDefinition.GetGridItemProperties( propertyGroup );
                // A child property's parent is looked up by name among items already in the
                // collection, so it depends on the parent property coming earlier in the cursor
                // order.
                if( propDefinition.ParentProperty != null )
                {
                    i.SetParent( collection.Find( delegate( TreeItem item )
                        { return item.Name == propDefinition.ParentProperty.Name; } ) );
                }
                else
                {
                    // A top-level property is grouped under the item for its SourceKey, found or
                    // added. It is flagged new exactly when that gives it a parent.
                    i.SetParent( collection.FindOrAdd( i.SourceKey() ) );
                    i.SetNew( i.Parent() != null );
                }

                collection.Add( i );
            }

            return collection;
        }

        /// <summary>
        /// This and the Notify* methods below do nothing here; subclasses override them to react to
        /// edits of property definitions.
        /// </summary>
        public virtual void NotifyPropertyDefinitionRenamed(PropertyDefinition prop, string oldName)
        {
        }

        public virtual void NotifyPropertyDefinitionDisplayNameChanged(PropertyDefinition prop)
        {
        }

        public virtual void NotifyPropertyDefinitionDisplayFormatChanged(PropertyDefinition prop)
        {
        }

        public virtual void NotifyPropertyInserted(ContextFlags groupDefinition, PropertyDefinition prop, int index, Dictionary<TableRow, IStringValueSource> propInstancesToRows)
        {
        }

        public virtual void NotifyPropertyRemoved(ContextFlags groupDefinition, PropertyDefinition prop, int index, Dictionary<TableRow, IStringValueSource> propInstancesToRows)
        {
        }

        public virtual void NotifyPropertyMoved(ContextFlags groupDefinition, int fromIndex, int toIndex)
        {
        }
        
        public virtual void NotifyPropertyReplaced(ContextFlags groupDefinition, int index, PropertyDefinition oldProp, PropertyDefinition newProp, PropertyDefinition.PropertyChangeKind propInstancesAndRows)
        {
        }

        public virtual void NotifyPropertyDefaultChanged(ContextFlags groupDefinition, PropertyDefinition prop, string oldDefault, string newDefault)
        {
        }

        public virtual void NotifyPropertyCompileOptionsChanged(ContextFlags groupDefinition, PropertyDefinition prop)
        {
        }

        public virtual void NotifyNumericPropertyDefaultUnitSubTypeChanged(NumericProperty prop, ContextFlags groupDefinition, int newSubType, int oldSubType)
        {
        }

        public virtual void NotifyObjectInstanceObjectTypeChanged(ObjectReferenceProperty prop, ContextFlags groupDefinition)
        {
        }

        public virtual void NotifyObjectInstanceAutoCreateParametersChanged(ObjectReferenceProperty prop, ContextFlags groupDefinition)
        {
        }

        /// <summary>
        /// Visits every definition in the root group but calls the action only on those whose
        /// IsOwnedBy reports this definition.
        /// </summary>
        public void ForEachOwnedProperty( Action<PropertyDefinition> action)
        {
            GetRootPropertyGroup().ForEachDefinition(delegate(PropertyDefinition prop)
            {
                if (prop.IsOwnedBy(this))
                {
                    action(prop);
                }
            });
        }

        /// <summary>
        /// When IncludeTables is requested, nothing is added. Otherwise every visible, unlocked
        /// property becomes a preferred, marked choice with priority 0.
        /// ObjectInstance.HasDefaultValue relies on that priority to recognise these choices.
        /// </summary>
        public virtual void GetAutoCompleteChoices( List<AutoCompleteChoice> choices_, AutoCompleteOptions context, global::Storage.ObjectDefinition factory )
        {
            if( !context.HasFlag( AutoCompleteOptions.IncludeTables ) )
            {
                foreach( PropertyDefinition p in GetRootPropertyGroup().GetDefinitionCursor() )
                {
                    if( p.IsVisibleIn( GetRootPropertyGroup() ) && !p.IsLocked())
                    {
                        var choice = new AutoCompleteChoice( p.Name, AutoCompleteChoiceType.Property, 0, p.GetDescription( GetRootPropertyGroup(), false), null );
                        choice.SetPreferred( true );
                        choice.SetMarked( true );
                        choices_.Add( choice );
                    }
                }
            }
        }

        /// <summary>
        /// Treats the keyword as a property name in the root group; the found property itself acts
        /// as the next auto-complete provider.
        /// </summary>
        public virtual IAutoCompleteProvider GetAutoCompleteObject( string keyword, AutoCompleteOptions context, global::Storage.ObjectDefinition factory)
        {
            return GetRootPropertyGroup().FindProperty( keyword, FactoryFlag.Flag0 );
        }

    #region Additional Properties
        /// <summary>
        /// Null means no extra category order is supplied.
        /// </summary>
        public virtual IEnumerable<String> AdditionalDisplayCategoriesInOrder{ get{ return null; } }

        /// <summary>
        /// A null type means no additional properties; subclasses return the type whose properties
        /// are offered as extra grid columns.
        /// </summary>
        protected virtual Type AdditionalPropertiesForSpreadsheetInstanceType { get { return null; } }

        /// <summary>
        /// A property of that type is kept only if three tests pass. It carries the opt-in marker;
        /// no ButNotFor attribute names this definition's exact type as Type or OtherType; and no
        /// TypeExclusion attribute names another type. For example, [TypeExclusion(typeof(A))]
        /// keeps the property for a definition of type A but drops it for B and for subclasses of
        /// A, because GetType is compared exactly.
        /// </summary>
        public List<PropertyDescriptor> GetAdditionalPropertyDescriptors()
        {
            if( _additionalProperties == null )
            {
                _additionalProperties = new List<PropertyDescriptor>();
                var instanceType = AdditionalPropertiesForSpreadsheetInstanceType;
                if( instanceType != null )
                {
                    foreach( PropertyDescriptor propInfo in TypeDescriptor.GetProperties( instanceType ) )
                    {
                        if( propInfo.Attributes.Matches( new AdditionalPropertyBagInstanceTypeListPropertyAttribute() ) &&
                            !propInfo.Attributes.OfType<AdditionalPropertyBagInstanceTypeListPropertyButNotFor>().Any( it => it.Type == GetType() || it.OtherType == GetType() ) &&
                            !propInfo.Attributes.OfType<TypeExclusionAttribute>().Any( it => it.TargetType != GetType() ) )
                        {
                            _additionalProperties.Add( new AdditionalPropertyDescriptor( propInfo ) );
                        }
                    }
                }
            }
            return _additionalProperties;
        }

        /// <summary>
        /// Wraps another descriptor and forwards every member to it, but renames it with an
        /// "__Additional" suffix so it cannot collide with a same-named property. "Description"
        /// becomes "Description__Additional", while DisplayName and Category still show the
        /// original.
        /// </summary>
        class AdditionalPropertyDescriptor : PropertyDescriptor
        {
            readonly PropertyDescriptor _principal;
            public AdditionalPropertyDescriptor( PropertyDescriptor PrincipalInfo ) : base( PrincipalInfo.Name + "__Additional", null ){ _principal = PrincipalInfo; }
            public override bool CanResetValue(object component) { return _principal.CanResetValue( component ); }
            public override Type ComponentType { get { return _principal.ComponentType; } }
            public override object GetValue(object component) { return _principal.GetValue( component ); }
            public override bool IsReadOnly { get { return _principal.IsReadOnly; } }
            public override Type PropertyType { get { return _principal.PropertyType; } }
            public override void ResetValue(object component) { _principal.ResetValue( component ); }
            /// <summary>
            /// Converts the incoming value with the wrapped converter when that converter accepts
            /// the value's type (for example a string typed into a grid cell); null and other
            /// values are passed through unchanged.
            /// </summary>
            public override void SetValue(object component, object value) { _principal.SetValue( component, value != null && _principal.Converter.CanConvertFrom( value.GetType() ) ? _principal.Converter.ConvertFrom( value ) : value ); }
            public override bool ShouldSerializeValue(object component) { return _principal.ShouldSerializeValue( component ); }
            public override string DisplayName { get { return _principal.DisplayName; } }
            public override string Category { get { return _principal.Category; } }
            public override AttributeCollection Attributes { get { return _principal.Attributes; } }
        }

        /// <summary>
        /// Compares case-sensitively against the suffixed descriptor names, so callers must pass
        /// the "__Additional" form to get true.
        /// </summary>
        internal bool HasAdditionalProperty( string name )
        {
            var additionalProperties = GetAdditionalPropertyDescriptors( );
            if ( ( additionalProperties != null ) && ( additionalProperties.Count > 0 ) )
            {
                foreach ( var item in additionalProperties )
                {
                    if ( item.Name == name )
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    #endregion // Additional Properties

        /// <summary>
        /// The base version accepts every name, and GetUniqueName returns the base name unchanged;
        /// subclasses add real checks.
        /// </summary>
        public virtual bool IsValidIdentifier(string name, ref string message)
        {
            return true;
        }

        public virtual string GetUniqueName(string baseName)
        {
            return baseName;
        }
#endregion
    }
}
