namespace GalteZa
{
    public interface ITarget
    {
        string Name { get; set; }
        string FullPathName { get; }
        TargetType TargetType { get; set; }
        DorvetecUnitType UnitType { get; set; }
        string ValueExpression { get; set; }
        /// <summary>
        /// Bounds are expression strings, not numbers; the risk thresholds below are read-only
        /// ints.
        /// </summary>
        string LowerBoundExpression { get; set; }
        string UpperBoundExpression { get; set; }
        int MediumRiskThreshold { get; }
        int HighRiskThreshold { get; }
    }
}
