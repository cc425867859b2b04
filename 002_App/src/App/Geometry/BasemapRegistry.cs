using System.Collections.Generic;

namespace App.Geometry;

internal static class BasemapRegistry
{
    #region Member Variables

    private const string WorldStreetMapUrl = "https://services.arcgisonline.com/ArcGIS/rest/services/World_Street_Map/MapServer";
    private const string WorldImageryUrl = "https://services.arcgisonline.com/ArcGIS/rest/services/World_Imagery/MapServer";
    private static Dictionary<string, BasemapConfig> basemaps;

    #endregion

    #region Aliases

    /// <summary>
    /// Maps alternate display names to keys of the basemap dictionary; two of the three names lead
    /// to the street map entry.
    /// </summary>
    public static readonly Dictionary<string, string> MapQuestAliases = new Dictionary<string, string>
        {
            { "MapQuest Open Streets",  "ArcGIS World Street Map" },
            { "MapQuest Open Satellite",  "ArcGIS World Imagery" },
            { "MapQuest Open Hybrid",  "ArcGIS World Street Map" }
        };
    #endregion

    /// <summary>
    /// A null, empty or whitespace URL falls back to the matching default root, and each call
    /// replaces the dictionary, so a reference returned earlier keeps its old entries.
    /// </summary>
    public static void Initialize(string streetMapUrl = "", string imageryUrl = "")
    {
        basemaps = new Dictionary<string, BasemapConfig>
        {
            {
                "ArcGIS World Street Map", //https://services.arcgisonline.com/ArcGIS/rest/services/World_Street_Map/MapServer/tile/15/12268/7325.jpg
                new BasemapConfig(
                    $"{(string.IsNullOrWhiteSpace(streetMapUrl) ? WorldStreetMapUrl : streetMapUrl)}/tile/{{0}}/{{2}}/{{1}}",
                    $"{(string.IsNullOrWhiteSpace(streetMapUrl) ? WorldStreetMapUrl : streetMapUrl)}?f=pjson",
		    "copyrightText",
		    "https://static.arcgis.com/logos/logo-med.png")
            },
            {
                "ArcGIS World Imagery",
                new BasemapConfig(
                    $"{(string.IsNullOrWhiteSpace(imageryUrl) ? WorldImageryUrl : imageryUrl)}/tile/{{0}}/{{2}}/{{1}}",
                    $"{(string.IsNullOrWhiteSpace(imageryUrl) ? WorldImageryUrl : imageryUrl)}?f=pjson",
		    "copyrightText",
		    "https://static.arcgis.com/logos/logo-med.png")
            }
        };
    }

    public static Dictionary<string, BasemapConfig> GetBasemaps()
    {
        if (basemaps == null)
        {
            Initialize();
        }

        return basemaps;
    }
}
