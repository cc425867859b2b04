/*
 * Declares eight callback delegate types in four pairs, and the two members of each pair differ
 * only in returning ExpressionValue or double. Query variants take just a StateInstance; the
 * others take an ElementRunSpace and an ExecutionContext, and the variants without NoArgs add an
 * ExpressionValue[] argument list.
 */
namespace App.Collections;

using Bindings;
using Calendars;
using Expressions2;
using LogExpressions;

internal delegate ExpressionValue QueryExpressionNoArgsCallback(StateInstance tokenRunspace);
internal delegate double QueryNumericNoArgsCallback(StateInstance tokenRunspace);
internal delegate ExpressionValue ExpressionNoArgsCallback(ElementRunSpace associatedObject, ExecutionContext tokenRunspace);
internal delegate double NumericNoArgsCallback(ElementRunSpace associatedObject, ExecutionContext tokenRunspace);
internal delegate ExpressionValue ExpressionCallback(ElementRunSpace associatedObject, ExecutionContext tokenRunspace, ExpressionValue[] args);
internal delegate double NumericCallback(ElementRunSpace associatedObject, ExecutionContext tokenRunspace, ExpressionValue[] args);
internal delegate ExpressionValue QueryExpressionCallback(StateInstance tokenRunspace, ExpressionValue[] args);
internal delegate double QueryNumericCallback(StateInstance tokenRunspace, ExpressionValue[] args);
