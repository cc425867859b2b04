using System;
using Dorvetec.DorvetecEnums;
using Dorvetec.Engine;
using Dorvetec.Engine.Resources;
using Routing;
using Localization;
using Definitions;
using PropertyGrid;

namespace App.Experiments;

/// <summary>
/// This class holds the current and previous objects that describe the available Resource Auto States.  It also compares
/// the set functions to the current state variables to deterimine when an internal state change should occur.
/// </summary>
internal class ResourceStateMonitor : IStateSource
{
    private readonly ResourceCapacity m_fcState;
    private ResourceAutoState m_prevResourceAutoState;
    private ResourceAutoState m_curResourceAutoState;
    private ResourceUtilizationType[] m_resourceUtilizationTypes;

    // These table rows define all of the Auto State conditions that may be associated with a function call.
    // The rows are examined in the order defined here.
    private readonly StateConditions m_fcStateStarved =    new StateConditions(Requirement.Zero,     Requirement.Positive, Requirement.Positive, Requirement.Positive);
    private readonly StateConditions m_fcStateBusy =       new StateConditions(Requirement.Zero,     Requirement.Zero,     Requirement.Positive, Requirement.Positive);
    private readonly StateConditions m_fcStateBlocked =    new StateConditions(Requirement.Zero,     Requirement.Zero,     Requirement.Positive, Requirement.Zero);
    private readonly StateConditions m_fcStateFailure =    new StateConditions(Requirement.Zero,     Requirement.DontCare, Requirement.Zero,     Requirement.DontCare);
    private readonly StateConditions m_fcStateOffShift =   new StateConditions(Requirement.Positive, Requirement.DontCare, Requirement.DontCare, Requirement.DontCare);

    public event EventHandler? StateChanged;

    /// <summary>
    /// Constructor that holds the object that contains the state variables related to the function call.
    /// </summary>
    /// <param name="fcState"></param>
    public ResourceStateMonitor(ResourceCapacity fcState)
    {
        m_fcState = fcState;
    }

    /// <summary>
    /// This function examines all of the Auto States and compares them the the Set function values <br />
    /// to determine whether an internal state change should be made.  Note, that only one Auto State will be active <br />
    /// at any time.  This function returns true if the state changes because a function call will only be needed when <br />
    /// an Auto State change occurs.
    /// </summary>
    /// <returns>True if an internal state change occurs.</returns>
    internal bool UpdateState()
    {
        // Captured before the row checks so that a change can be detected and the old value kept
        // as the previous state.
        var prevResourceState = m_curResourceAutoState;

        // The rows are tried in this fixed order and the first one that matches wins, so
        // reordering these branches changes which state is chosen when more than one row fits the
        // same figures.
        if (CheckCondition(m_fcStateStarved))
        {
            m_curResourceAutoState = ResourceAutoState.Starved;
        }
        else if (CheckCondition(m_fcStateBusy)) 
        { 
            m_curResourceAutoState = ResourceAutoState.Busy;
        }
        else if (CheckCondition(m_fcStateBlocked)) 
        { 
            m_curResourceAutoState = ResourceAutoState.Blocked;
        }
        else if (CheckCondition(m_fcStateFailure)) 
        { 
            m_curResourceAutoState = ResourceAutoState.Failed;
        }
        else if (CheckCondition(m_fcStateOffShift)) 
        { 
            // When no row matches, the current state is left as it was and no change is reported.
            m_curResourceAutoState = ResourceAutoState.OffShift;
        }
        // The previous state, the trace and the notice are updated only on an actual transition,
        // so repeated calls with unchanged figures stay silent and return false.
        if (m_curResourceAutoState != prevResourceState)
        {
            // Tracing happens before the StateChanged notice, so the trace line shows the
            // transition before any handler reacts to it.
            if (m_fcState.Owner().TraceFlag)
            {
                string traceText = string.Format(ResourceStrings.ResourceAutoStateStateChanged(), prevResourceState, m_curResourceAutoState, m_fcState.Owner().HierarchicalName);
                m_fcState.Owner().traceMethod((TokenRunSpace2)null, ScopeKind.Scope0, traceText);
            }

            // The previous state is only overwritten on a change, so it always holds the state in
            // effect just before the latest transition.
            m_prevResourceAutoState = prevResourceState;

            // Handlers run synchronously inside UpdateState, and the current and previous values
            // are already updated when they run.
            StateChanged?.Invoke(this, EventArgs.Empty);

            return true;
        }

        return false;
    }

    /// <summary>
    /// DontCare lets a row ignore a figure entirely, so that figure is skipped in CheckCondition.
    /// </summary>
    private enum Requirement
    {
        DontCare,
        Positive,
        Zero
    }

    /// <summary>
    /// Each row holds one requirement per figure. Capacity is checked against Capacity(), Failures
    /// against AllocatedCapacity(), OnShift against SeizeCount(), and ICSOrBrkDwn against
    /// HasAllocations().
    /// </summary>
    private struct StateConditions
    {
        private readonly Requirement m_eCapacity;
        private readonly Requirement m_eFailures;
        private readonly Requirement m_eOnShift;
        private readonly Requirement m_eICSOrBrkDwn;

