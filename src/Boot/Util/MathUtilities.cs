using System;
using UnityEngine;

namespace Rebar.Util
{
    /// <summary>Math utility functions</summary>
    public static class MathUtilities
    {
        /// <summary>Check if an integer is a power of two</summary>
        /// <param name="i">The integer</param>
        /// <returns>True if `i` is a power of 2, False otherwise</returns>
        public static bool IsPowerOfTwo(int i)
        {
            // Clears the lowest set bit: 8 & 7 == 0, while 6 & 5 == 4.
            return (i & (i - 1)) == 0;
        }

        /// <summary>The factorials up to the largest possible factorial that can fit in a 32-bit integer</summary>
        private static int[] factorials = { 1, 1, 2, 6, 24, 120, 720, 5040, 40320, 362880, 3628800, 39916800, 479001600 };

        /// <summary>Compute the binomial of N and K, also known as n-choose-k</summary>
        /// <param name="n">The `n` in `n-choose-k`</param>
        /// <param name="k">The `k` in `n-choose-k`</param>
        /// <returns>The computed binomial</returns>
        public static int Binomial(int n, int k)
        {
            // Multiplies only the top terms and divides by the factorial of the smaller of k and
            // n-k. For n=5, k=2: diff=3, 4*5=20, then 20/2!=10.
            int diff = n - k;
            int max, divisor;
            if (k > diff)
            {
                max = k + 1;
                divisor = Factorial(diff);
            }
            else
            {
                max = diff + 1;
                divisor = Factorial(k);
            }
            // The smaller of k and n-k must be 0..12, or Factorial throws
            // IndexOutOfRangeException. The product is kept in a long so it overflows later than
            // an int would.
            long result = 1;
            for (int i = max; i <= n; i++)
            {
                result *= i;
            }
            // A product of m consecutive integers is always divisible by m!, so this division is
            // exact.
            return (int)(result / divisor);
        }

        /// <summary>Compute the sum of the first `max` natural numbers</summary>
        /// <param name="max">The number of terms to sum</param>
        /// <returns>The sum of the first `max` natural numbers</returns>
        public static int NaturalSum(int max)
        {
            // max*(max+1) is always even, so the halving is exact. For example, 4 gives 10.
            return max * (max + 1) / 2;
        }

        /// <summary>Compute the sum of the natural numbers starting at `min` and ending at `max`, inclusive of both `min` and `max`</summary>
        /// <param name="min">The first number to sum</param>
        /// <param name="max">The last number to sum</param>
        /// <returns>The sum of the numbers including and between `min` and `max`</returns>
        public static int NaturalSum(int min, int max)
        {
            // Subtracts the sum up to min-1 so min itself is included. NaturalSum(3,5) = 15 - 3 =
            // 12.
            return NaturalSum(max) - NaturalSum(min - 1);
        }

        /// <summary>Compute the sum of some sequence of numbers.  The sequence begins at `min` and has a constant additive ratio between all adjacent terms of `step`.  `stepCount` determines the number of terms to sum</summary>
        /// <param name="min">The minimum number in the sequence</param>
        /// <param name="stepCount">The number of steps (the length of the sequence)</param>
        /// <param name="step">The additive ratio between terms</param>
        /// <returns>The computed sum</returns>
        public static int Sum(int min, int stepCount, int step)
        {
            if (stepCount <= 0)
            {
                // With no steps the sequence is the single term min.
                return min;
            }
            // Sums stepCount+1 terms. The shift applies to the whole product. For min=2,
            // stepCount=3, step=2: 2+4+6+8 = (4+6)*4>>1 = 20.
            return ((min << 1) + stepCount * step) * (stepCount + 1) >> 1;
        }

        /// <summary>Compute the index of a triangle number (sum of the first n natural numbers)</summary>
        /// <param name="n">The number for which to find the triangle number index</param>
        /// <returns>The index of the largest triangle number that does not exceed `n`</returns>
        public static int TriangleNumberIndex(int n)
        {
            // Inverts n = k(k+1)/2, and the cast truncates. For n=7: (sqrt(57)-1)/2 ≈ 3.27, giving
            // 3, and T3=6 ≤ 7.
            return (int)((Mathf.Sqrt(1 + 8 * n) - 1) / 2);
        }

        /// <summary>Compute the factorial of an integral number</summary>
        /// <param name="n">The number</param>
        /// <returns>`n` factorial</returns>
        public static int Factorial(int n)
        {
            return factorials[n];
        }

