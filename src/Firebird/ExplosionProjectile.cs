/*
 * A short-lived, stationary area projectile. It triggers an explosion particle effect matching its
 * ExplosionType when created, counts down ExplosionTimeToLive seconds in Update, reports IsDead
 * once the count reaches zero, and draws only a bounding sphere of the configured radius in the
 * non-deferred pass.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Firebird
{
    class ExplosionProjectile : AbstractProjectile
    {

        /// <summary>
        /// The speed overrides return zero, so the base constructor sets CurrentSpeed to zero.
        /// </summary>
        override public float Radius { get { return Talmevik.Config.GetValue("ExplosionRadius"); } }
        override public float StartSpeed { get { return 0; } }
        override public float MinSpeed { get { return 0; } }
        override public float SpeedReduction { get { return 0; } }

        /// <summary>
        /// The field initializer runs before the base constructor, so the countdown starts from the
        /// configured value at creation.
        /// </summary>
        private float timeToLive = Talmevik.Config.GetValue("ExplosionTimeToLive");
        public ExplosionProjectile(ProjectileManager owner, GModel gmodel, Vector2 position, Vector2 direction, ExplosionType type) : base(owner, gmodel, position) {
            damage = 10.0f;
            ParticleType pType = ParticleType.FieryExplosion;
            // No light is created, unlike the other projectiles.
            Light = null;
            switch (type) {
                case ExplosionType.Ice:
                    pType = ParticleType.IcyExplosion;
                    break;
                case ExplosionType.Shadow:
                    pType = ParticleType.ShadowExplosion;
                    break;
                case ExplosionType.Fire:
                    pType = ParticleType.FieryExplosion;
                    break;
                case ExplosionType.Lightning:
                    pType = ParticleType.ElectricExplosion;
                    break;
            }
            ParticleManager.triggerEffect(pType, position);
        }

        /// <summary>
        /// Skips base.Update, which would write to the null Light. Draw reads collider.Position
        /// directly instead of the cached fields.
        /// </summary>
        public override void Update(GameTime gameTime) {
            timeToLive -= (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        public override void Draw(bool deferred) {
            if (!deferred) {
                Game1.graphics.DrawBoundingSphere(Radius, new Vector3(collider.Position.X, collider.Position.Y, 0.0f));
            }
        }

        /// <summary>
        /// If ExplosionTimeToLive were 0.5, this would become true on the frame that brings the
        /// accumulated elapsed time to 0.5 seconds or more.
        /// </summary>
        public bool IsDead {
            get { return timeToLive <= 0; }
        }

        public override List<AbstractProjectile> Augment() {
            return null;
        }
    }
}
