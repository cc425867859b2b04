namespace App.Tools
{
    internal interface ILabelDisplay : App.Geometry.IVisualTransform
    {
        //
        // Sets all of the parameters at once.
        //
        void SetLabelLayout(double three0, double three1, double three2, uint color, int strokeWidth, double rotation,
            EvlaRex.RichLabelDefaultFont fontSetup);

        //
        // Sets/returns the raw string.
        //
        string LinkEndpoint { get; }
        /// <summary>
        /// Replaces the raw label string that LinkEndpoint returns.
        /// </summary>
        void SetLabelText(string value);
    }
}
