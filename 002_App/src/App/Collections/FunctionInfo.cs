/*
 * Describes one function for expression editing: its name, parameter names, callbacks, flags and
 * result type. Helpers format a display signature and map the function to an autocomplete choice
 * type and a numeric result code.
 */
using System;
using System.Reflection;
using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace App.Collections {
internal struct FunctionInfo {
public string fullName;
public string[] parameterNames;
public ExpressionNoArgsCallback parameterInfo;
public QueryExpressionNoArgsCallback resultInfo;
public ExpressionCallback helpInfo;
public QueryExpressionCallback validator;
public string displayName;
public bool usesDimensions;
public UnitType unitType;
public bool supportsUnits;
public bool isHidden;
public TypeInfoHolder typeInfo;
public bool isDeprecated;
public bool allowsNull;
public bool isOptional;
public bool isStatistic;
public bool isAdvanced;
public ExpressionResultType resultType;
public MethodInfo implementation;
public ChoiceInfo choiceInfo;
/// <summary>
/// Empty nulls every reference field and uses ChoiceInfo.Empty, while the bool and enum fields keep
/// their default values.
/// </summary>
public static readonly FunctionInfo Empty = new FunctionInfo {
fullName = null,
parameterNames = null,
parameterInfo = null,
resultInfo = null,
helpInfo = null,
validator = null,
displayName = null,
typeInfo = null,
implementation = null,
choiceInfo = ChoiceInfo.Empty
};
/// <summary>
/// Everything up to the last dot is dropped, so "Math.Max" with parameters a and b gives "Max( a ,
/// b )", and with null parameterNames just "Max". fullName must not be null.
/// </summary>
public string GetDisplaySignature() {
int lastDot = this.fullName.LastIndexOf('.');
String shortName = lastDot >= 0 ? this.fullName.Substring(lastDot + 1) : this.fullName;
if (this.parameterNames != null)
{
return shortName + "( " + String.Join(" , ", this.parameterNames) + " )";
}
else
{
return shortName;
}
}
public AutoCompleteChoiceType GetChoiceType() {
if (this.isStatistic)
{
return AutoCompleteChoiceType.StatisticFunction;
}
else
{
return AutoCompleteChoiceType.Function;
}
}
/// <summary>
/// Result types are checked before isStatistic, so a statistic returning a Location still gets 29;
/// anything unmatched gets 2.
/// </summary>
public int GetResultCode() {
if (this.resultType == ExpressionResultType.Location)
{
return 29;
}
else if (this.resultType == ExpressionResultType.ScheduleReference)
{
return 50;
}
else if (this.resultType == ExpressionResultType.TaskReference)
{
return 47;
}
else if (this.isStatistic)
{
return 37;
}
return 2;
}
}
}
