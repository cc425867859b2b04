namespace Localization
{
    /// <summary>
    /// Strings and images that the first commit read from a second resource class (also named
    /// Messages, not the export/import formatter): the symbol grid rows, the status displays' names
    /// and rows, and the breakpoint, flow and label images. The images have no entry in the
    /// embedded resources, so their accessors return null.
    /// </summary>
    internal partial class ResourceStrings
    {
        // Symbol grid object (Experimentation/Symbol): class name, description and its property rows.
        public static string SymbolClassName()
        {
            return Manager.GetString("SymbolClassName", ResourceStrings.resourceCulture);
        }

        public static string SymbolDescription()
        {
            return Manager.GetString("SymbolDescription", ResourceStrings.resourceCulture);
        }

        public static string SymbolNameDescription()
        {
            return Manager.GetString("SymbolNameDescription", ResourceStrings.resourceCulture);
        }

        public static string SymbolDescriptionDisplayName()
        {
            return Manager.GetString("SymbolDescriptionDisplayName", ResourceStrings.resourceCulture);
        }

        public static string SymbolDescriptionDescription()
        {
            return Manager.GetString("SymbolDescriptionDescription", ResourceStrings.resourceCulture);
        }

        public static string SymbolTypesDisplayName()
        {
            return Manager.GetString("SymbolTypesDisplayName", ResourceStrings.resourceCulture);
        }

        public static string SymbolTypesDescription()
        {
            return Manager.GetString("SymbolTypesDescription", ResourceStrings.resourceCulture);
        }

        public static string SymbolDomainsDisplayName()
        {
            return Manager.GetString("SymbolDomainsDisplayName", ResourceStrings.resourceCulture);
        }

        public static string SymbolDomainsDescription()
        {
            return Manager.GetString("SymbolDomainsDescription", ResourceStrings.resourceCulture);
        }

        public static string SymbolActionsDisplayName()
        {
            return Manager.GetString("SymbolActionsDisplayName", ResourceStrings.resourceCulture);
        }

        public static string SymbolActionsDescription()
        {
            return Manager.GetString("SymbolActionsDescription", ResourceStrings.resourceCulture);
        }

        // Status displays (Nodes): rich label, status bar chart, status pie chart and status label.
        public static string RichLabelClassName()
        {
            return Manager.GetString("RichLabelClassName", ResourceStrings.resourceCulture);
        }

        public static string RichLabelDescription()
        {
            return Manager.GetString("RichLabelDescription", ResourceStrings.resourceCulture);
        }

        public static string RichLabelDefaultText()
        {
            return Manager.GetString("RichLabelDefaultText", ResourceStrings.resourceCulture);
        }

        public static string StatusChartBarClassName()
        {
            return Manager.GetString("StatusChartBarClassName", ResourceStrings.resourceCulture);
        }

        public static string StatusChartBarDescription()
        {
            return Manager.GetString("StatusChartBarDescription", ResourceStrings.resourceCulture);
        }

        public static string StatusPieChartClassName()
        {
            return Manager.GetString("StatusPieChartClassName", ResourceStrings.resourceCulture);
        }

        public static string StatusPieChartDescription()
        {
            return Manager.GetString("StatusPieChartDescription", ResourceStrings.resourceCulture);
        }

        public static string StatusLabelClassName()
        {
            return Manager.GetString("StatusLabelClassName", ResourceStrings.resourceCulture);
        }

        public static string StatusLabelDescription()
        {
            return Manager.GetString("StatusLabelDescription", ResourceStrings.resourceCulture);
        }

        public static string StatusLabelExpressionErrorText()
        {
            return Manager.GetString("StatusLabelExpressionErrorText", ResourceStrings.resourceCulture);
        }

        public static string StatusLabelBackColorDisplayName()
        {
            return Manager.GetString("StatusLabelBackColorDisplayName", ResourceStrings.resourceCulture);
        }

        public static string StatusLabelBackColorDescription()
        {
            return Manager.GetString("StatusLabelBackColorDescription", ResourceStrings.resourceCulture);
        }

        public static string StatusLabelTextColorDisplayName()
        {
            return Manager.GetString("StatusLabelTextColorDisplayName", ResourceStrings.resourceCulture);
        }

        public static string StatusLabelTextColorDescription()
        {
            return Manager.GetString("StatusLabelTextColorDescription", ResourceStrings.resourceCulture);
        }

        // Images (icons and bitmaps).
        public static global::System.Drawing.Bitmap BreakpointEnabledImage()
        {
            return ((global::System.Drawing.Bitmap)(Manager.GetObject("BreakpointEnabled", ResourceStrings.resourceCulture)));
        }

        public static global::System.Drawing.Bitmap BreakpointDisabledImage()
        {
            return ((global::System.Drawing.Bitmap)(Manager.GetObject("BreakpointDisabled", ResourceStrings.resourceCulture)));
        }

        public static global::System.Drawing.Bitmap FlowCategoryImage()
        {
            return ((global::System.Drawing.Bitmap)(Manager.GetObject("FlowCategory", ResourceStrings.resourceCulture)));
        }

        public static global::System.Drawing.Bitmap GetLabelImage()
        {
            return ((global::System.Drawing.Bitmap)(Manager.GetObject("Label", ResourceStrings.resourceCulture)));
        }
    }
}
