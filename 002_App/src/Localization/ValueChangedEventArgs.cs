/*
 * Event data carrying an Experiment2 and an integer index, both set once in the constructor and
 * read back through two getters.
 */
namespace Localization
{
    using Experimentation;
    internal class ValueChangedEventArgs : System.EventArgs
    {
        private Experimentation.Experiment2 experiment;
        private int index;
        /// <summary>
        /// Internal, so only code in this assembly can create these arguments.
        /// </summary>
        internal ValueChangedEventArgs(Experimentation.Experiment2 experiment, int index)
        {
            this.experiment = experiment;
            this.index = index;
        }
        public Experimentation.Experiment2 GetValue() => this.experiment;
        public int GetIndex() => this.index;
    }
}
