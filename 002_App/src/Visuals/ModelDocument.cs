/*
 * A project document that, next to its base content, owns a symbol collection, two material
 * libraries and a path decorator collection, routes their changes to OnLibraryChanged, and saves
 * and loads them after the base body. Items met while reading are kept in unsaved lists so Dispose
 * can dispose those the collections no longer hold. Notifications raised before anyone subscribes
 * are buffered per source and handed to the first subscriber. Bootstrapping copies inherited
 * content from a parent facility through an in-memory XML fragment, and the default entity
 * definition gets free-space steering properties, token states and a generated process.
 */
namespace Visuals
{
    using AddInLoading;
    using AllocationModel;
    using App.Experiments;
    using App.Reservations;
    using App.Tools;
    using Bindings;
    using Buffers;
    using Calendars;
    using Constraints;
    using Decorations;
    using Definitions;
    using Experimentation;
    using Localization;
    using LogExpressions;
    using ModelElements;
    using Nodes;
    using Properties2;
    using Steps;
    using Steps2;
    using Storage;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using Tables;
    using Textures;
    using Xml;
    using PathDecorator = App.Tools.PathDecorator;
    using ExpressionProperty = Storage.ExpressionProperty;

    internal sealed class ModelDocument : ProjectInfo, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Materials and sky box materials come from field initializers, which run before this
        /// body, so InitializeLibraries can hook their events; symbols and decorators are created
        /// here and joined to the same change path.
        /// </summary>
        public ModelDocument(ServiceContainer services) : base(services)
        {
            pathDecorators = new DecoratorCollection(services);
            symbols = new SymbolCollection(GetServices());
            symbols.Changed += Symbols_Changed;
            pathDecorators.Changed += PathDecorators_Changed;
            InitializeLibraries();
        }

        /// <summary>
        /// Returns a new ModelDocument with its own new collections over the given services, not a
        /// copy of this one.
        /// </summary>
        public override ProjectInfo CreateNew(ServiceContainer services)
        {
            return new ModelDocument(services);
        }

        #endregion

        #region Fields

        private readonly SymbolCollection symbols;
        private DecoratorCollection pathDecorators;
        private ItemCollection materials = new ItemCollection("Materials");
        private ItemCollection skyBoxMaterials = new ItemCollection("SkyBoxMaterials");
        /// <summary>
        /// At most one buffered notification per source: a later message for the same source
        /// replaces the earlier one. Each tuple holds message, error flag and click action.
        /// </summary>
        private readonly Dictionary<object, Tuple<string, bool, Action<object>>> pendingNotifications = new Dictionary<object, Tuple<string, bool, Action<object>>>();
        /// <summary>
        /// Subscribers of NotificationRequested; while this is empty, Notify buffers into
        /// pendingNotifications instead of delivering.
        /// </summary>
        private readonly List<Action<object, string, bool, Action<object>>> notificationHandlers = new List<Action<object, string, bool, Action<object>>>();
        /// <summary>
        /// Filled from reading contexts in FinishedReading; Dispose disposes entries no longer
        /// found in the matching live collection.
        /// </summary>
        private List<Symbol> unsavedSymbols = new List<Symbol>();
        private List<MaterialBase> unsavedMaterials = new List<MaterialBase>();
        private List<PathDecorator> unsavedPathDecorators = new List<PathDecorator>();

        #endregion

        #region Properties

        /// <summary>
        /// Returns the document's symbol collection instance itself.
        /// </summary>
        public SymbolCollection GetProjectEvents()
        {
            return symbols;
        }

        /// <summary>
        /// Null after Dispose.
        /// </summary>
        public DecoratorCollection GetModelEvents()
        {
            return pathDecorators;
        }

        /// <summary>
        /// Null after Dispose, as is the sky box library below.
        /// </summary>
        public ItemCollection GetMaterials()
        {
            return materials;
        }

