using System;

namespace Routing
{
    /// <summary>
    /// One random number stream of a run (a cell of the run's RecordTable) and the random variates
    /// drawn from it. The stream is a combined multiple recursive generator (MRG32k3a) seeded from
    /// the cell's seed, so the same seed always gives the same sequence. An antithetic stream
    /// returns 1 - u for each uniform u.
    /// When randomness is disabled, every variate returns the distribution's expected value
    /// instead of a sample and the stream does not advance.
    /// </summary>
    internal class RecordCell
    {
        /// <summary>
        /// Norm is about 1 / (M1 + 1), so a combined value from 1 to M1 maps strictly inside (0,
        /// 1): 1 gives about 2.3e-10 and M1 gives just below 1. A13n and A23n are negated
        /// multipliers, which NextSample subtracts.
        /// </summary>
        private const double Norm = 2.328306549295727688e-10;
        private const double M1 = 4294967087.0;
        private const double M2 = 4294944443.0;
        private const double A12 = 1403580.0;
        private const double A13n = 810728.0;
        private const double A21 = 527612.0;
        private const double A23n = 1370589.0;

        /// <summary>
        /// Kept so Reseed can mix it with the run's seed.
        /// </summary>
        private readonly uint baseSeed;
        private readonly bool antithetic;
        private double s10, s11, s12, s20, s21, s22;
        /// <summary>
        /// The second normal of each polar pair waits here. SetState drops it, so a reseeded stream
        /// never returns a value from the old state.
        /// </summary>
        private bool hasSpareNormal;
        private double spareNormal;

        public RecordCell(uint seed, bool antithetic)
        {
            baseSeed = seed;
            this.antithetic = antithetic;
            SetState(seed);
        }

        /// <summary>
        /// Restarts the stream from a sequence chosen by the run's seed and the cell's own seed, so
        /// cells stay distinct from each other under every run seed.
        /// </summary>
        public void Reseed(uint seed)
        {
            // Multiplying by an odd constant modulo 2^32 and then XOR with the run seed are both
            // one-to-one, so two cells with different seeds never share a state seed. Example:
            // base seed 1 with run seed 0 gives 2654435761, so Reseed(0) does not restore the
            // constructor's state.
            SetState(unchecked(baseSeed * 2654435761u ^ seed));
        }

        private void SetState(uint seed)
        {
            // Each component takes the next SplitMix64 output from the same running value, so the
            // six come from six consecutive steps.
            ulong x = seed;
            s10 = NextSeedComponent(ref x, M1);
            s11 = NextSeedComponent(ref x, M1);
            s12 = NextSeedComponent(ref x, M1);
            s20 = NextSeedComponent(ref x, M2);
            s21 = NextSeedComponent(ref x, M2);
            s22 = NextSeedComponent(ref x, M2);
            hasSpareNormal = false;
        }

        /// <summary>A seed component in 1..modulus-1 (a generator state of all zeros never moves).</summary>
        private static double NextSeedComponent(ref ulong x, double modulus)
        {
            // SplitMix64 step.
            x += 0x9E3779B97F4A7C15UL;
            ulong z = x;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            z ^= z >> 31;
            // z % (modulus - 1) lies in 0..modulus-2, so the component lies in 1..modulus-1: below
            // the modulus and never zero.
            return 1.0 + (z % (ulong)(modulus - 1.0));
        }

        /// <summary>The next uniform number of the stream, strictly between 0 and 1.</summary>
        public double NextSample()
        {
            // Every state value is below 2^32 and each multiplier below 2^21, so each product
            // stays below 2^53 and the double arithmetic is exact.
            double p1 = A12 * s11 - A13n * s10;
            // The cast truncates toward zero, so a negative p1 stays negative after the
            // subtraction. The next step adds M1 to bring it into 0..M1-1.
            long k = (long)(p1 / M1);
            p1 -= k * M1;
            if (p1 < 0.0)
                p1 += M1;
            s10 = s11;
            s11 = s12;
            s12 = p1;

            double p2 = A21 * s22 - A23n * s20;
            k = (long)(p2 / M2);
            p2 -= k * M2;
            if (p2 < 0.0)
                p2 += M2;
            s20 = s21;
            s21 = s22;
            s22 = p2;

            // When p1 equals p2, the second branch gives M1 * Norm instead of 0, so u is never 0
            // or 1.
            double u = p1 > p2 ? (p1 - p2) * Norm : (p1 - p2 + M1) * Norm;
            // 1 - u stays strictly inside (0, 1) as well.
            return antithetic ? 1.0 - u : u;
        }

