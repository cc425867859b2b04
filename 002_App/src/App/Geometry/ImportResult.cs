/*
 * Holds an imported mesh result and saves it to or loads it from a container stream as XML, along
 * with several small value structs used by display and ray queries. Save opens the container's
 * main stream, writes a Fragment element holding the result's own element, then lets a
 * SymbolExportWriter tied to the container's stream store append its XML. Load reads the main
 * stream twice. The first pass prepares an XmlReadContext attached to the same store, and the
 * second pass parses the Fragment back into the struct. The result's fields change only when
 * parsing succeeds.
 */
using System;
using DorvetecTypes;

namespace App.Geometry
{
    /// <summary>
    /// Because this is a struct, copies are independent: the name fallback in WriteXml and the
    /// final assignment in Load change only the variable the method was called on.
    /// </summary>
    internal struct ImportResult
    {
        /// <summary>
        ///     This is the data that should be shown normally in the object.
        /// </summary>
        public MeshGeometrySource Data;

        /// <summary>
        ///     When this reserved result gets stored, this is the back face data that should be stored.
        /// </summary>
        public MeshGeometrySource BackfaceData;

        /// <summary>
        /// Serves both as the XML element name and as the Name written when the result has no
        /// usable name.
        /// </summary>
        private const string ElementName = "ImportResults";
        public string Name;
        public string Description;
        public string Error;
        /// <summary>
        /// All fields are null here, including BackfaceData and Error, so WithError can start from
        /// this value and set only the message.
        /// </summary>
        public static readonly ImportResult Empty = new ImportResult(null, null, null);
        public string Information;


        /// <param name="data">Results to be shown by default</param>
        /// <param name="name">Name of these results</param>
        /// <param name="description">Optional description</param>
        public ImportResult(MeshGeometrySource data, string name, string description)
            : this(data, name, description, null)
        {
        }

        /// <param name="data">Results to be shown by default</param>
        /// <param name="name">Name of these results to be displayed to the user</param>
        /// <param name="description">Optional description</param>
        /// <param name="information">Optional user information note</param>
        public ImportResult(MeshGeometrySource data, string name, string description, string information)

        {
            // Every constructor path sets BackfaceData and Error to null, so backface geometry
            // only arrives by setting the field directly or by ReadXml.
            Data = data;
            BackfaceData = null;
            Name = name;
            Description = description;
            Information = information;
            Error = null;
        }

        /// <summary>
        /// Empty is copied into a local, so setting Error here leaves the shared static value
        /// untouched.
        /// </summary>
        public static ImportResult WithError(string text)
        {
            var results = Empty;
            results.Error = text;
            return results;
        }

