// Stand-in for ProjectMercury.Range: a minimum and maximum that particle values are drawn between.
namespace ProjectMercury
{
    using System;

    /// <summary>
    /// A closed range of values; emitters draw a random value from it for each particle.
    /// </summary>
    public struct Range
    {
        /// <summary>
        /// The smallest value of the range.
        /// </summary>
        public float Minimum;

        /// <summary>
        /// The largest value of the range.
        /// </summary>
        public float Maximum;

        /// <summary>
        /// Creates a range from its two ends.
        /// </summary>
        public Range(float minimum, float maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        /// <summary>
        /// A value between Minimum and Maximum picked by the given random source.
        /// </summary>
        internal float Sample(Random random)
        {
            return Minimum + (float)random.NextDouble() * (Maximum - Minimum);
        }
    }
}
