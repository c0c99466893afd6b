/*
 * A shadow projectile that leaves a shadow-trail effect and can be steered. Its first Augment
 * opens a window of NoxRedirectDuration seconds, and during that window SetDirection points the
 * collider along any non-zero direction at the current speed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Firebird
{
    class NoxProjectile : AbstractProjectile
    {
        /// <summary>
        /// Starts at zero and is reduced by the frame time on every Update, so after the first
        /// frame it is negative except during the window opened by Augment.
        /// </summary>
        public float timeToControl;
        public NoxProjectile(ProjectileManager owner, GModel gmodel, Vector2 position, Vector2 direction) : base(owner, gmodel, position) {
            damage = 1.0f;
            Light = new Light();
            Light.Type = LightType.Point;
            Light.Color = new Color(220,220,255);
            Light.Intensity = 3.0f;
            Light.Location = new Vector3(position, 0.0f);
        }

        public override void Update(GameTime gameTime) {
            ParticleManager.triggerEffect(ParticleType.ShadowTrail, collider.Position);
            timeToControl -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            base.Update(gameTime);
        }

        /// <summary>
        /// A zero direction is ignored, and only the direction is taken from the input because the
        /// magnitude always comes from CurrentSpeed.
        /// </summary>
        public void SetDirection(Vector2 direction) {
            if (timeToControl >= 0 && direction != Vector2.Zero) {
                direction.Normalize();
                collider.Velocity = direction * CurrentSpeed;
            }
        }

        public override List<AbstractProjectile> Augment() {
            // Only the first Augment opens the window; later calls leave the timer alone and just
            // return this projectile.
            if (augmentTimes == 0) {
                augmentTimes++;
                timeToControl = Talmevik.Config.GetValue("NoxRedirectDuration");
            }
            List<AbstractProjectile> self = new List<AbstractProjectile>();
            self.Add(this);
            return self;
        }
    }
}
