using Dorvetec;
using Properties2;

namespace App.Collections
{
	/// <summary>
	/// A named array of user defined properties that can be assigned to named content (ex. "Head" and "StandardCane"),
	/// and then selected by index when exported
	/// </summary>
	internal class ImporterConfiguration
	{
		private ImporterConfiguration()
		{
		}

		/// <summary>
		/// The name is stored as given, and the owner is not notified until a rename happens.
		/// </summary>
		public ImporterConfiguration(ImporterItem owner, string name)
		{
			importer = owner;
			configurationName = name;
		}

		/// <summary>
		/// Owning import or export
		/// </summary>
		public ImporterItem GetImporter()
		{
			return importer;
		}

		/// <summary>
		/// The configuration name visible in selection command dialogs
		/// </summary>
		public string GetConfigurationName()
		{
			return configurationName;
		}

		/// <summary>
		/// Changes the configuration name
		/// </summary>
		public void SetConfigurationName(string value)
		{
			var oldValue = configurationName;
			configurationName = value;
			// The owner is notified after the field changes, so the editor reads the new name
			// while the model gets the old one.
			GetImporter().NotifyConfigurationRenamed (this, oldValue);
		}

		private readonly ImporterItem importer;
		private string configurationName;
	}
}
