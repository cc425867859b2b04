/*
 * Defines the abstract base for steps in a process. Each step has an entry point (Routing), exit
 * connectors, a color, a trace level, an optional breakpoint and an optional exclusion expression.
 * The exclusion expression is compiled as soon as it is assigned, and at run time its value picks
 * a fixed exit. The class feeds the owning container's change notifications, the property grid,
 * tooltips and search. It writes and reads "Step" XML elements whose "Exit" children name their
 * target by its index in the container's step list. Routing helpers walk incoming and outgoing
 * connectors to test reachability and to find where a selection of steps leaves.
 */
namespace Tables;

#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using App.Experiments;
using AllocationModel;
using Bindings;
using Calendars;
using ComponentExtensions;
using Constraints;
using Definitions;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Scheduling;
using Schedules;
using Dorvetec;
using Dorvetec.Containers;
using Steps;
using Storage;
using Xml;
using ElementRunSpace = LogExpressions.ElementRunSpace;

#endregion

/// <summary>
/// This class is the base class for all steps in a process.
/// </summary>
internal abstract class ModelStep : ObjectInstance, IOwnedByBag, IBreakpointHost
{
    #region Constants

    public const int Zero = 0;

    /// <summary>
    /// WriteXml, ReadXml, ReadStepChild, GetExitKindFromXml and LoadStep all match on these element
    /// names, so renaming one breaks reading files written with the other.
    /// </summary>
    private const string StepElementName = "Step";
    private const string StepExitElementName = "Exit";

    #endregion

    #region Fields

    /// <summary>
    /// Entry point of this step. Its entries list holds the connectors through which other steps
    /// lead here, and each connector's Owner is the step it leaves from. HasRoutedLinks,
    /// HasOtherRoute and IsRooted all read it.
    /// </summary>
    public EntryPointPropertyInstance Routing;
    /// <summary>
    /// Always created by the constructor. AlternateExit stays null when the step definition has no
    /// alternate exit connector.
    /// </summary>
    public Connector PrimaryExit;
    public Connector AlternateExit;
    /// <summary>
    /// Not assigned in this class. GetExitType and ConnectSecondAlternate are its only uses here,
    /// and the XML writer saves only the primary and alternate exits.
    /// </summary>
    public Connector SecondAlternateExit;
    /// <summary>
    /// Owning process element. It is told of color, name, property and breakpoint changes, and its
    /// GetSteps() order supplies the ID and NextID numbers written to XML.
    /// </summary>
    public ProcessElement Container;
    internal int Revision;
    /// <summary>
    /// Taken from a static counter with Interlocked.Increment, so ids are unique across concurrent
    /// constructions. Because the counter starts at 1, the first step gets 2.
    /// </summary>
    public readonly int InstanceId;

    private StepTraceLevel traceLevel;
    private ExclusionExpressionHolder exclusionInfo;
    private BreakpointItem breakpoint;
    private Color color;

    private static int mostRecentStepUid = 1;
    /// <summary>
    /// Color.Empty marks a step with no color of its own, and WriteXml leaves out the Color
    /// attribute while the color equals it.
    /// </summary>
    private static readonly Color DefaultColor = Color.Empty;
    /// <summary>
    /// Compared with == on an object, which is reference equality, so the search overrides below
    /// match only when callers pass back this same object.
    /// </summary>
    private static object ExclusionExpressionQuickFindKey = "StepExclusionExpression";

    #endregion

    #region Exposed Properties

    [AdditionalPropertyBagInstanceTypeListProperty]
    [Obfuscation(Exclude = true)]
    [Category("General")]
    public Color Color
    {
        get { return this.color; }
        // Raises the change and notifies Container even when the value is unchanged. ReadXml
        // assigns the field directly, so loading a color skips both notifications.
        set { this.color = value; RaisePropertyChanged(nameof(Color)); this.Container.OnStepChanged(this); }
    }


    [AdditionalPropertyBagInstanceTypeListProperty]
    [Obfuscation(Exclude = true)]
    [DisplayName("Process")]
    public string ProcessName => this.Container.InstanceName;


