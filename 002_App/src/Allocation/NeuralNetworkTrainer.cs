/*
 * Repeats training-data generation runs until the summed record counts of models with a limit
 * reach their summed limits. Each pass ends any active run, bumps the replication number, and
 * throws if it adds no progress.
 */
using App.Experiments;
using Constraints;
using Localization;
using Recording;

namespace Allocation
{
	internal static class NeuralNetworkTrainer
	{
		public static void TrainModel(ModelSession run, Calendar.PumpCallback callback)
		{
			Calendar.PumpCallback stepCallback = () =>
			{
				callback.Invoke();
				// At 100 percent mid-run, the clock's duration is set to its current hours and its
				// held flag is cleared.
				if (run.HasActiveRun() && ComputeProgressPercent(run) == 100.0)
				{
					Calendar calendar = run.currentRun.Clock();
					calendar.SetDurationHours(calendar.CurrentHours());
					calendar.SetHeld(false);
				}
			};
			do
			{
				if (run.HasActiveRun())
				{
					run.EndRun(false);
				}
				RunSetup3 settings = run.GetRunSettings();
				int number = settings.GetNeuralNetworkReplicationNumber();
				settings.SetNeuralNetworkReplicationNumber(number + 1);
				double num = ComputeProgressPercent(run);
				run.RunWithFrames(stepCallback, ModelSession.RunMode.GenerateNeuralNetworkTrainingData, int.MaxValue, true, true);
				callback.Invoke();
				// A pass that gains nothing would loop forever, so it throws. With no limited
				// models progress is NaN, which never equals num, and NaN < 100 is false, so the
				// loop ends after one pass.
				if (ComputeProgressPercent(run) == num)
				{
					throw new GalteZa.DorvetecRuntimeException(ResourceStrings.ErrorNeuralNetworkGenerateTrainingDataProgressException());
				}
			}
			while (run.HasActiveRun() && ComputeProgressPercent(run) < 100.0);
		}

		public static double ComputeProgressPercent(ModelSession run)
		{
			int num = 0;
			int num2 = 0;
			foreach (NeuralNetworkModel model in run.GetObjectDefinition().GetFacilityHelper())
			{
				if (model.HasTrainingDataRecordsLimit())
				{
					num += model.TrainingDataRecordsCount();
					num2 += model.MaximumTrainingDataRecords();
				}
			}
			if (num2 == 0)
			{
				return double.NaN;
			}
			if (num >= num2)
			{
				return 100.0;
			}
			// Example: 300 of 1000 and 200 of 1000 records give 500 / 2000 = 25.0.
			return (double)num / (double)num2 * 100.0;
		}
	}
}
