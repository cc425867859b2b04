/*
 * The model-side Failure element. It holds the property instances for the OnFailedProcess and
 * OnRepairedProcess references, binds them by position from its property group, and creates a
 * FailureRunSpace for each run.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using GalteZa;
using GalteZa.Extensions;

namespace Storage
{
    class FailureElement : LogExpressions.ModelElement
    {
        private LogExpressions.ElementPropertyInstance onFailedProcess;

        private LogExpressions.ElementPropertyInstance onRepairedProcess;

        public LogExpressions.ElementPropertyInstance GetOnFailedProcess()
        {
            return onFailedProcess;
        }

        private void SetOnFailedProcess(LogExpressions.ElementPropertyInstance value)
        {
            onFailedProcess = value;
        }

        public LogExpressions.ElementPropertyInstance GetOnRepairedProcess()
        {
            return onRepairedProcess;
        }

        private void SetOnRepairedProcess(LogExpressions.ElementPropertyInstance value)
        {
            onRepairedProcess = value;
        }

        public FailureElement(FailureDefinition definition, string name, Dorvetec.DorvetecEnums.ElementScope scope) :
            base(definition, name, scope)
        {
        }

        /// <summary>
        /// Takes the two slots after those the base class consumed, in the order FailureDefinition
        /// added them, and returns the advanced index for any further binding. Example: if the base
        /// returns 5, slots 5 and 6 are bound and 7 is returned.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int index)
        {
            index = base.BindPropertyInstanceReferences(index);
            SetOnFailedProcess((LogExpressions.ElementPropertyInstance)propertyGroup[index++]);
            SetOnRepairedProcess((LogExpressions.ElementPropertyInstance)propertyGroup[index++]);
            return index;
        }

        public override LogExpressions.ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, App.Experiments.ModelRun run)
        {
            // The run space reads these property instances later, in Initialize, to resolve the
            // processes.
            return new FailureRunSpace(parent, run, this);
        }

        public override int IconIndex
        {
            get
            {
                return 2;
            }
        }
    }
}
