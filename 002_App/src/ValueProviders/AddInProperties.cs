/*
 * Concrete add-in property kinds and the collection through which an add-in declares them. Each
 * kind fixes its value type and starting default in the base constructor. The list kind also
 * carries fixed items plus a GetValues event that can replace them at resolve time, and the
 * credential kind marks its values for encryption. AddInPropertyCollection creates each kind on
 * request, appends it to one list in call order, and returns it so the caller can set display
 * name, description or kind-specific options.
 */
using System;
using System.Collections.Generic;

namespace ValueProviders
{
	internal class RealAddInProperty : ModelHelpers.AddInPropertyBase, GalteZa.Extensions.IRealAddInProperty, GalteZa.Extensions.IAddInProperty
	{

		/// <summary>
		/// The 0.0 default is a double, the same type the DefaultValue setter would demand.
		/// </summary>
		public RealAddInProperty(string name)
			: base(name, typeof(double), 0.0)
		{
		}

	}

	internal class StringAddInProperty : ModelHelpers.AddInPropertyBase, GalteZa.Extensions.IStringAddInProperty, GalteZa.Extensions.IAddInProperty
	{
		private bool _multiLine;

		public StringAddInProperty(string name)
			: base(name, typeof(string), string.Empty)
		{
		}

		public bool IsMultiLine
		{
			get
			{
				return _multiLine;
			}
			set
			{
				_multiLine = value;
			}
		}
	}

	internal class BooleanAddInProperty : ModelHelpers.AddInPropertyBase, GalteZa.Extensions.IBooleanAddInProperty, GalteZa.Extensions.IAddInProperty
	{
		public BooleanAddInProperty(string name)
			: base(name, typeof(Boolean), false)
		{
		}
	}

	internal class ListAddInProperty : ModelHelpers.AddInPropertyBase, GalteZa.Extensions.IListAddInProperty, GalteZa.Extensions.IAddInProperty
	{
		/// <summary>
		/// Static choices given at construction; ResolveValues offers them first and handlers may
		/// replace them.
		/// </summary>
		private readonly string[] _listItems;

		public ListAddInProperty(string name, string[] listItems)
			: base(name, typeof(string), string.Empty)
		{
			_listItems = listItems;
		}

		public string[] GetListItems()
		{
			return _listItems;
		}

		private EventHandler<GalteZa.Extensions.ListAddInPropertyGetValuesEventArgs> _onGetValues;

		/// <summary>
		/// Add and remove retry with CompareExchange until no other thread changed the delegate
		/// between the read and the write, so concurrent subscriptions are not lost.
		/// </summary>
		public event EventHandler<GalteZa.Extensions.ListAddInPropertyGetValuesEventArgs> GetValues
		{
			add
			{
				EventHandler<GalteZa.Extensions.ListAddInPropertyGetValuesEventArgs> prevHandler;
				EventHandler<GalteZa.Extensions.ListAddInPropertyGetValuesEventArgs> newHandler;
				do
				{
					prevHandler = this._onGetValues;
					newHandler = (EventHandler<GalteZa.Extensions.ListAddInPropertyGetValuesEventArgs>)Delegate.Combine(prevHandler, value);
				} while (System.Threading.Interlocked.CompareExchange(ref this._onGetValues, newHandler, prevHandler) != prevHandler);
			}
			remove
			{
				EventHandler<GalteZa.Extensions.ListAddInPropertyGetValuesEventArgs> prevHandler;
				EventHandler<GalteZa.Extensions.ListAddInPropertyGetValuesEventArgs> newHandler;
				do
				{
					prevHandler = this._onGetValues;
					newHandler = (EventHandler<GalteZa.Extensions.ListAddInPropertyGetValuesEventArgs>)Delegate.Remove(prevHandler, value);
				} while (System.Threading.Interlocked.CompareExchange(ref this._onGetValues, newHandler, prevHandler) != prevHandler);
			}
		}

