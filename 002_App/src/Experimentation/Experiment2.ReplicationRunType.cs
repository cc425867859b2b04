/*
 * Lists the ways replications of an experiment can run: in process, externally, or not at all.
 */
namespace Experimentation
{
    internal sealed partial class Experiment2
    {
        [System.Reflection.Obfuscation(Exclude=true)]
        public enum ReplicationRunType
        {
            InProcess = 0,

            External = 1,

            None
        }
    }
}
