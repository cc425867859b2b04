/*
 * Defines a pose state variable by adding six initial values to the acceleration property bag:
 * heading, pitch, roll and X, Y, Z, held in initialValues slots 3 to 8. The property grid reaches
 * these values through getter and setter delegates. They are saved as XML attributes and loaded
 * back through Load methods, and every path goes through the properties so that each change raises
 * a notification. GetPosition packs the three coordinates for MotionStateComparer.GetInitialValue,
 * and CreateInstance supplies the runtime instance.
 */
namespace Nodes {
	using global::Bindings;
	using global::Localization;
	using global::Properties;
	using global::Properties2;
	using global::PropertyGrid;
	using global::PropertyGrid2;
	using global::Schedules;
	using global::Textures;
	using global::Xml;
	using UnitType = Dorvetec.DorvetecEnums.UnitType;

	class PoseObject : AccelerationPropertyBag {
		#region General Methods.

		public PoseObject(string y_, bool z_, bool aa_):base(y_, z_, aa_)
		// Add the parameters.
		{
			// Parameters are added in the order Heading, Pitch, Roll, X, Y, Z. The property
			// accessors below read them as initialValues[3] to initialValues[8], so this order must stay in step with
			// those indices.
			AddParameter("Heading", 0.0, ResourceStrings.DescriptionForStateParameterHeading);
			AddParameter("Pitch", 0.0, ResourceStrings.DescriptionForStateParameterPitch);
			AddParameter("Roll", 0.0, ResourceStrings.DescriptionForStateParameterRoll);
			AddParameter("X", 0.0, ResourceStrings.DescriptionForStateParameterX);
			AddParameter("Y", 0.0, ResourceStrings.DescriptionForStateParameterY);
			AddParameter("Z", 0.0, ResourceStrings.DescriptionForStateParameterZ);
		} // PoseObject(...)

		// Primative

		[System.Reflection.Obfuscation(Exclude = true)]
		public double HeadingValue {   
			get { return initialValues[3]; }
			// Each setter writes the slot first and then raises the notification, so a listener
			// reading the property sees the new value; the other five properties follow the same
			// pattern.
			set { initialValues[3] = value; RaisePropertyChanged("HeadingValue"); }
		} // double HeadingValue

		// Primative

		[System.Reflection.Obfuscation(Exclude = true)]
		public double PitchValue {   
			get { return initialValues[4]; }
			set { initialValues[4] = value; RaisePropertyChanged("PitchValue"); }
		} // double PitchValue

		// Primative

		[System.Reflection.Obfuscation(Exclude = true)]
		public double RollValue {   
			get { return initialValues[5]; }
			set { initialValues[5] = value; RaisePropertyChanged("RollValue"); }
		} // double RollValue

		// Primative

		[System.Reflection.Obfuscation(Exclude = true)]
		public double XValue {   
			get { return initialValues[6]; }
			set { initialValues[6] = value; RaisePropertyChanged("XValue"); }
		} // double XValue

		// Primative

		[System.Reflection.Obfuscation(Exclude = true)]
		public double YValue {   
			get { return initialValues[7]; }
			set { initialValues[7] = value; RaisePropertyChanged("YValue"); }
		} // double YValue

		// Primative

		[System.Reflection.Obfuscation(Exclude = true)]
		public double ZValue {   
			get { return initialValues[8]; }
			set { initialValues[8] = value; RaisePropertyChanged("ZValue"); }
		} // double ZValue

		/// <summary>
		/// Builds a new LocationData from slots 6 to 8 on each call;
		/// MotionStateComparer.GetInitialValue uses it as the starting position.
		/// </summary>
		public LocationData GetPosition() { // Returns the initial location.
			return new LocationData(XValue, YValue, ZValue);
		}

		/// <summary>
		/// Each call creates a new PoseInstance bound to this definition and the given table list.
		/// </summary>
		public override StateVariable2 CreateInstance(StateTableList y_) {
			return new PoseInstance(this, y_);
		}

		#endregion General Methods.

		#region Grid Methods.

		// The following method returns the class name displayed in the property grid.

		public override string GetGridObjectClassName() {
			return ResourceStrings.MovementStateClassName();
		} // string GetGridObjectClassName()

		// The following method returns the description which is shown below the grid.

