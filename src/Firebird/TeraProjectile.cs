/*
 * A lightning projectile that leaves a special particle effect each frame. When augmented, it
 * stops in place and keeps drawing its model at the heading it had just before stopping.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Firebird
{
    class TeraProjectile : AbstractProjectile
    {
        public TeraProjectile(ProjectileManager owner, GModel gmodel, Vector2 position, Vector2 direction, int parentAugmentTimes) : base(owner, gmodel, position, parentAugmentTimes) {
            damage = 1.0f;
            Light = new Light();
            Light.Type = LightType.Point;
            Light.Color = Color.Yellow;
            Light.Intensity = 3.0f;
            Light.Location = new Vector3(position, 0.0f);
        }

        private Quaternion prevDirection;
        private bool augmented = false;
        public override void Update(GameTime gameTime) {
            ParticleManager.triggerEffect(ParticleType.TeraSpecial, collider.Position);
            base.Update(gameTime);
        }

        /// <summary>
        /// Once augmented, the rotation stored at augment time is used instead, because the
        /// collider velocity is zero from then on and no longer gives a heading.
        /// </summary>
        public override void Draw(bool deferred) {
            if (augmented) {
                if (deferred) {
                    Game1.graphics.DrawModel(gmodel, position, prevDirection, radius * 4);
                }
            } else {
                base.Draw(deferred);
            }
        }

        public override List<AbstractProjectile> Augment() {
            // Setting the speed to zero scales the collider velocity to zero through the
            // CurrentSpeed setter.
            CurrentSpeed = 0;
            // The heading comes from the velocity cached at the last Update, which still holds the
            // pre-stop direction.
            Vector2 direction = velocity;
            direction.Normalize();
            float angle = (float)Math.Atan2(direction.Y, direction.X);
            augmented = true;
            prevDirection = Quaternion.CreateFromYawPitchRoll(0, 0, angle);
            List<AbstractProjectile> self = new List<AbstractProjectile>();
            self.Add(this);
            return self;
        }
    }
}
