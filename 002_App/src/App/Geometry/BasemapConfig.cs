namespace App.Geometry
{
    /// <summary>
    /// Where a tile basemap comes from: the tile address (placeholders {0} zoom, {1} column,
    /// {2} row), the address of its service description, the field of that description holding the
    /// copyright text, and the address of the provider's logo.
    /// </summary>
    internal sealed class BasemapConfig
    {
        public BasemapConfig(string tileUrlTemplate, string metadataUrl, string attributionField, string logoUrl)
        {
            this.TileUrlTemplate = tileUrlTemplate;
            this.MetadataUrl = metadataUrl;
            this.AttributionField = attributionField;
            this.LogoUrl = logoUrl;
        }

        public string TileUrlTemplate { get; }

        public string MetadataUrl { get; }

        public string AttributionField { get; }

        public string LogoUrl { get; }
    }
}
