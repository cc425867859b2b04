/*
 * Declares shared contracts for several subsystems and contains no method bodies, only interfaces,
 * enums, delegates, plain structs and constant holders. Work passes between these types through
 * factories. IContainerFactoryResolver picks an IContainerFactory from a file name, and that
 * factory opens an IContainer. The IContainer's IArchiveStore hands out IArchiveEntry objects for
 * named streams. In the same way, ITableStoreFactory creates ITableStore instances,
 * IReplicationDiscovererFactory creates an IReplicationDiscoverer, and IStatisticsArchiveFactory
 * creates IStatisticsArchive instances. Every enum gives explicit numbers, so reordering members
 * keeps their values, and casts to and from int map exactly as listed.
 */
using System;
namespace Expressions2
{
    /// <summary>
    /// Fifty-five members numbered 0 to 54 with no gaps. Any int in that range casts to a named
    /// member. Other ints still cast without error, but Enum.IsDefined reports false for them. A
    /// default or zeroed value reads as Value0.
    /// </summary>
    internal enum ValueKind
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4,
        Value5 = 5,
        Value6 = 6,
        Value7 = 7,
        Value8 = 8,
        Value9 = 9,
        Value10 = 10,
        Value11 = 11,
        Value12 = 12,
        Value13 = 13,
        Value14 = 14,
        Value15 = 15,
        Value16 = 16,
        Value17 = 17,
        Value18 = 18,
        Value19 = 19,
        Value20 = 20,
        Value21 = 21,
        Value22 = 22,
        Value23 = 23,
        Value24 = 24,
        Value25 = 25,
        Value26 = 26,
        Value27 = 27,
        Value28 = 28,
        Value29 = 29,
        Value30 = 30,
        Value31 = 31,
        Value32 = 32,
        Value33 = 33,
        Value34 = 34,
        Value35 = 35,
        Value36 = 36,
        Value37 = 37,
        Value38 = 38,
        Value39 = 39,
        Value40 = 40,
        Value41 = 41,
        Value42 = 42,
        Value43 = 43,
        Value44 = 44,
        Value45 = 45,
        Value46 = 46,
        Value47 = 47,
        Value48 = 48,
        Value49 = 49,
        Value50 = 50,
        Value51 = 51,
        Value52 = 52,
        Value53 = 53,
        Value54 = 54,
    }
    internal interface IValueSource
    {
        IValueHolder GetValue();
    }
    /// <summary>
    /// The two evaluation methods share all but one parameter. The foreign form inserts an extra
    /// run space after elementRunSpace, so every positional argument after that point shifts by
    /// one. Each Makes…Reference predicate takes one kind of model item and returns a bool for that
    /// item.
    /// </summary>
    internal interface IExpressionNode
    {
        ExpressionValue GetExpressionValue(Calendars.ExecutionContext context, Storage.ObjectRunSpace objectRunSpace, LogExpressions.ElementRunSpace elementRunSpace, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, Calendars.UnitConversions unitConversions, bool validate, Properties.IErrorReporter errorReporter);
        ExpressionValue GetForeignExpressionValue(Calendars.ExecutionContext context, Storage.ObjectRunSpace objectRunSpace, LogExpressions.ElementRunSpace elementRunSpace, LogExpressions.ElementRunSpace foreignRunSpace, Dorvetec.DorvetecEnums.UnitType unitType, int unitIndex, Calendars.UnitConversions unitConversions, bool validate, Properties.IErrorReporter errorReporter);
        string ToStringWithHighlightedInstructions(ModelHelpers.Operation instructionsToHighlight);
        bool MakesElementReference(LogExpressions.ModelElement element);
        bool MakesPropertyReference(Properties2.PropertyDefinition property);
        /// <summary>
        /// Identifies the property by a name and a System.Type rather than by a PropertyDefinition
        /// object. Overload resolution selects this form whenever a string and a Type are passed.
        /// </summary>
        bool MakesPropertyReference(string propertyName, System.Type propertyType);
        bool MakesStateReference(Bindings.StateVariableDefinition state);
        bool MakesListReference(ModelElements.ObjectList list);
        bool MakesTableReference(Tables.BoundTable table);
        bool MakesLookupTableReference(Calendars.LookupTable lookupTable);
        bool MakesChangeoverMatrixReference(Recording.ChangeoverMatrix matrix);
        bool MakesTokenDefinitionReference(Definitions.TokenDefinition tokenDefinition);
        bool MakesObjectDefinitionReference(Storage.ObjectDefinition objectDefinition);
        bool MakesExpressionFunctionReference(Properties2.ExpressionFunction function);
        bool MakesInputParameterReference(Properties2.InputParameter inputParameter);
        bool MakesElementFunctionReference(string functionName);
        bool MakesTransferPointReference(ModelElements.ExternalNodeElement transferPoint);
        bool MakesScheduleReference(Calendars.CalendarDefinition schedule);
        bool RequiresRunSpaceToEvaluate();
        bool NeedsFixups
        {
            get;
        }
        void CollectReferencedObjects(PropertyGrid.IReferenceCollector collector);
        double StaticValue
        {
            get;
        }
        string StaticStringValue
        {
            get;
        }
        string ReferencedName
        {
            get;
        }
        Tables.BoundTable ReferencedTable
        {
            get;
        }
        Operand EndingScope
        {
            get;
        }
        bool HasDynamicReferences
        {
            get;
        }
        /// <summary>
        /// The type argument must be PropertyDefinition or a subclass of it, so the kind of
        /// property being tested is fixed at compile time by the caller's type argument. The table
        /// form also receives the BoundTable to test against.
        /// </summary>
        bool IsSimpleParentPropertyReference<TProperty>() where TProperty : Properties2.PropertyDefinition;
        bool IsSimpleTablePropertyReference<T>(Tables.BoundTable table) where T : Properties2.PropertyDefinition;
    }
    /// <summary>
    /// Fourteen members numbered 0 to 13, with Kind0 as the default value.
    /// </summary>
    internal enum ReferenceKind
    {
        Kind0 = 0,
        Kind1 = 1,
        Kind2 = 2,
        Kind3 = 3,
        Kind4 = 4,
        Kind5 = 5,
        Kind6 = 6,
        Kind7 = 7,
        Kind8 = 8,
        Kind9 = 9,
        Kind10 = 10,
        Kind11 = 11,
        Kind12 = 12,
        Kind13 = 13,
    }
    /// <summary>
    /// ExitsIntoSource yields more IFlowSegment values, so segments link into a graph that a walk
    /// can follow from one segment to the next. Nothing in the type stops a segment from reaching
    /// itself again.
    /// </summary>
    internal interface IFlowSegment
    {
        bool IsAlternateExit
        {
            get;
        }
        bool HasSource
        {
            get;
        }
        int SourceIncomingCount
        {
            get;
        }
        bool SourceIsBegin
        {
            get;
        }
        bool LoopsToSource
        {
            get;
        }
        System.Collections.Generic.IList<IFlowSegment> ExitsIntoSource
        {
            get;
        }
        /// <summary>
        /// Typed as object, so callers must cast it. A direct cast to the wrong type throws
        /// InvalidCastException, while the "as" operator yields null instead.
        /// </summary>
        object ActualObject
        {
            get;
        }

    }
    /// <summary>
    /// ParentCostCenter has the same interface type, so cost centers chain upward one parent at a
    /// time.
    /// </summary>
    internal interface ICostCenter
    {
        App.Collections.CostValues Cost
        {
            get;
        }
        ICostCenter ParentCostCenter
        {
            get;
        }
        /// <summary>
        /// Both arguments are doubles, passed state first and then rate. Swapping them still
        /// compiles.
        /// </summary>
        void UpdateCostStateAndRate(double costState, double costRate);
        double GetEffectiveCostRate();
    }
    /// <summary>
    /// Maps height to area and area to height, and gives an outline at a height as PointF values.
    /// PointF holds single-precision floats, so outline points carry less precision than the double
    /// heights passed in.
    /// </summary>
    internal interface IShapeProfile
    {
        double AreaForHeight(double height);
        double HeightForArea(double area);
        System.Drawing.PointF[] ShapeApproximationForHeight(double height);
    }
    /// <summary>
    /// Every member is a const char, and C# copies const values into each calling assembly at
    /// compile time. After changing one, rebuild all callers. The letter codes are uppercase, and
    /// char equality is case-sensitive, so 'r' does not equal CodeR.
    /// </summary>
    internal static class SymbolChars
    {
        public const char Bang = '!';
        public const char At = '@';
        public const char Equals = '=';
        public const char OpenBracket = '[';
        public const char Hash = '#';
        public const char Minus = '-';
        public const char Dollar = '$';
        public const char Percent = '%';
        public const char Ampersand = '&';
        public const char OpenParen = '(';
        public const char Tilde = '~';
        public const char Star = '*';
        public const char Semicolon = ';';
        public const char CodeR = 'R';
        public const char Underscore = '_';
        public const char Caret = '^';
        public const char LessThan = '<';
        public const char GreaterThan = '>';
        public const char CloseBracket = ']';
        public const char CodeV = 'V';
        public const char Question = '?';
        public const char CodeU = 'U';
        public const char CodeS = 'S';
        public const char CodeE = 'E';
        public const char CodeA = 'A';
        public const char CodeQ = 'Q';
        public const char Colon = ':';
    }
    internal interface ILicenseSettings
    {
        void SetLicenseBaseDirectory(string directory);
        void SetThrowIOExceptions(bool throwIOExceptions);
    }
    /// <summary>
    /// Callers that read the time through this property instead of DateTime.UtcNow can be given any
    /// implementation, including a fixed one.
    /// </summary>
    internal interface IClock
    {
        System.DateTime RightNowUTC
        {
            get;
        }

    }
    /// <summary>
    /// Unknown is -1 and None is 0, so default(SourceKind) and any field left unassigned read as
    /// None, not Unknown. The enum has 21 members in all, running from -1 to 19.
    /// </summary>
    internal enum SourceKind
    {
        Unknown = -1,
        None = 0,
        Kind1 = 1,
        Kind2 = 2,
        Kind3 = 3,
        Kind4 = 4,
        Kind5 = 5,
        Kind6 = 6,
        Kind7 = 7,
        Kind8 = 8,
        Kind9 = 9,
        Kind10 = 10,
        Kind11 = 11,
        Kind12 = 12,
        Kind13 = 13,
        Kind14 = 14,
        Kind15 = 15,
        Kind16 = 16,
        Kind17 = 17,
        Kind18 = 18,
        Kind19 = 19,
    }
}
namespace Xml
{
    /// <summary>
    /// Twenty-five members numbered 0 to 24, with Entry0 as the default value.
    /// </summary>
    internal enum ArchiveEntryKind
    {
        Entry0 = 0,
        Entry1 = 1,
        Entry2 = 2,
        Entry3 = 3,
        Entry4 = 4,
        Entry5 = 5,
        Entry6 = 6,
        Entry7 = 7,
        Entry8 = 8,
        Entry9 = 9,
        Entry10 = 10,
        Entry11 = 11,
        Entry12 = 12,
        Entry13 = 13,
        Entry14 = 14,
        Entry15 = 15,
        Entry16 = 16,
        Entry17 = 17,
        Entry18 = 18,
        Entry19 = 19,
        Entry20 = 20,
        Entry21 = 21,
        Entry22 = 22,
        Entry23 = 23,
        Entry24 = 24,
    }
    /// <summary>
    /// errorMessage is passed by ref, so the caller must assign the variable before the call. The
    /// method may leave it unchanged or replace it, and returns the yes or no answer separately as
    /// a bool.
    /// </summary>
    internal interface IRenameValidator
    {
        bool CanInteractivelyRenameTo(string newName, ref string errorMessage);
    }
    /// <summary>
    /// Entries are addressed by name. CreateEntry yields an IArchiveEntry whose OpenWriteStream
    /// receives content, OpenReadStream takes a name to read from, and AvailableStreams lists
    /// names. PrepareFromXml and WriteToXml move the store to and from XML through the standard
    /// XmlReader and XmlWriter.
    /// </summary>
    internal interface IArchiveStore
    {
        IArchiveEntry CreateEntry(string name);
        System.IO.Stream OpenReadStream(string name);
        System.Collections.Generic.IEnumerable<string> AvailableStreams
        {
            get;
        }
        bool PrepareFromXml(System.Xml.XmlReader reader);
        void WriteToXml(System.Xml.XmlWriter writer);
    }
    /// <summary>
    /// Five members numbered 0 to 4; ArchiveMode below has two, 0 and 1.
    /// </summary>
    internal enum ArchiveFormat
    {
        Format0 = 0,
        Format1 = 1,
        Format2 = 2,
        Format3 = 3,
        Format4 = 4,
    }
    internal enum ArchiveMode
    {
        Mode0 = 0,
        Mode1 = 1,
    }
    /// <summary>
    /// Uses the same ref errorMessage pattern as IRenameValidator, so callers must initialise the
    /// string before calling IsValidIdentifier. GetUniqueName produces a name from a base name
    /// passed in.
    /// </summary>
    internal interface INameValidator
    {
        bool IsValidIdentifier(string name, ref string errorMessage);
        string GetUniqueName(string baseName);
    }
    /// <summary>
    /// XML element names compare case-sensitively, so these constants must match the archive text
    /// exactly, including capitals. As const strings they are also compiled into callers.
    /// </summary>
    internal static class XmlTokens
    {
        public const string DefinitionRefTag = "DefinitionRef";
        public const string FragmentTag = "Fragment";
        public const string NameTag = "Name";
    }
    /// <summary>
    /// OpenWriteStream returns a Stream, which is IDisposable; wrapping it in a using block
    /// releases it when writing ends.
    /// </summary>
    internal interface IArchiveEntry
    {
        string Name
        {
            get;
        }
        System.IO.Stream OpenWriteStream();
    }
    /// <summary>
    /// Both values are const strings, copied into every assembly that references them at compile
    /// time.
    /// </summary>
    internal static class HostNames
    {
        public const string PipInstallerName = "DorvetecPipInstaller3";
        public const string ScriptHostName = "DorvetecScriptHost4";
    }
    /// <summary>
    /// ScriptContent and ScriptName can be set, while InitialContent is read-only. EvaluateScriptId
    /// is a nullable int, so null is a separate state from every id, including 0.
    /// </summary>
    internal interface IScriptedObject
    {
        Storage.ObjectDefinition ParentObjDef
        {
            get;
        }
        string ScriptContent
        {
            get;
            set;
        }
        string ScriptName
        {
            get;
            set;
        }
        System.Nullable<int> EvaluateScriptId
        {
            get;
            set;
        }
        string ScriptedObjectTypeName
        {
            get;
        }
        string ScriptedObjectName
        {
            get;
        }
        string InitialContent
        {
            get;
        }

    }
}
namespace ReplicationRunner
{
    /// <summary>
    /// Flag values are the powers of two 1, 2 and 4, plus None at 0, so declaration order does not
    /// matter. Combine flags with | and test them with &amp; or HasFlag. For example, Flag1 | Flag4
    /// is 5, and ToString on 5 gives "Flag1, Flag4". HasFlag(None) returns true for every value.
    /// </summary>
    [System.Flags]
    internal enum ReplicationFlags
    {
        Flag1 = 1,
        None = 0,
        Flag4 = 4,
        Flag2 = 2,
    }
    /// <summary>
    /// Nodes is an IObservable, so listeners call Subscribe and dispose the returned IDisposable to
    /// stop receiving notifications. Starting discovery is a separate call from subscribing, and
    /// the interface itself does not fix their order. The discoverer as a whole is also
    /// IDisposable.
    /// </summary>
    internal interface IReplicationDiscoverer : System.IDisposable
    {
        void StartDiscovery();
        System.IObservable<RunnerNodeNotification> Nodes
        {
            get;
        }

    }
    /// <summary>
    /// Two states; a default or zeroed value reads as Idle.
    /// </summary>
    internal enum ReplicationState
    {
        Idle = 0,
        Running = 1,
    }
    /// <summary>
    /// The leading double underscore is part of the name, so lookups by this column name must
    /// include it.
    /// </summary>
    internal static class ReplicationColumns
    {
        public const string RowIndexColumn = "__RowIndex";
    }
    /// <summary>
    /// SubmitReplication returns void, so nothing comes back from the call itself. Output reaches
    /// the caller only through the onMessage callback or the Message event. The CancellationToken
    /// lets the caller request that the submission stop.
    /// </summary>
    internal interface IReplicationRunner : System.IDisposable
    {
        void SubmitReplication(DorvetecReplicationRunnerContracts.RunReplicationRequest request, System.Threading.CancellationToken cancellationToken, object state, System.Action<ReplicationMessage> onMessage);
        int NumberOfSimultaneousReplications
        {
            get;
        }
        /// <summary>
        /// A handler stays attached until it is removed.
        /// </summary>
        event System.Action<string> Message;
    }
    /// <summary>
    /// The message is typed as object, so handlers must cast it before use.
    /// </summary>
    internal delegate void ReplicationMessageHandler(Storage.ObjectRunSpace runSpace, object message);
    /// <summary>
    /// Every member is read-only. Time values come in mixed forms: StartingTime is a DateTime,
    /// EndingTimeHours and UpdateIntervalHours are doubles whose names say hours, and WarmUpPeriod
    /// is a double whose name gives no unit.
    /// </summary>
    internal interface IReplicationContext
    {
        string ProjectName
        {
            get;
        }
        string ProjectFolder
        {
            get;
        }
        string ModelName
        {
            get;
        }
        string ExperimentName
        {
            get;
        }
        string ScenarioName
        {
            get;
        }
        int ReplicationNumber
        {
            get;
        }
        int ReplicationsRequired
        {
            get;
        }
        System.Guid ResultSetId
        {
            get;
        }
        System.DateTime ResultSetTimeStampUtc
        {
            get;
        }
        Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType ConfidenceLevel
        {
            get;
        }
        /// <summary>
        /// Both percentiles are plain ints. Nothing in this contract requires LowerPercentile to be
        /// at most UpperPercentile.
        /// </summary>
        int UpperPercentile
        {
            get;
        }
        int LowerPercentile
        {
            get;
        }
        bool IsWarningSuppressed(Localization.RuntimeWarning warning);
        System.DateTime StartingTime
        {
            get;
        }
        double EndingTimeHours
        {
            get;
        }
        double WarmUpPeriod
        {
            get;
        }
        double UpdateIntervalHours
        {
            get;
        }
        Calendars.UnitConversions UnitConversions
        {
            get;
        }

    }
    /// <summary>
    /// The client is supplied as a Func, so the discoverer can create as many clients as it needs
    /// by calling it. log is a plain string sink.
    /// </summary>
    internal interface IReplicationDiscovererFactory
    {
        IReplicationDiscoverer CreateDiscoverer(App.Experiments.ReplicationRunner2 runner, System.Func<DorvetecReplicationRunnerContracts.IExternalReplicationRunnerNodeClient> clientFactory, System.Action<string> log);
    }
}
namespace Steps2
{
    /// <summary>
    /// A read-only set of strings plus a unit type. ResultsDataSource and ResultsFullDataSource are
    /// separate members, so callers choose which of the two to read.
    /// </summary>
    internal interface IResultsDescriptor
    {
        Dorvetec.DorvetecEnums.UnitType UnitType
        {
            get;
        }
        string ResultsObjectType
        {
            get;
        }
        string ResultsObjectName
        {
            get;
        }
        string ResultsDataSource
        {
            get;
        }
        string ResultsFullDataSource
        {
            get;
        }
        string ResultsCategory
        {
            get;
        }
        string ResultsDataItem
        {
            get;
        }
        string LoggingDisplayCategory
        {
            get;
        }
        bool IsDefaultedResultsDataItem
        {
            get;
        }

    }
    /// <summary>
    /// Disposing the container ends its use. StreamStore exposes its named entries, and
    /// OpenMainStream returns one Stream apart from them.
    /// </summary>
    internal interface IContainer : System.IDisposable
    {
        Xml.IArchiveStore StreamStore
        {
            get;
        }
        System.IO.Stream OpenMainStream();
    }
    /// <summary>
    /// Three opening modes take a Stream, and only the write mode takes a ContainerSigning choice.
    /// VerifyContainer's errorMessage is an out parameter, so the callee must assign it on every
    /// return path and the caller need not initialise it.
    /// </summary>
    internal interface IContainerFactory
    {
        IContainer OpenContainerForRead(System.IO.Stream stream);
        IContainer OpenContainerForWrite(System.IO.Stream stream, ContainerSigning signing);
        IContainer OpenContainerForQuery(System.IO.Stream stream);
        bool VerifyContainer(System.IO.Stream stream, out string errorMessage);
        bool SigningPreferred
        {
            get;
        }

    }
    /// <summary>
    /// ReadOnly is 0 and so is the default; in ContainerSigning below, Unsigned is 0 and likewise
    /// the default.
    /// </summary>
    internal enum ContainerAccess
    {
        ReadOnly = 0,
        ReadWrite = 1,
    }
    internal enum ContainerSigning
    {
        Unsigned = 0,
        Signed = 1,
    }
    /// <summary>
    /// Chooses the factory from a file name alone; opening a container then goes through the
    /// returned IContainerFactory.
    /// </summary>
    internal interface IContainerFactoryResolver
    {
        IContainerFactory GetFactoryForFileName(string fileName);
    }
}
namespace Allocation
{
    internal static class MaterialDefaults
    {
        public const int DefaultPrecision = 15;
        public const string NoneLabel = "<none>";
        public const string NoneLabelAlt = "<none>";
        public const string NoneLabelShort = "<none>";
        public const string NoneLabelMinor = "<none>";
        public const string NoneLabelExtra = "<none>";
        public const string UnspecifiedLabel = "<unspecified>";
        public const string UnspecifiedLabelAlt = "<unspecified>";
    }
    /// <summary>
    /// WithStartEndTime returns TSelf, so callers get a value of the implementer's own type back
    /// without a cast. No constraint ties TSelf to the implementing type, and nothing here requires
    /// StartTime to be at or before EndTime.
    /// </summary>
    internal interface ITimeSpan<TSelf>
    {
        System.DateTime StartTime
        {
            get;
        }
        System.DateTime EndTime
        {
            get;
        }
        TSelf WithStartEndTime(System.DateTime startTime, System.DateTime endTime);
    }
    /// <summary>
    /// Quantity, QuantityAllocated and QuantityRemaining are read-only, while
    /// QuantityRemainingMultiplier and the backorder fields can be set. CanComplete is settable but
    /// IsCompleted is read-only. Handlers of QuantityAllocatedChanged and Completed stay attached
    /// until removed.
    /// </summary>
    internal interface IMaterialRequirement
    {
        Definitions.TokenRunSpace2 Requirement
        {
            get;
        }
        Storage.ObjectRunSpace RequirementRunSpace
        {
            get;
        }
        Dorvetec.DorvetecEnums.ConstraintScope ConstraintScope
        {
            get;
        }
        App.Inventory.InventoryRunSpace MaterialRunSpace
        {
            get;
        }
        Textures.FixedObjectRunSpace SiteObjectRunSpace
        {
            get;
        }
        App.Inventory.BillOfMaterialsGroupRunSpace BillOfMaterialsGroupRunSpace
        {
            get;
        }
        App.Inventory.BillOfMaterialsRunSpace BillOfMaterialsRunSpace
        {
            get;
        }
        string RequirementName
        {
            get;
        }
        string RequirementDescription
        {
            get;
        }
        BomGroupQuantityRange AlternativeBOM
        {
            get;
        }
        ComponentQuantityRange BOMComponent
        {
            get;
        }
        ReservationKey StockKey
        {
            get;
        }
        bool StockReservationExists();
        double Quantity
        {
            get;
        }
        double QuantityAllocated
        {
            get;
        }
        event System.EventHandler<QuantityEventArgs> QuantityAllocatedChanged;
        double QuantityRemaining
        {
            get;
        }
        double QuantityRemainingMultiplier
        {
            get;
            set;
        }
        bool NotifiedNewDemandOrder
        {
            get;
            set;
        }
        bool CheckedAllowBackorderPolicy
        {
            get;
            set;
        }
        bool IsBackordered
        {
            get;
            set;
        }
        double QuantityBackordered
        {
            get;
            set;
        }
        AllocationTracker StockAvailability
        {
            get;
        }
        /// <summary>
        /// A nullable bool holds three states: null, true and false. Code must not treat null as
        /// false.
        /// </summary>
        System.Nullable<bool> StockAvailabilityCheckResult
        {
            get;
            set;
        }
        bool CanComplete
        {
            get;
            set;
        }
        bool IsCompleted
        {
            get;
        }
        event System.EventHandler Completed;
        int RepeatGroupRowIndex
        {
            get;
        }
        int ListIndex
        {
            get;
            set;
        }

    }
}
namespace Constraints
{
    /// <summary>
    /// Each query takes an ElementRunSpace, so validity, items, count, first and last are all asked
    /// for a given run space. Items come back as ExpressionValue.
    /// </summary>
    internal interface ITableSource
    {
        string Name
        {
            get;
        }
        Dorvetec.ExpressionResultType ExpressionResultTypeHint
        {
            get;
        }
        Dorvetec.ElementIconIndex ElementIconIndex
        {
            get;
        }
        bool IsValid(LogExpressions.ElementRunSpace runSpace);
        System.Collections.Generic.IEnumerable<Expressions2.ExpressionValue> GetItems(LogExpressions.ElementRunSpace runSpace);
        Expressions2.ExpressionValue GetFirstItem(LogExpressions.ElementRunSpace runSpace);
        Expressions2.ExpressionValue GetLastItem(LogExpressions.ElementRunSpace runSpace);
        int GetItemCount(LogExpressions.ElementRunSpace runSpace);
    }
    /// <summary>
    /// Tables and columns are addressed by name and rows by int index. The Try methods return a
    /// bool, while RemoveTableColumn, ClearTable, ClearAllColumnValues, SetValueAt, InsertRowAt and
    /// RemoveRowAt return nothing. The store is IDisposable.
    /// </summary>
    internal interface ITableStore : System.IDisposable
    {
        bool TryCreateTable(string tableName, ColumnDefinition[] columns);
        bool TryRemoveTable(string tableName);
        bool TryRenameTable(string oldName, string newName);
        bool TryAddTableColumn(string tableName, string columnName, System.Type columnType);
        void RemoveTableColumn(string tableName, string columnName);
        bool TryRenameTableColumn(string tableName, string oldColumnName, string newColumnName);
        void NotifyTableColumnOrderChanged(string tableName, ColumnDefinition[] columns);
        void ClearTable(string tableName);
        void ClearAllColumnValues(string tableName, string columnName);
        /// <summary>
        /// The caller supplies both the column-name array and the values array. Arrays are
        /// reference types, so the store can write into the caller's values array.
        /// </summary>
        bool TryGetValuesAt(string tableName, int rowIndex, string[] columnNames, object[] values);
        /// <summary>
        /// Columns are passed as a Func, so the caller's column list is built only if the store
        /// invokes it.
        /// </summary>
        object GetValueAt(string tableName, int rowIndex, int columnIndex, System.Func<ColumnDefinition[]> getColumns);
        void SetValueAt(string tableName, string columnName, int rowIndex, object value);
        void InsertRowAt(string tableName, int rowIndex);
        void RemoveRowAt(string tableName, int rowIndex);
        /// <summary>
        /// getRow has the same (row index, object array) shape as TryGetValuesAt, and the method
        /// returns an int.
        /// </summary>
        int AddOrUpdateRows(string tableName, ColumnDefinition[] columns, int rowCount, TableRowPredicate getRow);
        void WriteTo(System.IO.Stream stream);
        object ConvertValueToType(object value, System.Type requestedType);
        int GetTableCount(string tableName);
    }
    /// <summary>
    /// Stores come either empty or read from a Stream. The factory and each store it creates are
    /// IDisposable separately.
    /// </summary>
    internal interface ITableStoreFactory : System.IDisposable
    {
        ITableStore CreateTempDbStore();
        ITableStore CreateTempDbStoreFromStream(System.IO.Stream stream);
        string PreferredFileExtension
        {
            get;
        }

    }
    /// <summary>
    /// Two lookups share an object key. Results are typed as object, and CacheValueType reports a
    /// System.Type at runtime for callers to check or cast against.
    /// </summary>
    internal interface ICacheProvider
    {
        object GetInteractive(object key);
        object GetPlanning(object key);
        string InteractiveCacheInfo
        {
            get;
            set;
        }
        string PlanningCacheInfo
        {
            get;
            set;
        }
        System.Type CacheValueType
        {
            get;
        }

    }
    internal delegate void TableRowHandler(CalendarEvent calendarEvent);
    /// <summary>
    /// Three members, 0 to 2; TableEventKind below has two.
    /// </summary>
    internal enum TableChangeKind
    {
        Change0 = 0,
        Change1 = 1,
        Change2 = 2,
    }
    internal enum TableEventKind
    {
        Event0 = 0,
        Event1 = 1,
    }
    /// <summary>
    /// ClearBreakpoint returns a ComponentPair, and RestoreBreakpoint accepts one. The matching
    /// types let a caller keep the cleared value and hand it back later.
    /// </summary>
    internal interface IBreakpointHost
    {
        void SetBreakpoint();
        ComponentPair ClearBreakpoint();
        void RestoreBreakpoint(ComponentPair state);
        void OnBreakpointChanged();
        Properties2.BreakpointItem Breakpoint
        {
            get;
        }
        [System.Runtime.CompilerServices.SpecialName]
        string GetDisplayName();
        [System.Runtime.CompilerServices.SpecialName]
        App.Experiments.ModelSession GetModelSession();
    }
    /// <summary>
    /// Takes a row index and an object array, and returns a bool.
    /// </summary>
    internal delegate bool TableRowPredicate(int rowIndex, object[] values);
    /// <summary>
    /// A struct that holds only zero-based constants from 0 to 5. It has no fields, yet "new
    /// TableColumnIndex()" still compiles.
    /// </summary>
    internal struct TableColumnIndex
    {
        public const int Column0 = 0;
        public const int Column1 = 1;
        public const int Column2 = 2;
        public const int Column3 = 3;
        public const int Column4 = 4;
        public const int Column5 = 5;
    }
    internal enum TableOption
    {
        Option0 = 0,
        Option1 = 1,
    }
    /// <summary>
    /// Works in both directions: from a name to a definition, and from a definition to its
    /// reference name.
    /// </summary>
    internal interface IDefinitionLookup
    {
        Storage.ObjectDefinition GetDefinitionByName(string name);
        string GetReferenceNameForDefinition(Storage.ObjectDefinition definition);
    }
}
namespace PropertyGrid2
{
    /// <summary>
    /// Providers can be reached by position through the indexer or looked up by Guid.
    /// </summary>
    internal interface IGridDataProviderList
    {
        int Count
        {
            get;
        }
        GalteZa.Extensions.IGridDataProvider this[int index] { get; }
        GalteZa.Extensions.IGridDataProvider GetGridDataProviderFor(System.Guid id);
    }
    /// <summary>
    /// Both names start with an underscore; lookups must match them exactly.
    /// </summary>
    internal static class GridColumnNames
    {
        public const string PlanValueColumn = "_PlanValue";
        public const string InteractiveValueColumn = "_InteractiveValue";
    }
    /// <summary>
    /// GetGridPropertyItemList takes a TreeItemList and returns a TreeItemList, so the call can be
    /// chained.
    /// </summary>
    internal interface IGridObject
    {
        string GetGridObjectClassName();
        string GetGridObjectDescription();
        string GetGridObjectInstanceName();
        PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList items, Bindings.ObjectDefinition propertyBagDefinition);
    }
    internal interface IOwnedByBag
    {
        bool IsOwnedBy(Bindings.ObjectDefinition definition);
    }
    internal interface ISchemaNotifier
    {
        event System.EventHandler SchemaChanged;
        event System.EventHandler RowsCleared;
    }
    /// <summary>
    /// Values travel as object, and PropertyType gives their System.Type at runtime.
    /// ValidateProperty uses a ref errorMessage, so callers assign the string before the call.
    /// </summary>
    internal interface IGridPropertyItem
    {
        void SetProperty(object value);
        object GetProperty();
        bool ValidateProperty(object value, ref string errorMessage);
        bool HasValidator();
        System.Type PropertyType
        {
            get;
        }
        bool IsVisible();
        bool IsEnabled();
        void SetEnabled(bool enabled);
        System.Drawing.Color GetColor();
        int ImageIndex();
        string[] DisplayedValuesNeeded();
        string ErrorText
        {
            get;
        }
        IGridObjectCollection GetChildren();
    }
    internal interface IGridPropertyItemProvider
    {
        PropertyGrid.TreeItemList GetGridPropertyItemList(PropertyGrid.TreeItemList items, Bindings.ObjectDefinition propertyBagDefinition);
    }
    /// <summary>
    /// RemoveObjectForProperty returns an object, and RestoreObjectForProperty takes that type
    /// together with a name and returns a string. A caller can therefore hold the removed object
    /// and pass it back.
    /// </summary>
    internal interface INamedObjectFactory
    {
        string CreationType
        {
            get;
        }
        string CreateObjectForProperty(string initialName);
        string NextName
        {
            get;
        }
        object ObjectReferenced
        {
            get;
        }
        object RemoveObjectForProperty(string name);
        string RestoreObjectForProperty(string initialName, object removedObject);
        bool CanCreate
        {
            get;
        }
        Hosting.ElementDefinition ValidatingDefinition
        {
            get;
        }

    }
    internal interface IRestorableProperty
    {
        object SetRestorableProperty(object owner, object value);
    }
    internal interface IFileDialogSettings
    {
        GridValueKind Type
        {
            get;
        }
        string InitialDirectory
        {
            get;
        }
        string Filter
        {
            get;
        }

    }
    internal interface IXmlSchemaProvider
    {
        GridObjectInfo GetXmlAndTargetXsd();
    }
    /// <summary>
    /// Generic form of the ref errorMessage validator shape: it returns a bool, and the caller must
    /// assign errorMessage first.
    /// </summary>
    internal delegate bool NameValidatorHandler<T>(T value, ref string errorMessage);
    /// <summary>
    /// A mutable struct with public fields. default(ReferenceValue) has a null ReferenceName and a
    /// ReferenceKind of Mode0.
    /// </summary>
    internal struct ReferenceValue
    {
        public string ReferenceName;
        public GridEditMode ReferenceKind;
    }
    internal interface IParentReferenceSource
    {
        bool CanReferenceParent
        {
            get;
        }
        ReferenceValue[] ReferenceValuesNeeded();
    }
    /// <summary>
    /// Same shape as IGridDataProviderList, with access by position or by Guid;
    /// IGridDataImporterList below repeats it.
    /// </summary>
    internal interface IGridDataExporterList
    {
        int Count
        {
            get;
        }
        GalteZa.Extensions.IGridDataExporterDefinition this[int index] { get; }
        GalteZa.Extensions.IGridDataExporterDefinition GetGridDataExporterFor(System.Guid id);
    }
    internal interface IGridDataImporterList
    {
        int Count
        {
            get;
        }
        GalteZa.Extensions.IGridDataImporterDefinition this[int index] { get; }
        GalteZa.Extensions.IGridDataImporterDefinition GetGridDataImporterFor(System.Guid id);
    }
    internal interface IReselectNotifier
    {
        event System.Action<IGridObject> Reselect;
    }
    internal interface IGridItemPropertySource
    {
        PropertyGrid.TreeItem GetGridItemProperties(Bindings.ContextFlags flags);
        void AlternateGetGridItemProperties(Bindings.ContextFlags flags, PropertyGrid.TreeItemList items);
        string[] GetListValues();
    }
    /// <summary>
    /// Insert and Remove each take an object state and return an object. Rows are addressed by
    /// zero-based index, and Swap takes two indices. Insertions, removals and swaps are each
    /// announced through their own event.
    /// </summary>
    internal interface IGridObjectCollection : System.Collections.Generic.IEnumerable<IGridObject>, System.Collections.IEnumerable
    {
        IGridObject AddNew();
        object Insert(int index, IGridObject item, object state);
        object Remove(IGridObject item, object state);
        void Swap(int firstIndex, int secondIndex);
        int Count
        {
            get;
        }
        string CollectionNameFormat
        {
            get;
        }
        event System.EventHandler CollectionNameChanged;
        IGridObject this[int index] { get; }
        void FinishEdits();
        bool CanAdd
        {
            get;
        }
        bool CanRemove
        {
            get;
        }
        object KeyObject
        {
            get;
        }
        event System.EventHandler Deleted;
        event System.EventHandler<RowInsertedEventArgs> RowInserted;
        event System.EventHandler<RowRemovedEventArgs> RowRemoved;
        event System.EventHandler<RowsSwappedEventArgs> RowsSwapped;
    }
    /// <summary>
    /// NoRow is -1 and FirstRow is 0, so a test for index &gt;= 0 separates real rows from the
    /// no-row sentinel.
    /// </summary>
    internal static class GridRowFlags
    {
        public const int NoRow = -1;
        public const int FirstRow = 0;
        public const int SecondRow = 1;
        public const int ThirdRow = 2;
    }
    internal interface ISubordinateGridObjects
    {
        IGridObject[] SubordinatePropertyGridObjects
        {
            get;
        }

    }
    internal interface IDefaultValueCheck
    {
        bool IsDefaultValue(Bindings.ContextFlags flags);
    }
    internal interface IReferencedObjects
    {
        System.Collections.Generic.IEnumerable<IGridObject> ReferencedObjects
        {
            get;
        }

    }
    /// <summary>
    /// Three members, 0 to 2; GridEditMode below has the same numbering.
    /// </summary>
    internal enum GridValueKind
    {
        Kind0 = 0,
        Kind1 = 1,
        Kind2 = 2,
    }
    internal interface IFlagged
    {
        [System.Runtime.CompilerServices.SpecialName]
        bool IsFlagged();
    }
    internal enum GridEditMode
    {
        Mode0 = 0,
        Mode1 = 1,
        Mode2 = 2,
    }
    internal interface IPropertyResolver
    {
        Properties2.PropertyInstance Resolve();
    }
}
namespace AllocationModel
{
    /// <summary>
    /// Two members, 0 and 1, with Kind0 as the default value.
    /// </summary>
    internal enum FactoryKind
    {
        Kind0 = 0,
        Kind1 = 1,
    }
    /// <summary>
    /// Same signature as Func&lt;string, PropertyDefinition&gt;, which FactoryEntry uses. Distinct
    /// delegate types are not assignment-compatible, so one must be wrapped, for example with new
    /// FactoryDelegate(f.Invoke).
    /// </summary>
    internal delegate Properties2.PropertyDefinition FactoryDelegate(string name);
    /// <summary>
    /// The list holds FactoryEntry structs, so factories[i].EntryName = x does not compile. Copy
    /// the element, change the copy, then assign it back.
    /// </summary>
    internal interface IFactoryList
    {
        System.Collections.Generic.List<FactoryEntry> Factories
        {
            get;
        }

    }
    internal interface IValueLookup
    {
        string[] GetValuesUnder(Storage.ObjectDefinition definition);
    }
    internal enum FactoryOption
    {
        Option0 = 0,
        Option1 = 1,
        Option2 = 2,
    }
    internal enum FactoryMode
    {
        Mode0 = 0,
        Mode1 = 1,
    }
    internal enum FactoryStage
    {
        Stage0 = 0,
        Stage1 = 1,
    }
    /// <summary>
    /// default(FactoryEntry) has a null EntryCreator, and invoking it throws
    /// NullReferenceException.
    /// </summary>
    internal struct FactoryEntry
    {
        public string EntryName;
        public System.Func<string, Properties2.PropertyDefinition> EntryCreator;
    }
    /// <summary>
    /// Fifteen members numbered 0 to 14, with Code0 as the default value.
    /// </summary>
    internal enum FactoryCode
    {
        Code0 = 0,
        Code1 = 1,
        Code2 = 2,
        Code3 = 3,
        Code4 = 4,
        Code5 = 5,
        Code6 = 6,
        Code7 = 7,
        Code8 = 8,
        Code9 = 9,
        Code10 = 10,
        Code11 = 11,
        Code12 = 12,
        Code13 = 13,
        Code14 = 14,
    }
    internal enum FactoryFlag
    {
        Flag0 = 0,
        Flag1 = 1,
    }
}
namespace Descriptors
{
    /// <summary>
    /// The overloads differ only by an extra category string after dataSource. Both carry several
    /// adjacent string parameters, so swapped string arguments still compile.
    /// </summary>
    internal interface IStatisticsArchive
    {
        void ReportStatistic(string objectType, string objectName, string dataSource, IStatisticsSourceProvider sourceProvider, double value, string contextDataSource, StatisticsMode mode, Dorvetec.DorvetecEnums.UnitType unitType);
        void ReportStatistic(string objectType, string objectName, string dataSource, string category, IStatisticsSourceProvider sourceProvider, double value, string contextDataSource, StatisticsMode mode, Dorvetec.DorvetecEnums.UnitType unitType);
        void SetScenario(GalteZa.IScenario scenario);
    }
    /// <summary>
    /// GetUnitsFor returns an int for each UnitType.
    /// </summary>
    internal interface IStatisticsSettings
    {
        int GetUnitsFor(Dorvetec.DorvetecEnums.UnitType unitType);
        Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType ConfidenceLevel
        {
            get;
        }
        Calendars.UnitConversions UnitConversions
        {
            get;
        }

    }
    /// <summary>
    /// Returned by value from GetStatisticsDataSourceInfo. Changing the returned copy's fields
    /// leaves the provider's data untouched.
    /// </summary>
    internal struct StatisticsSourceInfo
    {
        public string SourceName;
        public string SourceDescription;
        public string SourceCategory;
        public string SourceUnit;
    }
    internal enum StatisticsOption
    {
        Option0 = 0,
        Option1 = 1,
    }
    internal enum StatisticsMode
    {
        Mode0 = 0,
        Mode1 = 1,
        Mode2 = 2,
    }
    internal interface IStatisticsArchiveFactory
    {
        IStatisticsArchive CreateArchive(string name, int index);
    }
    internal interface IStatisticsSourceProvider
    {
        StatisticsSourceInfo GetStatisticsDataSourceInfo(string dataSource);
    }
    internal enum StatisticsLevel
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
    }
    internal enum StatisticsScope
    {
        Scope0 = 0,
        Scope1 = 1,
        Scope2 = 2,
    }
    internal enum StatisticsFormat
    {
        Format0 = 0,
        Format1 = 1,
    }
}
namespace App.Geometry
{
    /// <summary>
    /// ClearSeries returns an IPositionable, and SetEndpoint accepts one. A value obtained from one
    /// can be passed to the other.
    /// </summary>
    internal interface IVisualTransform
    {
        void SetToggleState(bool state);
        void MoveTo(DorvetecTypes.Vector3 position);
        void LinkEndpoint();
        [System.Runtime.CompilerServices.SpecialName]
        IPositionable ClearSeries();
        [System.Runtime.CompilerServices.SpecialName]
        void SetEndpoint(IPositionable endpoint);
        void SetHighlighted(bool highlighted);
    }
    internal enum VisualKind
    {
        Kind0 = 0,
        Kind1 = 1,
        Kind2 = 2,
    }
    internal interface IVisualMover
    {
        void MoveBy(DorvetecTypes.Vector3 offset);
        void Commit();
        void Reset();
    }
    internal interface IVisualImage
    {
        [System.Runtime.CompilerServices.SpecialName]
        System.Drawing.Image GetImage();
        [System.Runtime.CompilerServices.SpecialName]
        string GetImageName();
    }
    internal enum VisualSide
    {
        Front = 0,
        Back = 1,
    }
    /// <summary>
    /// Weight is a plain double, and nothing here restricts its range.
    /// </summary>
    internal struct MaterialLayer
    {
        public DorvetecTypes.IMaterial Material;
        public double Weight;
    }
    /// <summary>
    /// The time-zone offset is a plain double. SetCoordinates takes latitude then longitude, both
    /// doubles, so swapped arguments still compile.
    /// </summary>
    internal interface ISkySettings
    {
        [System.Runtime.CompilerServices.SpecialName]
        EvlaRex.SkyType GetSkyType();
        [System.Runtime.CompilerServices.SpecialName]
        void SetSkyType(EvlaRex.SkyType skyType);
        void SetSkyMaterial(DorvetecTypes.IMaterial material);
        void SetTimeOfDay(System.DateTime time, double timeZoneOffset);
        [System.Runtime.CompilerServices.SpecialName]
        double GetBrightness();
        [System.Runtime.CompilerServices.SpecialName]
        void SetBrightness(double brightness);
        [System.Runtime.CompilerServices.SpecialName]
        bool IsEnabled();
        [System.Runtime.CompilerServices.SpecialName]
        void SetEnabled(bool enabled);
        void SetCoordinates(double latitude, double longitude);
    }
    internal interface IVisualPlacement
    {
        [System.Runtime.CompilerServices.SpecialName]
        BasemapConfig GetBasemapConfig();
        [System.Runtime.CompilerServices.SpecialName]
        void SetBasemapConfig(BasemapConfig config);
        void SetProjection(Expressions2.MercatorProjection projection);
    }
    /// <summary>
    /// The CreateMaterial overloads differ by argument count: a colour, one texture, four textures
    /// or six textures. CreateTexturedMaterial has the same single-texture signature, so it needs
    /// its own name to coexist with CreateMaterial(ITextureSource).
    /// </summary>
    internal interface IMaterialFactory
    {
        DorvetecTypes.IMaterial CreateMaterial(System.Drawing.Color color);
        DorvetecTypes.IMaterial CreateMaterial(DorvetecTypes.ITextureSource texture);
        DorvetecTypes.IMaterial CreateMaterial(DorvetecTypes.ITextureSource texture1, DorvetecTypes.ITextureSource texture2, DorvetecTypes.ITextureSource texture3, DorvetecTypes.ITextureSource texture4, DorvetecTypes.ITextureSource texture5, DorvetecTypes.ITextureSource texture6);
        DorvetecTypes.IMaterial CreateTexturedMaterial(DorvetecTypes.ITextureSource texture);
        DorvetecTypes.IMaterial CreateMaterial(DorvetecTypes.ITextureSource texture1, DorvetecTypes.ITextureSource texture2, DorvetecTypes.ITextureSource texture3, DorvetecTypes.ITextureSource texture4);
    }
    internal enum MaterialChannel
    {
        Channel0 = 0,
        Channel1 = 1,
    }
    internal interface ITextureLibrary
    {
        [System.Runtime.CompilerServices.SpecialName]
        string[] GetTextureNames();
        [System.Runtime.CompilerServices.SpecialName]
        string GetTextureName();
        IDisplayHandler FindHandler(string name, IObjectFilter filter);
    }
    internal interface IVisualLookup
    {
        IDisplayHandler FindVisual(Decorations.IDoubleSetter setter);
    }
    internal interface IVisualAssigner
    {
        void AssignVisual(PropertyGrid2.IGridObject[] objects, Storage.ObjectDefinition definition);
    }
    /// <summary>
    /// Offset takes a vector plus a ModeKind, while Position is read-only, so position changes go
    /// through Offset.
    /// </summary>
    internal interface IPositionable
    {
        void Offset(DorvetecTypes.Vector3 offset, ModeKind mode);
        DorvetecTypes.Vector3 Position
        {
            get;
        }

    }
    internal interface IRotationHandle
    {
        object RotationEffectsHandle
        {
            get;
            set;
        }

    }
    internal enum VisualAlignment
    {
        Alignment0 = 0,
        Alignment1 = 1,
        Alignment2 = 2,
    }
    internal interface IVisualToggle
    {
        void SetVisible(bool visible);
    }
    internal interface IVisualEvents
    {
        event System.EventHandler VisualChanged;
    }
    /// <summary>
    /// The session is IDisposable. Its tag is an untyped object that callers cast on retrieval.
    /// </summary>
    internal interface IVisualSession : System.IDisposable
    {
        void MoveTo(DorvetecTypes.Vector3 position);
        void Attach(IVisualTransform transform);
        [System.Runtime.CompilerServices.SpecialName]
        object GetTag();
        [System.Runtime.CompilerServices.SpecialName]
        void SetTag(object tag);
    }
    internal interface IVisualLabel
    {
        [System.Runtime.CompilerServices.SpecialName]
        string GetText();
        [System.Runtime.CompilerServices.SpecialName]
        void SetText(string text);
        void SetOffset(double x, double y);
    }
    internal interface IVisualCollection
    {
        [System.Runtime.CompilerServices.SpecialName]
        System.Collections.Generic.IEnumerable<IVisualImage> GetImages();
    }
    internal interface IVisualStyle
    {
        [System.Runtime.CompilerServices.SpecialName]
        string GetStyleName();
        [System.Runtime.CompilerServices.SpecialName]
        void SetStyleName(string styleName);
        [System.Runtime.CompilerServices.SpecialName]
        double GetOpacity();
        [System.Runtime.CompilerServices.SpecialName]
        void SetOpacity(double opacity);
        [System.Runtime.CompilerServices.SpecialName]
        bool IsVisible();
        [System.Runtime.CompilerServices.SpecialName]
        void SetVisible(bool visible);
    }
    /// <summary>
    /// The value travels as object in both directions, so callers cast what GetValue returns.
    /// </summary>
    internal interface IVisualValue
    {
        [System.Runtime.CompilerServices.SpecialName]
        object GetValue();
        [System.Runtime.CompilerServices.SpecialName]
        void SetValue(object value);
    }
}
