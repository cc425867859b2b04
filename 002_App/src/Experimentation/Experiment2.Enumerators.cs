using System.Collections;
using System.Collections.Generic;
using Properties2;

namespace Experimentation
{
    internal sealed partial class Experiment2
    {
        /// <summary>
        /// The experiment's controls in grid order: one per visible model property, then one per
        /// importer that has configurations. Controls are made on first use and then kept.
        /// </summary>
        private IEnumerable<GalteZa.IExperimentControl> EnumerateControls()
        {
            foreach (PropertyDefinition property in GetRootPropertyGroup())
            {
                if (IsVisibleProperty(property))
                {
                    yield return GetOrCreatePropertyControl(property);
                }
            }
            foreach (ModelElements.GridDataImporter importer in GetOutputItems())
            {
                yield return GetOrCreateImporterControl(importer);
            }
        }

        /// <summary>
        /// Walks the controls of Experiment; the list is read when MoveNext is first called.
        /// </summary>
        private sealed class ControlEnumerator : IEnumerator<GalteZa.IExperimentControl>
        {
            public Experiment2 Experiment;
            private IEnumerator<GalteZa.IExperimentControl> inner;

            public GalteZa.IExperimentControl Current => inner != null ? inner.Current : null;

            object IEnumerator.Current => Current;

            public bool MoveNext()
            {
                if (inner == null)
                {
                    inner = Experiment.EnumerateControls().GetEnumerator();
                }
                return inner.MoveNext();
            }

            public void Reset()
            {
                inner?.Dispose();
                inner = null;
            }

            public void Dispose()
            {
                inner?.Dispose();
            }
        }

        /// <summary>
        /// Walks the scenarios of Experiment (its instances) as API scenarios.
        /// </summary>
        private sealed class ScenarioEnumerator : IEnumerator<GalteZa.IScenario>
        {
            public Experiment2 Experiment;
            private int index = -1;

            public GalteZa.IScenario Current => index >= 0 && index < Experiment.GetInstances().Count ? Experiment.GetInstances()[index] as GalteZa.IScenario : null;

            object IEnumerator.Current => Current;

            public bool MoveNext()
            {
                index++;
                return index < Experiment.GetInstances().Count;
            }

            public void Reset()
            {
                index = -1;
            }

            public void Dispose()
            {
            }
        }
    }
}
