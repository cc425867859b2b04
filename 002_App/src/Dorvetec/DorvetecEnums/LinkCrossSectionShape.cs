namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum LinkCrossSectionShape
    {
        /// <summary>
        /// Rectangle is 0, the default; Circle is 1 and Trapezoid is 2.
        /// </summary>
        Rectangle = 0,
        Circle,
        Trapezoid,
    }
}
