/*
 * Holds one inventory review snapshot: time, material and site names, stock quantities, optional
 * flow and zone figures, and a recommended order quantity, all fixed at construction. The internal
 * constructor also evaluates the given runtime log expressions at once, so their results reflect
 * the contexts at the moment of review. The owning log must then be attached with AttachLog. Until
 * that happens TimeOffset returns 0, and a column-name lookup fails. WriteBinary saves the
 * snapshot and its expression results in a fixed order.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Calendars;
using ComponentExtensions;
using Descriptors;
using Experimentation;
using LogExpressions;
using PropertyGrid;
using Dorvetec.Utils;
using GalteZa;
using Storage;

namespace Allocation
{
    internal class InventoryReviewRecord : IInventoryReviewRecord, IRuntimeLogRecord, IExpressionEvaluator<InventoryReviewLogExpression>
    {
        /// <summary>
        /// All data fields are read-only, so a record's captured values never change after
        /// construction. Only the owner link and the expression results are set later.
        /// </summary>
        private readonly DateTime _time;
        private readonly string _materialName;
        private readonly string _siteId;
        private readonly string _siteName;
        private readonly double _quantityInStock;
        private readonly double _quantityOnOrder;
        private readonly double _quantityBackordered;
        private readonly double _quantityReserved;
        private readonly double _inventoryPosition;
        private readonly double? _qualifiedSpikeDemand;
        private readonly double? _netFlowPosition;
        private readonly double? _redZoneSize;
        private readonly double? _yellowZoneSize;
        private readonly double? _greenZoneSize;
        private readonly double _recommendedOrderQuantity;

        /// <summary>
        /// Set only by AttachLog, and null until then. TimeOffset and the column-name lookup depend
        /// on it.
        /// </summary>
        private InventoryReviewLog _owner;
        /// <summary>
        /// Result store for the runtime log expressions evaluated for this record. The internal
        /// constructor fills it.
        /// </summary>
        private readonly LogExpressionResultStore<InventoryReviewLogExpression, InventoryReviewLogExpressions> _expressions = new LogExpressionResultStore<InventoryReviewLogExpression, InventoryReviewLogExpressions>();

    	public InventoryReviewRecord(DateTime time,
                                string materialName, string siteId, string siteName,
                                double quantityInStock,
                                double quantityOnOrder,
                                double quantityBackordered,
                                double quantityReserved,
                                double inventoryPosition,
                                double? qualifiedSpikeDemand,
                                double? netFlowPosition,
                                double? redZoneSize,
                                double? yellowZoneSize,
                                double? greenZoneSize,
                                double recommendedOrderQuantity, ConversionContext cache)
		{
		    _time = time;
            // Text fields pass through ApplyTransform with the shared conversion context. Numeric
            // values are stored as given, nulls included.
            _materialName = Support.StringExtensions.ApplyTransform(materialName, cache);
            _siteId = Support.StringExtensions.ApplyTransform(siteId, cache);
            _siteName = Support.StringExtensions.ApplyTransform(siteName, cache);
            _quantityInStock = quantityInStock;
            _quantityOnOrder = quantityOnOrder;
            _quantityBackordered = quantityBackordered;
            _quantityReserved = quantityReserved;
            _inventoryPosition = inventoryPosition;
            _qualifiedSpikeDemand = qualifiedSpikeDemand;
            _netFlowPosition = netFlowPosition;
            _redZoneSize = redZoneSize;
            _yellowZoneSize = yellowZoneSize;
			_greenZoneSize = greenZoneSize;
            _recommendedOrderQuantity = recommendedOrderQuantity;
		}

        /// <summary>
        /// Runs the plain constructor first so all fields are set. It then evaluates all the given
        /// expressions against the object, owner and element contexts, with the element context
        /// cast to ExecutionContext.
        /// </summary>
        internal InventoryReviewRecord(DateTime time,
                                string materialName, string siteId, string siteName,
                                double quantityInStock,
                                double quantityOnOrder,
                                double quantityBackordered,
                                double quantityReserved,
                                double inventoryPosition,
                                double? qualifiedSpikeDemand,
                                double? netFlowPosition,
                                double? redZoneSize,
                                double? yellowZoneSize,
                                double? greenZoneSize,
                                double recommendedOrderQuantity, 
                                InventoryReviewLogExpressions expressions, ObjectRunSpace objectContext, 
                                ObjectRunSpace ownerContext, ElementRunSpace elementContext, ConversionContext cache)
            : this(time,
                    materialName, siteId, siteName,
                    quantityInStock, quantityOnOrder, quantityBackordered, quantityReserved, inventoryPosition,
                    qualifiedSpikeDemand, netFlowPosition, redZoneSize, yellowZoneSize, greenZoneSize,
                    recommendedOrderQuantity, cache)
        {
            // Runtime expressions
            _expressions.EvaluateAll(default(LogExpressionEvaluationType), expressions, objectContext, null, ownerContext, (ExecutionContext)elementContext, null);
        }

        /// <summary>
        /// Called by the owning log after creation. Calling it again replaces the owner.
        /// </summary>
        internal void AttachLog(InventoryReviewLog owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// The time of the record in terms of the simulation clock
        /// </summary>		
        [DisplayName("Time")]
        [Obfuscation(Exclude = true)]
        public DateTime Time
        {
            // Simulation-clock time of the review. TimeOffset measures it against the owner's
            // start time.
            get { return _time; }
        }

        [DisplayName("Material")]
        [Obfuscation(Exclude = true)]
        public string MaterialName
        {
            get { return _materialName; }
        }

        [DisplayName("Site Id")]
        [Obfuscation(Exclude = true)]
        public string SiteId
        {
            get { return _siteId; }
        }

        [DisplayName("Site")]
        [Obfuscation(Exclude = true)]
        public string SiteName
        {
            get { return _siteName; }
        }

        [DisplayName("Quantity In Stock")]
        [Obfuscation(Exclude = true)]
        public double QuantityInStock
        {
            get { return _quantityInStock; }
        }

        [DisplayName("Quantity On Order")]
        [Obfuscation(Exclude = true)]
        public double QuantityOnOrder
        {
            get { return _quantityOnOrder; }
        }

        [DisplayName("Quantity Backordered")]
        [Obfuscation(Exclude = true)]
        public double QuantityBackordered
        {
            get { return _quantityBackordered; }
        }

        [DisplayName("Quantity Reserved")]
        [Obfuscation(Exclude = true)]
        public double QuantityReserved
        {
            get { return _quantityReserved; }
        }

        [DisplayName("Inventory Position")]
        [Obfuscation(Exclude = true)]
        public double InventoryPosition
        {
            get { return _inventoryPosition; }
        }

        [DisplayName("Qualified Spike Demand")]
        [Obfuscation(Exclude = true)]
        public double? QualifiedSpikeDemand
        {
            // The flow and zone figures are nullable and may be missing on a given record.
            // WriteBinary keeps a missing value as a flag instead of writing a number.
            get { return _qualifiedSpikeDemand; }
        }

        [DisplayName("Net Flow Position")]
        [Obfuscation(Exclude = true)]
        public double? NetFlowPosition
        {
            get { return _netFlowPosition; }
        }

        [DisplayName("Red Zone Size")]
        [Obfuscation(Exclude = true)]
        public double? RedZoneSize 
        { 
            get { return _redZoneSize; } 
        }

        [DisplayName("Yellow Zone Size")]
        [Obfuscation(Exclude = true)]
        public double? YellowZoneSize 
        { 
            get { return _yellowZoneSize; } 
        }

        [DisplayName("Green Zone Size")]
        [Obfuscation(Exclude = true)]
        public double? GreenZoneSize 
        { 
            get { return _greenZoneSize; } 
        }

        [DisplayName("Recommended Order Quantity")]
        [Obfuscation(Exclude = true)]
        public double RecommendedOrderQuantity
        {
            get { return _recommendedOrderQuantity; }
        }

        /// <summary>  
        /// Gets the time offset of this record from the start of the simulation run
        /// </summary>
        [Obfuscation(Exclude = true)]
        [ColumnOptions(Visible = false)]
        public double TimeOffset
        {
            get
            {
                // With no owner, or an owner whose start time is still DateTime.MinValue, the
                // result is 0 instead of a huge offset.
                if (_owner == null || _owner.GetStartTime() == DateTime.MinValue)
                    return 0;

                // Offset in hours: a start of 08:00 and a record time of 09:30 give 1.5. Records
                // before the start give negative values.
                return (_time - _owner.GetStartTime()).TotalHours;
            }
        }

        [Browsable(false)]
        public LogExpressionResultStore<InventoryReviewLogExpression, InventoryReviewLogExpressions> ExpressionValues
        {
            // Direct access to the raw result store for code that reads or writes results itself.
            // It is hidden from property browsing.
            get { return _expressions; }
        }

        public object GetExpressionValue(InventoryReviewLogExpression expression, IStatisticsSettings context)
        {
            // Hands the lookup to the result store with the caller's statistics context.
            return _expressions.GetResultValue(expression, context, true);
        }

        object IRuntimeLogRecord.GetLogExpressionValue(string columnName)
        {
            // Rejects a null name before any lookup.
            if(columnName == null) throw new ArgumentNullException("columnName");
            
            // Finds the expression by name, ignoring case, in the owner context's task settings.
            // AttachLog must have been called first; otherwise _owner is null and this throws
            // NullReferenceException.
            var expression = _owner.GetContext().GetObjectDefinition().getTaskSettings().
                Find(e => string.Compare(e.GetExpressionName(), columnName, true) == 0);
            
            // An unknown column name gives null instead of an error.
            if (expression == null)
                return null;

            // Unlike GetExpressionValue, this passes no statistics context.
            return _expressions.GetResultValue(expression, null, true);
        }

        //------------Binary Reader/Writer-------------

        internal void WriteBinary(BinaryWriter writer, InventoryReviewLogExpressions expressions)
        {
            // A fixed Int32 value comes before the fields. The order that follows must match the
            // code that reads it back.
            writer.Write(257);

            // Time is stored as the 64-bit value from ToBinary, which also keeps its DateTimeKind.
            writer.Write(_time.ToBinary());

            // Cached props
            writer.Write(_materialName);
            // The material name is written as is, and BinaryWriter throws ArgumentNullException
            // for a null string. A null site id or site name is written as an empty string.
            writer.Write(_siteId ?? string.Empty);
            writer.Write(_siteName ?? string.Empty);
            // The five non-optional quantities follow as 8-byte doubles, in constructor order.
            writer.Write(_quantityInStock);
            writer.Write(_quantityOnOrder);
            writer.Write(_quantityBackordered);
            writer.Write(_quantityReserved);
            writer.Write(_inventoryPosition);
            // Each optional value is written as a bool flag, followed by the double only when
            // present. A null red zone writes one false byte; a red zone of 12.5 writes true and
            // then 12.5.
            writer.Write(_qualifiedSpikeDemand.HasValue);
            if (_qualifiedSpikeDemand.HasValue)
                writer.Write(_qualifiedSpikeDemand.Value);
            writer.Write(_netFlowPosition.HasValue);
            if (_netFlowPosition.HasValue)
                writer.Write(_netFlowPosition.Value);
            writer.Write(_redZoneSize.HasValue);
            if (_redZoneSize.HasValue)
                writer.Write(_redZoneSize.Value);
            writer.Write(_yellowZoneSize.HasValue);
            if (_yellowZoneSize.HasValue)
                writer.Write(_yellowZoneSize.Value);
            writer.Write(_greenZoneSize.HasValue);
            if (_greenZoneSize.HasValue)
                writer.Write(_greenZoneSize.Value);
            // The recommended order quantity is always present and ends the fixed part. Expression
            // results follow, written against the given expression list.
            writer.Write(_recommendedOrderQuantity);

            // Expressions
            _expressions.WriteResults(writer, expressions);
        }
        //---------------------------------------------
    }
}
