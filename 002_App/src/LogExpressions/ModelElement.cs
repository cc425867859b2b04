/*
 * Design-time definition of an element placed inside an object definition. It holds the element's
 * state and event binding lists, its scope, an auto-created flag and a report-statistics property.
 * RunSpaceIndex links it to the matching runtime ElementRunSpace in each object run space, which
 * it can create, insert, find and remove. Renames are reported to the parent together with the old
 * name. It also builds its property-grid rows, and it writes itself as an "Element" XML node. The
 * static ReadFromXml picks or creates the element, then calls ReadElementXml to fill it.
 */
using App.Experiments;
using Bindings;
using Constraints;
using Expressions2;
using Localization;
using Properties2;
using PropertyGrid2;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using Xml;
using ElementDefinition = Hosting.ElementDefinition;

namespace LogExpressions
{
	internal abstract partial class ModelElement : ObjectInstance, IOwnedByBag, Dorvetec.IItemDescriptor, IRenameValidator, GalteZa.IElementObject, GalteZa.IPropertyObject
	{
		/// <summary>
		/// Raised as the changed-property name after each rename.
		/// </summary>
		public static readonly string InstanceNameKey = "InstanceName";

		public App.Collections.ElementEventBindings Events;

		public global::Properties.StateTableList States;

		/// <summary>
		/// Slot of this element's run space inside every object run space's ElementRunSpaces array;
		/// AddNewRunSpace inserts there and GetRunSpaceOutOfParent reads from there.
		/// </summary>
		public int RunSpaceIndex;

		private Storage.BoolExpression reportStatisticsProperty;

		/// <summary>
		/// Resolved from the Group property through an expression; AutoCreated raises it because
		/// the Group label depends on that flag.
		/// </summary>
		private static readonly string groupPropertyName = Scheduling.PropertyNames<ModelElement>.GetPropertyName<string>((System.Linq.Expressions.Expression<Func<ModelElement, string>>)((ModelElement e) => e.Group));

		private const string ElementTag = "Element";

		public const string NameAttribute = "Name";

		private const string AutoCreatedAttribute = "AutoCreated";

		private bool autoCreated;

		/// <summary>
		/// True only while ReadElementXml runs; the finally block resets it even if reading throws.
		/// </summary>
		private bool readingXml;

		private ElementPropertyInstance elementProperty;

		private Dorvetec.DorvetecEnums.ElementScope scope;

		public abstract int IconIndex { get; }

		public override string InstanceName
		{
			get
			{
				return base.InstanceName;
			}
			set
			{
				// Uses ordinal, case-sensitive comparison, so "a" to "A" counts as a rename; the
				// parent re-registers the element using the old name.
				if (value != InstanceName)
				{
					string oldName = base.InstanceName;
					base.InstanceName = value;
					RaisePropertyChanged(InstanceNameKey);
					if (Parent != null)
					{
						Parent.AddElementObject(this, oldName);
					}
				}
			}
		}

		protected override bool CaresAboutNameError => false;

		public virtual bool AutoCreated
		{
			get
			{
				return autoCreated;
			}
			set
			{
				autoCreated = value;
				RaisePropertyChanged(groupPropertyName);
			}
		}

		[Dorvetec.Containers.AdditionalPropertyBagInstanceTypeListProperty]
		[DisplayName("Public")]
		[Category("General")]
		[Obfuscation(Exclude = true)]
		public bool Public
		{
			get
			{
				return GetScope() == Dorvetec.DorvetecEnums.ElementScope.Public;
			}
			set
			{
				SetScope(value ? Dorvetec.DorvetecEnums.ElementScope.Public : Dorvetec.DorvetecEnums.ElementScope.Private);
			}
		}

		public ElementPropertyInstance ElementProperty
		{
			get
			{
				return elementProperty;
			}
			set
			{
				elementProperty = value;
			}
		}

		[SpecialName]
		public Dorvetec.DorvetecEnums.ElementScope GetScope()
		{
			return scope;
		}

		[SpecialName]
		public void SetScope(Dorvetec.DorvetecEnums.ElementScope y)
		{
			scope = y;
			// Raises "Public" on every call, even when the scope does not change.
			RaisePropertyChanged("Public");
		}

		[SpecialName]
		public bool IsPublic()
		{
			return scope == Dorvetec.DorvetecEnums.ElementScope.Public;
		}

