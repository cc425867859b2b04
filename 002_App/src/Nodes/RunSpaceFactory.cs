/*
 * Builds App.Collections.StateRunSpace instances for a pose and its state tables, passing itself
 * as the variable each new run space is bound to.
 */
using Bindings;
using LogExpressions;
using System.Runtime.CompilerServices;
using Textures;

namespace Nodes;

internal class RunSpaceFactory : StateRunSpaceProvider
{
    public RunSpaceFactory(PoseObject pose, Properties.StateTableList tables)
      : base(pose, tables)
    {
    }

    public override StateInstance CreateStateRunSpace(ElementRunSpace runSpace)
    {
      return new App.Collections.StateRunSpace(this, runSpace);
    }
}