        private double StandardNormal()
        {
            if (hasSpareNormal)
            {
                hasSpareNormal = false;
                return spareNormal;
            }
            double v1, v2, s;
            do
            {
                // Polar method: pairs outside the unit circle or at its centre are rejected (about
                // 21% of pairs), since Log(s) / s needs 0 < s < 1. On an antithetic stream v1 and
                // v2 change sign, so the normals do too.
                v1 = 2.0 * NextSample() - 1.0;
                v2 = 2.0 * NextSample() - 1.0;
                s = v1 * v1 + v2 * v2;
            }
            while (s >= 1.0 || s == 0.0);
            double factor = Math.Sqrt(-2.0 * Math.Log(s) / s);
            spareNormal = v2 * factor;
            hasSpareNormal = true;
            return v1 * factor;
        }

        /// <summary>Gamma variate with the shape and scale 1 (Marsaglia and Tsang).</summary>
        private double StandardGamma(double shape)
        {
            if (shape < 1.0)
            {
                // Boost: Gamma(a) = Gamma(a + 1) * U^(1/a).
                return StandardGamma(shape + 1.0) * Math.Pow(NextSample(), 1.0 / shape);
            }
            double d = shape - 1.0 / 3.0;
            double c = 1.0 / Math.Sqrt(9.0 * d);
            while (true)
            {
                double x, v;
                do
                {
                    x = StandardNormal();
                    v = 1.0 + c * x;
                }
                while (v <= 0.0);
                // Candidates with v <= 0 were redrawn, because Log(v) is taken below.
                v = v * v * v;
                double u = NextSample();
                // This cheap squeeze accepts most candidates without any logarithm; the full test
                // runs only when it fails.
                if (u < 1.0 - 0.0331 * x * x * x * x)
                    return d * v;
                if (Math.Log(u) < 0.5 * x * x + d * (1.0 - v + Math.Log(v)))
                    return d * v;
            }
        }

        private static void CheckPositive(double value, string distribution)
        {
            // Written as !(value > 0) so that NaN is rejected too.
            if (!(value > 0.0))
                throw new ArgumentOutOfRangeException(distribution, string.Format("Invalid {0} parameter {1}; it must be greater than 0.", distribution, value));
        }

        private static void CheckProbability(double p, string distribution)
        {
            if (!(p >= 0.0 && p <= 1.0))
                throw new ArgumentOutOfRangeException(distribution, string.Format("Invalid {0} probability {1}; it must be between 0 and 1.", distribution, p));
        }

        public double Uniform(double min, double max, bool disableRandomness)
        {
            if (max < min)
                throw new ArgumentOutOfRangeException("Uniform", string.Format("Invalid Uniform parameters: the maximum {0} is below the minimum {1}.", max, min));
            // Every method checks its parameters before looking at disableRandomness, so invalid
            // parameters throw in both modes.
            if (disableRandomness)
                return (min + max) / 2.0;
            return min + (max - min) * NextSample();
        }

        public double Exponential(double mean, bool disableRandomness)
        {
            CheckPositive(mean, "Exponential");
            if (disableRandomness)
                return mean;
            // NextSample is never 0 or 1, so the log is finite and negative and the result is
            // positive.
            return -mean * Math.Log(NextSample());
        }

