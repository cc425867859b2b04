namespace GalteZa
{
    /// <summary>
    /// Size of an object in the facility: length, height and width.
    /// </summary>
    public class FacilitySize
    {
        public FacilitySize(double length, double height, double width)
        {
            Length = length;
            Height = height;
            Width = width;
        }

        public double Length { get; private set; }
        public double Height { get; private set; }
        public double Width { get; private set; }
    }
}
