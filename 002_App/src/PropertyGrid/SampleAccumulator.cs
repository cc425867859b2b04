/*
 * Running total and count of one input parameter's sampled values during a run, filled by
 * InputParameter.GetSampleValue.
 */
using Properties2;

namespace PropertyGrid
{
   internal class SampleAccumulator
   {
      private readonly InputParameter parameter;

      private double sum;

      private int count;

      public SampleAccumulator(InputParameter parameter)
      {
         this.parameter = parameter;
      }

      public InputParameter GetParameter()
      {
         return parameter;
      }

      public double GetAverage()
      {
         // With no samples this is 0.0 / 0, which gives NaN.
         return sum / count;
      }

      public bool IsParameterIncluded()
      {
         return parameter.IsIncludedInSensitivity();
      }

      public void AddSample(double value)
      {
         sum += value;
         count++;
      }
   }
}