        public double Poisson(double mean, bool disableRandomness)
        {
            CheckPositive(mean, "Poisson");
            if (disableRandomness)
                return mean;
            // Example with mean 2: p0 is about 0.135 and the cumulative values run 0.135, 0.406,
            // 0.677, so a u of 0.5 stops at n = 2. The p > 0 test ends the loop once terms
            // underflow.
            if (mean < 30.0)
            {
                // Inversion by sequential search.
                double p = Math.Exp(-mean);
                double cumulative = p;
                double u = NextSample();
                int n = 0;
                while (u > cumulative && p > 0.0)
                {
                    n++;
                    p *= mean / n;
                    cumulative += p;
                }
                return n;
            }
            // Transformed rejection with squeeze (Hormann, PTRS).
            double slam = Math.Sqrt(mean);
            double loglam = Math.Log(mean);
            double b = 0.931 + 2.53 * slam;
            double a = -0.059 + 0.02483 * b;
            double invalpha = 1.1239 + 1.1328 / (b - 3.4);
            double vr = 0.9277 - 3.6224 / (b - 2.0);
            while (true)
            {
                double u = NextSample() - 0.5;
                double v = NextSample();
                double us = 0.5 - Math.Abs(u);
                double k = Math.Floor((2.0 * a / us + b) * u + mean + 0.43);
                if (us >= 0.07 && v <= vr)
                    return k;
                // Negative k, and draws near the edges with v above us, are redrawn before the
                // exact test.
                if (k < 0.0 || (us < 0.013 && v > us))
                    continue;
                if (Math.Log(v) + Math.Log(invalpha) - Math.Log(a / (us * us) + b) <= -mean + k * loglam - LogFactorial(k))
                    return k;
            }
        }

        private static double LogFactorial(double k)
        {
            double result = 0.0;
            // k is a whole number here, so the sum is exact below 64. Larger values use the
            // Stirling series.
            if (k < 64.0)
            {
                for (int i = 2; i <= (int)k; i++)
                    result += Math.Log(i);
                return result;
            }
            // Stirling series.
            return (k + 0.5) * Math.Log(k) - k + 0.5 * Math.Log(2.0 * Math.PI) + 1.0 / (12.0 * k) - 1.0 / (360.0 * k * k * k);
        }

        /// <summary>Number of failures before the first success.</summary>
        public double Geometric(double probability, bool disableRandomness)
        {
            CheckProbability(probability, "Geometric");
            // Together with CheckProbability this requires 0 < p <= 1; at p = 0 no success ever
            // comes. Example: disabled with p = 0.25, the method returns 3.
            CheckPositive(probability, "Geometric");
            if (disableRandomness)
                return (1.0 - probability) / probability;
            // At p = 1 every trial succeeds, and Log(1 - p) would be the log of 0.
            if (probability >= 1.0)
                return 0.0;
            // Both logs are negative, so the quotient and the result are 0 or more.
            return Math.Floor(Math.Log(NextSample()) / Math.Log(1.0 - probability));
        }

        public double LogLogistic(double scale, double shape, bool disableRandomness)
        {
            CheckPositive(scale, "LogLogistic");
            CheckPositive(shape, "LogLogistic");
            if (disableRandomness)
            {
                // The mean is infinite for shape up to 1. Example: scale 1 and shape 2 give (pi/2)
                // / sin(pi/2), about 1.571.
                if (shape <= 1.0)
                    return double.PositiveInfinity;
                double t = Math.PI / shape;
                return scale * t / Math.Sin(t);
            }
            double u = NextSample();
            // u is strictly inside (0, 1), so u / (1 - u) is finite and positive.
            return scale * Math.Pow(u / (1.0 - u), 1.0 / shape);
        }

        /// <summary>Number of successes in the given number of trials.</summary>
        public double Binomial(double probability, int trials, bool disableRandomness)
        {
            CheckProbability(probability, "Binomial");
            if (trials < 0)
                throw new ArgumentOutOfRangeException("Binomial", string.Format("Invalid Binomial number of trials {0}.", trials));
            if (disableRandomness)
                return trials * probability;
            int successes = 0;
            // One uniform is drawn per trial, so cost and stream use grow with trials; 0 trials
            // returns 0.
            for (int i = 0; i < trials; i++)
            {
                if (NextSample() < probability)
                    successes++;
            }
            return successes;
        }

        /// <summary>Number of failures before the given number of successes.</summary>
        public double NegativeBinomial(double probability, int successes, bool disableRandomness)
        {
            CheckProbability(probability, "NegativeBinomial");
            CheckPositive(probability, "NegativeBinomial");
            if (successes < 1)
                throw new ArgumentOutOfRangeException("NegativeBinomial", string.Format("Invalid NegativeBinomial number of successes {0}.", successes));
            if (disableRandomness)
                return successes * (1.0 - probability) / probability;
            double failures = 0.0;
            // The failures before each success are geometric, so their sum over the required
            // successes is negative binomial.
            for (int i = 0; i < successes; i++)
                failures += Geometric(probability, false);
            return failures;
        }