        /// <summary>
        /// Produces an ImportResults element with the four optional text attributes, then optional
        /// Data and BackfaceData child elements, each wrapping the mesh's own geometry XML.
        /// </summary>
        private void WriteXml(System.Xml.XmlWriter xmlWriter, App.Tools.SymbolExportWriter streams)
        {
            xmlWriter.WriteStartElement(ElementName);
            // This changes the stored Name, not just the written one. A result with a blank or
            // whitespace name is saved as "ImportResults" and keeps that name afterwards.
            if (string.IsNullOrWhiteSpace(Name))
            {
                Name = ElementName;
            }

            // Save Name
            Xml.XmlFormatter.WriteAttributeIfNotEmpty(xmlWriter, "Name", Name);
            // Save Description
            Xml.XmlFormatter.WriteAttributeIfNotEmpty(xmlWriter, "Description", Description);
            // Save Error
            Xml.XmlFormatter.WriteAttributeIfNotEmpty(xmlWriter, "Error", Error);
            // Save Information
            Xml.XmlFormatter.WriteAttributeIfNotEmpty(xmlWriter, "Information", Information);
            if (Data != null)
            {
                xmlWriter.WriteStartElement("Data");
                // Name is passed to the mesh writer as well, so after the fallback above both
                // meshes receive a non-blank name.
                Data.WriteGeometryXml(xmlWriter, streams, Name);
                xmlWriter.WriteEndElement();
            }

            // Each child element is written only when its mesh is non-null, so a result created by
            // WithError has attributes only.
            if (BackfaceData != null)
            {
                xmlWriter.WriteStartElement("BackfaceData");
                BackfaceData.WriteGeometryXml(xmlWriter, streams, Name);
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Lambdas inside a struct instance method cannot capture this, so every field is copied to
        /// a local that the callbacks assign. The fields are written back only after the whole
        /// element is read successfully, so a failed read leaves the struct exactly as it was.
        /// </summary>
        private bool ReadXml(System.Xml.XmlReader xmlReader, Xml.XmlReadContext streams)
        {
            string name = Name;
            string description = Description;
            string error = Error;
            string information = Information;
            MeshGeometrySource data = Data;
            MeshGeometrySource backfaceData = BackfaceData;
            // The first callback reads the attributes of ImportResults. The second is called for
            // child elements and returns whether it handled one.
            if (Xml.XmlFormatter.ReadSimpleElement(xmlReader, ElementName,
                attributeReader =>
                {
                    Xml.XmlFormatter.ReadBoolAttribute(xmlReader, "Name", value => name = value);
                    Xml.XmlFormatter.ReadBoolAttribute(xmlReader, "Description", value => description = value);
                    Xml.XmlFormatter.ReadBoolAttribute(xmlReader, "Error", value => error = value);
                    Xml.XmlFormatter.ReadBoolAttribute(xmlReader, "Information", value => information = value);
                },
                childReader =>
                {
                    // A Data child counts as handled only when the mesh reader returns a non-null
                    // mesh.
                    if (Xml.XmlFormatter.ReadSimpleElement(childReader, "Data", null, dataReader =>
                        {
                            data = App.Tools.MeshXmlReader.TryCreateFromXml(dataReader, streams);
                            if (data != null)
                            {
                                return true;
                            }

                            return false;
                        }))
                    {
                        return true;
                    }

                    // Reached only when the child was not a Data element. If neither name matches,
                    // the callback returns false.
                    if (Xml.XmlFormatter.ReadSimpleElement(childReader, "BackfaceData", null, backfaceReader =>
                        {
                            backfaceData = App.Tools.MeshXmlReader.TryCreateFromXml(backfaceReader, streams);
                            return backfaceReader != null;
                        }))
                    {
                        return true;
                    }

                    return false;
                }))
            {
                // Commit point: all six values are copied back together.
                Name = name;
                Description = description;
                Error = error;
                Information = information;
                Data = data;
                BackfaceData = backfaceData;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The nested usings dispose in reverse order, so the XmlWriter is flushed into the
        /// StreamWriter, then the main stream, then the container.
        /// </summary>
        public void Save(System.IO.Stream stream, Steps2.IContainerFactory containerFormat)
        {
            using (var container = containerFormat.OpenContainerForWrite(stream, Steps2.ContainerSigning.Unsigned))
            {
                using (var mainStream = container.OpenMainStream())
                {
                    using (var textWriter = new System.IO.StreamWriter(mainStream))
                    {
                        using (var xmlWriter = System.Xml.XmlWriter.Create(textWriter, Xml.XmlSettings.WriterSettings))
                        {
                            // The export writer is given the container's stream store, and the
                            // same instance is passed to WriteXml so both meshes write through it.
                            var streams = new App.Tools.SymbolExportWriter();
                            streams.Archive = container.StreamStore;
                            xmlWriter.WriteStartDocument();
                            xmlWriter.WriteStartElement("Fragment");
                            WriteXml(xmlWriter, streams);
                            // The writer's XML is emitted after the result element but still
                            // inside Fragment, which is why Load makes a separate preparation pass
                            // before parsing the document.
                            streams.WriteXml(xmlWriter);
                            xmlWriter.WriteEndElement();
                            xmlWriter.WriteEndDocument();
                        }
                    }
                }
            }
        }


        /// <summary>
        ///     Loads xml content from the given stream.
        /// </summary>
        /// <param name="stream">The stream to read from</param>
        /// <param name="containerFormat">The object that will create the stream used to read xml information from</param>
        /// <param name="services">The services used while reading</param>
        public bool Load(System.IO.Stream stream, Steps2.IContainerFactory containerFormat, Constraints.ServiceContainer services)
        {
            // A working copy is needed because the read lambda below cannot capture this inside a
            // struct. It is copied back only on success.
            ImportResult self = this;
            using (var container = containerFormat.OpenContainerForRead(stream))
            {
                using (var mainStream = container.OpenMainStream())
                {
                    // A container without a main stream is treated as an error rather than a false
                    // return.
                    if (mainStream == null)
                    {
                        throw new ApplicationException("Unable to get XML contents");
                    }

                    var streams = new Xml.XmlReadContext(services);
                    streams.AttachStore(container.StreamStore);
                    // Rewinding is needed before each pass. The readers are created with leaveOpen
                    // set to true, so disposing them does not close mainStream and the second pass
                    // can reuse it.
                    mainStream.Position = 0;
                    using (var streamsReader = new System.IO.StreamReader(mainStream, System.Text.Encoding.UTF8, true, 1024, true))
                    {
                        using (var streamsXmlReader = System.Xml.XmlReader.Create(streamsReader, Xml.XmlSettings.ReaderSettings))
                        {
                            streamsXmlReader.MoveToContent();

                            // We need to read whether the streams have been found before we can read the actual document
                            streams.Prepare(streamsXmlReader);
                        }
                    }

                    // Second pass over the same bytes, now with the read context already prepared.
                    mainStream.Position = 0;
                    using (var documentReader = new System.IO.StreamReader(mainStream, System.Text.Encoding.UTF8, true, 1024, true))
                    {
                        using (var documentXmlReader = System.Xml.XmlReader.Create(documentReader, Xml.XmlSettings.ReaderSettings))
                        {
                            documentXmlReader.MoveToContent();
                            // Fragment must be the root content element, and its children are
                            // parsed by ReadXml on the working copy.
                            if (Xml.XmlFormatter.ReadSimpleElement(documentXmlReader, "Fragment", null, reader => self.ReadXml(reader, streams)))
                            {
                                // Only a successful parse replaces this struct's contents.
                                this = self;
                                return true;
                            }
                        }
                    }
                }
            }

            // Reached when the root is not a readable Fragment. In that case the struct keeps its
            // previous values.
            return false;
        }
    }

    internal struct RayQuery
    {
        public Ray Probe;

        public Behaviors.CollectionState Target;

        public bool AllowPartial;
        /// <summary>
        /// Holds a default Ray, a null Target and AllowPartial false, the same result as the
        /// two-argument constructor with those values.
        /// </summary>
        public static readonly RayQuery Default = new RayQuery(default, null);

        /// <summary>
        /// The two-argument form always sets AllowPartial to false.
        /// </summary>
        public RayQuery(Ray collectionRay, Behaviors.CollectionState polylineRay)
            : this(collectionRay, polylineRay, false)
        {
        }

        public RayQuery(Ray collectionRay, Behaviors.CollectionState polylineRay, bool done)
        {
            Probe = collectionRay;
            Target = polylineRay;
            AllowPartial = done;
        }
    }

    internal struct DisplayAnchor
    {
        public IVisualTransform Anchor;

        /// <summary>
        ///     Will have no children if nil
        /// </summary>
        public System.Collections.Generic.IList<IVisualTransform> Nodes;

        public Vector3 Offset;

        public int Index;

        /// <summary>
        /// Equals the -1 that the shorter constructors pass as Index.
        /// </summary>
        public const int NoIndex = -1;
        /// <summary>
        /// Anchor and Nodes are null, Offset is Vector3.ZERO and Index is -1.
        /// </summary>
        public static readonly DisplayAnchor None = new DisplayAnchor(null);

        public DisplayAnchor(IVisualTransform displayObject)
            : this(displayObject, Vector3.ZERO)
        {
        }

        /// <summary>
        /// Each shorter constructor fills in one default and forwards: Vector3.ZERO for the offset,
        /// -1 for the index, and null for the child list.
        /// </summary>
        public DisplayAnchor(IVisualTransform displayObject, Vector3 position)
           : this(displayObject, position, -1)
        {
        }

        public DisplayAnchor(IVisualTransform displayObject, Vector3 position, int handlePosition)
           : this(displayObject, null, position, handlePosition)
        {
        }

        public DisplayAnchor(IVisualTransform displayObject, System.Collections.Generic.IList<IVisualTransform> childDisplayObjects, Vector3 position, int handlePosition)
        {
            Anchor = displayObject;
            Nodes = childDisplayObjects;
            Offset = position;
            Index = handlePosition;
        }
    }

    internal struct BoundsHolder
    {
        public AxisAlignedBox Extents;

        public BoundsHolder(AxisAlignedBox axisAlignedBox)
        {
            Extents = axisAlignedBox;
        }
    }

    internal struct RayPair
    {
        public Behaviors.CollectionState Target;
        public Ray FirstRay;
        public Ray SecondRay;

        public RayPair(Behaviors.CollectionState polylineBoundingBox, Ray leftEdgeRay, Ray rightEdgeRay)
        {
            Target = polylineBoundingBox;
            FirstRay = leftEdgeRay;
            SecondRay = rightEdgeRay;
        }
    }

    internal struct DisplayNodeHolder
    {
        public IVisualTransform Node;

        public DisplayNodeHolder(IVisualTransform displayObject)
        {
            Node = displayObject;
        }
    }
}
