/*
 * Models an element that has a volume and a density, and gives it traveling-entity run spaces,
 * property-grid rows and XML attributes. BindPropertyInstanceReferences fills its eight property
 * fields from the shared property group, after the base class has taken its share. Volume is
 * either set by hand (hasVolume) or taken from Size. State slot 12 then gets volume times density.
 * Size changes, the volume and density setters, grid edits and XML loading all go through
 * UpdateVolumeAndWeight, so slot 12 is recomputed after each change.
 */
using System.Collections.Generic;
using System.Xml;
using App.Experiments;
using Bindings;
using Constraints;
using Expressions2;
using Hosting;
using Localization;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Schedules;
using Storage;
using Tables;
using Textures;
using Xml;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using LogExpressions;

namespace Nodes;

internal class VolumeElement : ElementBase
{
	private EnumGridProperty travelModeLink;

	private LogExpressions.ElementPropertyInstance elementState;

	private EnumGridProperty entityLink;

	private NumericExpression valueSource;

	private TableColumnReference elementTable;

	private BoolExpression indicator;

	private NumericExpression secondarySource;

	private NumericExpression tertiarySource;

	/// <summary>
	/// True only while a volume has been set by hand. When it is false, slot 11 is refilled from
	/// Size on each update and GetVolume returns null.
	/// </summary>
	private bool hasVolume;

	public const double DefaultDensity = 1.0;

	/// <summary>
	/// Multiplies volume into slot 12. The initializer matches DefaultDensity, and the XML writer
	/// omits the attribute at that value.
	/// </summary>
	private double density = 1.0;

