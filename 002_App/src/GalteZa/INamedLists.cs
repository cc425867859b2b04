namespace GalteZa
{
    public interface INamedLists : INamedDorvetecCollection<INamedList>, IMutableDorvetecCollection<INamedList>
    {
        /// <summary>
        /// Each Add method fixes the kind of list when it is created, under the given name.
        /// </summary>
        INamedList AddNodeList(string name);
        INamedList AddObjectList(string name);
        INamedList AddStringList(string name);
        INamedList AddTransporterList(string name);
    }
}
