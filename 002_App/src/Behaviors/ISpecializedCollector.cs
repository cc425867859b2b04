namespace Behaviors
{
    /// <summary>
    /// A point collector whose picks the view treats in a special way.
    /// </summary>
    internal interface ISpecializedCollector
    {
        CollectionSpecialization Specialization { get; }
        bool IsValidObject(App.Tools.IDisplayContainer obj);
    }
}
