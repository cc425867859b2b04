/*
 * Picks an import folder for each scenario and caches that choice for the resolver's lifetime.
 * Scenarios are grouped by the parameter values their PriorToAllTables import scripts would
 * receive. The constructor registers the owner-level values with no temporary folder, so scenarios
 * matching them use the model's own folder. Every other distinct set of values gets one temporary
 * Imports folder, shared by all scenarios with those values. Dispose releases the temporary
 * folders recorded per scenario.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bindings;
using Experimentation;
using Localization;
using Dorvetec;
using GalteZa;
using Storage;
using DorvetecEnums = Dorvetec.DorvetecEnums;

namespace Xml
{
    internal class ImportPathResolver : IDisposable
    {
        /// <summary>
        /// Keyed by the list of per-script value maps. ParameterListComparer decides when two lists
        /// count as equal, and a null value means the model folder.
        /// </summary>
        readonly Dictionary<List<Dictionary<string, string>>, TempDirectory> scriptLookup;
        readonly Dictionary<IScenario, TempDirectory> scenarioLookup = new Dictionary<IScenario, TempDirectory>();

        public ImportPathResolver( Storage.ObjectDefinition parentOwner )
        {
            var lookup = new ParameterListComparer();

            var scriptVars = parentOwner.GetPropertyBag()
                    .Where<ImportScript>( cs => cs.GetRunFrequency() == DorvetecEnums.RunFrequency.PriorToAllTables )
                    .Select( cs => cs.GetPropertyBagValues( null ) )
                    .ToList();

            scriptLookup = new Dictionary<List<Dictionary<string, string>>, TempDirectory>( lookup );
            scriptLookup[ scriptVars ] = null;
        }

        public string GetImportPath( IScenario expt, out bool userSpecifiedEximDir )
        {
            string fullname;
            // The flag is true only when neither cache held an entry and a new temporary folder
            // had to be made.
            userSpecifiedEximDir = !tryScenarioLookupImportPath( expt, out fullname );

            return fullname ?? getAndSetDefaultImportsPath( expt );
        }

        private bool tryScenarioLookupImportPath( IScenario expt, out string path )
        {
            var experiment = (Experiment2)expt.Experiment;

            if( scenarioLookup.TryGetValue( expt, out var enumerationHelper ) )
            {
                // A cached null helper resolves to the model's folder.
                path = enumerationHelper?.GetFolderPath() ?? experiment.GetModelSession().GetObjectDefinition().GetFolder();
                return true;
            }

            var commandScriptVariables = experiment
                .GetModelSession()
                .GetObjectDefinition()
                .GetPropertyBag()
                .Where<ImportScript>( cs => cs.GetRunFrequency() == DorvetecEnums.RunFrequency.PriorToAllTables )
                .Select( cs => cs.GetPropertyBagValues( (ObjectInstance)expt ) )
                .ToList()
            ;

            // A scenario whose values equal the owner-level ones hits the constructor's null entry
            // and gets the model folder, with the flag false. A scenario with different values
            // makes a new folder, and a later scenario with those same values reuses it.
            if( scriptLookup.TryGetValue( commandScriptVariables, out enumerationHelper ) )
            {
                // Recording the scenario lets later calls skip rebuilding the value lists.
                scenarioLookup[ expt ] = enumerationHelper;

                path = enumerationHelper?.GetFolderPath() ?? experiment.GetModelSession().GetObjectDefinition().GetFolder();
                return true;
            }

            path = null;
            return false;
        }

        private string getAndSetDefaultImportsPath( IScenario expt )
        {
            var experiment = (Experiment2)expt.Experiment;
            var helper = new TempDirectory( experiment.GetModelSession().GetObjectDefinition().GetPythonVenv(), "Imports" );
            var commandScriptVariables = experiment
                .GetModelSession()
                .GetObjectDefinition()
                .GetPropertyBag()
                .Where<ImportScript>( cs => cs.GetRunFrequency() == DorvetecEnums.RunFrequency.PriorToAllTables )
                .Select( cs => cs.GetPropertyBagValues( (ObjectInstance)expt ) )
                .ToList()
            ;
            // Registered under both keys, so later scenarios with the same values share this
            // folder.
            scriptLookup[ commandScriptVariables ] = helper;
            scenarioLookup[ expt ] = helper;
            return helper.GetFolderPath();
        }

        public void Dispose()
        {
            // Only folders reached through scenarioLookup are disposed; null entries standing for
            // the model folder are skipped.
            foreach( var fileHelper in scenarioLookup.Values )
                fileHelper?.Dispose();
        }
    }
}