		public ElementRunSpace FindRunSpace(Storage.ObjectRunSpace y)
		{
			// Returns null without a run space or a parent definition. A run space whose element
			// is this one is returned itself. Otherwise the code climbs parent run spaces until
			// one's definition stands in the Gamma relation to Parent, then reads that one's slot
			// at RunSpaceIndex; it returns null once the chain runs out.
			if (y == null || Parent == null)
			{
				return null;
			}
			if (object.ReferenceEquals(y.ElementDefinition, this))
			{
				return y;
			}
			Storage.ObjectDefinition obj = y.ElementDefinition.definition as Storage.ObjectDefinition;
			Storage.ObjectRunSpace obj2 = y;
			while (obj.GetInheritanceRelation(Parent) != Storage.ObjectDefinition.DefinitionRelation.Gamma)
			{
				obj2 = ((obj2 != null) ? obj2.ParentRunSpace : null);
				if (obj2 == null)
				{
					return null;
				}
				obj = obj2.ElementDefinition.definition as Storage.ObjectDefinition;
				y = obj2;
			}
			return GetRunSpaceOutOfParent(y);
		}

		protected virtual ElementRunSpace GetRunSpaceOutOfParent(Storage.ObjectRunSpace y)
		{
			// No bounds check; RunSpaceIndex must lie within the array.
			return y.ElementRunSpaces[RunSpaceIndex];
		}

		[SpecialName]
		public int GetSortOrder()
		{
			return 0;
		}

		public virtual void RemoveExistingRunSpace(Storage.ObjectRunSpace y)
		{
			// Compared by reference. For example, [a, b, c] with z = b is cleared in Mode1 and
			// rebuilt as [a, c]. A one-slot array becomes empty.
			ElementRunSpace z = this.FindRunSpace(y);
			if (z == null)
			{
				return;
			}
			z.Clear(DisplayMode.Mode1);
			int num = y.ElementRunSpaces.Length - 1;
			if (num > 0)
			{
				List<ElementRunSpace> list = new List<ElementRunSpace>(num);
				for (int i = 0; i <= num; i++)
				{
					ElementRunSpace val = y.ElementRunSpaces[i];
					if (val != z)
					{
						list.Add(val);
					}
				}
				y.ElementRunSpaces = new ElementRunSpace[num];
				list.CopyTo(y.ElementRunSpaces);
			}
			else
			{
				y.ElementRunSpaces = Array.Empty<ElementRunSpace>();
			}
		}

		public virtual void AddNewRunSpace(Storage.ObjectRunSpace y)
		{
			// The run context is taken from the parent run space. Inserting at RunSpaceIndex keeps
			// slot lookups in FindRunSpace correct, and Initialize(true, true) then resets the
			// states and their statistics.
			ElementRunSpace z = CreateElementRunSpace(y, ((ElementRunSpace)y).GetRunContext());
			if (y.ElementRunSpaces != null)
			{
				y.ElementRunSpaces = Insert<ElementRunSpace>(y.ElementRunSpaces, z, RunSpaceIndex);
			}
			else
			{
				y.ElementRunSpaces = new ElementRunSpace[1] { z };
			}
			z.Initialize(true, true);
		}

		protected static T[] Insert<T>(T[] y, T z, int aa) where T : ElementRunSpace
		{
			// Copies into an array one slot longer and shifts later items right. For example, [a,
			// b] with z at index 1 gives [a, z, b], while index 2 simply appends.
			int num = y.Length + 1;
			T[] array = new T[num];
			y.CopyTo(array, 0);
			if (aa == num - 1)
			{
				array[num - 1] = z;
			}
			else
			{
				for (int num2 = array.Length - 1; num2 > aa; num2--)
				{
					array[num2] = array[num2 - 1];
				}
				array[aa] = z;
			}
			return array;
		}

		public abstract ElementRunSpace CreateElementRunSpace(Storage.ObjectRunSpace parentObjectRunSpace, ModelRun y);

		protected ModelElement(ElementDefinition y, string z, Dorvetec.DorvetecEnums.ElementScope aa)
			: base(y, z)
		{
			scope = aa;
			States = new global::Properties.StateTableList(this);
			Events = new App.Collections.ElementEventBindings(this);
			// Property references are bound by position in propertyGroup. The base consumes index
			// 0 for the report-statistics property and returns the next index, so overrides can
			// continue from there. Being a virtual call in the constructor, overrides run before
			// derived constructor bodies.
			BindPropertyInstanceReferences(0);
		}

