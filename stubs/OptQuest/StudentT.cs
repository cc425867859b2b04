// Stand-in for the optimizer library com.opttek.optquest (an outside optimizer that can't be had): the
// Student t quantile its replication rule needs, from the normal quantile (Acklam's rational
// approximation) and the Cornish-Fisher expansion in 1/degrees of freedom.
namespace com.opttek.optquest
{
    using System;

    internal static class StudentT
    {
        public static double Quantile(double p, int degreesOfFreedom)
        {
            double z = NormalQuantile(p);
            if (degreesOfFreedom <= 0)
            {
                return double.PositiveInfinity;
            }
            if (degreesOfFreedom == 1)
            {
                return Math.Tan(Math.PI * (p - 0.5));
            }
            if (degreesOfFreedom == 2)
            {
                double a = 4.0 * p * (1.0 - p);
                return (2.0 * p - 1.0) * Math.Sqrt(2.0 / a);
            }
            double n = degreesOfFreedom;
            double z2 = z * z;
            double g1 = (z2 + 1.0) * z / 4.0;
            double g2 = ((5.0 * z2 + 16.0) * z2 + 3.0) * z / 96.0;
            double g3 = (((3.0 * z2 + 19.0) * z2 + 17.0) * z2 - 15.0) * z / 384.0;
            double g4 = ((((79.0 * z2 + 776.0) * z2 + 1482.0) * z2 - 1920.0) * z2 - 945.0) * z / 92160.0;
            return z + g1 / n + g2 / (n * n) + g3 / (n * n * n) + g4 / (n * n * n * n);
        }

        public static double NormalQuantile(double p)
        {
            if (p <= 0.0)
            {
                return double.NegativeInfinity;
            }
            if (p >= 1.0)
            {
                return double.PositiveInfinity;
            }
            double[] a = { -3.969683028665376e+01, 2.209460984245205e+02, -2.759285104469687e+02, 1.383577518672690e+02, -3.066479806614716e+01, 2.506628277459239e+00 };
            double[] b = { -5.447609879822406e+01, 1.615858368580409e+02, -1.556989798598866e+02, 6.680131188771972e+01, -1.328068155288572e+01 };
            double[] c = { -7.784894002430293e-03, -3.223964580411365e-01, -2.400758277161838e+00, -2.549732539343734e+00, 4.374664141464968e+00, 2.938163982698783e+00 };
            double[] d = { 7.784695709041462e-03, 3.224671290700398e-01, 2.445134137142996e+00, 3.754408661907416e+00 };
            const double low = 0.02425;
            if (p < low)
            {
                double q = Math.Sqrt(-2.0 * Math.Log(p));
                return (((((c[0] * q + c[1]) * q + c[2]) * q + c[3]) * q + c[4]) * q + c[5]) / ((((d[0] * q + d[1]) * q + d[2]) * q + d[3]) * q + 1.0);
            }
            if (p > 1.0 - low)
            {
                double q = Math.Sqrt(-2.0 * Math.Log(1.0 - p));
                return -(((((c[0] * q + c[1]) * q + c[2]) * q + c[3]) * q + c[4]) * q + c[5]) / ((((d[0] * q + d[1]) * q + d[2]) * q + d[3]) * q + 1.0);
            }
            double r = p - 0.5;
            double s = r * r;
            return (((((a[0] * s + a[1]) * s + a[2]) * s + a[3]) * s + a[4]) * s + a[5]) * r / (((((b[0] * s + b[1]) * s + b[2]) * s + b[3]) * s + b[4]) * s + 1.0);
        }
    }
}
