/*
 * Defines the singleton "SelectDropoff" step with an OK exit and an added Failed exit, plus three
 * properties: transporter type, transporter object and trip selection goal. Instances are created
 * as SelectTransporterInstance.
 */
using Bindings;
using Constraints;
using Hosting;
using Localization;
using Resources2;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using Storage;
using System.Drawing.Design;
using ElementReferenceProperty = LogExpressions.ElementReferenceProperty;

namespace App.Reservations
{
	/// <summary>
	/// Defines step that selects a dropoff location for a trip.
	/// </summary>
	[StepCategory( "Transporter" )]
	class SelectDropoffStep : Definitions.SingletonStepDefinition<SelectDropoffStep>
	{
		/// <summary>
		/// The Failed exit is passed to the base constructor, while the default exit is renamed to
		/// OK below.
		/// </summary>
		public SelectDropoffStep( ServiceContainer steps )
			: base( "SelectDropoff", steps, ("Failed", ResourceStrings.SelectDropoffFailedExitDescription(), ResourceStrings.SelectDropoffFailedExitDisplayName()) )
		{
			SetDescription( ResourceStrings.StepDescriptionSelectDropoff() );

			GetExitConnector().Name = "OK";
			GetExitConnector().Description = ResourceStrings.SelectDropoffOkExitDescription();
			GetExitConnector().DisplayName = ResourceStrings.SelectDropoffOkExitDisplayName();

			// The transporter type defaults to Transporter.
			EnumProperty transporterTypeDef = new EnumProperty( "TransporterType", typeof( PickupDropoffTransporterType ) );
			transporterTypeDef.DisplayName = ResourceStrings.SelectDropoffTransporterTypeDisplayName();
			transporterTypeDef.Description = ResourceStrings.SelectDropoffTransporterTypeDescription();
			transporterTypeDef.DefaultString = PickupDropoffTransporterType.Transporter.ToString();
			transporterTypeDef.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;

			// This reference is optional and defaults to an empty string. It is linked to the
			// transporter type through SwitchProperty, using the switch value set below.
			ElementReferenceProperty transporterObjectDef = new ElementReferenceProperty( "TransporterObject" );
			transporterObjectDef.DisplayName = ResourceStrings.SelectDropoffTransporterObjectDisplayName();
			transporterObjectDef.Description = ResourceStrings.SelectDropoffTransporterObjectDescription();
			transporterObjectDef.DefaultString = string.Empty;
			transporterObjectDef.RequiredValue = false;
			transporterObjectDef.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
			transporterObjectDef.SwitchProperty = transporterTypeDef;
			transporterObjectDef.SetSwitchValue( 2d );

			// The trip selection goal defaults to Closest.
			EnumProperty selectionGoal = new EnumProperty( "SelectionGoal", typeof( TripSelectionGoal ) );
			selectionGoal.Description = ResourceStrings.SelectDropoffSelectionGoalDescription();
			selectionGoal.DisplayName = ResourceStrings.SelectDropoffSelectionGoalDisplayName();
			selectionGoal.DefaultString = TripSelectionGoal.Closest.ToString();
			selectionGoal.CategoryName = ResourceStrings.CategoryName_BasicLogic;

			// The properties are added in this order, so the transporter type comes before the
			// object that switches on it.
			GetRootPropertyGroup().Add( transporterTypeDef );
			GetRootPropertyGroup().Add( transporterObjectDef );
			GetRootPropertyGroup().Add( selectionGoal );
		}

		/// <summary>
		/// Each instance receives the given name and this definition's Context.
		/// </summary>
		public override ObjectInstance CreateInstance( string name )
		{
			return new SelectTransporterInstance( name, Context );
		}
	}
}
