/*
 * Links a step definition to an add-in step definition and runs the add-in step at run time. The
 * step list and the Parent cache live in slots of a ServiceContainer, so definitions sharing a
 * container share both. StepInstance builds its add-in step lazily from the definition and hands
 * execution to it, inside an observer scope when one exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using GalteZa;
using GalteZa.Extensions;
using Bindings;
using Constraints;
using ModelHelpers;

namespace Resources2
{
	internal partial class StepDefinition : Tables.StepDefinition
	{
		IStepDefinition pstepDefinition;
		Guid pUniqueID;

		internal IStepDefinition GetStepDefinition()
		{
			return this.pstepDefinition;
		}

		public Guid UniqueId
		{
			get
			{
				return this.pUniqueID;
			}
		}

		/// <summary>
		/// Reads whatever WriteStepData last stored in Slot38, so both must be given the same
		/// container.
		/// </summary>
		public static IStepDefinitionCollection LoadStepList(ServiceContainer services)
		{
			return services.GetSlot<IStepDefinitionCollection>(ServiceContainer.ServiceSlot.Slot38);
		}

		public static void WriteStepData(ServiceContainer services, IStepDefinitionCollection steps)
		{
			services.SetSlot(ServiceContainer.ServiceSlot.Slot38, (object)steps);
		}

		public override Tables.StepDefinition Parent
		{
			get
			{
				// One dictionary per container, keyed by unique id, is shared by all definitions.
				// The lock keeps concurrent first lookups from building two parents for one id.
				Dictionary<Guid, StepDefinition> obj = this.Context.GetOrCreateSlot<Dictionary<Guid, StepDefinition>>(ServiceContainer.ServiceSlot.Slot39, createCache);
				StepDefinition result = null;
				lock (obj)
				{
					if (!obj.TryGetValue(this.pUniqueID, out result))
					{
						if (this.GetStepDefinition() != null)
						{
							try
							{
								result = new StepDefinition(this.GetStepDefinition(), this.Context);
							}
							catch (Exception ex)
							{
								// After a failed load the definition stands in as its own parent
								// and that result is cached, so the failure is traced once per id
								// until the cache is dropped.
								result = this;
								Trace.WriteLine($"Problem loading {Name} step for DefaultDefinition...");
								Trace.WriteLine(ex.Message);
								Trace.WriteLine(ex.StackTrace);
							}
						}
						else
						{
							// Without an add-in definition the definition is its own parent.
							result = this;
						}
						obj[this.pUniqueID] = result;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Nulls Slot39, discarding the dictionary that Parent uses as its cache.
		/// </summary>
		public static void ClearCache(ServiceContainer services)
		{
			services.SetSlot(ServiceContainer.ServiceSlot.Slot39, (object)null);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new Textures.StepInstance(this, name);
		}

		static readonly Func<ServiceContainer, Dictionary<Guid, StepDefinition>> createCache
			= new Func<ServiceContainer, Dictionary<Guid, StepDefinition>>(delegate (ServiceContainer
			  services)
			   {
				   return new Dictionary<Guid, StepDefinition>();
			   });
	}
}

namespace Textures
{
	internal class StepInstance : Resources2.ExecutableStep
	{
		IStep pstep;

		public StepInstance(Resources2.StepDefinition definition, string name) : base(definition, name)
		{
			EnsureStep();
		}

		/// <summary>
		/// Runs again on each access while pstep is null, so a step appears once an add-in
		/// definition is present. CreateStep receives this instance's property group.
		/// </summary>
		void EnsureStep()
		{
			if (this.pstep == null && this.definition != null && ((Resources2.StepDefinition)this.definition).GetStepDefinition() != null)
			{
				this.pstep = ((Resources2.StepDefinition)this.definition).GetStepDefinition().CreateStep((IPropertyReaders)this.propertyGroup);
			}
		}

		IStep step
		{
			get
			{
				EnsureStep();
				return this.pstep;
			}
		}

		/// <summary>
		/// Without a step the run ends with AlternateExit. When no observer exists the
		/// null-conditional gives null, and using accepts null, so the step then executes without a
		/// scope.
		/// </summary>
		protected override ExitType DoExecute(Definitions.TokenRunSpace2 tokenRunSpace, ValueProviders.StepContext context)
		{
			if (this.step != null)
			{
				using (((LogExpressions.ElementRunSpace)tokenRunSpace).GetRunContext().ExpressionObserverAccessor()?.BeginScope("[User Code (IStep.Execute)]", this))
				{
					return this.step.Execute((IStepExecutionContext)context);
				}
			}
			return ExitType.AlternateExit;
		}

		protected override string TypeName
		{
			get
			{
				// Falls back to the definition's own id when no add-in step backs it.
				return (this.definition as Resources2.StepDefinition).GetStepDefinition()?.UniqueID.ToString() ?? (this.definition as Resources2.StepDefinition).UniqueId.ToString();
			}
		}

		protected override string ReadableTypeName
		{
			get
			{
				return (this.definition as Resources2.StepDefinition).GetStepDefinition()?.Name ?? (this.definition as Resources2.StepDefinition).Name;
			}
		}
	}
}
