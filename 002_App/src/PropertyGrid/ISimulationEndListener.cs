/*
 * Receives the run time and statistics when a simulation ends, and returns a bool.
 */
namespace PropertyGrid;

using System;
using ComponentExtensions;

internal interface ISimulationEndListener
{
    bool NotifySimulationEnded(DateTime simulationRunTime, ConversionContext statistics);
}
