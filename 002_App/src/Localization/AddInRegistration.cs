/*
 * Stores an add-in's display name and Guid type id, both given to the constructor, plus an add-in
 * instance that stays null until SetAddIn is called.
 */
using System;
using GalteZa.Extensions;
using System.Runtime.CompilerServices;

namespace Localization
{
	/// <summary>
	/// add-in type information
	/// </summary>
	internal class AddInRegistration
	{
		private string displayName;
		private System.Guid uniqueId;
		private IExperimentationAddIn addIn;
		/// <summary>
		/// The name goes through the internal setter, so it can be changed later; the id setter is
		/// private, so the id is fixed once constructed.
		/// </summary>
		public AddInRegistration(Guid addinTypeId, string name)
		{
			SetDisplayName(name);
			SetUniqueId(addinTypeId);
		}
		[SpecialName]
		public string GetDisplayName()
		{
			return displayName;
		}
		[SpecialName]
		internal void SetDisplayName(string value)
		{
			this.displayName = value;
		}
		[SpecialName]
		public Guid GetUniqueId()
		{
			return uniqueId;
		}
		[SpecialName]
		private void SetUniqueId(Guid value)
		{
			uniqueId = value;
		}
		[SpecialName]
		internal IExperimentationAddIn GetAddIn()
		{
			return addIn;
		}
		[SpecialName]
		internal void SetAddIn(IExperimentationAddIn value)
		{
			addIn = value;
		}
	}
}