		/// <summary>
		/// Builds the event args from the caller's context, seeds Values with the static items,
		/// lets each handler replace or edit them in turn, and returns the outcome; a handler that
		/// sets Values to null yields an empty array.
		/// </summary>
		internal string[] ResolveValues(GalteZa.INamedDorvetecCollection<GalteZa.Extensions.IAddInPropertyValue> namedPropertyValues, GalteZa.INamedDorvetecCollection<GalteZa.Extensions.IAddInPropertyValue>[] hierarchicalProperties, GalteZa.Extensions.IAddInDataCache dataCache, GalteZa.IFileServices fileServices)
		{
			GalteZa.Extensions.ListAddInPropertyGetValuesEventArgs listAddInPropertyGetValuesEventArgs = new GalteZa.Extensions.ListAddInPropertyGetValuesEventArgs(namedPropertyValues, hierarchicalProperties, dataCache, fileServices);
			listAddInPropertyGetValuesEventArgs.Values = this.GetListItems();
			// The delegate is read once into a local so an unsubscribe on another thread cannot
			// null it between the check and the call.
			EventHandler<GalteZa.Extensions.ListAddInPropertyGetValuesEventArgs> onGetValues = this._onGetValues;
			if (onGetValues != null)
			{
				onGetValues(this, listAddInPropertyGetValuesEventArgs);
			}
			return listAddInPropertyGetValuesEventArgs.Values ?? new string[0];
		}
	}


	internal class CredentialAddInProperty : ModelHelpers.AddInPropertyBase, GalteZa.Extensions.ICredentialAddInProperty, GalteZa.Extensions.IAddInProperty
	{

		public CredentialAddInProperty(string name)
			: base(name, typeof(string), string.Empty)
		{
		}

		/// <summary>
		/// The base returns false; this kind alone among those here asks for encrypted values.
		/// </summary>
		public override bool ValueShouldBeEncrypted
		{
			get { return true; }
		}

	}
}

namespace ModelHelpers
{
    /// <summary>
    /// Declaration surface for add-in properties; names are not checked, so two properties may
    /// share a name, and the list keeps call order.
    /// </summary>
    internal class AddInPropertyCollection : GalteZa.Extensions.IAddInProperties
    {
        /// <summary>
        /// Returns the live list, so additions made through it or through the Add methods are seen
        /// by every holder.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public System.Collections.Generic.List<AddInPropertyBase> GetProperties()
        {
            return _addInProperties;
        }

        /// <summary>
        /// Each Add method follows the same pattern: construct the kind, append it, and return it
        /// typed as its interface for further setup.
        /// </summary>
        public GalteZa.Extensions.IRealAddInProperty AddRealProperty(string name)
        {
            ValueProviders.RealAddInProperty property = new ValueProviders.RealAddInProperty(name);
            this.GetProperties().Add(property);
            return property;
        }

        public GalteZa.Extensions.IStringAddInProperty AddStringProperty(string name)
        {
            ValueProviders.StringAddInProperty property = new ValueProviders.StringAddInProperty(name);
            this.GetProperties().Add(property);
            return property;
        }

        public GalteZa.Extensions.IBooleanAddInProperty AddBooleanProperty(string name)
        {
            ValueProviders.BooleanAddInProperty property = new ValueProviders.BooleanAddInProperty(name);
            this.GetProperties().Add(property);
            return property;
        }

        public GalteZa.Extensions.IListAddInProperty AddListProperty(string name, string[] values)
        {
            ValueProviders.ListAddInProperty property = new ValueProviders.ListAddInProperty(name, values);
            this.GetProperties().Add(property);
            return property;
        }

        public GalteZa.Extensions.ICredentialAddInProperty AddCredentialProperty(string name)
        {
            ValueProviders.CredentialAddInProperty property = new ValueProviders.CredentialAddInProperty(name);
            this.GetProperties().Add(property);
            return property;
        }

        public GalteZa.Extensions.IFilesLocationAddInProperty AddFilesLocationProperty(string name)
        {
            ValueProviders.FilesLocationAddInProperty property = new ValueProviders.FilesLocationAddInProperty(name);
            this.GetProperties().Add(property);
            return property;
        }

        public GalteZa.Extensions.IFileAddInProperty AddFileProperty(string name)
        {
            ValueProviders.FileAddInProperty property = new ValueProviders.FileAddInProperty(name);
            this.GetProperties().Add(property);
            return property;
        }

        public GalteZa.Extensions.INameValuePairsAddInProperty AddNameValuePairsProperty(string name, string[] columnNames)
        {
            ValueProviders.NameValuePairsAddInProperty property = new ValueProviders.NameValuePairsAddInProperty(name, columnNames);
            this.GetProperties().Add(property);
            return property;
        }

        public GalteZa.Extensions.IXSLTAddInProperty AddXSLTProperty(string name)
        {
            ValueProviders.XsltAddInProperty property = new ValueProviders.XsltAddInProperty(name);
            this.GetProperties().Add(property);
            return property;
        }

        private readonly System.Collections.Generic.List<AddInPropertyBase> _addInProperties = new System.Collections.Generic.List<AddInPropertyBase>();
    }
}
