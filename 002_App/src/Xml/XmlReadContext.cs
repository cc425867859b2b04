using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using App.Experiments;
using App.Tools;
using Constraints;
using Experimentation;
using Storage;
using Textures;
namespace Xml;

/// <summary>
/// Reading counterpart of ItemsDocumentWriter: holds what a document shares across its parts (the
/// file version, the stream archive, the CommonItems definitions, materials, path decorators and
/// symbols) and gathers the warnings and errors met while reading.
/// </summary>
internal class XmlReadContext
{
	public enum ImportMode
	{
		Normal = 0,
		Import = 1,
		Paste = 2,
		Execution = 3
	}

	private sealed class DefinitionRefEntry
	{
		public Guid Id;

		public int Revision;
	}

	private sealed class LoadScope : IDisposable
	{
		private XmlReadContext owner;

		public LoadScope(XmlReadContext owner)
		{
			this.owner = owner;
			owner.loadDepth++;
		}

		public void Dispose()
		{
			if (owner != null)
			{
				owner.loadDepth--;
				owner = null;
			}
		}
	}

	private readonly ServiceContainer services;

	private ImportMode importMode;

	private int fileVersion = ItemsDocumentWriter.DefaultFileVersion;

	private IArchiveStore archive;

	private ProjectInfo project;

	private bool fragmentMode;

	private bool prepared;

	private int loadDepth;

	private bool flaggedContent;

	private readonly List<string> warnings = new List<string>();

	private readonly List<string> errors = new List<string>();

	private readonly List<Tuple<string, string>> pendingErrors = new List<Tuple<string, string>>();

	private readonly List<ObjectDefinition> definitions = new List<ObjectDefinition>();

	private readonly Dictionary<string, DefinitionRefEntry> definitionRefs = new Dictionary<string, DefinitionRefEntry>(StringComparer.Ordinal);

	private readonly Dictionary<ObjectDefinition, int> revisions = new Dictionary<ObjectDefinition, int>();

	private readonly List<Action> postReadActions = new List<Action>();

	private readonly List<Tuple<string, App.Inventory.NetworkElement>> pendingLinkReferences = new List<Tuple<string, App.Inventory.NetworkElement>>();

	private readonly Dictionary<string, string> renamedObjects = new Dictionary<string, string>(StringComparer.Ordinal);

	private Tables.ModelStep.XmlWriteMode stepWriteMode = Tables.ModelStep.XmlWriteMode.Full;

	public List<Symbol> Symbols = new List<Symbol>();

	public List<MaterialBase> Materials = new List<MaterialBase>();

	public List<PathDecorator> PathDecorators = new List<PathDecorator>();

	public XmlReadContext(ServiceContainer services)
	{
		this.services = services;
	}

	public XmlReadContext(ServiceContainer services, ImportMode mode)
		: this(services)
	{
		importMode = mode;
	}

	public ServiceContainer GetContext()
	{
		return services;
	}

	public ImportMode GetImportMode()
	{
		return importMode;
	}

	public void SetImportMode(ImportMode mode)
	{
		importMode = mode;
	}

	public ProjectInfo GetProject()
	{
		return project;
	}

	public void SetProject(ProjectInfo value)
	{
		project = value;
	}

	/// <summary>
	/// The FileVersion of the document being read; without one, the version this build writes.
	/// </summary>
	public int GetFileVersion()
	{
		return fileVersion;
	}

	public void SetFileVersion(int version)
	{
		fileVersion = version;
	}

	/// <summary>
	/// True when the document was written by a newer build than this one.
	/// </summary>
	public bool IsFutureVersion()
	{
		return fileVersion > ItemsDocumentWriter.DefaultFileVersion;
	}

	/// <summary>
	/// Side streams of the document; a context without a container reads from an in-memory
	/// archive filled from the document's own Files element.
	/// </summary>
	public IArchiveStore Archive()
	{
		if (archive == null)
		{
			archive = new Calendars.MemoryFileArchive();
		}
		return archive;
	}

	public void AttachStore(IArchiveStore store)
	{
		archive = store;
	}

	/// <summary>
	/// In fragment mode a missing stream or unreadable fragment is traced and skipped rather than
	/// failing the whole read.
	/// </summary>
	public bool IsFragmentMode()
	{
		return fragmentMode;
	}

