/*
 * A text label placed at a 3D point. Every change to its text, position or offset is reported to
 * the ChangeTracker supplied at construction. It is shown through a nested display instance that
 * takes a graphics node from the container, binds the node to the label, and copies the text and
 * the offset position into the node on each update. It saves to and loads from a FloatingLabel XML
 * element with Center, Layer and Locked attributes and an optional Text child. It exposes its text
 * to the property grid through a delegated property.
 */
using System.Collections.Generic;
using DorvetecTypes;

namespace Visuals
{
    internal class FloatingLabel : App.Tools.IDisplayContainer, App.Geometry.IPositionable, PropertyGrid2.IGridObject, Behaviors.IDeletable, PropertyGrid2.IOwnedByBag, Behaviors.IDeletable2
    {
        public const string FloatingLabelElement = "FloatingLabel";
        private App.Geometry.ChangeTracker changeTracker;
        public static readonly string DefaultText = "Text";
        /// <summary>
        /// A new label starts with DefaultText, which is also the grid default and the preview text
        /// used by PointCollector.
        /// </summary>
        private string labelText = DefaultText;
        private DorvetecTypes.Vector3 location;
        private bool editsLocked;

        /// <summary>
        ///     Create a label.
        /// </summary>
        /// <param name="position">The position of the text handle</param>
        /// <param name="coordinator"></param>
        public FloatingLabel(DorvetecTypes.Vector3 position, App.Geometry.ChangeTracker coordinator)
        {
            changeTracker = coordinator;
            location = position;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetText()
        {
            return labelText;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetText(string value)
        {
            labelText = value;
            // Each setter notifies Modified with the same true flag, so text, position and Offset
            // changes all reach the tracker the same way.
            changeTracker.NotifyChanged(this, App.Geometry.ChangeTracker.ChangeKind.Modified, true);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public DorvetecTypes.Vector3 GetPosition()
        {
            return location;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetPosition(DorvetecTypes.Vector3 value)
        {
            location = value;
            changeTracker.NotifyChanged(this, App.Geometry.ChangeTracker.ChangeKind.Modified, true);
        }

        #region Delete

        public void Delete(App.Geometry.ChangeTracker coordinator)
        {
            // Deletion is reported through the tracker stored at construction.
            changeTracker.NotifyDeleted(this, App.Geometry.ChangeTracker.DeleteKind.Removed);
        }

        #endregion Delete

        #region Handles

        public System.Collections.Generic.List<IRenderableItem> Handles
        {
            get
            {
                return null;
            }
        }

        #endregion Handles

        #region CreateDisplayInstance

        public Behaviors.DisplayInstance CreateDisplayInstance(App.Geometry.IDisplayNode container, App.Geometry.ChangeTracker coordinator, App.Geometry.VisualAlignment graphicsInfo, DorvetecTypes.Vector3 offset)
        {
            return new FloatingLabelDisplay(this, container, coordinator, offset);
        }

        #endregion CreateDisplayInstance

        #region BoundingBox

        public DorvetecTypes.AxisAlignedBox BoundingBox
        {
            get
            {
                DorvetecTypes.AxisAlignedBox axisAlignedBox = new DorvetecTypes.AxisAlignedBox();
                // The box reaches UNIT_SCALE beyond location on each side along every axis, so its
                // size does not depend on the text.
                axisAlignedBox.SetExtents(location - DorvetecTypes.Vector3.UNIT_SCALE, location + DorvetecTypes.Vector3.UNIT_SCALE);

                return axisAlignedBox;
            }
        }

        #endregion BoundingBox

        #region Offset

        public void Offset(DorvetecTypes.Vector3 offset, App.Geometry.ModeKind info)
        {
            // Moves relative to the current location, unlike SetPosition which sets it outright.
            location = location + offset;
            changeTracker.NotifyChanged(this, App.Geometry.ChangeTracker.ChangeKind.Modified, true);
        }

        #endregion Offset

        #region Position

        public DorvetecTypes.Vector3 Position
        {
            get
            {
                return location;
            }
        }

        #endregion Position

        #region grid

        #region GetClassName

        public string GetGridObjectClassName()
        {
            return global::Localization.ResourceStrings.FloatingLabelClassName();
        }

        #endregion GetClassName

        public string GetGridObjectDescription()
        {
            return global::Localization.ResourceStrings.FloatingLabelDescription();
        }
        public string GetGridObjectInstanceName()
        {
            return this.GetText();
        }
        public PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList aggregateList, Bindings.ObjectDefinition associatedObject)
        {
            PropertyGrid.TreeItem textCat = aggregateList.FindOrAdd(Localization.ResourceStrings.CategoryName_Appearance);
            // The grid reads and writes through GetTextValue and SetTextValue, so a grid edit goes
            // through SetText and notifies the tracker.
            aggregateList.Add(new PropertyGrid.TreeItem(global::Localization.ResourceStrings.FloatingLabelTextName(), textCat, this.GetText(), DefaultText, Dorvetec.PropertyGridFeel.none, global::Localization.ResourceStrings.FloatingLabelTextDescription(), new Properties2.DelegatedProperty<string>(GetTextValue, SetTextValue, null, null, null, null, null, null, null)));
            return aggregateList;
        }
        #endregion grid

        #region Serialization

        public void WriteToXml(System.Xml.XmlWriter xmlWriter, App.Tools.SymbolExportWriter streams)
        {
            xmlWriter.WriteStartElement(FloatingLabelElement);
            // The point is written with PointFormatter.Format and parsed back with
            // PointFormatter.Parse in ReadAttributes.
            Xml.XmlFormatter.WriteAttribute(xmlWriter, "Center", App.Geometry.PointFormatter.Format(this.GetPosition()));
            Xml.XmlFormatter.WriteAttributeIfNotEmpty(xmlWriter, "Layer", changeTracker.GetLayerName(this));
            Xml.XmlFormatter.WriteBoolAttributeIfTrue(xmlWriter, "Locked", this.EditsLocked);
            // An empty or null text writes no Text element. On reload the label then keeps
            // whatever text it already had, which is DefaultText for a newly constructed label.
            if (!string.IsNullOrEmpty(this.GetText()))
            {
                xmlWriter.WriteElementString("Text", this.GetText());
            }
            xmlWriter.WriteEndElement();
        }

        public void ReadFromXml(System.Xml.XmlReader xmlReader, Xml.XmlReadContext streams)
        {
            // Attributes are handled by ReadAttributes and children by ReadChildElement.
            Xml.XmlFormatter.ReadSimpleElement(xmlReader, FloatingLabelElement, ReadAttributes, ReadChildElement);
        }

        #endregion Serialization

        public bool IsOwnedBy(Bindings.ObjectDefinition owningModel)
        {
            return changeTracker.IsAssociatedWith(owningModel);
        }

        public bool EditsLocked
        {
            get
            {
                return editsLocked;
            }
            set
            {
                editsLocked = value;
            }
        }

        private string GetTextValue() { return this.GetText(); }
        private void SetTextValue(string value)
        {
            this.SetText(value);
        }
        private void ReadAttributes(System.Xml.XmlReader xmlReader)
        {
            string point = xmlReader.GetAttribute("Center");
            // A missing Center keeps the current location. A present one goes through SetPosition
            // and triggers a change notification.
            if (!string.IsNullOrEmpty(point))
            {
                this.SetPosition(App.Geometry.PointFormatter.Parse(point));
            }
            // The layer is not stored on the label itself. It is passed to the tracker with
            // SetLayer and read back with GetLayerName when writing.
            Xml.XmlFormatter.ReadBoolAttribute(xmlReader, "Layer", SetLayerName);
            Xml.XmlFormatter.ReadBoolAttribute(xmlReader, "Locked", SetEditsLockedValue);
        }
        private void SetLayerName(string value) { changeTracker.SetLayer(this, value); }
        private void SetEditsLockedValue(bool value) { this.EditsLocked = value; }
        private bool ReadChildElement(System.Xml.XmlReader xmlReader)
        {
            return Xml.XmlFormatter.ReadSimpleElement(xmlReader, "Text", null, ReadTextContent);
        }
        /// <summary>
        /// The value read is applied through SetText, so loading text also notifies the tracker.
        /// </summary>
        private bool ReadTextContent(System.Xml.XmlReader xmlReader)
        {
            return Xml.XmlFormatter.ReadBinaryData(xmlReader, SetTextFromXml);
        }
        private void SetTextFromXml(string value)
        {
            SetText(value);
        }

        /// <summary>
        /// Shows one label as a single graphics node taken from the container. The offset is added
        /// to the label's position each time it is drawn.
        /// </summary>
        private class FloatingLabelDisplay : Behaviors.DisplayInstance
        {
            private FloatingLabel label;
            private Expressions.GraphicsNode node;
            private Vector3 offset;

            public FloatingLabelDisplay(FloatingLabel source, App.Geometry.IDisplayNode container, App.Geometry.ChangeTracker coordinator, Vector3 offset)
            {
                this.label = source;
                this.Offset = offset;
                // The node is bound to the label and then updated immediately, so it shows the
                // current text and position as soon as it is built.
                node = container.GetFaceList();
                ((App.Geometry.IVisualTransform)node).SetEndpoint(label);
                UpdateGraphics(App.Geometry.UpdateReason.Immediate, container, coordinator, Vector3.UNIT_SCALE, null, null, null);
            }

            public void UpdateGraphics(App.Geometry.UpdateReason showConnectors, App.Geometry.IDisplayNode container, App.Geometry.ChangeTracker coordinator, Vector3 scaleChange, Expressions.DisplayGroup flowchartDisplays, Storage.ObjectRunSpace navigatorObjects, Behaviors.ContextStack editorObjects)
            {
                node.SetText(label.GetText());
                ((App.Geometry.IVisualTransform)node).MoveTo(label.GetPosition() + this.Offset);
            }

            public void DestroyGraphics(Expressions.DisplayGroup removeFrom)
            {
                // Removes the node from the given group, or else releases it as PointCollector
                // does with its preview. Nulling the node makes a second call do nothing.
                if (node != null)
                {
                    if (removeFrom != null)
                    {
                        removeFrom.RemoveChild(node);
                    }
                    else
                    {
                        ((App.Geometry.IVisualTransform)node).LinkEndpoint();
                    }
                    node = null;
                }
            }

            public System.Collections.Generic.IEnumerable<App.Geometry.IVisualTransform> TopLevelDisplays
            {
                get
                {
                    // Yields exactly one element, the current node.
                    yield return node;
                }
            }

            public Vector3 Offset { get { return this.offset; } set { this.offset = value; } }
            public System.Collections.Generic.IEnumerable<Behaviors.DisplayInstance> ChildDisplays
            {
                get
                {
                    return null;
                }
            }

            public App.Tools.IDisplayContainer Source
            {
                get
                {
                    return label;
                }
            }

            public System.Collections.Generic.IEnumerable<DorvetecTypes.IMaterial> AppliedMaterials
            {
                get
                {
                    return null;
                }
            }
        }
    }
}
