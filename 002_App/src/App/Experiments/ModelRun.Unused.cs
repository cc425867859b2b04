using Sys = System;

namespace App.Experiments;

// Members of another version that nothing calls; their types (StepTaskPool, StepItemPool,
// RuntimeExtension) are in no part of the engine. Out of the build (README).
internal partial class ModelRun
{
	private StepTaskPool stepTaskPool;

	private StepItemPool stepItemPool;

	private RuntimeExtension runtimeExtension;

	[Sys.Runtime.CompilerServices.SpecialName]
	public StepTaskPool GetStepTaskPool()
	{
		if (stepTaskPool == null)
		{
			stepTaskPool = new StepTaskPool();
		}
		return stepTaskPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public StepItemPool GetStepItemPool()
	{
		if (stepItemPool == null)
		{
			stepItemPool = new StepItemPool();
		}
		return stepItemPool;
	}

	internal RuntimeExtension runtimeExtensionProperty
	{
		get
		{
			return runtimeExtension;
		}
		set
		{
			runtimeExtension = value;
		}
	}
}
