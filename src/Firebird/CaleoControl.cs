/*
 * Narrows the AI augment rule: besides the base checks, the augment triggers only while the target
 * is within the configured explosion radius of the first stored projectile.
 */
using Talmevik;

namespace Firebird
{
    class CaleoControl : AIControl
    {
        public override void UseAugment()
        {
            if (currentCharacter.LastProjectileExists && currentCharacter.AugmentCooldown() >= 1
                && Microsoft.Xna.Framework.Vector2.Distance(currentTarget.collider.Position, currentCharacter.lastProjectiles[0].collider.Position) < Talmevik.Config.GetValue("ExplosionRadius"))
            {
                DoAugment = true;
                DebugLog.WriteLine("Caleo Augment Activated");
            }
        }
    }
}
