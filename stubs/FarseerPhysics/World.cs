// Stand-in for FarseerPhysics.Dynamics.World and its contact manager: forwards to an Aether.Physics2D world.
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics.Contacts;
using AWorld = nkast.Aether.Physics2D.Dynamics.World;
using AManifold = nkast.Aether.Physics2D.Collision.Manifold;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Called for a touching contact before the solver runs; setting contact.Enabled to false skips it for this step.
    /// </summary>
    public delegate void PreSolveDelegate(Contact contact, ref Manifold oldManifold);

    /// <summary>
    /// Called for each fixture a ray hits; the return value clips (fraction), ignores (-1) or ends (0) the cast.
    /// </summary>
    public delegate float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction);

    /// <summary>
    /// Holds the contact callbacks of a world.
    /// </summary>
    public class ContactManager
    {
        /// <summary>
        /// Called before each touching contact is solved.
        /// </summary>
        public PreSolveDelegate PreSolve;

        internal ContactManager(AWorld world)
        {
            world.ContactManager.PreSolve = (nkast.Aether.Physics2D.Dynamics.Contacts.Contact contact, ref AManifold oldManifold) =>
            {
                if (PreSolve != null)
                {
                    Manifold old = new Manifold(oldManifold);
                    PreSolve(new Contact(contact), ref old);
                }
            };
        }
    }

    /// <summary>
    /// A physics world: bodies, gravity and stepping.
    /// </summary>
    public class World
    {
        internal AWorld world;

        /// <summary>
        /// The world's contact callbacks.
        /// </summary>
        public ContactManager ContactManager { get; private set; }

        /// <summary>
        /// Creates an empty world with the given gravity.
        /// </summary>
        public World(Vector2 gravity)
        {
            world = new AWorld(gravity);
            ContactManager = new ContactManager(world);
        }

        /// <summary>
        /// Advances the simulation by dt seconds.
        /// </summary>
        public void Step(float dt)
        {
            world.Step(dt);
        }

        /// <summary>
        /// Removes a body and its fixtures and contacts from the world.
        /// </summary>
        public void RemoveBody(Body body)
        {
            world.Remove(body.body);
        }

        /// <summary>
        /// Casts a ray from point1 to point2, reporting the fixtures it hits to callback.
        /// </summary>
        public void RayCast(RayCastCallback callback, Vector2 point1, Vector2 point2)
        {
            world.RayCast((f, p, n, fr) => callback((Fixture)f.Tag, p, n, fr), point1, point2);
        }
    }
}
