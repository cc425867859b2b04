using System.Xml;

namespace Textures
{
    /// <summary>
    /// Rate object that adds an initial acceleration and an acceleration duration to the rate.
    /// </summary>
    class AccelerationPropertyBag : Storage.RateObject
    {
        static AccelerationPropertyBag()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="bIsOptional"></param>
        /// <param name="bIsMandatoryForState"></param>
        public AccelerationPropertyBag(string Name, bool bIsOptional, bool bIsMandatoryForState) : base(Name, bIsOptional, bIsMandatoryForState)
		{
			// Registration order sets the slots read below: Acceleration is initialValues[1] and
			// AccelerationDuration is initialValues[2], so these two lines must stay in this order.
			AddParameter("Acceleration", 0.0, Localization.ResourceStrings.DescriptionForStateParameterAcceleration);
			AddParameter("AccelerationDuration", 0.0,  Localization.ResourceStrings.DescriptionForStateParameterAccelerationDuration);
		}

        /// <summary>
        /// Initial acceleration of the rate.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public double AccelerationValue
		{
			// Slot 1 is the first property added in the constructor; GetUnitTypeForParameter uses
			// the same number.
			get { return (double)initialValues[1]; }
			set
			{
				initialValues[1] = value;
				RaisePropertyChanged(nameof(AccelerationValue));
			}
		}

        /// <summary>
        /// Duration is how long the object accelerates before it moves at the rate of the state.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public double DurationValue
		{
			// Slot 2 is the second property added in the constructor, and it is given the Time
			// unit.
			get {return (double)initialValues[2]; }
			set
			{
				initialValues[2] = value;
				RaisePropertyChanged(nameof(DurationValue));
			}
		}

        /// <summary>
        /// Creates the runtime instance of the state.
        /// </summary>
        /// <param name="RunContext"></param>
        /// <returns></returns>
        public override Bindings.StateVariable2 CreateInstance(global::Properties.StateTableList RunContext)
		{
			return new StateRunSpaceProvider(this, RunContext);
		}

        /// <summary>
        /// Returns the class name of this object.
        /// </summary>
        /// <returns></returns>
        public override string GetGridObjectClassName()
		{
			return Localization.ResourceStrings.SecondOrderStateClassName();
		}

        /// <summary>
        /// Returns the description of this object.
        /// </summary>
        /// <returns></returns>
        public override string GetGridObjectDescription()
		{
			return Localization.ResourceStrings.SecondOrderStateClassDescription();
		}

        /// <summary>
        /// Defines the property bag property number for the last custom property of the object.
        /// </summary>
        protected override int LastPropertyNumber
		{
			// The two acceleration properties take property numbers below the base class's last
			// custom number.
			get { return base.LastPropertyNumber - 2; }
		}

        /// <summary>
        /// Returns the list of properties to be displayed in the user interface.
        /// </summary>
        /// <param name="Items"></param>
        /// <param name="DBReq"></param>
        /// <returns></returns>
        public override PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList Items, Bindings.ObjectDefinition DBReq)
		{
			base.GetGridPropertyItemList(Items, DBReq);
			// Both acceleration rows go in the same rate category that the base class uses, so
			// they show next to the rate.
			PropertyGrid.TreeItem RateCategory = Items.FindOrAdd(Localization.ResourceStrings.CategoryName_Value);

			Items.Add(new PropertyGrid.TreeItem(Localization.ResourceStrings.SecondOrderStatePropertyNameInitialAccelerationValue(), RateCategory, AccelerationValue, 0.0, Dorvetec.PropertyGridFeel.none, Localization.ResourceStrings.SecondOrderStatePropertyDescriptionInitialAccelerationValue(), 
				new Properties2.DelegatedProperty<double>(()=>AccelerationValue, value => AccelerationValue = value)
				));

			Items.Add(new PropertyGrid.TreeItem(Localization.ResourceStrings.SecondOrderStatePropertyNameInitialAccelerationDurationValue(), RateCategory, DurationValue, 0.0, Dorvetec.PropertyGridFeel.none, Localization.ResourceStrings.SecondOrderStatePropertyDescriptionInitialAccelerationDurationValue(),
				new Properties2.DelegatedProperty<double>(()=>DurationValue, value => DurationValue = value)));
			// The auto reset and display format rows are moved after the acceleration rows, so they
			// come last in the grid (as RateObject does after its rate row).
			SortGridItems(Items, DBReq);
			return Items;
		}

        /// <summary>
        /// Returns the display icon for this object.
        /// </summary>
        public override int IconIndex
		{
			get { return 2; }
		}

        /// <summary>
        /// Returns the units represented by the property with the indicated property number.
        /// </summary>
        /// <param name="propNumber"></param>
        /// <returns></returns>
        public override Dorvetec.DorvetecEnums.UnitType GetUnitTypeForParameter(int propNumber)
		{
			// Acceleration is shown in the special unit derived from the state's own unit type,
			// which is also used when formatting acceleration values.
			if (propNumber == 1) // AccelerationValue
				return Descriptors.UnitTypeHelper.GetSpecialUnit(GetEffectiveUnitType());
			if (propNumber == 2) // Duration - requires time
				return Dorvetec.DorvetecEnums.UnitType.Time;
			return base.GetUnitTypeForParameter(propNumber);
		}

        /// <summary>
        /// Writes the custom XML attributes to the indicated Xml writer.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="EC"></param>
        protected override void WriteXmlAttributes(XmlWriter writer, Xml.ItemsDocumentWriter EC)
		{
			base.WriteXmlAttributes(writer, EC);
			// The XML names InitialAcceleration and InitialDuration differ from the property
			// names; saved files depend on them. The 0.0 passed matches the constructor's default
			// value.
			Xml.XmlFormatter.WriteDoubleAttribute(writer, "InitialAcceleration", AccelerationValue, 0.0);
			Xml.XmlFormatter.WriteDoubleAttribute(writer, "InitialDuration", DurationValue, 0.0);
        }

        /// <summary>
        /// Reads the custom XML attributes from the indicated Xml reader.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="EC"></param>
        protected override void ReadXmlAttributes(XmlReader reader, Xml.XmlReadContext EC)
		{
			base.ReadXmlAttributes(reader, EC);
			// The attribute names must match the ones WriteXmlAttributes uses, or saved values
			// will not be read back.
			Xml.XmlFormatter.ReadBoolAttribute(reader, "InitialAcceleration", (double val) => AccelerationValue = val);
			Xml.XmlFormatter.ReadBoolAttribute(reader, "InitialDuration", (double val) => DurationValue = val);
		}
    }
}
