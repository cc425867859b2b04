/*
 * Status chart visual set up by one long layout call covering size, look, texture, opacity
 * fractions, chart and argument types and optional binning. Data points are then managed by index.
 */
namespace App.Tools
{
    internal interface IStatusChartDisplay : App.Geometry.IVisualTransform
    {
        /// <summary>
        /// The nullable arguments accept null, and summarization and aggregation fall back to None
        /// when omitted.
        /// </summary>
        void SetStatusChartLayout(double three0, double three1, double width, string LookIndex, string TextureURL, bool maintainAspectRatio, bool MakeOpaque,
               double BackgroundAlphaFraction, double AlphaFraction, EvlaRex.StatusChartType chartType, EvlaRex.StatusChartArgumentType argType,
            System.DateTime? startTime,
            int? pieColors,
            int? totalBins, string recentBins, string recentChecks, EvlaRex.Summarization summarization = EvlaRex.Summarization.None, EvlaRex.Aggregation aggregation = EvlaRex.Aggregation.None);

        //
        // DataSource Access
        //
        int IndexOfDataPoint(EvlaRex.StatusObjects.DataSource.DataPoint three0);
        void SetDataPoint(int three0, EvlaRex.StatusObjects.DataSource.DataPoint three1);
        void InsertDataPoint(int three0, EvlaRex.StatusObjects.DataSource.DataPoint three1);
        /// <summary>
        /// Searches by two ints and a time and returns an int, while IndexOfDataPoint searches by a
        /// point instance.
        /// </summary>
        int FindDataPoint(int three0, int vectorArgument, System.DateTime three2);
        void RemoveDataPoint(int three0);
        /// <summary>
        /// Here LinkEndpoint is a method with no return value, unlike the properties of the same
        /// name on other displays.
        /// </summary>
        void LinkEndpoint();
    }
}
