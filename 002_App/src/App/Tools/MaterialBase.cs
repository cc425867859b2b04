/*
 * Builds the rendering material for a described, property-grid-visible item, caches it, and saves
 * or loads the item as XML. GetMaterial calls the subclass's CreateMaterial only on a cache miss.
 * It keeps either one weakly held material shared by every factory, or one material per factory
 * when SpecializePerMaterialProvider is true. WriteXml writes a full definition tagged with the
 * instance Guid, while WriteReference writes only a MaterialRef carrying that Guid and queues the
 * material on the export writer. ReadMaterial picks a concrete subclass from the element name and
 * fills it, and ReadReference looks up a MaterialRef Guid through the read context.
 */
using System;
using System.Xml;
using System.Drawing;

namespace App.Tools
{
    internal abstract class MaterialBase : IDisposable, Decorations.IDescribedItem, System.ComponentModel.INotifyPropertyChanged, Dorvetec.IItemDescriptor, PropertyGrid2.IGridObject
    {
        
        /// <summary>
        /// Called only from GetMaterial when nothing usable is cached; the result is then stored,
        /// per factory or behind the shared weak reference.
        /// </summary>
        internal abstract DorvetecTypes.IMaterial CreateMaterial(App.Geometry.IMaterialFactory p0);

        public abstract string Name { get; }

        public abstract string Description { get; }

        public abstract System.Drawing.Image GetOrCreateThumbnail(App.Geometry.IDisplayLibrary host, int p1, int p2);

        public abstract string ObjectType { get; }

        public abstract System.Drawing.Image Icon { get; }

        public abstract void Rename(string p0);

        public abstract bool CanRenameTo(string p0, ref string p1);

        public abstract PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList p0, Bindings.ObjectDefinition p1);

        /// <summary>
        /// When true, GetMaterial caches a separate material for each factory instead of one shared
        /// material; the base returns false.
        /// </summary>
        internal virtual bool SpecializePerMaterialProvider
        {
            get { return false; }
        }

        /// <summary>
        /// Keys are held weakly, so a cached material stays reachable only while its factory key is
        /// alive and is dropped along with it.
        /// </summary>
        private readonly System.Runtime.CompilerServices.ConditionalWeakTable<App.Geometry.IMaterialFactory, DorvetecTypes.IMaterial> materialsByProvider =
            new System.Runtime.CompilerServices.ConditionalWeakTable<App.Geometry.IMaterialFactory, DorvetecTypes.IMaterial>();

        public DorvetecTypes.IMaterial GetMaterial(App.Geometry.IMaterialFactory provider)
        {
            DorvetecTypes.IMaterial material = null;
            if (SpecializePerMaterialProvider)
            {
                // Unlike the shared path below, this path does not check provider for null, and
                // ConditionalWeakTable rejects a null key with ArgumentNullException.
                if (materialsByProvider.TryGetValue(provider, out material))
                {
                    return material;
                }
                material = CreateMaterial(provider);
                materialsByProvider.Add(provider, material);
            }
            else
            {
                // The shared material is held only through a WeakReference, so after a collection
                // Target is null and the next call builds a new one.
                if (materialRef != null)
                {
                    material = materialRef.Target as DorvetecTypes.IMaterial;
                }
                if (materialRef == null || (object)material == null)
                {
                    // With a null provider and no live shared material, the method returns null
                    // without creating anything.
                    if (provider != null)
                    {
                        material = CreateMaterial(provider);
                        materialRef = new System.WeakReference(material);
                    }
                }
            }
            return material;
        }

        /// <summary>
        /// Written as the "Id" attribute by WriteXml and replaced by ReadHeader when a parsed
        /// element carries a non-empty Id.
        /// </summary>
        protected System.Guid uniqueId = System.Guid.Empty;

        /// <summary>
        /// The field is protected and ReadHeader can overwrite it, so UniqueID regenerates the Guid
        /// lazily if it has been left Empty.
        /// </summary>
        private void EnsureUniqueId()
        {
            if (uniqueId == System.Guid.Empty)
            {
                uniqueId = System.Guid.NewGuid();
            }
        }

        public System.Guid UniqueID
        {
            get
            {
                EnsureUniqueId();
                return uniqueId;
            }
        }

