/*
 * Keeps one calendar event, rented from the run context's event pool, that falls due when a
 * state's value crosses a threshold in a given direction. The constructor subscribes to the
 * state's changes. Schedule sets the threshold, direction, handler, payload and priorities and
 * forces a first check, and each later change reaches CheckCrossing through handleRateNameChanged.
 * CheckCrossing asks the state for the time until the cross, then adds, moves, re-queues or
 * removes the event and records in scheduledTime when it is due. Cancel clears the threshold and
 * callback, so later checks only keep the event off the calendar.
 */
using Dorvetec;

namespace Descriptors {
	/// <summary>
	/// Class that manages crosses notifications.
	/// </summary>
	internal class CrossingScheduler {
		private readonly Bindings.StateInstance activeQHE;
		/// <summary>
		/// Passed to GetTimeUntilCross and GetRateValue; the constructors without it use -1.
		/// </summary>
		private readonly int crossIndex;
		private readonly Constraints.Calendar calendar;
		private readonly Constraints.CalendarEvent eventItem;
		private Dorvetec.DorvetecEnums.CrossDirection _crossDirection;
		/// <summary>
		/// Due time of the event last put on the calendar, or NaN when there is none. It is
		/// compared with the clock to avoid queuing twice in the same instant.
		/// </summary>
		private double scheduledTime = double.NaN;
		private int eventPriority;
		/// <summary>
		/// When set, these functions override the fixed priorities and receive the event payload.
		/// </summary>
		private System.Func<object, int> getCrossCurrentPriorityFunc;
		private int eventFuturePriority;
		private System.Func<object, int> getCrossFuturePriorityFunc;
		bool cancelIfNoMove;
		public CrossingScheduler(Bindings.StateInstance item) : this(item, -1, true) { }
		public CrossingScheduler(Bindings.StateInstance item, int valueIndex) : this(item, valueIndex, true) { }
		public CrossingScheduler(Bindings.StateInstance item, bool scheduleImmediately) : this(item, -1, scheduleImmediately) { }
		public CrossingScheduler(Bindings.StateInstance item, int valueIndex, bool scheduleImmediately) {
			this.activeQHE = item;
			this.crossIndex = valueIndex;
			this.activeQHE.AddSubscription(new System.Action<Properties.OwnerIndex>(this.handleRateNameChanged), null);
			this.calendar = item.GetRunSpace().GetModelContext();
			this.eventItem = this.activeQHE.GetRunSpace().GetRunContext().GetEventPool().Rent();
			this.eventItem.SetActive(false);
			// A deferred crossing (Change2) does not keep the run going on its own: the calendar halts
			// when only such events are left.
			this.eventItem.SetMode(scheduleImmediately ? Constraints.TableChangeKind.Change0 : Constraints.TableChangeKind.Change2);
		}
	
