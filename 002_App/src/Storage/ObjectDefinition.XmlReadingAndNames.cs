/*
 * Loads an object definition from its XML element and keeps the definition's identifier registry
 * in step with its members. CreateFromXml picks the subclass from the element name, gives it a
 * coordinator and calls ReadFromXml. ReadFromXml reads header attributes into a holder and reads
 * or skips the body depending on the load mode. It then applies the held values, rebuilds the
 * registry through RegisterAllNames and warns about duplicates. ReadChildElement hands one child
 * element to the first of many readers that accepts it. Most rename notifications run in one
 * order: move the registry entry, notify listeners unless suspended, refresh, then push the change
 * to dependent models.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using GalteZa;
using GalteZa.Extensions;
using App.Collections;
using App.Experiments;
using Bindings;
using Calendars;
using Definitions;
using Descriptors;
using Experimentation;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties;
using Properties2;
using PropertyGrid;
using Recording;
using Schedules;
using Support;
using Tables;
using Textures;
using Xml;
using ObjectClass = Dorvetec.ObjectClass;
using LibraryVisibility = Dorvetec.Containers.LibraryVisibility;
using FloatingPointComparisonMode = Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode;
using ElementDefinition = Hosting.ElementDefinition;
using EventDefinition = Recording.EventDefinition;

namespace Storage
{
    internal partial class ObjectDefinition : ElementDefinition, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery {
        /// <summary>
        /// Offers the current child element to one reader after another and returns true as soon as
        /// one of them consumes it. The order is the precedence, so a tag that two readers accept
        /// goes to the earlier one. An element that no reader claims falls through to the context's
        /// ReadAdditionalInformationFor, and that call's result is returned. Every reader shares
        /// the one ElementLoadState built here, which carries the reader, this definition and the
        /// parse context.
        /// </summary>
        private bool ReadChildElement(XmlReader reader, XmlReadContext context) {
	        ElementLoadState loadState = new ElementLoadState();
	        loadState.Reader = reader;
	        loadState.Model = this;
	        loadState.Parser = context;
	        // A fresh state is built for each child element, so any ProcessOrder value seen in the
	        // Processes branch below was set during this same call.
	        loadState.ProcessOrder = null;
	        // Protection, ProtectedViews and Icon are matched by literal names. ReadSimpleElement
	        // takes an attribute handler and a body handler, and each of these three calls
	        // supplies only one of them and passes null for the other.
	        if (XmlFormatter.ReadSimpleElement(loadState.Reader, "Protection", loadState.ReadChallenge, null)) {
		        return true;
	        }
	        if (XmlFormatter.ReadSimpleElement(loadState.Reader, "ProtectedViews", null, loadState.ReadContentString)) {
		        return true;
	        }
	        if (XmlFormatter.ReadSimpleElement(loadState.Reader, "Icon", null, loadState.ReadImageData)) {
		        return true;
	        }
	        // The helper objects below read the element themselves through ReadXml or TryReadXml,
	        // and their return value tells whether they consumed it.
	        if (GetQueryHelper().ReadInternalReferences(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetCurrencySettings().TryReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (XmlFormatter.ReadSimpleElement(loadState.Reader, "Compatibility", loadState.ReadFlags, null)) {
		        return true;
	        }
	        if (XmlFormatter.ReadSimpleElement(loadState.Reader, ChangeDescriptionsTag, null, loadState.ReadChangeDescription)) {
		        return true;
	        }
	        if (XmlFormatter.ReadSimpleElement(loadState.Reader, ChangeStringReplacementsTag, null, loadState.ReadStringReplacement)) {
		        return true;
	        }
	        if (GetRootPropertyGroup().ReadXml(loadState.Reader, loadState.Parser, this, true)) {
		        return true;
	        }
	        if (GetStates().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetEvents().TryReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetHierarchyHelper().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetIndexHelper().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetHostHelper().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetConnectorHelper().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetCollectionHelper().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetPropertyBag().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetExportScripts().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (XmlFormatter.ReadSimpleElement(loadState.Reader, UsedObjectsTag, null, loadState.ReadUsedObject)) {
		        return true;
	        }
	        // Elements and Objects go through ReadElementWithoutEmptyBody, which takes more
	        // handlers than ReadSimpleElement. For Elements it gets LoadDocumentResource and
	        // HasAdditionalInformation; for Objects it gets ReadModelObject and
	        // ApplyDocumentComponents.
	        if (XmlFormatter.ReadElementWithoutEmptyBody(loadState.Reader, ElementsTag, null, loadState.LoadDocumentResource, loadState.HasAdditionalInformation, null)) {
		        return true;
	        }
	        if (XmlFormatter.ReadSimpleElement(loadState.Reader, ProcessesTag, loadState.ReadProcessOptions, loadState.ReadProcess)) {
		        // ProcessOrder is a comma-separated list of process names. Each name's position among the
		        // non-empty entries becomes that process's begin step index. For "A,,B", A gets 0
		        // and B gets 1. A name with no matching process is skipped but still uses up its
		        // index.
		        if (!string.IsNullOrEmpty(loadState.ProcessOrder)) {
			        string[] array = loadState.ProcessOrder.Split(new char[]
			        {
				        ','
			        }, StringSplitOptions.RemoveEmptyEntries);
			        for (int i = 0; i < array.Length; i++) {
				        // A new filter is built for each name. FirstOrDefault returns the first
				        // process the filter matches, so if two processes match, only the first
				        // one gets the index.
				        DefinitionNameFilter filter = new DefinitionNameFilter();
				        filter.name = array[i];
				        ProcessElement process = Processes.FirstOrDefault(filter.Matches);
				        if (process != null) {
					        process.SetBeginStepIndex(i);
				        }
			        }
		        }
		        return true;
	        }
	        if (XmlFormatter.ReadElementWithoutEmptyBody(loadState.Reader, ObjectsTag, null, null, loadState.ReadModelObject, loadState.ApplyDocumentComponents)) {
		        return true;
	        }
	        // The process, token, script and schedule readers follow the Objects element; a tag
	        // accepted by an earlier reader never reaches them.
	        if (GetProcessHelper().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetTokenDefinitions().TryReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetScriptSteps().TryReadXml(loadState.Reader, loadState.Parser, this)) {
		        return true;
	        }
	        if (GetScriptHostSettings().TryReadXml(loadState.Reader, loadState.Parser, this)) {
		        return true;
	        }
	        if (XmlFormatter.ReadSimpleElement(loadState.Reader, ExternalTag, null, loadState.ReadOverrides)) {
		        return true;
	        }
	        if (XmlFormatter.ReadSimpleElement(loadState.Reader, TableStatesDbStoreTag, null, loadState.ReadEmbeddedDatabase)) {
		        return true;
	        }
	        if (GetScheduleHelper().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (getObjectCollection().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetBehaviorHelper().ReadRateTables(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetFacilityHelper().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (getExperimentSetup().ReadXml(loadState.Reader, loadState.Parser, this)) {
		        return true;
	        }
	        if (getRunSetup().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (getAnimationSettings().ReadXml(loadState.Reader, loadState.Parser)) {
		        // Only files older than version 122 get this adjustment. Even then, only the first
		        // expression that matches HasColorFormat is changed; any later matches keep
		        // their loaded colour type.
		        if (loadState.Parser.GetFileVersion() < 122) {
			        ResourceLogExpression logExpression = getAnimationSettings().FirstOrDefault<ResourceLogExpression>(DelegateCache.Instance.HasColorFormat);
			        if (logExpression != null) {
				        logExpression.GanttColorType = LogExpressionGanttColorType.Numeric;
			        }
		        }
		        return true;
	        }
	        if (getTagCollection().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (getDataCollection().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (getStateCollection().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (getStatisticsSettings().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (getSourceCollection().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (getExpressionStore().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (getResourceSettings().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (getViewSettings().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (getTaskSettings().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetResourceCollection().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetNodeCollection().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetLinkCollection().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetRouteCollection().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        if (GetPathCollection().ReadXml(loadState.Reader, loadState.Parser)) {
		        return true;
	        }
	        // ExportLogBase is read through a static call, so this definition and its state tables
	        // are passed in as arguments.
	        if (ExportLogBase.ReadLogXml(loadState.Reader, loadState.Parser, EnumerateStateTables(), this)) {
		        return true;
	        }
	        // The tag and state readers, the add-in manager and LoadHistories come last, just
	        // before the generic fallback.
	        if (readTagsXml(loadState.Reader)) {
		        return true;
	        }
	        if (readStatesXml(loadState.Reader)) {
		        return true;
	        }
	        if (GetAddInManager().ReadXml(loadState.Reader)) {
		        return true;
	        }
	        if (LoadHistories(loadState.Reader)) {
		        return true;
	        }
	        return loadState.Parser.ReadAdditionalInformationFor(loadState.Reader, this);
        }

        /// <summary>
        /// Reads a ProtectedContent element through a new EncryptedFileLoader that holds the outer
        /// reader, the context and this definition. Only the body handler ReadFileRef is given, and
        /// the returned value tells whether the element was read.
        /// </summary>
        private bool ReadProtectedContent(XmlReader reader, XmlReadContext context, LoadMode mode) {
	        EncryptedFileLoader loader = new EncryptedFileLoader();
	        loader.outerReader = reader;
	        loader.context = context;
	        loader.model = this;
	        return XmlFormatter.ReadSimpleElement(loader.outerReader, "ProtectedContent", null, loader.ReadFileRef);
        }

        /// <summary>
        /// Loads this definition in stages. Header attributes go into a HeaderValues holder. In
        /// Exact mode the element body is read under a recalculation lock, a state scope and
        /// suspension. The held header values are then applied, the name registry is rebuilt and
        /// checked, and the version upgrade and configuration refresh run. The whole load runs
        /// inside the context's ObjectLoadContext scope.
        /// </summary>
        internal void ReadFromXml(XmlReader reader, XmlReadContext context, LoadMode mode) {
	        FileLoadState fileState = new FileLoadState();
	        fileState.owner = this;
	        fileState.version = context;
	        fileState.loadMode = mode;
	        using (fileState.version.ObjectLoadContext()) {
		        // Cleared again at the end of the load; IsLoading reads it meanwhile.
		        isLoading = true;
		        HeaderValues header = new HeaderValues();
		        header.fileState = fileState;
		        // Id and Revision are read now, while the reader is still on the start element,
		        // because they are used only after the body has been read or skipped.
		        string attribute = reader.GetAttribute("Id");
		        string attribute2 = reader.GetAttribute("Revision");
		        // fileVersion stays null unless a FileVersion attribute reaches SetFileVersion. A
		        // null value sends the check below to the context's IsFutureVersion.
		        header.fileVersion = null;
		        XmlFormatter.ReadBoolAttribute(reader, "FileVersion", new Action<int>(header.SetFileVersion));
		        XmlFormatter.ReadBoolAttribute(reader, "WasSavedInFutureVersion", new Action<bool>(header.fileState.ApplySavedInFutureVersion));
		        // Both branches run only while the definition is not yet marked as saved in a
		        // future version, so neither one can clear the mark. Without a FileVersion value
		        // the context decides. With one, any version above 257 sets the mark: 258 does,
		        // 257 does not.
		        if (!IsSavedInFutureVersion() && !header.fileVersion.HasValue) {
			        SetSavedInFutureVersion(header.fileState.version.IsFutureVersion());
		        } else if (!IsSavedInFutureVersion()) {
			        int? fileVersion = header.fileVersion;
			        int num = 257;
			        if (fileVersion.GetValueOrDefault() > num & fileVersion.HasValue) {
				        SetSavedInFutureVersion(true);
			        }
		        }

		        // These are the defaults held for the end of the load. Each one stays unless one
		        // of the attribute reads below calls its setter.
		        header.libraryVisibility = LibraryVisibility.Always;
		        header.visibleInLibrary = null;
		        header.comparisonMode = FloatingPointComparisonMode.Exact;
		        header.relativeTolerance = 1E-09;
		        header.absoluteTolerance = 1E-12;
		        header.undoableTableImports = true;
		        header.availableForExpress = false;
		        header.availableForExpressRevision = -1;
		        // VisibleInLibrary is held as a nullable bool, so an absent attribute can be told
		        // apart from false. When present, it overrides LibraryVisibility once the values
		        // are applied.
		        XmlFormatter.ReadBoolAttribute(reader, "VisibleInLibrary", new Action<bool>(header.SetVisibleInLibrary));
		        XmlFormatter.ReadBoolAttribute(reader, "LibraryVisibility", new Action<LibraryVisibility>(header.SetLibraryVisibility));
		        XmlFormatter.ReadBoolAttribute(reader, "FloatingPointComparisonMode", new Action<FloatingPointComparisonMode>(header.SetComparisonMode));
		        XmlFormatter.ReadBoolAttribute(reader, "FloatingPointComparisonRelativeTolerance", new Action<double>(header.SetRelativeTolerance));
		        XmlFormatter.ReadBoolAttribute(reader, "FloatingPointComparisonAbsoluteTolerance", new Action<double>(header.SetAbsoluteTolerance));
		        XmlFormatter.ReadBoolAttribute(reader, "UndoableTableImports", new Action<bool>(header.SetUndoableTableImports));
		        XmlFormatter.ReadBoolAttribute(reader, "AvailableForExpress", new Action<bool>(header.SetAvailableForExpress));
		        XmlFormatter.ReadBoolAttribute(reader, "AvailableForExpressRevision", new Action<int>(header.SetAvailableForExpressRevision));
		        // A load transaction is begun on each of the three contexts that is not null. The
		        // handles are kept so they can be disposed once the body has been read or skipped.
		        IDisposable[] array = new ITransactionContext[] {
																	        GetPrimaryContext(),
																	        GetSecondaryContext(),
																	        GetTertiaryContext()}
				        .Where(DelegateCache.Instance.IsNotNullContext)
				        .Select(DelegateCache.Instance.BeginLoadTransaction)
				        .ToArray<IDisposable>();
		        // Only Exact mode reads the body. Any other mode skips the whole element, yet the
		        // header values are still applied below.
		        if (header.fileState.loadMode == LoadMode.Exact) {
			        // Older files get flags reset before the body is read. Example: for a file of
			        // version 200, imported and validated are left alone because 200 is not below
			        // 106 or 174. Migrated is cleared because 200 < 228, and archived is set
			        // because 200 < 251.
			        if (header.fileState.version.GetFileVersion() < 106) {
				        SetImported(false);
			        }
			        if (header.fileState.version.GetFileVersion() < 174) {
				        SetValidated(false);
			        }
			        if (header.fileState.version.GetFileVersion() < 228) {
				        SetMigrated(false);
			        }
			        if (header.fileState.version.GetFileVersion() < 251) {
				        SetArchived(true);
			        }
			        // The element's attributes and each child are read while recalculation is
			        // locked, a state-helper scope is open and the definition is suspended. The
			        // three scopes close in reverse order once the element ends.
			        using (GetConfiguration().AcquireRecalculationLock()) {
				        using (GetStateHelper().CreateScope()) {
					        using (BeginSuspension()) {
						        XmlFormatter.ReadSimpleElement(reader, reader.Name, new XmlFormatter.ReadAttributesHandler(header.fileState.ReadHeaderAttributes), new XmlFormatter.ReadBodyHandler(header.fileState.ReadHeaderChild));
					        }
				        }
			        }
			        // The version-upgrade callback is registered only after the body has been read
			        // and those scopes have closed.
			        AddAllocationChanged(new Action<ObjectInstance>(header.fileState.UpgradeVersion));
		        } else {
			        reader.Skip();
		        }

		        // The load transactions end here, before the header values are applied, so those
		        // setters and every step after them run outside the transactions.
		        IDisposable[] array2 = array;
		        foreach (IDisposable x in array2) {
			        x.Dispose();
		        }
		        // LibraryVisibility is applied first. A VisibleInLibrary value from the file then
		        // replaces it with Always for true or Never for false.
		        SetLibraryVisibility(header.libraryVisibility);
		        if (header.visibleInLibrary != null) {
			        SetLibraryVisibility(header.visibleInLibrary.Value ? LibraryVisibility.Always : LibraryVisibility.Never);
		        }
		        SetComparisonMode(header.comparisonMode);
		        // The relative tolerance goes to SetPivotX and the absolute tolerance to
		        // SetPivotY. Without attributes these are 1E-09 and 1E-12.
		        SetPivotX(header.relativeTolerance);
		        SetPivotY(header.absoluteTolerance);
		        SetPublished(header.undoableTableImports);
		        // The AvailableForExpress value and its revision are stored straight into fields;
		        // the revision defaults to -1.
		        isExported = header.availableForExpress;
		        availableForExpressRevision = header.availableForExpressRevision;
		        // An empty or missing Id keeps the current model id. A non-empty Id that is not a
		        // GUID string makes the Guid constructor throw.
		        if (!string.IsNullOrEmpty(attribute)) {
			        SetModelId(new Guid(attribute));
		        }
		        // Resolve gets the folder path and the model id text. Only a non-empty result
		        // becomes the saved name, which is then evaluated and passed to SetSaving.
		        string text = TextFormatter.Resolve(GetFolderPath(), GetModelId().ToString());
		        if (text != "") {
			        SetSavedName(text);
			        SetSaving(TextFormatter.Evaluate(GetSavedName()));
		        }
		        int? num2 = null;
		        // Revision must parse as an int. Any other text is ignored and leaves num2 null,
		        // so the depth is not re-applied later. A parsed value sets the nesting depth at
		        // once and is recorded with the context.
		        if (!string.IsNullOrEmpty(attribute2)) {
			        int num3 = 0;
			        if (int.TryParse(attribute2, out num3)) {
				        SetNestingDepth(num3);
				        num2 = num3;
				        header.fileState.version.RecordRevision(this, num3);
			        }
		        }

		        // Counters are cleared before the registry is rebuilt from everything the body
		        // loaded.
		        ClearCounters();
		        RegisterAllNames();
		        // Every name that Names() returns after the rebuild is listed, one per line, in a
		        // single duplicate-identifier warning that names this definition. The load still
		        // continues.
		        string[] array3 = GetNameScope().Names().ToArray<string>();
		        if (array3.Length != 0) {
			        header.fileState.version.AddWarning(string.Format(ResourceStrings.LoadWarningDuplicateIdentifiers(), Name, string.Join("\n", array3)), string.Format(ResourceStrings.LoadWarningDuplicateIdentifiersExplanation(), ResourceStrings.ParseElementFunctionsInExpressionsLastProp()));
		        }
		        // RegisterAllNames stores the function names under the built-in search context.
		        // For each name NamesContaining returns for that context, a
		        // ChangeDescriptionLoadState carrying the name notifies the change listeners
		        // through UpdateAll.
		        using (IEnumerator<string> enumerator2 = GetNameScope().NamesContaining(GetSearchContext()).GetEnumerator()) {
			        while (enumerator2.MoveNext()) {
				        ChangeDescriptionLoadState changeState = new ChangeDescriptionLoadState();
				        changeState.functionName = enumerator2.Current;
				        UpdateAll(new Action<IParentChangeListener>(changeState.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
			        }
		        }

		        // The revision read from the file is re-applied after both the version upgrade and
		        // the configuration refresh. Whatever those calls do to the nesting depth, the
		        // file's value is what remains. Without a parsed revision, the depth is left as
		        // they set it.
		        DoVersionUpgradeAfterReadFromXML(header.fileState.version);
		        if (num2 != null) {
			        SetNestingDepth(num2.Value);
		        }
		        GetConfiguration().Refresh(null);
		        if (num2 != null) {
			        SetNestingDepth(num2.Value);
		        }
		        // Both flags are cleared last, still inside the ObjectLoadContext scope.
		        isEnabledFlag = false;
		        isLoading = false;
	        }
        }

        /// <summary>
        /// True while ReadFromXml is loading this definition.
        /// </summary>
        internal bool IsLoading() {
	        return isLoading;
        }

        /// <summary>
        /// Applies a revision supplied from outside the header. With a value, the nesting depth is
        /// set to it, and a trace line is written first if it differs: depth 3 with a loaded 5 logs
        /// the mismatch and sets 5. With null the depth is kept. In both cases isEnabledFlag is
        /// cleared and the counters reset.
        /// </summary>
        internal void ApplyLoadedVersion(int? loadedVersion) {
            if (loadedVersion.HasValue) {
                if (loadedVersion.Value != GetNestingDepth()) {
                    Trace.WriteLine($"Version {GetNestingDepth()} for '{Name}' does not equal loaded version {loadedVersion.Value}, setting version to {loadedVersion.Value}");
                }
                SetNestingDepth(loadedVersion.Value);
            }
            isEnabledFlag = false;
            ClearCounters();
        }

        /// <summary>
        /// Builds and loads the ObjectDefinition subclass named by the element. Null is returned
        /// without reading the element when the name lacks the DefinitionTag suffix, or when a
        /// named BaseClass is not found. The same holds when the prefix parses to Object or to a
        /// class the switch does not list, or when the Name attribute is missing or empty.
        /// </summary>
        public static ObjectDefinition CreateFromXml(XmlReader reader, XmlReadContext context, ProjectInfo project, LoadMode mode) {
	        string name = reader.Name;
	        if (name.EndsWith(DefinitionTag)) {
		        // The part of the element name before DefinitionTag names the object class to
		        // build.
		        string text = name.Substring(0, name.Length - DefinitionTag.Length);
		        string attribute = reader.GetAttribute("Name");
		        string attribute2 = reader.GetAttribute("BaseClass");
		        ObjectDefinition baseDefinition = null;
		        if (!string.IsNullOrEmpty(attribute2)) {
			        // The base definition must already be known to the context. An unknown base
			        // stops the load instead of creating a definition without one.
			        baseDefinition = context.FindDefinition(attribute2, context, null, false, false);
			        if (baseDefinition == null) {
				        return null;
			        }
		        }

		        ObjectDefinition definition = null;
		        ObjectClass objectClass = ObjectClass.Object;
		        // If parsing fails, TryParse sets objectClass to the enum's default value rather
		        // than keeping the Object assigned above. The result is not checked, and a value
		        // the switch does not list leaves definition null.
		        Enum.TryParse<ObjectClass>(text, out objectClass);
		        if (objectClass != ObjectClass.Object && !string.IsNullOrEmpty(attribute)) {
			        switch (objectClass) {
			        case ObjectClass.Fixed:
				        definition = new FixedObjectDefinition(attribute, null, baseDefinition, context.GetContext());
				        break;
			        case ObjectClass.Entity:
				        definition = new EntityDefinition(attribute, null, baseDefinition, context.GetContext());
				        break;
			        case ObjectClass.Transporter:
				        definition = new TransporterDefinition(attribute, null, baseDefinition, context.GetContext());
				        break;
			        case ObjectClass.Link:
				        // A Link's base is cast with as, so a base that is not a LinkElement is
				        // passed as null.
				        definition = new LinkElement(attribute, null, baseDefinition as LinkElement, context.GetContext());
				        break;
			        case ObjectClass.Agent:
				        definition = new NestedCollection(attribute, null, baseDefinition, context.GetContext());
				        break;
			        case ObjectClass.Node:
				        definition = new NodeObject(attribute, null, baseDefinition, context.GetContext());
				        break;
			        }
		        }

		        if (definition != null) {
			        // A coordinator is created only when the constructor left none. Its project is
			        // then assigned if it differs from the one passed in.
			        if (definition.Coordinator == null) {
				        definition.Coordinator = new ModelSession(definition, context.GetContext());
				        if (definition.Coordinator.Project != project) {
					        definition.Coordinator.Project = project;
				        }
			        }
			        context.SetupDefinition(definition);
			        IDisposable disposable = null;
			        // Change suppression is begun for every import mode except Paste. For Paste
			        // the using block holds null, which C# accepts and disposes of nothing.
			        if (context.GetImportMode() != XmlReadContext.ImportMode.Paste) {
				        disposable = definition.BeginSuppression();
			        }

			        using (disposable) {
				        // The definition is read, and its coordinator asked to ensure a runnable
				        // instance, while suppression is still on. The return happens inside the
				        // block, so suppression ends as the method returns.
				        definition.ReadFromXml(reader, context, mode);
				        definition.Coordinator.EnsureRunnableInstance();
				        return definition;
			        }
		        }
	        }

	        return null;
        }

        /// <summary>
        /// Rebuilds the name registry from scratch. It is cleared, the built-in function names are
        /// registered with the shared search context as their item, and then each member of the
        /// collections below is registered with itself as the item. Because the registry is cleared
        /// first, the method can run again to resync. Each RegisterName call also mirrors
        /// searchable items into the project's search results.
        /// </summary>
        internal void RegisterAllNames() {
	        GetNameScope().Clear();
	        foreach (string value in FunctionLookup.ListFunctionNames(this, null, true, true, true, true, true, true)) {
		        RegisterName(value, GetSearchContext());
	        }
	        // Elements go through RegisterElementName rather than RegisterName directly.
	        ForEachElement(new Action<ModelElement>(RegisterElementName));
	        foreach (PropertyDefinition item in GetRootPropertyGroup().GetPropertyList()) {
		        RegisterName(item.Name, item);
	        }
	        foreach (StateVariableDefinition item2 in GetStates()) {
		        RegisterName(item2.Name, item2);
	        }
	        foreach (EventDefinition item3 in GetEvents()) {
		        RegisterName(item3.Name, item3);
	        }
	        foreach (ExpressionFunction item4 in GetHierarchyHelper()) {
		        RegisterName(item4.Name, item4);
	        }
	        foreach (InputParameter item5 in GetIndexHelper()) {
		        RegisterName(item5.Name, item5);
	        }
	        foreach (TokenDefinition item6 in GetTokenDefinitions()) {
		        RegisterName(item6.Name, item6);
	        }
	        foreach (LookupTable item7 in getObjectCollection()) {
		        RegisterName(item7.Name, item7);
	        }
	        foreach (RateTable item8 in GetBehaviorHelper()) {
		        RegisterName(item8.Name, item8);
	        }
	        foreach (NeuralNetworkModel item9 in GetFacilityHelper()) {
		        RegisterName(item9.Name, item9);
	        }
	        foreach (ChangeoverMatrix item10 in getRunSetup()) {
		        RegisterName(item10.Name, item10);
	        }
	        foreach (DayPattern2 dayPattern in getExperimentSetup().GetDays()) {
		        RegisterName(dayPattern.Name, dayPattern);
	        }
	        foreach (WorkSchedule workSchedule in getExperimentSetup().GetSchedules()) {
		        RegisterName(workSchedule.Name, workSchedule);
	        }
	        foreach (TableSchedule tableSchedule in getExperimentSetup().GetExceptions()) {
		        RegisterName(tableSchedule.Name, tableSchedule);
	        }
	        // Nodes are registered by InstanceName, while the other members here are registered by
	        // Name.
	        foreach (ExternalNodeElement node in Nodes) {
		        RegisterName(node.InstanceName, node);
	        }
	        foreach (ObjectList list in GetProcessHelper()) {
		        RegisterName(list.Name, list);
	        }
	        foreach (BoundTable table in GetScheduleHelper()) {
		        // For bound tables the registry item is the table's info object, not the table.
		        // AddRecordDefinition moves the entry with that same item.
		        RegisterName(table.Name, table.GetInfoObject());
	        }
	        foreach (ImporterItem importerItem in GetHostHelper()) {
		        RegisterName(importerItem.Name, importerItem);
	        }
	        foreach (ImporterItem importerItem2 in GetConnectorHelper()) {
		        RegisterName(importerItem2.Name, importerItem2);
	        }
	        foreach (ImportScript importScript in GetPropertyBag()) {
		        RegisterName(importScript.Name, importScript);
	        }
	        foreach (ExportScript exportScript in GetExportScripts()) {
		        RegisterName(exportScript.Name, exportScript);
	        }
        }

        /// <summary>
        /// Each call returns the same Instance object, so the function names registered under it in
        /// RegisterAllNames can be found again by ReadFromXml.
        /// </summary>
        private BuiltInFunctionGridObject GetSearchContext() {
	        return BuiltInFunctionGridObject.Instance;
        }

        /// <summary>
        /// The registry is created on first use and kept in modelDocument. Later calls, including
        /// the Clear in RegisterAllNames, act on that same instance.
        /// </summary>
        private IdentifierRegistry GetNameScope() {
	        if (modelDocument == null) {
		        modelDocument = new IdentifierRegistry();
	        }
	        return modelDocument;
        }

        /// <summary>
        /// Adds the name to the registry. The project's search results get the item too, but only
        /// when four conditions hold: it is an ISearchableItem, a coordinator exists, that
        /// coordinator reports this as its object definition, and it has a project.
        /// </summary>
        private void RegisterName(string name, object item) {
            GetNameScope().Add(name, item);
            if (item is ISearchableItem searchable && Coordinator != null && Coordinator.IsObjectDefinition(this) && Coordinator.Project != null) {
                Coordinator.Project.GetSearchResults().SetSearchItem(searchable, SearchResultSet.NameKey, Coordinator);
            }
        }

        /// <summary>
        /// Removes the name from the registry. Under the same four conditions as RegisterName, it
        /// also removes the item from the project's search results.
        /// </summary>
        private void RemoveName(string name, object item) {
            GetNameScope().Remove(name, item);
            if (item is ISearchableItem searchable && Coordinator != null && Coordinator.IsObjectDefinition(this) && Coordinator.Project != null) {
                Coordinator.Project.GetSearchResults().RemoveObjectItems(searchable);
            }
        }

        /// <summary>
        /// Moves the item's registry entry from oldName to newName. Under the same conditions as
        /// RegisterName, the search item is set again under the name key.
        /// </summary>
        internal void RegisterNameAlias(string newName, string oldName, object item) {
            GetNameScope().Move(newName, oldName, item);
            if (item is ISearchableItem searchable && Coordinator != null && Coordinator.IsObjectDefinition(this) && Coordinator.Project != null) {
                Coordinator.Project.GetSearchResults().SetSearchItem(searchable, SearchResultSet.NameKey, Coordinator);
            }
        }

        /// <summary>
        /// Identifier checks and unique names are both answered by the registry, so they see every
        /// name that RegisterAllNames and the rename methods put there.
        /// </summary>
        public override bool IsValidIdentifier(string name, ref string message) {
            return GetNameScope().IsValidIdentifier(name, ref message);
        }

        public override string GetUniqueName(string name, bool flag) {
            return GetNameScope().MakeUnique(name, flag);
        }

        /// <summary>
        /// Handles a property rename. The registry is re-keyed only for properties that are not
        /// repeat-group fields. As in the other rename notifications, listeners are updated through
        /// UpdateAll only while not suspended, whereas RefreshAndUpdate and the push to dependent
        /// models always run.
        /// </summary>
        public override void NotifyPropertyDefinitionRenamed(PropertyDefinition property, string newName) {
            PropertyChangeNotifier state = new PropertyChangeNotifier();
            state.property = property;
            state.newName = newName;
            if (!state.property.IsRepeatGroupField()) {
                RegisterNameAlias(state.newName, state.property.Name, state.property);
            }

            // A field of a repeat group: the group's default rows re-key their values from the old
            // name (state.newName, see RegisterNameAlias) to the field's name.
            state.property.Group?.ParentProperty?.SetTupleValue(state.property, state.newName, GetRootPropertyGroup());
            // With an active element, its row for the property's group is fetched and the cell at
            // the property's index refreshed. The index must be below the row count, so index 2 in
            // a two-entry row is skipped.
            if (ActiveElement != null) {
                TableRow row = ActiveElement.GetPropertyGroupInstance(state.property.Group.GroupKey);
                if (row != null && row.Count > 0 && state.property.PropertyIndex < row.Count) {
                    row[state.property.PropertyIndex].RefreshProperty(state.property);
                }
            }

            if (IsNotSuspended()) {
                UpdateAll(new Action<IParentChangeListener>(state.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
        }

        /// <summary>
        /// Renames a state variable. The registry entry moves from the current name to newName
        /// before any notification runs.
        /// </summary>
        public override void NotifyStateDefinitionRenamed(StateVariableDefinition stateDefinition, string newName) {
            StateChangeNotifier state = new StateChangeNotifier();
            state.state = stateDefinition;
            state.newName = newName;
            RegisterNameAlias(state.newName, state.state.Name, state.state);
            if (IsNotSuspended()) {
                UpdateAll(new Action<IParentChangeListener>(state.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
        }

        /// <summary>
        /// A dimension change keeps the name, so the registry is left alone and only the notify,
        /// refresh and dependent-model steps run.
        /// </summary>
        public override void NotifyStateDefinitionChangedDimensions(StateVariableDefinition stateDefinition) {
            StateDimensionChangeState state = new StateDimensionChangeState();
            state.state = stateDefinition;
            if (IsNotSuspended()) {
                UpdateAll(new Action<IParentChangeListener>(state.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
        }

        /// <summary>
        /// Event rename follows the state-variable order: registry move first, then the
        /// notification guarded by IsNotSuspended, then refresh and dependent models.
        /// </summary>
        public override void NotifyEventDefinitionRenamed(EventDefinition eventDefinition, string newName) {
            EventChangeNotifier state = new EventChangeNotifier();
            state.eventDefinition = eventDefinition;
            state.newName = newName;
            RegisterNameAlias(state.newName, state.eventDefinition.Name, state.eventDefinition);
            if (IsNotSuspended()) {
                UpdateAll(new Action<IParentChangeListener>(state.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
        }

        /// <summary>
        /// Both queries return null when no deferredBinding exists. Otherwise IsBindingEnabled
        /// reports the inverted flag for the element and IsBindingAvailable the plain flag.
        /// </summary>
        public bool? IsBindingEnabled(ModelElement element) {
            return deferredBinding?.GetInvertedFlag(element);
        }

        public bool? IsBindingAvailable(ModelElement element) {
            return deferredBinding?.GetFlag(element);
        }

        /// <summary>
        /// Without a deferredBinding, the setters here do nothing and the getters return null.
        /// </summary>
        internal void SetBindingValue(CollectionArgument argument, IExportContext2 value) {
            deferredBinding?.SetItem(argument, value);
        }

        internal IExportContext2 GetBindingValue(CollectionArgument argument) {
            return deferredBinding?.GetItem(argument);
        }

        internal void SetBindingObject(CollectionArgument argument, object value) {
            deferredBinding?.SetValue(argument, value);
        }

        internal object GetBindingObject(CollectionArgument argument) {
            return deferredBinding?.GetValue(argument);
        }

        /// <summary>
        /// Returns null and creates no scope while a deferredBinding exists. Otherwise it returns a
        /// new ContextScope for this definition, the element and the value.
        /// </summary>
        public ContextScope CreateBinding(ModelElement element, object value) {
            if (deferredBinding != null) {
                return null;
            }
            return new ContextScope(this, element, value);
        }

        /// <summary>
        /// Moves the element's registry entry from its InstanceName to newName, then runs the
        /// shared notify, refresh and dependent-model steps.
        /// </summary>
        public void AddElementObject(ModelElement element, string newName) {
            MemberElementNotifier state = new MemberElementNotifier();
            state.element = element;
            state.newName = newName;
            RegisterNameAlias(state.newName, state.element.InstanceName, state.element);
            if (IsNotSuspended()) {
                UpdateAll(new Action<IParentChangeListener>(state.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
        }

        /// <summary>
        /// Same steps as for an element, keyed by the list's InstanceName. RaiseLevelChanged for
        /// the list runs last, after the dependent models.
        /// </summary>
        public void AddDataTable(ObjectList list, string newName) {
            ListChangeNotifier state = new ListChangeNotifier();
            state.list = list;
            state.newName = newName;
            RegisterNameAlias(state.newName, state.list.InstanceName, state.list);
            if (IsNotSuspended()) {
                UpdateAll(new Action<IParentChangeListener>(state.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
            RaiseLevelChanged(state.list);
        }

        /// <summary>
        /// The entry moved is the table's info object, matching what RegisterAllNames registers.
        /// RaiseLabelled runs after the refresh and before the dependent models.
        /// </summary>
        public void AddRecordDefinition(BoundTable table, string newName) {
            RecordAddState state = new RecordAddState();
            state.table = table;
            state.newName = newName;
            RegisterNameAlias(state.newName, state.table.Name, state.table.GetInfoObject());
            if (IsNotSuspended()) {
                UpdateAll(new Action<IParentChangeListener>(state.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            RaiseLabelled(state.table, state.newName);
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
        }

        /// <summary>
        /// Leaves the registry untouched. After the guarded notification and the refresh,
        /// RaiseMessaged runs, then RaiseRenamed with the column name and the property's name, and
        /// then the dependent models.
        /// </summary>
        public void AddPropertyBinding(PropertyDefinition property, BoundTable table, string columnName) {
            PropertyAddState state = new PropertyAddState();
            state.table = table;
            state.column = property;
            state.columnName = columnName;
            if (IsNotSuspended()) {
                UpdateAll(new Action<IParentChangeListener>(state.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            RaiseMessaged(state.column, state.table, state.columnName);
            RaiseRenamed(state.table, state.columnName, state.column.Name);
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
        }

        /// <summary>
        /// Also leaves the registry untouched. Here RaiseRenamed comes after the dependent models
        /// and gets newName and the state's name.
        /// </summary>
        public void AddStateBinding(StateVariableDefinition stateDefinition, BoundTable table, string newName) {
            StateAddState state = new StateAddState();
            state.state = stateDefinition;
            state.table = table;
            state.newName = newName;
            if (IsNotSuspended()) {
                UpdateAll(new Action<IParentChangeListener>(state.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
            RaiseRenamed(state.table, state.newName, state.state.Name);
        }

        /// <summary>
        /// Runs only the guarded notification, the refresh and the dependent-model steps. The row
        /// and property instance travel in the state object.
        /// </summary>
        public void AddPropertyGroupBinding(TableRow row, PropertyInstance propertyInstance, BoundTable table) {
            PropertyGroupAddState state = new PropertyGroupAddState();
            state.table = table;
            state.row = row;
            state.key = propertyInstance;
            if (IsNotSuspended()) {
                UpdateAll(new Action<IParentChangeListener>(state.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
        }

        /// <summary>
        /// Skips UpdateAll and RefreshAndUpdate. It raises RaiseAllocationChanged and then updates
        /// the dependent models.
        /// </summary>
        public void AddLinkBinding(NamedDataBinding binding, BoundTable table, string name) {
            LinkAddState state = new LinkAddState();
            state.definition = binding;
            state.table = table;
            state.newName = name;
            RaiseAllocationChanged(state.definition, state.table, state.newName);
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
        }

        /// <summary>
        /// The calendar's current name comes from GetName() and is the old key for the registry
        /// move.
        /// </summary>
        public void AddRelationshipItem(CalendarDefinition calendar, string newName) {
            RelationshipAddState state = new RelationshipAddState();
            state.calendar = calendar;
            state.newName = newName;
            RegisterNameAlias(state.newName, state.calendar.GetName(), state.calendar);
            if (IsNotSuspended()) {
                UpdateAll(new Action<IParentChangeListener>(state.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
        }

        /// <summary>
        /// Moves the day pattern's entry from its Name to newName before the shared notify, refresh
        /// and dependent-model steps.
        /// </summary>
        public void AddReferenceItem(DayPattern2 dayPattern, string newName) {
            DayPatternChangeNotifier state = new DayPatternChangeNotifier();
            state.dayPattern = dayPattern;
            state.newName = newName;
            RegisterNameAlias(state.newName, state.dayPattern.Name, state.dayPattern);
            if (IsNotSuspended()) {
                UpdateAll(new Action<IParentChangeListener>(state.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
        }

        /// <summary>
        /// Same order for a changeover matrix, keyed by the matrix's current Name.
        /// </summary>
        public void AddSignalItem(ChangeoverMatrix matrix, string newName) {
            ChangeoverMatrixChangeNotifier state = new ChangeoverMatrixChangeNotifier();
            state.matrix = matrix;
            state.newName = newName;
            RegisterNameAlias(state.newName, state.matrix.Name, state.matrix);
            if (IsNotSuspended()) {
                UpdateAll(new Action<IParentChangeListener>(state.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
        }

        /// <summary>
        /// Same order for a lookup table; RegisterAllNames registered these tables by Name as well.
        /// </summary>
        public void AddQueueItem(LookupTable lookupTable, string newName) {
            LookupTableChangeNotifier state = new LookupTableChangeNotifier();
            state.lookupTable = lookupTable;
            state.newName = newName;
            RegisterNameAlias(state.newName, state.lookupTable.Name, state.lookupTable);
            if (IsNotSuspended()) {
                UpdateAll(new Action<IParentChangeListener>(state.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
        }

        /// <summary>
        /// Same order for a rate table, keyed by its current Name.
        /// </summary>
        public void AddResourceItem(RateTable rateTable, string newName) {
            RateTableChangeNotifier state = new RateTableChangeNotifier();
            state.rateTable = rateTable;
            state.newName = newName;
            RegisterNameAlias(state.newName, state.rateTable.Name, state.rateTable);
            if (IsNotSuspended()) {
                UpdateAll(new Action<IParentChangeListener>(state.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
        }

        /// <summary>
        /// Same order for a neural network model, keyed by its current Name.
        /// </summary>
        public void AddTimerItem(NeuralNetworkModel network, string newName) {
            NeuralNetworkChangeNotifier state = new NeuralNetworkChangeNotifier();
            state.network = network;
            state.newName = newName;
            RegisterNameAlias(state.newName, state.network.Name, state.network);
            if (IsNotSuspended()) {
                UpdateAll(new Action<IParentChangeListener>(state.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
        }

        /// <summary>
        /// Same order for an expression function, keyed by its current Name.
        /// </summary>
        public void AddCounterItem(ExpressionFunction function, string newName) {
            CounterAddState state = new CounterAddState();
            state.function = function;
            state.newName = newName;
            RegisterNameAlias(state.newName, state.function.Name, state.function);
            if (IsNotSuspended()) {
                UpdateAll(new Action<IParentChangeListener>(state.NotifyParentChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(state.Apply));
        }
    }
}
