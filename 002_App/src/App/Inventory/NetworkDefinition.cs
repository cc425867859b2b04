/*
 * Defines the Network element type. The constructor builds the property schema and a visit-request
 * queue state, and the class maps each instance to NetworkElement and each run space to
 * NetworkRunSpace. When older files are loaded, renamed properties are redirected to their current
 * names. The static ElementFunction methods form the expression functions Distance, NextLink,
 * NextNode, PathExists and Links.*; each casts the element to NetworkRunSpace and calls its
 * shortest-path queries or its LinksView list. The root group's add order is the order
 * NetworkElement.BindPropertyInstanceReferences reads the properties back by index.
 */
namespace App.Inventory;

internal class NetworkDefinition : Hosting.ElementDefinition {
    public static readonly string GlobalScope = "Global";
    public NetworkDefinition(Constraints.ServiceContainer services) : base("Network", services) {
        this.SetDescription(global::Localization.ResourceStrings.ElementDescriptionNetwork);

        // Selects where the network's links come from. NetworkElement branches on its stored
        // number: when it holds 0, the member-link rows are used; when it holds 1, every route
        // link of the parent is used; when it is a reference, the network has no links.
        Storage.EnumProperty linksType = new Storage.EnumProperty("LinksType", typeof(Dorvetec.DorvetecEnums.NetworkLinksType)) {
            DisplayName = global::Localization.ResourceStrings.NetworkLinksTypeDisplayName(),
            Description = global::Localization.ResourceStrings.NetworkLinksTypeDescription(),
            CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
            DefaultString = default(Dorvetec.DorvetecEnums.NetworkLinksType).ToString()
        };

        // Repeating list with one link column per row. NetworkElement reads column 0 of each row,
        // either as the link object or as its name.
        ModelElements.RepeatingPropertyDefinition memberLinks = new ModelElements.RepeatingPropertyDefinition("MemberLinks", this) {
            DisplayName = global::Localization.ResourceStrings.NetworkMemberLinksDisplayName(),
            Description = global::Localization.ResourceStrings.NetworkMemberLinksDescription(),
            CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
            DefaultString = string.Empty,
            RequiredValue = false,
            SwitchProperty = linksType,
            SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal
        };
        // With the Equal condition set above, this ties memberLinks to linksType holding the
        // numeric value 0.
        memberLinks.SetSwitchValue(0d);
        memberLinks.Definitions.Add(new Storage.LinkPropertyDefinition("MemberLinkName") {
            DisplayName = global::Localization.ResourceStrings.NetworkMemberLinkNameDisplayName(),
            Description = global::Localization.ResourceStrings.NetworkMemberLinkNameDescription(),
            CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
            DefaultString = string.Empty,
            RequiredValue = false
        });

        // Shortest-path graph type. The autoUpdate property below is gated on this value being
        // greater than 0, and DoVersionUpgrade in NetworkElement may set it to Dynamic.
        Storage.EnumProperty graphType = new Storage.EnumProperty("ShortestPathsGraphType", typeof(Dorvetec.DorvetecEnums.NetworkShortestPathsGraphType)) {
            DisplayName = global::Localization.ResourceStrings.NetworkShortestPathsGraphTypeDisplayName(),
            Description = global::Localization.ResourceStrings.NetworkShortestPathsGraphTypeDescription(),
            CategoryName = global::Localization.ResourceStrings.CategoryName_ShortestPathsLogic,
            DefaultString = default(Dorvetec.DorvetecEnums.NetworkShortestPathsGraphType).ToString()
        };

        Storage.ExpressionProperty exclusionCondition = new Storage.ExpressionProperty("ShortestPathsExclusionCondition") {
            DisplayName = global::Localization.ResourceStrings.NetworkShortestPathsExclusionConditionDisplayName(),
            Description = global::Localization.ResourceStrings.NetworkShortestPathsExclusionConditionDescription(),
            CategoryName = global::Localization.ResourceStrings.CategoryName_ShortestPathsLogic,
            DefaultString = string.Empty,
            RequiredValue = false
        };

        // Unlike the exclusion condition, the weight multiplier starts at "1" instead of an empty
        // expression and does not set RequiredValue to false.
        Storage.ExpressionProperty weightMultiplier = new Storage.ExpressionProperty("ShortestPathsWeightMultiplier") {
            DisplayName = global::Localization.ResourceStrings.NetworkShortestPathsWeightMultiplierDisplayName(),
            Description = global::Localization.ResourceStrings.NetworkShortestPathsWeightMultiplierDescription(),
            CategoryName = global::Localization.ResourceStrings.CategoryName_ShortestPathsLogic,
            DefaultString = "1"
        };

        Storage.EnumProperty tieBreakerRule = new Storage.EnumProperty("ShortestPathsTieBreakerRule", typeof(Dorvetec.DorvetecEnums.NetworkShortestPathsTieBreakerRule)) {
            DisplayName = global::Localization.ResourceStrings.NetworkShortestPathsTieBreakerRuleDisplayName(),
            Description = global::Localization.ResourceStrings.NetworkShortestPathsTieBreakerRuleDescription(),
            CategoryName = global::Localization.ResourceStrings.CategoryName_ShortestPathsLogic,
            DefaultString = default(Dorvetec.DorvetecEnums.NetworkShortestPathsTieBreakerRule).ToString()
        };

        // Each row of this repeating group holds an event name, a condition and an update type.
        // The three column definitions are built first and then added below in that order.
        ModelElements.RepeatingPropertyDefinition updateTriggers = new ModelElements.RepeatingPropertyDefinition("UpdateShortestPathsTriggers", this) {
            DisplayName = global::Localization.ResourceStrings.NetworkUpdateShortestPathsTriggersDisplayName(),
            Description = global::Localization.ResourceStrings.NetworkUpdateShortestPathsTriggersDescription(),
            CategoryName = global::Localization.ResourceStrings.CategoryName_ShortestPathsLogic,
            RequiredValue = false
        };
        LogExpressions.StringProperty triggeringEventName = new LogExpressions.StringProperty("UpdateShortestPathsTriggeringEventName") {
            DisplayName = global::Localization.ResourceStrings.NetworkUpdateShortestPathsTriggeringEventNameDisplayName(),
            Description = global::Localization.ResourceStrings.NetworkUpdateShortestPathsTriggeringEventNameDescription(),
            CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        Storage.ExpressionProperty triggerCondition = new Storage.ExpressionProperty("UpdateShortestPathsTriggerCondition") {
            DisplayName = global::Localization.ResourceStrings.NetworkUpdateShortestPathsTriggerConditionDisplayName(),
            Description = global::Localization.ResourceStrings.NetworkUpdateShortestPathsTriggerConditionDescription(),
            CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        // The default is named explicitly as Incremental, while the other enums here take
        // default(T) of their enum type.
        Storage.EnumProperty triggerUpdateType = new Storage.EnumProperty("UpdateShortestPathsTriggerUpdateType", typeof(Dorvetec.DorvetecEnums.NetworkShortestPathsUpdateType)) {
            DisplayName = global::Localization.ResourceStrings.NetworkUpdateShortestPathsUpdateTypeDisplayName(),
            Description = global::Localization.ResourceStrings.NetworkUpdateShortestPathsUpdateTypeDescription(),
            CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
            DefaultString = Dorvetec.DorvetecEnums.NetworkShortestPathsUpdateType.Incremental.ToString()
        };
        updateTriggers.Definitions.Add(triggeringEventName);
        updateTriggers.Definitions.Add(triggerCondition);
        updateTriggers.Definitions.Add(triggerUpdateType);

        // Boolean expression that starts as "False" and is gated on graphType through the switch
        // set up below.
        Storage.BooleanPropertyDefinition autoUpdate = new Storage.BooleanPropertyDefinition("AutoUpdateShortestPaths") {
            DisplayName = global::Localization.ResourceStrings.NetworkAutoUpdateShortestPathsDisplayName(),
            Description = global::Localization.ResourceStrings.NetworkAutoUpdateShortestPathsDescription(),
            CategoryName = global::Localization.ResourceStrings.CategoryName_ShortestPathsLogic,
            DefaultString = "False",
            SwitchProperty = graphType
        };
        // Together with GreaterThan on the next line, autoUpdate applies only while graphType's
        // numeric value exceeds 0.
        autoUpdate.SetSwitchValue(0d);
        autoUpdate.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.GreaterThan;

        Storage.EnumProperty turnaroundMethod = new Storage.EnumProperty("TurnaroundMethod", typeof(Dorvetec.DorvetecEnums.NetworkTurnaroundMethod)) {
            DisplayName = global::Localization.ResourceStrings.NetworkTurnaroundMethodDisplayName(),
            Description = global::Localization.ResourceStrings.NetworkTurnaroundMethodDescription(),
            CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
            DefaultString = "Default"
        };
        // Four captions given to the enum's values, in place of the raw member names.
        turnaroundMethod.SetValueDisplayNames(new string[]{"Default", "Exit & Re-enter", "Rotate In Place", "Reverse"});

        // Names the event that triggers a path update. It is flagged as an event reference and
        // gated on autoUpdate.
        LogExpressions.StringProperty updateEvent = new LogExpressions.StringProperty("UpdateShortestPathsEvent") {
            DisplayName = global::Localization.ResourceStrings.NetworkUpdateShortestPathsEventDisplayName(),
            Description = global::Localization.ResourceStrings.NetworkUpdateShortestPathsEventDescription(),
            CategoryName = global::Localization.ResourceStrings.CategoryName_ShortestPathsLogic,
            DefaultString = string.Empty,
            SwitchProperty = autoUpdate
        };
        // With the Equal condition that follows, updateEvent applies only while autoUpdate's
        // numeric value equals 0.
        updateEvent.SetSwitchValue(0d);
        updateEvent.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
        updateEvent.RequiredValue = false;
        updateEvent.SetIsEventReference(true);

        // These ten adds must stay in this order. NetworkElement.BindPropertyInstanceReferences
        // casts propertyGroup entries by position after the base properties, so inserting or
        // reordering here shifts every later index and breaks those casts.
        GetRootPropertyGroup().Add(linksType);
        GetRootPropertyGroup().Add(memberLinks);
        GetRootPropertyGroup().Add(graphType);
        GetRootPropertyGroup().Add(exclusionCondition);
        GetRootPropertyGroup().Add(weightMultiplier);
        GetRootPropertyGroup().Add(tieBreakerRule);
        GetRootPropertyGroup().Add(updateTriggers);
        GetRootPropertyGroup().Add(autoUpdate);
        GetRootPropertyGroup().Add(turnaroundMethod);
        GetRootPropertyGroup().Add(updateEvent);

        // Runtime queue of visit requests, appended to the element's states rather than to its
        // properties. CanRemove is set to true.
        Definitions.QueueStateDefinition<PropertyGrid.IVisitRequest> visitRequestQueue = new Definitions.QueueStateDefinition<PropertyGrid.IVisitRequest>("VisitRequestQueue", Dorvetec.Containers.QueueStateType.NetworkVisitRequestQueue) {
            Description = global::Localization.ResourceStrings.NetworkVisitRequestQueueDescription(),
            CanRemove = true
        };
        GetStates().AppendState(visitRequestQueue);
    }
    /// <summary>
    /// Every instance created through this definition gets Private scope.
    /// </summary>
    public override Bindings.ObjectInstance CreateInstance(string name) {
        return new NetworkElement(this, name, Dorvetec.DorvetecEnums.ElementScope.Private);
    }
    /// <summary>
    /// Despite its name, this returns a newly created NetworkElement built by the cached
    /// NetworkDefinition under the given name. The cast holds because CreateInstance always returns
    /// a NetworkElement.
    /// </summary>
    public static NetworkElement FindDefinition(string name, Constraints.ServiceContainer services) {
        return (NetworkElement)Hosting.ElementDefinition.GetCachedDefinition(typeof(NetworkDefinition), services).CreateInstance(name);
    }
    public override System.Type ElementType {
        get {
            return typeof(NetworkElement);
        }
    }
    public override System.Type RunSpaceType {
        get {
            return typeof(NetworkRunSpace);
        }
    }
    public static readonly string NoNetworkLabel = "No Network";
    /// <summary>
    /// Returns the registered NetworkDefinition for the given service container through the generic
    /// base lookup.
    /// </summary>
    public static NetworkDefinition GetDefinition(Constraints.ServiceContainer services) {
        return Hosting.ElementDefinition.GetDefinition<NetworkDefinition>(services);
    }
    /// <summary>
    /// Redirects renamed properties when reading older files; names compare case-insensitively. For
    /// example, "automaticupdates" read from a version 40 file resolves to AutoUpdateShortestPaths.
    /// The same name in a version 60 file falls through to the base lookup. UpdateType is remapped
    /// only for files older than 246.
    /// </summary>
    public override Properties2.PropertyDefinition GetPropertyForLoad(string propertyName, Xml.XmlReadContext context) {
        if (context.GetFileVersion() < 57 && ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(propertyName, "AutomaticUpdates")) {
            return GetRootPropertyGroup().FindProperty("AutoUpdateShortestPaths", AllocationModel.FactoryFlag.Flag0);
        }
        if (context.GetFileVersion() < 57 && ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(propertyName, "UpdateEvent")) {
            return GetRootPropertyGroup().FindProperty("UpdateShortestPathsEvent", AllocationModel.FactoryFlag.Flag0);
        }
        if (context.GetFileVersion() < 246 && ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(propertyName, "UpdateType")) {
            return GetRootPropertyGroup().FindProperty("UpdateShortestPathsTriggerUpdateType", AllocationModel.FactoryFlag.Flag0);
        }
        return base.GetPropertyForLoad(propertyName, context);
    }
    /// <summary>
    /// Arguments that aren't TransferNodes become null through the as cast before reaching
    /// GetShortestPathCost. The attribute declares the result as a length.
    /// </summary>
    [Dorvetec.Containers.ElementFunction("Distance", new string[] { "fromNode", "toNode" }, UnitType = Dorvetec.DorvetecEnums.UnitType.Length)]
    public static double ComputeDistance(LogExpressions.ElementRunSpace element, Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] arguments) {
        NetworkRunSpace runSpace = (NetworkRunSpace)element;
        Nodes.TransferNode fromNode = arguments[0].GetElement() as Nodes.TransferNode;
        Nodes.TransferNode toNode = arguments[1].GetElement() as Nodes.TransferNode;
        return runSpace.GetShortestPathCost(fromNode, toNode);
    }
    /// <summary>
    /// Returns the link the run space reports for the shortest path between the two nodes, or
    /// ElementValue when it reports none.
    /// </summary>
    [Dorvetec.Containers.ElementFunction("NextLink", new string[] { "fromNode", "toNode" }, ElementReferenceReturnType = typeof(Nodes.LinkElement))]
    public static global::Expressions2.ExpressionValue GetNextLink(LogExpressions.ElementRunSpace element, Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] arguments) {
        NetworkRunSpace runSpace = (NetworkRunSpace)element;
        Nodes.TransferNode fromNode = arguments[0].GetElement() as Nodes.TransferNode;
        Nodes.TransferNode toNode = arguments[1].GetElement() as Nodes.TransferNode;
        Nodes.LinkElement2 link = runSpace.GetShortestPathLink(fromNode, toNode);
        if (link == null) {
            return global::Expressions2.ExpressionValue.ElementValue;
        }
        return (global::Expressions2.ExpressionValue)(LogExpressions.ElementRunSpace)link;
    }
    /// <summary>
    /// Steps one link along the shortest path. The next node is whichever end of the returned link
    /// isn't fromNode.
    /// </summary>
    [Dorvetec.Containers.ElementFunction("NextNode", new string[] { "fromNode", "toNode" }, ElementReferenceReturnType = typeof(Nodes.NodeObject))]
    public static global::Expressions2.ExpressionValue GetNextNode(LogExpressions.ElementRunSpace element, Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] arguments) {
        NetworkRunSpace runSpace = (NetworkRunSpace)element;
        Nodes.TransferNode fromNode = arguments[0].GetElement() as Nodes.TransferNode;
        Nodes.TransferNode toNode = arguments[1].GetElement() as Nodes.TransferNode;
        Nodes.LinkElement2 link = runSpace.GetShortestPathLink(fromNode, toNode);
        if (link != null) {
            // Reference comparison picks the end: if fromNode is the link's start node, the end
            // node is returned, otherwise the start node is.
            return (global::Expressions2.ExpressionValue)(LogExpressions.ElementRunSpace)((object)fromNode == (object)link.StartNode() ? link.EndNode() : link.StartNode());
        }
        // With no link, identical arguments yield that node itself. Two null arguments also
        // compare equal here and give ElementValue.
        if ((object)fromNode == (object)toNode) {
            Nodes.TransferNode node = toNode;
            if (node == null) {
                return global::Expressions2.ExpressionValue.ElementValue;
            }
            return (global::Expressions2.ExpressionValue)(LogExpressions.ElementRunSpace)node;
        }
        // Different nodes with no shortest-path link have no next node.
        return global::Expressions2.ExpressionValue.ElementValue;
    }
    /// <summary>
    /// Converts HasPath to the numeric 1 or 0 that expressions use for true and false.
    /// </summary>
    [Dorvetec.Containers.ElementFunction("PathExists", new string[] { "fromNode", "toNode" })]
    public static double PathExists(LogExpressions.ElementRunSpace element, Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] arguments) {
        NetworkRunSpace runSpace = (NetworkRunSpace)element;
        Nodes.TransferNode fromNode = arguments[0].GetElement() as Nodes.TransferNode;
        Nodes.TransferNode toNode = arguments[1].GetElement() as Nodes.TransferNode;
        return runSpace.HasPath(fromNode, toNode) ? 1 : 0;
    }
    /// <summary>
    /// Groups the Links.* functions under one namespace. This one returns LinksView.Count as a
    /// double.
    /// </summary>
    [Dorvetec.Containers.FunctionNamespace("Links", 25)]
    [Dorvetec.Containers.ElementFunction("Links.NumberItems")]
    public static global::Expressions2.ExpressionValue CountLinks(LogExpressions.ElementRunSpace element, Calendars.ExecutionContext context) {
        return (global::Expressions2.ExpressionValue)(double)((NetworkRunSpace)element).LinksView.Count;
    }
    /// <summary>
    /// Returns ElementValue when LinksView is empty, and its first entry otherwise.
    /// </summary>
    [Dorvetec.Containers.ElementFunction("Links.FirstItem", ElementReferenceReturnType = typeof(Nodes.LinkElement))]
    public static global::Expressions2.ExpressionValue FirstLink(LogExpressions.ElementRunSpace element, Calendars.ExecutionContext context) {
        NetworkRunSpace runSpace = (NetworkRunSpace)element;
        if (runSpace.LinksView.Count > 0) {
            return (global::Expressions2.ExpressionValue)(LogExpressions.ElementRunSpace)runSpace.LinksView[0];
        }
        return global::Expressions2.ExpressionValue.ElementValue;
    }
    /// <summary>
    /// Same empty handling as FirstLink, returning the entry at Count - 1.
    /// </summary>
    [Dorvetec.Containers.ElementFunction("Links.LastItem", ElementReferenceReturnType = typeof(Nodes.LinkElement))]
    public static global::Expressions2.ExpressionValue LastLink(LogExpressions.ElementRunSpace element, Calendars.ExecutionContext context) {
        NetworkRunSpace runSpace = (NetworkRunSpace)element;
        if (runSpace.LinksView.Count > 0) {
            return (global::Expressions2.ExpressionValue)(LogExpressions.ElementRunSpace)runSpace.LinksView[runSpace.LinksView.Count - 1];
        }
        return global::Expressions2.ExpressionValue.ElementValue;
    }
    /// <summary>
    /// The index is 1-based and truncated by the int cast. With 3 links, 2.7 becomes 2 and returns
    /// LinksView[1]. An index of 0 or 4 is out of range: it throws ReportFailedException or returns
    /// ElementValue, depending on the run context's setting.
    /// </summary>
    [Dorvetec.Containers.ElementFunction("Links.ItemAtIndex", new string[] { "index" }, ElementReferenceReturnType = typeof(Nodes.LinkElement))]
    public static global::Expressions2.ExpressionValue LinkAtIndex(LogExpressions.ElementRunSpace element, Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] arguments) {
        NetworkRunSpace runSpace = (NetworkRunSpace)element;
        int index = (int)arguments[0].GetNumber();
        if (runSpace.LinksView.Count < index || index < 1) {
            if (runSpace.GetRunContext().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction()) {
                throw new global::Expressions2.ReportFailedException(string.Format(global::Localization.ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), "Links.ItemAtIndex"));
            }
            return global::Expressions2.ExpressionValue.ElementValue;
        }
        return (global::Expressions2.ExpressionValue)(LogExpressions.ElementRunSpace)runSpace.LinksView[index - 1];
    }
    /// <summary>
    /// Gives a 1-based position. A missing link makes IndexOf return -1, which becomes 0, and a
    /// non-link argument also gives 0.
    /// </summary>
    [Dorvetec.Containers.ElementFunction("Links.IndexOfItem", new string[] { "link" })]
    public static double IndexOfLink(LogExpressions.ElementRunSpace element, Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] arguments) {
        NetworkRunSpace runSpace = (NetworkRunSpace)element;
        Nodes.LinkElement2 link = arguments[0].GetElement() as Nodes.LinkElement2;
        return link != null ? runSpace.LinksView.IndexOf(link) + 1 : 0;
    }
    /// <summary>
    /// Returns 1 only for a link argument present in LinksView; null or non-link arguments give 0.
    /// </summary>
    [Dorvetec.Containers.ElementFunction("Links.Contains", new string[] { "link" })]
    public static double ContainsLink(LogExpressions.ElementRunSpace element, Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] arguments) {
        NetworkRunSpace runSpace = (NetworkRunSpace)element;
        Nodes.LinkElement2 link = arguments[0].GetElement() as Nodes.LinkElement2;
        int result;
        if (link == null || !runSpace.LinksView.Contains(link)) {
            result = 0;
        } else {
            result = 1;
        }
        return result;
    }
}
