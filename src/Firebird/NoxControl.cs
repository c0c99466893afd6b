/*
 * AI control for Nox that steers its last projectile toward the current target. UseAugment turns
 * targeting on when a projectile exists and the augment cooldown is at least 1. Targeting stays on
 * until the projectile is gone or its control time runs out. MoveAugment runs after each base
 * update and sets the aim angle from that projectile.
 */
using System;
using Microsoft.Xna.Framework;

namespace Firebird
{
    class NoxControl : AIControl
    {
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            MoveAugment();
        }

        public override void UseAugment()
        {
            if (currentCharacter.LastProjectileExists && currentCharacter.AugmentCooldown() >= 1)
            {
                targetingAffected = true;
                DoAugment = true;
            }
            else if (targetingAffected)
            {
                // The existence check comes first so the list is not indexed when empty.
                if (!currentCharacter.LastProjectileExists || ((NoxProjectile)currentCharacter.lastProjectiles[0]).timeToControl <= 0)
                {
                    targetingAffected = false;
                }
            }
        }

        public void MoveAugment()
        {
            if (targetingAffected && currentCharacter.LastProjectileExists)
            {
                // Arguments are (dx, dy), not (dy, dx): a target straight down the Y axis (dx 0,
                // dy 5) gives angle 0.
                attackAngle = (float)Math.Atan2(currentTarget.collider.Position.X - currentCharacter.lastProjectiles[0].collider.Position.X, currentTarget.collider.Position.Y - currentCharacter.lastProjectiles[0].collider.Position.Y);
            }
        }
    }
}
