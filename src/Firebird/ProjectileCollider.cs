/*
 * Links a projectile's physics fixture back to its projectile object; Radius is read from that
 * projectile each time, not stored.
 */
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Talmevik;

namespace Firebird
{
    class ProjectileCollider : Collider
    {
        internal AbstractProjectile projectile;
        public float Radius
        {
            get
            {
                return projectile.Radius;
            }
        }
        public ProjectileCollider(Fixture f, AbstractProjectile p) : base(f)
        {
            projectile = p;
        }
    }
}
