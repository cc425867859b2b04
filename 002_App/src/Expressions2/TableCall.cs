using Properties2;
using Tables;

namespace Expressions2
{
    /// <summary>
    /// A table or repeat group reference as an expression writes it:
    /// [keyword.]Name[row(, column)][.Property[index]].
    /// </summary>
    internal class TableCall
    {
        /// <summary>
        /// True when a Foreign, Candidate or Owner keyword came first.
        /// </summary>
        public bool HasKeyword;

        /// <summary>
        /// The keyword, when there is one.
        /// </summary>
        public string Keyword;

        /// <summary>
        /// The table named, when a table has the name.
        /// </summary>
        public BoundTable Table;

        /// <summary>
        /// The repeat group named, when a repeat group has the name.
        /// </summary>
        public ModelElements.RepeatingPropertyDefinition RepeatGroup;

        /// <summary>
        /// The row subscript; null for the current row.
        /// </summary>
        public IExpressionNode Row;

        /// <summary>
        /// The column subscript; null when a property is named instead.
        /// </summary>
        public IExpressionNode Column;

        /// <summary>
        /// The property (column) named after the row.
        /// </summary>
        public PropertyDefinition Property;

        /// <summary>
        /// The subscript of the property, when it is indexed.
        /// </summary>
        public IExpressionNode PropertyIndex;
    }
}
