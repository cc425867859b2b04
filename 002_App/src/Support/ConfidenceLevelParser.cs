/*
 * Converts between confidence-level text and StatisticConfidenceIntervalType. Enum names pass
 * through as they are, and Point members are shown as a percentage such as 95%, made from the
 * digits after the Point prefix.
 */
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;

namespace Support
{
  internal static class ConfidenceLevelParser
  {
    public static void ParseConfidence(string? text, Action<StatisticConfidenceIntervalType> onParsed)
    {
      StatisticConfidenceIntervalType result = StatisticConfidenceIntervalType.UserDefined;
      // Tries the exact member name first, then Point plus the text with trailing percent signs
      // removed, so 95% becomes Point95; on blank or unmatched text onParsed is not called.
      if (string.IsNullOrWhiteSpace(text) || !Enum.TryParse<StatisticConfidenceIntervalType>(text, out result) && !Enum.TryParse<StatisticConfidenceIntervalType>("Point" + text.TrimEnd('%'), out result))
        return;
      onParsed(result);
    }

    public static string? FormatConfidence(StatisticConfidenceIntervalType level)
    {
      if (level == StatisticConfidenceIntervalType.UserDefined || level == StatisticConfidenceIntervalType.Auto)
        return level.ToString();
      string str = level.ToString();
      return !str.StartsWith("Point") ? (string) null : str.Substring(5) + "%";
    }

    public static string[] ConfidenceNames
    {
      get
      {
        List<string> stringList = new List<string>();
        foreach (string name in Enum.GetNames(typeof (StatisticConfidenceIntervalType)))
        {
          if (name.StartsWith("Point"))
            stringList.Add(name.Substring(5) + "%");
        }
        return stringList.ToArray();
      }
    }
  }
}
