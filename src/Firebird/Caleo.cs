/*
 * Defines the Caleo character: it fires Caleo projectiles, its block shows a shield effect and
 * stops horizontal motion while standing, and every hit it receives shortens its augment cooldown.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Talmevik;

#endregion //Using Statements

namespace Firebird
{
    class Caleo : AbstractCharacter
    {
        
        
        public Caleo(ControlMethod controller, CharacterManager characterManager, PhysicsManager physicsManager, int team, PlayerIndex player, String name, int playerHealth)
            : base(controller, characterManager, physicsManager, team, player, "Caleo", name, playerHealth, Character.CALEO)
        {
            this.projectileType = ProjectileType.Caleo;
        }

        /// <summary>
        /// Runs every blocking frame: spawns the shield effect and, while standing, zeroes
        /// horizontal velocity but keeps vertical velocity.
        /// </summary>
        public override void DoBlock()
        {
            ParticleManager.triggerEffect(ParticleType.CaleoShield, (collider.Position - new Vector2(0, -2)));

            if (collider.IsStanding)
            {
                this.collider.Velocity = new Vector2(0, collider.Velocity.Y);
            }
        }

        public override void TakeHit(AbstractProjectile p)
        {
            // The cooldown cut happens before the base checks, so it applies even to hits that
            // blocking or invincibility ignore.
            augmentCooldown -= TimeSpan.FromSeconds(Config.GetValue("CaleoAugmentCooldownReduction"));
            base.TakeHit(p);
        }
    }
}
