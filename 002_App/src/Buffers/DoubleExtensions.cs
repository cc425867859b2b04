using System;

namespace Buffers
{
  /// <summary>
  /// Description of DoubleExtensions.
  /// </summary>
  internal static class DoubleExtensions
  {
    /// <summary>
    /// Returns 0 if the value is within tolerance of 0.
    /// </summary>
    /// <param name="p_Self">The value to check</param>
    /// <param name="p_Tolerance">Tolerance a value must be within to return 0</param>
    public static double SnapToZero(this double p_Self, double p_Tolerance = 1e-8)
    {
      // Both bounds are inclusive, so exactly ±p_Tolerance snaps to 0. NaN fails both comparisons
      // and is returned unchanged.
      if (p_Self <= p_Tolerance && p_Self >= -p_Tolerance)
      {
        return 0;
      }
      else
      {
        return p_Self;
      }
    }



    /// <summary>
    /// Returns true if the values are within tolerance
    /// of eachother. This will consider scale of
    /// each value.
    ///
    /// True where,
    /// |x - y| &lt;= | PCT * x|; or
    /// |x - y| &lt;= | PCT * y|; or
    /// |x - y| &lt;= MIN_TOL
    ///
    /// NOTE: relies on MIN_TOL to deal with values near zero and symmetric
    /// </summary>
    public static bool IsApproximatelyEqual(
      this double p_Self,
      double p_Other,
      double p_PercentMaxTolerance = 1e-9,
      double p_MinTolerance = 1e-12)
    {
      //Test for exact equality (e.g., values that are infinity)
      if (p_Self == p_Other)
      {
        // Equal infinities are caught here. NaN is never equal to anything, so it falls through
        // and every later comparison is false.
        return true;
      }

      //At this point, one of the two could be infinite. If both were
      //infinity we would have caught it above.
      if (double.IsInfinity(p_Self) || double.IsInfinity(p_Other))
      {
        // Only one side can be infinite here. Its difference would be infinite and could never be
        // within tolerance.
        return false;
      }

      //We need to get the absolute value of the differences so that
      //we don't have to worry about the two being out of order.
      double abs = Math.Abs(p_Self - p_Other);

      //Specifically we want to test that the difference is bigger than
      //one of three different tolerances. The first is the max percent
      //relative to the value being tested from being too big, and the second
      //is that it being too different from the reference value from being too small.
      //Finally, if both the value being tested and the reference value are small,
      //or both big, we just use an absolute value, p_MinTolerance.
      return
        abs <= Math.Abs(p_PercentMaxTolerance * p_Self)
        || abs <= Math.Abs(p_PercentMaxTolerance * p_Other)
        || abs <= p_MinTolerance;
    }
  }
}
