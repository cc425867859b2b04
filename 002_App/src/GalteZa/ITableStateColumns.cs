namespace GalteZa
{
    /// <summary>
    /// The state columns of a table; typed columns are added by name.
    /// </summary>
    public interface ITableStateColumns : INamedMutableDorvetecCollection<ITableStateColumn>
    {
        IBooleanTableStateColumn AddBooleanColumn(string name);
        IDateTimeTableStateColumn AddDateTimeColumn(string name);
        IForeignKeyTableStateColumn AddForeignKeyColumn(string name);
        IIntegerTableStateColumn AddIntegerColumn(string name);
        IListTableStateColumn AddListColumn(string name);
        IRealTableStateColumn AddRealColumn(string name);
        IStringTableStateColumn AddStringColumn(string name);
    }
}
