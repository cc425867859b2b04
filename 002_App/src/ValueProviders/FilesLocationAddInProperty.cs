/*
 * String-valued property kind with an empty default and no behavior beyond the base class.
 */
using GalteZa.Extensions;
using Expressions2;

namespace ValueProviders
{
	internal class FilesLocationAddInProperty : ModelHelpers.AddInPropertyBase, GalteZa.Extensions.IFilesLocationAddInProperty, GalteZa.Extensions.IAddInProperty
	{

		public FilesLocationAddInProperty(string name)
			: base(name, typeof(string), string.Empty)
		{
		}

	}
}
