// Stand-in for FarseerPhysics.Factories.BodyFactory: creates bodies in an Aether.Physics2D world.
using FarseerPhysics.Dynamics;

namespace FarseerPhysics.Factories
{
    /// <summary>
    /// Body builders.
    /// </summary>
    public static class BodyFactory
    {
        /// <summary>
        /// Creates an empty static body at the origin of world.
        /// </summary>
        public static Body CreateBody(World world)
        {
            return new Body(world.world.CreateBody());
        }
    }
}
