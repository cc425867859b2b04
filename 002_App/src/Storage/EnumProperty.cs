using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Bindings;
using ModelElements;
using Properties2;
using Xml;

namespace Storage
{
	/// <summary>
	/// Property whose value is one member of an enum type, shown as a list of choices. Each
	/// member has a display name and can be left out of the choices (not allowed) or hidden.
	/// </summary>
	[Dorvetec.Containers.PropertyDefinitionName("EnumProperty")]
	class EnumProperty : NumericProperty, GalteZa.IEnumPropertyDefinition
	{
		private Type enumType;
		private string[] displayNames;
		private bool[] allowedValues;
		private bool[] visibleValues;
		private bool[] hiddenForFixedLogic;

		public EnumProperty(string name, Type enumType)
			: base(name, Dorvetec.DorvetecEnums.NumericDataType.Integer)
		{
			SetEnumType(enumType);
		}

		/// <summary>
		/// Used when a saved model names the property; the enum type is read from its attributes.
		/// </summary>
		public EnumProperty(string name)
			: base(name, Dorvetec.DorvetecEnums.NumericDataType.Integer)
		{
			this.DataFormat = Dorvetec.DataFormat.List;
		}

		private void SetEnumType(Type type)
		{
			if (type == null || !type.IsEnum)
				throw new ArgumentException("An enum type is required.", nameof(type));
			enumType = type;
			displayNames = null;
			allowedValues = null;
			visibleValues = null;
			this.DataFormat = Dorvetec.DataFormat.List;
			this.DefaultString = Enum.GetNames(type).FirstOrDefault() ?? string.Empty;
		}

		/// <summary>The enum type whose members are the values (null for a string list).</summary>
		public Type GetEnumType() => enumType;

		/// <summary>
		/// Display names of the members, in member order; the member names unless set.
		/// </summary>
		public string[] ListValues() => displayNames ?? (enumType != null ? Enum.GetNames(enumType) : new string[0]);

		/// <summary>
		/// Numbers of the members, in member order.
		/// </summary>
		public int[] GetEnumValues() => enumType != null ? Enum.GetValues(enumType).Cast<object>().Select(value => Convert.ToInt32(value, CultureInfo.InvariantCulture)).ToArray() : new int[0];

		/// <summary>
		/// The default member: the default text parsed, else the first member.
		/// </summary>
		public Enum GetDefaultEnumValue()
		{
			if (enumType == null)
				return null;
			var text = DefaultString;
			if (!string.IsNullOrEmpty(text))
			{
				var dot = text.LastIndexOf('.');
				var member = dot >= 0 ? text.Substring(dot + 1) : text;
				if (Enum.GetNames(enumType).Any(name => string.Equals(name, member, StringComparison.OrdinalIgnoreCase)))
					return (Enum)Enum.Parse(enumType, member, true);
			}
			var values = Enum.GetValues(enumType);
			return values.Length > 0 ? (Enum)values.GetValue(0) : null;
		}

		/// <summary>
		/// The choices offered in the list: display names of the members that are allowed and
		/// visible.
		/// </summary>
		public string[] GetChoices()
		{
			var names = ListValues();
			return names.Where((name, index) => IsAllowed(index) && IsVisible(index)).ToArray();
		}

		private bool IsAllowed(int index) => allowedValues == null || index >= allowedValues.Length || allowedValues[index];

		private bool IsVisible(int index) => visibleValues == null || index >= visibleValues.Length || visibleValues[index];

		public void SetValueDisplayNames(string[] names)
		{
			// Aliases name one member, and a property may offer only the leading members (the
			// node's link rule leaves out the Transfer step's SpecificOnly), so only more names
			// than members is an error.
			if (enumType != null && names != null && names.Length > Enum.GetValues(enumType).Cast<object>().Distinct().Count())
				throw new ArgumentException("One display name is needed for each member.", nameof(names));
			displayNames = names;
			Changed("ValueDisplayNames", null);
		}

		public void SetAllowedValues(bool[] allowed)
		{
			allowedValues = allowed;
			Changed("AllowedValues", null);
		}

		public void SetVisibleValues(bool[] visible)
		{
			visibleValues = visible;
			Changed("VisibleValues", null);
		}

		/// <summary>
		/// Hides the property in the three fixed-logic contexts in the order given (true hides
		/// it there; TransferStep hides its token wait action in the second and third).
		/// </summary>
		public void HideForFixedLogic(bool first, bool second, bool third)
		{
			hiddenForFixedLogic = new bool[] { first, second, third };
			Changed("HiddenForFixedLogic", null);
		}

		/// <summary>
		/// Whether <see cref="HideForFixedLogic"/> hid the property in fixed-logic context
		/// <paramref name="index"/> (0 to 2).
		/// </summary>
		public bool IsHiddenForFixedLogic(int index) => hiddenForFixedLogic != null && index >= 0 && index < hiddenForFixedLogic.Length && hiddenForFixedLogic[index];

		/// <summary>
		/// Text written in another culture: a member number is rewritten in the invariant
		/// culture; names pass unchanged.
		/// </summary>
		public string ToInvariantText(string text, CultureInfo culture)
		{
			if (text != null && culture != null && int.TryParse(text, NumberStyles.Integer, culture, out var number))
				return number.ToString(CultureInfo.InvariantCulture);
			return text;
		}

		public override PropertyInstance CreateInstance(TableRow row)
		{
			return new EnumGridProperty(this, row);
		}

		internal override AllocationModel.IValueLookup ValueProvider => new EnumValueSourceAdapter(this);

		public override Type NativeObjectType => enumType ?? typeof(string);

		public override string GetGridObjectClassName() => "EnumProperty";

		public override string GetGridObjectDescription() => Description;

		public override bool IsSamePropertyType(PropertyDefinition other) => other is EnumProperty enumProperty && enumProperty.enumType == enumType;

		public override void CopyFrom(PropertyDefinition other)
		{
			base.CopyFrom(other);
			if (other is EnumProperty source)
			{
				enumType = source.enumType;
				displayNames = source.displayNames;
				allowedValues = source.allowedValues;
				visibleValues = source.visibleValues;
				hiddenForFixedLogic = source.hiddenForFixedLogic;
			}
		}

		protected override void WriteXmlAttributes(XmlWriter writer, ItemsDocumentWriter documentWriter, ContextFlags context)
		{
			base.WriteXmlAttributes(writer, documentWriter, context);
			if (enumType != null)
				writer.WriteAttributeString("EnumType", enumType.FullName);
		}

		protected override void ReadXmlAttributes(XmlReader reader, XmlReadContext readContext, ContextFlags context)
		{
			base.ReadXmlAttributes(reader, readContext, context);
			var typeName = reader.GetAttribute("EnumType");
			var type = typeName != null ? typeof(EnumProperty).Assembly.GetType(typeName) : null;
			if (type != null && type.IsEnum && type != enumType)
			{
				var loadedDefault = DefaultString;
				SetEnumType(type);
				DefaultString = loadedDefault;
			}
		}
	}
}