		public override string GetGridObjectDescription() {
			return ResourceStrings.MovementStateClassDescription();
		} // string GetGridObjectDescription()

		protected override int LastPropertyNumber
		{
			// Returns six less than the base value, matching the six parameters the constructor
			// adds.
			get { return base.LastPropertyNumber - 6; }
		} // int LastPropertyNumber

		public override TreeItemList
		GetGridPropertyItemList(TreeItemList y_, ObjectDefinition z_) {
			// Base items are added first; the six pose values then go into the Value category,
			// which is found or created by name. Each item edits through the Get and Set delegates
			// below, so grid edits pass through the properties and raise notifications.
			base.GetGridPropertyItemList(y_, z_);
			TreeItem aa_ = y_.FindOrAdd(ResourceStrings.CategoryName_Value);
			y_.Add(new TreeItem(ResourceStrings.MovementStatePropertyNameHeading(), aa_, HeadingValue, 0.0, Dorvetec.PropertyGridFeel.none,
				ResourceStrings.MovementStatePropertyDescriptionHeading(), (IGridPropertyItem)new DelegatedProperty<double>(GetHeadingValue, SetHeadingValue, null, null, null, null, null, null, null)));
			y_.Add(new TreeItem(ResourceStrings.MovementStatePropertyNamePitch(), aa_, PitchValue, 0.0, Dorvetec.PropertyGridFeel.none,
				ResourceStrings.MovementStatePropertyDescriptionPitch(), (IGridPropertyItem)new DelegatedProperty<double>(GetPitchValue, SetPitchValue, null, null, null, null, null, null, null)));
			y_.Add(new TreeItem(ResourceStrings.MovementStatePropertyNameRoll(), aa_, RollValue, 0.0, Dorvetec.PropertyGridFeel.none,
				ResourceStrings.MovementStatePropertyDescriptionRoll(), (IGridPropertyItem)new DelegatedProperty<double>(GetRollValue, SetRollValue, null, null, null, null, null, null, null)));
			y_.Add(new TreeItem(ResourceStrings.MovementStatePropertyNameX(), aa_, XValue, 0.0, Dorvetec.PropertyGridFeel.none,
				ResourceStrings.MovementStatePropertyDescriptionX(), (IGridPropertyItem)new DelegatedProperty<double>(GetXValue, SetXValue, null, null, null, null, null, null, null)));
			y_.Add(new TreeItem(ResourceStrings.MovementStatePropertyNameY(), aa_, YValue, 0.0, Dorvetec.PropertyGridFeel.none,
				ResourceStrings.MovementStatePropertyDescriptionY(), (IGridPropertyItem)new DelegatedProperty<double>(GetYValue, SetYValue, null, null, null, null, null, null, null)));
			y_.Add(new TreeItem(ResourceStrings.MovementStatePropertyNameZ(), aa_, ZValue, 0.0, Dorvetec.PropertyGridFeel.none,
				ResourceStrings.MovementStatePropertyDescriptionZ(), (IGridPropertyItem)new DelegatedProperty<double>(GetZValue, SetZValue, null, null, null, null, null, null, null)));

			return y_;
		} // TreeItemList GetGridPropertyItemList(...)

		public override int IconIndex
		{
			get { return 3; }
		} // int IconIndex

		// The following method returns the unit type for each of the parameters of this
		// definition, based on the unit type chosen for it.

		public override UnitType
		GetUnitTypeForParameter(int y_) {
			// Index 0 maps to the rate unit and indices 6 to 8 (X, Y, Z) map to the base unit, for
			// length, volume and weight. Every other index, including heading, pitch and roll at 3
			// to 5, and every other unit type defers to the base class. Example: with Volume,
			// index 0 gives VolumeFlowRate and index 7 gives Volume.
			if (GetEffectiveUnitType() == UnitType.Length) {
				if (y_ == 0) {
					return UnitType.TravelRate;
				}
				if (y_ == 6 || y_ == 7 || y_ == 8) {
					return UnitType.Length;
				}
			} else if (GetEffectiveUnitType() == UnitType.Volume) {
				if (y_ == 0) {
					return UnitType.VolumeFlowRate;
				}
				if (y_ == 6 || y_ == 7 || y_ == 8) {
					return UnitType.Volume;
				}
			} else if (GetEffectiveUnitType() == UnitType.Weight) {
				if (y_ == 0) {
					return UnitType.WeightFlowRate;
				}
				if (y_ == 6 || y_ == 7 || y_ == 8) {
					return UnitType.Weight;
				}
			}
			return base.GetUnitTypeForParameter(y_);
		}

