/*
 * Sets the AI's augment flag only when a last projectile exists, the cooldown value is at least 1,
 * and the first recorded projectile is within ExplosionRadius of the current target.
 */
using Talmevik;
using Microsoft.Xna.Framework;
namespace Firebird
{
    class TeraControl : AIControl
    {
        public override void UseAugment()
        {
            if (currentCharacter.LastProjectileExists
                && currentCharacter.AugmentCooldown() >= 1
                && Vector2.Distance(currentTarget.collider.Position, currentCharacter.lastProjectiles[0].collider.Position) < Config.GetValue("ExplosionRadius"))
            {
                DoAugment = true;
                DebugLog.WriteLine("Tera Augment Activated");
            }
        }
    }
}
