/*
 * Solves a linear least-squares fit: Fit builds the normal equations from a basis stored term by
 * term, Invert replaces that matrix with its inverse through a Cholesky factorisation, and the
 * inverse times the right-hand side gives the coefficients. The fit then reports the residual
 * standard error, the square root of the summed squared residuals over the degrees of freedom.
 * When there are too few points or the normal matrix is not positive-definite it returns false and
 * result keeps null coefficients and NaN.
 */
using System;

namespace Schedules
{
    internal static class LeastSquaresFitter
    {
        public struct FitResult
        {
            public readonly double[] Coefficients;
            public readonly double StandardError;

            public FitResult(double[] coefficients, double standardError)
            {
                Coefficients = coefficients;
                StandardError = standardError;
            }
        }

        public static bool Fit(double[] observed, double[] basis, out FitResult result)
        {
            result = new FitResult(null, double.NaN);

            int pointCount = observed.Length;
            // basis holds one run of pointCount values per term, read as basis[term * pointCount +
            // point]; e.g. 5 points and basis length 10 give 2 terms and 3 degrees of freedom,
            // while length 11 still gives 2 and its last value is not read.
            int termCount = basis.Length / pointCount;

            var degreesOfFreedom = pointCount - termCount;
            if (degreesOfFreedom < 1)
                return false;

            double[] fitted = new double[pointCount];
            double[] residuals = new double[pointCount];
            var normalMatrix = new double[termCount, termCount];
            var coefficients = new double[termCount];
            var rightHandSide = new double[termCount];

            int point;

            for (int row = 0; row < termCount; row++)
                for (int column = 0; column < termCount; column++)
                    normalMatrix[row, column] = 0;

            int term, otherTerm;
            // Entry [term, otherTerm] is the dot product of two basis columns, and
            // rightHandSide[term] the dot product of one column with the observations.
            for (term = 0; term < termCount; term++)
            {
                for (otherTerm = 0; otherTerm < termCount; otherTerm++)
                {
                    normalMatrix[term, otherTerm] = 0;
                    for (point = 0; point < pointCount; point++)
                        normalMatrix[term, otherTerm] = normalMatrix[term, otherTerm] + basis[term * pointCount + point] * basis[otherTerm * pointCount + point];
                }

                rightHandSide[term] = 0;
                for (point = 0; point < pointCount; point++)
                    rightHandSide[term] = rightHandSide[term] + basis[term * pointCount + point] * observed[point];
            }

            // Invert overwrites normalMatrix in place, so after this it holds the inverse used
            // below.
            if (!Invert(normalMatrix))
                return false;

            for (term = 0; term < termCount; term++)
            {
                coefficients[term] = 0;
                for (otherTerm = 0; otherTerm < termCount; otherTerm++)
                    coefficients[term] = coefficients[term] + normalMatrix[term, otherTerm] * rightHandSide[otherTerm];
            }

            double r2 = 0;
            for (point = 0; point < pointCount; point++)
            {
                fitted[point] = 0;
                for (term = 0; term < termCount; term++)
                    fitted[point] = fitted[point] + coefficients[term] * basis[term * pointCount + point];
                // The sign of the residual does not matter since only its square is summed.
                residuals[point] = fitted[point] - observed[point];
                r2 += residuals[point] * residuals[point];
            }

            // E.g. 3 points, 1 term and residuals 1, -1, 0 give r2 = 2, divided by 2 degrees of
            // freedom, so r = 1.
            double r = Math.Sqrt(r2 / degreesOfFreedom);
            result = new FitResult(coefficients, r);
            return true;
        }

        private static bool Invert(double[,] matrix)
        {
            // The matrix is square, so the side length is the square root of its element count.
            var size = (int) Math.Sqrt(matrix.Length);
            var lower = new double[size, size];
            double[,] inverseLower;
            double[] unit;
            // Builds lower so that matrix = lower * lower transposed, reading only the lower
            // triangle and reducing its remaining entries column by column.
            for (int column = 0; column < size; column++)
            {
                // Takes the square root of the remaining diagonal; a non-positive or NaN value
                // means the matrix is not positive-definite, so the inversion fails.
                if (!(matrix[column, column] > 0))
                    return false;
                lower[column, column] = Math.Sqrt(matrix[column, column]);
                for (int row = column + 1; row < size; row++)
                {
                    lower[row, column] = matrix[row, column] / lower[column, column];
                    for (int inner = column + 1; inner <= row; inner++)
                        matrix[row, inner] = matrix[row, inner] - lower[row, column] * lower[inner, column];
                }
            }

            inverseLower = new double[size, size];
            unit = new double[size];
            // Each column of inverseLower solves lower * x = unit vector by forward substitution.
            for (int column = 0; column < size; column++)
            {
                for (int index = 0; index < size; index++)
                    unit[index] = 0;
                unit[column] = 1;
                for (int row = 0; row < size; row++)
                {
                    double sum = 0;
                    for (int index = 0; index < row; index++)
                        sum = sum + inverseLower[index, column] * lower[row, index];

                    inverseLower[row, column] = (unit[row] - sum) / lower[row, row];
                }
            }

            // (inverse of lower) transposed times (inverse of lower) is the inverse of the
            // original matrix; e.g. [4] gives lower 2, inverseLower 0.5, result 0.25.
            for (int row = 0; row < size; row++)
                for (int column = 0; column < size; column++)
                {
                    matrix[row, column] = 0;
                    for (int index = 0; index < size; index++)
                        matrix[row, column] = matrix[row, column] + inverseLower[index, row] * inverseLower[index, column];
                }

            return true;
        }
    }
}
