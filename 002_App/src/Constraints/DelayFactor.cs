/*
 * Pairs a scale factor with an optional function that recomputes it for a given event. ForEvent
 * returns the function's value for the event, or the current factor when there is no function, and
 * keeps the function for later calls. Unit is factor 1 with no function, which leaves delays
 * unchanged in CalendarEvent's Suspend and Resume.
 */
using System;
namespace Constraints {
    internal readonly struct DelayFactor {
        private readonly double factor;
        private readonly Func<CalendarEvent, double> delayMultiplierFunc;
        public DelayFactor(double value, Func<CalendarEvent, double> getDelayMultiplierFunc) {
            factor = value;
            delayMultiplierFunc = getDelayMultiplierFunc;
        }
        public double Factor() {
            return factor;
        }
        public DelayFactor ForEvent(CalendarEvent item) {
            var multiplier = delayMultiplierFunc?.Invoke(item) ?? Factor();
            return new DelayFactor(multiplier, delayMultiplierFunc);
        }
        public static readonly DelayFactor Unit = new DelayFactor(1, null);
    }
}
