// Stand-in for FarseerPhysics.Dynamics.Body and BodyType: forwards to an Aether.Physics2D body.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using ABody = nkast.Aether.Physics2D.Dynamics.Body;
using ABodyType = nkast.Aether.Physics2D.Dynamics.BodyType;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// How a body moves: not at all, by velocity only, or under forces.
    /// </summary>
    public enum BodyType
    {
        Static = (int)ABodyType.Static,
        Kinematic = (int)ABodyType.Kinematic,
        Dynamic = (int)ABodyType.Dynamic
    }

    /// <summary>
    /// A rigid body holding fixtures.
    /// </summary>
    public class Body
    {
        internal ABody body;

        /// <summary>
        /// The fixtures attached to this body, in order of creation.
        /// </summary>
        public List<Fixture> FixtureList { get; private set; }

        /// <summary>
        /// Application data.
        /// </summary>
        public object UserData { get; set; }

        internal Body(ABody body)
        {
            this.body = body;
            body.Tag = this;
            FixtureList = new List<Fixture>();
        }

        /// <summary>
        /// Static, kinematic or dynamic.
        /// </summary>
        public BodyType BodyType { get { return (BodyType)body.BodyType; } set { body.BodyType = (ABodyType)value; } }

        /// <summary>
        /// True while the body is static; setting it makes the body static or dynamic.
        /// </summary>
        public bool IsStatic
        {
            get { return BodyType == BodyType.Static; }
            set { BodyType = value ? BodyType.Static : BodyType.Dynamic; }
        }

        /// <summary>
        /// Stops the body from rotating.
        /// </summary>
        public bool FixedRotation { get { return body.FixedRotation; } set { body.FixedRotation = value; } }

        /// <summary>
        /// Lets the body fall asleep when it comes to rest.
        /// </summary>
        public bool SleepingAllowed { get { return body.SleepingAllowed; } set { body.SleepingAllowed = value; } }

        /// <summary>
        /// Whether the body is awake.
        /// </summary>
        public bool Awake { get { return body.Awake; } set { body.Awake = value; } }

        /// <summary>
        /// Makes the world's gravity skip this body.
        /// </summary>
        public bool IgnoreGravity { get { return body.IgnoreGravity; } set { body.IgnoreGravity = value; } }

        /// <summary>
        /// Uses continuous collision against other dynamic bodies.
        /// </summary>
        public bool IsBullet { get { return body.IsBullet; } set { body.IsBullet = value; } }

        /// <summary>
        /// World position of the body origin.
        /// </summary>
        public Vector2 Position { get { return body.Position; } set { body.Position = value; } }

        /// <summary>
        /// Angle in radians.
        /// </summary>
        public float Rotation { get { return body.Rotation; } set { body.Rotation = value; } }

        /// <summary>
        /// Linear velocity of the centre of mass.
        /// </summary>
        public Vector2 LinearVelocity { get { return body.LinearVelocity; } set { body.LinearVelocity = value; } }

        /// <summary>
        /// Total mass of the fixtures.
        /// </summary>
        public float Mass { get { return body.Mass; } }

        /// <summary>
        /// The first of the contacts touching this body's fixtures, or null.
        /// </summary>
        public ContactEdge ContactList { get { return ContactEdge.Wrap(body.ContactList); } }

        /// <summary>
        /// Attaches a fixture of the given shape to this body.
        /// </summary>
        public Fixture CreateFixture(Shape shape)
        {
            Fixture fixture = new Fixture(this, body.CreateFixture(shape.shape));
            FixtureList.Add(fixture);
            return fixture;
        }

        /// <summary>
        /// Applies a force at the centre of mass.
        /// </summary>
        public void ApplyForce(ref Vector2 force)
        {
            body.ApplyForce(ref force);
        }

        /// <summary>
        /// Gets the body's position and rotation.
        /// </summary>
        public void GetTransform(out Transform transform)
        {
            body.GetTransform(out transform.transform);
        }
    }
}
