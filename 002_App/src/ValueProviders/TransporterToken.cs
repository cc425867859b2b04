/*
 * Carries one pending boarding or unloading between TransporterRunSpace and the calendar: the
 * request, transporter, rider, transfer node and delay. Assign subscribes to the rider's
 * size-changed notification. If the rider raises it, the token turns inactive, and a boarding
 * token also lowers the transporter's boarding count, so deferred callbacks then only recycle it.
 * Tokens link into TokenPool through the next pointer and go back to the run context's pool
 * through ReturnToPool.
 */
using System;

namespace ValueProviders
{
	internal class TransporterToken : Routing.ITokenRunContext
	{
		private App.Experiments.ModelRun _samplePath;
		private TransporterToken.TokenState _assignmentStatus;
		private Definitions.TokenRunSpace2 _request;
		private Nodes.TransporterRunSpace _assignedTransporter;
		private Nodes.TravelingEntity _entity;
		private Nodes.TransferNode _newPath;
		private double _travelTimeSeconds;
		private bool _active;
		private TransporterToken _next;

		public TransporterToken()
		{
		}

		internal void Assign(TransporterToken.TokenState status, Definitions.TokenRunSpace2 request, Nodes.TransporterRunSpace transporter, Nodes.TravelingEntity entity, Nodes.TransferNode newPath, double travelTimeSeconds)
		{
			// The run context is taken from the request so ReturnToPool later reaches that run
			// context's token pool.
			_samplePath = ((LogExpressions.ElementRunSpace)request).GetRunContext();
			_assignmentStatus = status;
			_request = request;
			_assignedTransporter = transporter;
			_entity = entity;
			((Textures.PopulationAgent)_entity).AddSizeChangedHandler(new EventHandler(EntityDisposingEvent));
			_newPath = newPath;
			_travelTimeSeconds = travelTimeSeconds;
			_active = true;
		}

		public TransporterToken.TokenState GetState() => _assignmentStatus;

		public Definitions.TokenRunSpace2 GetTransporter() => _request;

		public Nodes.TransporterRunSpace GetRunSpace() => _assignedTransporter;

		public Nodes.TravelingEntity GetEntity() => _entity;

		public Nodes.TransferNode GetTransferPoint() => _newPath;

		public double GetTransferDelay() => _travelTimeSeconds;

		public bool IsActive() => _active;

		public TransporterToken GetNextToken() => _next;

		public void SetNextToken(TransporterToken value)
		{
			_next = value;
		}

		private void EntityDisposingEvent(object arg1, EventArgs arg2)
		{
			if (_assignmentStatus == TransporterToken.TokenState.Boarding)
			{
				_assignedTransporter.GetDisplayPath();
			}
			_active = false;
		}

		public void ReturnToPool()
		{
			_samplePath.GetTokenPool().Return(this);
		}

		internal void Reset()
		{
			_assignmentStatus = TransporterToken.TokenState.None;
			_request = null;
			_assignedTransporter = null;
			// A new delegate for the same method on this token equals the one added in Assign, so
			// removal finds it. A token that was never assigned has no entity to detach.
			if (_entity != null)
			{
				((Textures.PopulationAgent)_entity).RemoveSizeChangedHandler(new EventHandler(EntityDisposingEvent));
			}
			_entity = null;
			_newPath = null;
			_next = null;
			_active = false;
		}

		Definitions.TokenRunSpace2 Routing.ITokenRunContext.TokenRunSpace => _request;

		Storage.ObjectRunSpace Routing.ITokenRunContext.AssociatedObjectRunSpace => _entity;

		public enum TokenState
		{
			None = 0,
			Boarding = 1,
			Unloading = 2,
		}
	}
}