	[System.Runtime.CompilerServices.SpecialName]
	public EnumGridProperty GetTravelModeLink()
	{
		return travelModeLink;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public LogExpressions.ElementPropertyInstance GetElementState()
	{
		return elementState;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public EnumGridProperty GetEntityLink()
	{
		return entityLink;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public NumericExpression GetValueSource()
	{
		return valueSource;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public TableColumnReference GetElementTable()
	{
		return elementTable;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public BoolExpression GetIndicator()
	{
		return indicator;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public NumericExpression GetSecondarySource()
	{
		return secondarySource;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public NumericExpression GetTertiarySource()
	{
		return tertiarySource;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public VolumeRunSpaceFactory GetVolumeValue()
	{
		// Slot 11 of States holds the volume state. Slot 12 is read by GetDensityValue.
		return (VolumeRunSpaceFactory)base.States[11];
	}

	[System.Runtime.CompilerServices.SpecialName]
	public WeightRunSpaceFactory GetDensityValue()
	{
		return (WeightRunSpaceFactory)base.States[12];
	}

	public VolumeElement(EntityDefinition definition, string name, ElementScope scope)
		: base(definition, name, scope)
	{
	}

	protected override int BindPropertyInstanceReferences(int index)
	{
		// The base consumes the leading indices first, so these eight reads must stay in this
		// order to match the group layout. For example, if the base returns 10, these fields take
		// 10 through 17 and 18 is returned for any subclass.
		index = base.BindPropertyInstanceReferences(index);
		travelModeLink = (EnumGridProperty)(object)base.propertyGroup[index++];
		elementState = (ElementPropertyInstance)(object)base.propertyGroup[index++];
		entityLink = (EnumGridProperty)(object)base.propertyGroup[index++];
		valueSource = (NumericExpression)(object)base.propertyGroup[index++];
		elementTable = (TableColumnReference)(object)base.propertyGroup[index++];
		indicator = (BoolExpression)(object)base.propertyGroup[index++];
		secondarySource = (NumericExpression)(object)base.propertyGroup[index++];
		tertiarySource = (NumericExpression)(object)base.propertyGroup[index++];
		return index;
	}

	public override LogExpressions.ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, ModelRun modelRun)
	{
		// Static and dynamic run spaces are the same type. Only the dynamic path hands over a
		// pool; here it is null.
		return new TravelingEntity(parent, modelRun, this, null);
	}

	public override PopulationAgent CreateDynamicRunSpace(ObjectRunSpace parent, ModelRun modelRun, EntityPool pool)
	{
		return new TravelingEntity(parent, modelRun, this, pool);
	}

	public override AutoCompleteChoiceType AutoCompleteChoiceType
	{
		get
		{
			return AutoCompleteChoiceType.EntityTypeInstance;
		}
	}

	public override ValueKind AutoCompleteChoiceIconIndex
	{
		get
		{
			return ValueKind.Value9;
		}
	}

	public override TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition definition)
	{
		base.GetGridPropertyItemList(items, definition);
		TreeItem category = items.FindOrAdd(ResourceStrings.CategoryName_PhysicalCharacteristics);
		// The volume row is nullable, so clearing it in the grid reaches SetVolume(null) and
		// switches back to size-derived volume.
		TreeItem volumeItem = new(ResourceStrings.VolumePropertyDisplayName(), category, GetVolume(), null, PropertyGridFeel.edit, ResourceStrings.VolumePropertyDescription(), (IGridPropertyItem)new DelegatedProperty<double?>(GetVolumeForGrid, SetVolumeFromGrid));
		items.Add(volumeItem);
		// The density row is passed 1.0, the same value as DefaultDensity.
		TreeItem densityItem = new(ResourceStrings.WeightDensityPropertyDisplayName, category, GetDensity(), 1.0, PropertyGridFeel.edit, ResourceStrings.WeightDensityPropertyDescription, (IGridPropertyItem)new DelegatedProperty<double>(GetDensityForGrid, SetDensityFromGrid));
		items.Add(densityItem);
		return items;
	}

	protected override void HandleSizeChanged(ResizeInfo resizeInfo, bool flag)
	{
		// Slot 11 and slot 12 are refreshed from the new Size before the base call runs.
		UpdateVolumeAndWeight();
		base.HandleSizeChanged(resizeInfo, flag);
	}

	/// <summary>
	/// Keeps the two state values in step: when no volume is set by hand, volume is taken from
	/// the size. The other state then gets volume times density. For example, volume 2.5 with
	/// density 4.0 gives 10.0.
	/// </summary>
	private void UpdateVolumeAndWeight()
	{
		if (!hasVolume)
		{
			GetVolumeValue().SetNumericValue(GetSizeDerivedVolume());
		}
		// The volume is read back from slot 11 rather than recomputed, so a hand-set volume and a
		// size-derived one are treated alike.
		GetDensityValue().SetNumericValue((GetVolumeValue() as StateVariable2)!.GetNumericValue() * GetDensity());
	}

	/// <summary>
	/// The volume the element's size gives (width times height times depth).
	/// </summary>
	private double GetSizeDerivedVolume()
	{
		// For example, a size of 2 by 3 by 4 gives 24.
		return Size.Width * Size.Height * Size.Depth;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public double? GetVolume()
	{
		// The state still holds the size-derived value when hasVolume is false, but callers get
		// null so they can tell the two cases apart.
		if (hasVolume)
		{
			return (GetVolumeValue() as StateVariable2)!.GetNumericValue();
		}
		return null;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public void SetVolume(double? volume)
	{
		// A null volume switches back to size-derived volume. The state value is not cleared here;
		// the update below overwrites it from the size.
		if (!volume.HasValue)
		{
			hasVolume = false;
		}
		else
		{
			hasVolume = true;
			GetVolumeValue().SetNumericValue(volume.Value);
		}
		UpdateVolumeAndWeight();
	}

	[System.Runtime.CompilerServices.SpecialName]
	public double GetNormalizedVolume()
	{
		// This is the ratio of the hand-set volume to the size-derived one. For example, a volume
		// of 12 on a 2 by 3 by 4 size gives 12 / 24 = 0.5. Without a hand-set volume the ratio is
		// 1.0.
		if (!hasVolume)
		{
			return 1.0;
		}
		return GetVolume().Value / GetSizeDerivedVolume();
	}

	[System.Runtime.CompilerServices.SpecialName]
	public double GetDensity()
	{
		return density;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public void SetDensity(double value)
	{
		// No range check is made, so any value, including zero or a negative one, is stored and
		// then multiplied into slot 12.
		density = value;
		UpdateVolumeAndWeight();
	}

	protected override void ReadAttributesFromXml(XmlReader reader, XmlReadContext context, Dictionary<string, string> attributes)
	{
		base.ReadAttributesFromXml(reader, context, attributes);
		// Volume and Density are routed to handlers that call the public setters, so loading also
		// recomputes slot 12.
		XmlFormatter.ReadBoolAttribute(reader, "DefaultEntity", ReadDefaultEntity);
		XmlFormatter.ReadBoolAttribute(reader, "Volume", (System.Action<double>)ReadVolume);
		XmlFormatter.ReadBoolAttribute(reader, "Density", (System.Action<double>)ReadDensity);
	}

	protected override void WriteAttributesToXml(XmlWriter writer, ItemsDocumentWriter documentWriter)
	{
		base.WriteAttributesToXml(writer, documentWriter);
		// The DefaultEntity attribute is written only for the parent's own instance.
		// ReadDefaultEntity restores that link on load.
		if (Parent is FixedObjectDefinition fixedObject && fixedObject.IsOwnInstance(this))
		{
			XmlFormatter.WriteAttribute(writer, "DefaultEntity", "True");
		}
		// The attribute is written only for a hand-set volume. Invariant culture keeps the decimal
		// point fixed, so 2.5 is written as "2.5" on every machine.
		if (GetVolume().HasValue)
		{
			XmlFormatter.WriteAttribute(writer, "Volume", GetVolume().Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
		// The value is skipped when it is exactly 1.0. On load, a missing attribute leaves the
		// field at its initializer, so the round trip keeps the density.
		if (GetDensity() != 1.0)
		{
			XmlFormatter.WriteAttribute(writer, "Density", GetDensity().ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
	}

	public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext context)
	{
		// Files saved below format 126 get the Network Only travel mode as their default. This is set
		// before the base loads its own old defaults.
		if (context.GetFileVersion() < 126)
		{
			GetTravelModeLink().RawValue = EntityTravelMode.NetworkOnly.ToString();
		}
		base.LoadOldDefaultValuesForLoadFrom(context);
	}

	/// <summary>
	/// The four grid delegates go through the public accessors, so a grid edit triggers the same
	/// recompute as code calls do.
	/// </summary>
	private double? GetVolumeForGrid()
	{
		return GetVolume();
	}

	private void SetVolumeFromGrid(double? volume)
	{
		SetVolume(volume);
	}

	private double GetDensityForGrid()
	{
		return GetDensity();
	}

	private void SetDensityFromGrid(double value)
	{
		SetDensity(value);
	}

	private void ReadDefaultEntity(bool isDefault)
	{
		// A false value, or a parent that is not a FixedObjectDefinition, leaves the parent
		// unchanged.
		if (isDefault && Parent is FixedObjectDefinition)
		{
			(Parent as FixedObjectDefinition).SetOwnInstance(this);
		}
	}

	private void ReadVolume(double volume)
	{
		// A loaded volume counts as hand-set, which makes hasVolume true.
		SetVolume(volume);
	}

	private void ReadDensity(double value)
	{
		SetDensity(value);
	}
}
