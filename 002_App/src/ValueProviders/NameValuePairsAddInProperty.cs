/*
 * String-valued property kind that also keeps the column names supplied when it was created and
 * hands back that same array on request.
 */
namespace ValueProviders
{
	internal class NameValuePairsAddInProperty : ModelHelpers.AddInPropertyBase, GalteZa.Extensions.INameValuePairsAddInProperty, GalteZa.Extensions.IAddInProperty
	{
		private readonly string[] _columnNames;

		public NameValuePairsAddInProperty(string name, string[] columnNames)
			: base(name, typeof(string), string.Empty)
		{
			_columnNames = columnNames;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public string[] GetColumnNames()
		{
			return _columnNames;
		}

	}
}