        public double PearsonVI(double shape1, double shape2, double scale, bool disableRandomness)
        {
            CheckPositive(shape1, "PearsonVI");
            CheckPositive(shape2, "PearsonVI");
            CheckPositive(scale, "PearsonVI");
            if (disableRandomness)
                return shape2 > 1.0 ? scale * shape1 / (shape2 - 1.0) : double.PositiveInfinity;
            // A ratio of two gamma variates. Its mean is infinite for shape2 up to 1, which the
            // disabled branch returns.
            return scale * StandardGamma(shape1) / StandardGamma(shape2);
        }

        public double Gamma(double shape, double scale, bool disableRandomness)
        {
            CheckPositive(shape, "Gamma");
            CheckPositive(scale, "Gamma");
            if (disableRandomness)
                return shape * scale;
            return scale * StandardGamma(shape);
        }

        public double Normal(double mean, double standardDeviation, bool disableRandomness)
        {
            if (standardDeviation < 0.0)
                throw new ArgumentOutOfRangeException("Normal", string.Format("Invalid Normal standard deviation {0}.", standardDeviation));
            // A deviation of 0 is allowed. The draw is still made, so the stream advances as for
            // any other deviation.
            if (disableRandomness)
                return mean;
            return mean + standardDeviation * StandardNormal();
        }

        /// <summary>The parameters are the mean and standard deviation of the underlying normal.</summary>
        public double LogNormal(double normalMean, double normalStandardDeviation, bool disableRandomness)
        {
            if (normalStandardDeviation < 0.0)
                throw new ArgumentOutOfRangeException("Lognormal", string.Format("Invalid Lognormal standard deviation {0}.", normalStandardDeviation));
            // The lognormal mean is exp(mu + sigma^2 / 2); for example, mu 0 and sigma 1 give
            // about 1.649.
            if (disableRandomness)
                return Math.Exp(normalMean + normalStandardDeviation * normalStandardDeviation / 2.0);
            return Math.Exp(normalMean + normalStandardDeviation * StandardNormal());
        }

        public double Weibull(double scale, double shape, bool disableRandomness)
        {
            CheckPositive(scale, "Weibull");
            CheckPositive(shape, "Weibull");
            if (disableRandomness)
                return scale * Math.Exp(LogGamma(1.0 + 1.0 / shape));
            return scale * Math.Pow(-Math.Log(NextSample()), 1.0 / shape);
        }

        /// <summary>Natural logarithm of the gamma function (Lanczos approximation).</summary>
        private static double LogGamma(double x)
        {
            // The only caller passes 1 + 1/shape, which is above 1.
            double[] coefficients =
            {
                76.18009172947146, -86.50532032941677, 24.01409824083091,
                -1.231739572450155, 0.1208650973866179e-2, -0.5395239384953e-5
            };
            double y = x;
            double tmp = x + 5.5;
            tmp -= (x + 0.5) * Math.Log(tmp);
            double series = 1.000000000190015;
            for (int i = 0; i < coefficients.Length; i++)
                series += coefficients[i] / ++y;
            return -tmp + Math.Log(2.5066282746310005 * series / x);
        }

        public double Beta(double alpha, double beta, bool disableRandomness)
        {
            CheckPositive(alpha, "Beta");
            CheckPositive(beta, "Beta");
            if (disableRandomness)
                return alpha / (alpha + beta);
            double x = StandardGamma(alpha);
            double y = StandardGamma(beta);
            return x / (x + y);
        }

        /// <summary>Sum of the given number of exponentials whose means add up to the mean.</summary>
        public double Erlang(double mean, double terms, bool disableRandomness)
        {
            CheckPositive(mean, "Erlang");
            // Terms are truncated: 2.9 gives 2 exponentials, and anything below 1 throws.
            int k = (int)Math.Floor(terms);
            if (k < 1)
                throw new ArgumentOutOfRangeException("Erlang", string.Format("Invalid Erlang number of terms {0}.", terms));
            if (disableRandomness)
                return mean;
            // One log of the product replaces k logs: -Log(u1 * u2) = -Log(u1) - Log(u2).
            double product = 1.0;
            for (int i = 0; i < k; i++)
                product *= NextSample();
            return -(mean / k) * Math.Log(product);
        }

