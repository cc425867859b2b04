/*
 * Keeps an entity's add-in property values in a dictionary keyed by property name. Values marked
 * for encryption are wrapped so the grid shows them masked and XML stores them encrypted.
 * PropertyValueStore is built from a definition collection, optionally seeded with converted
 * defaults, or loaded with FromXml. AddGridItems creates one PropertyEditorAdapter per definition;
 * each adapter reads and writes the store's dictionary and raises PropertyChanged on the store.
 * Other code reads values through PropertyValueCollection (one store plus a scenario) or
 * MergedPropertyValues (one store laid over a fallback store), both of which hand out
 * AddInPropertyValue objects built from a name, the store and the scenario.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.ComponentModel;
using GalteZa;
using GalteZa.Extensions;
using Dorvetec;
using AddInLoading;
using AllocationModel;
using App.Experiments;
using Bindings;
using ComponentExtensions;
using Constraints;
using PropertyGrid;
using PropertyGrid2;
using Storage;
using Tables;
using ValueProviders;
using Xml;
using IFileDialogSettings = PropertyGrid2.IFileDialogSettings;

namespace ModelHelpers
{
	/// <summary>
	/// The event from INotifyPropertyChanged is raised through RaisePropertyChanged, which the grid
	/// adapter calls after each accepted edit; the separate elementChanged handler list is only
	/// reached through RaiseChanged.
	/// </summary>
	internal class PropertyValueStore : INotifyPropertyChanged
	{
		#region private variables

		private readonly AddInPropertyCollection _definitionForThis;
		private readonly Storage.ObjectDefinition _objectDefinition;
		private readonly ProjectInfo _project;
		private readonly IAddInDataCache _entityDataCache;
		/// <summary>
		/// Each entry holds a plain value, an EncryptedValue wrapper, or null. Keys use the default
		/// case-sensitive string comparer, so "Port" and "port" are two entries.
		/// </summary>
		private readonly Dictionary<string, object> _propertyValues;

		/// <summary>
		/// Element names shared by WriteXml and the read path; changing either one means saved
		/// files written under the old names will not be read back.
		/// </summary>
		private const string AddInPropertyValueCollectionXMLString = "AddInPropertyValues";
		private const string AddInPropertyValueXMLString = "AddInPropertyValue";

		private PropertyChangedEventHandler propertyChanged;
		/// <summary>
		/// Has no public event; handlers are attached through AddChangedHandler and
		/// RemoveChangedHandler.
		/// </summary>
		private EventHandler elementChanged;
		#endregion

		#region constructor
		public PropertyValueStore(
			AddInPropertyCollection definitionForThis,
			IAddInDataCache entityDataCache,
			Storage.ObjectDefinition objectDefinition,
			ProjectInfo project,
			bool fillWithDefaultPropertyValues )
		{
			_propertyValues = new Dictionary<string, object>();
			_definitionForThis = definitionForThis;
			_entityDataCache = entityDataCache;
			_objectDefinition = objectDefinition;
			_project = project;

			// Seeding happens only when asked for and a definition is present. Each default is
			// converted to the declared value type, so a default of "1.5" on a double property is
			// stored as 1.5. A default that cannot be converted makes Convert.ChangeType throw
			// from the constructor.
			if( fillWithDefaultPropertyValues && definitionForThis != null )
				foreach( var definition in definitionForThis.GetProperties() )
				{
					object value = Convert.ChangeType( definition.DefaultValue, definition.GetValueType() );
					if( definition.ValueShouldBeEncrypted )
						value = new EncryptedValue( value?.ToString() );
					this.GetValues()[definition.Name] = value;
				}
		}
		#endregion

		/// <summary>
		/// Returns a new view on each call, and the view reads through to this store, so later
		/// changes show up in it.
		/// </summary>
		public INamedDorvetecCollection<IAddInPropertyValue> GetScenarioValues( ObjectInstance scenario )
		{
			return new PropertyValueCollection( this, scenario );
		}

		private AddInPropertyCollection Definition => _definitionForThis;
		private Storage.ObjectDefinition ObjectDefinition => _objectDefinition;
		private ProjectInfo Project => _project;
		/// <summary>
		/// Only plain strings are checked for template tokens; EncryptedValue entries and
		/// non-string values never count.
		/// </summary>
		public bool HasStringReference() {
			foreach (var pv in this.GetValues().Values)
			{
				if (pv is string && TemplateExpander.ContainsToken((string)pv)) {
					return true;
				}
			}
			return false;
		}

		public IAddInDataCache GetDataCache() => _entityDataCache;
		public Dictionary<string, object> GetValues() => _propertyValues;

		#region HelperClasses
		/// <summary>
		/// Holds the plain text in memory. Only WriteXml encrypts it (through
		/// ModelSession.Encrypt), and the masking helpers show it as "***".
		/// </summary>
		public class EncryptedValue
		{
			private readonly string _value;

			public EncryptedValue(string val) { _value = val; }

			public string GetValue() => _value;
		}

		/// <summary>
		/// Created per definition in each AddGridItems call. It reads from the owner's dictionary
		/// first and then the default store's dictionary, and it writes only to the owner's
		/// dictionary.
		/// </summary>
		private class PropertyEditorAdapter : IGridPropertyItem, IFileDialogSettings, IXmlSchemaProvider, IFlagged
		{
			private readonly AddInPropertyBase _definition;
			private readonly System.Type _propertyType;
			private readonly string _name;
			private readonly Dictionary<string, object> _propertyValues;
			private readonly Dictionary<string, object> _defaultPropertyValues;
			private readonly PropertyValueStore _owner;
			private readonly INamedDorvetecCollection<IAddInPropertyValue> _thisPropVals;
			private readonly INamedDorvetecCollection<IAddInPropertyValue>[] _hierarchicalProperties;
			private readonly bool _encrypted;
			private readonly IAddInDataCache _entityDataCache;
			private readonly Storage.ObjectDefinition _objectDefinition;
			private readonly ProjectInfo _project;
			private readonly Func<BoundTable.RowProvider> _getTargetXSDFunc;

			public PropertyEditorAdapter( AddInPropertyBase definition, Dictionary<string, object> propertyValues, Dictionary<string, object> defaultPropertyValues, PropertyValueStore owner,
				INamedDorvetecCollection<IAddInPropertyValue> thisPropVals, INamedDorvetecCollection<IAddInPropertyValue>[] hierarchicalProperties, IAddInDataCache entityDataCache,
				Storage.ObjectDefinition objectDefinition, ProjectInfo project, Func<BoundTable.RowProvider> getTargetXSDFunc )
			{
				_definition = definition;
				_propertyType = definition.GetValueType();
				_name = definition.Name;
				_propertyValues = propertyValues;
				_defaultPropertyValues = defaultPropertyValues;
				_owner = owner;
				_thisPropVals = thisPropVals;
				_hierarchicalProperties = hierarchicalProperties;
				_encrypted = definition.ValueShouldBeEncrypted;
				_entityDataCache = entityDataCache;
				_objectDefinition = objectDefinition;
				_project = project;
				_getTargetXSDFunc = getTargetXSDFunc;
			}

			private AddInPropertyBase Definition => _definition;

			public System.Type PropertyType => _propertyType;

			public string ErrorText => null;

			/// <summary>
			/// List properties resolve their choices, and file properties their file names, from
			/// this entity's values and the hierarchical values; all other kinds return null.
			/// </summary>
			public string[] DisplayedValuesNeeded()
			{
				if( Definition is ListAddInProperty listProperty )
					return listProperty.ResolveValues( _thisPropVals, _hierarchicalProperties, _entityDataCache, new FileServices( _objectDefinition, null, null, null ) );
				if( Definition is FileAddInProperty fileProperty )
					return fileProperty.ResolveFileNames( _thisPropVals, _hierarchicalProperties, _entityDataCache, _project );
				return null;
			}

			/// <summary>
			/// Only name-value pair properties have children. The child collection starts from the
			/// current text, and edits come back through SetPropertyText into this property's own
			/// value.
			/// </summary>
			public IGridObjectCollection GetChildren()
			{
				if( Definition is NameValuePairsAddInProperty pairsProperty )
					return new PropertyCollection( _owner, pairsProperty, GetProperty()?.ToString(), SetPropertyText );
				return null;
			}

			public System.Drawing.Color GetColor() => System.Drawing.Color.Empty;

			public bool HasValidator() => false;

			public int ImageIndex() => -1;

			public bool IsEnabled() => true;

			public bool IsVisible() => true;

			public void SetEnabled( bool enabled ) { }

			public bool ValidateProperty( object value, ref string error ) => true;

			/// <summary>
			/// A key that is present wins even when its value is null, so the default store is
			/// consulted only when the name is missing. The result is masked: an encrypted property
			/// shows "***", or an empty string when blank.
			/// </summary>
			public object GetProperty()
			{
				if( PropertyValueStore.TryGetMaskedValue( _propertyValues, _name, _encrypted, out object value ) )
					return value;
				if( PropertyValueStore.TryGetMaskedValue( _defaultPropertyValues, _name, _encrypted, out object defaultValue ) )
					return defaultValue;
				return null;
			}

			/// <summary>
			/// An input that cannot be converted, such as "abc" for a double property, is dropped
			/// quietly and no event is raised. SetValue runs before the event so that handlers see
			/// the new value.
			/// </summary>
			public void SetProperty( object value )
			{
				object converted = null;
				try
				{ converted = Convert.ChangeType( value, PropertyType ); }
				catch( Exception )
				{ return; }
				PropertyValueStore.SetValue( _propertyValues, _name, _encrypted, converted );
				_owner.RaisePropertyChanged( _name );
			}

			public GridValueKind Type
			{
				get
				{
					if( Definition is FileAddInProperty )
						return GridValueKind.Kind1;
					if( Definition is FilesLocationAddInProperty )
						return GridValueKind.Kind2;
					return GridValueKind.Kind0;
				}
			}

			/// <summary>
			/// File properties derive their folder from related values; a files-location property
			/// opens at its own current value, which may come from the default store.
			/// </summary>
			public string InitialDirectory
			{
				get
				{
					if( Definition is FileAddInProperty fileProperty )
						return fileProperty.ResolveFolder( _thisPropVals, _hierarchicalProperties, _entityDataCache, _project );
					if( Definition is FilesLocationAddInProperty )
						return GetProperty()?.ToString();
					return null;
				}
			}

			public string Filter
			{
				get
				{
					if( Definition is FileAddInProperty fileProperty )
						return fileProperty.FileFilter;
					return null;
				}
			}

			/// <summary>
			/// Flags the same multi-line strings that AddGridItems gives the buttonedit feel.
			/// </summary>
			bool IFlagged.IsFlagged()
			{
				return Definition is StringAddInProperty stringProperty && stringProperty.IsMultiLine;
			}

			/// <summary>
			/// When a target provider is present, its Key becomes the description and its Value the
			/// instance name. The XSLT part runs independently of that provider.
			/// </summary>
			public GridObjectInfo GetXmlAndTargetXsd()
			{
				var info = new GridObjectInfo();
				if( Definition is XsltAddInProperty xsltProperty )
					info.SetClassName( xsltProperty.BuildXml( _thisPropVals, _hierarchicalProperties, _entityDataCache ) );
				if( _getTargetXSDFunc != null )
				{
					var target = _getTargetXSDFunc();
					info.SetDescription( target.Key );
					info.SetInstanceName( target.Value );
				}
				return info;
			}

			private void SetPropertyText( string value )
			{
				SetProperty( value );
			}
		}
		#endregion



		#region public functions

		/// <summary>
		/// Yields a new wrapper per key, in the dictionary's order. Adding or removing keys during
		/// enumeration makes the Dictionary enumerator throw InvalidOperationException.
		/// </summary>
		public IEnumerator<IAddInPropertyValue> Enumerate( ObjectInstance scenario )
		{
			foreach( var propName in this.GetValues().Keys )
				yield return CreateValue( propName, scenario );
		}

		private IAddInPropertyValue CreateValue( string name, ObjectInstance scenario )
		{
			return new AddInPropertyValue( name, this, scenario );
		}

		#region behind the scenes functions
		/// <summary>
		/// Missing names give null. Encrypted entries return their held plain text. Strings have
		/// their tokens expanded: each token name is looked up in the scenario's property group, or
		/// in the root instance's group when scenario is null, and resolves to null if neither
		/// exists. Any other value is returned unchanged.
		/// </summary>
		internal object GetValue( string name, ObjectInstance scenario )
		{
			if( this.GetValues().TryGetValue( name, out object propValue ) )
				if (propValue is EncryptedValue encryptedObj)
					return encryptedObj.GetValue();
				else if (propValue is string propValueString)
					return TemplateExpander.Expand(propValueString, (valueName) => 
										   {
											   var element = (scenario ?? ObjectDefinition?.RootInstance)?.propertyGroup.Find(property => StringExtensions.IsSameIgnoreCaseAlt(property.Name, valueName), FactoryFlag.Flag0);
											   return element?.StringValue;
										   }, ObjectDefinition?.Coordinator?.GetRunSettings().GetTruncateTimeZone(), null );
				else
					return propValue;
			return null;
		}

		/// <summary>
		/// Outcomes: a value that is not hidden and not encrypted is returned as is; null gives "";
		/// EncryptedValue("x") gives "***" and EncryptedValue("") gives ""; any other hidden value,
		/// such as "secret" with hideValue true, gives "".
		/// </summary>
		private static object GetValueOrEncryptedPlaceholder(object val, bool hideValue)
		{
			if (!hideValue && !(val is EncryptedValue))
				return val;
			else if (val == null)
				return string.Empty;
			else if (val is EncryptedValue encryptedObj)
			{
				return (string.IsNullOrEmpty(encryptedObj.GetValue()) ? string.Empty : "***");
			}
			else
				return string.Empty;
		}
		/// <summary>
		/// A null dictionary returns false and leaves val null. A found entry is returned masked,
		/// never raw.
		/// </summary>
		public static bool TryGetMaskedValue(Dictionary<string, object> propertyValues, string name, bool hideEncryptedValue, out object val)
		{
			val = null;
			bool found = (propertyValues?.TryGetValue(name, out val) == true);
			if (found && propertyValues != null)
				val = GetValueOrEncryptedPlaceholder(val, hideEncryptedValue);
			return found;
		}

		/// <summary>
		/// Once a key holds an EncryptedValue, later non-null writes are wrapped too, even when
		/// encrypted is false. Writing null stores a plain null and drops the wrapper. A null
		/// dictionary throws.
		/// </summary>
		public static void SetValue(Dictionary<string, object> propertyValues, string name, bool encrypted, object val)
		{
			object oldVal = null;
			propertyValues.TryGetValue(name, out oldVal);
			if (val != null)
			{
				if (encrypted || oldVal is EncryptedValue)
				{ 
					val = new EncryptedValue(val.ToString());
				}
			}
			propertyValues[name] = val;
		}
		
		/// <summary>
		/// Adds one TreeItem per definition and shows the masked value, so secrets appear as "***".
		/// The first matching rule picks the editor feel; the bool and list check runs first, and
		/// anything unmatched uses edit. DisplayName replaces the name only when it is not blank.
		/// </summary>
		internal void AddGridItems(AddInPropertyCollection thisDefinition, TreeItem categoryItem, TreeItemList pgItems, INamedDorvetecCollection<IAddInPropertyValue> thisPropVals, INamedDorvetecCollection<IAddInPropertyValue>[] hierarchicalProperties,
			PropertyValueStore defaultPropertyValues = null, Func<BoundTable.RowProvider> getTargetXSDFunc = null )
		{
			foreach( var definition in thisDefinition.GetProperties() )
			{
				var curValues = this.GetValues();

				var propGrid = new PropertyEditorAdapter( definition, curValues, defaultPropertyValues?.GetValues(), this, thisPropVals, hierarchicalProperties, this.GetDataCache(), ObjectDefinition, Project, getTargetXSDFunc );
				var propValue = propGrid.GetProperty();
				var feel = PropertyGridFeel.edit;
				if( definition.GetValueType() == typeof( bool ) || definition is ListAddInProperty )
					feel = PropertyGridFeel.list;
				else if( definition is FileAddInProperty )
				{
					feel = PropertyGridFeel.buttoneditlist;
				}
				else if( definition is FilesLocationAddInProperty )
				{
					feel = PropertyGridFeel.buttonedit;
				}
				else if( definition is NameValuePairsAddInProperty )
				{
					feel = PropertyGridFeel.buttonedit;
				}
				else if (definition is XsltAddInProperty)
				{
					feel = PropertyGridFeel.buttonedit;
				}
				else if (definition is StringAddInProperty propString && propString.IsMultiLine)
				{
					feel = PropertyGridFeel.buttonedit;
				}
				else if (definition is CredentialAddInProperty)
				{
					feel = PropertyGridFeel.credentialEdit;
				}

				var item = new TreeItem( definition.Name, categoryItem, propValue, definition.DefaultValue, feel, definition.Description, propGrid );
				if (!String.IsNullOrWhiteSpace(definition.DisplayName))
					item.DisplayName = definition.DisplayName;
				pgItems.Add( item );
			}
		}

		/// <summary>
		/// A null name throws ArgumentNullException, and an unknown name returns null. Each call
		/// builds a new wrapper rather than a cached one.
		/// </summary>
		public IAddInPropertyValue FindValue( string name, ObjectInstance scenario )
		{
			if( name == null )
				throw new System.ArgumentNullException( "name" );
			if( this.GetValues().ContainsKey( name ) )
				return CreateValue( name, scenario );
			//This is a read only collection, and reaching here means we failed to find the value, so returning null is proper here.
			return null;
		}
		#endregion
		#endregion

		#region public properties
		/// <summary>
		/// Counts every key, including keys whose value is null.
		/// </summary>
		public int GetCount() => this.GetValues().Count;
		#endregion

		public event PropertyChangedEventHandler PropertyChanged {
			add { this.propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(this.propertyChanged, value); }
			remove { this.propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(this.propertyChanged, value); }
		}

		internal void RaisePropertyChanged(string name)
		{
			if (this.propertyChanged != null)
			{
				this.propertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		internal void RaiseChanged()
		{
			if (this.elementChanged != null)
			{
				this.elementChanged(this, EventArgs.Empty);
			}
		}

		internal void AddChangedHandler( EventHandler value )
		{
			this.elementChanged = (EventHandler)Delegate.Combine(this.elementChanged, value);
		}

		internal void RemoveChangedHandler( EventHandler value )
		{
			this.elementChanged = (EventHandler)Delegate.Remove(this.elementChanged, value);
		}

		/// <summary>
		/// An empty store writes nothing, not even the collection element. Entries are sorted by
		/// key so the output is stable. A blank encrypted value writes neither value attribute, so
		/// it is skipped when read back. Only double, string and bool get a type name; any other
		/// type, EncryptedValue included, writes an empty Type.
		/// </summary>
		public void WriteXml( System.Xml.XmlWriter w )
		{
			if (GetValues().Count > 0)
			{
				w.WriteStartElement(AddInPropertyValueCollectionXMLString);
				foreach( var kvp in this.GetValues().OrderBy(val => val.Key) )
				{
					w.WriteStartElement(AddInPropertyValueXMLString  );
					XmlFormatter.WriteAttributeIfNotEmpty( w, "Name", kvp.Key );

					if (kvp.Value is EncryptedValue encryptedValue)
					{
						if (!string.IsNullOrWhiteSpace(encryptedValue.GetValue()))
						{
							string securedValue = ModelSession.Encrypt(encryptedValue.GetValue(), null);
							XmlFormatter.WriteAttribute(w, "EncryptedValue", securedValue);
						}
					}
					else {
						string value = kvp.Value?.ToString();
						if( value != null )
							XmlFormatter.WriteAttribute( w, "Value", value );
					}
					var t = kvp.Value?.GetType();
					if( t != null )
					{
						string typeStr = string.Empty;
						if( t == typeof( double ) )
							typeStr = "Double";
						else if( t == typeof( string ) )
							typeStr = "String";
						else if( t == typeof( bool ) )
							typeStr = "Boolean";
						XmlFormatter.WriteAttribute( w, "Type", typeStr );
					}

					w.WriteEndElement();
				}
				w.WriteEndElement();
			}
		}

		private bool ReadXml( System.Xml.XmlReader r )
		{
			return XmlFormatter.ReadSimpleElement( r, AddInPropertyValueCollectionXMLString, null, this.ReadXmlInternal );
		}

		/// <summary>
		/// Returns null unless the reader is on the collection element and the read succeeds.
		/// Seeded defaults are set first, and values read from the XML then overwrite them by name.
		/// </summary>
		public static PropertyValueStore FromXml( System.Xml.XmlReader r, AddInPropertyCollection definitionForThis, bool fillWithDefaultPropertyValues, IAddInDataCache entityDataCache, Storage.ObjectDefinition objectDefinition, ProjectInfo project )
		{
			if( r.Name == AddInPropertyValueCollectionXMLString )
			{
				var ret = new PropertyValueStore( definitionForThis, entityDataCache, objectDefinition, project, fillWithDefaultPropertyValues );
				if( ret.ReadXml( r ) )
					return ret;
			}
			return null;
		}

		private bool ReadXmlInternal( System.Xml.XmlReader r ) { return XmlFormatter.ReadSimpleElement( r, AddInPropertyValueXMLString, this.ReadXmlProperty, null ); }

		/// <summary>
		/// Entries without a name are ignored. A non-blank EncryptedValue wins and is decrypted and
		/// wrapped, and Type is ignored. Otherwise the Value is converted using the
		/// case-insensitive Type; a failed conversion, a missing Type or an unknown Type stores
		/// null, so Value="abc" with no Type stores null. An element with neither value attribute
		/// leaves any seeded default in place.
		/// </summary>
		private void ReadXmlProperty( System.Xml.XmlReader r )
		{
			string name = null;
			string value = null;
			string encryptedValue = null;
			string typeName = null;
			XmlFormatter.ReadBoolAttribute( r, "Name", ( v ) => { name = v; } );
			XmlFormatter.ReadBoolAttribute( r, "Value", ( v ) => { value = v; } );
			XmlFormatter.ReadBoolAttribute(r, "EncryptedValue", (v) => { encryptedValue = v; });
			XmlFormatter.ReadBoolAttribute( r, "Type", ( v ) => { typeName = v; } );
			if( string.IsNullOrWhiteSpace( name ) )
				return;
			object val = null;
			if (!string.IsNullOrWhiteSpace(encryptedValue))
			{
				val = new EncryptedValue(ModelSession.Decrypt(encryptedValue, null));
			}
			else if( typeName != null )
			{
				Type type = null;
				if( string.Compare( typeName, "Double", true ) == 0 )
					type = typeof( double );
				else if( string.Compare( typeName, "String", true ) == 0 )
					type = typeof( string );
				else if( string.Compare( typeName, "Boolean", true ) == 0 )
					type = typeof( bool );
				if( type != null )
					if (value != null)
						try
						{ val = Convert.ChangeType(value, type); }
						catch (Exception e) when (e is InvalidCastException || e is OverflowException || e is ArgumentNullException || e is FormatException)
						{ val = null; }
			}
			if (value != null || encryptedValue != null) {
				GetValues()[name] = val;
			}
		}
	}

	/// <summary>
	/// Binds one store to a scenario. Lookups, count and enumeration reflect the store at the
	/// moment of the call.
	/// </summary>
	internal class PropertyValueCollection : INamedDorvetecCollection<IAddInPropertyValue>
	{
		private readonly PropertyValueStore _parent;
		private readonly ObjectInstance _scenario;
		public PropertyValueCollection( PropertyValueStore parent, ObjectInstance scenario )
		{
			_parent = parent;
			_scenario = scenario;
		}

		public PropertyValueStore GetStore() => _parent;
		public ObjectInstance Scenario => _scenario;

		public IAddInPropertyValue this[string name] => this.GetStore().FindValue( name, this.Scenario );

		/// <summary>
		/// Numeric indexing always throws; use a name or enumeration.
		/// </summary>
		public IAddInPropertyValue this[int index] => throw new NotSupportedException( "Indexing by number is not supported. Use foreach() enumeration, or index by string name." );

		public int Count => this.GetStore().GetCount();

		public IEnumerator<IAddInPropertyValue> GetEnumerator()
		{
			return this.GetStore().Enumerate( this.Scenario );
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return this.GetEnumerator(); }
	}

	internal class MergedPropertyValues : INamedDorvetecCollection<IAddInPropertyValue>
	{
		private readonly PropertyValueStore _collection;
		private readonly PropertyValueStore _fallback;
		private readonly ObjectInstance _scenario;
		public MergedPropertyValues( PropertyValueStore collection, PropertyValueStore fallback, ObjectInstance scenario )
		{
			_collection = collection;
			_fallback = fallback;
			_scenario = scenario;
		}

		/// <summary>
		/// A key present in the primary store wins even when its value is null. Otherwise the
		/// fallback's FindValue is used, which gives null when the name is in neither store.
		/// </summary>
		public IAddInPropertyValue this[string name] => this._collection.GetValues().ContainsKey( name ) ? this._collection.FindValue( name, this._scenario ) : this._fallback.FindValue( name, this._scenario );

		public IAddInPropertyValue this[int index] => throw new NotSupportedException( "Indexing by number is not supported. Use foreach() enumeration, or index by string name." );

		/// <summary>
		/// This is the larger of the two counts, not the size of their union: with the primary
		/// holding {a,b} and the fallback holding {b,c} it returns 2, although there are three
		/// names.
		/// </summary>
		public int Count => Math.Max( this._collection?.GetCount() ?? 0, this._fallback.GetCount() );

		/// <summary>
		/// Walks only the fallback's names and substitutes the primary's value where the names
		/// match. Names found only in the primary store are never yielded.
		/// </summary>
		public IEnumerator<IAddInPropertyValue> GetEnumerator()
		{
			var curValues = this._collection.GetScenarioValues( this._scenario ).ToDictionary( x => x.Name );
			foreach( var val in this._fallback.GetScenarioValues( this._scenario ) )
				if( curValues.TryGetValue( val.Name , out IAddInPropertyValue curVal ) )
					yield return curVal;
				else
					yield return val;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return this.GetEnumerator(); }
	}
}
