// Stand-in for FarseerPhysics.Collision (Manifold, Collision): narrow-phase tests handed to Aether.Physics2D.
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using AManifold = nkast.Aether.Physics2D.Collision.Manifold;
using ACircleShape = nkast.Aether.Physics2D.Collision.Shapes.CircleShape;
using APolygonShape = nkast.Aether.Physics2D.Collision.Shapes.PolygonShape;

namespace FarseerPhysics.Collision
{
    /// <summary>
    /// Result of a collision test: how many points touch and the normal in the local frame of the first shape.
    /// </summary>
    public struct Manifold
    {
        /// <summary>
        /// Normal of the touching face, in the local frame of the first shape.
        /// </summary>
        public Vector2 LocalNormal;

        /// <summary>
        /// Number of contact points; 0 when the shapes do not touch.
        /// </summary>
        public int PointCount;

        internal Manifold(AManifold manifold)
        {
            LocalNormal = manifold.LocalNormal;
            PointCount = manifold.PointCount;
        }
    }

    /// <summary>
    /// Shape against shape tests.
    /// </summary>
    public static class Collision
    {
        /// <summary>
        /// Tests a polygon against a circle, each placed by its transform, and fills manifold.
        /// </summary>
        public static void CollidePolygonAndCircle(ref Manifold manifold, PolygonShape polygonA, ref Transform xfA, CircleShape circleB, ref Transform xfB)
        {
            AManifold result = new AManifold();
            nkast.Aether.Physics2D.Collision.Collision.CollidePolygonAndCircle(ref result, (APolygonShape)polygonA.shape, ref xfA.transform, (ACircleShape)circleB.shape, ref xfB.transform);
            manifold = new Manifold(result);
        }
    }
}
