/*
 * Exposes one element run space to callers through the IElementData interface: property readers,
 * state and event collections, an execution context and the display path. The state collection,
 * event collection and execution context are each built from the wrapped run space on first
 * request and reused afterwards. Every value is read live from the run space, so the adapter holds
 * no copies of element data.
 */
using LogExpressions;
using GalteZa;
using System.Runtime.CompilerServices;

namespace App.Collections
{
	internal class ElementDataAdapter : IElementData
	{
		private ElementRunSpace runSpace;

		private StateCollection states;

		private EventCollection2 events;

		private ValueProviders.CandidateExecutionContext executionContext;

		public IPropertyReaders Properties
		{
			get
			{
				// Each member except ExecutionContext checks first that the caller is on the
				// thread allowed to use the model, and throws DorvetecCrossThreadException
				// otherwise.
				runSpace.GetModelContext().EnsureAccess<DorvetecCrossThreadException>();
				return runSpace.ElementDefinition.propertyGroup;
			}
		}

		public IStates States
		{
			get
			{
				runSpace.GetModelContext().EnsureAccess<DorvetecCrossThreadException>();
				// Created on the first read and cached, so every later call returns the same
				// collection object.
				if (states == null)
				{
					states = new StateCollection(runSpace);
				}
				return states;
			}
		}

		public IEvents Events
		{
			get
			{
				runSpace.GetModelContext().EnsureAccess<DorvetecCrossThreadException>();
				if (events == null)
				{
					events = new EventCollection2(runSpace);
				}
				return events;
			}
		}

		public IExecutionContext ExecutionContext
		{
			get
			{
				if (executionContext == null)
				{
					executionContext = new ValueProviders.CandidateExecutionContext(runSpace);
				}
				return executionContext;
			}
		}

		public string HierarchicalDisplayName
		{
			get
			{
				runSpace.GetModelContext().EnsureAccess<DorvetecCrossThreadException>();
				return runSpace.GetDisplayPath();
			}
		}

		/// <summary>
		/// The run space is stored as given; members dereference it without a null check.
		/// </summary>
		public ElementDataAdapter(ElementRunSpace y)
		{
			runSpace = y;
		}

		[SpecialName]
		public ElementRunSpace GetRunSpace()
		{
			return runSpace;
		}
	}
}
