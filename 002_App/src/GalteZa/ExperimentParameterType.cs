namespace GalteZa
{
    /// <summary>
    /// Value type of an experiment parameter.
    /// </summary>
    public enum ExperimentParameterType
    {
        Real,
        Integer,
        List,
        EnumerationList,
        Double = Real,
        Choice = List,
    }
}
