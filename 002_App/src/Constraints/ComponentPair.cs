/*
 * Pairs a breakpoint host with one breakpoint item. The constructor sets both through private
 * setters, and afterwards they are only read through the two accessor methods, so a pair never
 * changes after it is created.
 */
namespace Constraints
{
    class ComponentPair
    {
        private IBreakpointHost host;
        private global::Properties2.BreakpointItem switchable;

        /// <summary>
        /// Neither argument is checked, so a null host or item is stored as given and returned
        /// later by the accessors.
        /// </summary>
        public ComponentPair(IBreakpointHost componentHost, global::Properties2.BreakpointItem item)
        {
            this.SetComponentHost(componentHost);
            this.SetSwitchable(item);
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public IBreakpointHost ComponentHost()
        {
            return host;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        private void SetComponentHost(IBreakpointHost componentHost)
        {
            host = componentHost;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public global::Properties2.BreakpointItem Switchable()
        {
            return switchable;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        private void SetSwitchable(global::Properties2.BreakpointItem item)
        {
            switchable = item;
        }
    }
}