		/// <summary>
		/// Uses fixed priority 3 for both an immediate and a future crossing.
		/// </summary>
		public void Schedule(double compareValue, Dorvetec.DorvetecEnums.CrossDirection direction, Constraints.TableRowHandler eventHandler, object state, bool cancelIfNoMove = false) {
			ScheduleWithPriorities(compareValue, direction, eventHandler, state, 3, 3, null, null, cancelIfNoMove);
		}
		public void Schedule(double compareValue, Dorvetec.DorvetecEnums.CrossDirection direction, Constraints.TableRowHandler eventHandler, object state, int currentEventPriority, int futureEventPriority, bool cancelIfNoMove = false) {
			ScheduleWithPriorities(compareValue, direction, eventHandler, state, currentEventPriority, futureEventPriority, null, null, cancelIfNoMove);
		}
		public void Schedule(double compareValue, Dorvetec.DorvetecEnums.CrossDirection direction, Constraints.TableRowHandler eventHandler, object state, System.Func<object, int> getCurrentEventPriorityFunc, System.Func<object, int> getFutureEventPriorityFunc, bool cancelIfNoMove = false) {
			ScheduleWithPriorities(compareValue, direction, eventHandler, state, 3, 3, getCurrentEventPriorityFunc, getFutureEventPriorityFunc, cancelIfNoMove);
		}
		/// <summary>
		/// scheduledTime is reset before the check so that the same-instant guard in CheckCrossing
		/// does not block a re-schedule made at the current time.
		/// </summary>
		public void ScheduleWithPriorities(double compareValue, Dorvetec.DorvetecEnums.CrossDirection direction, Constraints.TableRowHandler eventHandler, object state, int currentEventPriority, int futureEventPriority, System.Func<object, int> getCurrentEventPriorityFunc, System.Func<object, int> getFutureEventPriorityFunc, bool cancelIfNoMove) {
			this.CrossTime = compareValue;
			this.Direction = direction;
			this.eventItem.SetCallback(eventHandler);
			this.eventItem.SetPayload(state);
			this.eventPriority = currentEventPriority;
			this.eventFuturePriority = futureEventPriority;
			this.getCrossCurrentPriorityFunc= getCurrentEventPriorityFunc;
			this.getCrossFuturePriorityFunc= getFutureEventPriorityFunc;
			this.cancelIfNoMove = cancelIfNoMove;
			this.scheduledTime = double.NaN;
			// Force a check
			this.CheckCrossing(-1);
		}

		private double _crossValue = double.NaN;
		public double CrossTime {
			get {
				return this._crossValue;
			}
			private set {
				this._crossValue = value;
			}
		}

		public Dorvetec.DorvetecEnums.CrossDirection Direction {
			get {
				return this._crossDirection;
			}
			private set {
				this._crossDirection = value;
			}
		}

		/// <summary>
		/// The event's Priority() holds its due time in hours, set from CurrentHours() + dSecs in
		/// CheckCrossing. It is NaN while the event is off the calendar.
		/// </summary>
		public double EventTime {
			get {
				if (this.eventItem.IsScheduled()) {
					return this.eventItem.Priority();
				}
				return double.NaN;
			}
		}

		/// <summary>
		/// For example, an event due at 12.5 with the clock at 10 gives 2.5.
		/// </summary>
		public double RemainingTime {
			get {
				if (this.eventItem.IsScheduled()) {
					return this.eventItem.Priority() - this.calendar.CurrentHours();
				}
				return double.NaN;
			}
		}

		public int CurrentPriority() {
			if (this.getCrossCurrentPriorityFunc != null) {
				return this.getCrossCurrentPriorityFunc(this.eventItem.Payload());
			}
			return this.eventPriority;
		}

		public int FuturePriority() {
			if (this.getCrossFuturePriorityFunc != null) {
				return this.getCrossFuturePriorityFunc(this.eventItem.Payload());
			}
			return this.eventFuturePriority;
		}
		
		public Constraints.TableRowHandler EventType {
			get {
				return this.eventItem.Callback();
			}
		}
		public object EventPayload {
			get {
				return this.eventItem.Payload();
			}
		}
		private void handleRateNameChanged(Properties.OwnerIndex e) {
			this.CheckCrossing(e.Index());
		}

		/// <summary>
		/// NaN never equals the clock, so this is false after Cancel or when nothing is scheduled.
		/// </summary>
		public bool IsScheduledNow {
			get {
				return this.scheduledTime== this.calendar.CurrentHours();
			}
		}

