namespace Localization {
    
    
    internal partial class ResourceStrings {
        
        /// <summary>
        ///   Looks up a localized string similar to Inventory.
        /// </summary>
        internal static string CategoryName_Inventory {
            get {
                return Manager.GetString("CategoryName_Inventory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configuration.
        /// </summary>
        internal static string CategoryName_Configuration {
            get {
                return Manager.GetString("CategoryName_Configuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allocation.
        /// </summary>
        internal static string CategoryName_Allocation {
            get {
                return Manager.GetString("CategoryName_Allocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ownership.
        /// </summary>
        internal static string CategoryName_Ownership {
            get {
                return Manager.GetString("CategoryName_Ownership", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Material Requirements.
        /// </summary>
        internal static string CategoryName_MaterialRequirements {
            get {
                return Manager.GetString("CategoryName_MaterialRequirements", resourceCulture);
            }
        }
        
        public static string RoutingGroupEvaluatingRouteRequestNotAllowed() {
            return Manager.GetString("Trace_RoutingGroup_EvaluatingRouteRequestNotAllowed", resourceCulture);
        }
        
        public static string RoutingGroupConfirmingDestinationNotAllowed() {
            return Manager.GetString("Trace_RoutingGroup_ConfirmingDestinationNotAllowed", resourceCulture);
        }
    }
}
