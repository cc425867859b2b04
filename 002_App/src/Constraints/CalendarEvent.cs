/*
 * Holds one schedulable entry: an hour-based priority, a kind, a payload and a callback, together
 * with the bookkeeping Calendar keeps on it — scheduled flag, heap position, sequence stamp, mode
 * and pin. Heap position -1 means it is in the ready queue, -2 means it has not been placed, and
 * other values are heap indexes. Suspend and Resume take it out of and back into its calendar,
 * turning its absolute hour into a remaining delay and back through a DelayFactor. Reset restores
 * the values a pooled instance starts with.
 */
using System;
namespace Constraints {
    internal class CalendarEvent : IComparable<CalendarEvent> {
        private bool isActive = true;
        private double priority;
        /// <summary>
        /// Kind 3 is the default after construction or Reset.
        /// </summary>
        private int kind = 3;
        private object payload;
        private TableRowHandler callback;
        private bool isScheduled;
        private bool isLocked;
        private TableChangeKind mode;
        private ulong sequence;
        private int heapPosition = -2;
        private bool isPinned;
        private TableRowHandler pauseCallback;
        private TableRowHandler resumeCallback;
        private DelayFactor delayScale = DelayFactor.Unit;
        private readonly Calendar calendar;
        public CalendarEvent(Calendar owner) {
            calendar = owner;
        }
        internal void Activate() {
            SetActive(true);
        }
        public bool IsActive() {
            return isActive;
        }
        public void SetActive(bool value) {
            isActive = value;
        }
        public double Priority() {
            return priority;
        }
        public void SetPriority(double value) {
            priority = value;
        }
        public int Kind() {
            return kind;
        }
        public void SetKind(int value) {
            kind = value;
        }
        public object Payload() {
            return payload;
        }
        public void SetPayload(object value) {
            payload = value;
        }
        public TableRowHandler Callback() {
            return callback;
        }
        public void SetCallback(TableRowHandler value) {
            callback = value;
        }
        public bool IsScheduled() {
            return isScheduled;
        }
        public void SetScheduled(bool value) {
            isScheduled = value;
        }
        public bool IsLocked() {
            return isLocked;
        }
        public void SetLocked(bool value) {
            isLocked = value;
        }
        public TableChangeKind Mode() {
            return mode;
        }
        public void SetMode(TableChangeKind value) {
            mode = value;
        }
        public ulong Sequence() {
            return sequence;
        }
        public void SetSequence(ulong value) {
            sequence = value;
        }
        public int HeapPosition() {
            return heapPosition;
        }
        public void SetHeapPosition(int value) {
            heapPosition = value;
        }
        public bool IsPinned() {
            return isPinned;
        }
        public void SetPinned(bool value) {
            isPinned = value;
        }
        /// <summary>
        /// Only a scheduled event is suspended. Its priority becomes the remaining delay divided by
        /// the scale: for example, priority 10 at hour 4 with factor 2 stores 3. It is then
        /// unscheduled, and the pause callback is invoked.
        /// </summary>
        public void Suspend() {
            if (IsScheduled()) {
                SetPriority((Priority() - calendar.CurrentHours()) / DelayScale().Factor());
                calendar.Unschedule(this);
                PauseCallback()?.Invoke(this);
            }
        }
        public TableRowHandler PauseCallback() {
            return pauseCallback;
        }
        public void SetPauseCallback(TableRowHandler value) {
            pauseCallback = value;
        }
        /// <summary>
        /// Only an unscheduled event is resumed. The scale is refreshed first, then the delay
        /// becomes an absolute hour: stored 3 at hour 6 with factor 2 gives 12. A future hour goes
        /// to the heap; a hour not after now goes to the ready queue, which resets the priority to
        /// the current hour.
        /// </summary>
        public void Resume() {
            if (!IsScheduled()) {
                SetDelayScale(DelayScale().ForEvent(this));
                SetPriority(calendar.CurrentHours() + Priority() * DelayScale().Factor());
                if (Priority() > calendar.CurrentHours()) {
                    calendar.Schedule(this);
                } else {
                    calendar.EnqueueReady(this);
                }
                ResumeCallback()?.Invoke(this);
            }
        }
        public TableRowHandler ResumeCallback() {
            return resumeCallback;
        }
        public void SetResumeCallback(TableRowHandler value) {
            resumeCallback = value;
        }
        public DelayFactor DelayScale() {
            return delayScale;
        }
        public void SetDelayScale(DelayFactor value) {
            delayScale = value;
        }
        internal void Reset() {
            SetPriority(0);
            SetKind(3);
            SetPayload(null);
            SetCallback(null);
            SetScheduled(false);
            SetLocked(false);
            SetMode(TableChangeKind.Change0);
            SetSequence(0u);
            SetHeapPosition(-2);
            SetPinned(false);
            SetPauseCallback(null);
            SetResumeCallback(null);
            SetDelayScale(DelayFactor.Unit);
        }
        /// <summary>
        /// Null compares as smaller. A lower kind sorts first, and within a kind the comparison is
        /// negated, so the event with the larger sequence stamp sorts first.
        /// </summary>
        public int CompareTo(CalendarEvent other) {
            if (other == null) {
                return 1;
            }
            var result = Kind().CompareTo(other.Kind());
            if (result != 0) {
                return result;
            }
            return -Sequence().CompareTo(other.Sequence());
        }
    }
}
