// Stand-in for FarseerPhysics.Dynamics.Fixture and its collision callbacks: forwards to an Aether.Physics2D fixture.
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;
using AFixture = nkast.Aether.Physics2D.Dynamics.Fixture;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Called when two fixtures start touching; returning false cancels the contact.
    /// </summary>
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    /// <summary>
    /// Called when two touching fixtures part.
    /// </summary>
    public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);

    /// <summary>
    /// A shape attached to a body, with its material and callbacks.
    /// </summary>
    public class Fixture
    {
        internal AFixture fixture;

        /// <summary>
        /// Called with this fixture first when it starts touching another.
        /// </summary>
        public OnCollisionEventHandler OnCollision;

        /// <summary>
        /// Called with this fixture first when it stops touching another.
        /// </summary>
        public OnSeparationEventHandler OnSeparation;

        /// <summary>
        /// The body this fixture is attached to.
        /// </summary>
        public Body Body { get; private set; }

        /// <summary>
        /// Application data.
        /// </summary>
        public object UserData { get; set; }

        internal Fixture(Body body, AFixture fixture)
        {
            Body = body;
            this.fixture = fixture;
            fixture.Tag = this;
            fixture.OnCollision += (a, b, contact) =>
            {
                bool enabled = true;
                if (OnCollision != null)
                    foreach (OnCollisionEventHandler handler in OnCollision.GetInvocationList())
                        enabled = handler(this, (Fixture)b.Tag, new Contact(contact)) && enabled;
                return enabled;
            };
            fixture.OnSeparation += (a, b, contact) =>
            {
                if (OnSeparation != null)
                    OnSeparation(this, (Fixture)b.Tag);
            };
        }

        /// <summary>
        /// The fixture's own shape, in body coordinates.
        /// </summary>
        public Shape Shape { get { return Shape.Wrap(fixture.Shape); } }

        /// <summary>
        /// Friction coefficient, usually 0 to 1.
        /// </summary>
        public float Friction { get { return fixture.Friction; } set { fixture.Friction = value; } }

        /// <summary>
        /// Bounciness, usually 0 to 1.
        /// </summary>
        public float Restitution { get { return fixture.Restitution; } set { fixture.Restitution = value; } }
    }
}
