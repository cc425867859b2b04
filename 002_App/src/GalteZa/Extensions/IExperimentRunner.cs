namespace GalteZa.Extensions
{
    public interface IExperimentRunner
    {
        /// <summary>
        /// The context supplies submission, waiting for results, progress reporting and logging for
        /// the run.
        /// </summary>
        void Run(IExperimentationContext context);
    }
}
