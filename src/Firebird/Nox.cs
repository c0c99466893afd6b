/*
 * Nox character: blocking cuts ground acceleration, caps sliding speed and shows a shield effect.
 * Each update, before the base update, re-aims the most recently fired projectiles along the
 * controller's attack vector. Attacks fire only once the spell cooldown has gone below zero, and
 * networked games also send the attack out.
 */
using System;
using Microsoft.Xna.Framework;

namespace Firebird
{
    class Nox : AbstractCharacter
    {
        public override float GroundAcceleration
        {
            // While blocking the configured acceleration is scaled by 0.75, so a configured 10
            // becomes 7.5.
            get { return Talmevik.Config.GetValue("MoveGroundAcceleration") * (isBlocking ? .75f : 1); }
        }

        public Nox(ControlMethod controller, CharacterManager characterManager, PhysicsManager physicsManager, int team, PlayerIndex player, string name, int playerHealth)
            : base(controller, characterManager, physicsManager, team, player, "Nox", name, playerHealth, Character.NOX)
        {
            projectileType = ProjectileType.Nox;
        }

        public override void DoBlock()
        {
            // Subtracting (0, -2) adds 2 to Y, placing the shield slightly off the collider's
            // centre.
            ParticleManager.triggerEffect(ParticleType.NoxShield, collider.Position - new Vector2(0, -2));
            // Only a standing character moving faster than MaxGroundSpeed is slowed. X speed
            // becomes MaxGroundSpeed times the configured multiplier in the same direction, and
            // vertical velocity is kept.
            if (collider.IsStanding && Math.Abs(collider.Velocity.X) > MaxGroundSpeed)
            {
                collider.Velocity = new Vector2(Math.Sign(collider.Velocity.X) * MaxGroundSpeed * Talmevik.Config.GetValue(tag + "DefenseVelocityMultiplier"), collider.Velocity.Y);
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (lastProjectiles.Count > 0)
            {
                foreach (AbstractProjectile p in lastProjectiles)
                {
                    // A NaN component means no usable aim, so the projectile keeps its heading;
                    // the cast throws if an entry is not a NoxProjectile.
                    if (!float.IsNaN(ControlMethod.attackVector.X) && !float.IsNaN(ControlMethod.attackVector.Y))
                    {
                        ((NoxProjectile)p).SetDirection(ControlMethod.attackVector);
                    }
                }
            }

            base.Update(gameTime);
        }

        public override void Attack()
        {
            // CompareTo below zero requires the cooldown to pass zero, not just reach it.
            if (ControlMethod.DoAttack && spellCooldown.CompareTo(TimeSpan.Zero)<0)
            {
                ShootProjectile(lastProjectileVector);
                
                if (isNetworkedGame)
                {
                    SendNetworkedAttack();
                }
            }
        }
    }
}
