/*
 * Holds one observed value of one experiment response in one replication of a scenario, as a
 * read-only row. The scenario and response names are read from those objects on each access, so a
 * rename shows up without rebuilding the row.
 */
using System.Reflection;
using Experimentation;
using App.Experiments;


namespace RalnoNor
{
	[Obfuscation(Exclude = true)]
	internal class ExperimentResponseResultDetail
	{
		private readonly ScenarioInstance _scenario;

		/// <summary>
		/// The replication number as given by the caller; no range is checked.
		/// </summary>
		private readonly int _replication;

		private readonly ExperimentResponse _response;

		private readonly double _value;

		public ExperimentResponseResultDetail(ScenarioInstance scenario, int replication, ExperimentResponse response, double value)
		{
			_scenario = scenario;
			_replication = replication;
			_response = response;
			_value = value;
		}

		[Obfuscation(Exclude = true)]
		public string ScenarioName
		{
			get
			{
				return _scenario.InstanceName;
			}
		}

		[Obfuscation(Exclude = true)]
		public int Replication
		{
			get
			{
				return _replication;
			}
		}

		[Obfuscation(Exclude = true)]
		public string ResponseName
		{
			get
			{
				return _response.Name;
			}
		}

		[Obfuscation(Exclude = true)]
		public double Value
		{
			get
			{
				return _value;
			}
		}
	}
}
