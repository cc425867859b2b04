namespace RalnoNor
{
    /// <summary>
    /// Represents the results of a Input Uncertainty Analysis.  The analyzer performs a brute-force analysis to determine
    /// the magnitude of the uncertainty in the estimated primary response value(s) attributable to the magnitude of the input
    /// parameter estimates.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal struct ExperimentInputUncertaintyAnalysisResultEntry
    {
        private readonly string _inputParameterName;
        private readonly double _contribution;
        private readonly double _sensitivity;

        /// <summary>
        /// One input parameter's row of an analysis result. The sensitivity is stored with its sign
        /// as given, and BenefitOfAdditionalSamples reports it negated.
        /// </summary>
        public ExperimentInputUncertaintyAnalysisResultEntry(string inputParameterName, double contribution, double sensitivity)
        {
            this._inputParameterName = inputParameterName;
            this._contribution = contribution;
            this._sensitivity = sensitivity;
        }

        #pragma warning disable 1591
        public string InputParameterName { get { return this._inputParameterName; } }

        public double ContributionToUncertainty { get { return _contribution; } }

        /// <summary>
        /// The sign flips on read: storing -x reports x, which ComputeUncertainty relies on when it
        /// stores negated benefits.
        /// </summary>
        public double BenefitOfAdditionalSamples { get { return -this._sensitivity; } }
        #pragma warning restore 1591
	}
}
