/*
 * Time series chart visual: one layout call sets the titles, binning, start time and recent
 * settings, and series are then fetched or removed by index, or cleared all at once.
 */
using System;
using EvlaRex;
using EvlaRex.StatusObjects;

namespace App.Tools
{
    internal interface ITimeSeriesDisplay : App.Geometry.IVisualTransform
    {
        /// <summary>
        /// Summarization and aggregation default to None when the caller omits them.
        /// </summary>
        void SetTimeSeriesLayout(double three0, double three1, double three2, string chartTitle, string seriesTitle, string argumentTitle,
             int pieColors, int totalBins, DateTime startTime, string recentBines, double recentChecks,
             Summarization summarization = Summarization.None, Aggregation aggregation = Aggregation.None);

        //
        // Gets the data source at the specified item.
        //
        App.Geometry.IVisualLabel GetSeries(int index);
        void RemoveSeries(int index);

        int LinkEndpoint { get; }
        void ClearSeries();
    }
}