        /// <summary>
        /// Sorts three bounds into minimum, mode and maximum, so the peak can be given before or
        /// after the maximum.
        /// </summary>
        private static void SortBounds(double a, double b, double c, out double min, out double mode, out double max)
        {
            min = Math.Min(a, Math.Min(b, c));
            max = Math.Max(a, Math.Max(b, c));
            // The mode is whatever is left after the extremes: bounds 5, 1, 3 give 1, 3, 5.
            mode = a + b + c - min - max;
        }

        public double Triangular(double min, double max, double peak, bool disableRandomness)
        {
            SortBounds(min, max, peak, out double low, out double mode, out double high);
            if (disableRandomness)
                return (low + mode + high) / 3.0;
            // All bounds are equal here, and the split below would divide by zero.
            if (high == low)
                return low;
            double u = NextSample();
            // split is the cumulative probability at the mode. Example: bounds 0, 2, 10 give 0.2,
            // and a u below it falls on the rising side.
            double split = (mode - low) / (high - low);
            if (u < split)
                return low + Math.Sqrt(u * (high - low) * (mode - low));
            return high - Math.Sqrt((1.0 - u) * (high - low) * (high - mode));
        }

        public double Pert(double min, double max, double peak, bool disableRandomness)
        {
            SortBounds(min, max, peak, out double low, out double mode, out double high);
            if (disableRandomness)
                return (low + 4.0 * mode + high) / 6.0;
            if (high == low)
                return low;
            // Example: bounds 0, 2, 10 give alpha 1.8 and beta 4.2. Their Beta mean of 0.3 times
            // the range 10 is 3, the same as the disabled value (0 + 8 + 10) / 6.
            double alpha = 1.0 + 4.0 * (mode - low) / (high - low);
            double beta = 1.0 + 4.0 * (high - mode) / (high - low);
            return low + Beta(alpha, beta, false) * (high - low);
        }

        /// <summary>
        /// Johnson SB (bounded): xi + lambda / (1 + exp(-(z - gamma) / delta)). Without randomness
        /// the median (z = 0) is returned, since the mean has no closed form.
        /// </summary>
        public double JohnsonSB(double gamma, double delta, double xi, double lambda, bool disableRandomness)
        {
            CheckPositive(delta, "JohnsonSB");
            CheckPositive(lambda, "JohnsonSB");
            double z = disableRandomness ? 0.0 : StandardNormal();
            return xi + lambda / (1.0 + Math.Exp(-(z - gamma) / delta));
        }

        /// <summary>Johnson SU (unbounded): xi + lambda * sinh((z - gamma) / delta).</summary>
        public double JohnsonSU(double gamma, double delta, double xi, double lambda, bool disableRandomness)
        {
            CheckPositive(delta, "JohnsonSU");
            CheckPositive(lambda, "JohnsonSU");
            if (disableRandomness)
                return xi - lambda * Math.Exp(1.0 / (2.0 * delta * delta)) * Math.Sinh(gamma / delta);
            return xi + lambda * Math.Sinh((StandardNormal() - gamma) / delta);
        }

        /// <summary>1 with the probability, otherwise 0.</summary>
        public double Bernoulli(double probability, bool disableRandomness)
        {
            CheckProbability(probability, "Bernoulli");
            if (disableRandomness)
                return probability;
            // u is below 1, so probability 1 always gives 1 and probability 0 never does.
            return NextSample() < probability ? 1.0 : 0.0;
        }

        /// <summary>
        /// The index of the value chosen by cumulative probabilities; the last cumulative
        /// probability is taken as the total, so probabilities that do not end at exactly 1 still
        /// cover every value.
        /// </summary>
        private int ChooseIndex(double[] cumulativeProbabilities)
        {
            int count = cumulativeProbabilities.Length;
            if (count == 0)
                throw new ArgumentException("Discrete requires at least one value.");
            double previous = 0.0;
            foreach (double p in cumulativeProbabilities)
            {
                // previous starts at 0, so a negative first probability is rejected too.
                if (p < previous)
                    throw new ArgumentOutOfRangeException("Discrete", "Invalid Discrete probabilities: the cumulative probabilities must not decrease.");
                previous = p;
            }
            // Example: cumulative 0.2, 0.5, 0.8 give a total of 0.8, so the last value is chosen
            // with probability 0.3 / 0.8.
            double target = NextSample() * cumulativeProbabilities[count - 1];
            for (int i = 0; i < count; i++)
            {
                if (target <= cumulativeProbabilities[i])
                    return i;
            }
            return count - 1;
        }

