namespace Localization
{
    /// <summary>
    /// Category, descriptions and table-reference labels of the data-source expressions (series,
    /// argument, value and color) of status charts and plots.
    /// </summary>
    internal partial class ResourceStrings
    {
        public static string ArgumentLabel()
        {
            return Manager.GetString("ArgumentLabel", ResourceStrings.resourceCulture);
        }

        public static string DataSourceExpressionsCategory()
        {
            return Manager.GetString("DataSourceExpressionsCategory", ResourceStrings.resourceCulture);
        }

        public static string SeriesDescription()
        {
            return Manager.GetString("SeriesDescription", ResourceStrings.resourceCulture);
        }

        public static string ArgumentDescription()
        {
            return Manager.GetString("ArgumentDescription", ResourceStrings.resourceCulture);
        }

        public static string ValueDescription()
        {
            return Manager.GetString("ValueDescription", ResourceStrings.resourceCulture);
        }

        public static string ColorDescription()
        {
            return Manager.GetString("ColorDescription", ResourceStrings.resourceCulture);
        }

        public static string SeriesTableRefDisplayName()
        {
            return Manager.GetString("SeriesTableRefDisplayName", ResourceStrings.resourceCulture);
        }

        public static string ArgumentTableRefDisplayName()
        {
            return Manager.GetString("ArgumentTableRefDisplayName", ResourceStrings.resourceCulture);
        }

        public static string ValueTableRefDisplayName()
        {
            return Manager.GetString("ValueTableRefDisplayName", ResourceStrings.resourceCulture);
        }

        public static string ColorTableRefDisplayName()
        {
            return Manager.GetString("ColorTableRefDisplayName", ResourceStrings.resourceCulture);
        }
    }
}
