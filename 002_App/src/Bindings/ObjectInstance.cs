/*
 * Abstract base for one object of an ObjectDefinition, holding its name, its description and a
 * TableRow of property values built from the definition's root group. The constructor names it,
 * taking a generated name when none is given, and registers it with its definition. Most interface
 * members hand off to that row or to the definition. The optional Parent, a storage-side object
 * definition, receives name aliases, name-error state, validation dirtiness, search entries and
 * repeat-group events. Each such call first checks that a parent is set. Value changes run
 * PropertyUpdated → NotifyPropertyChanged, which raises PropertyChanged, dirties the parent's
 * validation and informs an Experiment2 definition.
 */
namespace Bindings
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Xml;
    using AllocationModel;
    using App.Experiments;
    using Calendars;
    using ComponentExtensions;
    using Constraints;
    using Experimentation;
    using Expressions2;
    using ModelElements;
    using Properties2;
    using PropertyGrid;
    using PropertyGrid2;
    using Schedules;
    using Tables;
    using Xml;

    [DefaultMember("Item")]
    internal abstract class ObjectInstance : IGridObject, IAutoCompleteProvider, INotifyPropertyChanged, IOwnedByBag, GalteZa.IPropertyObject, ISearchableItem, Scheduling.IReferencePropertyProvider, IDefaultValueProvider, IFieldEditability, Scheduling.IMultilinePropertyProvider, Scheduling.IPropertyCaptionProvider
    {
    #region Member data
        protected string instanceName;
        private string _description;
        public ObjectDefinition definition;
        /// <summary>
        /// Null while the instance is not attached; the parent-dependent members check for that
        /// before using it.
        /// </summary>
        private global::Storage.ObjectDefinition _parent;
        public TableRow propertyGroup;

        /// <summary>The definition this is an instance of.</summary>
        [Browsable(false)]
        public ObjectDefinition Definition => definition;

        /// <summary>
        /// The row holding this instance's property values, indexed like the definition's
        /// properties (the index of a property definition is its PropertyIndex).
        /// </summary>
        [Browsable(false)]
        public TableRow PropertyValues => propertyGroup;
    #endregion // Member data

        /// <summary>
        /// Category names for the property grid; Description is placed under GeneralCategory.
        /// </summary>
        protected const string GeneralCategory = "General";
        protected const string AdvancedOptionsCategory = "Advanced Options";

        /// <summary>
        /// The hook runs before the field changes, so an override still sees the old parent through
        /// Parent. After the change, every property instance in the row is told the new parent,
        /// even when the same value is set again.
        /// </summary>
        [Browsable(false)]
        public global::Storage.ObjectDefinition Parent
        {
            get { return _parent; }
            set
            {
                OnParentChangedWhatever();
                _parent = value;

                foreach( var prop in propertyGroup.GetInstances() )
                {
                    prop.NotifyObjectParentChanged( _parent );
                }

            }
        }

        protected virtual void OnParentChangedWhatever()
        {
        }

        /// <summary>
        /// With a null name the definition's counter is increased first and then appended: with
        /// definition "Pump" and counter 0 the instance becomes "Pump1". The generated name is not
        /// checked against existing names.
        /// </summary>
        public ObjectInstance(ObjectDefinition owner, string name)
        {
            if (name == null)
            {
                owner.SetUniqueCounter( owner.UniqueCounter() + 1 );
                name = owner.Name + owner.UniqueCounter();
            }

            instanceName = name;
            _description = String.Empty;
            definition = owner;
            propertyGroup = new TableRow(owner.GetRootPropertyGroup(), this, null, 0);
            if( ! owner.IsJustAFactory )
            {
                owner.GetInstances().Add( this );
            }
        }

    #region Name Stuff

        /// <summary>
        /// Returning false cancels a rename before anything is changed.
        /// </summary>
        protected virtual bool InstanceNameChanging(string oldName, string newName)
        {
            return true;
        }
        /// <summary>
        /// Passes the new name, the old name and this instance to the parent's RegisterNameAlias;
        /// with no parent nothing is recorded.
        /// </summary>
        protected virtual void InstanceNameChanged(string oldName, string newName)
        {
            if( _parent != null )
            {
                _parent.RegisterNameAlias( newName, oldName, this );
            }
        }

	    [Browsable( false )]
	    public string DefinitionName
	    {
		    get { return definition.Name; }
	    }

        /// <summary>
        /// The name error is captured before the change so the parent sees only transitions. None →
        /// error sets a Name error, error → none clears it, and a change from one error to another
        /// reports nothing. The event is raised for "Name", not "InstanceName".
        /// </summary>
        [Obfuscation(Exclude = true)]
        public virtual string InstanceName
        {
            get { return instanceName; }
            set
            {
                var oldError = GetNameError();
                var oldName = instanceName;
                if( !InstanceNameChanging(oldName, value) ) return;
                instanceName = value;
                InstanceNameChanged(oldName, instanceName);
                // let listeners know that we changed.
                RaisePropertyChanged( "Name" );

                if( _parent != null )
                {
                    var newError = GetNameError();
                    if( oldError == null && newError != null )
                        _parent.SetPropertyError( this, "Name" );
                    else if( oldError != null && newError == null )
                        _parent.ClearPropertyError( this, "Name" );
                }
            }
        }

        /// <summary>
        /// When false, PropertyUpdating submits nothing to the project's search results.
        /// </summary>
        protected virtual bool SubmitPropertiesForSearch
	    {
		    get { return true; }
	    }

        /// <summary>
        /// Unlike the InstanceName setter, this always sets or clears the parent's Name error from
        /// the current state.
        /// </summary>
        public void UpdateNameErrorState()
        {
            if( _parent == null ) return;
            if( GetNameError() != null )
                _parent.SetPropertyError( this, "Name" );
            else
                _parent.ClearPropertyError( this, "Name" );
        }

    #endregion // Name Stuff

        /// <summary>
        /// The marker makes Description eligible as an additional property when a definition's
        /// AdditionalPropertiesForSpreadsheetInstanceType is this class or a subclass. The setter
        /// raises PropertyChanged even for an unchanged value.
        /// </summary>
        [Dorvetec.Containers.AdditionalPropertyBagInstanceTypeListProperty]
        [Obfuscation(Exclude=true)]
        [Category(GeneralCategory)]
        public virtual string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                // let listeners know that we changed.
                RaisePropertyChanged( "Description" );
            }
        }

        /// <summary>
        /// Syntax is checked first. The parent and availability checks are skipped when the new
        /// name matches the current one under either the ignore-case or ignore-spaces comparison,
        /// so a change in spelling only is not rejected as a clash with itself. The message
        /// receives the first failure's text.
        /// </summary>
        protected bool ValidateName( string name, bool useimpliclmencspec, ref string message )
        {
            if( !NameValidator.IsValidName( name, useimpliclmencspec, ref message, false ) )
            {
                return false;
            }

            if ( !StringExtensions.IsSameIgnoreCaseAlt( InstanceName, name ) && !StringExtensions.EqualsIgnoringSpaces( InstanceName, name ) )
            {
                if( _parent != null && !_parent.IsValidIdentifier( name, ref message ) )
                {
                    return false;
                }

                if( !IsNameAvailable( name, ref message ) )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// With no parent any name counts as available.
        /// </summary>
        bool IsNameAvailable( string name, ref string message )
        {
            return _parent == null || _parent.IsValidIdentifier( name, ref message );
        }

        /// <summary>
        /// Either a derived name or CaresAboutNameError being false makes GetNameError report no
        /// error.
        /// </summary>
        protected virtual bool IsDerivedName{ get { return false; } }
        protected virtual bool CaresAboutNameError{ get { return true; } }

        /// <summary>
        /// Returns null for no error, otherwise the first message found: invalid syntax, then any
        /// non-null text from the parent's Translate of the name, then a failed availability check.
        /// </summary>
        protected string GetNameError()
        {
            if( IsDerivedName || !CaresAboutNameError )
                return null;

            var message = string.Empty;
            if( ! NameValidator.IsValidName( InstanceName, ref message ) )
                return message;

            if( _parent != null )
            {
                var other = _parent.Translate(InstanceName);
                if (other != null)
                {
                    return other;
                }
            }

            return !IsNameAvailable(InstanceName, ref message) ? message : null;
        }

        public override string ToString()
        {
            return InstanceName;
        }

        /// <summary>
        /// Ignores pgClass; every group class maps to the single row.
        /// </summary>
        public virtual TableRow GetPropertyGroupInstance(Dorvetec.PropertyGroupClass pgClass)
        {
            return propertyGroup;
        }

        /// <summary>
        /// Property instances are destroyed before the instance leaves the definition's list; the
        /// parent link is left as it is.
        /// </summary>
        public virtual void DestroyInstance()
        {
            foreach( var prop in propertyGroup.GetInstances() )
            {
                prop.DestroyInstance();
            }

            if( !definition.IsJustAFactory )
            {
                definition.GetInstances().Remove( this );
            }
        }

    #region Property Overrides
        /// <summary>
        /// Copies this instance's row values into the given instance's row, passing -1 as the row
        /// index.
        /// </summary>
        public void AddInstanceToGroup( ObjectInstance instance )
        {
            this.AddInstanceToGroupAt( instance, -1, false, null );
        }

        public void AddInstanceToGroupAt( ObjectInstance obj, int rowIndex, bool deletedRow = false, Func<PropertyInstance,PropertyInstance,bool> cloner = null )
        {
            if( obj == null ) throw new System.ArgumentNullException();
            propertyGroup.CopyValuesTo( obj.propertyGroup, rowIndex, deletedRow, cloner );
        }

        /// <summary>
        /// Copies values from the given instance's row into this one; a null argument throws
        /// NullReferenceException on the field access.
        /// </summary>
        public void RemoveInstanceFromGroup( ObjectInstance instance )
        {
            propertyGroup.CopyValuesFrom( instance.propertyGroup );
        }
    #endregion // Property Overloads

    #region IXMLData Implementation
        public virtual string GetGridObjectClassName()
        {
            return definition.Name + " Instance";
        }

        public virtual string GetGridObjectDescription()
        {
            return definition.Description;
        }

        public virtual string GetGridObjectInstanceName()
        {
            return InstanceName;
        }

        /// <summary>
        /// Works like the definition's version, but per property instance and with each item's lock
        /// flag taken from its definition.
        /// </summary>
        public virtual TreeItemList GetGridPropertyItemList( TreeItemList collection, ObjectDefinition factory )
        {
            foreach( var prop in propertyGroup.GetInstances() )
            {
                var i = prop.GetGridItemProperties( propertyGroup.Accessor );
                if ( i != null )
                {
                    if( prop.GetDefinition().ParentProperty != null )
                    {
                        i.SetParent( collection.Find( item => item.Name == prop.GetDefinition().ParentProperty.Name ) );
                    }
                    else
                    {
                        i.SetParent( collection.FindOrAdd( i.SourceKey() ) );
                        i.SetNew( i.Parent() != null );
                    }
                    i.SetLocked( prop.GetDefinition().IsLocked() );

                    collection.Add( i );
                }
                else
                {
                    // When the property yields no single item, it fills a scratch list with
                    // several. Items that already have a parent keep it; the others are attached
                    // by the same rules as above.
                    var items = new TreeItemList();
                    prop.AlternateGetGridItemProperties( propertyGroup.Accessor, items );
                    foreach ( TreeItem item in items )
                    {
                        if( item.Parent() == null )
                        {
                            if( prop.GetDefinition().ParentProperty != null )
                            {
                                item.SetParent( collection.Find( item2 => item2.Name == prop.GetDefinition().ParentProperty.Name ) );
                            }
                            else
                            {
                                item.SetParent( collection.FindOrAdd( item.SourceKey() ) );
                                item.SetNew( item.Parent() != null );
                            }
                        }
                        item.SetLocked( prop.GetDefinition().IsLocked() );
                        collection.Add( item );
                    }
                }
            }

            return collection;
        }
    #endregion // IXMLData Implementation

    #region Property Information Changing
        /// <summary>
        /// Runs only when the parent has a coordinator that treats the parent as its object
        /// definition and a project exists. A repeat-group field is indexed under its owning row
        /// instead of this instance.
        /// </summary>
        public virtual void PropertyUpdating( PropertyInstance prop )
        {
            if( _parent != null && _parent.Coordinator != null && _parent.Coordinator.IsObjectDefinition( _parent ) && _parent.Coordinator.Project != null )
            {
                if( SubmitPropertiesForSearch )
                {
                    var obj = prop.GetDefinition().IsRepeatGroupField() ? prop.OwningRow as ISearchableItem : this;
                    _parent.Coordinator.Project.GetSearchResults().SetSearchItem( obj, prop, _parent.Coordinator );
                }
            }
        }

        /// <summary>
        /// Raises change events for the name and display name; handleValue and restoreHandle are
        /// unused here and no restore handle is returned.
        /// </summary>
        public virtual object PropertyUpdated( PropertyInstance propertyInstance, bool handleValue, object restoreHandle )
        {
            NotifyPropertyChanged( propertyInstance.Name, propertyInstance.DisplayName );
            return null;
        }
    #endregion // Property Information Changing

        [SuppressMessage( "Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Property" )]
        private PropertyInstance FindProperty( string name )
        {
            return propertyGroup.FindProperty( name, true );
        }

    #region IPropertyEvaluator
        [SuppressMessage( "Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Property" )]
        public TextValue GetStoredValue( string name )
        {
            return propertyGroup.GetStringValue( name );
        }

        public void SetStoredValue( string name, TextValue instrProp )
        {
            propertyGroup.Set( name, instrProp );
        }

        /// <summary>
        /// Null means the property keeps its own default.
        /// </summary>
        public virtual string GetDefaultValueOverrideFor( PropertyInstance prop )
        {
            return null;
        }
    #endregion // IPropertyEvaluator

    #region IAutoCompleteProvider Members
        public virtual IAutoCompleteProvider GetAutoCompleteObject( string iidkeyword, AutoCompleteOptions context, global::Storage.ObjectDefinition factory )
        {
            return definition.GetAutoCompleteObject( iidkeyword, context, factory );
        }

        /// <summary>
        /// Takes the definition's choices, then drops those HasDefaultValue flags; the
        /// null-conditional guards only the removal.
        /// </summary>
        public virtual void GetAutoCompleteChoices( List<AutoCompleteChoice> choices_, AutoCompleteOptions context, global::Storage.ObjectDefinition factory )
        {
            definition.GetAutoCompleteChoices( choices_, context, factory );
            choices_?.RemoveAll( HasDefaultValue );
        }

        /// <summary>
        /// Judged by its code, this flags a choice only when it has priority 0, as the definition
        /// gives property choices, and its label names a property in this row that is not visible.
        /// Such hidden properties are removed from auto-complete.
        /// </summary>
        bool HasDefaultValue( AutoCompleteChoice item )
        {
            if ( item.GetPriority( ) == 0 )
            {
                var prop = propertyGroup.FindProperty( item.GetLabel( ), true );
                if ( prop != null && ! prop.IsVisible() )
                {
                    return true;
                }
            }

            return false;
        }

    #endregion

    #region Updating Members
        // Event to notify listeners that something has changed.
        public event PropertyChangedEventHandler PropertyChanged;

        // Passing null for the prop names indicates a blanket change for all properties
        public void NotifyAllPropertiesChanged()
        {
            // Raising with null sends one event, because name and display name are equal.
            RaisePropertyChanged( null );
        }

        protected void RaisePropertyChanged( string name )
        {
            NotifyPropertyChanged( name, name );
        }

        /// <summary>
        /// When the display name differs, a second event carries it: "MaxRate" with "Max Rate"
        /// raises both. Validation dirtying and the Experiment2 call run even with no subscribers.
        /// For Experiment2 the instance is passed as a ScenarioInstance, which is null for any
        /// other type.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string name, string displayName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
                if (name != displayName)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(displayName));
                }
            }
            MarkSpareParentValidationsAsDirty( );

            if (definition is Experiment2)
            {
                ((definition as Experiment2)!).NotifyScenarioChanged((this as ScenarioInstance));
            }

        }

	    /// <summary>
	    /// Every repeat-group hook marks validation dirty. Removing a row passes the row to the
	    /// parent's OnExperimentChanged; clearing passes the group's rows to OnExperimentStarted,
	    /// and a finished clear passes them to OnExperimentStopped.
	    /// </summary>
	    public virtual void NotifyRepeatGroupRowInserted( RepeatGroup repeatGroup, TableRow rules, int rowIndex, object restoreHandle )
	    {
		    MarkSpareParentValidationsAsDirty();
	    }

	    /// <summary>
	    /// Returns the restore handle; the base version has none.
	    /// </summary>
	    public virtual object NotifyRepeatGroupRowRemoving( RepeatGroup repeatGroup, TableRow rules )
	    {
		    return null;
	    }

	    public virtual void NotifyRepeatGroupRowRemoved( RepeatGroup repeatGroup, TableRow rules )
	    {
            MarkSpareParentValidationsAsDirty();
            if (_parent == null) return;
				_parent.OnExperimentChanged( rules );
	    }

	    public virtual void NotifyRepeatGroupClearing( RepeatGroup repeatGroup )
	    {
            MarkSpareParentValidationsAsDirty();
            if (_parent == null) return;
				_parent.OnExperimentStarted( repeatGroup.Rows );
	    }

	    public virtual void NotifyRepeatGroupCleared( RepeatGroup repeatGroup )
	    {
            MarkSpareParentValidationsAsDirty();
            if (_parent == null) return;
				_parent.OnExperimentStopped( repeatGroup.Rows );
	    }

        /// <summary>
        /// Validation is marked dirty only when the parent's coordinator treats the parent as its
        /// object definition.
        /// </summary>
        private void MarkSpareParentValidationsAsDirty()
        {
            if( _parent != null && _parent.Coordinator != null && _parent.Coordinator.IsObjectDefinition( _parent ) )
            {
                _parent.ApplyChanges( global::Storage.ObjectDefinition.ChangeFlags.Validation );
            }
        }

	    /// <summary>
	    /// Compares object identity with the parent, so with no parent it is true only for a null
	    /// argument.
	    /// </summary>
	    public virtual bool IsOwnedBy( ObjectDefinition ownerSpareItem )
	    {
		    return ReferenceEquals( _parent, ownerSpareItem );
	    }
	#endregion // Updating Members

    #region IXMLData Members
        public void WriteXml( XmlWriter writer, ItemsDocumentWriter args )
        {
            propertyGroup.WriteXml( writer, args );
        }

        public bool ReadXml( XmlReader reader, XmlReadContext args)
        {
            return propertyGroup.ReadXml( reader, args );
        }
    #endregion // IXMLData Members

    #region IProjectObject Members (SpecialItems, Elements, ObjectTypes)

		[Browsable( false )]
        public string ObjectName
        {
            get
            {
                return InstanceName;
            }
            // Null or blank names, and names failing ValidateName, are dropped without feedback
            // and the message is discarded. The license spec built from the definition's context
            // decides whether non-standard names pass. The InstanceName setter can still veto.
            set
            {
                if( value == null || string.IsNullOrEmpty( value.Trim( ) ) )
                    return;

                var spec = Schedules.LicenseManager.Create( definition.Context );
                var message = string.Empty;

                if( !ValidateName( value, spec.AllowsNonStandardNames(), ref message ) )
                    return;

                InstanceName = value;
            }
        }

        [Browsable( false )]
        GalteZa.IProperties GalteZa.IPropertyObject.Properties { get { return propertyGroup; } }
    #endregion // IProjectObject Members (SpecialItems, Elements, ObjectTypes)

        public virtual void PostCompileCheck( PropertyInstance propertyInstance, string y, ref string z )
	    {
	    }

	    internal virtual bool IsVisible( PropertyInstance prop )
	    {
		    return true;
	    }

	    /// <summary>
	    /// Prefers the coordinator's name, then the parent's own name; null without a parent.
	    /// </summary>
	    public string ProjectItemName()
	    {
		    if( _parent != null )
		    {
			    return _parent.Coordinator != null ? _parent.Coordinator.Name : _parent.Name;
		    }
		    return null;
	    }

	    public string ItemName()
	    {
		    return InstanceName;
	    }

	    public virtual string ItemTypeName()
	    {
		    return GetGridObjectClassName();
	    }

        /// <summary>
        /// The two search keys are matched by reference; a PropertyInstance key maps to its
        /// definition's name, and any other key gives null.
        /// </summary>
        public virtual string GetNameForKey( object key )
        {
            if( key == SearchResultSet.NameKey )
                return "Name";
            else if( key == SearchResultSet.DescriptionKey )
                return "Description";

            var pi = key as PropertyInstance;
            return pi != null ? pi.GetDefinition().Name : null;
        }

        /// <summary>
        /// Same mapping, but a property's name is its display name in the definition's root group.
        /// </summary>
        public virtual string GetDisplayNameForKey( object key )
        {
            if( key == SearchResultSet.NameKey )
                return "Name";
            else if( key == SearchResultSet.DescriptionKey )
                return "Description";

            var pi = key as PropertyInstance;
            return pi != null ? pi.GetDefinition().GetDisplayName( definition.GetRootPropertyGroup() ) : null;
        }

        public virtual string SearchableValueFor( object key )
        {
            if( key == SearchResultSet.NameKey )
                return InstanceName;
            else if( key == SearchResultSet.DescriptionKey )
                return Description;

            var pi = key as PropertyInstance;
            return pi != null ? pi.RawValue : null;
        }

        /// <summary>
        /// The name is always submitted. The description is submitted only when this instance
        /// belongs to the session's object definition. Then each property is offered through the
        /// visitor.
        /// </summary>
        public virtual void SubmitToSearch( ISearchItemReceiver search, ModelSession dep )
        {
            search.SetSearchItem( this, SearchResultSet.NameKey, dep );
            if( IsOwnedBy( dep.GetObjectDefinition() ) )
            {
                search.SetSearchItem( this, SearchResultSet.DescriptionKey, dep );
            }

            propertyGroup.VisitProperties<SearchItemVisitor>( new SearchItemVisitor( this, propertyGroup, search, dep ) );
        }
        /// <summary>
        /// Submits a property only if its definition is visible. A repeat-group field is checked
        /// against its own row's rules.
        /// </summary>
        private readonly struct SearchItemVisitor : TableRow.IPropertyVisitor
        {
            public SearchItemVisitor( ObjectInstance instance, TableRow row, ISearchItemReceiver receiver, ModelSession session ){ Instance = instance; Row = row; Receiver = receiver; Session = session; }
            private ObjectInstance Instance { get; }
            private TableRow Row { get; }
            private ISearchItemReceiver Receiver { get; }
            private ModelSession Session { get; }
            public void Visit( PropertyInstance pro )
            {
                var tiaRules = Row.Accessor;
                // For fields of a repeating property, visibility is judged against their own
                // row's rules instead of this row's.
                if( pro.GetDefinition().IsRepeatGroupField() ) tiaRules = pro.OwningRow.Accessor; 
                if( pro.GetDefinition().IsVisibleIn( tiaRules ) )
                {
                    Receiver.SetSearchItem( Instance, pro, Session );
                }
            }
        }

	    public bool IsAReferenceProperty( string propName )
	    {
		    return propertyGroup.IsAReferenceProperty(propName);
	    }

	    /// <summary>
	    /// True when the definition's root group has a property of that name, whatever this
	    /// instance's current value is.
	    /// </summary>
	    public virtual bool CanBeReferenceProperty( string propName )
	    {
		    return definition.GetRootPropertyGroup().FindProperty( propName, FactoryFlag.Flag0 ) != null;
	    }

	    public IEnumerable<string> ReferencePropertyChoicesFor( string propName )
	    {
		    return propertyGroup.ReferencePropertyChoicesFor( propName );
	    }

	    public string GetReferenceStringValueFor( string propName )
	    {
		    return propertyGroup.GetReferenceStringValueFor( propName );
	    }

	    public bool IsAMultilineProperty(string propertyName)
	    {
		    return propertyGroup.IsAMultilineProperty(propertyName);
	    }

	    public object GetDefaultValueFor(string memberName)
	    {
		    return propertyGroup.GetDefaultValueFor(memberName);
	    }

	    public bool GetShowNonDefaultedValuesDifferently()
	    {
		    return true;
	    }

	    internal virtual void GetAdditionalItemProperties( PropertyDescriptorCollection properties, RowBindingList pi )
	    {
	    }

	    internal virtual string GetErrorFor(TableRow forInstance, string propertyName)
	    {
            return null;
	    }

	    internal virtual object GetAdditionalDetailsFor( TableRow sg, string name )
	    {
		    return null;
	    }

	    public virtual bool ShouldAlwaysWriteOutPropertyValue( PropertyInstance propertyInstance )
	    {
		    return false;
	    }

	    internal virtual void NotifyInsertingIntoRepeatGroup( RepeatGroup repeatGroup, object newSelection )
	    {
	    }

	    internal virtual object NotifyInsertedIntoRepeatGroup( RepeatGroup repeatGroup )
	    {
		    return null;
	    }

	    internal virtual void NotifyRemovingFromRepeatGroup( RepeatGroup repeatGroup, TableRow rgRules, object restoreHandle )
	    {
            rgRules.Accessor.NotifyInstanceRemoved();
	    }

	    internal virtual object NotifyRemovedFromRepeatGroup( RepeatGroup repeatGroup )
	    {
		    return null;
	    }

	    internal virtual void NotifySwappingInRepeatGroup( RepeatGroup repeatGroup, int fromRowIndex, int toRowIndex )
	    {
	    }

	    internal virtual void NotifySwappedInRepeatGroup( RepeatGroup repeatGroup )
	    {
	    }

	    internal virtual bool GetUnitTypeOfInstance( NumericProperty p, out Dorvetec.DorvetecEnums.UnitType z )
	    {
		    z = default( Dorvetec.DorvetecEnums.UnitType );
		    return false;
	    }

	    internal virtual bool ShowsProperty(PropertyInstance propertyInstance)
	    {
		    return true;
	    }

        /// <summary>
        /// A non-null result from StripUnitsSuffix means propName named a units column. That column
        /// is editable only for a visible, unitized numeric base property with a set unit type and
        /// no reference. Other names follow their property's visibility. A name that matches
        /// neither case falls back to the additional-property check, which expects the
        /// "__Additional" form.
        /// </summary>
        public virtual bool FieldIsEditable(string propName)
        {
            var impliedPropName = UnitHelper.StripUnitsSuffix(propName);
            if (impliedPropName != null)
            {
                if (propertyGroup.Find( i => i.Name == impliedPropName, FactoryFlag.Flag0) is UnitizedNumericProperty impliedProp)
                {
                    return impliedProp.IsVisible() && impliedProp.GetUnitType() != default && !impliedProp.IsAReference();
                }
            }
            else
            {
                var prop = propertyGroup.Find(i => i.Name == propName, FactoryFlag.Flag0);
                if( prop != null )
                {
                    return prop.IsVisible();
                }
            }
            if (definition != null && definition.HasAdditionalProperty(propName))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only repeating properties have captions. The value at the definition's PropertyIndex is
        /// used when it is a reference, and its raw text is returned.
        /// </summary>
        public string GetCaptionFor(string propName)
        {
            if (definition.GetRootPropertyGroup().FindProperty( propName, FactoryFlag.Flag0) is RepeatingPropertyDefinition refProp)
            {
                var caption = propertyGroup[refProp.PropertyIndex];
                if (caption != null && caption.IsAReference())
                    return caption.RawValue;
            }
            return null;
	    }

	    /// <summary>
	    /// These load and binding hooks do nothing or return null here; subclasses supply upgrade
	    /// and lookup behaviour.
	    /// </summary>
	    public virtual void LoadOldDefaultValuesForLoadFrom( XmlReadContext args )
	    {
	    }

	    public virtual void DoVersionUpgrade( XmlReadContext loadingDataArgs )
	    {
	    }

	    public virtual PropertyInstance GetPropertyForLoad( string name, XmlReadContext loadingDataBeingHandled )
	    {
		    return null;
	    }

	    public virtual PropertyInstance GetPropertyForBinding( string key )
	    {
		    return null;
	    }
    }
}
