/*
 * Holds one expression result as a tagged union: ResultType names the kind, and the payload sits
 * in number, location, or the shared object slot value. Constructors and implicit conversions wrap
 * numbers, strings, locations and the various reference types, and the Get methods unwrap them.
 * Where allowed, the Get methods give null or an empty list for Nothing and Any; otherwise they
 * throw a ReportFailedException that quotes the stored value. Equality, hashing and the ordering
 * operators dispatch on ResultType and treat Nothing and any reference kind with a null payload as
 * one empty value. ResolveRowRun and ResolveElement turn row references into argument scopes or
 * loaded row elements.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Schedules;
using Localization;
using AddInLoading;
using Allocation;
using PropertyGrid;
using Properties;
using Support;
using Calendars;
using LogExpressions;
using Dorvetec;
using Storage;
using ResolvedReference = Localization.ResolvedReference;
using ExecutionContext = Calendars.ExecutionContext;

namespace Expressions2 {
    /// <summary>
    /// Every field is readonly and assigned only in constructors, so a value never changes after
    /// creation. Reference payloads are stored as given and shared between copies.
    /// </summary>
    internal struct ExpressionValue : IEquatable<ExpressionValue> {
        /// <summary>
        /// These are kind-only values: each has a null payload, a zero number and an undefined
        /// location. Because the payload is null, each reference kind here counts as empty, so
        /// ElementValue == NothingValue is true through the empty rule in Equals. Any is not empty
        /// and equals only another Any.
        /// </summary>
        public static readonly ExpressionValue Any = new ExpressionValue(ExpressionResultType.Any);
        public static readonly ExpressionValue NothingValue = new ExpressionValue(ExpressionResultType.Nothing);
        public static readonly ExpressionValue ElementValue = new ExpressionValue(ExpressionResultType.ElementReference);
        public static readonly ExpressionValue ScheduleValue = new ExpressionValue(ExpressionResultType.ScheduleReference);
        public static readonly ExpressionValue TaskValue = new ExpressionValue(ExpressionResultType.TaskReference);
        public static readonly ExpressionValue TableRowValue = new ExpressionValue(ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference);
        public static readonly ExpressionValue ExplicitRowValue = new ExpressionValue(ExpressionResultType.ExplicitRowReference);
        /// <summary>
        /// This discriminator decides which of number, value or location is meaningful; every
        /// getter, comparison and ToString switches on it.
        /// </summary>
        public readonly ExpressionResultType ResultType;
        /// <summary>
        /// Payload for Number only. It stays 0 for every other kind, which is what GetNumber
        /// returns for Any.
        /// </summary>
        private readonly double number;
        /// <summary>
        /// Shared payload slot for strings and all reference kinds. The As helpers recover it with
        /// a type test, so a payload of the wrong class yields null rather than an exception. Lists
        /// are stored wrapped in a ListBox.
        /// </summary>
        private readonly object value;
        /// <summary>
        /// Payload for Location only. Every other constructor sets LocationData.Undefined, which
        /// GetHashCode checks so it can skip the location.
        /// </summary>
        private readonly LocationData location;
        /// <summary>
        /// Placeholder text used only in type-mismatch messages; ToString uses
        /// ReferenceNames.NothingKeyword instead.
        /// </summary>
        private const string NothingText = "[Nothing]";

        #region construction
        /// <summary>
        /// Creates a value that carries only a kind and no payload. The static kind-only values use
        /// it, as does any Any or Nothing value.
        /// </summary>
        public ExpressionValue(ExpressionResultType type) {
            number = 0;
            value = null;
            location = LocationData.Undefined;
            ResultType = type;
        }
        public ExpressionValue(double number) {
            this.number = number;
            value = null;
            location = LocationData.Undefined;
            ResultType = ExpressionResultType.Number;
        }
        /// <summary>
        /// A null string is stored as string.Empty, and this is the only constructor that produces
        /// the String kind, so a String value never holds null. An empty string is still not an
        /// empty value: IsEmpty returns false for it.
        /// </summary>
        public ExpressionValue(string str) {
            number = 0;
            value = str ?? string.Empty;
            location = LocationData.Undefined;
            ResultType = ExpressionResultType.String;
        }
        /// <summary>
        /// Each reference constructor stores the object as given, including null. A null argument
        /// therefore produces a value of that kind which IsEmpty reports as empty and which equals
        /// NothingValue.
        /// </summary>
        public ExpressionValue(ElementRunSpace element) {
            number = 0;
            value = element;
            location = LocationData.Undefined;
            ResultType = ExpressionResultType.ElementReference;
        }
        public ExpressionValue(LocationData location) {
            number = 0;
            value = null;
            this.location = location;
            ResultType = ExpressionResultType.Location;
        }
        /// <summary>
        /// Builds a LocationData from the three coordinates and delegates, so the result kind is
        /// Location.
        /// </summary>
        public ExpressionValue(double x, double y, double z) : this(new LocationData(x, y, z)) { }
        /// <summary>
        /// The list is wrapped in a ListBox so that list payloads can be recognized by their type
        /// in the object slot, as GetHashCode does with value is ListBox.
        /// </summary>
        public ExpressionValue(ListReference2 list) {
            number = 0;
            value = new ListBox(list);
            location = LocationData.Undefined;
            ResultType = ExpressionResultType.ListReference;
        }
        public ExpressionValue(TaskSchedule schedule) {
            number = 0;
            value = schedule;
            location = LocationData.Undefined;
            ResultType = ExpressionResultType.ScheduleReference;
        }
        public ExpressionValue(TaskNode task) {
            number = 0;
            value = task;
            location = LocationData.Undefined;
            ResultType = ExpressionResultType.TaskReference;
        }
        public ExpressionValue(LotAllocation stockorder) {
            number = 0;
            value = stockorder;
            location = LocationData.Undefined;
            ResultType = ExpressionResultType.StockReplenishmentOrderReference;
        }
        public ExpressionValue(ResolvedReference tableOrRepeatGroupOrImplicitRow) {
            number = 0;
            value = tableOrRepeatGroupOrImplicitRow;
            location = LocationData.Undefined;
            ResultType = ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference;
        }
        public ExpressionValue(ExpressionRowSetRowReference explicitRow) {
            number = 0;
            value = explicitRow;
            location = LocationData.Undefined;
            ResultType = ExpressionResultType.ExplicitRowReference;
        }
        public ExpressionValue(StockRequirement stockRequirement) {
            number = 0;
            value = stockRequirement;
            location = LocationData.Undefined;
            ResultType = ExpressionResultType.StockRequirementReference;
        }
        public ExpressionValue(StockReservation2 inventoryStockReservation) {
            number = 0;
            value = inventoryStockReservation;
            location = LocationData.Undefined;
            ResultType = ExpressionResultType.InventoryStockReservationReference;
        }
        public ExpressionValue(StockReservation storageStockReservation) {
            number = 0;
            value = storageStockReservation;
            location = LocationData.Undefined;
            ResultType = ExpressionResultType.StorageStockReservationReference;
        }
        #endregion
        #region conversion
        /// <summary>
        /// Each As helper is a plain type test on value. It returns null when the payload is absent
        /// or belongs to another class, and it does not throw.
        /// </summary>
        [SpecialName]
        private string AsString() {
            return (value as string);
        }
        [SpecialName]
        private ElementRunSpace AsElement() {
            return (value as ElementRunSpace);
        }
        [SpecialName]
        private TaskSchedule AsSchedule() {
            return (value as TaskSchedule);
        }
        [SpecialName]
        private TaskNode AsTask() {
            return (value as TaskNode);
        }
        [SpecialName]
        private LotAllocation AsStockOrder() {
            return (value as LotAllocation);
        }
        [SpecialName]
        private ResolvedReference AsTableRow() {
            return (value as ResolvedReference);
        }
        [SpecialName]
        private ExpressionRowSetRowReference AsExplicitRow() {
            return (value as ExpressionRowSetRowReference);
        }
        [SpecialName]
        readonly StockRequirement AsStockRequirement() {
            return (value as StockRequirement);
        }
        [SpecialName]
        readonly StockReservation2 AsInventoryReservation() {
            return (value as StockReservation2);
        }
        [SpecialName]
        readonly StockReservation AsStorageReservation() {
            return (value as StockReservation);
        }
        /// <summary>
        /// Returns the wrapper, not the list. Call Reference() on it, or use GetList, which falls
        /// back to ListReference2.Empty.
        /// </summary>
        [SpecialName]
        private ListBox AsListBox() {
            return (value as ListBox);
        }
        /// <summary>
        /// Builds a readable description of the stored value for the error message, then always
        /// throws. Reference kinds with a null payload print [Nothing]. Table rows print the table
        /// name, or else the repeat group name. Numbers use current-culture ToString, unlike
        /// ToString, which uses the invariant culture. The message is formatted from
        /// ResourceStrings with the text, the stored kind name and the requested kind name, both
        /// names passed through StringExtensions.SplitCamelCase. Kinds without a case leave the
        /// text empty.
        /// </summary>
        private void ThrowTypeMismatch(ExpressionResultType resultType, ExpressionResultType storedType) {
            var text = string.Empty;
            switch (storedType) {
                case ExpressionResultType.Number: text = number.ToString(); break;
                case ExpressionResultType.String: text = AsString(); break;
                case ExpressionResultType.ElementReference: text = AsElement() != null ? AsElement().HierarchicalName : NothingText; break;
                case ExpressionResultType.Location: text = location.ToString(); break;
                case ExpressionResultType.ListReference: text = AsListBox() != null ? AsListBox().Reference().GetQualifiedName() : NothingText; break;
                case ExpressionResultType.ScheduleReference: text = AsSchedule() != null ? AsSchedule().GetTaskName() : NothingText; break;
                case ExpressionResultType.TaskReference: text = AsTask() != null ? AsTask().Name : NothingText; break;
                case ExpressionResultType.StockReplenishmentOrderReference: text = AsStockOrder() != null ? AsStockOrder().ToString() : NothingText; break;
                case ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference: text = AsTableRow() != null ? AsTableRow().GetTable()?.Name ?? AsTableRow().GetRepeatGroupProperty()?.Name : NothingText; break;
                case ExpressionResultType.ExplicitRowReference: text = AsExplicitRow() != null ? AsExplicitRow().GetRowIndex().ToString() : NothingText; break;
                case ExpressionResultType.StockRequirementReference: text = AsStockRequirement() != null ? AsStockRequirement().GetName() : NothingText; break;
                case ExpressionResultType.InventoryStockReservationReference: text = AsInventoryReservation() != null ? AsInventoryReservation().GetKey() : NothingText; break;
                case ExpressionResultType.StorageStockReservationReference: text = AsStorageReservation() != null ? AsStorageReservation().GetKey() : NothingText; break;
                case ExpressionResultType.Nothing: text = NothingText; break;
            }
            throw new ReportFailedException(string.Format(ResourceStrings.ErrorExpressionResultDataTypeMismatchException(), text, StringExtensions.SplitCamelCase(storedType.ToString()), StringExtensions.SplitCamelCase(resultType.ToString())));
        }
        /// <summary>
        /// Any yields "" rather than an error, so a wildcard reads as an empty string. Every other
        /// non-String kind, Nothing included, throws.
        /// </summary>
        public string GetString() {
            if (ResultType == ExpressionResultType.Any) return string.Empty;
            if (ResultType != ExpressionResultType.String) ThrowTypeMismatch(ExpressionResultType.String, ResultType);
            return AsString();
        }
        /// <summary>
        /// Accepts Number and Any. For Any the stored number is always 0, because only the
        /// kind-only constructor creates Any, so 0 is the result. Nothing throws here, unlike in
        /// the reference getters.
        /// </summary>
        public double GetNumber() {
            if (ResultType != ExpressionResultType.Number && ResultType != ExpressionResultType.Any) ThrowTypeMismatch(ExpressionResultType.Number, ResultType);
            return number;
        }
        /// <summary>
        /// Nothing maps to null. ElementReference and Any return the payload, which is null for Any
        /// because no constructor gives Any a payload. Other kinds throw inside ThrowTypeMismatch.
        /// </summary>
        public ElementRunSpace GetElement() {
            switch (ResultType) {
                case ExpressionResultType.Nothing: return null;
                case ExpressionResultType.ElementReference:
                case ExpressionResultType.Any: return AsElement();
                default: ThrowTypeMismatch(ExpressionResultType.ElementReference, ResultType); break;
            }
            return AsElement();
        }
        /// <summary>
        /// Accepts Location and Any; for Any it returns LocationData.Undefined, since that is what
        /// the kind-only constructor stores.
        /// </summary>
        public LocationData GetLocation() {
            if (ResultType != ExpressionResultType.Location && ResultType != ExpressionResultType.Any) ThrowTypeMismatch(ExpressionResultType.Location, ResultType);
            return location;
        }
        /// <summary>
        /// Nothing and Any both give ListReference2.Empty instead of throwing. A ListReference
        /// whose box is null also falls back to Empty, so callers get a list reference in every
        /// non-throwing case.
        /// </summary>
        public ListReference2 GetList() {
            switch (ResultType) {
                case ExpressionResultType.Nothing: return ListReference2.Empty;
                case ExpressionResultType.ListReference: break;
                case ExpressionResultType.Any: return ListReference2.Empty;
                default: ThrowTypeMismatch(ExpressionResultType.ListReference, ResultType); break;
            }
            return AsListBox()?.Reference() ?? ListReference2.Empty;
        }
        /// <summary>
        /// Uses the same pattern as GetElement: Nothing gives null, the matching kind or Any gives
        /// the payload, and anything else throws.
        /// </summary>
        public TaskSchedule GetSchedule() {
            switch (ResultType) {
                case ExpressionResultType.Nothing: return null;
                case ExpressionResultType.ScheduleReference:
                case ExpressionResultType.Any: return AsSchedule();
            }
            ThrowTypeMismatch(ExpressionResultType.ScheduleReference, ResultType);
            return AsSchedule();
        }
        public TaskNode GetTask() {
            switch (ResultType) {
                case ExpressionResultType.Nothing: return null;
                case ExpressionResultType.TaskReference:
                case ExpressionResultType.Any: return AsTask();
            }
            ThrowTypeMismatch(ExpressionResultType.TaskReference, ResultType);
            return AsTask();
        }
        public LotAllocation GetStockOrder() {
            switch (ResultType) {
                case ExpressionResultType.Nothing: return null;
                case ExpressionResultType.StockReplenishmentOrderReference:
                case ExpressionResultType.Any: return AsStockOrder();
            }
            ThrowTypeMismatch(ExpressionResultType.StockReplenishmentOrderReference, ResultType);
            return AsStockOrder();
        }
        /// <summary>
        /// Accepts only the table, repeat group or implicit row kind; an ExplicitRowReference is a
        /// separate kind and throws here. Use ResolveRowRun or ResolveElement when either row kind
        /// may arrive.
        /// </summary>
        public ResolvedReference GetTableRow() {
            switch (ResultType) {
                case ExpressionResultType.Nothing: return null;
                case ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference:
                case ExpressionResultType.Any: return AsTableRow();
            }
            ThrowTypeMismatch(ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference, ResultType);
            return AsTableRow();
        }
        public ExpressionRowSetRowReference GetExplicitRow() {
            switch (ResultType) {
                case ExpressionResultType.Nothing: return null;
                case ExpressionResultType.ExplicitRowReference:
                case ExpressionResultType.Any: return AsExplicitRow();
            }
            ThrowTypeMismatch(ExpressionResultType.ExplicitRowReference, ResultType);
            return AsExplicitRow();
        }
        /// <summary>
        /// Unlike the getters above, Any returns null outright instead of reading the payload. The
        /// result matches theirs, because the payload of Any is null. Nothing also gives null, and
        /// other kinds throw.
        /// </summary>
        public StockRequirement GetStockRequirement() {
            switch (ResultType) {
                case ExpressionResultType.StockRequirementReference: return AsStockRequirement();
                case ExpressionResultType.Nothing:
                case ExpressionResultType.Any: return null;
            }
            ThrowTypeMismatch(ExpressionResultType.StockRequirementReference, ResultType);
            return AsStockRequirement();
        }
        public StockReservation2 GetInventoryReservation() {
            switch (ResultType) {
                case ExpressionResultType.InventoryStockReservationReference: return AsInventoryReservation();
                case ExpressionResultType.Nothing:
                case ExpressionResultType.Any: return null;
            }
            ThrowTypeMismatch(ExpressionResultType.InventoryStockReservationReference, ResultType);
            return AsInventoryReservation();
        }
        public StockReservation GetStorageReservation() {
            switch (ResultType) {
                case ExpressionResultType.StorageStockReservationReference: return AsStorageReservation();
                case ExpressionResultType.Nothing:
                case ExpressionResultType.Any: return null;
            }
            ThrowTypeMismatch(ExpressionResultType.StorageStockReservationReference, ResultType);
            return AsStorageReservation();
        }
        #endregion
        /// <summary>
        /// Reports whether a value of kind a may be used where kind b is expected, and identical
        /// kinds always convert. Nothing converts to each reference kind except the two row kinds,
        /// while every reference kind, rows included, converts to Nothing. So
        /// CanConvert(ExplicitRowReference, Nothing) is true but CanConvert(Nothing,
        /// ExplicitRowReference) is false. Number, String, Location and Any convert only to
        /// themselves.
        /// </summary>
        public static bool CanConvert(ExpressionResultType a, ExpressionResultType b) {
            if (a == b) return true;
            switch (a) {
                case ExpressionResultType.Nothing:
                    switch (b) {
                        case ExpressionResultType.ElementReference:
                        case ExpressionResultType.ListReference:
                        case ExpressionResultType.ScheduleReference:
                        case ExpressionResultType.TaskReference:
                        case ExpressionResultType.StockReplenishmentOrderReference:
                        case ExpressionResultType.StockRequirementReference:
                        case ExpressionResultType.InventoryStockReservationReference:
                        case ExpressionResultType.StorageStockReservationReference: return true;
                        default: return false;
                    }
                case ExpressionResultType.ElementReference:
                case ExpressionResultType.ListReference:
                case ExpressionResultType.ScheduleReference:
                case ExpressionResultType.TaskReference:
                case ExpressionResultType.StockReplenishmentOrderReference:
                case ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference:
                case ExpressionResultType.ExplicitRowReference:
                case ExpressionResultType.StockRequirementReference:
                case ExpressionResultType.StorageStockReservationReference:
                case ExpressionResultType.InventoryStockReservationReference:
                    switch (b) {
                        case ExpressionResultType.Nothing: return true;
                        default: return false;
                    }
            }
            return false;
        }
        /// <summary>
        /// Nothing is always empty. A reference kind is empty when its payload is null, and a list
        /// is also empty when its reference equals ListReference2.Empty. Number, String, Location
        /// and Any are never empty, so new ExpressionValue("") and new ExpressionValue(0) both
        /// return false.
        /// </summary>
        public bool IsEmpty() {
            if (ResultType != ExpressionResultType.Nothing) {
                switch (ResultType) {
                    case ExpressionResultType.ElementReference: if (AsElement() == null) return true; break;
                    case ExpressionResultType.ListReference:
                        // A list counts as empty both when its box is null and when the box wraps
                        // ListReference2.Empty, which matches the two cases where GetList returns
                        // Empty.
                        if (AsListBox() == null || AsListBox().Reference().Equals(ListReference2.Empty)) return true;
                        break;
                    case ExpressionResultType.ScheduleReference: if (AsSchedule() == null) return true; break;
                    case ExpressionResultType.TaskReference: if (AsTask() == null) return true; break;
                    case ExpressionResultType.StockReplenishmentOrderReference: if (AsStockOrder() == null) return true; break;
                    case ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference:
                        if (AsTableRow() == null) return true;
                        break;
                    case ExpressionResultType.ExplicitRowReference:
                        if (AsExplicitRow() == null) return true;
                        break;
                    case ExpressionResultType.StockRequirementReference: if (AsStockRequirement() == null) return true; break;
                    case ExpressionResultType.InventoryStockReservationReference: if (AsInventoryReservation() == null) return true; break;
                    case ExpressionResultType.StorageStockReservationReference: if (AsStorageReservation() == null) return true; break;
                }
            }
            else
                return true;
            return false;
        }
        #region operators
        /// <summary>
        /// Implicit conversions out of ExpressionValue call the checked getters, so an implicit
        /// cast can throw ReportFailedException on a kind mismatch, for example when a String value
        /// is assigned to a double.
        /// </summary>
        public static implicit operator double(ExpressionValue v) {
            return v.GetNumber();
        }
        /// <summary>
        /// Implicit conversions into ExpressionValue pick the constructor by the operand's static
        /// C# type, so the resulting kind follows that type. A null string becomes an empty String
        /// value, while a null reference of another type becomes that reference kind with an empty
        /// payload.
        /// </summary>
        public static implicit operator ExpressionValue(double v) {
            return new ExpressionValue(v);
        }
        public static implicit operator string(ExpressionValue v) {
            return v.GetString();
        }
        public static implicit operator ExpressionValue(string v) {
            return new ExpressionValue(v);
        }
        public static implicit operator LocationData(ExpressionValue v) {
            return v.GetLocation();
        }
        public static implicit operator ExpressionValue(LocationData v) {
            return new ExpressionValue(v);
        }
        public static implicit operator ElementRunSpace(ExpressionValue v) {
            return v.GetElement();
        }
        public static implicit operator ExpressionValue(ElementRunSpace v) {
            return new ExpressionValue(v);
        }
        public static implicit operator TaskSchedule(ExpressionValue v) {
            return v.GetSchedule();
        }
        public static implicit operator ExpressionValue(TaskSchedule v) {
            return new ExpressionValue(v);
        }
        public static implicit operator TaskNode(ExpressionValue v) {
            return v.GetTask();
        }
        public static implicit operator ExpressionValue(TaskNode v) {
            return new ExpressionValue(v);
        }
        public static implicit operator LotAllocation(ExpressionValue v) {
            return v.GetStockOrder();
        }
        public static implicit operator ExpressionValue(LotAllocation v) {
            return new ExpressionValue(v);
        }
        public static implicit operator ResolvedReference(ExpressionValue v) {
            return v.GetTableRow();
        }
        public static implicit operator ExpressionValue(ResolvedReference v) {
            return new ExpressionValue(v);
        }
        public static implicit operator ExpressionRowSetRowReference(ExpressionValue v) {
            return v.GetExplicitRow();
        }
        public static implicit operator ExpressionValue(ExpressionRowSetRowReference v) {
            return new ExpressionValue(v);
        }
        public static implicit operator StockRequirement(ExpressionValue v) {
            return v.GetStockRequirement();
        }
        public static implicit operator ExpressionValue(StockRequirement v) {
            return new ExpressionValue(v);
        }
        public static implicit operator StockReservation2(ExpressionValue v) {
            return v.GetInventoryReservation();
        }
        public static implicit operator ExpressionValue(StockReservation2 v) {
            return new ExpressionValue(v);
        }
        public static implicit operator StockReservation(ExpressionValue v) {
            return v.GetStorageReservation();
        }
        public static implicit operator ExpressionValue(StockReservation v) {
            return new ExpressionValue(v);
        }
        /// <summary>
        /// True for both row kinds, which ResolveRowRun and ResolveElement hand to their own
        /// resolvers instead of treating them as elements.
        /// </summary>
        [SpecialName]
        public bool IsRowReference() {
            return ResultType == ExpressionResultType.ExplicitRowReference ||
            ResultType == ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference;
        }
        /// <summary>
        /// Turns the value into an argument scope. Each row kind delegates to its own resolver with
        /// every argument passed through; any other value is read as an element. GetElement throws
        /// for non-element kinds other than Nothing and Any. When it yields null, the method
        /// returns a scope with no values and no owner.
        /// </summary>
        public ArgumentScope ResolveRowRun(ExecutionContext tokenRunSpace, ObjectRunSpace y, ElementRunSpace tableElementRunSpace, int? z, IErrorReporter ba) {
            if (ResultType == ExpressionResultType.ExplicitRowReference) {
                return GetExplicitRow().ResolveRowSetRowReference(tokenRunSpace, y, tableElementRunSpace, z, ba);
            }
            if (ResultType == ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference) {
                return GetTableRow().ResolveRowSetReference(tokenRunSpace, y, tableElementRunSpace, z, ba);
            }
            var element = GetElement();
            if (element != null) {
                // The scope takes the element definition's property values. Its owner is the
                // element's ParentRunSpace or, when that is null, the element itself tested as an
                // ObjectRunSpace, which yields null if it is not one.
                return new ArgumentScope(element.ElementDefinition.PropertyValues, element.ParentRunSpace ?? (object)element as ObjectRunSpace, -1, null);
            }
            return new ArgumentScope(null, null, -1, null);
        }

        /// <summary>
        /// Loads the table row element for either row kind. Any other kind goes through GetElement,
        /// so Nothing and Any give null and non-element kinds throw.
        /// </summary>
        public ElementRunSpace ResolveElement(ExecutionContext y, ObjectRunSpace objectRunSpace, ElementRunSpace z, IErrorReporter errorReporter) {
            if (ResultType == ExpressionResultType.ExplicitRowReference) {
                return GetExplicitRow().LoadTableRow(y, objectRunSpace, z, errorReporter);
            }
            if (ResultType == ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference) {
                return GetTableRow().LoadTableRow(y, objectRunSpace, z, errorReporter);
            }
            return GetElement();
        }

        /// <summary>
        /// The rules apply in order. First, if either side is Nothing and both are empty, the
        /// values are equal, so Nothing equals an ElementReference holding null. Strings compare
        /// ordinally by content, lists through ListBox.SameList, schedules by the identity of their
        /// task, and both row kinds through object.Equals. Any other pair needs the same kind, the
        /// same payload reference, equal numbers and equal locations. Two NaN numbers count as
        /// equal even though NaN == NaN is false for doubles.
        /// </summary>
        public bool Equals(ExpressionValue other) {
            if ((ResultType == ExpressionResultType.Nothing || other.ResultType == ExpressionResultType.Nothing) && IsEmpty() && other.IsEmpty()) return true;
            if (ResultType == ExpressionResultType.String && other.ResultType == ExpressionResultType.String) {
                return ResultType == other.ResultType && AsString() == other.AsString() && number == other.number && location == other.location;
            }
            if (ResultType == ExpressionResultType.ListReference && other.ResultType == ExpressionResultType.ListReference) {
                return ResultType == other.ResultType && ListBox.SameList(AsListBox(), other.AsListBox()) && number == other.number && location == other.location;
            }
            if (ResultType == ExpressionResultType.ScheduleReference && other.ResultType == ExpressionResultType.ScheduleReference) {
                // Two schedule values are equal when GetTask returns the same object on both
                // sides, even if the schedule objects differ; two null schedules are also equal.
                return (object)AsSchedule()?.GetTask() == (object)other.AsSchedule()?.GetTask();
            }
            if (ResultType == ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference && other.ResultType == ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference) {
                return object.Equals(AsTableRow(), other.AsTableRow());
            }
            if (ResultType == ExpressionResultType.ExplicitRowReference && other.ResultType == ExpressionResultType.ExplicitRowReference) {
                return object.Equals(AsExplicitRow(), other.AsExplicitRow());
            }
            // Reference payloads compare by identity here (object ==), not through any Equals
            // override of their own.
            if (ResultType == other.ResultType && (value == other.value) && (number == other.number || Double.IsNaN(number) && Double.IsNaN(other.number)) && location == other.location) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Both operators defer to Equals, so the empty-value rule and the NaN rule also apply to
        /// == and !=.
        /// </summary>
        public static bool operator ==(ExpressionValue a, ExpressionValue b) {
            return a.Equals(b);
        }
        public static bool operator !=(ExpressionValue a, ExpressionValue b) {
            return !a.Equals(b);
        }
        /// <summary>
        /// Ordering is defined only for Number and String. Values of different kinds, reference
        /// kinds, Location, Nothing and Any all compare false. Strings use culture-invariant
        /// comparison, not ordinal. Because every mismatch returns false, !(a &gt; b) does not
        /// imply a &lt;= b.
        /// </summary>
        public static bool operator >(ExpressionValue a, ExpressionValue b) {
            if (a.ResultType != b.ResultType) return false;
            switch (a.ResultType) {
                case ExpressionResultType.Number: return a.number > b.number;
                case ExpressionResultType.String: return String.Compare(a.AsString(), b.AsString(), StringComparison.InvariantCulture) > 0;
                case ExpressionResultType.ElementReference:
                case ExpressionResultType.Location:
                case ExpressionResultType.ListReference:
                case ExpressionResultType.ScheduleReference:
                case ExpressionResultType.TaskReference:
                case ExpressionResultType.StockReplenishmentOrderReference:
                case ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference:
                case ExpressionResultType.ExplicitRowReference:
                case ExpressionResultType.StockRequirementReference:
                case ExpressionResultType.StorageStockReservationReference:
                case ExpressionResultType.InventoryStockReservationReference: return false;
            }
            return false;
        }
        /// <summary>
        /// Mirrors &gt; with the same kind rules; for numbers, a NaN on either side yields false.
        /// </summary>
        public static bool operator <(ExpressionValue a, ExpressionValue b) {
            if (a.ResultType != b.ResultType) return false;
            switch (a.ResultType) {
                case ExpressionResultType.Number: return a.number < b.number;
                case ExpressionResultType.String: return String.Compare(a.AsString(), b.AsString(), StringComparison.InvariantCulture) < 0;
                case ExpressionResultType.ElementReference:
                case ExpressionResultType.Location:
                case ExpressionResultType.ListReference:
                case ExpressionResultType.ScheduleReference:
                case ExpressionResultType.TaskReference:
                case ExpressionResultType.StockReplenishmentOrderReference:
                case ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference:
                case ExpressionResultType.ExplicitRowReference:
                case ExpressionResultType.StockRequirementReference:
                case ExpressionResultType.StorageStockReservationReference:
                case ExpressionResultType.InventoryStockReservationReference: return false;
            }
            return false;
        }
        /// <summary>
        /// For Number and String this is the usual comparison. For reference kinds and Location it
        /// becomes an equality test: identity for most references, SameList for lists, task
        /// identity for schedules and object.Equals for rows. So x &gt;= x holds for them while x
        /// &gt; x and x &lt; x do not. Nothing and Any reach the final false, so NothingValue &gt;=
        /// NothingValue is false although NothingValue == NothingValue is true.
        /// </summary>
        public static bool operator >=(ExpressionValue a, ExpressionValue b) {
            if (a.ResultType != b.ResultType) return false;
            switch (a.ResultType) {
                case ExpressionResultType.Number: return a.number >= b.number;
                case ExpressionResultType.String: return String.Compare(a.AsString(), b.AsString(), StringComparison.InvariantCulture) >= 0;
                case ExpressionResultType.ElementReference:return (object)a.AsElement()==(object)b.AsElement();
                case ExpressionResultType.Location: return a.location == b.location;
                case ExpressionResultType.ListReference: return ListBox.SameList(a.AsListBox(), b.AsListBox());
                case ExpressionResultType.ScheduleReference: return (object)a.AsSchedule()?.GetTask() == (object)b.AsSchedule()?.GetTask();
                case ExpressionResultType.TaskReference: return (object)a.AsTask() == (object)b.AsTask();
                case ExpressionResultType.StockReplenishmentOrderReference: return (object)a.AsStockOrder() == (object)b.AsStockOrder();
                case ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference: return object.Equals(a.AsTableRow(), b.AsTableRow());
                case ExpressionResultType.ExplicitRowReference: return object.Equals(a.AsExplicitRow(), b.AsExplicitRow());
                case ExpressionResultType.StockRequirementReference: return (object)a.AsStockRequirement() == (object)b.AsStockRequirement();
                case ExpressionResultType.InventoryStockReservationReference: return (object)a.AsInventoryReservation() == (object)b.AsInventoryReservation();
                case ExpressionResultType.StorageStockReservationReference: return (object)a.AsStorageReservation() == (object)b.AsStorageReservation();
            }
            return false;
        }
        /// <summary>
        /// Has the same structure as &gt;=, including the equality test for reference kinds and
        /// Location, and the same false result for mismatched kinds, Nothing and Any.
        /// </summary>
        public static bool operator <=(ExpressionValue a, ExpressionValue b) {
            if (a.ResultType != b.ResultType) return false;
            switch (a.ResultType) {
                case ExpressionResultType.Number: return a.number <= b.number;
                case ExpressionResultType.String: return String.Compare(a.AsString(), b.AsString(), StringComparison.InvariantCulture) <= 0;
                case ExpressionResultType.ElementReference:return (object)a.AsElement()==(object)b.AsElement();
                case ExpressionResultType.Location: return a.location == b.location;
                case ExpressionResultType.ListReference: return ListBox.SameList(a.AsListBox(), b.AsListBox());
                case ExpressionResultType.ScheduleReference: return (object)a.AsSchedule()?.GetTask() == (object)b.AsSchedule()?.GetTask();
                case ExpressionResultType.TaskReference: return (object)a.AsTask() == (object)b.AsTask();
                case ExpressionResultType.StockReplenishmentOrderReference: return (object)a.AsStockOrder() == (object)b.AsStockOrder();
                case ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference: return object.Equals(a.AsTableRow(), b.AsTableRow());
                case ExpressionResultType.ExplicitRowReference: return object.Equals(a.AsExplicitRow(), b.AsExplicitRow());
                case ExpressionResultType.StockRequirementReference: return (object)a.AsStockRequirement() == (object)b.AsStockRequirement();
                case ExpressionResultType.InventoryStockReservationReference: return (object)a.AsInventoryReservation() == (object)b.AsInventoryReservation();
                case ExpressionResultType.StorageStockReservationReference: return (object)a.AsStorageReservation() == (object)b.AsStorageReservation();
            }
            return false;
        }
        #endregion
        /// <summary>
        /// Applies the numeric format string y to numbers only, through double.ToString(string),
        /// which uses the current culture, whereas ToString uses the invariant culture. Every other
        /// kind ignores y and returns ToString.
        /// </summary>
        public string ToFormattedString(string y) {
            if (ResultType == ExpressionResultType.Number) return number.ToString(y);
            return ToString();
        }
        /// <summary>
        /// Kept consistent with Equals: every empty value hashes to 0, because Nothing and empty
        /// references compare equal. Lists hash by their wrapped reference to match SameList, and
        /// schedules by the identity hash of their task to match the task-identity test. Each step
        /// multiplies by 23 before the XOR, because * binds tighter than ^.
        /// </summary>
        public override int GetHashCode() {
            if (IsEmpty()) return 0;
            var hash = 17;
            hash = hash * 23 ^ ResultType.GetHashCode();
            hash = hash * 23 ^ number.GetHashCode();
            if (value is ListBox box) {
                hash = hash * 23 ^ box.Reference().GetHashCode();
            } else if (ResultType == ExpressionResultType.ScheduleReference) {
                // RuntimeHelpers.GetHashCode gives the identity hash and returns 0 for null, so a
                // schedule whose task is null still hashes without throwing.
                hash = hash * 23 ^ RuntimeHelpers.GetHashCode((object)AsSchedule()?.GetTask());
            } else if (value != null) {
                // All other payloads use their own GetHashCode, for example the string content
                // hash for String values.
                hash = hash * 23 ^ value.GetHashCode();
            }
            // The location is mixed in only when it differs from LocationData.Undefined.
            if (location != LocationData.Undefined) {
                hash = hash * 23 ^ location.GetHashCode();
            }
            return hash;
        }
        /// <summary>
        /// Forwards to the typed Equals, so an argument that is null or not an ExpressionValue
        /// gives false.
        /// </summary>
        public override bool Equals(object obj) {
            return obj is ExpressionValue other && Equals(other);
        }
        /// <summary>
        /// Produces the display text. Numbers use the invariant culture, so 1.5 prints as "1.5"
        /// whatever the current culture. Nothing, and any reference kind with a null payload, print
        /// ReferenceNames.NothingKeyword. Table rows print the table name, or else the repeat group
        /// property name. Any and unlisted kinds give "".
        /// </summary>
        public override string ToString() {
            switch (ResultType) {
                case ExpressionResultType.Number: return number.ToString(CultureInfo.InvariantCulture);
                case ExpressionResultType.String: return AsString();
                case ExpressionResultType.ElementReference: return AsElement()?.HierarchicalName ?? ReferenceNames.NothingKeyword;
                case ExpressionResultType.Location: return location.ToString();
                case ExpressionResultType.ListReference: return AsListBox()?.Reference().GetQualifiedName() ?? ReferenceNames.NothingKeyword;
                case ExpressionResultType.ScheduleReference: return AsSchedule()?.GetTaskName() ?? ReferenceNames.NothingKeyword;
                case ExpressionResultType.TaskReference: return AsTask()?.ToString() ?? ReferenceNames.NothingKeyword;
                case ExpressionResultType.StockReplenishmentOrderReference: return AsStockOrder()?.ToString() ?? ReferenceNames.NothingKeyword;
                case ExpressionResultType.TableOrRepeatGroupOrImplicitRowReference: return AsTableRow()?.GetTable()?.Name ?? AsTableRow()?.GetRepeatGroupProperty()?.Name ?? ReferenceNames.NothingKeyword;
                // An explicit row prints its row index, not a name.
                case ExpressionResultType.ExplicitRowReference: return AsExplicitRow()?.GetRowIndex().ToString() ?? ReferenceNames.NothingKeyword;
                case ExpressionResultType.StockRequirementReference: return AsStockRequirement()?.GetName() ?? ReferenceNames.NothingKeyword;
                case ExpressionResultType.InventoryStockReservationReference: return AsInventoryReservation()?.GetKey() ?? ReferenceNames.NothingKeyword;
                case ExpressionResultType.StorageStockReservationReference: return AsStorageReservation()?.GetKey() ?? ReferenceNames.NothingKeyword;
                case ExpressionResultType.Nothing: return ReferenceNames.NothingKeyword;
            }
            return string.Empty;
        }

        /// <summary>
        /// A private wrapper that holds a list reference in the object slot; it adds only the
        /// Reference() accessor and the null-aware SameList comparison.
        /// </summary>
        private class ListBox {
            private readonly ListReference2 list;
            public ListBox(ListReference2 list) {
                this.list = list;
            }
            [SpecialName]
            public ListReference2 Reference() {
                return list;
            }
            /// <summary>
            /// Two null boxes count as the same list, and a null box never matches a non-null one.
            /// Two non-null boxes match when their references are Equal, whether or not the boxes
            /// are the same object.
            /// </summary>
            public static bool SameList(ListBox left, ListBox right) {
                if (left == null && right == null) return true;
                if (left != null && right != null) if (left.Reference().Equals(right.Reference())) return true;
                return false;
            }
        }
    }
}
