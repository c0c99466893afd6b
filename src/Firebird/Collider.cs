/*
 * Exposes a physics fixture's body position, rotation and linear velocity as properties; every
 * read and write goes straight to that body, so all fixtures on the body move together.
 */
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;


namespace Firebird
{
    abstract class Collider
    {
        internal Fixture fixture;
        public Vector2 Position { get { return fixture.Body.Position; } set { fixture.Body.Position = value; } }
        public float Rotation {get { return fixture.Body.Rotation; } set { fixture.Body.Rotation = value; }}
        public Vector2 Velocity { get { return fixture.Body.LinearVelocity; } set { fixture.Body.LinearVelocity = value; } }
        internal Collider(Fixture f)
        {
            fixture = f;
        }
 
    }
}
