namespace Storage
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using App.Experiments;
    using Dorvetec.DorvetecEnums;
    using Localization;
    using LogExpressions;
    using Properties2;
    using PropertyGrid;
    using Schedules;
    using Xml;

    /// <summary>
    /// An object placed in a model: an instance of an object definition with its own location,
    /// orientation and size in the facility, written in the model's Objects element.
    /// </summary>
    internal partial class IExportContext2 : ModelElement, GalteZa.IIntelligentObject
    {
        public const string ObjectTag = "Object";
        private const string PositionCategory = "Position";
        private const string SizeCategory = "Size";
        private const int ObjectIconIndex = 0;

        private LocationData location = LocationData.Origin;
        private double yaw;
        private ResizeInfo size = new ResizeInfo(1.0, 1.0, 1.0);
        private readonly HashSet<RuntimeWarning> suppressedWarnings = new HashSet<RuntimeWarning>();

        public IExportContext2(ObjectDefinition definition, string instanceNameOverride, ElementScope scope)
            : base(definition, instanceNameOverride, scope)
        {
        }

        public override int IconIndex => ObjectIconIndex;

        /// <summary>
        /// The properties ObjectDefinition.DefineSchema adds after the element's own (ParentCostCenter
        /// to CurrentSizeIndex). This class reads them by name; objects of derived definitions bind
        /// their own after them.
        /// </summary>
        private const int ObjectPropertyCount = 20;

        protected override int BindPropertyInstanceReferences(int index)
        {
            index = base.BindPropertyInstanceReferences(index);
            return index + ObjectPropertyCount;
        }

        /// <summary>
        /// An object without a run space of its own kind runs as a plain object run space.
        /// </summary>
        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parentObjectRunSpace, ModelRun run)
        {
            return new ObjectRunSpace(parentObjectRunSpace, run, this);
        }

        /// <summary>
        /// A placed object's run space is the parent run space's child object at its RunSpaceIndex
        /// (the object's slot in the definition's ModelObjects, the list ChildObjects is built from).
        /// </summary>
        protected override ElementRunSpace GetRunSpaceOutOfParent(ObjectRunSpace parentObjectRunSpace)
        {
            return parentObjectRunSpace.ChildObjects[this.RunSpaceIndex];
        }

        /// <summary>
        /// The definition this object is an instance of.
        /// </summary>
        public ObjectDefinition Definition => this.definition as ObjectDefinition;

        /// <summary>
        /// The object's property values, by property index.
        /// </summary>
        public Bindings.TableRow PropertyValues => this.propertyGroup;

        #region Placement

        public LocationData Location
        {
            get { return this.location; }
            set
            {
                if (this.location == value)
                {
                    return;
                }
                this.location = value;
                RaisePropertyChanged("Location");
            }
        }

        /// <summary>
        /// Rotation about the vertical axis, in degrees.
        /// </summary>
        public double Yaw
        {
            get { return this.yaw; }
            set
            {
                if (this.yaw == value)
                {
                    return;
                }
                this.yaw = value;
                RaisePropertyChanged("Yaw");
            }
        }

        /// <summary>
        /// Moves the object; a move that is On is also told to the model the object is placed in,
        /// so what depends on the layout follows it.
        /// </summary>
        public void MoveTo(LocationData newLocation, ToggleKind kind)
        {
            Location = TransformSetFacilityLocation(newLocation, kind);
            if (kind == ToggleKind.On)
            {
                Parent?.ApplyChanges(ObjectDefinition.ChangeFlags.All);
            }
        }

        public ResizeInfo Size => this.size;

        /// <summary>
        /// notify passes on to HandleSizeChanged, which raises the change only when it is set.
        /// </summary>
        public void SetSize(ResizeInfo newSize, bool notify)
        {
            if (this.size == newSize)
            {
                return;
            }
            this.size = newSize;
            HandleSizeChanged(newSize, notify);
        }

        protected virtual void HandleSizeChanged(ResizeInfo resizeInfo, bool flag)
        {
            if (flag)
            {
                RaisePropertyChanged("Size");
            }
        }

        /// <summary>
        /// Objects whose placement is fixed by what they attach to hide the position rows.
        /// </summary>
        protected virtual bool ShowPositionAndOrientationProperties => true;

        /// <summary>
        /// Objects sized by other means hide the size rows.
        /// </summary>
        protected virtual bool ShowSizeListIndex => true;

        public override TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition factory)
        {
            base.GetGridPropertyItemList(items, factory);
            if (ShowPositionAndOrientationProperties)
            {
                TreeItem position = items.FindOrAdd(PositionCategory);
                AddNumberRow(items, position, "X", "Position along the X axis.", this.location.X, 0.0, value => Location = new LocationData(value, this.location.Y, this.location.Z));
                AddNumberRow(items, position, "Y", "Position along the Y axis.", this.location.Y, 0.0, value => Location = new LocationData(this.location.X, value, this.location.Z));
                AddNumberRow(items, position, "Z", "Position along the Z axis.", this.location.Z, 0.0, value => Location = new LocationData(this.location.X, this.location.Y, value));
                AddNumberRow(items, position, "Yaw", "Rotation about the vertical axis, in degrees.", this.yaw, 0.0, value => Yaw = value);
            }
            if (ShowSizeProperty && ShowSizeListIndex)
            {
                TreeItem sizeCategory = items.FindOrAdd(SizeCategory);
                AddNumberRow(items, sizeCategory, "Length", "Size along the object's own axis.", this.size.Depth, 1.0, value => SetSize(new ResizeInfo(this.size.Width, this.size.Height, value), true));
                AddNumberRow(items, sizeCategory, "Width", "Size across the object.", this.size.Width, 1.0, value => SetSize(new ResizeInfo(value, this.size.Height, this.size.Depth), true));
                AddNumberRow(items, sizeCategory, "Height", "Size upwards.", this.size.Height, 1.0, value => SetSize(new ResizeInfo(this.size.Width, value, this.size.Depth), true));
            }
            return items;
        }

        private static void AddNumberRow(TreeItemList items, TreeItem category, string name, string description, double value, double defaultValue, Action<double> setter)
        {
            double current = value;
            items.Add(new TreeItem(name, category, defaultValue, current, Dorvetec.PropertyGridFeel.edit, description, new DelegatedProperty<double>(() => current, setter)));
        }

        #endregion

        #region Warnings

        /// <summary>
        /// True when runs were told to stop reporting this warning for this instance.
        /// </summary>
        public bool SuppressesWarning(RuntimeWarning warning)
        {
            return warning != null && suppressedWarnings.Contains(warning);
        }

        /// <summary>
        /// Stops reporting the warning (same identifier and location trail) for this instance.
        /// </summary>
        public void SuppressWarning(RuntimeWarning warning)
        {
            if (warning != null)
            {
                suppressedWarnings.Add((RuntimeWarning)warning.Clone());
            }
        }

        #endregion

        #region Xml

        /// <summary>
        /// Writes the whole Object element; the type names the definition through the writer, so
        /// the definition is saved with the document's shared items.
        /// </summary>
        public void WriteInstanceXml(XmlWriter writer, ItemsDocumentWriter documentWriter)
        {
            writer.WriteStartElement(ObjectTag);
            ObjectDefinition typeDefinition = this.definition as ObjectDefinition;
            XmlFormatter.WriteAttribute(writer, "Type", typeDefinition != null ? documentWriter.RegisterDefinition(typeDefinition) : XmlType);
            XmlFormatter.WriteBoolAttributeIfTrue(writer, "AutoCreated", AutoCreated);
            XmlFormatter.WriteAttribute(writer, "Name", InstanceName);
            if (GetScope() == ElementScope.Public)
            {
                XmlFormatter.WriteAttribute(writer, "Scope", "Public");
            }
            if (!string.IsNullOrEmpty(Description))
            {
                XmlFormatter.WriteAttribute(writer, "Description", Description);
            }
            WriteWholeBodyToXml(writer, documentWriter);
            writer.WriteEndElement();
        }

        protected override void WriteWholeBodyToXml(XmlWriter writer, ItemsDocumentWriter documentWriter)
        {
            // Attributes must go before any child element of the object.
            WriteAttributesToXml(writer, documentWriter);
            WriteBodyToXml(writer, documentWriter);
        }

        protected virtual void WriteAttributesToXml(XmlWriter writer, ItemsDocumentWriter documentWriter)
        {
            XmlFormatter.WriteVector3Attribute(writer, "Location", this.location);
            XmlFormatter.WriteDoubleAttribute(writer, "Yaw", this.yaw, 0.0);
            XmlFormatter.WriteAttribute(writer, "Size", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", this.size.Width, this.size.Height, this.size.Depth));
            WriteSizeListAttribute(writer);
        }

        /// <summary>
        /// The property values of the object, then what derived objects add.
        /// </summary>
        protected virtual void WriteBodyToXml(XmlWriter writer, ItemsDocumentWriter documentWriter)
        {
            base.WriteWholeBodyToXml(writer, documentWriter);
        }

        protected override void ReadAttributesFromXml(XmlReader reader, XmlReadContext context, Dictionary<string, string> additionalAttributesToStore)
        {
            base.ReadAttributesFromXml(reader, context, additionalAttributesToStore);
            XmlFormatter.ReadBoolAttribute(reader, "Location", (LocationData value) => this.location = value);
            XmlFormatter.ReadBoolAttribute(reader, "Yaw", (double value) => this.yaw = value);
            string sizeText = reader.GetAttribute("Size");
            if (!string.IsNullOrEmpty(sizeText))
            {
                string[] parts = sizeText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                double width, height, depth;
                if (parts.Length == 3
                    && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out width)
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out height)
                    && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out depth))
                {
                    this.size = new ResizeInfo(width, height, depth);
                }
            }
            ReadSizeListAttribute(reader);
        }

        /// <summary>
        /// Reads an Object element into a new instance of the definition it names, placed in the
        /// parent model. Null when the reader is not on an Object element; an unknown type is
        /// reported as a load warning.
        /// </summary>
        public static IExportContext2 ReadInstance(XmlReader reader, XmlReadContext context, ObjectDefinition parent)
        {
            if (reader.NodeType != XmlNodeType.Element || reader.Name != ObjectTag)
            {
                return null;
            }
            string typeName = reader.GetAttribute("Type");
            string name = reader.GetAttribute("Name");
            ObjectDefinition typeDefinition = context.FindDefinition(typeName, context, context.GetProject(), false, true);
            IExportContext2 instance = typeDefinition?.CreateInstance(name) as IExportContext2;
            if (instance == null)
            {
                // The caller skips the element it did not read.
                context.AddWarning(string.Format(CultureInfo.InvariantCulture, "The object '{0}' of type '{1}' could not be read because its type was not found.", name, typeName), null);
                return null;
            }
            instance.Parent = parent;
            if (parent != null && !parent.ModelObjects.Contains(instance))
            {
                instance.RunSpaceIndex = parent.ModelObjects.Count;
                parent.ModelObjects.Add(instance);
            }
            instance.ReadElementXml(reader, context);
            return instance;
        }

        #endregion
    }
}
