using System;
using System.Linq.Expressions;

namespace Scheduling {
    /// <summary>
    /// Names a property of <typeparamref name="T"/> from a lambda that reads it, so property
    /// descriptors and change notifications can find a property without a string literal, e.g.
    /// <c>PropertyNames&lt;TaskRecord&gt;.GetPropertyName(r =&gt; r.EndTime)</c> gives "EndTime".
    /// </summary>
    internal static class PropertyNames<T> {
        /// <summary>
        /// The name of the property or field that <paramref name="member"/> reads. Conversions
        /// around the member (e.g. a value type read as object) are looked through.
        /// </summary>
        public static string GetPropertyName<TProperty>(Expression<Func<T, TProperty>> member) {
            if (member == null) {
                throw new ArgumentNullException(nameof(member));
            }
            Expression body = member.Body;
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked)) {
                body = unary.Operand;
            }
            if (body is MemberExpression access) {
                return access.Member.Name;
            }
            throw new ArgumentException("The expression must read a property or field of " + typeof(T).Name + ".", nameof(member));
        }
    }
}
