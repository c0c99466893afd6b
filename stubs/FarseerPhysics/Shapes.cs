// Stand-in for FarseerPhysics.Collision.Shapes: wraps Aether.Physics2D circle, edge and polygon shapes.
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;
using AShape = nkast.Aether.Physics2D.Collision.Shapes.Shape;
using ACircleShape = nkast.Aether.Physics2D.Collision.Shapes.CircleShape;
using AEdgeShape = nkast.Aether.Physics2D.Collision.Shapes.EdgeShape;
using APolygonShape = nkast.Aether.Physics2D.Collision.Shapes.PolygonShape;

namespace FarseerPhysics.Collision.Shapes
{
    /// <summary>
    /// A collision shape in body coordinates.
    /// </summary>
    public abstract class Shape
    {
        internal AShape shape;

        // Only polygons are asked for (a fighter's fixture); any other shape gives null.
        internal static Shape Wrap(AShape shape)
        {
            if (shape is APolygonShape)
                return new PolygonShape((APolygonShape)shape);
            return null;
        }
    }

    /// <summary>
    /// A solid circle.
    /// </summary>
    public class CircleShape : Shape
    {
        /// <summary>
        /// Creates a circle of the given radius and density centred on the body origin.
        /// </summary>
        public CircleShape(float radius, float density)
        {
            shape = new ACircleShape(radius, density);
        }

        /// <summary>
        /// Centre of the circle in body coordinates.
        /// </summary>
        public Vector2 Position
        {
            get { return ((ACircleShape)shape).Position; }
            set { ((ACircleShape)shape).Position = value; }
        }
    }

    /// <summary>
    /// A line segment, collidable from both sides.
    /// </summary>
    public class EdgeShape : Shape
    {
        /// <summary>
        /// Creates a segment from start to end.
        /// </summary>
        public EdgeShape(Vector2 start, Vector2 end)
        {
            shape = new AEdgeShape(start, end);
        }
    }

    /// <summary>
    /// A solid convex polygon.
    /// </summary>
    public class PolygonShape : Shape
    {
        /// <summary>
        /// Creates a convex polygon from its vertices with the given density.
        /// </summary>
        public PolygonShape(Vertices vertices, float density)
        {
            shape = new APolygonShape(new nkast.Aether.Physics2D.Common.Vertices(vertices), density);
        }

        internal PolygonShape(APolygonShape shape)
        {
            this.shape = shape;
        }
    }
}
