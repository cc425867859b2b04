/*
 * Wraps a string state definition and creates the column holding its value for each run space.
 */
namespace Tables{internal class StringStateInstance:Bindings.StateVariable2{public StringStateInstance(StringStateDefinition definition,Properties.StateTableList tableList)
:base(definition,tableList){}
public override Bindings.StateInstance CreateStateRunSpace(LogExpressions.ElementRunSpace runSpace){if(this.HasRunSpaceDependencies())
{return new Descriptors.StringArrayColumn(this,runSpace);}

// Without run-space dependencies, a table column is used instead of an array column.
return new Descriptors.StringTableColumn(this,runSpace);}
}
}
