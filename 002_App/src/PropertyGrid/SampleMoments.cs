/*
 * Immutable first, second and third sample moments, with Undefined as the all-NaN value returned
 * when none can be computed.
 */
namespace PropertyGrid
{
   internal struct SampleMoments
   {
      public static readonly SampleMoments Undefined = new SampleMoments(double.NaN, double.NaN, double.NaN);

      public readonly double firstMoment;

      public readonly double secondMoment;

      public readonly double thirdMoment;

      public SampleMoments(double first, double second, double third)
      {
         firstMoment = first;
         secondMoment = second;
         thirdMoment = third;
      }
   }
}