        /// <summary>Discrete numbers, each with its cumulative probability.</summary>
        public double Discrete(double[] values, double[] cumulativeProbabilities, bool disableRandomness)
        {
            if (disableRandomness)
            {
                // With a total of 0, or no probabilities, there is nothing to weight: the first
                // value is returned, or NaN when there are no values.
                double total = cumulativeProbabilities.Length > 0 ? cumulativeProbabilities[cumulativeProbabilities.Length - 1] : 0.0;
                if (!(total > 0.0))
                    return values.Length > 0 ? values[0] : double.NaN;
                double mean = 0.0;
                double previous = 0.0;
                // Needs at least as many probabilities as values. Example: values 1 and 2 with
                // cumulative 0.5 and 1.0 give 1.5.
                for (int i = 0; i < values.Length; i++)
                {
                    mean += values[i] * (cumulativeProbabilities[i] - previous);
                    previous = cumulativeProbabilities[i];
                }
                return mean / total;
            }
            // values is indexed by the chosen probability, so it needs at least as many entries as
            // cumulativeProbabilities.
            return values[ChooseIndex(cumulativeProbabilities)];
        }

        /// <summary>
        /// Discrete values of any kind (e.g. object references), each with its cumulative
        /// probability. Without randomness the most probable value is returned, since values that
        /// are no numbers have no mean.
        /// </summary>
        public Expressions2.ExpressionValue Discrete(Expressions2.ExpressionValue[] values, double[] cumulativeProbabilities, bool disableRandomness)
        {
            if (disableRandomness)
            {
                int best = 0;
                double bestProbability = double.NegativeInfinity;
                double previous = 0.0;
                for (int i = 0; i < cumulativeProbabilities.Length; i++)
                {
                    double p = cumulativeProbabilities[i] - previous;
                    previous = cumulativeProbabilities[i];
                    // Strictly greater, so on a tie the earlier value wins.
                    if (p > bestProbability)
                    {
                        bestProbability = p;
                        best = i;
                    }
                }
                return values[best];
            }
            return values[ChooseIndex(cumulativeProbabilities)];
        }

        /// <summary>
        /// Empirical continuous distribution: a piecewise linear cumulative distribution through the
        /// (value, cumulative probability) points. A first point with a probability above 0 is a
        /// point mass at its value.
        /// </summary>
        public double Continuous(double[] cumulativeProbabilities, double[] values, bool disableRandomness)
        {
            int count = values.Length;
            if (count == 0)
                throw new ArgumentException("Continuous requires at least one value.");
            // The count comes from values, so cumulativeProbabilities needs at least as many
            // entries.
            double total = cumulativeProbabilities[count - 1];
            if (!(total > 0.0))
                throw new ArgumentOutOfRangeException("Continuous", "Invalid Continuous probabilities: the last cumulative probability must be greater than 0.");
            if (disableRandomness)
            {
                // The first point carries its own probability as a point mass. Each later segment
                // is uniform and adds its midpoint times its probability. Example: values 0 and 10
                // with cumulative 0 and 1 give 5.
                double mean = values[0] * cumulativeProbabilities[0];
                for (int i = 1; i < count; i++)
                    mean += (values[i - 1] + values[i]) / 2.0 * (cumulativeProbabilities[i] - cumulativeProbabilities[i - 1]);
                return mean / total;
            }
            double target = NextSample() * total;
            if (target <= cumulativeProbabilities[0])
                return values[0];
            for (int i = 1; i < count; i++)
            {
                if (target <= cumulativeProbabilities[i])
                {
                    double width = cumulativeProbabilities[i] - cumulativeProbabilities[i - 1];
                    // A step with no width is a point mass at its value; returning it avoids
                    // dividing by zero.
                    if (width <= 0.0)
                        return values[i];
                    return values[i - 1] + (values[i] - values[i - 1]) * (target - cumulativeProbabilities[i - 1]) / width;
                }
            }
            return values[count - 1];
        }
    }
}
