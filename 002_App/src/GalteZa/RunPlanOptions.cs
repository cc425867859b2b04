namespace GalteZa
{
    /// <summary>
    /// Options for a plan run.
    /// </summary>
    public class RunPlanOptions
    {
        public bool AllowDesignErrors { get; set; }
    }
}
