/*
 * Hands each run space a state object built on this variable: a ListValueState when
 * HasRunSpaceDependencies reports true, otherwise a ListReferenceExpression.
 */
namespace ModelElements
{
   class ExpressionContext : Bindings.StateVariable2
   {
      #region File_Scoped_Constructors

      public ExpressionContext(TimeOffset py , Properties.StateTableList rt) : base(py, rt)
      {
      }

      #endregion // File_Scoped_Constructors

      #region Qt_Overrides

      //
      // Purpose:     Returns the appropriate state run space for the property
      //
      public override Bindings.StateInstance CreateStateRunSpace(LogExpressions.ElementRunSpace stateDefinition)
      {
         // The check runs on each call rather than once in the constructor, so each run space gets
         // the type matching the dependencies at the time it is created.
         if (HasRunSpaceDependencies())
         {
            return new PropertyGrid.ListValueState(this, stateDefinition);
         }

         return new PropertyGrid.ListReferenceExpression(this, stateDefinition);
      }

      #endregion // Qt_Overrides
   }
}