	public void SetFragmentMode(bool value)
	{
		fragmentMode = value;
	}

	/// <summary>
	/// Marks the read of one object definition; nested definitions read inside it share the scope.
	/// </summary>
	public IDisposable ObjectLoadContext()
	{
		return new LoadScope(this);
	}

	public bool IsLoadingObject()
	{
		return loadDepth > 0;
	}

	/// <summary>
	/// Set when a fragment read from the document does not carry the marker of a licensed
	/// build; the project reports it once the read is over.
	/// </summary>
	public void MarkFlaggedContent()
	{
		flaggedContent = true;
	}

	public bool HasFlaggedContent()
	{
		return flaggedContent;
	}

	#region Messages

	public IList<string> Warnings => warnings;

	public IList<string> Errors => errors;

	/// <summary>
	/// The explanation, when given, follows the warning on its own line.
	/// </summary>
	public void AddWarning(string warning, string explanation)
	{
		if (string.IsNullOrEmpty(explanation))
		{
			warnings.Add(warning);
		}
		else
		{
			warnings.Add(warning + Environment.NewLine + explanation);
		}
	}

	public void AddError(string error)
	{
		errors.Add(error);
	}

	/// <summary>
	/// An error that may still be resolved later in the read; ResolvePendingErrors turns the
	/// remaining ones into errors once the document has been read.
	/// </summary>
	public void AddPendingError(string error, string key)
	{
		pendingErrors.Add(Tuple.Create(error, key));
	}

	public void ClearPendingError(string key)
	{
		pendingErrors.RemoveAll(pending => pending.Item2 != null && pending.Item2 == key);
	}

	public void ResolvePendingErrors()
	{
		foreach (Tuple<string, string> pending in pendingErrors)
		{
			errors.Add(pending.Item1);
		}
		pendingErrors.Clear();
	}

	#endregion

	#region Definitions

	/// <summary>
	/// Called for every definition created while reading, before its content is read.
	/// </summary>
	public void SetupDefinition(ObjectDefinition definition)
	{
		if (!definitions.Contains(definition))
		{
			definitions.Add(definition);
		}
	}

	public void RecordRevision(ObjectDefinition definition, int revision)
	{
		revisions[definition] = revision;
	}

	public IEnumerable<ObjectDefinition> Definitions => definitions;

