/*
 * Carries the queue value and delta from before and after a recomputation in NodeInput, which
 * raises it with the transfer node as sender. All four fields are set once, in the constructor.
 */
using System;
using GalteZa;
using GalteZa.Extensions;

namespace App.Collections
{
    class InputChangedEventArgs : EventArgs
    {
        public readonly double PreviousValue;

        public readonly double CurrentValue;

        public readonly double PreviousDelta;

        public readonly double CurrentDelta;

        public InputChangedEventArgs(double previousValue, double currentValue, double previousDelta, double currentDelta)
        {
            PreviousValue = previousValue;
            CurrentValue = currentValue;
            PreviousDelta = previousDelta;
            CurrentDelta = currentDelta;
        }
    }
}
