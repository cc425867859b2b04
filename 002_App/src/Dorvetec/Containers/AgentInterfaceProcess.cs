namespace Dorvetec.Containers
{
    /// <summary>
    /// Interface processes that agents add to those of ObjectInterfaceProcess. The engine names
    /// none, so an agent offers only the object processes.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum AgentInterfaceProcess
    {
    }
}
