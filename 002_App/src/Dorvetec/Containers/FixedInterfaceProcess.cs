namespace Dorvetec.Containers
{
    /// <summary>
    /// Interface processes that fixed objects add to those of ObjectInterfaceProcess. The engine
    /// names none, so a fixed object offers only the object processes.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum FixedInterfaceProcess
    {
    }
}
