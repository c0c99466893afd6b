// Stand-in for ProjectMercury.Emitters.CircleEmitter: releases particles within a circle.
namespace ProjectMercury.Emitters
{
    using System;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// An emitter that releases particles at random points within Radius pixels of the trigger
    /// position, moving outward from it (or in a random direction when Radius is zero).
    /// </summary>
    public class CircleEmitter : AbstractEmitter
    {
        /// <summary>
        /// Radius of the release circle in pixels.
        /// </summary>
        public float Radius { get; set; }

        /// <summary>
        /// Picks a point in the circle and the direction away from its centre.
        /// </summary>
        protected override void GenerateOffsetAndDirection(out Vector2 offset, out Vector2 direction)
        {
            double angle = Random.NextDouble() * MathHelper.TwoPi;
            direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            offset = direction * Radius * (float)Math.Sqrt(Random.NextDouble());
        }
    }
}
