using System;

namespace Firebird
{
    /// <summary>
    /// Originally developed for sake of circumventing visibility issues with
    /// textures that are not power of 2. Not really used anymore for that purpose,
    /// but kept for backwards compatibility.
    /// </summary>
    public static class PathFinderHelper
    {
        public const int BLOCKED_TILE = 0;
        public const int EMPTY_TILE = 1;
        /// <summary>
        /// Rounds the provided number up to a power of two.
        /// </summary>
        /// <param name="n">The positive number to round</param>
        /// <returns>n rounded up to a power of 2</returns>
        public static int RoundUpToPowerOfTwo(int n)
        {
            // if n is less than 1, we don't have the capability of finding the nearest power of 2.
            if (n <= 0)
                throw new System.ArgumentOutOfRangeException("Calling this function with a non-positive n doesn't make sense (you sent " + n +")");
            
            // if n == 1 or n == 2, we don't need to do any math... it becomes double counting.
            if (n == 1 || n == 2)
                return n;

            // otherwise...
            // log n is well defined now, so we're going to use some math to calculate the 
            // power of 2 we need.
            // we round up
            return (int)Math.Pow(2, Math.Ceiling(Math.Log(n)/ Math.Log(2)));
        }
    }
}
