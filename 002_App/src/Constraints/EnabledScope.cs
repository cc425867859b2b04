/*
 * Disables a breakpoint item for the life of a using block, and on Dispose restores the Enabled
 * state it had when the scope was created.
 */
using System;

namespace Constraints
{
    sealed class EnabledScope : System.IDisposable
    {
        private global::Properties2.BreakpointItem item;
        private bool wasEnabled;

        public EnabledScope(global::Properties2.BreakpointItem breakpoint)
        {
            this.item = breakpoint;
            this.wasEnabled = this.item.Enabled;
            this.item.Enabled = false;
        }

        public void Dispose()
        {
            this.item.Enabled = this.wasEnabled;
        }
    }
}
