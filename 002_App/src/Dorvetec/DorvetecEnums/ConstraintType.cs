namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum ConstraintType
    {
        /// <summary>
        /// Unspecified is the 0 default; Null and None are distinct values 1 and 2.
        /// </summary>
        Unspecified = 0,
        Null,
        None,
        Material,
        Resource,
        ResourceAvailability,
        Condition,
        Hard,
        Custom,
    }
}
