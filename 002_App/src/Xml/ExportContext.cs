/*
 * Carries the values an export script receives as its context: the data folder, the exported data
 * sources, the scenario name and the replication number, all fixed when it is constructed.
 */
namespace Xml
{
    class ExportContext : GalteZa.IExportContext
    {
        public ExportContext(string localPathName, string[] exportedDataSources, string scenarioName, int replicationNumber)
        {
            localPathName_ = localPathName;
            _exportedDataSources = exportedDataSources;
            _scenarioName = scenarioName;
            _replicationNumber = replicationNumber;
        }

        public string DataFolder => localPathName_; private string localPathName_;
        public string[] ExportedDataSources => _exportedDataSources; private string[] _exportedDataSources;
        public string ScenarioName => _scenarioName; private string _scenarioName;
        public int ReplicationNumber => _replicationNumber; private int _replicationNumber;
    }
}
