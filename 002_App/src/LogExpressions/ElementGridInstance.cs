/*
 * Picks the state object for a runspace: an ElementReferenceArray when the variable has runspace
 * dependencies, otherwise a single AssignableVariable.
 */
namespace LogExpressions
{
    class ElementGridInstance:Bindings.StateVariable2
    {
        public ElementGridInstance(ElementTypeGridItem y, Properties.StateTableList z):base(y,z) { }
        public override Bindings.StateInstance CreateStateRunSpace(ElementRunSpace y)
        {
            if(HasRunSpaceDependencies()) return new App.Collections.ElementReferenceArray(this,y);
            else return new App.Collections.AssignableVariable(this,y);
        }
    }
}
