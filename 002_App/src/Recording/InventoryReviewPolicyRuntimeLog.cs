/*
 * Turns inventory review policy events into records of an inventory review log. It keeps the log,
 * the runtime expressions and the statistics settings given at construction. AddRecord builds each
 * record through the evaluating constructor, so expression results are captured at the moment of
 * the review, then appends it to the log. The simulation-end notification does no work and returns
 * false.
 */
using System;
using Allocation;
using ComponentExtensions;
using Descriptors;
using LogExpressions;
using PropertyGrid;
using Storage;

namespace Recording
{
    internal class InventoryReviewPolicyRuntimeLog : ISimulationEndListener
    {
        private readonly InventoryReviewLog _log;
        private readonly InventoryReviewLogExpressions _expressions;
        private readonly IStatisticsSettings _settings;

        public InventoryReviewPolicyRuntimeLog(InventoryReviewLog log, InventoryReviewLogExpressions expressions,
            IStatisticsSettings settings)
        {
            _log = log;
            _expressions = expressions;
            _settings = settings;
        }

        internal void AddRecord(ObjectRunSpace objectContext, ObjectRunSpace ownerContext, ElementRunSpace elementContext,
            DateTime time, string materialName, string siteId, string siteName,
            double quantityInStock, double quantityOnOrder, double quantityBackordered, double quantityReserved,
            double inventoryPosition, double? qualifiedSpikeDemand, double? netFlowPosition,
            double? redZoneSize, double? yellowZoneSize, double? greenZoneSize,
            double recommendedOrderQuantity, ConversionContext cache)
        {
            // Each call appends exactly one record. The same expression list is evaluated for
            // every record, and the contexts and conversion cache are passed through unchanged.
            _log.Add(new InventoryReviewRecord(time, materialName, siteId, siteName,
                quantityInStock, quantityOnOrder, quantityBackordered, quantityReserved, inventoryPosition,
                qualifiedSpikeDemand, netFlowPosition, redZoneSize, yellowZoneSize, greenZoneSize,
                recommendedOrderQuantity, _expressions, objectContext, ownerContext, elementContext, cache));
        }

        public bool NotifySimulationEnded(DateTime simulationEndTime, ConversionContext cache)
        {
            return false;
        }
    }
}
