/*
 * Declares a subclass of LogExpressions.ElementRunSpace that adds no members and passes its three
 * constructor arguments unchanged to the base.
 */
using GalteZa;
using GalteZa.Extensions;
using DorvetecScriptHostContracts;

namespace Definitions
{
    internal class XmlBindingWrapper : LogExpressions.ElementRunSpace
    {
        public XmlBindingWrapper(Storage.ObjectRunSpace target, App.Experiments.ModelRun context, LogExpressions.ModelElement logic)
            : base(target, context, logic)
        {
        }
    }
}
