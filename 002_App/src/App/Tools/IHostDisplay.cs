namespace App.Tools
{
    internal interface IHostDisplay : App.Geometry.IVisualTransform
    {
        //
        // Returns the Host the add-in is currently displaying at.
        //
        App.Geometry.IDisplayNode LinkEndpoint { get; }
    }
}
