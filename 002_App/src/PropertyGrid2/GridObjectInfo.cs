/*
 * Holds three independent strings (class name, description, instance name), each null until its
 * setter is called and returned unchanged by its getter.
 */
namespace PropertyGrid2
{
    internal class GridObjectInfo
    {
        private string className;
        private string description;
        private string instanceName;

        public string GetClassName()
        {
            return this.className;
        }

        public void SetClassName(string value)
        {
            this.className = value;
        }

        public string GetDescription()
        {
            return this.description;
        }

        public void SetDescription(string value)
        {
            this.description = value;
        }

        public string GetInstanceName()
        {
            return this.instanceName;
        }

        public void SetInstanceName(string value)
        {
            this.instanceName = value;
        }

    }
}