        /// <summary>Compute the given tweening time using the given power</summary>
        /// <param name="currentTime">The time to tween</param>
        /// <param name="tweeningPower">The tweening power to use</param>
        /// <returns>The tweened time</returns>
        public static float TweenTime(float currentTime, float tweeningPower)
        {
            // Ease-in-out for times in 0..1. The first half follows a power curve up to 0.5 and
            // the second half mirrors it, both giving 0.5 at t=0.5. With power 2, t=0.25 gives
            // 0.5²*0.5 = 0.125.
            currentTime *= 2;
            if (currentTime < 1)
            {
                return (float)(Mathf.Pow(currentTime, tweeningPower) * 0.5);
            }
            return (float)((2 - Mathf.Pow(2 - currentTime, tweeningPower)) * 0.5);
        }

        /// <summary>Find the roots of a second-order polynomial using the quadratic formula</summary>
        /// <param name="a">`a` coefficient</param>
        /// <param name="b">`b` coefficent</param>
        /// <param name="c">`c` coefficient</param>
        /// <param name="r1">out: The first root</param>
        /// <param name="r2">out: The second root</param>
		/// <returns>The number of roots.  If this is 0, `r1` and `r2` will be `NaN`.  If it's 1, only `r1` will be valid.  If it's 2, both `r1` and `r2` will be valid</returns>
		public static int FindQuadraticRoots(float a, float b, float c, out float r1, out float r2)
        {
            // Compute the discriminant
            float discriminant = b * b - 4 * a * c;

            // Due to floating point errors, if it's really close to 0, we'll just
            // set it to 0.
            if (Mathf.Approximately(discriminant, 0))
            {
                // Snapping to exactly 0 lets the equality test below report a tangent case as one
                // root.
                discriminant = 0;
            }

            if (discriminant < 0)
            {
                // If the discriminant is negative, the result is imaginary,
                // give back NaN.
                r1 = float.NaN;
                r2 = float.NaN;
                return 0;
            }
            else
            {
                // Calculate the square root of the discriminant
                float discriminantSqrt = Mathf.Sqrt(discriminant);

                // Apply the often-memorized quadratic formula:
                // (-b +- sqrt(b^2 -4*a*c))/2a
                float denominator = 2 * a;
                // With a negative denominator the minus branch is the larger root, so the swap
                // below guarantees r1 ≤ r2.
                r1 = (-b - discriminantSqrt) / denominator;
                r2 = (-b + discriminantSqrt) / denominator;
                if (r1 > r2)
                {
                    float temp = r2;
                    r2 = r1;
                    r1 = temp;
                }

                // Exact comparison is reliable because near-zero values were already snapped to 0.
                // In this case r1 equals r2.
                if (discriminant == 0)
                {
                    // Discriminant of 0 means only one real root
                    return 1;
                }
                else
                {
                    // Two real roots
                    return 2;
                }
            }
        }

        /// <summary>The next random normal value, if one is cached</summary>
        private static float nextRandomNormal = float.NaN;

        /// <summary>Get a random normally-distributed value with a mean of 0 and a standard deviation of 1</summary>
        /// <value>A normally-distributed random value</value>
        public static float randomNormal
        {
            get
            {
                // If we have a cached value, use it and return
                if (!float.IsNaN(nextRandomNormal))
                {
                    // Each generation yields two independent normals. The second is cached here
                    // and returned on the next read, with NaN marking an empty cache.
                    float result = nextRandomNormal;
                    nextRandomNormal = float.NaN;
                    return result;
                }

                // Run a few iterations of this because we may get a value
                // that's outside the unit circle.
                float x, y, radiusSquared;
                // Rejection sampling accepts points strictly inside the unit disk, about π/4 of
                // tries. The origin is rejected because Log(0) is infinite and dividing by zero
                // would follow.
                do
                {
                    // A typical polar Box-Muller method...
                    x = 2 * UnityEngine.Random.value - 1;
                    y = 2 * UnityEngine.Random.value - 1;
                    radiusSquared = x * x + y * y;
                }
                while (radiusSquared >= 1 || radiusSquared == 0);

                // s is in (0,1), so Log(s) is negative and the root is real. For s=0.25:
                // -2*ln(0.25)/0.25 ≈ 11.09, and its square root ≈ 3.33.
                float scale = Mathf.Sqrt(-2 * Mathf.Log(radiusSquared) / radiusSquared);

                // Cache the second test value to be returned
                nextRandomNormal = y * scale;
                return x * scale;
            }
        }
    }
}
