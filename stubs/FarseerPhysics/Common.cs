// Stand-in for FarseerPhysics.Common (Vertices, PolygonTools, Mat22, Transform): built on Aether.Physics2D's math.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ATransform = nkast.Aether.Physics2D.Common.Transform;

namespace FarseerPhysics.Common
{
    /// <summary>
    /// A list of polygon vertices.
    /// </summary>
    public class Vertices : List<Vector2>
    {
        /// <summary>
        /// Creates a list holding the given points.
        /// </summary>
        public Vertices(IEnumerable<Vector2> points) : base(points)
        {
        }
    }

    /// <summary>
    /// Polygon builders.
    /// </summary>
    public static class PolygonTools
    {
        /// <summary>
        /// A rectangle of half-width hx and half-height hy centred on the origin.
        /// </summary>
        public static Vertices CreateRectangle(float hx, float hy)
        {
            return new Vertices(nkast.Aether.Physics2D.Common.PolygonTools.CreateRectangle(hx, hy));
        }

        /// <summary>
        /// A rectangle of half-width hx and half-height hy around center, turned by angle radians.
        /// </summary>
        public static Vertices CreateRectangle(float hx, float hy, Vector2 center, float angle)
        {
            return new Vertices(nkast.Aether.Physics2D.Common.PolygonTools.CreateRectangle(hx, hy, center, angle));
        }
    }

    /// <summary>
    /// A 2x2 rotation matrix given row by row; only its first column is kept.
    /// </summary>
    public struct Mat22
    {
        /// <summary>
        /// First column.
        /// </summary>
        public Vector2 Col1;

        /// <summary>
        /// Creates the matrix [a11 a12; a21 a22].
        /// </summary>
        public Mat22(float a11, float a12, float a21, float a22)
        {
            Col1 = new Vector2(a11, a21);
        }
    }

    /// <summary>
    /// A position and rotation.
    /// </summary>
    public struct Transform
    {
        internal ATransform transform;

        /// <summary>
        /// Places at position, turned by the rotation matrix.
        /// </summary>
        public Transform(ref Vector2 position, ref Mat22 rotation)
        {
            transform = new ATransform(position, (float)Math.Atan2(rotation.Col1.Y, rotation.Col1.X));
        }
    }
}