	/// <summary>
	/// Resolves a definition name as written by ItemsDocumentWriter.RegisterDefinition. A
	/// DefinitionRef name is matched by id, and by revision when exactRevision is set, against the
	/// definitions read in scope, then the built-in definitions; with searchProject the models of
	/// the project are also searched, by id and then by name.
	/// </summary>
	public ObjectDefinition FindDefinition(string name, XmlReadContext scope, ProjectInfo project, bool exactRevision, bool searchProject)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		scope = scope ?? this;
		project = project ?? scope.project ?? this.project;
		DefinitionRefEntry entry;
		if (scope.definitionRefs.TryGetValue(name, out entry) || definitionRefs.TryGetValue(name, out entry))
		{
			foreach (ObjectDefinition candidate in scope.KnownDefinitions())
			{
				if (candidate.GetModelId() == entry.Id && (!exactRevision || scope.RevisionOf(candidate) == entry.Revision))
				{
					return candidate;
				}
			}
			if (searchProject && project != null)
			{
				foreach (ModelSession session in project.Sessions)
				{
					ObjectDefinition candidate = session.GetObjectDefinition();
					if (candidate != null && candidate.GetModelId() == entry.Id && (!exactRevision || candidate.GetNestingDepth() == entry.Revision))
					{
						return candidate;
					}
				}
			}
		}
		foreach (ObjectDefinition candidate in scope.KnownDefinitions())
		{
			if (candidate.Name == name)
			{
				return candidate;
			}
		}
		if (searchProject && project != null)
		{
			ModelSession session = project.GetModel(name);
			if (session != null)
			{
				return session.GetObjectDefinition();
			}
		}
		return null;
	}

	private int RevisionOf(ObjectDefinition definition)
	{
		int revision;
		if (revisions.TryGetValue(definition, out revision))
		{
			return revision;
		}
		return definition.GetNestingDepth();
	}

	private IEnumerable<ObjectDefinition> KnownDefinitions()
	{
		foreach (ObjectDefinition definition in definitions)
		{
			yield return definition;
		}
		if (services == null)
		{
			yield break;
		}
		yield return Textures.FixedObjectDefinition.GetOrCreate(services);
		yield return Nodes.EntityDefinition.GetOrAddDefinition(services);
		yield return Nodes.NodeObject.GetOrCreate(services);
		yield return Nodes.LinkElement.GetOrCreate(services);
	}

	/// <summary>
	/// Link names are resolved after the whole model has been read, since a network may be read
	/// before the links it names.
	/// </summary>
	public void AddPendingLinkReference(string linkName, App.Inventory.NetworkElement network)
	{
		pendingLinkReferences.Add(Tuple.Create(linkName, network));
	}

	/// <summary>
	/// Records that an object read under one name was given another (a paste made the name unique),
	/// so references read later to the old name can be redirected.
	/// </summary>
	public void RecordRename(string readName, string usedName)
	{
		if (!string.IsNullOrEmpty(readName) && usedName != null && readName != usedName)
		{
			renamedObjects[readName] = usedName;
		}
	}

	/// <summary>
	/// True when objects of this read were renamed, so names read must go through MapName.
	/// </summary>
	public bool MapsNames()
	{
		return renamedObjects.Count > 0;
	}

	/// <summary>
	/// The name an object read under the given name now has; the name itself when it was kept.
	/// </summary>
	public string MapName(string name)
	{
		string usedName;
		if (name != null && renamedObjects.TryGetValue(name, out usedName))
		{
			return usedName;
		}
		return name;
	}

	/// <summary>
	/// How steps were written: Full with their breakpoints, Reference for a single copied step.
	/// </summary>
	public Tables.ModelStep.XmlWriteMode GetStepWriteMode()
	{
		return stepWriteMode;
	}

	public void SetStepWriteMode(Tables.ModelStep.XmlWriteMode mode)
	{
		stepWriteMode = mode;
	}

	/// <summary>
	/// The networks that named the link before it was read; they are handed over once, so the
	/// link is not reported missing at the end of the read.
	/// </summary>
	public IEnumerable<App.Inventory.NetworkElement> TakeNetworksWaitingFor(string linkName)
	{
		if (string.IsNullOrEmpty(linkName))
		{
			return null;
		}
		List<App.Inventory.NetworkElement> waiting = new List<App.Inventory.NetworkElement>();
		for (int i = pendingLinkReferences.Count - 1; i >= 0; i--)
		{
			if (pendingLinkReferences[i].Item1 == linkName)
			{
				waiting.Insert(0, pendingLinkReferences[i].Item2);
				pendingLinkReferences.RemoveAt(i);
			}
		}
		return waiting;
	}

	/// <summary>
	/// Links still missing after the read are reported as warnings.
	/// </summary>
	public void ResolvePendingLinkReferences()
	{
		foreach (Tuple<string, App.Inventory.NetworkElement> pending in pendingLinkReferences)
		{
			Nodes.RouteLink link = pending.Item2.Parent?.FindNodeByName(pending.Item1);
			if (link != null)
			{
				pending.Item2.HandleLinkAdded(link);
			}
			else
			{
				AddWarning(string.Format(CultureInfo.InvariantCulture, "Network '{0}' refers to the missing link '{1}'.", pending.Item2.InstanceName, pending.Item1), null);
			}
		}
		pendingLinkReferences.Clear();
	}

	#endregion

	/// <summary>
	/// An action that must wait until the whole document is read, such as one that needs items
	/// read later in the same element. Each action is kept once.
	/// </summary>
	public void AddPostReadAction(Action action)
	{
		if (action != null && !postReadActions.Contains(action))
		{
			postReadActions.Add(action);
		}
	}

	public void RunPostReadActions()
	{
		List<Action> actions = new List<Action>(postReadActions);
		postReadActions.Clear();
		foreach (Action action in actions)
		{
			action();
		}
	}

	#region Library items

	/// <summary>
	/// Materials known before the read, so references to them resolve.
	/// </summary>
	public void RegisterMaterials(IEnumerable<MaterialBase> materials)
	{
		if (materials == null)
		{
			return;
		}
		foreach (MaterialBase material in materials)
		{
			if (material != null && FindMaterial(material.UniqueID) == null)
			{
				Materials.Add(material);
			}
		}
	}

	/// <summary>
	/// Reads a material element into the known materials; false for any other element.
	/// </summary>
	public bool TryReadMaterial(XmlReader reader)
	{
		if (reader.NodeType != XmlNodeType.Element || !MaterialBase.IsMaterialElement(reader.Name))
		{
			return false;
		}
		MaterialBase material = MaterialBase.ReadMaterial(reader, this);
		if (material == null)
		{
			return false;
		}
		Materials.Add(material);
		return true;
	}

	public MaterialBase FindMaterial(Guid id)
	{
		return Materials.Find(material => material != null && material.UniqueID == id);
	}

	public Symbol FindSymbol(Guid id)
	{
		return Symbols.Find(symbol => symbol != null && symbol.UniqueID == id);
	}

	public PathDecorator FindPathDecorator(Guid id)
	{
		return PathDecorators.Find(decorator => decorator != null && decorator.UniqueID == id);
	}

	#endregion

	#region Reading

	/// <summary>
	/// First pass over a document or fragment: reads the FileVersion of the root and the
	/// CommonItems element, so that the second pass can resolve streams, definitions and library
	/// references wherever they are used. The reader is left past the element it started on.
	/// </summary>
	public void Prepare(XmlReader reader)
	{
		reader.MoveToContent();
		string fileVersionText = reader.GetAttribute("FileVersion");
		int version;
		if (fileVersionText != null && int.TryParse(fileVersionText, NumberStyles.Integer, CultureInfo.InvariantCulture, out version))
		{
			fileVersion = version;
		}
		string commonItems = null;
		while (reader.Read())
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name == ItemsDocumentWriter.RootElementName)
			{
				commonItems = reader.ReadOuterXml();
				break;
			}
		}
		if (commonItems == null)
		{
			prepared = true;
			return;
		}
		// Streams, references and library items go first, since definitions and library items
		// refer to them; definitions follow in the order the writer sorted them, bases first.
		ReadCommonItems(commonItems, ReadSharedItem);
		ReadCommonItems(commonItems, ReadDefinitions);
		prepared = true;
	}

	/// <summary>
	/// Reads the attributes of a document root that concern the whole read (its FileVersion).
	/// </summary>
	public void ReadRootAttributes(XmlReader reader)
	{
		string fileVersionText = reader.GetAttribute("FileVersion");
		int version;
		if (fileVersionText != null && int.TryParse(fileVersionText, NumberStyles.Integer, CultureInfo.InvariantCulture, out version))
		{
			fileVersion = version;
		}
	}

	public bool IsPrepared()
	{
		return prepared;
	}

	private static void ReadCommonItems(string xml, XmlFormatter.ReadBodyHandler readItem)
	{
		using (StringReader text = new StringReader(xml))
		{
			using (XmlReader reader = XmlReader.Create(text, XmlSettings.ReaderSettings))
			{
				reader.MoveToContent();
				XmlFormatter.ReadSimpleElement(reader, ItemsDocumentWriter.RootElementName, null, readItem);
			}
		}
	}

	private bool ReadSharedItem(XmlReader reader)
	{
		if (Archive().PrepareFromXml(reader))
		{
			return true;
		}
		if (XmlFormatter.ReadSimpleElement(reader, "DefinitionRefs", null, ReadDefinitionRef))
		{
			return true;
		}
		if (XmlFormatter.ReadSimpleElement(reader, "Materials", null, delegate(XmlReader itemReader)
		{
			MaterialBase material = MaterialBase.ReadMaterial(itemReader, this);
			if (material == null)
			{
				return false;
			}
			Materials.Add(material);
			return true;
		}))
		{
			return true;
		}
		if (XmlFormatter.ReadSimpleElement(reader, "PathDecorators", null, delegate(XmlReader itemReader)
		{
			PathDecorator decorator = PathDecorator.FromXml(itemReader, this);
			if (decorator == null)
			{
				return false;
			}
			PathDecorators.Add(decorator);
			return true;
		}))
		{
			return true;
		}
		return XmlFormatter.ReadSimpleElement(reader, "Symbols", null, delegate(XmlReader itemReader)
		{
			Symbol symbol = Symbol.ReadSymbol(itemReader, this);
			if (symbol == null)
			{
				return false;
			}
			Symbols.Add(symbol);
			return true;
		});
	}

	private bool ReadDefinitionRef(XmlReader reader)
	{
		string name = null;
		DefinitionRefEntry entry = new DefinitionRefEntry();
		return XmlFormatter.ReadSimpleElement(reader, "DefinitionRef", delegate(XmlReader attributes)
		{
			name = attributes.GetAttribute("Name");
		}, delegate(XmlReader body)
		{
			if (body.NodeType == XmlNodeType.Element && body.Name == "Id")
			{
				Guid id;
				if (Guid.TryParse(body.ReadElementContentAsString(), out id))
				{
					entry.Id = id;
				}
				if (name != null)
				{
					definitionRefs[name] = entry;
				}
				return true;
			}
			if (body.NodeType == XmlNodeType.Element && body.Name == "Revision")
			{
				int revision;
				if (int.TryParse(body.ReadElementContentAsString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out revision))
				{
					entry.Revision = revision;
				}
				if (name != null)
				{
					definitionRefs[name] = entry;
				}
				return true;
			}
			return false;
		});
	}

	private bool ReadDefinitions(XmlReader reader)
	{
		return XmlFormatter.ReadSimpleElement(reader, "Definitions", null, delegate(XmlReader definitionReader)
		{
			if (definitionReader.NodeType != XmlNodeType.Element)
			{
				return false;
			}
			string name = definitionReader.Name;
			ObjectDefinition definition = ObjectDefinition.CreateFromXml(definitionReader, this, project, ObjectDefinition.LoadMode.Exact);
			if (definition == null)
			{
				AddWarning(string.Format(CultureInfo.InvariantCulture, "Could not read the shared definition '{0}'.", name), null);
				return false;
			}
			return true;
		});
	}

	/// <summary>
	/// Second pass: the CommonItems element was read by Prepare, so here it is only consumed.
	/// Returns false for any other element.
	/// </summary>
	public bool TryReadItem(XmlReader reader)
	{
		if (reader.NodeType != XmlNodeType.Element || reader.Name != ItemsDocumentWriter.RootElementName)
		{
			return false;
		}
		if (!prepared)
		{
			string commonItems = reader.ReadOuterXml();
			ReadCommonItems(commonItems, ReadSharedItem);
			ReadCommonItems(commonItems, ReadDefinitions);
			prepared = true;
			return true;
		}
		reader.Skip();
		return true;
	}

	#endregion

	/// <summary>
	/// Counterparts of SymbolExportWriter.WriteAdditionalInformationFor(ForExternal), the writer a
	/// project is saved with: the facility view written straight into the definition's element,
	/// its Extension element, and the external drawing in its External element. A drawing the
	/// definition does not hold yet is made for it, as ModelDocument does for the external one.
	/// </summary>
	public virtual bool ReadAdditionalInformationFor(XmlReader reader, ObjectDefinition definition)
	{
		if (reader.Name == XmlExtension.ElementName)
		{
			XmlExtension extension = definition.GetTertiaryContext() as XmlExtension;
			if (extension == null)
			{
				extension = new XmlExtension(definition, null);
				definition.SetTertiaryContext(extension);
			}
			return extension.ReadXml(reader, this, XmlExtension.ElementName);
		}
		NetworkModelView view = definition.GetPrimaryContext() as NetworkModelView;
		if (view == null)
		{
			view = new NetworkModelView(definition, null);
			definition.SetPrimaryContext(view);
		}
		return view.ReadFragment(reader, this);
	}

	public virtual bool ReadAdditionInformationForExternal(XmlReader reader, ObjectDefinition definition)
	{
		ExternalInfoProvider externalInfo = definition.GetSecondaryContext() as ExternalInfoProvider;
		if (externalInfo == null)
		{
			externalInfo = new ExternalInfoProvider(definition, null);
			definition.SetSecondaryContext(externalInfo);
		}
		return externalInfo.ReadFragment(reader, this);
	}
}
