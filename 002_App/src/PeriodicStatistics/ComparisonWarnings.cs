/*
 * Builds and raises a runtime warning describing a floating-point comparison between two numbers.
 * ReportComparison reads the two tolerances from the evaluated object's definition and passes the
 * warning to the run context's warning handler. BuildWarningMessage takes the expression text with
 * the comparing operation highlighted and marks that comparison with <a> and </a>. It then fills a
 * localized template with the operands, their differences, the result, the tolerances and a
 * rewritten comparison. GetReplacedExpressionForWarningMessageUsingMath finds the marked
 * comparison again and swaps it for text built from Math.AlmostEqual, Math.LessThan and
 * Math.GreaterThan calls.
 */
using System;
using Calendars;
using Localization;
using LogExpressions;
using ModelHelpers;
using Properties;
using Resources2;
using Dorvetec.Engine.Expressions.Instructions;
using Storage;
using Support;
using ExecutionContext = Calendars.ExecutionContext;
using TokenRunSpace2 = Definitions.TokenRunSpace2;

namespace PeriodicStatistics
{
    static class ComparisonWarnings
    {
        /// <summary>
        /// The run space must be an ElementRunSpace whose definition is an ObjectDefinition, since
        /// both direct casts throw otherwise. GetPivotX and GetPivotY are passed as the relative
        /// and absolute tolerance. A context that is not a TokenRunSpace2 reaches the handler as
        /// null.
        /// </summary>
        public static void ReportComparison(ObjectRunSpace objectRunSpace, ExecutionContext runSpaceContext, FloatingPointComparisonOperatorType type, double value1, double value2, bool result, Operation operation, IErrorReporter errorReporter)
        {
            var definition = (ObjectDefinition)objectRunSpace.ElementDefinition.Definition;
            ((ElementRunSpace)objectRunSpace).GetRunContext().runtimeWarningHandler(objectRunSpace, new RuntimeWarning("FloatingPointComparisonWarning"), runSpaceContext as TokenRunSpace2, GetWarningCategory(), BuildWarningMessage(type, value1, value2, result, definition.GetPivotX(), definition.GetPivotY(), operation, errorReporter), string.Empty);
        }

        public static string GetWarningCategory()
        {
            return ResourceStrings.FloatingPointComparisonWarningHeading();
        }

