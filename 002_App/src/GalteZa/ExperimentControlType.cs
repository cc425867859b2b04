namespace GalteZa
{
    /// <summary>
    /// Numbering follows declaration order, so Binary is 0 and String is 13. Inserting a member
    /// renumbers everything after it.
    /// </summary>
    public enum ExperimentControlType
    {
        Binary,
        Boolean,
        Choice,
        DiscreteList,
        Enumeration,
        Expression,
        IndividualSelection,
        Integer,
        IntegerList,
        IntegerNumber,
        Real,
        RealList,
        RealNumber,
        String,
    }
}
