/*
 * A fire projectile that leaves a fire-trail particle effect each frame, and when augmented
 * replaces itself with a fire explosion at its current position.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Firebird
{
    class CaleoProjectile : AbstractProjectile
    {
        public CaleoProjectile(ProjectileManager owner, GModel gmodel, Vector2 position, Vector2 direction) : base(owner, gmodel, position) {
            damage = 1.0f;
            Light = new Light();
            Light.Type = LightType.Point;
            Light.Color = Color.Orange;
            Light.Intensity = 3.0f;
            Light.Location = new Vector3(position, 0.0f);
        }

        public override void Update(GameTime gameTime) {
            ParticleManager.triggerEffect(ParticleType.FireTrail, collider.Position);
            base.Update(gameTime);
        }

        /// <summary>
        /// Removes itself from the owner before the explosion is created, and returns null because
        /// no projectile carries on from this one.
        /// </summary>
        public override List<AbstractProjectile> Augment() {
            owner.RemoveProjectile(this);

            owner.CreateExplosionProjectile(playerIndex, ExplosionType.Fire, collider.Position);
            Talmevik.MusicManager.PlaySound("Augment_Caleo");

            return null;
        }
    }
}
