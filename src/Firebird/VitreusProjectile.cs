/*
 * An ice projectile that leaves an ice-trail effect and, when augmented, splits into two
 * projectiles. The new projectiles are angled symmetrically either side of its heading and inherit
 * its player, team and augment count, until the configured split limit is reached.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Firebird
{
    class VitreusProjectile : AbstractProjectile
    {
        public VitreusProjectile(ProjectileManager owner, GModel gmodel, Vector2 position, Vector2 direction, int parentAugmentTimes) : base(owner, gmodel, position, parentAugmentTimes) {
            damage = 1.0f;
            Light = new Light();
            Light.Type = LightType.Point;
            Light.Color = Color.Cyan;
            Light.Intensity = 3.0f;
            Light.Location = new Vector3(position, 0.0f);
        }

        public override void Update(GameTime gameTime) {
            ParticleManager.triggerEffect(ParticleType.IceTrail, collider.Position);
            base.Update(gameTime);
        }

        public override List<AbstractProjectile> Augment() {
            // Each generation has augmentTimes one higher than the previous one, because the
            // children are built from this count plus one. A projectile at 1 splits into two at 2,
            // and splitting continues while the count is at most VitreusSplitTimes. Past that
            // limit, null is returned and this projectile is left in place.
            if (augmentTimes <= Talmevik.Config.GetValue("VitreusSplitTimes")) {
                List<AbstractProjectile> spawned = new List<AbstractProjectile>();
                spawned.Add(SpawnAngledProjectile(1));
                spawned.Add(SpawnAngledProjectile(-1));
                owner.RemoveProjectile(this);
                Talmevik.MusicManager.PlaySound("Augment_Vitreus");
                return spawned;
            }
            
            return null;
        }

        private AbstractProjectile SpawnAngledProjectile(int dir) {
            // The spread is a fraction of π added to or subtracted from the current heading. A
            // spread of 0.25 would turn the children 45 degrees to either side.
            float angle = (float)Math.Atan2(collider.Velocity.Y, collider.Velocity.X) + (dir * Talmevik.Config.GetValue("VitreusSplitSpread") * (float)Math.PI);
            Vector2 spawnDirection = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            // Each child starts five projectile radii out along its own direction from the
            // parent's position.
            return owner.AddProjectile(ProjectileType.Vitreus, (collider.Position + spawnDirection * Talmevik.Config.GetValue("MoveProjectileRadius") * 5.0f), spawnDirection, playerIndex, team, augmentTimes);
        }
    }
}