        public ItemCollection GetSkyBoxMaterials()
        {
            return skyBoxMaterials;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The fragment copy only happens when the parent facility has an ExternalInfoProvider
        /// context; otherwise control goes straight to the base bootstrap at the end.
        /// </summary>
        protected override void BootstrapModel(ModelSession session, ProjectInfo.BootstrapFlags flags)
        {
            if (session.GetObjectDefinition().ParentFacility != null)
            {
                ExternalInfoProvider baseInfo = session.GetObjectDefinition().ParentFacility.GetSecondaryContext() as ExternalInfoProvider;
                if (baseInfo != null)
                {
                    ExternalInfoProvider info = session.GetObjectDefinition().GetSecondaryContext() as ExternalInfoProvider;
                    // The child definition gets its own provider first, so it exists even when
                    // inherited content is skipped and the copied content has a target.
                    if (info == null)
                    {
                        info = new ExternalInfoProvider(session.GetObjectDefinition(), null);
                        session.GetObjectDefinition().SetSecondaryContext(info);
                    }
                    // With SkipInheritedContent the fragment copy is left out, but the base
                    // bootstrap still runs.
                    if (flags.HasFlag(ProjectInfo.BootstrapFlags.SkipInheritedContent))
                    {
                        base.BootstrapModel(session, flags);
                        return;
                    }

                    // The parent's content goes into one Fragment element, followed by the export
                    // writer's own output, built as a string that both reading passes parse.
                    SymbolExportWriter exportWriter = new SymbolExportWriter();
                    StringBuilder builder = new StringBuilder();
                    using (XmlWriter xmlWriter = XmlWriter.Create(builder, XmlSettings.WriterSettings))
                    {
                        xmlWriter.WriteStartElement("Fragment");
                        ((ChartContext)baseInfo).WriteFragment(xmlWriter, exportWriter);
                        exportWriter.WriteXml(xmlWriter);
                        xmlWriter.WriteEndElement();
                    }
                    string fragment = builder.ToString();

                    // The fragment is parsed twice; this first pass lets the reading context
                    // Prepare over the whole element before any child is read.
                    Xml.XmlReadContext readingContext = new Xml.XmlReadContext(GetServices());
                    using (XmlReader xmlReader = XmlReader.Create(new StringReader(fragment), XmlSettings.ReaderSettings))
                    {
                        xmlReader.MoveToContent();
                        readingContext.Prepare(xmlReader);
                    }
                    using (XmlReader xmlReader = XmlReader.Create(new StringReader(fragment), XmlSettings.ReaderSettings))
                    {
                        xmlReader.MoveToContent();
                        // Each child is offered first to the child provider and then to the
                        // reading context; a child neither accepts is reported as not read.
                        XmlFormatter.ReadSimpleElement(xmlReader, "Fragment", null, reader =>
                        {
                            if (((ChartContext)info).ReadFragment(xmlReader, readingContext))
                            {
                                return true;
                            }
                            if (readingContext.TryReadItem(reader))
                            {
                                return true;
                            }
                            return false;
                        });
                    }
                }
            }
            // Reached after the copy and when no parent provider exists.
            base.BootstrapModel(session, flags);
        }

        protected override void SetupDefaultEntityDefinition(EntityDefinition eD)
        {
            // Base setup runs first; any categories present then are cleared further down and
            // replaced.
            base.SetupDefaultEntityDefinition(eD);
            // Adds a numeric state under CurrentSizeIndexStateName and a string state under
            // CustomStateName, each with a localized description.
            StateVariableDefinition pd = new StateVariableDefinition(ProjectInfo.CurrentSizeIndexStateName, false, false);
            pd.Description = ResourceStrings.EntityCurrentSizeIndexStateDescription();
            eD.GetStates().AddItem(pd);
            StringStateDefinition pd1 = new StringStateDefinition(ProjectInfo.CustomStateName, false, false);
            pd1.Description = ResourceStrings.EntityCustomStateDescription();
            eD.GetStates().AddItem(pd1);
            // If found, CurrentSizeIndex defaults to "$(DefinitionName)." followed by
            // CurrentSizeIndexStateName, reading the state just added; a missing property is
            // skipped.
            PropertyDefinition currSizeIndex = eD.GetRootPropertyGroup().FindProperty("CurrentSizeIndex", FactoryFlag.Flag0);
            if (currSizeIndex != null)
            {
                currSizeIndex.DefaultString = "$(DefinitionName)." + ProjectInfo.CurrentSizeIndexStateName;
            }
            // Null both when the property is missing and when it is no ExpressionProperty; either
            // way its default is left alone.
            ExpressionProperty iniDesiredSpeed = eD.GetRootPropertyGroup().FindProperty("InitialDesiredSpeed", FactoryFlag.Flag0) as ExpressionProperty;
            if (iniDesiredSpeed != null)
                iniDesiredSpeed.DefaultString = "1.4";

            // All categories are replaced by five, added in display order; only Behaviors and
            // Process Logic start expanded.
            eD.GetRootPropertyGroup().GetCategories().Clear();

            PropertyGroup behaviorsCategoryDefinition = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_Behaviors,
                Description = ResourceStrings.CategoryName_Behaviors,
                InitiallyExpanded = true,
            };
            PropertyGroup logicCategoryDefinition = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_ProcessLogic,
                Description = ResourceStrings.CategoryName_ProcessLogic,
                InitiallyExpanded = true,
            };
            PropertyGroup animationCategoryDefinition = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_Animation,
                Description = ResourceStrings.CategoryName_Animation,
                InitiallyExpanded = false,
            };
            PropertyGroup blockingMotionCategoryDefinition = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_BlockingMotion,
                Description = ResourceStrings.CategoryName_BlockingMotion,
                InitiallyExpanded = false
            };
            PropertyGroup routingCategoryDefinition = new PropertyGroup
            {
                Name = ResourceStrings.CategoryName_RoutingLogic,
                Description = ResourceStrings.CategoryName_RoutingLogic,
                InitiallyExpanded = false,
            };
            eD.GetRootPropertyGroup().GetCategories().Add(behaviorsCategoryDefinition);
            eD.GetRootPropertyGroup().GetCategories().Add(logicCategoryDefinition);
            eD.GetRootPropertyGroup().GetCategories().Add(animationCategoryDefinition);
            eD.GetRootPropertyGroup().GetCategories().Add(blockingMotionCategoryDefinition);
            eD.GetRootPropertyGroup().GetCategories().Add(routingCategoryDefinition);

            // Row values are the identifiers expressions use, such as
            // List.FreeSpaceSteeringBehaviorType.DirectToDestination in the process below, while
            // captions are the shown texts, and DefaultString uses the caption form.
            ListObject ilp = eD.CreateStringList(null);
            ilp.InstanceName = "FreeSpaceSteeringBehaviorType";
            ilp.SetRowValues(new string[] { "DirectToDestination", "FollowNetworkPathIfPossible" });
            BehaviorProperty lp = new BehaviorProperty("FreeSpaceSteeringBehavior", ilp)
            {
                DisplayName = ResourceStrings.EntityFreeSpaceSteeringBehaviorDisplayName(),
                Description = ResourceStrings.EntityFreeSpaceSteeringBehaviorDescription(),
                CategoryName = behaviorsCategoryDefinition.Name,
                DefaultString = "Direct To Destination",
                captions = new string[]
                {
                    "Direct To Destination",
                    "Follow Network Path If Possible"
                }
            };
            // A child of the steering behavior property and switched on its
            // FollowNetworkPathIfPossible value, like the avoid-collisions flag below.
            ExpressionProperty steeringUpdateInterval = new ExpressionProperty("FreeSpaceSteeringUpdateInterval")
            { 
                DisplayName = ResourceStrings.EntityFreeSpaceSteeringUpdateIntervalDisplayName(),
                Description = ResourceStrings.EntityFreeSpaceSteeringUpdateIntervalDescription(),
                CategoryName = behaviorsCategoryDefinition.Name,
                ParentProperty = lp,
                DefaultString = "0.1"
            };
            steeringUpdateInterval.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
            steeringUpdateInterval.SetDefaultUnitSubType(2);
            steeringUpdateInterval.SwitchProperty = lp;
            steeringUpdateInterval.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.None;
            steeringUpdateInterval.SwitchValue = "FollowNetworkPathIfPossible";
            BooleanPropertyDefinition steeringUpdateAvoidCollisions = new BooleanPropertyDefinition("FreeSpaceSteeringAvoidCollisions")
            {
                DisplayName = ResourceStrings.EntityFreeSpaceSteeringAvoidCollisionsDisplayName(),
                Description = ResourceStrings.EntityFreeSpaceSteeringAvoidCollisionsDescription(),
                CategoryName = behaviorsCategoryDefinition.Name,
                ParentProperty = lp,
                DefaultString = "False",
                SwitchProperty = lp,
                SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.None,
                SwitchValue = "FollowNetworkPathIfPossible"
            };
            eD.GetRootPropertyGroup().Add(lp);
            eD.GetRootPropertyGroup().Add(steeringUpdateInterval);
            eD.GetRootPropertyGroup().Add(steeringUpdateAvoidCollisions);

            // The token carries four states: whether the entity entered free space from a node,
            // the next network link and node, and the resolved destination node; the process steps
            // read and write them.
            TokenDefinition tokenDef = eD.GetTokenDefinitions().AddNew();
            tokenDef.Name = "FreeSpaceSteeringToken";
            StateVariableDefinition enteredFreeSpaceFromNode = new StateVariableDefinition("EnteredFreeSpaceFromNode", false, false, Dorvetec.DorvetecEnums.NumericDataType.Boolean);
            ElementTypeGridItem nextNetworkLink = new ElementTypeGridItem("NetworkPathNextLink", false, false, LinkElement.GetOrCreate(GetServices()));
            ElementTypeGridItem nextNetworkNode = new ElementTypeGridItem("NetworkPathNextNode", false, false, NodeObject.GetOrCreate(GetServices()));
            ElementTypeGridItem destinationNode = new ElementTypeGridItem("DestinationNode", false, false, NodeObject.GetOrCreate(GetServices()));
            tokenDef.GetStates().AddItem(enteredFreeSpaceFromNode);
            tokenDef.GetStates().AddItem(nextNetworkLink);
            tokenDef.GetStates().AddItem(nextNetworkNode);
            tokenDef.GetStates().AddItem(destinationNode);

            // Builds a private entity process run with FreeSpaceSteeringToken tokens as a chain of
            // steps; Label and GoTo let the network-path branch rejoin at the transfer step.
            ProcessElement processDefinition = ProcessStepBuilder.ForObjectClass(eD, Dorvetec.ObjectClass.Entity, 4, Dorvetec.DorvetecEnums.ElementScope.Private, "FreeSpaceSteeringToken").Begin
                .Step<AssignInstance, AssignStep>(assign =>
                {
                    assign.InstanceName = "OnEnteredFreeSpaceAssignments";
                    assign.GetStateVariableNameProperty().StringValue = "FreeSpaceSteeringToken.EnteredFreeSpaceFromNode";
                    // True only when a previous node exists and the entity stands exactly on it
                    // (distance 0.0); with no previous node it is False.
                    assign.GetNewValueProperty().StringValue = "Math.If(PreviousNode != Nothing, DirectDistanceTo.Object(PreviousNode) == 0.0, False)";
                    // Columns are state, new value and skip condition. Link and next node are
                    // skipped when DestinationNode is already set or the entity did not enter from
                    // a node. The destination resolves in order: existing DestinationNode, else
                    // Nothing if not entered from a node, else the next network node when a link
                    // was picked, else nearest input node, else nearest node, else Nothing.
                    // Movement.Rate becomes 0.0 only when no destination was found.
                    assign.GetSkipAssignmentConditionProperty().SetValues(new string[,]
                    {
                        {
                            "FreeSpaceSteeringToken.NetworkPathNextLink",
                            "PreviousNode.OutboundLinks.SelectItemFor(Entity)",
                            "(DestinationNode != Nothing) || !FreeSpaceSteeringToken.EnteredFreeSpaceFromNode"
                        },
                        {
                            "FreeSpaceSteeringToken.NetworkPathNextNode",
                            "Math.If(FreeSpaceSteeringToken.NetworkPathNextLink != Nothing, Math.If(PreviousNode == FreeSpaceSteeringToken.NetworkPathNextLink.StartingNode, FreeSpaceSteeringToken.NetworkPathNextLink.EndingNode, FreeSpaceSteeringToken.NetworkPathNextLink.StartingNode), Nothing)",
                            "(DestinationNode != Nothing) || !FreeSpaceSteeringToken.EnteredFreeSpaceFromNode"
                        },
                        {
                            "FreeSpaceSteeringToken.DestinationNode",
                            "Math.If(DestinationNode != Nothing, DestinationNode, !FreeSpaceSteeringToken.EnteredFreeSpaceFromNode, Nothing, FreeSpaceSteeringToken.NetworkPathNextLink != Nothing, FreeSpaceSteeringToken.NetworkPathNextNode, PreviousNode.Nearest.InputNode != Nothing, PreviousNode.Nearest.InputNode, PreviousNode.Nearest.Node != Nothing, PreviousNode.Nearest.Node, Nothing)",
                            string.Empty
                        },
                        {
                            "Movement.Rate",
                            "0.0",
                            "FreeSpaceSteeringToken.DestinationNode != Nothing"
                        }
                    });
                })
                .Step<DecideStep, DecideStepDefinition>(decide =>
                {
                    decide.InstanceName = "IfDestinationNode";
                    decide.GetDecideType().StringValue = Dorvetec.DorvetecEnums.DecideType.ConditionBased.ToString();
                    // Tests the destination resolved by the assignment step above.
                    decide.GetConditionOrProbability().StringValue = "FreeSpaceSteeringToken.DestinationNode != Nothing";
                })
                .Step<SetNodeInstance, SetNodeStep>(setNode =>
                {
                    setNode.InstanceName = "NextDestination";
                    setNode.GetDestinationType().StringValue = Dorvetec.DorvetecEnums.DestinationModes.Specific.ToString();
                    setNode.GetNodeName().StringValue = "FreeSpaceSteeringToken.DestinationNode";
                    setNode.GetAutoClearIfVisitDifferentNode().StringValue = "True";
                })
                .Step<DecideStep, DecideStepDefinition>(decide =>
                {
                    decide.InstanceName = "IfDirectToDestination";
                    decide.GetDecideType().StringValue = Dorvetec.DorvetecEnums.DecideType.ConditionBased.ToString();
                    // True when the behavior is DirectToDestination, there is no current network,
                    // the entity did not enter from a node, or no path runs from the previous node
                    // to the destination; FollowNetworkPathIfPossible with a network, entry from a
                    // node and an existing path makes it false.
                    decide.GetConditionOrProbability().StringValue = "Math.If(FreeSpaceSteeringBehavior == List.FreeSpaceSteeringBehaviorType.DirectToDestination || CurrentNetwork == Nothing || !FreeSpaceSteeringToken.EnteredFreeSpaceFromNode, True, !CurrentNetwork.PathExists(PreviousNode, DestinationNode))";
                })
                .BranchTo(branch => branch
                    .Step<MoveStep, MoveStepElement>(move =>
                    {
                        // The network move passes the interval and avoid-collisions properties by
                        // name, then jumps to the transfer label so the direct move below does not
                        // also run.
                        move.InstanceName = "FollowNetworkPath";
                        move.GetTravelTypeProperty().StringValue = "Follow Network Path";
                        move.GetTravelTypeProperty().GetNestedValues().Set("NetworkName", "CurrentNetwork");
                        move.GetTravelTypeProperty().GetNestedValues().Set("StartingNode", "PreviousNode");
                        move.GetTravelTypeProperty().GetNestedValues().Set("EndingNode", "DestinationNode");
                        move.GetTravelTypeProperty().GetNestedValues().Set("UpdateTimeInterval", "FreeSpaceSteeringUpdateInterval");
                        move.GetTravelTypeProperty().GetNestedValues().Set("AvoidCollisions", "FreeSpaceSteeringAvoidCollisions");
                    })
                    .GoTo("TransferToDestinationNode"))
                .Step<MoveStep, MoveStepElement>(move =>
                {
                    move.InstanceName = "DirectToDestination";
                    move.GetTravelTypeProperty().StringValue = "Direct To Destination";
                    move.GetDestinationTypeProperty().StringValue = Dorvetec.DorvetecEnums.TravelDestinationType.SpecificNode.ToString();
                    move.GetNodeNameProperty().StringValue = "DestinationNode";
                    move.GetDesiredSpeedProperty().StringValue = "DesiredSpeed";
                })
                .Label("TransferToDestinationNode")
                .Step<TransferStep2, TransferStep>(transfer =>
                {
                    // Both moves end here, moving the entity from its current node to the resolved
                    // destination node.
                    transfer.InstanceName = "ToDestinationNode";
                    transfer.GetFromTypeProperty().StringValue = Dorvetec.DorvetecEnums.TransferFromType.CurrentNode.ToString();
                    transfer.GetToTypeProperty().StringValue = Dorvetec.DorvetecEnums.TransferToType.Node.ToString();
                    transfer.GetNodeNameProperty().StringValue = "FreeSpaceSteeringToken.DestinationNode";
                })
                .End();

            processDefinition.GetPrimaryProperty().StringValue = Dorvetec.DorvetecEnums.TokenProcessingAction.FireAndForget.ToString();
            processDefinition.GetSecondaryProperty().StringValue = Dorvetec.DorvetecEnums.TokenProcessingAction.FireAndForget.ToString();
            processDefinition.SetExcludedFromLimits(true);
            // The entity definition gets a provider if it has none, as in BootstrapModel, before
            // ConfigureFlow uses it.
            ExternalInfoProvider externalInfo = (ExternalInfoProvider)eD.GetSecondaryContext();
            if (externalInfo == null)
            {
                externalInfo = new ExternalInfoProvider(eD, null);
                eD.SetSecondaryContext(externalInfo);
            }
            Symbol.ConfigureFlow(externalInfo);
        }

        /// <summary>
        /// The material libraries have no Changed event of their own, so their list events are
        /// attached here: adding, removing or moving a material changes the project like a
        /// symbol or decorator change does.
        /// </summary>
        private void InitializeLibraries()
        {
            foreach (ItemCollection library in new[] { materials, skyBoxMaterials })
            {
                library.Inserted += (sender, e) => OnLibraryChanged();
                library.Removed += (sender, e) => OnLibraryChanged();
                library.Moved += (sender, e) => OnLibraryChanged();
            }
        }

        private void Symbols_Changed(object sender, EventArgs e)
        {
            OnLibraryChanged();
        }

        private void PathDecorators_Changed(object sender, EventArgs e)
        {
            OnLibraryChanged();
        }

        #endregion

        #region Notifications

        public event Action<object, string, bool, Action<object>> NotificationRequested
        {
            add
            {
                // Only the first subscriber flushes the buffer: Notify now finds a handler and
                // delivers each pending message to it, so later subscribers never see those
                // messages.
                bool hadHandlers = notificationHandlers.Count != 0;
                notificationHandlers.Add(value);
                if (!hadHandlers)
                {
                    foreach (KeyValuePair<object, Tuple<string, bool, Action<object>>> pending in pendingNotifications)
                    {
                        Notify(pending.Key, pending.Value.Item1, pending.Value.Item2, pending.Value.Item3);
                    }
                    pendingNotifications.Clear();
                }
            }
            remove
            {
                // Removing the last handler makes Notify buffer again.
                notificationHandlers.Remove(value);
            }
        }

        private void Notify(object source, string message, bool isError, Action<object> whenClicked = null)
        {
            // With no subscribers, a null message drops the source's pending entry and any other
            // message replaces it; A:"x", A:"y", B:"z" leaves y for A and z for B, and a later
            // A:null leaves only z. The source is a dictionary key here, so it must not be null.
            if (notificationHandlers.Count == 0)
            {
                Tuple<string, bool, Action<object>> existing;
                if (pendingNotifications.TryGetValue(source, out existing) && message == null)
                {
                    pendingNotifications.Remove(source);
                }
                if (message != null)
                {
                    pendingNotifications[source] = Tuple.Create(message, isError, whenClicked);
                }
                return;
            }
            // With subscribers, every message, null included, goes to each handler in subscription
            // order.
            foreach (Action<object, string, bool, Action<object>> handler in notificationHandlers)
            {
                handler.Invoke(source, message, isError, whenClicked);
            }
        }

        public override void PassivelyNotify(object source, string message, bool isError, Action<object> whenClicked = null)
        {
            Notify(source, message, isError, whenClicked);
        }

        #endregion

        #region Add-in Event Handling

        public event Action<string> LinkOpened;

        public override void OpenLink(string link)
        {
            // Without subscribers the link is ignored.
            LinkOpened?.Invoke(link);
        }

        public event Action ModelSaved;

        public void ApplyEnvironment(GalteZa.Extensions.ModelAddInEnvironment modelAddInEnvironment)
        {
            // Every session receives the environment before ModelSaved is raised.
            foreach (ModelSession section in Sessions)
            {
                section.SetAddInEnvironment(modelAddInEnvironment);
            }
            ModelSaved?.Invoke();
        }

        #endregion

        #region IDisposable

        public override void Dispose()
        {
            // Base disposal runs first; each unsaved list is then checked before its collection is
            // disposed, since the check reads the collection's current items.
            base.Dispose();

            if (unsavedSymbols != null)
            {
                // Only items read in but no longer held by the collection are disposed here; held
                // ones are left to the collection's own Dispose. Nulling the list keeps a second
                // Dispose from repeating this.
                foreach (var removedSymbol in unsavedSymbols.Except(symbols.AllSymbols()))
                {
                    removedSymbol.Dispose();
                }

                unsavedSymbols = null;
            }
            if (symbols != null)
                symbols.Dispose();

            if (unsavedMaterials != null)
            {
                foreach (var removedMaterial in unsavedMaterials.Except(materials.AllItems()))
                {
                    removedMaterial.Dispose();
                }

                unsavedMaterials = null;
            }

            if (materials != null)
            {
                materials.Dispose();
                materials = null;
            }

            if (unsavedPathDecorators != null)
            {
                foreach (var removedPathDecorator in unsavedPathDecorators.Except(pathDecorators.AllDecorators()))
                {
                    removedPathDecorator.Dispose();
                }

                unsavedPathDecorators = null;
            }

            if (pathDecorators != null)
            {
                pathDecorators.Dispose();
                pathDecorators = null;
            }

            // Sky box materials have no unsaved list and are only disposed.
            if (skyBoxMaterials != null)
            {
                skyBoxMaterials.Dispose();
                skyBoxMaterials = null;
            }
        }
        #endregion

        #region IIOCapability

        public override ProjectInfo.DocumentReadResult ReadFromXml(string fileName)
        {
            // The container format is picked by file name; an unknown one throws before the file
            // is opened.
            IContainerFactory factory = ContainerFormatRegistry.GetDefaultRegistry().GetFactoryForFileName(fileName);
            if (factory == null)
            {
                throw new ArgumentException("Unknown file type", fileName);
            }
            using (Stream fileStream = FileStreamOpener.OpenForRead(fileName))
            {
                // The stream is disposed when Read returns or throws.
                return Read(fileStream, factory, null, null, false, false, false, default(GalteZa.Extensions.ModelAddInEnvironment));
            }
        }

        public override Xml.XmlReadContext CreateReadingContext()
        {
            return new Xml.XmlReadContext(GetServices());
        }

        public override void FinishedReading(Xml.XmlReadContext readingContext, GalteZa.Extensions.ModelAddInEnvironment modelAddInEnvironment)
        {
            // The pattern only rejects null, since the parameter already has this type; read items
            // are recorded before the base finishes reading.
            if (readingContext is Xml.XmlReadContext udrc)
            {
                unsavedSymbols.AddRange(udrc.Symbols);
                unsavedMaterials.AddRange(udrc.Materials);
                unsavedPathDecorators.AddRange(udrc.PathDecorators);
            }
            base.FinishedReading(readingContext, modelAddInEnvironment);
        }

        protected override ItemsDocumentWriter CreateWritingContext(ItemsDocumentWriter.ItemFlags context = ItemsDocumentWriter.ItemFlags.None)
        {
            // Returning SymbolExportWriter lets WriteBodyToXml write the four collections; any
            // other writer gets only the base body.
            return new SymbolExportWriter(context);
        }

        protected override void WriteBodyToXml(XmlWriter xmlWriter, ItemsDocumentWriter writingContext)
        {
            base.WriteBodyToXml(xmlWriter, writingContext);
            if (!(writingContext is SymbolExportWriter udwc)) return;

            // Written after the base body in a fixed order: symbols, materials, sky box materials,
            // path decorators.
            symbols.Save(xmlWriter, udwc);
            materials.Save(xmlWriter, udwc);
            skyBoxMaterials.Save(xmlWriter, udwc);
            pathDecorators.Save(xmlWriter, udwc);
        }

        protected override bool ReadBodyFromXml(XmlReader xmlReader, Xml.XmlReadContext readingContext)
        {
            // Each element goes to the base first, then to each collection in write order; true
            // means it was consumed and no later reader sees it, and false leaves it to the
            // caller.
            if (base.ReadBodyFromXml(xmlReader, readingContext))
                return true;
            var myReadingContext = readingContext as Xml.XmlReadContext;
            if (symbols.Load(xmlReader, myReadingContext))
            {
                return true;
            }
            if (materials.Load(xmlReader, myReadingContext))
            {
                return true;
            }
            if (skyBoxMaterials.Load(xmlReader, myReadingContext))
            {
                return true;
            }
            if (pathDecorators.Load(xmlReader, myReadingContext))
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