		#endregion Grid Methods.

		#region Si-XML methods.

		// The following method writes parameters to the file when the object is
		// serialized to a node.

		protected override void WriteXmlAttributes(System.Xml.XmlWriter y_, ItemsDocumentWriter z_) {
			// Base attributes are written first; each pose value is then written under an
			// Initial-prefixed name with 0.0 passed as the default, the same value the constructor
			// gives each parameter.
			base.WriteXmlAttributes(y_, z_);
			XmlFormatter.WriteDoubleAttribute(y_, "InitialHeading", HeadingValue, 0.0);
			XmlFormatter.WriteDoubleAttribute(y_, "InitialPitch", PitchValue, 0.0);
			XmlFormatter.WriteDoubleAttribute(y_, "InitialRoll", RollValue, 0.0);
			XmlFormatter.WriteDoubleAttribute(y_, "InitialX", XValue, 0.0);
			XmlFormatter.WriteDoubleAttribute(y_, "InitialY", YValue, 0.0);
			XmlFormatter.WriteDoubleAttribute(y_, "InitialZ", ZValue, 0.0);
		} // WriteXmlAttributes(...)

		// The following method reads parameters from the file; that is, it inflates the
		// object that was serialized to a node.

		protected override void ReadXmlAttributes(System.Xml.XmlReader y_, XmlReadContext z_) {
			// Reads back the same six attribute names that WriteXmlAttributes writes, so renaming
			// one means changing both; each value is delivered to its Load method.
			base.ReadXmlAttributes(y_, z_);
			XmlFormatter.ReadBoolAttribute(y_, "InitialHeading", new System.Action<double>(LoadHeadingValue));
			XmlFormatter.ReadBoolAttribute(y_, "InitialPitch", new System.Action<double>(LoadPitchValue));
			XmlFormatter.ReadBoolAttribute(y_, "InitialRoll", new System.Action<double>(LoadRollValue));
			XmlFormatter.ReadBoolAttribute(y_, "InitialX", new System.Action<double>(LoadXValue));
			XmlFormatter.ReadBoolAttribute(y_, "InitialY", new System.Action<double>(LoadYValue));
			XmlFormatter.ReadBoolAttribute(y_, "InitialZ", new System.Action<double>(LoadZValue));
		} // ReadXmlAttributes(...)

		#endregion Si-XML methods.

		/// <summary>
		/// These are the delegate targets for the grid items; each goes through the matching
		/// property, so a grid edit raises its change notification.
		/// </summary>
		double GetHeadingValue() {
			return HeadingValue;
		}

		void SetHeadingValue(double n_) {
			HeadingValue = n_;
		}

		double GetPitchValue() {
			return PitchValue;
		}

		void SetPitchValue(double n_) {
			PitchValue = n_;
		}

		double GetRollValue() {
			return RollValue;
		}

		void SetRollValue(double n_) {
			RollValue = n_;
		}

		double GetXValue() {
			return XValue;
		}

		void SetXValue(double n_) {
			XValue = n_;
		}

		double GetYValue() {
			return YValue;
		}

		void SetYValue(double n_) {
			YValue = n_;
		}

		double GetZValue() {
			return ZValue;
		}

		void SetZValue(double n_) {
			ZValue = n_;
		}

		/// <summary>
		/// These are the callbacks for XML reading; each assigns through its property and so raises
		/// a change notification as each value loads.
		/// </summary>
		void LoadHeadingValue(double n_) {
			HeadingValue = n_;
		}

		void LoadPitchValue(double n_) {
			PitchValue = n_;
		}

		void LoadRollValue(double n_) {
			RollValue = n_;
		}

		void LoadXValue(double n_) {
			XValue = n_;
		}

		void LoadYValue(double n_) {
			YValue = n_;
		}

		void LoadZValue(double n_) {
			ZValue = n_;
		}
	} // class PoseObject
} // namespace Nodes