        /// <summary>
        /// Every instance starts with a fresh Guid; loading from XML overwrites it with the stored
        /// Id.
        /// </summary>
        public MaterialBase()
        {
            uniqueId = System.Guid.NewGuid();
        }

        public void Dispose()
        {
            this.ReleaseMaterials(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes the per-factory entries without disposing them, and disposes the shared material
        /// only if the weak reference still resolves to a live object.
        /// </summary>
        protected virtual void ReleaseMaterials(bool disposing)
        {
            if (disposing)
            {
                materialsByProvider.Clear();
                DorvetecTypes.IMaterial material = null;
                if (materialRef != null)
                {
                    material = materialRef.Target as DorvetecTypes.IMaterial;
                }
                if ((object)material != null)
                {
                    ((System.IDisposable)material).Dispose();
                    material = null;
                }
                materialRef = null;
            }
        }

        public virtual int ByteCount
        {
            get { return 0; }
        }

        private System.WeakReference materialRef;

        /// <summary>
        /// Raised through RaiseChanged for IDescribedItem listeners; it is separate from
        /// PropertyChanged.
        /// </summary>
        public event System.Action<Decorations.IDescribedItem> Changed;

        protected void RaiseChanged()
        {
            if (Changed != null)
            {
                Changed(this);
            }
        }

        public PropertyGrid2.IGridObject PropertyGridObject
        {
            get { return this; }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// These descriptor members return fixed values: the object itself, no group or category,
        /// -1 for both icon indices and no summary, while DisplayName mirrors Name.
        /// </summary>
        public object Item
        {
            get { return this; }
        }

        public string Group
        {
            get { return null; }
        }

        public int GroupImportance
        {
            get { return 0; }
        }

        public string DisplayName
        {
            get { return Name; }
        }

        public string Category
        {
            get { return null; }
        }

        public int IconIndex
        {
            get { return -1; }
        }

        public int StateIconIndex
        {
            get { return -1; }
        }

        public string Summary
        {
            get { return null; }
        }

        public string GetGridObjectClassName()
        {
            return global::Localization.ResourceStrings.MaterialClassName();
        }

        public string GetGridObjectDescription()
        {
            return global::Localization.ResourceStrings.MaterialDescription();
        }

        public string GetGridObjectInstanceName()
        {
            return Name;
        }

        /// <summary>
        /// Names the element that WriteXml opens; ReadMaterial recognises only the four names
        /// listed in IsMaterialElement.
        /// </summary>
        internal abstract string XmlElementName { get; }

        internal virtual void WriteAttributesToXml(System.Xml.XmlWriter writer)
        {
            
        }

        internal virtual void WriteBodyToXml(System.Xml.XmlWriter writer, SymbolExportWriter exportWriter)
        {
            
        }

        /// <summary>
        /// The order matters: XmlWriter cannot add attributes once child content exists, so the Id
        /// and WriteAttributesToXml must come before WriteBodyToXml.
        /// </summary>
        public void WriteXml(XmlWriter writer, SymbolExportWriter exportWriter)
        {
            writer.WriteStartElement(XmlElementName);
            global::Xml.XmlFormatter.WriteAttribute(writer, "Id", uniqueId.ToString());
            WriteAttributesToXml(writer);
            WriteBodyToXml(writer, exportWriter);
            writer.WriteEndElement();
        }
        
        /// <summary>
        /// Each call writes another MaterialRef, but the material is added to
        /// exportWriter.Materials only if no entry has the same UniqueID, so three references to
        /// one material give one entry.
        /// </summary>
        public void WriteReference(XmlWriter writer, SymbolExportWriter exportWriter)
        {
            writer.WriteStartElement("MaterialRef");
            global::Xml.XmlFormatter.WriteAttribute(writer, "Id", UniqueID.ToString());
            writer.WriteEndElement();
            if (exportWriter.Materials.Find(HasSameId) == null)
            {
                exportWriter.Materials.Add(this);
            }
        }

        private bool HasSameId(MaterialBase other)
        {
            return other.UniqueID == UniqueID;
        }

        /// <summary>
        /// When true, ReadXml skips the element and its subtree instead of parsing it.
        /// </summary>
        protected internal abstract bool IsAlreadyDefined { get; }

        internal virtual void ReadAttributesFromXml(System.Xml.XmlReader reader)
        {
            
        }

        /// <summary>
        /// Its return value is passed back to ReadSimpleElement as the body handler's result; the
        /// base returns false for every child element.
        /// </summary>
        internal virtual bool ReadBodyFromXml(System.Xml.XmlReader reader, Xml.XmlReadContext readContext)
        {
            return false;
        }

        public void ReadXml(XmlReader reader, Xml.XmlReadContext readContext)
        {
            // The context captures the owner and read context so that its methods fit the
            // XmlFormatter handler delegate signatures.
            MaterialBase.MaterialReadContext context = new MaterialBase.MaterialReadContext();
            context.owner = this;
            context.readContext = readContext;
            if (IsAlreadyDefined)
            {
                // Skip consumes the whole element, leaving the reader past it just as a full parse
                // would.
                reader.Skip();
                return;
            }
            global::Xml.XmlFormatter.ReadSimpleElement(reader, reader.Name, new global::Xml.XmlFormatter.ReadAttributesHandler(context.ReadHeader), new global::Xml.XmlFormatter.ReadBodyHandler(context.ReadBody));
        }

        /// <summary>
        /// onResolved runs only when the read context finds a material with the given Id; an
        /// unknown Id produces no callback, and the parse result is still returned.
        /// </summary>
        public static bool ReadReference(XmlReader reader, Xml.XmlReadContext readContext, System.Action<MaterialBase> onResolved)
        {
            MaterialBase.MaterialReferenceContext context = new MaterialBase.MaterialReferenceContext();
            context.library = readContext;
            context.resolved = null;
            bool result = global::Xml.XmlFormatter.ReadSimpleElement(reader, "MaterialRef", new global::Xml.XmlFormatter.ReadAttributesHandler(context.ResolveReference), null);
            if (context.resolved != null)
            {
                onResolved(context.resolved);
            }
            return result;
        }

        public static bool IsMaterialElement(string name)
        {
            return name == "ColorMaterial" || name == "TextureMaterial" || name == "CubicTextureMaterial" ||
                   name == "PBRTextureMaterial";
        }

        /// <summary>
        /// Expects the reader on the material's start element. An unrecognised name returns null
        /// without reading or advancing. Otherwise the subclass is built with empty arguments and
        /// then filled by ReadXml.
        /// </summary>
        public static MaterialBase ReadMaterial(XmlReader reader, Xml.XmlReadContext readContext)
        {
            MaterialBase material = null;
            if (reader.Name == "ColorMaterial")
            {
                material = new Visuals.ColorMaterial(Color.Empty);
            }
            else if (reader.Name == "TextureMaterial")
            {
                material = new Textures.TextureMaterial(null, null);
            }
            else if (reader.Name == "CubicTextureMaterial")
            {
                material = new Textures.CubicTextureMaterial((System.Drawing.Bitmap[]) null, null, ((global::Xml.XmlReadContext) readContext).GetContext());
            }
            else if (reader.Name == "PBRTextureMaterial")
            {
                material = new Textures.PbrTextureMaterial(null);
            }
            if (material != null)
            {
                material.ReadXml(reader, readContext);
            }
            return material;
        }

        private sealed class MaterialReadContext
        {
            public MaterialBase owner;
            public Xml.XmlReadContext readContext;

            public MaterialReadContext()
            {
            }

            internal void ReadHeader(System.Xml.XmlReader reader)
            {
                // A missing or empty Id keeps the Guid generated in the constructor; a malformed
                // one makes the Guid constructor throw FormatException.
                string id = reader.GetAttribute("Id");
                if (!string.IsNullOrEmpty(id))
                {
                    owner.uniqueId = new System.Guid(id);
                }
                owner.ReadAttributesFromXml(reader);
            }

            internal bool ReadBody(System.Xml.XmlReader reader)
            {
                return owner.ReadBodyFromXml(reader, readContext);
            }
        }

        private sealed class MaterialReferenceContext
        {
            public MaterialBase resolved;
            public Xml.XmlReadContext library;

            public MaterialReferenceContext()
            {
            }

            internal void ResolveReference(System.Xml.XmlReader reader)
            {
                string id = reader.GetAttribute("Id");
                // A MaterialRef without an Id attribute gives null here, and the Guid constructor
                // throws ArgumentNullException.
                System.Guid guid = new System.Guid(id);
                resolved = library.FindMaterial(guid);
            }
        }
    }
}
