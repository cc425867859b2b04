/*
 * Defines a box-size state variable with six numeric parameters: length, width, height and a rate
 * for each. The first three back the Length, Width and Height properties. It creates BoxDimensions
 * instances for run time and shows the three sizes in the property grid through delegates to those
 * properties. The rates are marked read only, and so is length when the owner's model is a link
 * element.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Definitions
{
	internal class BoxObject : ModelElements.ParameterizedNumericDefinition
	{
		/// <summary>
		/// Indexes 0 to 2 follow the order in which the constructor adds Length, Width and Height,
		/// so reordering those calls would rebind these properties.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public double Length
		{
			get
			{
				return this.initialValues[0];
			}
			set
			{
				this.initialValues[0] = value;
			}
		}

		[Obfuscation(Exclude = true)]
		public double Width
		{
			get
			{
				return this.initialValues[1];
			}
			set
			{
				this.initialValues[1] = value;
			}
		}

		[Obfuscation(Exclude = true)]
		public double Height
		{
			get
			{
				return this.initialValues[2];
			}
			set
			{
				this.initialValues[2] = value;
			}
		}

		/// <summary>
		/// Each dimension starts at 1.0 and each rate at 0.0. The parameters take indexes 0 to 5 in
		/// call order.
		/// </summary>
		public BoxObject(string name, bool isReadOnly, bool isPrivate) : base(name, isReadOnly, isPrivate)
		{
			base.AddParameter("Length", 1.0, Localization.ResourceStrings.DescriptionForSizeStateParameterLength);
			base.AddParameter("Width", 1.0, Localization.ResourceStrings.DescriptionForSizeStateParameterWidth);
			base.AddParameter("Height", 1.0, Localization.ResourceStrings.DescriptionForSizeStateParameterHeight);
			base.AddParameter("Length.Rate", 0.0, Localization.ResourceStrings.DescriptionForSizeStateParameterLengthRate);
			base.AddParameter("Width.Rate", 0.0, Localization.ResourceStrings.DescriptionForSizeStateParameterWidthRate);
			base.AddParameter("Height.Rate", 0.0, Localization.ResourceStrings.DescriptionForSizeStateParameterHeightRate);
		}

		/// <summary>
		/// Indexes 3 to 5, the rates, are always read only. Index 0, length, is read only only when
		/// the owner's model is a link element. For example, index 1 on a link-owned box stays
		/// editable.
		/// </summary>
		internal override bool ParameterIsReadOnly(int index)
		{
			return (index == 0 && this.OwnerReference != null && this.OwnerReference.Model != null && this.OwnerReference.Model is Nodes.LinkElement) || index == 3 || index == 4 || index == 5;
		}

		public override Bindings.StateVariable2 CreateInstance(Properties.StateTableList stateTables)
		{
			return new BoxDimensions(this, stateTables);
		}

		public override string GetGridObjectClassName()
		{
			return Localization.ResourceStrings.SizeStateClassName();
		}

		public override string GetGridObjectDescription()
		{
			return Localization.ResourceStrings.SizeStateClassDescription();
		}

		protected override int LastPropertyNumber
		{
			get
			{
				return base.LastPropertyNumber - 3;
			}
		}

		/// <summary>
		/// Lets the base class add its items first. It then adds length, width and height rows
		/// under a size category, which is found or created. Each row edits its property through
		/// the private getter and setter pairs below, and 1.0 is passed alongside each current
		/// value.
		/// </summary>
		public override PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList items, Bindings.ObjectDefinition definition)
		{
			base.GetGridPropertyItemList(items, definition);
			PropertyGrid.TreeItem category = items.FindOrAdd(Localization.ResourceStrings.SizeCategoryName());
			items.Add(new PropertyGrid.TreeItem(Localization.ResourceStrings.SizeStateLengthName(), category, this.Length, 1.0, PropertyGridFeel.none, Localization.ResourceStrings.SizeStateLengthDescription(), new Properties2.DelegatedProperty<double>(new Func<double>(this.GetLengthValue), new Action<double>(this.SetLengthValue), null, null, null, null, null, null, null)));
			items.Add(new PropertyGrid.TreeItem(Localization.ResourceStrings.SizeStateWidthName(), category, this.Width, 1.0, PropertyGridFeel.none, Localization.ResourceStrings.SizeStateWidthDescription(), new Properties2.DelegatedProperty<double>(new Func<double>(this.GetWidthValue), new Action<double>(this.SetWidthValue), null, null, null, null, null, null, null)));
			items.Add(new PropertyGrid.TreeItem(Localization.ResourceStrings.SizeStateHeightName(), category, this.Height, 1.0, PropertyGridFeel.none, Localization.ResourceStrings.SizeStateHeightDescription(), new Properties2.DelegatedProperty<double>(new Func<double>(this.GetHeightValue), new Action<double>(this.SetHeightValue), null, null, null, null, null, null, null)));
			return items;
		}

		/// <summary>
		/// Only the three dimensions are lengths; the rates fall through to the base class unit
		/// type.
		/// </summary>
		public override UnitType GetUnitTypeForParameter(int index)
		{
			if (index == 0 || index == 1 || index == 2)
			{
				return UnitType.Length;
			}
			return base.GetUnitTypeForParameter(index);
		}

		public override int IconIndex
		{
			get
			{
				return 4;
			}
		}

		/// <summary>
		/// These getter and setter pairs give the property grid delegates that are bound to this
		/// instance.
		/// </summary>
		private double GetLengthValue()
		{
			return this.Length;
		}

		private void SetLengthValue(double value)
		{
			this.Length = value;
		}

		private double GetWidthValue()
		{
			return this.Width;
		}

		private void SetWidthValue(double value)
		{
			this.Width = value;
		}

		private double GetHeightValue()
		{
			return this.Height;
		}

		private void SetHeightValue(double value)
		{
			this.Height = value;
		}
	}
}
