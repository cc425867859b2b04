namespace Localization
{
    internal partial class ResourceStrings
    {

        public static string GeometryClassName()
        {
            return Manager.GetString("Geometry_ClassName", ResourceStrings.resourceCulture);
        }

        public static string GeometryDescription()
        {
            return Manager.GetString("Geometry_Description", ResourceStrings.resourceCulture);
        }

        public static string GeometryWidthDisplayName()
        {
            return Manager.GetString("Geometry_Width_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string GeometryWidthDescription()
        {
            return Manager.GetString("Geometry_Width_Description", ResourceStrings.resourceCulture);
        }

        public static string GeometryHeightDisplayName()
        {
            return Manager.GetString("Geometry_Height_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string GeometryHeightDescription()
        {
            return Manager.GetString("Geometry_Height_Description", ResourceStrings.resourceCulture);
        }

        public static string GeometryLengthDisplayName()
        {
            return Manager.GetString("Geometry_Length_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string GeometryLengthDescription()
        {
            return Manager.GetString("Geometry_Length_Description", ResourceStrings.resourceCulture);
        }

        public static string PathDecoratorClassName()
        {
            return Manager.GetString("PathDecorator_ClassName", ResourceStrings.resourceCulture);
        }

        public static string PathDecoratorDescription()
        {
            return Manager.GetString("PathDecorator_Description", ResourceStrings.resourceCulture);
        }

        public static string PathDecoratorRepeatPartClassName()
        {
            return Manager.GetString("PathDecorator_RepeatPart_ClassName", ResourceStrings.resourceCulture);
        }

        public static string PathDecoratorRepeatPartDescription()
        {
            return Manager.GetString("PathDecorator_RepeatPart_Description", ResourceStrings.resourceCulture);
        }

        public static string PathDecoratorRepeatPartSpacingDisplayName()
        {
            return Manager.GetString("PathDecorator_RepeatPart_Spacing_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string PathDecoratorRepeatPartSpacingDescription()
        {
            return Manager.GetString("PathDecorator_RepeatPart_Spacing_Description", ResourceStrings.resourceCulture);
        }

        public static string ViewHotKeyFormat()
        {
            return Manager.GetString("View_HotKey_Format", ResourceStrings.resourceCulture);
        }

        public static string LegendHotKeyFormat()
        {
            return Manager.GetString("Legend_HotKey_Format", ResourceStrings.resourceCulture);
        }

        public static string NamedViewNameRequired()
        {
            return Manager.GetString("NamedView_NameRequired", ResourceStrings.resourceCulture);
        }

        public static string RuntimeWarningTitle()
        {
            return Manager.GetString("RuntimeWarning_Title", ResourceStrings.resourceCulture);
        }

        public static string RuntimeWarningObjectFormat()
        {
            return Manager.GetString("RuntimeWarning_Object_Format", ResourceStrings.resourceCulture);
        }

        public static string RuntimeWarningTypeFormat()
        {
            return Manager.GetString("RuntimeWarning_Type_Format", ResourceStrings.resourceCulture);
        }

        public static string RuntimeWarningExpressionFormat()
        {
            return Manager.GetString("RuntimeWarning_Expression_Format", ResourceStrings.resourceCulture);
        }
    

        public static string MaterialClassName()
        {
            return Manager.GetString("Material_ClassName", ResourceStrings.resourceCulture);
        }

        public static string MaterialDescription()
        {
            return Manager.GetString("Material_Description", ResourceStrings.resourceCulture);
        }

        public static string MeshFileFormatNotRecognizedWarning()
        {
            return Manager.GetString("Mesh_FileFormatNotRecognized_Warning", ResourceStrings.resourceCulture);
        }

        public static string PolygonDisplayName()
        {
            return Manager.GetString("Polygon_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string LineDisplayName()
        {
            return Manager.GetString("Line_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string NamedViewHotkeyOnlySingleKeyIsAllowed()
        {
            return Manager.GetString("NamedView_HotkeyOnlySingleKeyIsAllowed", ResourceStrings.resourceCulture);
        }

        public static string TextureSizeWarning()
        {
            return Manager.GetString("Texture_SizeWarning", ResourceStrings.resourceCulture);
        }

        public static string TextureLoadSizeWarning()
        {
            return Manager.GetString("Texture_LoadSizeWarning", ResourceStrings.resourceCulture);
        }

        public static string FloatingLabelClassName()
        {
            return Manager.GetString("FloatingLabel_ClassName", ResourceStrings.resourceCulture);
        }

        public static string FloatingLabelDescription()
        {
            return Manager.GetString("FloatingLabel_Description", ResourceStrings.resourceCulture);
        }

        public static string FloatingLabelTextName()
        {
            return Manager.GetString("FloatingLabel_Text_DisplayName", ResourceStrings.resourceCulture);
        }

        public static string FloatingLabelTextDescription()
        {
            return Manager.GetString("FloatingLabel_Text_Description", ResourceStrings.resourceCulture);
        }
    }
}
