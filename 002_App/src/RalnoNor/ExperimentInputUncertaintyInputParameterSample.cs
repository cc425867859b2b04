using System.Linq;

namespace RalnoNor
{
	/// <summary>
	/// Represents a sample of an ExperimentInputParameterInfo.  That is, ExperimentInputParameterInfo
	/// contains data representing the true (but unknown) characteristics of the experiment input
	/// parameter and the ExperimentInputParameterSample represents a sequence from that embedded
	/// distribution. This class is primarily of use to the ExperimentInputUncertaintyAnalysis
	/// and is not intended for end-user use outside of debug/analysis circumstances.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	internal struct ExperimentInputUncertaintyInputParameterSample 
    {
        private readonly string _inputParameterName;
        private readonly int _bootstrapIndex;
        private readonly double _value;

        /// <summary>
        /// One sampled value of a named input parameter at a given bootstrap index. The struct is
        /// immutable, so a changed value needs a new instance.
        /// </summary>
        public ExperimentInputUncertaintyInputParameterSample(string name, int bootstrapIndex, double value)
        {
            this._inputParameterName = name;
            this._bootstrapIndex = bootstrapIndex;
            this._value = value;
        }
        #pragma warning disable 1591
        public string InputParameterName { get { return _inputParameterName; } }

        /// <summary>
        /// Index of the bootstrap replication this sample belongs to.
        /// </summary>
        public int BootstrapIndex { get { return _bootstrapIndex; } }

        public double Value { get { return _value; } }
        #pragma warning restore 1591
    }
}