		/// <summary>
		/// parameterIndex is the changed parameter reported by the subscription, or -1 for a forced
		/// check. It matters only for the cancelIfNoMove rule below.
		/// </summary>
		private void CheckCrossing(int parameterIndex) {
			if (double.IsNaN( this.CrossTime) || double.IsNaN( this.activeQHE.ExpressionValue.GetNumber())) {
				if (this.eventItem.IsScheduled()) {
					this.calendar.Unschedule(this.eventItem);
					this.scheduledTime = double.NaN;
				}
				return;
			}

			double dSecs = this.activeQHE.GetTimeUntilCross(this.crossIndex,  this.CrossTime, this.Direction);

			// sameTime holds when dSecs is zero or so small that adding it leaves the clock
			// unchanged, e.g. 1e-12 hours at a clock of 1e6 hours. A dSecs of -1 never counts.
			bool sameTime = dSecs!=-1 && this.calendar.CurrentHours() + dSecs ==this.calendar.CurrentHours();
			if (dSecs >= 0.0 || sameTime) {
				if (!this.eventItem.IsScheduled()) {
					if (sameTime) {
						// The event is already queued for this very instant, so it is not queued
						// again.
						if (this.scheduledTime == this.calendar.CurrentHours()) { 
							return;
						}
						eventItem.SetKind(this.CurrentPriority());
						this.calendar.EnqueueReady(eventItem);
					} else {
						this.eventItem.SetPriority( this.calendar.CurrentHours() + dSecs);
						eventItem.SetKind(this.FuturePriority());
						this.calendar.Schedule(eventItem);
					}
				} else if (this.eventItem.HeapPosition()== -1) {
					// A scheduled event at heap position -1 is outside the time-ordered heap, so
					// it is removed and added again instead of repositioned.
					this.calendar.Unschedule(eventItem);
					if (sameTime) {
						eventItem.SetKind(this.CurrentPriority());
						this.calendar.EnqueueReady(eventItem);
					} else {
						this.eventItem.SetPriority( this.calendar.CurrentHours() + dSecs);
						eventItem.SetKind(this.FuturePriority());
						this.calendar.Schedule(eventItem);
					}
				} else if (sameTime) {
					this.calendar.Unschedule(eventItem);
					eventItem.SetKind(this.CurrentPriority());
					this.calendar.EnqueueReady(eventItem);
				} else {
					// The event is still in the heap and due later, so only its time changes and
					// Reposition restores the heap order.
					this.eventItem.SetPriority( this.calendar.CurrentHours() + dSecs);
					this.calendar.Reposition(eventItem);
				}

				this.scheduledTime = this.eventItem.Priority();
				return;
			}
			// With no cross ahead the event is dropped. It stays only when it is due now and the
			// rate still moves in the crossing direction, meaning the cross is happening at this
			// instant.
			if (this.eventItem.IsScheduled()) {
				if (dSecs != -1 && this.eventItem.Priority() == this.calendar.CurrentHours()) {
					if (this.Direction == Dorvetec.DorvetecEnums.CrossDirection.Positive && this.activeQHE.GetRateValue(crossIndex) > 0 ||
						this.Direction == Dorvetec.DorvetecEnums.CrossDirection.Negative && this.activeQHE.GetRateValue(crossIndex) < 0) {
						return;
					}
				}

				// Unless cancelIfNoMove is set, an event due now stays when a rate parameter change
				// set the rate to zero.
				if (!cancelIfNoMove && this.eventItem.Priority() == this.calendar.CurrentHours() &&
					this.activeQHE.IsRateParameter(this.crossIndex, parameterIndex) && this.activeQHE.GetRateValue(crossIndex) == 0) {
					return;
				}

				this.calendar.Unschedule(this.eventItem);
				this.scheduledTime = double.NaN;
			}
		}
		/// <summary>
		/// The subscription stays, but with CrossTime at NaN each later CheckCrossing only
		/// unschedules.
		/// </summary>
		public void Cancel() {
			this.CrossTime = double.NaN;
			this.eventItem.SetCallback(null);
			this.eventItem.SetPayload(null);
			scheduledTime= double.NaN;
			getCrossCurrentPriorityFunc = null;
			getCrossFuturePriorityFunc = null;
			this.calendar.Unschedule(this.eventItem);
		}
	}
}
