/*
 * Gathers the bootstrap entries of one scenario, together with the parameter infos and the
 * replications-per-bootstrap setting, and turns them into an input uncertainty estimate for a
 * primary response. For each input parameter, ComputeUncertainty standardizes each entry's sample
 * mean and variance against their spread across all entries. It then fits the entries' response
 * means to those columns by least squares and weighs the fitted coefficients by the parameter
 * moments and sample counts. ReadScenarioUncertainty and WriteXml restore and save the same state,
 * and the statistics helpers recompute their sums over all entries on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Dorvetec;

namespace ReplicationRunner
{
    internal class InputUncertainty
    {
        private readonly List<BootstrapEntry> bootstrapEntries = new List<BootstrapEntry>();
        /// <summary>
        /// Stays -1 until a read succeeds, which sets it to 0; otherwise only SetBootstrapIndex
        /// changes it.
        /// </summary>
        private int bootstrapIndex = -1;

        #region working data
        public readonly Experimentation.ScenarioInstance Scenario;
        private int replicationsPerBootstrap;
        private InputParameterInfo[] inputParameterInfos = null;
        private int scenarioIndex;
        #endregion

        #region SERIALIZATION
        public int GetReplicationsPerBootstrap() { return replicationsPerBootstrap; }
        public void SetReplicationsPerBootstrap(int replications) { replicationsPerBootstrap = replications; }
        public InputParameterInfo[] GetInputParameterInfos() { return inputParameterInfos; }
        public void SetInputParameterInfos(InputParameterInfo[] mom) { inputParameterInfos = mom; }
        public int GetBootstrapIndex() { return bootstrapIndex; }
        public void SetBootstrapIndex(int i) { bootstrapIndex = i; }
        public int GetScenarioIndex() { return scenarioIndex; }
        public List<BootstrapEntry> GetBootstrapEntries() { return bootstrapEntries; }

        private const string InputUncertaintyElement = "InputUncertainty";
        private const string InputParameterInfosElement = "InputParameterInfos";
        private const string BootstrapEntriesElement = "BootstrapEntries";

        internal InputUncertainty(Experimentation.ScenarioInstance scenario, int scenarioNumber)
        {
            this.Scenario = scenario;
            scenarioIndex = scenarioNumber;
        }

        public double AverageOfMeans(string primaryResponse)
        {
            // Sums the per-entry means and divides by the entry count, so with no entries the
            // result is 0/0, which is NaN.
            return bootstrapEntries.Sum(r => r.GetPrimaryResponse().GetMean(primaryResponse)) / bootstrapEntries.Count;
        }

        public double AverageOfVariances(string responseName)
        {
            return bootstrapEntries.Sum(r => r.GetPrimaryResponse().GetVariance(responseName)) / bootstrapEntries.Count;
        }

        public double SumOfSquaredMeans(string primaryResponse)
        {
            return bootstrapEntries.Sum(r => r.GetPrimaryResponse().GetMean(primaryResponse) * r.GetPrimaryResponse().GetMean(primaryResponse));
        }

        public double SumOfSquaredVariances(string responseName)
        {
            return bootstrapEntries.Sum(r => r.GetPrimaryResponse().GetVariance(responseName) * r.GetPrimaryResponse().GetVariance(responseName));
        }

        public double StandardDeviationOfMeans(string primaryResponse)
        {
            var sumOfSquares = SumOfSquaredMeans(primaryResponse);
            var mean = AverageOfMeans(primaryResponse);
            int count = bootstrapEntries.Count;
            // Sample standard deviation from the running sums: for means 1 and 3, sumOfSquares is
            // 10 and mean is 2, giving (5 - 4) * 2 / 1 = 2 and a result of about 1.414. With a
            // single entry the divisor count - 1 is zero and the result is not a finite number.
            return Math.Sqrt((sumOfSquares / count - mean * mean) * count / (count - 1d));
        }

        public double StandardDeviationOfVariances(string responseName)
        {
            var sumOfSquares = SumOfSquaredVariances(responseName);
            var mean = AverageOfVariances(responseName);
            int count = bootstrapEntries.Count;
            // Same formula as StandardDeviationOfMeans applied to the per-entry variances; count -
            // 1 is an int but the numerator is already a double, so the division is not truncated.
            return Math.Sqrt((sumOfSquares / count - mean * mean) * count / (count - 1));
        }

        private void Read(XmlReader xr, string PrimaryResponseName)
        {
            List<InputParameterInfo> moments = new List<InputParameterInfo>();
            // Replications per bootstrap comes from an attribute; the body accepts
            // InputParameterInfos, whose children are read with InputParameterInfo.TryRead, and
            // BootstrapEntries, whose children are read with
            // BootstrapEntry.ReadBootstrapEntryFrom, and reports false for any other child.
            if (Xml.XmlFormatter.ReadSimpleElement(xr, InputUncertaintyElement, attributeReader => {
                                                                                Xml.XmlFormatter.ReadBoolAttribute(attributeReader, "ReplicationsPerBootstrap", (int replications) => SetReplicationsPerBootstrap(replications)); 
                                                                            }, bodyReader => {
                                                                                if( Xml.XmlFormatter.ReadSimpleElement(bodyReader, InputParameterInfosElement, null, infoReader => {
                                                                                        InputParameterInfo ipMoment;
                                                                                        if (InputParameterInfo.TryRead(infoReader, out ipMoment))
                                                                                        {
                                                                                            moments.Add(ipMoment);
                                                                                            return true;
                                                                                        }
                                                                                        else
                                                                                            return false;
                                                                                    }) )
                                                                                    return true;

                                                                                if( Xml.XmlFormatter.ReadSimpleElement(bodyReader, BootstrapEntriesElement, null, entryReader => {
                                                                                        BootstrapEntry entry = BootstrapEntry.ReadBootstrapEntryFrom(entryReader, PrimaryResponseName);
                                                                                        if( entry != null )
                                                                                        {
                                                                                            bootstrapEntries.Add(entry);
                                                                                            return true;
                                                                                        }
                                                                                        else
                                                                                            return false;
                                                                                    }) )
                                                                                    return true;

                                                                                return false;
                                                                            }
                            ) )
            {
                // Parameter infos and the bootstrap index are set only when the whole element was
                // read successfully, so after a failed read the infos stay null and
                // ComputeUncertainty reports no results.
                SetInputParameterInfos(moments.ToArray());

                bootstrapIndex = 0;
            }
        }

        public static InputUncertainty ReadScenarioUncertainty(XmlReader xr, Experimentation.Experiment2 experiment)
        {
            if( xr.Name == InputUncertaintyElement)
            {
                // The Scenario attribute holds the instance name that WriteXml writes and is
                // matched ignoring case; the first match also fixes the scenario index.
                var scnGuid = xr.GetAttribute("Scenario");

                Experimentation.ScenarioInstance scenario = null;
                int scenarioNo = 0;

                for (int i = 0; i < experiment.GetInstances().Count; ++i)
                {
                    var escn = experiment.GetInstances()[i] as Experimentation.ScenarioInstance;
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(escn.InstanceName, scnGuid))
                    {
                        scenario = escn;
                        scenarioNo = i;
                        break;
                    }
                }

                if (scenario != null)
                {
                    var rv = new InputUncertainty(scenario, scenarioNo);
                    // The primary response name passed to each bootstrap entry comes from the
                    // experiment's selected response, or is null when none is selected.
                    rv.Read(xr, experiment.GetSelectedResponse() != null ? experiment.GetSelectedResponse().Name : null);
                    return rv;
                }
            }

            return null;
        }

        public void WriteXml(XmlWriter xw)
        {
            xw.WriteStartElement(InputUncertaintyElement);
            Xml.XmlFormatter.WriteAttribute(xw, "Scenario", Scenario.InstanceName);
            Xml.XmlFormatter.WriteIntAttributeIfChanged(xw, "ReplicationsPerBootstrap", GetReplicationsPerBootstrap(), 0);

            // The infos element is left out while the infos are null, but BootstrapEntries is
            // always written, even when it is empty.
            if( GetInputParameterInfos() != null )
            {
                xw.WriteStartElement(InputParameterInfosElement);
                foreach (var ip in GetInputParameterInfos())
                    ip.WriteXml(xw);
                xw.WriteEndElement();
            }
            
            xw.WriteStartElement(BootstrapEntriesElement);
            foreach (var bsEntry in bootstrapEntries)
                bsEntry.WriteXml(xw);
            xw.WriteEndElement();

            xw.WriteEndElement();
        }
        #endregion

		/// <summary>
		/// Returns the entry's mean for the given name as a z-score against all entries; an entry
		/// mean of 3 with average 2 and spread 0.5 gives 2. The average and spread are recomputed
		/// on every call.
		/// </summary>
		public double StandardizedMean(BootstrapEntry r, string primaryResponseName)
        {
            var r_ij = r.GetPrimaryResponse().GetMean(primaryResponseName);
            var r_j = AverageOfMeans(primaryResponseName);
            var sigmaR_j = StandardDeviationOfMeans(primaryResponseName);

            return (r_ij - r_j) / sigmaR_j;
        }

        public double StandardizedVariance(BootstrapEntry r, string responseName)
        {
            var s_ij = r.GetPrimaryResponse().GetVariance(responseName);
            var s_j = AverageOfVariances(responseName);
            var sigmaS_j = StandardDeviationOfVariances(responseName);

            return (s_ij - s_j) / sigmaS_j;
        }

		internal UncertaintyAnalysisResult ComputeUncertainty(string primaryResponseName)
		{
			// No entries or no parameter infos produce a result with NaN, a localized message
			// naming the scenario, and no entries.
			if (bootstrapEntries.Count == 0 || GetInputParameterInfos() == null || GetInputParameterInfos().Length == 0)
			{
				var errString = string.Format(Localization.ResourceStrings.ErrorInputUncertaintyNoResultsForScenario(), Scenario.InstanceName);
				return new UncertaintyAnalysisResult(double.NaN, primaryResponseName, errString, null);
			}
			else if (bootstrapEntries.Any(b => b.GetResponseCount(primaryResponseName) != GetReplicationsPerBootstrap()))
			{
				// Every entry must hold exactly ReplicationsPerBootstrap values of the primary
				// response; any other count means at least one replication did not finish and also
				// yields NaN.
				var errString = string.Format(Localization.ResourceStrings.ErrorInputUncertaintyOneOrMoreReplicationsDidNotComplete(), Scenario.InstanceName);
				return new UncertaintyAnalysisResult(double.NaN, primaryResponseName, errString, null);
			}

			// simulation replications
			var I_R = bootstrapEntries.Count;
			// reported discrete-event simulation replications (within an identifier input parameter vector)
			var K_R = Scenario.ReplicationsRequired;
			// number of experimentation input parameters
			var m = GetInputParameterInfos().Length;

			var sigma2_Rj_arrActual = new double[m];
			var sigma2_Sj_arrActual = new double[m];
			var R_j_arrActual = bootstrapEntries.Select(b => b.GetResponseMean(primaryResponseName)).ToArray();

			// data for least-squares problem
			var N = 2 * m + 1;
			// The design matrix is stored column by column with I_R rows and N = 2m + 1 columns:
			// column 0 is all ones, column 2ip + 1 holds standardized means and column 2ip + 2
			// standardized variances. For m = 2 and I_R = 3 the array has 15 values, and parameter
			// 1 fills indices 9 to 11 and 12 to 14.
			var A_Rows = I_R * N;
			var A_arr = new double[A_Rows];

			for (int i = 0; i < I_R; ++i)
				A_arr[i + 0 * I_R] = 1.0;

			for(int ip=0; ip < GetInputParameterInfos().Length; ++ip)
			{
				// names of input parameters
				var primaryResponseInputParameterName = GetInputParameterInfos()[ip].Name;

				// These hold the standard deviations across entries of the parameter's per-entry
				// sample mean and variance, which are later used to rescale the coefficients.
				sigma2_Rj_arrActual[ip] = this.StandardDeviationOfMeans(primaryResponseInputParameterName);

				sigma2_Sj_arrActual[ip] = this.StandardDeviationOfVariances(primaryResponseInputParameterName);

				for(int j=0; j < I_R; ++j)
				{
					A_arr[(2 * ip + 1) * I_R + j] = this.StandardizedMean(bootstrapEntries[j], primaryResponseInputParameterName);
					A_arr[(2 * ip + 2) * I_R + j] = this.StandardizedVariance(bootstrapEntries[j], primaryResponseInputParameterName);
				}
			}

			Schedules.LeastSquaresFitter.FitResult Alpha;
			// The fit regresses each entry's response mean on the matrix columns; if it fails, the
			// scenario gets the same NaN result as when there is no data.
			if (!Schedules.LeastSquaresFitter.Fit(R_j_arrActual, A_arr, out Alpha))
			{
				var errString = string.Format(Localization.ResourceStrings.ErrorInputUncertaintyNoResultsForScenario(), Scenario.InstanceName);
				return new UncertaintyAnalysisResult(double.NaN, primaryResponseName, errString, null);
			}

			double totalUncertainty = 0;
			int maxCNormSquaredIndex = 0;
			var resultInitial = new List<RalnoNor.ExperimentInputUncertaintyAnalysisResultEntry>();
			for (int ip = 0; ip < m; ++ip)
			{
				var ipInfo = this.GetInputParameterInfos()[ip];
				// Coefficients are read at the same positions as the columns built above, so index
				// 2ip + 1 goes with the standardized mean and 2ip + 2 with the standardized
				// variance.
				var alpha_ipj = Alpha.Coefficients[2 * ip + 1];
				var alpha_ipjn = Alpha.Coefficients[2 * ip + 2];

				// Combines both coefficients, each rescaled by its standard deviation, with the
				// parameter's moments, divided by its sample count, into the parameter's share of
				// the uncertainty, which is then added to totalUncertainty.
				var c_NormSquared = alpha_ipj * alpha_ipj * ipInfo.Moments.firstMoment / (ipInfo.NumberOfSamples * sigma2_Rj_arrActual[ip] * sigma2_Rj_arrActual[ip])
															+
									alpha_ipjn * alpha_ipjn * (ipInfo.Moments.thirdMoment - ipInfo.Moments.firstMoment * ipInfo.Moments.firstMoment) / (ipInfo.NumberOfSamples * sigma2_Sj_arrActual[ip]  * sigma2_Sj_arrActual[ip])
                                                       				      +   2.0 * alpha_ipj * alpha_ipjn * ipInfo.Moments.secondMoment / (ipInfo.NumberOfSamples * sigma2_Rj_arrActual[ip] * sigma2_Sj_arrActual[ip]);

				totalUncertainty += c_NormSquared;
				// The entry stores -c/n as its sensitivity, so BenefitOfAdditionalSamples reads
				// back c/n: c = 0.2 with 10 samples gives 0.02.
				var benefit = -c_NormSquared / ipInfo.NumberOfSamples;
				resultInitial.Add(new RalnoNor.ExperimentInputUncertaintyAnalysisResultEntry(ipInfo.Name, c_NormSquared, benefit));

                if( resultInitial[maxCNormSquaredIndex].BenefitOfAdditionalSamples > benefit )
                    maxCNormSquaredIndex = ip;
			}

            // The tracked entry's BenefitOfAdditionalSamples, negated, becomes the divisor for
            // every relative benefit below.
            var maxCNormSquared = -resultInitial[maxCNormSquaredIndex].BenefitOfAdditionalSamples;

			// calculate relative benefit
			for (int ip = 0; ip < m; ++ip)
			{
				// Contributions become fractions of the total, so 0.2 and 0.6 become 0.25 and
				// 0.75, and each benefit is divided by maxCNormSquared; entries are rebuilt
				// because the struct's fields are readonly.
				var ri = resultInitial[ip];
				resultInitial[ip] = new RalnoNor.ExperimentInputUncertaintyAnalysisResultEntry(
					ri.InputParameterName,
					ri.ContributionToUncertainty / totalUncertainty,
					-ri.BenefitOfAdditionalSamples / maxCNormSquared);
			}

				// Worked example: totalUncertainty 0.5, ReplicationsRequired 10 and 5 replications
				// per bootstrap give sqrt(1) = 1, and a fit standard error of 0.5 makes the ratio
				// 2, so the reported value is sqrt(1 + 4), about 2.236.
				var PerfectInformationStandardDeviationRatio = Math.Sqrt((totalUncertainty * K_R) / this.GetReplicationsPerBootstrap()) / Alpha.StandardError;
			double PrimaryResponseConfidenceIntervals = Math.Sqrt(1.0 + PerfectInformationStandardDeviationRatio * PerfectInformationStandardDeviationRatio);

			// The widening factor goes into the result's StandardError field, with no message.
			var rv = new UncertaintyAnalysisResult(PrimaryResponseConfidenceIntervals, primaryResponseName, null, resultInitial.ToArray());
			return rv;
		}
    }
}
