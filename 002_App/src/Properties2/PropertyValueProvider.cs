/*
 * Base for grid objects that read and write add-in property values across two layers: a user store
 * and an optional default store, both supplied by subclasses. Reads fall back from the user layer
 * to the default layer. Writes always go to the user store, and clearing a value removes it so the
 * default shows through. The class also acts as IDefaultValueProvider so the grid can display
 * inherited values.
 */
using GalteZa;
using GalteZa.Extensions;
using System.ComponentModel;
using ModelHelpers;

namespace Properties2
{
	internal abstract class PropertyValueProvider : INotifyPropertyChanged, ComponentExtensions.IDefaultValueProvider
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public object GetPropertyValue(AddInPropertyBase property)
		{
			object value;
			// A name missing from the user store, or stored as null, is looked up in the default
			// store instead. If that lookup also fails, null is returned. The user store itself
			// must not be null.
			if ((GetUserAddInPropertyValues ().GetValues () == null || !PropertyValueStore.TryGetMaskedValue(GetUserAddInPropertyValues ().GetValues (), property.Name, property.ValueShouldBeEncrypted, out value) || value == null) 
				&& !PropertyValueStore.TryGetMaskedValue (GetDefaultUserAddInPropertyValues()?.GetValues (), property.Name, property.ValueShouldBeEncrypted, out value))
				return null;
			return value;
		}

		public void SetPropertyValue(AddInPropertyBase propSchema, object value)
		{
			var userStorageValue = this.GetUserAddInPropertyValues ();
			// With no default layer, even an empty value is stored as given. With one, null or ""
			// removes the entry so the default is inherited.
			if (this.GetDefaultUserAddInPropertyValues() == null)
				PropertyValueStore.SetValue (userStorageValue.GetValues (), propSchema.Name, propSchema.ValueShouldBeEncrypted, value);
			else if (IsEmptyValue(value))
				userStorageValue.GetValues ().Remove (propSchema.Name);
			else
				PropertyValueStore.SetValue (userStorageValue.GetValues (), propSchema.Name, propSchema.ValueShouldBeEncrypted, value);
			// The change is raised on the store, not on this provider, after every write.
			userStorageValue.RaisePropertyChanged (propSchema.Name);
		}


		/// <summary>
		/// Returns true only for null and the empty string. Whitespace and non-string values such
		/// as 0 count as set.
		/// </summary>
		private static bool IsEmptyValue(object value)
		{
			if (value != null)
			{
				var str = value as string;
				return str != null && string.IsNullOrEmpty(str);
			}
			return true;
		}

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke (this, new PropertyChangedEventArgs(propertyName));
		}

		#region IDefaultValueProvider interface
		/// <summary>
		/// Values inherited from the 'default' configuration
		/// </summary>
		public object GetDefaultValueFor(string propertyName)
		{
			var defaults = GetDefaultUserAddInPropertyValues ();
			// The raw stored value is returned, without the decryption step GetPropertyValue
			// passes through TryGetMaskedValue.
			if (defaults != null && defaults.GetValues ().TryGetValue (propertyName, out var v))
				return v;

			return null;
		}

		public bool GetShowNonDefaultedValuesDifferently()
		{
			return true;
		}
		#endregion IDefaultValueProvider interface

		protected abstract PropertyValueStore           GetUserAddInPropertyValues();
		protected abstract PropertyValueStore GetDefaultUserAddInPropertyValues();
		public abstract INamedDorvetecCollection<IAddInPropertyValue> GetUserAddInPropertyValuesWithDefaults();
	}
}
