/*
 * Tracks a time-weighted sum of the run space's active setup count on the model clock. Each
 * mutator adds the hours elapsed since the last update multiplied by a setup count, then moves the
 * update time to now. WeightedAverage returns that sum plus the still-open interval at the current
 * count, without dividing by elapsed time. For example, a sum of 0, last update at 10 and count 2
 * gives 8 at time 14.
 */
using App.Inventory;

namespace Constraints;

internal class WeightedTimeAccumulator
{
    private readonly ChangeoverRunSpace runSpace;

    private double accumulatedValue;

    private int changeCount;

    private double weightedSum;

    private double lastUpdateTime;

    public WeightedTimeAccumulator(ChangeoverRunSpace eval)
    {
        runSpace = eval;
    }

    /// <summary>
    /// Restarts the accumulation at now, seeds the change count from the active count, and stores
    /// the current time as the accumulated value.
    /// </summary>
    internal void Reset()
    {
        SetChangeCount(runSpace.GetActiveSetupCount());
        weightedSum = 0d;
        lastUpdateTime = CurrentTime();
        SetAccumulatedValue(CurrentTime());
    }

    public double AccumulatedValue()
    {
        return accumulatedValue;
    }

    private void SetAccumulatedValue(double value)
    {
        accumulatedValue = value;
    }

    public int ChangeCount()
    {
        return changeCount;
    }

    private void SetChangeCount(int value)
    {
        changeCount = value;
    }

    public double WeightedAverage()
    {
        return weightedSum + (CurrentTime() - lastUpdateTime) * runSpace.GetActiveSetupCount();
    }

    /// <summary>
    /// Bumps the change count by one and closes the interval at one below the active count.
    /// </summary>
    public void DecrementCounted()
    {
        this.SetChangeCount(this.ChangeCount() + 1);
        weightedSum += (CurrentTime() - lastUpdateTime) * (runSpace.GetActiveSetupCount() - 1);
        lastUpdateTime = CurrentTime();
    }

    public void Increment()
    {
        // The elapsed interval is weighted at one above the current active count; at time 14 with
        // count 2 and last update 10, this adds 12.
        weightedSum += (CurrentTime() - lastUpdateTime) * (runSpace.GetActiveSetupCount() + 1);
        lastUpdateTime = CurrentTime();
    }

    public void Decrement()
    {
        weightedSum += (CurrentTime() - lastUpdateTime) * (runSpace.GetActiveSetupCount() - 1);
        lastUpdateTime = CurrentTime();
    }

    public void IncrementFromRelease()
    {
        weightedSum += (CurrentTime() - lastUpdateTime) * (runSpace.GetActiveSetupCount() + 1);
        lastUpdateTime = CurrentTime();
    }

    private double CurrentTime()
    {
        return runSpace.GetModelContext().CurrentHours();
    }
}
