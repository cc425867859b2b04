using System.Linq;

namespace RalnoNor
{
    /// <summary>
    /// Represents a response value from a single bootstrap index for a single response.  This
    /// class is internal and used by the uncertainty analysis facility
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal struct ExperimentInputUncertaintyResponseValue
    {
        private readonly int _bootstrapIndex;
        private readonly string _responseName;
        private readonly double _value;

        /// <summary>
        /// Immutable value of one named response in one bootstrap replication. The bootstrap index
        /// and the response name together say which value this is.
        /// </summary>
        public ExperimentInputUncertaintyResponseValue(int bootstrapIndex, string responseName, double value)
        {
            this._bootstrapIndex = bootstrapIndex;
            this._responseName = responseName;
            this._value = value;
        }
        #pragma warning disable 1591
        public int BootstrapIndex { get { return _bootstrapIndex; } }

        public string ResponseName { get { return _responseName; } }

        public double Value { get { return this._value; } }
        #pragma warning restore 1591
    }
}