        public StateConditions(
            Requirement eCapacity,
            Requirement eFailures,
            Requirement eOnShift,
            Requirement eICSOrBrkDwn)
        {
            m_eCapacity = eCapacity;
            m_eFailures = eFailures;
            m_eOnShift = eOnShift;
            m_eICSOrBrkDwn = eICSOrBrkDwn;
        }

        /// <summary>
        /// Returns the capacity requirement, which CheckCondition compares with Capacity().
        /// </summary>
        public readonly Requirement GetCountRequirement()
        {
            return m_eCapacity;
        }

        /// <summary>
        /// Returns the failures requirement, which CheckCondition compares with
        /// AllocatedCapacity().
        /// </summary>
        public readonly Requirement GetLevelRequirement()
        {
            return m_eFailures;
        }

        /// <summary>
        /// Returns the on-shift requirement, which CheckCondition compares with SeizeCount().
        /// </summary>
        public readonly Requirement GetCapacityRequirement()
        {
            return m_eOnShift;
        }

        /// <summary>
        /// Returns the ICSOrBrkDwn requirement, which CheckCondition compares with
        /// HasAllocations().
        /// </summary>
        public readonly Requirement GetFlagRequirement()
        {
            return m_eICSOrBrkDwn;
        }
    }

    /// <summary>
    /// Function to get the ResourceUtilizationType for a particular key.
    /// </summary>
    /// <param name="key">Determines the ResourceAutoState to use.</param>
    /// <returns>The ResourceUtilizationType</returns>
    public ResourceUtilizationType GetUtilizationType(int key)
    {
        // The table is built lazily on the first call and then reused.
        if (m_resourceUtilizationTypes == null)
        {
            // Only index 1 counts as utilized. A key outside 0 to 4 makes the array access throw
            // IndexOutOfRangeException.
            m_resourceUtilizationTypes = new ResourceUtilizationType[5];
            m_resourceUtilizationTypes[0] = ResourceUtilizationType.NotUtilized;
            m_resourceUtilizationTypes[1] = ResourceUtilizationType.Utilized;
            m_resourceUtilizationTypes[2] = ResourceUtilizationType.NotUtilized;
            m_resourceUtilizationTypes[3] = ResourceUtilizationType.NotUtilized;
            m_resourceUtilizationTypes[4] = ResourceUtilizationType.NotUtilized;
        }
        return m_resourceUtilizationTypes[key];
    }

    /// <summary>
    /// A row matches only when none of its four figures is rejected. Each figure is tested in turn,
    /// and the first rejected one returns false without reading the rest.
    /// </summary>
    private bool CheckCondition(StateConditions condition)
    {
        if ((condition.GetCountRequirement() == Requirement.Zero && m_fcState.Capacity() <= 0) ||
            (condition.GetCountRequirement() == Requirement.Positive && m_fcState.Capacity() > 0))
        {
            return false;
        }
        if ((condition.GetLevelRequirement() == Requirement.Zero && m_fcState.AllocatedCapacity() <= 0) ||
            (condition.GetLevelRequirement() == Requirement.Positive && m_fcState.AllocatedCapacity() > 0))
        {
            return false;
        }
        if ((condition.GetCapacityRequirement() == Requirement.Zero && m_fcState.SeizeCount() <= 0) ||
            (condition.GetCapacityRequirement() == Requirement.Positive && m_fcState.SeizeCount() > 0))
        {
            return false;
        }
        if ((condition.GetFlagRequirement() == Requirement.Zero && !m_fcState.HasAllocations()) ||
            (condition.GetFlagRequirement() == Requirement.Positive && m_fcState.HasAllocations()))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Determines previous ResourceAutoState value
    /// </summary>
    /// <returns>The enumeration value that was used for the previous value.</returns>
    public int GetPreviousStateValue()
    {
        return (int)m_prevResourceAutoState;
    }

    /// <summary>
    /// Determines current ResourceAutoState value
    /// </summary>
    /// <returns>The enumeration value that was used for the current value.</returns>
    public int GetCurrentStateValue()
    {
        return (int)m_curResourceAutoState;
    }

    /// <summary>
    /// Determines previous ResourceAutoState string name
    /// </summary>
    /// <returns>The string that was used for the value.</returns>
    public string GetPreviousStateName()
    {
        return EnumAutoStateToString(m_prevResourceAutoState);
    }

    /// <summary>
    /// Determines current ResourceAutoState string name
    /// </summary>
    /// <returns>The string that was used for the value.</returns>
    public string GetCurrentStateName()
    {
        return EnumAutoStateToString(m_curResourceAutoState);
    }

    /// <summary>
    /// Any value not listed here throws ArgumentOutOfRangeException. GetPreviousStateName and
    /// GetCurrentStateName therefore throw if the stored state is not one of these five values.
    /// </summary>
    private string EnumAutoStateToString(ResourceAutoState value)
    {
        switch (value)
        {
            case ResourceAutoState.Starved:
                return "Starved";
            case ResourceAutoState.Busy:
                return "Busy";
            case ResourceAutoState.Blocked:
                return "Blocked";
            case ResourceAutoState.Failed:
                return "Failed";
            case ResourceAutoState.OffShift:
                return "OffShift";
            default:
                throw new ArgumentOutOfRangeException("ras", value, null);
        }
    }
}
