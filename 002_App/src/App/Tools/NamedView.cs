/*
 * A named camera view with an optional hot key, owned by a NetworkModelView section that is told
 * when its name changes. It writes itself as one NamedView element holding Name and HotKey
 * attributes and the camera state, and FromXml rebuilds one from such an element. Validate checks
 * edits before they apply: a name must not be blank, and a hot key must be one character the
 * section does not report as taken.
 */
namespace App.Tools
{
    using Buffers;
    using ModelHelpers;
    using Scheduling;
    using System.ComponentModel;
    using Textures;
    using Xml;

    internal class NamedView : INamedEntity
    {
        /// <summary>
        /// Owning section; it receives OnViewChanged from the Name setter and answers hot-key
        /// clashes in Validate, which also works when it is null.
        /// </summary>
        private readonly NetworkModelView section;
        private string name;
        private string hotKey;
        private CameraState view;

        const string ndViewXmlElementName = "NamedView";

        internal NamedView(NetworkModelView section)
        {
            this.section = section;
        }

        public NamedView(NetworkModelView section, string name, CameraState view, string hotkey) : this(section)
        {
            this.name = name;
            this.view = view;
            this.hotKey = hotkey;
        }
        [global::System.Reflection.Obfuscation(Exclude = true)]
        [Description("The name of this named view")]
        public string Name
        {
            get { return name; }
            set
            {
                // Assigning the current name again returns here, so the section is not notified
                // when nothing changed.
                if (value == name) return;
                name = value;
                section.OnViewChanged(this);
            }
        }
        [global::System.Reflection.Obfuscation(Exclude = true)]
        [Description("The key used to go to this named view")]
        public string HotKey
        {
            get { return hotKey; }
            // Unlike Name, changing the hot key sends no notification to the section.
            set { hotKey = value; }
        }

        [Browsable(false)]
        public CameraState Settings
        {
            get { return view; }
            set { view = value; }
        }

        public override string ToString()
        {
            // With name "Top" and hot key "T" this gives "Top (T)"; a null, empty or blank hot key
            // gives just "Top".
            return string.Format(string.IsNullOrWhiteSpace(hotKey) ? "{0}" : "{0} ({1})"
                , name
                , hotKey);
        }

        public void WriteXml(System.Xml.XmlWriter xmlWriter, SymbolExportWriter writingContext)
        {
            xmlWriter.WriteStartElement(ndViewXmlElementName);
            XmlFormatter.WriteAttributeIfNotEmpty(xmlWriter, "Name", Name);
            XmlFormatter.WriteAttributeIfNotEmpty(xmlWriter, "HotKey", HotKey);
            Settings.WriteXml(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        public void ReadXml(System.Xml.XmlReader xmlReader, XmlReadContext readingContext)
        {
            XmlFormatter.ReadSimpleElement(xmlReader, ndViewXmlElementName,
                reader =>
                {
                    XmlFormatter.ReadBoolAttribute(xmlReader, "Name", x => Name = x);
                    XmlFormatter.ReadBoolAttribute(xmlReader, "HotKey", x => HotKey = x);
                },
                reader =>
                {
                    // Settings is replaced only when TryReadXml succeeds, and the returned flag
                    // tells ReadSimpleElement whether this child was read.
                    CameraState settings = default(CameraState);
                    if (settings.TryReadXml(xmlReader))
                    {
                        Settings = settings;
                        return true;
                    }
                    return false;
                });
        }

        public static NamedView FromXml(System.Xml.XmlReader xmlReader, XmlReadContext readingContext, NetworkModelView section)
        {
            if (xmlReader.Name == ndViewXmlElementName)
            {
                // The section is passed in so the rebuilt view notifies it like a view made by the
                // other constructor.
                NamedView newNamedView = new NamedView(section);
                newNamedView.ReadXml(xmlReader, readingContext);
                return newNamedView;
            }
            
            return null;  // It means we didn't read it did  the element name not match the one that we expect for this element.
        }

        public bool Validate(string propertyName, string value, ref string errorText, ref object promptDecisionCache)
        {
            // Property names come from lambdas, so these checks follow a rename of Name or HotKey;
            // a blank name fails with a localized message.
            if (propertyName == PropertyNames<NamedView>.GetPropertyName<string>(nv => nv.Name) && string.IsNullOrWhiteSpace(value))
            {
                errorText = global::Localization.ResourceStrings.NamedViewNameRequired();
                return false;
            }

            if (propertyName == PropertyNames<NamedView>.GetPropertyName<string>(nv => nv.HotKey) && !string.IsNullOrWhiteSpace(value))
            {
                // Only one character is accepted: "F1" fails here, while "F" goes on to the clash
                // check.
                if (value.Length > 1)
                {
                    errorText = global::Localization.ResourceStrings.NamedViewHotkeyOnlySingleKeyIsAllowed();
                    return false;
                }

                if (section != null)
                {
                    // The section returns error text for a key already in use; null or empty text
                    // means the key is free and the value is valid.
                    errorText = section.FindItemByKey(value);
                    return string.IsNullOrEmpty(errorText);
                }
            }

            // Other properties, and a blank hot key, pass unchecked.
            return true;
        }
    }
}
