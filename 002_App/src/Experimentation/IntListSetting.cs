/*
 * Checks a stored setting as a comma-separated list of integers, or as a reference to another
 * property, and caches the parsed numbers. CompileValue fills the cache, which GetObjectValue
 * returns.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using Bindings;
using Calendars;
using Properties2;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;

namespace Experimentation
{
  internal class IntListSetting : PropertyInstance
  {
    public IntListSetting(TaskDependencyPropertyDefinition definition, TableRow row) : base(definition, row)
    {
    }

    public override string CompileValue()
    {
      ClearError();
      // Reset first so a failed or reference-only compile never leaves numbers from an earlier
      // call.
      values = null;
      var text = TrimEnumQualifier(StoredText) as string;
      if (string.IsNullOrEmpty(text))
      {
        if (GetDefinition().RequiredValue)
        {
          return global::Localization.ResourceStrings.ErrorPropertyValueIsRequired();
        }
        return null;
      }
      if (IntListPattern.IsMatch(text))
      {
        var parsed = text.Split(',').Select(item =>
        {
          int number;
          // TryParse fails on overflow, so "1,99999999999" passes the pattern but yields a null
          // here.
          return Int32.TryParse(item, out number) ? (int?)number : null;
        }).ToArray();
        if (parsed.Any(number => number == null))
        {
          return global::Localization.ResourceStrings.ErrorTaskDependencyPropertyInvalidTaskDependencyValue();
        }
        values = parsed.Select(number => number.Value).ToArray();
        return null;
      }
      // A valid reference still leaves values null.
      if (this.IsPropertyReference<TaskDependencyPropertyDefinition>(text, PropertyInstance.LookupScope.DPG))
      {
        return null;
      }
      return global::Localization.ResourceStrings.ErrorTaskDependencyPropertyInvalidTaskDependencyValue();
    }

    public int[] LoadIntValues(ExecutionContext context, ObjectRunSpace runSpace, int index)
    {
      // The "as" cast gives null when the resolved value is not an int array.
      return ResolveObjectValue(context, runSpace, index) as int[];
    }

    public override object GetObjectValue => values;

    /// <summary>
    /// Matches "1,2,3" but rejects signs, spaces, empty items like "1,,2", and trailing commas.
    /// </summary>
    private static readonly Regex IntListPattern = new Regex("^\\d+(\\,\\d+)*$", RegexOptions.Compiled, TimeSpan.FromSeconds(5));
    private int[] values;

  }
}
