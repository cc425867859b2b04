/*
 * Builds the CommonItems XML for a set of object definitions. Callers register definitions through
 * RegisterDefinition, which gives each a unique name and queues it. WriteXml then writes the
 * queued definitions and named references to them, followed by the archive's files. Writing runs
 * in passes that record how far each list has got, so definitions added while writing are picked
 * up by a later pass. Options set on the writer are exposed as properties, and each definition's
 * WriteModelXml receives the writer itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;
using Calendars;
using Storage;
namespace Xml;
internal class ItemsDocumentWriter
{
	private class DefinitionRef
	{
		private readonly ObjectDefinition definition;

		private readonly string name;

		public ObjectDefinition Definition => definition;

		public string Name => name;

		public DefinitionRef(ObjectDefinition definition, string name)
		{
			this.definition = definition;
			this.name = name;
		}
	}

	/// <summary>
	/// Combinable options fixed at construction; the properties below test single bits, e.g. Hidden
	/// | Published (0x11) makes IsNotHidden false and IsPublished true.
	/// </summary>
	[Flags]
	public enum ItemFlags
	{
		None = 0,
		Hidden = 1,
		Locked = 2,
		Embedded = 4,
		Expanded = 8,
		Published = 0x10,
		Deprecated = 0x20,
		SystemOwned = 0x40
	}

	public const string RootElementName = "CommonItems";

	private readonly ItemFlags flags;

	private bool writeDefinitions = true;

	private bool writeDefinitionRefs = true;

	private List<ObjectDefinition> definitions = new List<ObjectDefinition>();

	private List<DefinitionRef> definitionRefs = new List<DefinitionRef>();

	/// <summary>
	/// Names already handed out by RegisterDefinition, checked to keep reference names unique.
	/// </summary>
	private HashSet<string> usedNames = new HashSet<string>();

	private readonly List<string> notes = new List<string>();

	private bool includeImages;

	internal const int DefaultFileVersion = 257;

	private bool includeLinks;

	private int? fileVersion;

	private bool isReadOnly;

	public const string NamespaceUri = "http://schemas.example/projects/v1";

	private IArchiveStore archive;

	private bool preserveExternal;

	/// <summary>
	/// Exposed through ImageNames for callers to fill and read; nothing in this class adds to it.
	/// </summary>
	private readonly Dictionary<Image, string> imageNames = new Dictionary<Image, string>();

	public ItemsDocumentWriter(ItemFlags flags)
	{
		this.flags = flags;
	}

	public ItemsDocumentWriter()
		: this(ItemFlags.None)
	{
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteStartElement("CommonItems");
		// Holds the counts written so far under the keys "objWrote" and "defrefswrote", shared by
		// MoreToWrite and WriteItemsToXml.
		Dictionary<string, int> progress = new Dictionary<string, int>();
		// Repeats until both counts reach their list sizes; since WriteModelXml receives this
		// writer, any definition registered during a pass is written by the next one.
		while (MoreToWrite(progress))
		{
			WriteItemsToXml(writer, progress);
		}
		// The archive's files come after all definitions and references, still inside the root
		// element.
		Archive.WriteToXml(writer);
		writer.WriteEndElement();
	}

	public ItemFlags Options => flags;

	public bool IsNotHidden => !flags.HasFlag(ItemFlags.Hidden);

	public bool IsNotLocked => !flags.HasFlag(ItemFlags.Locked);

	public bool IsEmbedded => flags.HasFlag(ItemFlags.Embedded);

	public bool IsExpanded => flags.HasFlag(ItemFlags.Expanded);

	public bool IsPublished => flags.HasFlag(ItemFlags.Published);

	public bool IsDeprecated => flags.HasFlag(ItemFlags.Deprecated);

	public bool IsSystemOwned => flags.HasFlag(ItemFlags.SystemOwned);

	public bool WriteDefinitions
	{
		get
		{
			return writeDefinitions;
		}
		set
		{
			writeDefinitions = value;
		}
	}

	public bool WriteDefinitionRefs
	{
		get
		{
			return writeDefinitionRefs;
		}
		set
		{
			writeDefinitionRefs = value;
		}
	}

	public bool IncludeImages
	{
		get
		{
			return includeImages;
		}
		set
		{
			includeImages = value;
		}
	}

	public bool IncludeLinks
	{
		get
		{
			return includeLinks;
		}
		set
		{
			includeLinks = value;
		}
	}

	public bool IsReadOnly
	{
		get
		{
			return isReadOnly;
		}
		set
		{
			isReadOnly = value;
		}
	}

	public IArchiveStore Archive
	{
		get
		{
			// Created on first use as an in-memory archive that keeps its streams and has no base
			// directory.
			if (archive == null)
			{
				archive = new MemoryFileArchive();
			}
			return archive;
		}
		set
		{
			archive = value;
		}
	}

	public void SetFileVersion(int version)
	{
		fileVersion = version;
	}

	public void WriteFileVersion(XmlWriter writer)
	{
		// Falls back to DefaultFileVersion (257) when SetFileVersion was never called.
		writer.WriteAttributeString("FileVersion", (fileVersion ?? 257).ToString(CultureInfo.InvariantCulture));
	}

	protected virtual void WriteItemsToXml(XmlWriter writer, Dictionary<string, int> progress)
	{
		if (definitions.Count > 0)
		{
			int num = 0;
			progress.TryGetValue("objWrote", out num);
			// Only the part not yet written is taken. With 5 definitions and objWrote at 3,
			// GetRange(3, 2) sorts and writes the last two, so each pass opens its own Definitions
			// element.
			if (num < definitions.Count)
			{
				writer.WriteStartElement("Definitions");
				List<ObjectDefinition> obj = new List<ObjectDefinition>(definitions.GetRange(num, definitions.Count - num));
				// A definition goes first when the other holds objects of it or derives from it.
				// Otherwise the order is by Name, then id, then revision, so the output is the
				// same whatever the order of registration.
				obj.Sort(delegate(ObjectDefinition first, ObjectDefinition second)
				{
					if (second.HasDescendant(first) || second.ParentFacility == first)
					{
						return -1;
					}
					if (first.HasDescendant(second) || first.ParentFacility == second)
					{
						return 1;
					}
					if (first.Name == second.Name)
					{
						if (first.GetModelId() == second.GetModelId())
						{
							return first.GetNestingDepth().CompareTo(second.GetNestingDepth());
						}
						return first.GetModelId().CompareTo(second.GetModelId());
					}
					return first.Name.CompareTo(second.Name);
				});
				obj.ForEach(delegate(ObjectDefinition definition)
				{
					// Root definitions are the built-in ones every build has; they are counted as
					// written but produce no element.
					if (!definition.IsRoot())
					{
						definition.WriteModelXml(writer, this);
					}
					// Counted even when skipped so the stored progress stays equal to a list
					// index.
					num++;
				});
				progress["objWrote"] = num;
				writer.WriteEndElement();
			}
		}
		if (definitionRefs.Count <= 0)
		{
			return;
		}
		int num2 = 0;
		progress.TryGetValue("defrefswrote", out num2);
		// References already written by an earlier pass are skipped; the loop resumes at the
		// stored count.
		if (num2 >= definitionRefs.Count)
		{
			return;
		}
		writer.WriteStartElement("DefinitionRefs");
		for (int i = num2; i < definitionRefs.Count; i++)
		{
			DefinitionRef definitionRef = definitionRefs[i];
			writer.WriteStartElement("DefinitionRef");
			writer.WriteAttributeString("Name", definitionRef.Name);
			// The reference carries only the id and revision pair, which RegisterDefinition also
			// uses to tell definitions apart.
			writer.WriteElementString("Id", definitionRef.Definition.GetModelId().ToString());
			writer.WriteElementString("Revision", definitionRef.Definition.GetNestingDepth().ToString(CultureInfo.InvariantCulture));
			writer.WriteEndElement();
			num2++;
		}
		progress["defrefswrote"] = num2;
		writer.WriteEndElement();
	}

	protected virtual bool MoreToWrite(Dictionary<string, int> progress)
	{
		int value = 0;
		int value2 = 0;
		progress.TryGetValue("objWrote", out value);
		progress.TryGetValue("defrefswrote", out value2);
		// Reports more work while either list has entries past its stored count, e.g. 3
		// definitions all written but references at 1 of 2 still gives true.
		if (value >= definitions.Count)
		{
			return value2 < definitionRefs.Count;
		}
		return true;
	}

	public string RegisterDefinition(ObjectDefinition definition)
	{
		// A definition with the same id and revision as one already registered gets the name it
		// received before, so repeated calls never add a second reference.
		DefinitionRef definitionRef = definitionRefs.Find((DefinitionRef existing) => existing.Definition.GetModelId() == definition.GetModelId() && existing.Definition.GetNestingDepth() == definition.GetNestingDepth());
		if (definitionRef == null)
		{
			string text = definition.Name;
			int num = 1;
			// Numbering starts from the bare name: a third distinct definition named Room becomes
			// Room2 after Room and Room1 are taken.
			while (usedNames.Contains(text))
			{
				text = definition.Name + num.ToString(CultureInfo.InvariantCulture);
				num++;
			}
			usedNames.Add(text);
			definitionRefs.Add(new DefinitionRef(definition, text));
			// This check keeps one definition per id and revision pair in the definitions list.
			if (definitions.Find((ObjectDefinition s) => s.GetModelId() == definition.GetModelId() && s.GetNestingDepth() == definition.GetNestingDepth()) == null)
			{
				definitions.Add(definition);
			}
			return text;
		}
		return definitionRef.Name;
	}

	/// <summary>
	/// Hooks for subclasses; the base versions write nothing and report no external information.
	/// </summary>
	public virtual void WriteAdditionalInformationFor(XmlWriter writer, IExportContext2 context)
	{
	}

	public virtual void WriteAdditionalInformationFor(XmlWriter writer, ObjectDefinition definition)
	{
	}

	public virtual bool HasAdditionalInformationForExternal(XmlWriter writer, ObjectDefinition definition)
	{
		return false;
	}

	public virtual void WriteAdditionalInformationForExternal(XmlWriter writer, ObjectDefinition definition)
	{
	}

	internal void AddNote(string note)
	{
		notes.Add(note);
	}

	public IEnumerable<string> Notes
	{
		get
		{
			// Returns null rather than an empty sequence when no notes were added, so callers must
			// test for null.
			if (notes.Count == 0)
			{
				return null;
			}
			return notes;
		}
	}

	public bool PreserveExternal
	{
		get
		{
			return preserveExternal;
		}
		set
		{
			preserveExternal = value;
		}
	}

	public Dictionary<Image, string> ImageNames => imageNames;
}