    [AdditionalPropertyBagInstanceTypeListProperty]
    [DisplayName("Exclusion Expression")]
    [Obfuscation(Exclude = true)]
    [Category("Advanced Options")]
    public string ExclusionExpression
    {
        // With a holder, the text comes from the compiled expression's ToString when compilation
        // succeeded, or else from the raw text as typed.
        get { return this.exclusionInfo == null ? string.Empty : this.exclusionInfo.GetExpressionText(); }
        set
        {
            // Null or empty text removes the exclusion. Any other text is compiled against Parent
            // at once, so assigning the current value again forces a recompile, which
            // RefreshExclusionExpression and the exclusion callbacks rely on.
            if (string.IsNullOrEmpty(value))
            {
                this.exclusionInfo = null;
            }
            else
            {
                this.exclusionInfo = new ExclusionExpressionHolder(Parent, value);
            }
            // Error state is only updated when the step sits in a container with a parent.
            // Expression changes are applied first, and then the property error is set or cleared
            // to match the new compile result.
            if (this.Container != null && this.Container.Parent != null)
            {
                this.Container.Parent.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.Expressions);
                if (ExclusionErrorText != null)
                {
                    this.Container.Parent.SetPropertyError(this, ResourceStrings.ExclusionExpressionProperty());
                    return;
                }
                this.Container.Parent.ClearPropertyError(this, ResourceStrings.ExclusionExpressionProperty());
            }
        }
    }


    [AdditionalPropertyBagInstanceTypeListProperty]
    [DisplayName("Trace Level")]
    [Obfuscation(Exclude = true)]
    [Category("Advanced Options")]
    public StepTraceLevel TraceLevel
    {
        get { return this.traceLevel; }
        set
        {
            // The early return keeps repeated assignments of the same level from raising change
            // notifications.
            if (this.traceLevel == value)
            {
                return;
            }
            this.traceLevel = value;
            RaisePropertyChanged(nameof(TraceLevel));
        }
    }


    /// <summary>
    /// Derived steps can override this. The constructor assigns it, the grid shows it as the
    /// default, and WriteXml omits TraceLevel while the level equals it.
    /// </summary>
    protected virtual StepTraceLevel DefaultStepTraceLevel => StepTraceLevel.Default;


    #endregion

    #region Protected and Internal Methods

    public abstract void Execute(TokenRunSpace2 token);


    /// <summary>
    /// The virtual BindToPropertyInstances runs before the connectors exist, and an override runs
    /// before the derived constructor body. It can therefore use propertyGroup but not Routing, the
    /// exits or derived fields.
    /// </summary>
    protected ModelStep(StepDefinition stepDefinition, string name)
        : base(stepDefinition, name)
    {
        this.color = DefaultColor;
        BindToPropertyInstances();
        this.Routing = (EntryPointPropertyInstance) stepDefinition.EntryConnector().CreateInstance(propertyGroup);
        this.PrimaryExit = (Connector) stepDefinition.ExitConnector().CreateInstance(propertyGroup);
        // The null-conditional call leaves AlternateExit null when the definition has no alternate
        // connector.
        this.AlternateExit = (Connector) stepDefinition.AltExitConnector?.CreateInstance(propertyGroup);
        this.InstanceId = Interlocked.Increment(ref mostRecentStepUid);
        this.TraceLevel = DefaultStepTraceLevel;
    }


    protected override bool CaresAboutNameError => false;


    protected virtual void BindToPropertyInstances()
    {
    }

    /// <summary>
    /// Default for steps that have no run space of their own. Callers receive null.
    /// </summary>
    public virtual DefinitionExecutor CreateStepRunSpace(StepSequence definingSequence)
    {
        return null;
    }

    public virtual bool IsWorthProfiling => true;

    public virtual bool IsImplicitlyRooted => false;

    
    public virtual bool IsInterruptible => false;


    /// <summary>
    /// True only when at least one other step's connector leads into this step.
    /// </summary>
    public bool HasRoutedLinks()
    {
        return this.Routing != null && this.Routing.entries.Count > 0;
    }


    /// <summary>
    /// For a definition named "Delay" and an instance named "Wait1", this gives "[Delay] Wait1".
    /// </summary>
    public virtual string TraceName
    {
        get
        {
            return $"[{definition.Name}] {InstanceName}";
        }
    }


    /// <summary>
    /// Builds markup text that uses &lt;b&gt; and &lt;size&gt; tags. It starts with a bold name and
    /// the step type, then adds the description, then each visible property whose value differs
    /// from its definition default, and last the exclusion expression.
    /// </summary>
    public string BuildTooltip()
    {
        var tt = (StepDefinition) definition;
        string tooltipText = $"<b>{InstanceName}</b> ({tt.Name} Step){Environment.NewLine}";

        if (!string.IsNullOrWhiteSpace(Description))
        {
            tooltipText += $"{Environment.NewLine}<size=-1>{Description}<size=+1>{Environment.NewLine}";
        }
        bool haveDynamicProperties = false;
        foreach (PropertyInstance currentProperty in this.propertyGroup.VisibleProperties())
        {
            // The property is listed only if the grid may show it, it has a value, and that value
            // differs from its default string ignoring case. A property still at its default adds
            // nothing.
            if (currentProperty.GetDefinition().CanDisplayInPropertyGrid && 
                currentProperty.HasValue() && 
                !StringExtensions.IsSameIgnoreCaseAlt(currentProperty.Value, currentProperty.GetDefinition().DefaultString))
            {
                if (tooltipText != string.Empty)
                {
                    tooltipText += Environment.NewLine;
                }
                tooltipText += currentProperty.TooltipText;
                haveDynamicProperties = true;
            }
        }
        // When properties were listed, an extra line break separates them from the exclusion line.
        if (!string.IsNullOrWhiteSpace(ExclusionExpression))
        {
            if (haveDynamicProperties)
            {
                tooltipText += Environment.NewLine;
            }
            tooltipText += $"{Environment.NewLine}{ResourceStrings.ExclusionExpressionProperty()}: <b>{ExclusionExpression}</b>";
        }
        return tooltipText;
    }


    public virtual string GetSummary()
    {
        return null;
    }


    /// <summary>
    /// Accepts every name, and the error message is left unchanged.
    /// </summary>
    public bool ValidateName(string newName, ref string errorMessage)
    {
        return true;
    }


    /// <summary>
    /// The container is notified first, then "Name" is raised. When a project is available, the
    /// search entry under SearchResultSet.NameKey is refreshed so search shows the new name.
    /// </summary>
    protected override void InstanceNameChanged(string oldValue, string newValue)
    {
        if (this.Container != null)
        {
            this.Container.OnStepNameChanged(this, newValue);
        }
        RaisePropertyChanged("Name");
        if (Parent != null && Parent.Coordinator != null && Parent.Coordinator.Project != null)
        {
            Parent.Coordinator.Project.GetSearchResults().SetSearchItem(this, SearchResultSet.NameKey, Parent.Coordinator);
        }
    }


    /// <summary>
    /// Every property change reaches the container before the base class raises its own
    /// notification.
    /// </summary>
    protected override void NotifyPropertyChanged(string propertyName, string oldValue)
    {
        if (this.Container != null)
        {
            this.Container.OnStepChanged(this);
        }
        base.NotifyPropertyChanged(propertyName, oldValue);
    }


    public override string GetGridObjectClassName()
    {
        return string.Format(ResourceStrings.StepInstanceClassName(), definition.Name);
    }


    /// <summary>
    /// Builds the grid tree in stages. First it makes one category per child group of the
    /// definition's root group, parented to that group's parent category. Then it adds fixed
    /// categories, the name, description and color items, one or more items for each displayable
    /// property, and finally the advanced exclusion and trace-level items. Categories that hold no
    /// items are hidden or removed.
    /// </summary>
    public override TreeItemList GetGridPropertyItemList(TreeItemList gridProperties, Bindings.ObjectDefinition definingClass)
    {
        var stepDefinition = (StepDefinition) definition;
        TreeItem stepPropertiesCategory = gridProperties.FindOrAdd(ResourceStrings.StepPropertiesCategoryName());
        foreach (PropertyGroup group in stepDefinition.GetRootPropertyGroup().GetChildGroups())
        {
            TreeItem parent = null;
            if (group.ParentGroup() != null)
            {
                parent = gridProperties.FindOrAdd(group.ParentGroup().Name);
            }
            gridProperties.Add(TreeItem.Create(group.Name, group.DisplayName(), parent, group.Description, group.InitiallyExpanded));
        }

        TreeItem bucketedPropertiesCategory = gridProperties.FindOrAdd(ResourceStrings.BucketedPropertiesCategoryName());
        bool haveBucketedProperties = false;
        TreeItem advancedCategory = gridProperties.FindOrAdd(ResourceStrings.CategoryName_AdvancedOptions);
        // The advanced and user categories start hidden, and the loop below never makes them
        // visible, so items placed in them stay hidden.
        advancedCategory.SetVisible(false);
        TreeItem userCategory = gridProperties.FindOrAdd(ResourceStrings.UserPropertiesCategoryName());
        userCategory.SetVisible(false);

        // Each DelegatedProperty routes grid edits through the private accessors below, so the
        // real property setters and their notifications run.
        gridProperties.Add(new TreeItem(ResourceStrings.InstanceNamePropertyName(), stepPropertiesCategory, InstanceName, InstanceName, PropertyGridFeel.none, ResourceStrings.InstanceNamePropertyDescription(), new DelegatedProperty<string>(StepGetName, StepSetName, null, null, null, null, null, null, null)));
        gridProperties.Add(new TreeItem(ResourceStrings.InstanceDescriptionPropertyName(), stepPropertiesCategory, Description, Description, PropertyGridFeel.multilineedit, ResourceStrings.InstanceDescriptionPropertyDescription(), new DelegatedProperty<string>(StepGetDescription, StepSetDescription, null, null, null, null, null, null, null)));
        gridProperties.Add(new TreeItem(ResourceStrings.StepColorPropertyName(), stepPropertiesCategory, Color, DefaultColor, PropertyGridFeel.color, ResourceStrings.StepColorPropertyDescription(), new DelegatedProperty<Color>(StepGetColor, StepSetColor, null, null, null, null, null, null, null)));

        foreach (PropertyInstance pi in this.propertyGroup.VisibleProperties())
        {
            if (!pi.GetDefinition().CanDisplayInPropertyGrid)
            {
                continue;
            }

            TreeItem gridItemProperties = pi.GetGridItemProperties(this.propertyGroup.Accessor);
            if (gridItemProperties != null)
            {
                // A child property is placed under the grid item whose Name matches its parent
                // property's name, which must already have been added.
                if (pi.GetDefinition().ParentProperty != null)
                {
                    // Child properties are listed as sub-items
                    gridItemProperties.SetParent(gridProperties.Find(a => (a.Name == pi.GetDefinition().ParentProperty.Name)));
                }
                else
                {
                    // A top-level item goes under the category named by its SourceKey, and that
                    // category is created if it is missing. The item is marked new whenever a
                    // parent was found.
                    gridItemProperties.SetParent(gridProperties.FindOrAdd(gridItemProperties.SourceKey()));
                    gridItemProperties.SetNew(gridItemProperties.Parent() != null);
                }

                if (gridItemProperties.Parent() == bucketedPropertiesCategory)
                {
                    haveBucketedProperties = true;
                }
                // Any category that received an item is made visible, except the advanced and user
                // categories.
                if (gridItemProperties.Parent() != advancedCategory && gridItemProperties.Parent() != userCategory)
                {
                    gridItemProperties.Parent().SetVisible(true);
                }

                gridItemProperties.SetLocked(pi.GetDefinition().IsLocked());
                gridProperties.Add(gridItemProperties);
                continue;
            }
            // Used when GetGridItemProperties returns null. The alternate call may produce several
            // items, and some of them may already have a parent.
            var gridProps = new TreeItemList();
            pi.AlternateGetGridItemProperties(this.propertyGroup.Accessor, gridProps);
            foreach (TreeItem gp in gridProps)
            {
                // Only items that arrive without a parent are placed here. Items that already have
                // one keep their parent.
                if (gp.Parent() == null)
                {
                    // Child properties are listed as sub-items
                    if (pi.GetDefinition().ParentProperty != null)
                    {
                        gp.SetParent(gridProperties.Find(a => (a.Name == pi.GetDefinition().ParentProperty.Name)));
                    }
                    else
                    {
                        gp.SetParent(gridProperties.FindOrAdd(gp.SourceKey()));
                        gp.SetNew(gp.Parent() != null);
                    }
                }

                if (gp.Parent() == bucketedPropertiesCategory)
                {
                    haveBucketedProperties = true;
                }
                if (gp.Parent() != advancedCategory && gp.Parent() != userCategory)
                {
                    gp.Parent().SetVisible(true);
                }

                gp.SetLocked(pi.GetDefinition().IsLocked());
                gridProperties.Add(gp);
            }
        }

        // Add advanced options properties
        gridProperties.Add(new TreeItem(ResourceStrings.ExclusionExpressionProperty(), advancedCategory, ExclusionExpression, string.Empty, PropertyGridFeel.editWithAutoCompleteNoForeignEntries, ResourceStrings.StepExclusionExpressionDescription(), new DelegatedProperty<string>(ExclusionGetExpression, ExclusionSetExpression, null, null, ExclusionGetErrorText, null, null, null, null)));
        // Both advanced items edit through delegates. The exclusion item also passes
        // ExclusionGetErrorText so the grid can show the current compile error.
        gridProperties.Add(new TreeItem(ResourceStrings.StepTraceLevelProperty(), advancedCategory, TraceLevel, DefaultStepTraceLevel, PropertyGridFeel.list, ResourceStrings.StepTraceLevelDescription(), new DelegatedProperty<StepTraceLevel>(GetTraceLevel, SetTraceLevel, null, null, null, null, null, null, null)));

        if (!haveBucketedProperties)
        {
            // Don't show the bucketed properties category if there aren't any properties.
            gridProperties.Remove(bucketedPropertiesCategory);
        }

        // The step-properties category is hidden after filling, and its name, description and
        // color items remain inside it.
        stepPropertiesCategory.SetVisible(false);
        return gridProperties;
    }


    public override bool IsOwnedBy(Bindings.ObjectDefinition other)
    {
        return this.Container.IsOwnedBy(other);
    }


    /// <summary>
    /// Links this step's exit to the other step's entry point. ConnectAlternate needs a definition
    /// with an alternate exit, because AlternateExit is null otherwise.
    /// </summary>
    public void ConnectPrimary(ModelStep other)
    {
        this.PrimaryExit.Connect(other.Routing);
    }


    public void ConnectAlternate(ModelStep other)
    {
        this.AlternateExit.Connect(other.Routing);
    }


    public void ConnectSecondAlternate(ModelStep other)
    {
        this.SecondAlternateExit.Connect(other.Routing);
    }


    /// <summary>
    /// Reassigning the current text recompiles it against the current Parent and refreshes the
    /// property error. A blank expression is left alone.
    /// </summary>
    internal void RefreshExclusionExpression()
    {
        string expr = ExclusionExpression;
        if (!string.IsNullOrWhiteSpace(expr))
        {
            ExclusionExpression = expr;
        }
    }


    private string ExclusionErrorText
    {
        get
        {
            return this.exclusionInfo == null ? null : this.exclusionInfo.GetErrorText();
        }
    }


    /// <summary>
    /// Returns null when there is no exclusion. Otherwise it wraps the compiled expression so that
    /// reference updates call OnExclusionScopeChanged and OnExclusionRefreshed.
    /// </summary>
    internal IParentChangeListener CreateExclusionEditor()
    {
        if (this.exclusionInfo == null)
        {
            return null;
        }
        return ReferenceUpdateFactory.Create(this.exclusionInfo.GetCompiledExpression(), OnExclusionScopeChanged, OnExclusionRefreshed);
    }


    /// <summary>
    /// The exclusion value is compared exactly. A value of 1 picks the primary exit if it is
    /// connected, and 2 picks the alternate if it exists and is connected. Any other value, such as
    /// 0 or 1.5, gives None2, and so does a chosen exit that is not connected. For example, a value
    /// of 2 on a step without an alternate exit gives None2.
    /// </summary>
    protected internal virtual StaticExitRouting GetStaticExitRoutingFor(ObjectRunSpace runSpace)
    {
        if (this.exclusionInfo != null)
        {
            double value = this.exclusionInfo.EvaluateExclusion(runSpace);
            if (value == 1d && this.PrimaryExit.IsConnected())
            {
                return StaticExitRouting.Primary2;
            }
            if (value == 2d && this.AlternateExit != null && this.AlternateExit.IsConnected())
            {
                return StaticExitRouting.Alternate2;
            }
        }
        return StaticExitRouting.None2;
    }


    /// <summary>
    /// Does nothing if a breakpoint already exists. Otherwise it binds a new item to the container
    /// parent's context, registers it with the coordinator once, and notifies the container.
    /// Container and its Parent must be set.
    /// </summary>
    public void SetBreakpoint()
    {
        if (this.breakpoint != null)
        {
            return;
        }
        this.breakpoint = new BreakpointItem(this, this.Container.Parent.Context);
        if (Parent != null && !Parent.Coordinator.GetBreakpoints().Contains(this.breakpoint))
        {
            Parent.Coordinator.GetBreakpoints().Add(this.breakpoint);
        }
        this.Container.OnStepAdded(this);
    }

    
    /// <summary>
    /// Returns null when there is nothing to clear. Otherwise it unregisters the item and returns a
    /// pair holding this step and the removed item, which RestoreBreakpoint accepts to put the same
    /// item back.
    /// </summary>
    public ComponentPair ClearBreakpoint()
    {
        if (this.breakpoint == null)
        {
            return null;
        }
        if (Parent != null)
        {
            Parent.Coordinator.GetBreakpoints().Remove(this.breakpoint);
        }
        ComponentPair ret = new ComponentPair(this, this.breakpoint);
        this.breakpoint = null;
        this.Container.OnStepAdded(this);
        return ret;
    }


    /// <summary>
    /// Ignored when a breakpoint is already present or when the pair belongs to a different step.
    /// </summary>
    public void RestoreBreakpoint(ComponentPair action)
    {
        if (this.breakpoint != null)
        {
            return;
        }
        if (action.ComponentHost() != this)
        {
            return;
        }
        this.breakpoint = action.Switchable();
        if (Parent != null && !Parent.Coordinator.GetBreakpoints().Contains(this.breakpoint))
        {
            Parent.Coordinator.GetBreakpoints().Add(this.breakpoint);
        }
        this.Container.OnStepAdded(this);
    }


    public void OnBreakpointChanged()
    {
    }


    public BreakpointItem Breakpoint => this.breakpoint;


    /// <summary>
    /// Qualified by process name when the step has a container, for example "Main.Wait1".
    /// </summary>
    string IBreakpointHost.GetDisplayName()
    {
        if (this.Container != null)
        {
            return $"{this.Container.InstanceName}.{InstanceName}";
        }
        return InstanceName;
    }


    ModelSession IBreakpointHost.GetModelSession()
    {
        if (Parent != null)
        {
            return Parent.Coordinator;
        }
        return null;
    }


    /// <summary>
    /// These three overrides answer only for the exclusion key and defer every other key to the
    /// base class. SubmitToSearch registers that key so the expression text can be searched.
    /// </summary>
    public override string GetNameForKey(object key)
    {
        return (key == ExclusionExpressionQuickFindKey) ? nameof(ExclusionExpression) : base.GetNameForKey(key);
    }


    public override string GetDisplayNameForKey(object key)
    {
        return (key == ExclusionExpressionQuickFindKey) ? "Exclusion Expression" : base.GetDisplayNameForKey(key);
    }


    public override string SearchableValueFor(object key)
    {
        return (key == ExclusionExpressionQuickFindKey) ? ExclusionExpression : base.SearchableValueFor(key);
    }


    public override void SubmitToSearch(ISearchItemReceiver qi, ModelSession reference)
    {
        base.SubmitToSearch(qi, reference);
        qi.SetSearchItem(this, ExclusionExpressionQuickFindKey, reference);
    }


    #endregion

    #region Xml

    /// <summary>
    /// Nothing is written for an unconnected exit, for one that leads to an EndInstance, or when
    /// selectedSteps is given and does not contain the target. NextID is the target's index in
    /// Container.GetSteps(), and ReadExitLink ignores the link when it reads back -1.
    /// </summary>
    private void WriteExit(Connector exit, XmlWriter writer, ExitType exitType, HashSet<ModelStep> selectedSteps)
    {
        if (exit != null && exit.Target != null && !(exit.Target.entryPoint is EndInstance))
        {
            if (selectedSteps == null || selectedSteps.Contains(exit.Target.entryPoint))
            {
                writer.WriteStartElement(StepExitElementName);
                XmlFormatter.WriteAttribute(writer, "Name", exit.Name);
                XmlFormatter.WriteEnumAttribute(writer, "Type", exitType);
                XmlFormatter.WriteAttribute(writer, "NextID", this.Container.GetSteps().IndexOf(exit.Target.entryPoint).ToString());
                writer.WriteEndElement();
            }
        }
    }


    /// <summary>
    /// Written as the Type attribute, and LoadStep passes it to FindStepDefinition to find the
    /// definition again.
    /// </summary>
    protected virtual string TypeName => definition.Name;


    /// <summary>
    /// Written only when it differs from TypeName. LoadStep uses it in warnings when the type
    /// cannot be found.
    /// </summary>
    protected virtual string ReadableTypeName => TypeName;


    /// <summary>
    /// The default passes to the two-argument WriteXml overload. Derived steps can override it to
    /// write their own content inside the Step element.
    /// </summary>
    protected virtual void WriteBodyToXml(XmlWriter writer, ItemsDocumentWriter data)
    {
        WriteXml(writer, data);
    }
    

    /// <summary>
    /// Writes all attributes before WriteBodyToXml, because XmlWriter cannot add attributes after
    /// child content has started. Values equal to their defaults are omitted. Full mode adds the
    /// step's index as ID and writes the primary and alternate exits, while Reference mode writes
    /// neither.
    /// </summary>
    public void WriteXml(XmlWriter writer, ItemsDocumentWriter data, XmlWriteMode kind, HashSet<ModelStep> selectedSteps = null)
    {
        writer.WriteStartElement(StepElementName);
        XmlFormatter.WriteAttribute(writer, "Type", TypeName);
        if (ReadableTypeName != TypeName)
        {
            XmlFormatter.WriteAttribute(writer, "ReadableType", ReadableTypeName);
        }
        XmlFormatter.WriteAttribute(writer, "Name", InstanceName);
        XmlFormatter.WriteAttributeIfNotEmpty(writer, "Description", Description);
        if (Color != DefaultColor)
        {
            XmlFormatter.WriteColorAttribute(writer, "Color", Color);
        }
        if (!string.IsNullOrEmpty(ExclusionExpression))
        {
            XmlFormatter.WriteAttribute(writer, "ExclusionExpression", ExclusionExpression);
        }
        if (TraceLevel != DefaultStepTraceLevel)
        {
            XmlFormatter.WriteEnumAttribute(writer, "TraceLevel", TraceLevel);
        }

        if (kind == XmlWriteMode.Full)
        {
            // Write the step index.
            XmlFormatter.WriteAttribute(writer, "ID", this.Container.GetSteps().IndexOf(this).ToString());
        }

        WriteBodyToXml(writer, data);

        if (this.breakpoint != null)
        {
            this.breakpoint.WriteXml(writer);
        }

        if (kind == XmlWriteMode.Full)
        {
            // Save this step's exits
            WriteExit(this.PrimaryExit, writer, ExitType.Primary, selectedSteps);
            WriteExit(this.AlternateExit, writer, ExitType.Alternate, selectedSteps);
        }
        writer.WriteEndElement();
    }


    private static int GetExitKindFromXml(string s)
    {
        int result = 1;
        using (var strings = new StringReader(s))
        using (var xml = XmlReader.Create(strings, XmlSettings.ReaderSettings))
        {
            xml.MoveToContent();
            XmlFormatter.ReadSimpleElement(xml, StepElementName, null, child =>
                XmlFormatter.ReadSimpleElement(child, StepExitElementName, exitReader =>
                {
                    XmlFormatter.ReadBoolAttribute(exitReader, "Type", (string type) =>
                    {
                        if (type == ExitType.Alternate.ToString())
                        {
                            result = 2;
                        }
                    });
                }, null));
        }
        return result;
    }


    /// <summary>
    /// Returns true when the child element was consumed. The default defers to the two-argument
    /// ReadXml overload, and derived steps can override it to read their own children.
    /// </summary>
    protected virtual bool ReadBodyFromXml(XmlReader reader, XmlReadContext data)
    {
        if (ReadXml(reader, data))
        {
            return true;
        }
        return false;
    }


    protected virtual void ReadAttributesFromXml(XmlReader reader)
    {
    }


    /// <summary>
    /// Reads attributes first and then passes each child to ReadStepChild. Color and TraceLevel go
    /// straight to their fields without notifications. The exclusion text is passed through
    /// Parent's fixup and then assigned through the property, so it is compiled during loading.
    /// </summary>
    protected void ReadXml(XmlReader reader, XmlReadContext data, IList<ProcessElement.PendingConnection> stepConnections)
    {
        XmlFormatter.ReadSimpleElement(reader, StepElementName,
            attributeReader =>
            {
                ReadAttributesFromXml(attributeReader);
                if (data.GetStepWriteMode() == XmlWriteMode.Full)
                {
                    // A Breakpoint attribute is honored only when the context reads in Full mode.
                    XmlFormatter.ReadBoolAttribute(reader, "Breakpoint", (bool v) =>
                    {
                        if (v)
                        {
                            SetBreakpoint();
                        }
                    });
                }
                XmlFormatter.ReadBoolAttribute(reader, "Description", (string v) => { this.Description = v; });
                XmlFormatter.ReadBoolAttribute(reader, "Color", (Color v) => { this.color = v; });
                XmlFormatter.ReadBoolAttribute(reader, "ExclusionExpression", (string v) => { ExclusionExpression = GetPropertyValueFixup(data, v); });
                XmlFormatter.ReadBoolAttribute(reader, "TraceLevel", (StepTraceLevel v) => { this.traceLevel = v; });
            },
            child => ReadStepChild(child, data, stepConnections));
    }


    /// <summary>
    /// Tries, in order, the derived body reader, a Breakpoint element (Full mode only), and an Exit
    /// element. It returns false for any other child. Registering a loaded breakpoint requires
    /// Parent to be set.
    /// </summary>
    private bool ReadStepChild(XmlReader reader, XmlReadContext data, IList<ProcessElement.PendingConnection> stepConnections)
    {
        if (ReadBodyFromXml(reader, data))
        {
            return true;
        }
        if (reader.Name == "Breakpoint" && data.GetStepWriteMode() == XmlWriteMode.Full)
        {
            this.breakpoint = BreakpointItem.FromXml(reader, data, this);
            if (this.breakpoint != null)
            {
                Parent.Coordinator.GetBreakpoints().Add(this.breakpoint);
            }
            return true;
        }
        if (XmlFormatter.ReadSimpleElement(reader, StepExitElementName, exitReader => ReadExitLink(exitReader, stepConnections), null))
        {
            return true;
        }
        return false;
    }


    /// <summary>
    /// Resolves the exit in this order: a connector named in the property group, then PrimaryExit
    /// or AlternateExit by name, then by the Type attribute. For example, Name="Failed"
    /// Type="Alternate" NextID="3" with no connector named Failed queues AlternateExit for step
    /// index 3. Nothing is queued when NextID is missing or no exit matches.
    /// </summary>
    private void ReadExitLink(XmlReader reader, IList<ProcessElement.PendingConnection> stepConnections)
    {
        string anExitName = reader.GetAttribute("Name");
        ExitType exitType = ExitType.None;
        XmlFormatter.ReadBoolAttribute(reader, "Type", (ExitType e) => { exitType = e; });

        int nextStepID = -1;
        XmlFormatter.ReadBoolAttribute(reader, "NextID", (int v) => { nextStepID = v; });
        if (nextStepID != -1)
        {
            Connector exitToStep = null;
            if (anExitName != null)
            {
                Connector found = this.propertyGroup.FindItem(anExitName, FactoryFlag.Flag0, null) as Connector;
                if (found == null)
                {
                    found = this.PrimaryExit?.Name == anExitName ? this.PrimaryExit : null;
                    if (found == null)
                    {
                        found = this.AlternateExit?.Name == anExitName ? this.AlternateExit : null;
                    }
                }
                exitToStep = found;
            }
            if (exitToStep == null && exitType != ExitType.None)
            {
                if (exitType == ExitType.Primary)
                {
                    exitToStep = this.PrimaryExit;
                }
                else if (exitType == ExitType.Alternate)
                {
                    exitToStep = this.AlternateExit;
                }
            }
            if (exitToStep != null)
            {
                stepConnections.Add(new ProcessElement.PendingConnection() { Connection = exitToStep, StepIndex = nextStepID });
            }
        }
    }


    /// <summary>
    /// Returns null unless the reader is on a Step element. ReadOuterXml moves the outer reader
    /// past the element, and the copied text is parsed twice: once for the exit kind and once for
    /// the full read. setVector receives the saved ID, or -1 when there is none, before the body is
    /// read.
    /// </summary>
    public static ModelStep LoadStep(XmlReader reader, XmlReadContext data, ProcessElement definingProcess, IList<ProcessElement.PendingConnection> stepConnections, Action<int> setVector)
    {
        if (reader.Name == StepElementName)
        {
            string s = reader.ReadOuterXml();
            int kind = GetExitKindFromXml(s);

            using (var strings = new StringReader(s))
            using (var xml = XmlReader.Create(strings, XmlSettings.ReaderSettings))
            {
                xml.MoveToContent();

                int id = -1;
                XmlFormatter.ReadBoolAttribute(xml, "ID", (int v) => { id = v; });

                string anExitTypeString = xml.GetAttribute("Type");
                string aName = xml.GetAttribute("Name");
                string readableTypeString = anExitTypeString;
                XmlFormatter.ReadBoolAttribute(xml, "ReadableType", (string v) => { readableTypeString = v; });

                StepDefinition stepDefinition = StepDefinition.FindStepDefinition(anExitTypeString, data.GetContext(), definingProcess.Parent);

                if (stepDefinition == null)
                {
                    Guid g = Guid.Empty;
                    if (Guid.TryParse(anExitTypeString, out g))
                    {
                        data.AddError(string.Format(ResourceStrings.LoadWarningCouldNotFindStep(), readableTypeString));
                    }
                    else
                    {
                        // The type might be defined later in the file, so the error stays pending
                        data.AddPendingError(string.Format(ResourceStrings.LoadWarningCouldNotFindStep(), readableTypeString), null);
                    }

                    if (kind == 2)
                    {
                        stepDefinition = SingletonStepDefinition<BranchedStepDefinition>.LoadStepList(data.GetContext());
                    }
                    else
                    {
                        stepDefinition = SingletonStepDefinition<DefaultStepDefinition>.LoadStepList(data.GetContext());
                    }
                }

                ModelStep newStep = definingProcess.AddElement(stepDefinition, aName);
                if (setVector != null)
                {
                    setVector(id);
                }
                newStep.ReadXml(xml, data, stepConnections);
                return newStep;
            }
        }
        return null;
    }


    private string GetPropertyValueFixup(XmlReadContext data, string value)
    {
        return Parent.GetPropertyValueFixup(data, value);
    }

    #endregion

    #region Routing

    /// <summary>
    /// Checks whether the step stays reachable without the given incoming connector. Seeding
    /// visited with this step stops any path that loops back through it from counting.
    /// </summary>
    public bool HasOtherRoute(Connector exit)
    {
        var visited = new HashSet<ModelStep>();
        visited.Add(this);
        var others = new List<Connector>(this.Routing.entries);
        others.Remove(exit);
        if (others.Any(c => c.Owner.IsRooted(visited)))
        {
            return true;
        }
        return false;
    }


    /// <summary>
    /// A depth-first search backwards through incoming connectors. It succeeds on the first
    /// implicitly rooted step. Because visited is shared, a step already reached by another path
    /// returns false, and cycles end.
    /// </summary>
    private bool IsRooted(HashSet<ModelStep> visited)
    {
        if (visited.Contains(this))
        {
            return false;
        }
        if (IsImplicitlyRooted)
        {
            return true;
        }
        visited.Add(this);
        if (new List<Connector>(this.Routing.entries).Any(c => c.Owner.IsRooted(visited)))
        {
            return true;
        }
        return false;
    }


    /// <summary>
    /// Compares by reference against the three exit fields. A null or foreign connector gives None.
    /// </summary>
    public StepExitType GetExitType(Connector exit)
    {
        if (exit != null)
        {
            if (exit == this.PrimaryExit)
            {
                return StepExitType.Main;
            }
            if (exit == this.AlternateExit)
            {
                return StepExitType.Alternate;
            }
            if (exit == this.SecondAlternateExit)
            {
                return StepExitType.SecondAlternate;
            }
        }
        return StepExitType.None;
    }


    /// <summary>
    /// Searches depth-first inside the selection, primary exit first and then alternate, for the
    /// first exit that leaves the selection. For example, with A→B→C and only A and B selected,
    /// calling it on A gives B with exit kind Main. Steps already visited or outside the selection
    /// give Empty.
    /// </summary>
    public ExitRoute FindExitRoute(ReadOnlySetView<ModelStep> selectedSteps, HashSet<ModelStep> visited, bool includeOpenExits)
    {
        if (visited.Contains(this))
        {
            return ExitRoute.Empty;
        }
        visited.Add(this);
        if (!selectedSteps.ContainsItem(this))
        {
            return ExitRoute.Empty;
        }
        ExitRoute route = FindExitRouteFrom(this, this.PrimaryExit, selectedSteps, visited, includeOpenExits);
        if (route.Step != null)
        {
            return route;
        }
        if (this.AlternateExit == null)
        {
            return ExitRoute.Empty;
        }
        route = FindExitRouteFrom(this, this.AlternateExit, selectedSteps, visited, includeOpenExits);
        if (route.Step != null)
        {
            return route;
        }
        return ExitRoute.Empty;
    }


    /// <summary>
    /// An exit with no target counts only when includeOpenExits is true. An exit into an unselected
    /// step ends the search at this step, and an exit into a selected step continues the search
    /// from that step.
    /// </summary>
    internal static ExitRoute FindExitRouteFrom(ModelStep step, Connector exit, ReadOnlySetView<ModelStep> selectedSteps, HashSet<ModelStep> visited, bool includeOpenExits)
    {
        ModelStep nextStep = exit.Target?.entryPoint;
        if (nextStep == null)
        {
            if (includeOpenExits)
            {
                return new ExitRoute(step, step.GetExitType(exit));
            }
            return ExitRoute.Empty;
        }
        if (!selectedSteps.ContainsItem(nextStep))
        {
            return new ExitRoute(step, step.GetExitType(exit));
        }
        ExitRoute route = nextStep.FindExitRoute(selectedSteps, visited, includeOpenExits);
        if (route.Step != null)
        {
            return route;
        }
        return ExitRoute.Empty;
    }

    #endregion

    #region Private and Protected Implementation

    /// <summary>
    /// These private accessors are the delegate targets of the grid items. They go through the
    /// public properties so setter side effects run.
    /// </summary>
    private string StepGetName()
    {
        return InstanceName;
    }


    private void StepSetName(string value)
    {
        InstanceName = value;
    }


    private string StepGetDescription()
    {
        return this.Description;
    }


    private void StepSetDescription(String value)
    {
        this.Description = value;
    }


    private Color StepGetColor()
    {
        return this.Color;
    }


    private void StepSetColor(Color value)
    {
        this.Color = value;
    }


    private string ExclusionGetExpression()
    {
        return this.ExclusionExpression;
    }


    private void ExclusionSetExpression(String value)
    {
        this.ExclusionExpression = value;
    }


    private string ExclusionGetErrorText()
    {
        return ExclusionErrorText;
    }


    private StepTraceLevel GetTraceLevel()
    {
        return this.TraceLevel;
    }


    private void SetTraceLevel(StepTraceLevel value)
    {
        this.TraceLevel = value;
    }


    /// <summary>
    /// Each handled scope recompiles the exclusion by reassigning it. Scope1 also raises a change
    /// named by the localized property label. Other scopes are ignored.
    /// </summary>
    private void OnExclusionScopeChanged(ChangeScope scope)
    {
        if (scope == ChangeScope.Scope0 || scope == ChangeScope.Scope2)
        {
            ExclusionExpression = ExclusionExpression;
            return;
        }
        if (scope == ChangeScope.Scope1)
        {
            ExclusionExpression = ExclusionExpression;
            RaisePropertyChanged(ResourceStrings.ExclusionExpressionProperty());
        }
    }


    /// <summary>
    /// Recompiles on a partial refresh, or whenever the last compile left an error, so a fixed
    /// reference can clear it.
    /// </summary>
    private void OnExclusionRefreshed(RefreshReason reason)
    {
        if (reason == RefreshReason.Partial || ExclusionErrorText != null)
        {
            ExclusionExpression = ExclusionExpression;
        }
    }

    #endregion

    #region Nested Types

    /// <summary>
    /// Compiles the text once, in its constructor, and keeps the raw text, the compiled node and
    /// any error text. A failed compile leaves the error text set for the owner to report.
    /// </summary>
    private class ExclusionExpressionHolder
    {
        private string expressionText;
        private string errorText;
        private IExpressionNode expression;

        internal ExclusionExpressionHolder(Storage.ObjectDefinition definition, string text)
        {
            this.expressionText = text;
            this.expression = ExpressionCompiler.Compile(this.expressionText, definition, false, false, true, out this.errorText);
        }

        internal string GetExpressionText()
        {
            return this.expression?.ToString() ?? this.expressionText;
        }

        internal string GetErrorText()
        {
            return this.errorText;
        }

        internal IExpressionNode GetCompiledExpression()
        {
            return this.expression;
        }

        /// <summary>
        /// Returns 0 when there is no compiled expression, and GetStaticExitRoutingFor treats 0 as
        /// no fixed exit. runSpace must be an ElementRunSpace, since its run context supplies the
        /// unit conversions, and the result is unboxed as a double.
        /// </summary>
        internal double EvaluateExclusion(ObjectRunSpace runSpace)
        {
            if (this.expression != null)
            {
                return (double) this.expression.GetExpressionValue(null, runSpace, null, Dorvetec.DorvetecEnums.UnitType.Unspecified, 0, ((ElementRunSpace) runSpace).GetRunContext().UnitConversions(), true, new ThrowingReporter());
            }
            return 0d;
        }
    }


    /// <summary>
    /// Pairs a step with one of its exits. Empty, with a null step, means no route was found.
    /// GetNextStep follows only Main and Alternate to the target step, and returns null for other
    /// kinds or unconnected exits.
    /// </summary>
    public struct ExitRoute
    {
        public readonly ModelStep Step;
        public readonly StepExitType ExitKind;

        public ExitRoute(ModelStep step, StepExitType exitKind)
        {
            this.Step = step;
            this.ExitKind = exitKind;
        }

        public ModelStep GetNextStep()
        {
            if (this.ExitKind == StepExitType.Main)
            {
                return this.Step?.PrimaryExit.Target?.entryPoint;
            }
            if (this.ExitKind == StepExitType.Alternate)
            {
                return this.Step?.AlternateExit?.Target?.entryPoint;
            }
            return null;
        }

        public static readonly ExitRoute Empty = new ExitRoute(null, StepExitType.None);
    }


    /// <summary>
    /// Saved as text in the Exit Type attribute and compared by name in GetExitKindFromXml, so
    /// renaming a member breaks reading saved files.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private enum ExitType
    {
        None = 0,
        Primary = 1,
        Alternate = 2
    }


    /// <summary>
    /// The numbers match the exclusion values 1 and 2 that GetStaticExitRoutingFor tests for.
    /// </summary>
    protected internal enum StaticExitRouting
    {
        None2 = 0,
        Primary2 = 1,
        Alternate2 = 2
    }


    /// <summary>
    /// Full writes the step ID and exits and reads breakpoints. Reference writes neither IDs nor
    /// exits and ignores breakpoints when reading.
    /// </summary>
    public enum XmlWriteMode
    {
        Full = 0,
        Reference = 1
    }

    #endregion
}
