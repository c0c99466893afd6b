/*
 * Sets the augment flag only when this opponent's last projectile exists, AugmentCooldown() has
 * reached at least 1, and the target is within twice the explosion radius of that projectile; the
 * flag is never cleared here.
 */
using Microsoft.Xna.Framework;
using Talmevik;

namespace Firebird
{
    class VitreusControl:AIControl
    {
        public override void UseAugment()
        {
            if (currentCharacter.LastProjectileExists && currentCharacter.AugmentCooldown() >= 1 && Vector2.Distance(currentTarget.collider.Position, currentCharacter.lastProjectiles[0].collider.Position) < Config.GetValue("ExplosionRadius") * 2)
            {
                DoAugment = true;
            }
        }
    }
}