		protected virtual int BindPropertyInstanceReferences(int y)
		{
			reportStatisticsProperty = (Storage.BoolExpression)(object)propertyGroup[y++];
			return y;
		}

		public override string GetGridObjectClassName()
		{
			return definition.GetGridObjectClassName();
		}

		public bool IsDescendantOfRoot(Storage.ObjectDefinition y)
		{
			// Starts from y's own ParentFacility, so y itself never matches; compares each
			// definition by reference with Parent.
			for (Storage.ObjectDefinition dmZ = y.ParentFacility; dmZ != null; dmZ = dmZ.ParentFacility)
			{
				if (object.ReferenceEquals(Parent, dmZ))
				{
					return true;
				}
			}
			return false;
		}

		public override PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList y, Bindings.ObjectDefinition z)
		{
			// A category item is added per property group, linked to its parent group's item when
			// there is one. Next come the name, description and public rows under General, then
			// the base items. The General item is then hidden.
			ElementDefinition obj = (ElementDefinition)(object)definition;
			PropertyGrid.TreeItem id = y.FindOrAdd(ResourceStrings.CategoryName_General);
			foreach (PropertyGroup item in obj.GetRootPropertyGroup().GetCategories())
			{
				PropertyGrid.TreeItem iD = null;
				if (item.ParentGroup() != null)
				{
					iD = y.FindOrAdd(item.ParentGroup().Name);
				}
				y.Add(PropertyGrid.TreeItem.Create(item.Name, item.DisplayName(), iD, item.Description, item.InitiallyExpanded));
			}
			y.Add(new PropertyGrid.TreeItem(ResourceStrings.InstanceNamePropertyName(), id, InstanceName, InstanceName, Dorvetec.PropertyGridFeel.none, ResourceStrings.InstanceNamePropertyDescription(), (IGridPropertyItem)new InstanceNameProperty(this)));
			y.Add(new PropertyGrid.TreeItem(ResourceStrings.InstanceDescriptionPropertyName(), id, Description, Description, Dorvetec.PropertyGridFeel.multilineedit, ResourceStrings.InstanceDescriptionPropertyDescription(), (IGridPropertyItem)new DelegatedProperty<string>(new Func<string>(GetDescriptionText), new Action<string>(SetDescriptionText), (NameValidatorHandler<string>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
			// The public row offers exactly the two choices "True" and "False" and reads and
			// writes the scope through IsPublicScope and SetPublicScope.
			y.Add(new PropertyGrid.TreeItem(ResourceStrings.InstancePublicPropertyName(), id, GetScope() == Dorvetec.DorvetecEnums.ElementScope.Public, GetScope() == Dorvetec.DorvetecEnums.ElementScope.Public, Dorvetec.PropertyGridFeel.none, ResourceStrings.InstancePublicPropertyDescription(), (IGridPropertyItem)new DelegatedProperty<bool>(new Func<bool>(IsPublicScope), new Action<bool>(SetPublicScope), (NameValidatorHandler<bool>)null, (Func<string[]>)(() => new string[2] { "True", "False" }), (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
			base.GetGridPropertyItemList(y, z);
			id.SetVisible(false);
			return y;
		}

		public object Item => this;

		public string Name => InstanceName;

		[Obfuscation(Exclude = true)]
		public string Group
		{
			get
			{
				// The plural class label is formatted from the split definition name; when
				// AutoCreated is set, that label is wrapped in the auto-created group format.
				string text = string.Format(ResourceStrings.ElementDefinitionClassNamePluralForm, Support.StringExtensions.SplitCamelCase(definition.Name));
				if (AutoCreated)
				{
					return string.Format(ResourceStrings.AutoCreatedElementGroupLabel(), (object)text);
				}
				return text;
			}
		}

		public int GroupImportance => 0;

		public string DisplayName => InstanceName;

		public string ObjectType => definition.GetGridObjectClassName();

		public string Category => null;

		public Image Icon => null;

		public int StateIconIndex => 0;

		public string Summary => null;

		public void Rename(string y)
		{
			InstanceName = y;
		}

		public bool CanRenameTo(string y, ref string z)
		{
			// Whether non-standard names are accepted depends on the license check for the
			// definition's context; z receives the validation message.
			return ValidateName(y, global::Schedules.LicenseManager.Create(definition.Context).AllowsNonStandardNames(), ref z);
		}

		public bool CanInteractivelyRenameTo(string y, ref string z)
		{
			// An element without a parent cannot be renamed interactively.
			if (Parent == null)
			{
				return false;
			}
			// When the parent allows non-standard element names (IsLocked), any interactive rename
			// is accepted without validating the name.
			if (Parent.IsLocked())
			{
				return true;
			}
			if (ValidateName(y, false, ref z))
			{
				return true;
			}
			// Interactive renames are checked with standard rules only, and on failure z gets a
			// fixed message instead of the validator's.
			z = ResourceStrings.ErrorInvalidNonStandardIdentifierInteractiveRename();
			return false;
		}

		public string TypeName => DefinitionName;

		internal bool HasPositiveValueFor(Storage.ObjectRunSpace y)
		{
			// Evaluated with no first argument against the given run space; 0 and negative results
			// both count as not positive.
			return reportStatisticsProperty.Evaluate(null, y) > 0.0;
		}

		public void SetBooleanValue(bool y)
		{
			if (y)
			{
				// The literal text is stored as the raw expression value; HasFalseValue later
				// matches it.
				reportStatisticsProperty.RawValue = "True";
			}
			else
			{
				reportStatisticsProperty.RawValue = "False";
			}
		}

		internal bool HasFalseValue()
		{
			string text = reportStatisticsProperty.RawValue;
			// Only the literal "False", in any case, counts; null or other text that might
			// evaluate to zero, such as "0", gives false.
			return text != null && ComponentExtensions.StringExtensions.IsSameIgnoreCase(text, "False");
		}

		public virtual Dorvetec.DorvetecEnums.UnitType GetUnits()
		{
			return default(Dorvetec.DorvetecEnums.UnitType);
		}

		public virtual object NotifyRemoving()
		{
			return null;
		}

		public virtual void NotifyRestored(object y)
		{
		}

		public sealed override PropertyInstance GetPropertyForLoad(string y, XmlReadContext z)
		{
			// A property inside a repeat group resolves to that property in the group's last row,
			// while other properties resolve to the element-level instance. Unknown names fall
			// through to the base lookup.
			ElementDefinition definitionType = definition as ElementDefinition;
			if (definitionType != null)
			{
				PropertyDefinition propertyDefinition = definitionType.GetPropertyForLoad(y, z);
				if (propertyDefinition != null)
				{
					if (propertyDefinition.Group != null && propertyDefinition.Group.ParentProperty != null)
					{
						int groupIndex = propertyDefinition.Group.ParentProperty.PropertyIndex;
						Tables.RepeatGroup repeatGroup = (object)propertyGroup[groupIndex] as Tables.RepeatGroup;
						if (repeatGroup != null)
						{
							int lastRow = repeatGroup.Rows.Count - 1;
							return repeatGroup.Rows[lastRow][propertyDefinition.PropertyIndex];
						}
					}
					return propertyGroup[propertyDefinition.PropertyIndex];
				}
			}
			return base.GetPropertyForLoad(y, z);
		}

		public virtual void NotifyStateInstanceValueChanged()
		{
			Storage.ObjectDefinition obj = Parent;
			if (obj != null)
			{
				// A state value change asks the parent definition to re-run validation.
				obj.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.Validation);
			}
		}

		public virtual Dorvetec.AutoCompleteChoiceType AutoCompleteChoiceType => Dorvetec.AutoCompleteChoiceType.ElementInstance;

		public virtual ValueKind AutoCompleteChoiceIconIndex => ValueKind.Value5;

		protected virtual string XmlType => definition.Name;

		protected virtual string ReadableXmlType => XmlType;

		protected virtual void WriteAdditionalXml(XmlWriter y)
		{
		}

		protected virtual void WriteWholeBodyToXml(XmlWriter y, ItemsDocumentWriter z)
		{
			propertyGroup.WriteXml(y, z);
			WriteAdditionalXml(y);
		}

		public void WriteElementXml(XmlWriter y, ItemsDocumentWriter z)
		{
			// Optional attributes are written only when meaningful: ReadableType when it differs
			// from Type, AutoCreated when true, Scope only for Public, and Description when
			// non-empty. On reading, a missing Scope leaves the scope unchanged.
			y.WriteStartElement("Element");
			XmlFormatter.WriteAttribute(y, "Type", XmlType);
			if (XmlType != ReadableXmlType)
			{
				XmlFormatter.WriteAttribute(y, "ReadableType", ReadableXmlType);
			}
			XmlFormatter.WriteBoolAttributeIfTrue(y, "AutoCreated", AutoCreated);
			XmlFormatter.WriteAttribute(y, "Name", InstanceName);
			if (GetScope() == Dorvetec.DorvetecEnums.ElementScope.Public)
			{
				XmlFormatter.WriteAttribute(y, "Scope", "Public");
			}
			if (!string.IsNullOrEmpty(Description))
			{
				XmlFormatter.WriteAttribute(y, "Description", Description);
			}
			WriteWholeBodyToXml(y, z);
			y.WriteEndElement();
		}

		protected virtual void ReadAttributesFromXml(XmlReader y, XmlReadContext z, Dictionary<string, string> aa)
		{
		}

		protected virtual bool ReadBodyFromXml(XmlReader y, XmlReadContext z)
		{
			return false;
		}

		protected virtual void ReadFromXmlDone(XmlReader y, XmlReadContext z, Dictionary<string, string> aa)
		{
		}

		protected virtual bool ReadWholeBodyFromXml(XmlReader y, XmlReadContext z, string aa)
		{
			// The property group gets the first chance at each body node; the subclass hook is
			// tried only when the group returns false.
			if (propertyGroup.ReadXml(y, z))
			{
				return true;
			}
			if (ReadBodyFromXml(y, z))
			{
				return true;
			}
			return false;
		}

		protected virtual bool TrackReadInObjectRenames => false;

		protected virtual bool SetInstanceNameOnPaste => true;

		[SpecialName]
		public bool IsReadingXml()
		{
			return readingXml;
		}

		[SpecialName]
		private void SetReadingXml(bool y)
		{
			readingXml = y;
		}

		public void ReadElementXml(XmlReader y, XmlReadContext z)
		{
			string aa = y.Name;
			string nodeType = aa;
			Dictionary<string, string> batchInstRefs = new Dictionary<string, string>();
			SetReadingXml(true);
			try
			{
				XmlFormatter.ReadElementWithoutEmptyBody(y, nodeType, (XmlFormatter.ReadAttributesHandler)delegate(XmlReader elementReader)
				{
					bool flag = false;
					string text = elementReader.GetAttribute("Name");
					// In Paste mode the name is applied only if SetInstanceNameOnPaste allows it;
					// in other modes it is always applied. A non-empty name that differs ignoring
					// case is made unique under the parent when pasting. For example, an element
					// "Element1" reading Name="Server" is renamed "Server", and all properties are
					// recompiled.
					if (z.GetImportMode() == XmlReadContext.ImportMode.Paste && SetInstanceNameOnPaste || z.GetImportMode() != XmlReadContext.ImportMode.Paste)
					{
						if (!string.IsNullOrEmpty(text) && !ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(text, InstanceName))
						{
							if (z.GetImportMode() == XmlReadContext.ImportMode.Paste && Parent != null)
							{
								string uniqueName = Parent.GetUniqueName(text, false);
								if (InstanceName != uniqueName)
								{
									InstanceName = uniqueName;
									flag = true;
								}
							}
							else if (InstanceName != text)
							{
								InstanceName = text;
								flag = true;
							}
						}
					}
					if (flag)
					{
						propertyGroup.CompileAll();
					}
					if (TrackReadInObjectRenames)
					{
						// Records the name from the file against the final name; text is null when
						// the attribute is absent.
						z.RecordRename(text, InstanceName);
					}
					XmlFormatter.ReadBoolAttribute(y, "AutoCreated", (Action<bool>)delegate(bool isAutoCreated)
					{
						AutoCreated = isAutoCreated;
					});
					// Only "Public", in any case, changes the scope; any other value keeps the
					// current one.
					if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(elementReader.GetAttribute("Scope"), "Public"))
					{
						SetScope(Dorvetec.DorvetecEnums.ElementScope.Public);
					}
					string attribute = elementReader.GetAttribute("Description");
					if (!string.IsNullOrEmpty(attribute))
					{
						Description = attribute;
					}
					// batchInstRefs is shared between this hook and ReadFromXmlDone, so subclasses
					// can carry attribute data through to the end of the body.
					ReadAttributesFromXml(y, z, batchInstRefs);
				}, (XmlFormatter.ReadBeginBodyHandler)null, (XmlFormatter.ReadBodyHandler)((XmlReader elementReader) => ReadWholeBodyFromXml(elementReader, z, aa)), (XmlFormatter.ReadEndBodyHandler)delegate(XmlReader elementReader)
				{
					ReadFromXmlDone(elementReader, z, batchInstRefs);
				});
			}
			finally
			{
				SetReadingXml(false);
			}
		}

		public static ModelElement ReadFromXml(XmlReader y, XmlReadContext z, Storage.ObjectDefinition aa, ServiceContainer ab)
		{
			// Returns null unless the current node is "Element" with a non-empty Type.
			// ReadableType is used only in the missing-definition warning, which precedes the
			// fallback to a default definition.
			y.MoveToContent();
			if (y.Name == "Element")
			{
				string ad = y.GetAttribute("Type");
				string value = ad;
				XmlFormatter.ReadBoolAttribute(y, "ReadableType", (Action<string>)delegate(string readableType)
				{
					value = readableType;
				});
				bool readable = false;
				XmlFormatter.ReadBoolAttribute(y, "AutoCreated", (Action<bool>)delegate(bool isAutoCreated)
				{
					readable = isAutoCreated;
				});
				if (!string.IsNullOrEmpty(ad))
				{
					ElementDefinition val = ElementDefinition.FindDefinition(ad, ab);
					if (val == null)
					{
						Guid result = Guid.Empty;
						if (Guid.TryParse(ad, out result))
						{
							z.AddWarning(string.Format(ResourceStrings.LoadWarningCouldNotFindElement(), value), null);
						}
						else
						{
							z.AddWarning(string.Format(ResourceStrings.LoadWarningCouldNotFindElement(), value), (string)null);
						}
						val = Resources2.ElementDefinition2.GetDefinition(z.GetContext());
					}
					ModelElement val2 = null;
					// An auto-created element is matched by Name and element type among the
					// definition's existing elements, and the first match is reused instead of
					// adding another.
					if (readable)
					{
						string nameValue = string.Empty;
						XmlFormatter.ReadBoolAttribute(y, "Name", (Action<string>)delegate(string name)
						{
							nameValue = name;
						});
						if (!string.IsNullOrWhiteSpace(nameValue))
						{
							val2 = aa.EnumerateElements(nameValue, val.ElementType, Guid.Empty).FirstOrDefault();
						}
					}
					if (val2 == null)
					{
						// A new element gets a placeholder unique name; ReadElementXml then replaces it
						// with the name from the file.
						val2 = aa.AddElementFromType(val, aa.GetUniqueName("Element"), Dorvetec.DorvetecEnums.ElementScope.Private, false);
					}
					val2.ReadElementXml(y, z);
					return val2;
				}
			}
			return null;
		}

		private string GetDescriptionText()
		{
			return Description;
		}

		private void SetDescriptionText(string y)
		{
			Description = y;
		}

		private bool IsPublicScope()
		{
			return GetScope() == Dorvetec.DorvetecEnums.ElementScope.Public;
		}

		private void SetPublicScope(bool y)
		{
			SetScope(y ? Dorvetec.DorvetecEnums.ElementScope.Public : Dorvetec.DorvetecEnums.ElementScope.Private);
		}

		protected partial class InstanceNameProperty : DelegatedProperty<string>, IRestorableProperty
		{
			private readonly ModelElement element;

			/// <summary>
			/// The element's instance name as a grid row; a new name must pass the element's
			/// interactive rename check.
			/// </summary>
			public InstanceNameProperty(ModelElement element)
				: base(() => element.InstanceName, value => element.InstanceName = value, element.CanInteractivelyRenameTo, null, null, null, null, null, null)
			{
				// Kept so SetRestorableProperty can reach the element's parent and rename it.
				this.element = element;
			}

			public object SetRestorableProperty(object value, object restorehandle)
			{
				using Storage.ObjectDefinition.ContextScope fxw = element.Parent?.CreateBinding(element, restorehandle);
				// Without a parent, or while another binding scope of the parent is open, no rename
				// scope can be opened, so nothing is changed and null is returned.
				if (fxw == null)
				{
					return null;
				}
				using (fxw.GetDisposable())
				{
					// A null value renames nothing but still opens and closes the scope, and its
					// state is returned; other values are converted with ToString.
					if (value != null)
					{
						element.InstanceName = value.ToString();
					}
				}
				return fxw.GetState();
			}
		}
	}
}
