/*
 * Bar chart visual whose whole layout is set by one call; bars are then read or removed by index.
 */
using EvlaRex;

namespace App.Tools
{
    internal interface IBarChartDisplay : App.Geometry.IVisualTransform
    {
        void SetBarChartLayout(double three0, double three1, double three2, string title0, string title1, bool displayTotalOnly,
            double scale, double alpha);

        //
        // Access the individual items.
        //
        App.Geometry.IVisualStyle GetBar(int index);
        void RemoveBar(int index);
        /// <summary>
        /// Read-only int here, while the LinkEndpoint members of other display interfaces have
        /// other types.
        /// </summary>
        int LinkEndpoint { get; }
    }
}