        /// <summary>
        /// Returns an empty string when the reporter has no expression evaluator, because the
        /// message is built from that evaluator's highlighted text.
        /// </summary>
        public static string BuildWarningMessage(FloatingPointComparisonOperatorType type, double value1, double value2, bool result, double relativeTolerance, double absoluteTolerance, Operation operation, IErrorReporter errorReporter)
        {
            if (errorReporter.ExpressionEvaluator != null)
            {
                // Spaces are stripped first, so the operand texts later split out of this string
                // carry no spaces either.
                string highlightedExpression =
                    errorReporter.ExpressionEvaluator.ToStringWithHighlightedInstructions(operation).Replace(" ", string.Empty);
                // The text between the highlight markers, which is the highlighted comparison, is
                // wrapped in <a> and </a>. GetReplacedExpressionForWarningMessageUsingMath later
                // looks for exactly these tags.
                highlightedExpression = StringExtensions.ReplaceHighlight(highlightedExpression,
                                "<a>" +
                                    StringExtensions.Between(highlightedExpression,
                                                  "&nbsp;<b><color=#8B0000>",
                                                  "</color></b>") +
                                "</a>");
                // The rewrite adds spaces such as those in ") || Math", and this Replace removes
                // them again; for example, the result becomes
                // Math.LessThan(x,y)||Math.AlmostEqual(x,y).
                var replaced = GetReplacedExpressionForWarningMessageUsingMath(type, highlightedExpression, relativeTolerance, absoluteTolerance).Replace(" ", string.Empty);
                // The template's placeholders {0} to {10} receive, in order: the expression, the
                // operator symbol, both values, their absolute difference, that difference
                // relative to the larger magnitude, the result, both tolerances, the negated
                // result and the rewritten expression. For 0.1+0.2 against 0.3, the absolute
                // difference is about 5.55e-17 and the relative one about 1.85e-16. When both
                // values are zero, the relative difference is 0/0, which is NaN.
                var box = (ResourceStrings.FloatingPointComparisonWarningContent(), new object[]
                    {
                        highlightedExpression,
                        GetInFixTypeEqualityString(type),
                        value1,
                        value2,
                        Math.Abs(value1 - value2),
                        Math.Abs(value1 - value2) / Math.Max(Math.Abs(value1), Math.Abs(value2)),
                        result,
                        relativeTolerance,
                        absoluteTolerance,
                        !result,
                        replaced
                    });
                // The tuple only pairs the template with its argument array for this call.
                return string.Format(box.Item1, box.Item2);
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps the operator type to the symbol that appears in the expression text; any unlisted
        /// type maps to the empty string.
        /// </summary>
        static string GetInFixTypeEqualityString(FloatingPointComparisonOperatorType type)
        {
            string result;
            switch (type)
            {
                case FloatingPointComparisonOperatorType.Equal:
                    result = "==";
                    break;
                case FloatingPointComparisonOperatorType.NotEqual:
                    result = "!=";
                    break;
                case FloatingPointComparisonOperatorType.LessThan:
                    result = "<";
                    break;
                case FloatingPointComparisonOperatorType.GreaterThan:
                    result = ">";
                    break;
                case FloatingPointComparisonOperatorType.LessThanOrEqual:
                    result = "<=";
                    break;
                case FloatingPointComparisonOperatorType.GreaterThanOrEqual:
                    result = ">=";
                    break;
                default:
                    result = string.Empty;
                    break;
            }
            return result;
        }

        static string GetReplacedExpressionForWarningMessageUsingMath(FloatingPointComparisonOperatorType type,
                                                                          string highlightedExpression,
                                                                          double relativeTolerance,
                                                                          double absoluteTolerance)
        {
            // The comparison marked with <a> tags is split on its operator symbol, dropping empty
            // pieces, so x<=y with LessThanOrEqual yields x and y. Only the first two pieces are
            // used below.
            string substring = StringExtensions.Between(highlightedExpression, "<a>", "</a>");
            string[] replaceParts = substring.Split(new string[] { GetInFixTypeEqualityString(type) }, StringSplitOptions.RemoveEmptyEntries);
            // Exact equality with these two values selects the short form without tolerance
            // arguments. Any other pair, even a very close one, adds both tolerances, each written
            // with double.ToString().
            bool isUsingDefaultTolerance = (relativeTolerance == 1e-09 &&
                                            absoluteTolerance == 1e-12);
            string replacedString = string.Empty;

            switch (type)
            {
                // With the default tolerances, x==y becomes Math.AlmostEqual(x,y); with a relative
                // tolerance of 1e-6 and an absolute one of 1e-9, it becomes
                // Math.AlmostEqual(x,y,1E-06,1E-09).
                case FloatingPointComparisonOperatorType.Equal:
                    replacedString = isUsingDefaultTolerance
                                             ? string.Concat("Math.AlmostEqual(",
                                                         replaceParts[0], ",", replaceParts[1], ")")
                                             : string.Concat("Math.AlmostEqual(",
                                                         replaceParts[0], ",", replaceParts[1], ",",
                                                             relativeTolerance.ToString(), ",",
                                                             absoluteTolerance.ToString(), ")");
                    break;
                // NotEqual negates the same Math.AlmostEqual call, so its two forms mirror Equal
                // with a leading "!".
                case FloatingPointComparisonOperatorType.NotEqual:
                    replacedString = isUsingDefaultTolerance
                                             ? string.Concat("!Math.AlmostEqual(",
                                                             replaceParts[0], ",", replaceParts[1], ")")
                                             : string.Concat("!Math.AlmostEqual(",
                                                             replaceParts[0], ",", replaceParts[1], ",",
                                                             relativeTolerance.ToString(), ",",
                                                             absoluteTolerance.ToString(), ")");
                    break;
                // Strict orderings join the ordering call with a negated Math.AlmostEqual on the
                // same operands, e.g. Math.LessThan(x,y) &&&& !Math.AlmostEqual(x,y).
                case FloatingPointComparisonOperatorType.LessThan:
                    replacedString = isUsingDefaultTolerance
                                             ? string.Concat("Math.LessThan(",
                                                             replaceParts[0], ",", replaceParts[1], ") &&&& !Math.AlmostEqual(",
                                                             replaceParts[0], ",", replaceParts[1], ")")
                                             : string.Concat("Math.LessThan(",
                                                             replaceParts[0], ",", replaceParts[1], ") &&&& !Math.AlmostEqual(",
                                                             replaceParts[0], ",", replaceParts[1], ",",
                                                             relativeTolerance.ToString(), ",",
                                                             absoluteTolerance.ToString(), ")");
                    break;
                case FloatingPointComparisonOperatorType.GreaterThan:
                    replacedString = isUsingDefaultTolerance
                                             ? string.Concat("Math.GreaterThan(",
                                                             replaceParts[0], ",", replaceParts[1], ") &&&& !Math.AlmostEqual(",
                                                             replaceParts[0], ",", replaceParts[1], ")")
                                             : string.Concat("Math.GreaterThan(",
                                                             replaceParts[0], ",", replaceParts[1], ") &&&& !Math.AlmostEqual(",
                                                             replaceParts[0], ",", replaceParts[1], ",",
                                                             relativeTolerance.ToString(), ",",
                                                             absoluteTolerance.ToString(), ")");
                    break;
                // Inclusive orderings join the ordering call with Math.AlmostEqual using ||, e.g.
                // Math.LessThan(x,y) || Math.AlmostEqual(x,y).
                case FloatingPointComparisonOperatorType.LessThanOrEqual:
                    replacedString = isUsingDefaultTolerance
                                             ? string.Concat("Math.LessThan(",
                                                             replaceParts[0], ",", replaceParts[1], ") || Math.AlmostEqual(",
                                                             replaceParts[0], ",", replaceParts[1], ")")
                                             : string.Concat("Math.LessThan(",
                                                             replaceParts[0], ",", replaceParts[1], ") || Math.AlmostEqual(",
                                                             replaceParts[0], ",", replaceParts[1], ",",
                                                             relativeTolerance.ToString(), ",",
                                                             absoluteTolerance.ToString(), ")");
                    break;
                case FloatingPointComparisonOperatorType.GreaterThanOrEqual:
                    replacedString = isUsingDefaultTolerance
                                             ? string.Concat("Math.GreaterThan(",
                                                             replaceParts[0], ",", replaceParts[1], ") || Math.AlmostEqual(",
                                                             replaceParts[0], ",", replaceParts[1], ")")
                                             : string.Concat("Math.GreaterThan(",
                                                             replaceParts[0], ",", replaceParts[1], ") || Math.AlmostEqual(",
                                                             replaceParts[0], ",", replaceParts[1], ",",
                                                             relativeTolerance.ToString(), ",",
                                                             absoluteTolerance.ToString(), ")");
                    break;
            }
            // Only the marked comparison is swapped, and the rest of the expression text is kept
            // unchanged. An operator type not handled above leaves replacedString empty, which
            // gives an empty <a></a> pair.
            return highlightedExpression.Replace(string.Concat("<a>", substring, "</a>"),
                                                 string.Concat("<a>", replacedString, "</a>"));
        }
    }
}
