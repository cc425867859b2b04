namespace Localization
{
    /// <summary>
    /// Categories, names and descriptions of the property definitions and their run-time reference errors
    /// (readable accessors called by Definitions, Properties, Bindings and ModelElements and defined nowhere; key = name).
    /// </summary>
    internal partial class ResourceStrings
    {
        public static string AssociatedNodeCategoryName()
        {
            return Manager.GetString("AssociatedNodeCategoryName", ResourceStrings.resourceCulture);
        }

        public static string CaptionsCategoryName()
        {
            return Manager.GetString("CaptionsCategoryName", ResourceStrings.resourceCulture);
        }

        public static string DefaultDynamicPropertyDescription()
        {
            return Manager.GetString("DefaultDynamicPropertyDescription", ResourceStrings.resourceCulture);
        }

        public static string DefaultDynamicPropertyName()
        {
            return Manager.GetString("DefaultDynamicPropertyName", ResourceStrings.resourceCulture);
        }

        public static string DefaultDynamicPropertyValue()
        {
            return Manager.GetString("DefaultDynamicPropertyValue", ResourceStrings.resourceCulture);
        }

        public static string DefaultDynamicPropertyValueDescription()
        {
            return Manager.GetString("DefaultDynamicPropertyValueDescription", ResourceStrings.resourceCulture);
        }

        public static string DefaultDynamicPropertyValues()
        {
            return Manager.GetString("DefaultDynamicPropertyValues", ResourceStrings.resourceCulture);
        }

        public static string EditGroupPropertyName()
        {
            return Manager.GetString("EditGroupPropertyName", ResourceStrings.resourceCulture);
        }

        public static string ErrorRuntimeReferenceNoStaticParentException()
        {
            return Manager.GetString("Error_RuntimeReference_NoStaticParentException", ResourceStrings.resourceCulture);
        }

        public static string ErrorRuntimeReferenceUndefinedListException()
        {
            return Manager.GetString("Error_RuntimeReference_UndefinedListException", ResourceStrings.resourceCulture);
        }

        public static string MainCategoryName()
        {
            return Manager.GetString("MainCategoryName", ResourceStrings.resourceCulture);
        }

        public static string ObjectInstancePropertyInitialObjectOffsetDescription()
        {
            return Manager.GetString("ObjectInstancePropertyInitialObjectOffsetDescription", ResourceStrings.resourceCulture);
        }

        public static string ObjectInstancePropertyInitialObjectOffsetName()
        {
            return Manager.GetString("ObjectInstancePropertyInitialObjectOffsetName", ResourceStrings.resourceCulture);
        }

        public static string ObjectInstancePropertyInitialObjectOffsetTableDescription()
        {
            return Manager.GetString("ObjectInstancePropertyInitialObjectOffsetTableDescription", ResourceStrings.resourceCulture);
        }

        public static string ObjectReferenceCategoryName()
        {
            return Manager.GetString("ObjectReferenceCategoryName", ResourceStrings.resourceCulture);
        }

        public static string PropertiesCategory()
        {
            return Manager.GetString("PropertiesCategory", ResourceStrings.resourceCulture);
        }

        public static string PropertiesGroupName()
        {
            return Manager.GetString("PropertiesGroupName", ResourceStrings.resourceCulture);
        }

        public static string SStateProperty()
        {
            return Manager.GetString("SStateProperty", ResourceStrings.resourceCulture);
        }

        public static string SizeCategoryName()
        {
            return Manager.GetString("SizeCategoryName", ResourceStrings.resourceCulture);
        }

        public static string StatePropertyCategory()
        {
            return Manager.GetString("StatePropertyCategory", ResourceStrings.resourceCulture);
        }

        public static string UnitsCategory()
        {
            return Manager.GetString("UnitsCategory", ResourceStrings.resourceCulture);
        }
    }
}
