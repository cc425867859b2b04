/*
 * Tracks which processes and steps of an ObjectDefinition model are selected, keeps a list of
 * RouteGraph entries for the model's processes, and copies or pastes processes and steps as XML
 * text through an IValueSource. The constructor subscribes to the model's process added, removed
 * and swapped events; their handlers update the entry list and the selection, then raise this
 * class's own entry events. SetSelection is the single place where a selection is replaced,
 * toggled or extended over a range, and it pushes the result to the visual assigner and to every
 * entry. Pasting steps takes two phases: PasteFromClipboard only stores pending step data, and
 * ApplyPendingStep or ReadStepForProcess later turns that data into real steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using AddInLoading;
using App.Geometry;
using DataTable2;
using Decorations;
using Expressions2;
using Hosting;
using PropertyGrid;
using PropertyGrid2;
using Properties2;
using Resources2;
using Steps;
using Storage;
using Textures;
using Xml;
using ProcessElement = Definitions.ProcessElement;
using ModelStep = Tables.ModelStep;
using ModelElement = LogExpressions.ModelElement;
using StepDefinition = Tables.StepDefinition;

namespace App.Tools;

internal class ProcessSelection : ITransactionContext
{
    /// <summary>
    /// Receives the selected grid objects after each SetSelection call; may be null, and every use
    /// goes through a null-conditional call.
    /// </summary>
    private IVisualAssigner visualAssigner;

    private event EventHandler<ItemEventArgs> entryAdded;

    public readonly ObjectDefinition Model;

    /// <summary>
    /// Entries used for lookups and change notification. In this class the list grows only through
    /// AddEntry; CreateEntry builds an entry but does not add it here.
    /// </summary>
    private List<RouteGraph> entries = new();

    private event EventHandler<ItemEventArgs> entryRemoved;

    private event EventHandler<PairEventArgs> entryReplaced;

    private event EventHandler<TypedEventArgs> stepSelected;

    /// <summary>
    /// A multicast Func: invoking it returns only the result of the last provider added.
    /// </summary>
    private event Func<IEnumerable<Definitions.ProcessElement>> processProvider;

    /// <summary>
    /// The pending fields hold data from the last Step or Steps paste until ApplyPendingStep or
    /// ReadStepForProcess uses it or ClearPendingStep resets it.
    /// </summary>
    private StepDefinition pendingStep;

    private string pendingStepXml;

    private string pendingName;
    private string pendingExclusionExpression;

    private string pendingDescription;

    private Dorvetec.Containers.StepTraceLevel pendingTraceLevel;

    /// <summary>
    /// SetSelection and OnProcessSwapped keep at most one of selectedProcesses and selectedSteps
    /// filled at a time.
    /// </summary>
    private readonly HashSet<Definitions.ProcessElement> selectedProcesses = new();

    /// <summary>
    /// Exit type from the last SetSelection call; a change of this value alone is enough to make
    /// every entry reload.
    /// </summary>
    private Dorvetec.Containers.StepExitType lastExitType;

    /// <summary>
    /// True when the current multi-selection was built with the extended flag, so selected items
    /// are handed to the visual assigner wrapped.
    /// </summary>
    private bool isExtendedSelection;

    /// <summary>
    /// The process passed to the previous SetSelection call, even when it is null. GetProcessRange
    /// uses it as one end of a range selection.
    /// </summary>
    private Definitions.ProcessElement anchorProcess;

    /// <summary>
    /// Color.Empty means no color was read, and ApplyPendingStep then leaves the step's color
    /// unchanged.
    /// </summary>
    private Color pendingColor = Color.Empty;

    private readonly HashSet<Tables.ModelStep> selectedSteps = new();

    public ProcessSelection(ObjectDefinition model, IVisualAssigner assigner)
    {
        // The model events are subscribed before the existing processes are walked, so processes
        // that arrive while the loop runs are also handled.
        visualAssigner = assigner;
        Model = model;
        Model.AddArrived(new EventHandler<ObjectDefinition.ProcessAddedEventArgs>(OnProcessAdded));
        Model.AddDeparted(new EventHandler<ObjectDefinition.ProcessAddedEventArgs>(OnProcessRemoved));
        Model.AddArrived(new EventHandler<ObjectDefinition.ProcessSwapEventArgs>(OnProcessSwapped));
        foreach (ProcessElement item in Model.Processes)
        {
            // Processes that are already in use get no entry at construction time.
            if (!item.IsInUse())
            {
                CreateEntry(item);
            }
        }
    }

    public RouteGraph FindEntry(Definitions.ProcessElement process)
    {
        // Returns null when no entry wraps the process. Several SetSelection paths dereference
        // this result directly.
        return entries.Find((RouteGraph entry) => entry.IsElement(process));
    }

    public void AddEntry(RouteGraph entry)
    {
        // Guards against duplicates, so calling this again for the same entry has no effect.
        if (!entries.Contains(entry))
        {
            entries.Add(entry);
        }
    }

    private void OnProcessAdded(object sender, ObjectDefinition.ProcessAddedEventArgs e)
    {
        if (e.ModelElement() is ProcessElement process)
        {
            RouteGraph entry = CreateEntry(process);
            // A newly added process becomes the single selection at once, using the entry's
            // IsConstrained value as the extended flag.
            SetSelection(process, null, Dorvetec.Containers.StepExitType.None, entry.IsConstrained);
        }
    }

    private RouteGraph CreateEntry(Definitions.ProcessElement process)
    {
        RouteGraph entry = new(process, this);
        OnEntryAdded(entry);
        return entry;
    }

    /// <summary>
    /// Raises the added event again for every listed entry, for example so a listener that
    /// subscribed late can rebuild its view.
    /// </summary>
    public void RefreshEntries()
    {
        foreach (RouteGraph item in entries)
        {
            OnEntryAdded(item);
        }
    }

    private void OnProcessRemoved(object sender, ObjectDefinition.ProcessAddedEventArgs e)
    {
        ModelElement element = e.ModelElement();
        if (element is ProcessElement process)
        {
            RouteGraph entry = entries.Find((RouteGraph candidate) => candidate.IsElement(process));
            if (entry != null)
            {
                entries.Remove(entry);
                // The selection is cleared before the removed event is raised, so handlers already
                // see that the removed process is no longer selected.
                if (GetSingleSelectedProcess() != null && entry.IsElement(GetSingleSelectedProcess()))
                {
                    SetSelection(null, null, Dorvetec.Containers.StepExitType.None, false);
                }
                OnEntryRemoved(entry);
            }
        }
    }

    private void OnProcessSwapped(object sender, ObjectDefinition.ProcessSwapEventArgs e)
    {
        // A swap of a process with itself changes nothing and raises no event.
        if (e.OldProcess() == e.NewProcess())
        {
            return;
        }
        RouteGraph oldEntry = null;
        int index = entries.FindIndex((RouteGraph candidate) => candidate.IsElement(e.OldProcess()));
        if (index != -1)
        {
            oldEntry = entries[index];
            entries.RemoveAt(index);
        }
        RouteGraph newEntry = null;
        if (!e.NewProcess().IsInUse())
        {
            // The replacement entry is created only when the new process is not in use; otherwise
            // handlers receive a null new entry. Likewise, the old entry is null when no entry
            // matched the old process.
            newEntry = new RouteGraph(e.NewProcess(), this);
        }
        OnEntryReplaced(oldEntry, newEntry);
        // The replaced event fires before the selection is moved, so handlers still see the old
        // process selected. The move happens only when the old process was the single selected
        // one.
        if (GetSingleSelectedProcess() != e.OldProcess())
        {
            return;
        }
        selectedProcesses.Remove(e.OldProcess());
        selectedProcesses.Add(e.NewProcess());
        selectedSteps.Clear();
    }

    /// <summary>
    /// The overloads that share this name are told apart only by the event-args type: ItemEventArgs
    /// attaches to the entry-added event, PairEventArgs to the entry-replaced event, and
    /// TypedEventArgs to the step-selected event.
    /// </summary>
    public void AddProcessReplacedHandler(EventHandler<ItemEventArgs> handler)
    {
        entryAdded += handler;
    }

    public void RemoveProcessReplacedHandler(EventHandler<ItemEventArgs> handler)
    {
        entryAdded -= handler;
    }

    private void OnEntryAdded(RouteGraph entry)
    {
        if (entryAdded != null)
        {
            entryAdded(this, new ItemEventArgs(entry));
        }
    }

    /// <summary>
    /// Attaches or detaches a handler for the entry-removed event raised from OnProcessRemoved.
    /// </summary>
    public void AddProcessRemovedHandler(EventHandler<ItemEventArgs> handler)
    {
        entryRemoved += handler;
    }

    public void RemoveProcessRemovedHandler(EventHandler<ItemEventArgs> handler)
    {
        entryRemoved -= handler;
    }

    private void OnEntryRemoved(RouteGraph entry)
    {
        if (entryRemoved != null)
        {
            entryRemoved(this, new ItemEventArgs(entry));
        }
    }

    public void AddProcessReplacedHandler(EventHandler<PairEventArgs> handler)
    {
        entryReplaced += handler;
    }

    public void RemoveProcessReplacedHandler(EventHandler<PairEventArgs> handler)
    {
        entryReplaced -= handler;
    }

    private void OnEntryReplaced(RouteGraph oldEntry, RouteGraph newEntry)
    {
        if (entryReplaced != null)
        {
            entryReplaced(this, new PairEventArgs(oldEntry, newEntry));
        }
    }

    public void AddProcessReplacedHandler(EventHandler<TypedEventArgs> handler)
    {
        stepSelected += handler;
    }

    public void RemoveProcessReplacedHandler(EventHandler<TypedEventArgs> handler)
    {
        stepSelected -= handler;
    }

    /// <summary>
    /// Raised from SetSelection with a null step when a single process becomes selected, or with
    /// the step when a single step is selected and the caller asked for notification.
    /// </summary>
    private void OnStepSelected(RouteGraph entry, Tables.ModelStep step)
    {
        if (stepSelected != null)
        {
            stepSelected(this, new TypedEventArgs(entry, step));
        }
    }

    public void AddProcessProvider(Func<IEnumerable<Definitions.ProcessElement>> provider)
    {
        processProvider += provider;
    }

    public void RemoveProcessProvider(Func<IEnumerable<Definitions.ProcessElement>> provider)
    {
        processProvider -= provider;
    }

    /// <summary>
    /// Without any provider this yields an empty sequence. With several providers, only the last
    /// one's processes are used.
    /// </summary>
    private IEnumerable<Definitions.ProcessElement> GetProviderProcesses()
    {
        if (this.processProvider != null)
        {
            return this.processProvider();
        }
        return Enumerable.Empty<ProcessElement>();
    }

    public IEnumerable<Definitions.ProcessElement> GetProcessesByCategory(string category)
    {
        // The provider is called when this method runs, but filtering is deferred. The category
        // match is an exact, case-sensitive string comparison.
        return from process in this.GetProviderProcesses() where process.ProcessCategory == category select process;
    }

    /// <summary>
    /// Delegates to the model's AddDefaultProcess call.
    /// </summary>
    public Definitions.ProcessElement GetFirstModelProcess()
    {
        return this.Model.AddDefaultProcess();
    }

    public StepDefinition GetPendingStep()
    {
        return this.pendingStep;
    }

    public Color GetPendingColor()
    {
        return this.pendingColor;
    }

    private bool IsSingleStepCopyable()
    {
        // A single step is copyable unless it is a ProcessTokenHandler or an EndInstance; the is
        // checks match subclasses too.
        if (this.GetSingleSelectedStep() != null && !(this.GetSingleSelectedStep() is ProcessTokenHandler))
        {
            return !(this.GetSingleSelectedStep() is EndInstance);
        }
        return false;
    }

    private bool HasCopyableStepRange()
    {
        // The ?. yields null when no single entry owns the selected steps, and null == true is
        // false, so that case counts as not copyable.
        if (this.GetSelectedSteps().Any() && this.FindSelectionEntry()?.TryResolveSelection(true, out var _, out var _, out var _, out var _, out var _) == true)
        {
            return true;
        }
        return false;
    }

    public bool CanCopySelection()
    {
        // Copying is possible when one copyable step is selected, when the selected steps form a
        // range that resolves, or when at least one process is selected.
        if (!this.IsSingleStepCopyable() && !this.HasCopyableStepRange())
        {
            return this.GetSelectedProcesses().Any();
        }
        return true;
    }

    public bool IsSelectionEditable()
    {
        // A single selected step is judged through the process that contains it.
        ProcessElement process = this.GetSingleSelectedProcess();
        if (process == null && this.GetSingleSelectedStep() != null)
        {
            process = this.GetSingleSelectedStep().Container;
        }
        if (process != null)
        {
            // A process counts as editable only when IsDescendantOfRoot against the model does not
            // report it as belonging to another object.
            return !process.IsDescendantOfRoot(this.Model).IsOtherObject;
        }
        if (this.GetSelectedProcesses().Any() && this.GetSelectedProcesses().All(IsProcessEditable))
        {
            return true;
        }
        // A multi-step selection must pass two checks: every step's container is editable, and the
        // range resolves with the flag set to false.
        if (this.HasMultipleSteps() && this.GetSelectedSteps().All(IsStepEditable) && this.FindSelectionEntry()?.TryResolveSelection(false, out var _, out var _, out var _, out var _, out var _) == true)
        {
            return true;
        }
        return false;
    }

    public bool CopySelection(IValueSource target)
    {
        // Tries the options in a fixed order: single step, step range, single process, then
        // several processes. Example: one selected EndInstance step is not single-copyable, so the
        // range check decides next.
        if (this.IsSingleStepCopyable())
        {
            return this.CopyStep(target);
        }
        if (this.HasCopyableStepRange())
        {
            return this.CopySteps(target);
        }
        if (this.GetSingleSelectedProcess() != null)
        {
            return this.CopyProcess(target);
        }
        if (this.GetSelectedProcesses().Any())
        {
            return this.CopyProcesses(target);
        }
        return false;
    }

    /// <summary>
    /// Returns the pasted ProcessElement for a Process root and a list for a Processes root. For
    /// Step or Steps roots it only stores pending data and returns null, as it also does for
    /// unknown roots, null text and any exception, which is traced.
    /// </summary>
    public object PasteFromClipboard(IValueSource source)
    {
        string text;
        using (IValueHolder holder = source.GetValue())
        {
            text = holder.GetText();
        }
        if (text != null)
        {
            try
            {
                using StringReader input = new StringReader(text);
                using XmlReader xmlReader = XmlReader.Create(input, XmlSettings.ReaderSettings);
                // Only the root element name is read here; each helper reads the source's text
                // again and parses it from the start.
                xmlReader.MoveToContent();
                if (xmlReader.Name == "Process")
                {
                    return this.PasteProcess(source);
                }
                if (xmlReader.Name == "Step")
                {
                    this.ReadPendingStep(source);
                }
                else if (xmlReader.Name == "Processes")
                {
                    return this.PasteProcesses(source);
                }
                if (xmlReader.Name == "Steps")
                {
                    this.ReadPendingSteps(source);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception pasting into process list. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
            }
        }
        return null;
    }

    /// <summary>
    /// Puts a step definition in place of any pasted data, so a later ApplyPendingStep applies only
    /// the definition's own defaults.
    /// </summary>
    public void SetPendingStep(StepDefinition definition)
    {
        pendingStep = definition;
        pendingStepXml = null;
        pendingName = null;
        pendingExclusionExpression = null;
        pendingDescription = null;
        pendingTraceLevel = Dorvetec.Containers.StepTraceLevel.Default;
        pendingColor = Color.Empty;
    }

    private void ReadPendingStep(IValueSource source)
    {
        if (source == null)
        {
            return;
        }
        string text;
        using (IValueHolder holder = source.GetValue())
        {
            text = holder.GetText();
        }
        if (text == null)
        {
            return;
        }
        using StringReader stringReader = new StringReader(text);
        try
        {
            using XmlReader reader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings);
            reader.MoveToContent();
            if (reader.Name == "Step")
            {
                // The definition is found from the Type attribute. When none matches, all pending
                // fields keep their earlier values.
                StepDefinition definition = StepDefinition.FindStepDefinition(reader.GetAttribute("Type"), this.Model.Context, this.Model);
                if (definition != null)
                {
                    this.pendingStep = definition;
                    this.pendingStepXml = text;
                    // GetAttribute returns null for an absent attribute, which ApplyPendingStep
                    // then treats as nothing to apply.
                    this.pendingName = reader.GetAttribute("Name");
                    this.pendingExclusionExpression = reader.GetAttribute("ExclusionExpression");
                    this.pendingDescription = reader.GetAttribute("Description");
                    XmlFormatter.ReadBoolAttribute<Dorvetec.Containers.StepTraceLevel>(reader, "TraceLevel", SetPendingTraceLevel);
                    XmlFormatter.ReadBoolAttribute(reader, "Color", SetPendingColor);
                }
            }
        }
        catch (Exception)
        {
            // Any parse failure drops the pending paste, so HasPendingStep reports false unless
            // something sets it again.
            this.pendingStep = null;
            this.pendingStepXml = null;
            this.pendingName = null;
            this.pendingExclusionExpression = null;
            this.pendingDescription = null;
            this.pendingColor = Color.Empty;
        }
    }

    private void ReadPendingSteps(IValueSource source)
    {
        if (source == null)
        {
            return;
        }
        string text;
        using (IValueHolder holder = source.GetValue())
        {
            text = holder.GetText();
        }
        if (text == null)
        {
            return;
        }
        using StringReader input = new StringReader(text);
        try
        {
            using XmlReader xmlReader = XmlReader.Create(input, XmlSettings.ReaderSettings);
            xmlReader.MoveToContent();
            if (xmlReader.Name == "Steps")
            {
                // Enabled on the multi-step definition records whether the copied range had a last
                // step. CopySteps writes LastStepID only in that case.
                bool lastStepScopedToRootNode = !string.IsNullOrEmpty(xmlReader.GetAttribute("LastStepID"));
                pendingStep = new MultipleItemDefinition(this.Model.Context)
                {
                    Enabled = lastStepScopedToRootNode
                };
                // The whole Steps fragment is kept so that ReadStepForProcess can rebuild the
                // steps later.
                pendingStepXml = text;
            }
        }
        catch (Exception)
        {
            pendingStep = null;
            this.pendingStepXml = null;
            pendingName = null;
            pendingExclusionExpression = null;
            pendingDescription = null;
            pendingColor = Color.Empty;
        }
    }

    /// <summary>
    /// Loads the stored XML into the given step, then lays the separately read attributes over it.
    /// Each attribute is applied only when set: name and exclusion expression when non-empty,
    /// description when not blank, trace level when not the enum's zero value, and color when not
    /// Color.Empty.
    /// </summary>
    internal void ApplyPendingStep(Tables.ModelStep step)
    {
        if (pendingStepXml != null)
        {
            using StringReader stringReader = new StringReader(pendingStepXml);
            using XmlReader reader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings);
            // Import mode is used so that the step's contents are read as imported data.
            XmlReadContext readContext = new XmlReadContext(this.Model.Context, XmlReadContext.ImportMode.Import);
            reader.MoveToContent();
            XmlFormatter.ReadSimpleElement(reader, "Step", null, (XmlReader _) => step.ReadXml(reader, readContext));
        }
        if (!string.IsNullOrEmpty(this.pendingName))
        {
            step.InstanceName = pendingName;
        }
        if (!string.IsNullOrEmpty(this.pendingExclusionExpression))
        {
            step.ExclusionExpression = pendingExclusionExpression;
        }
        if (!string.IsNullOrWhiteSpace(this.pendingDescription))
        {
            step.Description = pendingDescription;
        }
        if (this.pendingTraceLevel != default(Dorvetec.Containers.StepTraceLevel))
        {
            step.TraceLevel = pendingTraceLevel;
        }
        if (this.pendingColor != Color.Empty)
        {
            step.Color = pendingColor;
        }
    }

    /// <summary>
    /// Rebuilds the pending Steps fragment inside the given process. It returns null when no XML is
    /// pending, when ReadStepsXml reports failure, or when parsing throws, because that exception
    /// is swallowed.
    /// </summary>
    internal StepReadResult ReadStepForProcess(Definitions.ProcessElement process)
    {
        if (this.pendingStepXml != null)
        {
            using StringReader stringReader = new StringReader(this.pendingStepXml);
            try
            {
                using XmlReader xmlReader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings);
                XmlReadContext idMapper = new XmlReadContext(this.Model.Context, XmlReadContext.ImportMode.Import);
                List<ProcessElement.PendingConnection> modified = new List<ProcessElement.PendingConnection>();
                bool updateNotes = false;
                xmlReader.MoveToContent();
                if (process.ReadStepsXml(xmlReader, idMapper, modified, ref updateNotes, out var steps, out var firstStep, out var lastStep, out var lastStepExitType))
                {
                    return new StepReadResult
                    {
                        LastStep = lastStep,
                        FirstStep = firstStep,
                        Steps = steps,
                        LastExitType = lastStepExitType
                    };
                }
            }
            catch (Exception)
            {
            }
        }
        return null;
    }

    /// <summary>
    /// Counts as pending when a definition, XML text or a name is present.
    /// </summary>
    public bool HasPendingStep()
    {
        if (this.pendingStep == null && this.pendingStepXml == null)
        {
            return this.pendingName != null;
        }
        return true;
    }

    public void ClearPendingStep()
    {
        this.pendingStep = null;
        this.pendingStepXml = null;
        this.pendingName = null;
        this.pendingExclusionExpression = null;
        this.pendingDescription = null;
        this.pendingColor = Color.Empty;
    }

    private bool CopyStep(IValueSource target)
    {
        if (this.GetSingleSelectedStep() != null)
        {
            using StringWriter stringWriter = new StringWriter();
            using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, XmlSettings.WriterSettings))
            {
                // Reference mode is used, with the selected set passed along so the writer can
                // tell which steps are part of the copy.
                this.GetSingleSelectedStep().WriteXml(xmlWriter, new ItemsDocumentWriter(), ModelStep.XmlWriteMode.Reference, this.selectedSteps);
            }
            using IValueHolder holder = target.GetValue();
            holder.SetText(stringWriter.ToString());
            return true;
        }
        return false;
    }

    private bool CopySteps(IValueSource target)
    {
        RouteGraph entry = FindSelectionEntry();
        if (entry == null)
        {
            return false;
        }
        // Copying fails when the selected steps do not belong to one entry or their range cannot
        // be resolved.
        if (!entry.TryResolveSelection(true, out var firstSelectedStep, out var lastSelectedStep, out var startingPoint, out var _, out var _))
        {
            return false;
        }
        using StringWriter stringWriter = new StringWriter();
        XmlWriterSettings settings = new XmlWriterSettings
        {
            ConformanceLevel = ConformanceLevel.Fragment,
            Indent = true
        };
        using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, settings))
        {
            ItemsDocumentWriter documentWriter = new ItemsDocumentWriter();
            xmlWriter.WriteStartElement("Steps");
            // First and last steps are stored as their positions in the process's step list.
            // Example: if the range runs from the fourth to the sixth step, this writes
            // FirstStepID="3" and LastStepID="5".
            xmlWriter.WriteAttributeString("FirstStepID", entry.Element.GetSteps().IndexOf(firstSelectedStep)
                .ToString());
            if (lastSelectedStep != null)
            {
                xmlWriter.WriteAttributeString("LastStepID", entry.Element.GetSteps().IndexOf(lastSelectedStep)
                    .ToString());
                // The exit type is written only when it differs from the default value.
                if (startingPoint != default(Dorvetec.Containers.StepExitType))
                {
                    xmlWriter.WriteAttributeString("LastStepExitType", startingPoint.ToString());
                }
            }
            // One shared document writer is used for every step, and steps appear in the order the
            // selection set enumerates them.
            foreach (ModelStep item in selectedSteps)
            {
                item.WriteXml(xmlWriter, documentWriter, ModelStep.XmlWriteMode.Full, selectedSteps);
            }
            xmlWriter.WriteEndElement();
        }
        using IValueHolder holder = target.GetValue();
        holder.SetText(stringWriter.ToString());
        return true;
    }

    private bool CopyProcess(IValueSource target)
    {
        if (this.GetSingleSelectedProcess() != null)
        {
            using StringWriter stringWriter = new StringWriter();
            XmlWriterSettings settings = new XmlWriterSettings
            {
                ConformanceLevel = ConformanceLevel.Fragment,
                Indent = true
            };
            using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
            {
                this.GetSingleSelectedProcess().WriteProcessXml(writer, new ItemsDocumentWriter());
            }
            using IValueHolder holder = target.GetValue();
            holder.SetText(stringWriter.ToString());
            // Besides the XML, the holder gets an image of the process when its entry can produce
            // one, so a paste target can accept either form.
            RouteGraph entry = this.entries.Find(MatchesSelectedProcess);
            if (entry != null)
            {
                Image image = entry.RequestImage();
                if (image != null)
                {
                    holder.SetImage(image);
                }
            }
            return true;
        }
        return false;
    }

    private bool CopyProcesses(IValueSource target)
    {
        if (this.GetSelectedProcesses().Any())
        {
            using StringWriter stringWriter = new StringWriter();
            XmlWriterSettings settings = new XmlWriterSettings
            {
                ConformanceLevel = ConformanceLevel.Fragment,
                Indent = true
            };
            using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, settings))
            {
                xmlWriter.WriteStartElement("Processes");
                foreach (ProcessElement item in this.GetSelectedProcesses())
                {
                    // Each process is written with its own document writer inside one Processes
                    // element, which PasteProcesses reads back.
                    item.WriteProcessXml(xmlWriter, new ItemsDocumentWriter());
                }
                xmlWriter.WriteEndElement();
            }
            using IValueHolder holder = target.GetValue();
            holder.SetText(stringWriter.ToString());
            return true;
        }
        return false;
    }

    private Definitions.ProcessElement PasteProcess(IValueSource source)
    {
        if (source != null)
        {
            string text;
            using (IValueHolder holder = source.GetValue())
            {
                text = holder.GetText();
            }
            if (text != null)
            {
                using StringReader stringReader = new StringReader(text);
                using XmlReader reader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings);
                XmlReadContext readContext = new XmlReadContext(this.Model.Context, XmlReadContext.ImportMode.Import);
                // The context is created in Import mode and then switched to Paste before reading.
                readContext.SetImportMode(XmlReadContext.ImportMode.Paste);
                reader.MoveToContent();
                ProcessElement process = ProcessElement.PasteProcessXml(reader, readContext, this.Model, ProcessElement.PasteMode.Override);
                // A pasted process is always marked as user-executable.
                process.SetIsUserExecutable(true);
                return process;
            }
        }
        return null;
    }

    private List<Definitions.ProcessElement> PasteProcesses(IValueSource source)
    {
        List<ProcessElement> list = null;
        if (source != null)
        {
            string text;
            using (IValueHolder holder = source.GetValue())
            {
                text = holder.GetText();
            }
            if (text != null)
            {
                using StringReader stringReader = new StringReader(text);
                using XmlReader reader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings);
                XmlReadContext readContext = new XmlReadContext(this.Model.Context, XmlReadContext.ImportMode.Import);
                readContext.SetImportMode(XmlReadContext.ImportMode.Paste);
                reader.MoveToContent();
                // The callback adds each process that pastes; it returns false when
                // PasteProcessXml yields null.
                XmlFormatter.ReadSimpleElement(reader, "Processes", null, delegate (XmlReader _)
                {
                    ProcessElement process = ProcessElement.PasteProcessXml(reader, readContext, this.Model, ProcessElement.PasteMode.Override);
                    if (process != null)
                    {
                        if (list == null)
                        {
                            list = new List<ProcessElement>();
                        }
                        list.Add(process);
                        return true;
                    }
                    return false;
                });
            }
        }
        // Returns null, not an empty list, when nothing was pasted.
        return list;
    }

    public Definitions.ProcessElement GetSingleSelectedProcess()
    {
        // Returns null unless exactly one process is selected. Example: with two selected
        // processes the result is null even though GetSelectedProcesses returns both.
        if (this.selectedProcesses.Count != 1)
        {
            return null;
        }
        return this.selectedProcesses.First();
    }

    public IEnumerable<Definitions.ProcessElement> GetSelectedProcesses()
    {
        return this.selectedProcesses;
    }

    public bool IsProcessSelected(Definitions.ProcessElement process)
    {
        return this.selectedProcesses.Contains(process);
    }

    public Tables.ModelStep GetSingleSelectedStep()
    {
        if (this.selectedSteps.Count != 1)
        {
            return null;
        }
        return this.selectedSteps.First();
    }

    public IEnumerable<Tables.ModelStep> GetSelectedSteps()
    {
        return this.selectedSteps;
    }

    public bool HasMultipleSteps()
    {
        return this.selectedSteps.Count > 1;
    }

    public bool IsStepSelected(Tables.ModelStep step)
    {
        return this.selectedSteps.Contains(step);
    }

    public Dorvetec.Containers.StepExitType GetLastExitType()
    {
        return this.lastExitType;
    }

    public void ResetExitType()
    {
        this.lastExitType = Dorvetec.Containers.StepExitType.None;
    }

    /// <summary>
    /// A single selected step takes priority over a single selected process. With multiple items
    /// selected this returns null.
    /// </summary>
    public IGridObject GetSelectedItem()
    {
        IGridObject step = GetSingleSelectedStep();
        return step ?? GetSingleSelectedProcess();
    }

    public IEnumerable<IGridObject> GetSelectedItems()
    {
        // Steps are checked first. Since only one set is filled at a time, this returns whichever
        // kind is selected.
        if (this.selectedSteps.Count > 0)
        {
            return this.selectedSteps;
        }
        if (this.selectedProcesses.Count > 0)
        {
            return this.selectedProcesses;
        }
        return Enumerable.Empty<IGridObject>();
    }

    private bool IsWrappedMultiSelection()
    {
        // Wrapping applies only to an extended selection holding more than one item.
        if ((this.selectedSteps.Count > 1 || this.selectedProcesses.Count > 1) && this.isExtendedSelection)
        {
            return true;
        }
        return false;
    }

    public void ClearSelection()
    {
        this.selectedSteps.Clear();
        this.selectedProcesses.Clear();
        this.isExtendedSelection = false;
    }

    /// <summary>
    /// An EndInstance (exact type only) is treated as no step, so its process is selected instead.
    /// stepAction always runs first; processAction then receives the process when there is no step,
    /// or null when there is one.
    /// </summary>
    private static void DistributeSelection(Definitions.ProcessElement process, Tables.ModelStep step, Action<Definitions.ProcessElement> processAction, Action<Tables.ModelStep> stepAction)
    {
        if (step != null && step.GetType() == typeof(EndInstance))
        {
            step = null;
        }
        stepAction(step);
        if (step == null)
        {
            processAction(process);
            return;
        }
        processAction(null);
    }

    /// <summary>
    /// Has three modes. Replace clears both sets and selects one item. Add (addToSelection without
    /// extendRange) toggles the given item. Range (extendRange) selects provider processes from the
    /// anchor to the given process. Afterwards it raises step-selected, reloads every entry if
    /// anything changed, and makes the given process the new anchor.
    /// </summary>
    public void SetSelection(Definitions.ProcessElement process, Tables.ModelStep step, Dorvetec.Containers.StepExitType exitType, bool isExtended, bool notifyStep = false, bool addToSelection = false, bool extendRange = false)
    {
        bool needsPropertyReload = false;
        if (exitType != lastExitType)
        {
            lastExitType = exitType;
            needsPropertyReload = true;
        }
        // Replace runs only when the target differs from the current single selection. Example:
        // clicking the already selected lone process again with no step changes nothing and sends
        // no new visuals.
        if (!addToSelection && !extendRange && (GetSingleSelectedStep() != step || (step == null && GetSingleSelectedProcess() != process)))
        {
            selectedSteps.Clear();
            selectedProcesses.Clear();
            isExtendedSelection = isExtended;
            DistributeSelection(process, step, delegate(ProcessElement v)
            {
                if (v != null)
                {
                    selectedProcesses.Add(v);
                }
            }, delegate(ModelStep v)
            {
                if (v != null)
                {
                    selectedSteps.Add(v);
                }
            });
            needsPropertyReload = true;
            // With isExtended, every item reaches the visual assigner wrapped in a
            // GridObjectWrapper.
            visualAssigner?.AssignVisual(GetSelectedItems().Select(delegate(IGridObject v)
            {
                if (!isExtended)
                {
                    return v;
                }
                return new GridObjectWrapper(v);
            }).ToArray(), Model);
        }
        else if (addToSelection && !extendRange)
        {
            DistributeSelection(process, step, delegate(ProcessElement v)
            {
                if (v != null)
                {
                    // Adding a process removes all selected steps, and adding a step later removes
                    // all processes, so the two kinds never mix.
                    selectedSteps.Clear();
                    if (!IsProcessSelected(v))
                    {
                        selectedProcesses.Add(v);
                        if (isExtended)
                        {
                            isExtendedSelection = true;
                        }
                    }
                    else
                    {
                        selectedProcesses.Remove(v);
                        if (isExtended)
                        {
                            // After an item is removed, the extended flag is recomputed from
                            // whether any remaining selected process has a constrained entry. The
                            // local isExtended is cleared so the items are unwrapped below unless
                            // the selection itself is still a wrapped multi-selection.
                            isExtended = false;
                            isExtendedSelection = selectedProcesses.Any((ProcessElement selected) => FindEntry(selected).IsConstrained);
                        }
                    }
                    needsPropertyReload = true;
                }
            }, delegate(ModelStep v)
            {
                if (v != null)
                {
                    selectedProcesses.Clear();
                    if (!IsStepSelected(v))
                    {
                        selectedSteps.Add(v);
                        if (isExtended)
                        {
                            isExtendedSelection = true;
                        }
                    }
                    else
                    {
                        selectedSteps.Remove(v);
                        if (isExtended)
                        {
                            isExtended = false;
                            // Same recomputation for steps, using the entry of each step's
                            // container.
                            isExtendedSelection = selectedSteps.Any((ModelStep selected) => FindEntry(selected.Container).IsConstrained);
                        }
                    }
                    needsPropertyReload = true;
                }
            });
            visualAssigner?.AssignVisual(GetSelectedItems().Select(delegate(IGridObject v)
            {
                if (!isExtended && !IsWrappedMultiSelection())
                {
                    return v;
                }
                return new GridObjectWrapper(v);
            }).ToArray(), Model);
        }
        else if (extendRange)
        {
            selectedSteps.Clear();
            IEnumerable<ProcessElement> list = GetProviderProcesses();
            // Range selection works only on processes, in provider order. Example: with order A,
            // B, C, D, anchor B and target D, the range is B, C, D; with addToSelection it is
            // added to the current set instead of replacing it.
            IEnumerable<ProcessElement> collection = GetProcessRange(list, process);
            if (!addToSelection)
            {
                selectedProcesses.Clear();
            }
            foreach (ProcessElement item in collection)
            {
                this.selectedProcesses.Add(item);
            }
            // When the anchor is missing from the provider list, the range is empty, so the target
            // alone becomes selected.
            if (selectedProcesses.Count == 0)
            {
                selectedProcesses.Add(process);
            }
            needsPropertyReload = true;
            visualAssigner?.AssignVisual(this.GetSelectedItems().Select(delegate(IGridObject v)
            {
                if (!isExtended && !IsWrappedMultiSelection())
                {
                    return v;
                }
                return new GridObjectWrapper(v);
            }).ToArray(), this.Model);
        }
        // A single selected process always raises step-selected with a null step, even when the
        // selection did not change. A single step raises it only when notifyStep is true.
        if (GetSingleSelectedProcess() != null)
        {
            RouteGraph entry = entries.Find((RouteGraph candidate) => candidate.IsElement(GetSingleSelectedProcess()));
            if (entry != null)
            {
                this.OnStepSelected(entry, null);
            }
        }
        else if (GetSingleSelectedStep() != null && notifyStep)
        {
            RouteGraph stepEntry = entries.Find((RouteGraph candidate) => candidate.IsElement(GetSingleSelectedStep().Container));
            if (stepEntry != null)
            {
                OnStepSelected(stepEntry, GetSingleSelectedStep());
            }
        }
        if (needsPropertyReload)
        {
            entries.ForEach(delegate(RouteGraph entry)
            {
                entry.NotifyChanged();
            });
        }
        // The anchor is updated on every call, including step selections, where a null process
        // clears it.
        anchorProcess = process;
    }

    /// <summary>
    /// Walks the processes in order and starts collecting at whichever comes first, the anchor or
    /// the target, then stops after the other one. Example: with A, B, C, D, anchor C and target A,
    /// collection starts at A and returns A, B, C. If the closing end never appears, collection
    /// runs to the end of the sequence; if neither end appears, the result is empty.
    /// </summary>
    private IEnumerable<Definitions.ProcessElement> GetProcessRange(IEnumerable<Definitions.ProcessElement> processes, Definitions.ProcessElement target)
    {
        List<ProcessElement> list = new List<ProcessElement>();
        ProcessElement rangeEnd = null;
        foreach (ProcessElement item in processes)
        {
            if (rangeEnd == null)
            {
                if (item == this.anchorProcess)
                {
                    rangeEnd = target;
                }
                else if (item == target)
                {
                    rangeEnd = this.anchorProcess;
                }
            }
            if (rangeEnd != null)
            {
                list.Add(item);
                if (item == rangeEnd)
                {
                    break;
                }
            }
        }
        return list;
    }

    public RouteGraph FindSelectionEntry()
    {
        if (this.GetSingleSelectedProcess() != null)
        {
            return this.entries.Find(this.MatchesSelectedProcess);
        }
        if (this.GetSingleSelectedStep() != null)
        {
            return this.entries.Find(this.MatchesSelectedStepProcess);
        }
        // GetSelectedSteps returns the set itself, so this branch runs whenever neither single
        // check matched. With no steps selected it returns null.
        if (this.GetSelectedSteps() != null)
        {
            RouteGraph found = null;
            foreach (ModelStep item in this.GetSelectedSteps())
            {
                RouteGraph candidate = this.entries.Find((RouteGraph entry) => entry.IsElement(item.Container));
                if (found == null)
                {
                    found = candidate;
                }
                else if (found != candidate)
                {
                    // Steps spread over different entries have no common entry, so the result is
                    // null.
                    return null;
                }
            }
            return found;
        }
        return null;
    }

    public IList<IProcessInfo> GetProcessListItems()
    {
        List<IProcessInfo> list = new();
        List<INamedIndexed> interfaceProcesses = new();
        this.Model.GetInterfaceProcessInformation(interfaceProcesses);
        interfaceProcesses.ForEach(delegate(INamedIndexed interfaceProcess)
        {
            // An interface process is listed as disabled when the model has simulation data and
            // the process at its index is in use.
            bool isProcessOpen = this.Model.HasSimulationData() && this.Model.Processes[interfaceProcess.Index].IsInUse();
            list.Add(new InterfaceProcessItem(interfaceProcess, !isProcessOpen));
        });
        // Processes linked to an interface process (index other than -1) and processes in the
        // deprecated category are left out of the plain list.
        this.Model.Processes.FindAll((ProcessElement process) => process.interfaceProcessIndex == -1 && process.ProcessCategory != ProcessElement.DeprecatedProcessesCategory).ForEach(delegate(ProcessElement process)
        {
            list.Add(new ProcessItem(process));
        });
        // Interface processes sort before plain ones; within each group items are ordered by name
        // using string.CompareTo, which is culture-sensitive.
        list.Sort(delegate(IProcessInfo first, IProcessInfo second)
        {
            if (first.IsInterfaceProcess && !second.IsInterfaceProcess)
            {
                return -1;
            }
            if (!first.IsInterfaceProcess && second.IsInterfaceProcess)
            {
                return 1;
            }
            return first.Name.CompareTo(second.Name);
        });
        return list;
    }

    /// <summary>
    /// Selects the item's process whenever an entry wraps it. The return value is non-null only for
    /// an interface process whose lookup reports it as active; for a plain ProcessItem it is always
    /// null.
    /// </summary>
    public Definitions.ProcessElement GetProcessForItem(IProcessInfo item, bool openProcess)
    {
        ProcessElement result = null;
        ProcessElement process = null;
        if (item is ProcessItem)
        {
            process = ((ProcessItem)item).Process;
        }
        else if (item is InterfaceProcessItem)
        {
            ObjectDefinition.ProcessLookupResult lookup = this.Model.LookupProcess(((InterfaceProcessItem)item).InterfaceProcess, openProcess);
            process = lookup.Component;
            if (lookup.IsActive)
            {
                result = process;
            }
        }
        RouteGraph entry = this.entries.Find((RouteGraph candidate) => candidate.IsElement(process));
        if (entry != null)
        {
            this.SetSelection(process, null, Dorvetec.Containers.StepExitType.None, entry.IsConstrained);
        }
        return result;
    }

    /// <summary>
    /// The ITransactionContext members below do no work here: LoadTransaction hands back null
    /// rather than a scope object.
    /// </summary>
    public IDisposable LoadTransaction()
    {
        return null;
    }

    public void UpdateErrors()
    {
    }

    public void NotifyOtherContextBound(ITransactionContext otherContext)
    {
    }

    /// <summary>
    /// Shares its rule with IsSelectionEditable: a process that IsDescendantOfRoot reports as
    /// another object cannot be edited.
    /// </summary>
    private bool IsProcessEditable(Definitions.ProcessElement process)
    {
        return !process.IsDescendantOfRoot(this.Model).IsOtherObject;
    }

    private bool IsStepEditable(Tables.ModelStep step)
    {
        return !step.Container.IsDescendantOfRoot(this.Model).IsOtherObject;
    }

    private void SetPendingTraceLevel(Dorvetec.Containers.StepTraceLevel traceLevel)
    {
        this.pendingTraceLevel = traceLevel;
    }

    private void SetPendingColor(Color color)
    {
        this.pendingColor = color;
    }

    private bool MatchesSelectedProcess(RouteGraph entry)
    {
        return entry.IsElement(GetSingleSelectedProcess());
    }

    private bool MatchesSelectedStepProcess(RouteGraph entry)
    {
        return entry.IsElement(GetSingleSelectedStep().Container);
    }

    /// <summary>
    /// Returned by ReadStepForProcess with the steps rebuilt from a Steps fragment, the first and
    /// last of them, and the exit type read for the last step.
    /// </summary>
    public class StepReadResult
    {
        public IEnumerable<Tables.ModelStep> Steps;

        public Tables.ModelStep FirstStep;

        public Tables.ModelStep LastStep;

        public Dorvetec.Containers.StepExitType LastExitType;
    }

    /// <summary>
    /// A list item for an interface process; its enabled state is fixed when it is built in
    /// GetProcessListItems.
    /// </summary>
    private class InterfaceProcessItem : IProcessInfo
    {
        public readonly INamedIndexed InterfaceProcess;

        public InterfaceProcessItem(INamedIndexed interfaceProcess, bool enabled)
        {
            InterfaceProcess = interfaceProcess;
            Enabled = enabled;
        }

        public string Name => InterfaceProcess.Name;

        public bool Enabled { get; private set; }

        public bool IsInterfaceProcess => true;
    }

    /// <summary>
    /// A list item for a plain process, named by the process's InstanceName and always enabled.
    /// </summary>
    private class ProcessItem : IProcessInfo
    {
        public readonly Definitions.ProcessElement Process;

        public ProcessItem(Definitions.ProcessElement process)
        {
            Process = process;
        }

        public string Name => Process.InstanceName;

        public bool Enabled => true;

        public bool IsInterfaceProcess => false;
    }
}
