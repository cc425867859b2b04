/*
 * Reports a process's name, whether it is enabled and whether it is an interface process.
 */
namespace Decorations
{
    internal interface IProcessInfo
    {
        string Name { get; }
        bool Enabled { get; }
        bool IsInterfaceProcess { get; }        
    }
}
