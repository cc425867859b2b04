/*
 * Display instance that maps a population agent to its visual transform and enumerates all agent
 * displays.
 */
using System.Collections.Generic;

namespace App.Tools
{
    internal interface IAgentDisplayProvider : Behaviors.DisplayInstance
    {
        App.Geometry.IVisualTransform DisplayForAgent(Textures.PopulationAgent entity);
        IEnumerable<App.Geometry.IVisualTransform> AgentsDisplays { get; }
    }
}
