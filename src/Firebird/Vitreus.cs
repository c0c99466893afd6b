/*
 * Vitreus is a fighter who cannot gain ground speed while blocking. Each block plays a shield
 * particle effect and, when standing, cancels horizontal motion while keeping vertical velocity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace Firebird
{
    class Vitreus : AbstractCharacter
    {
        public Vitreus(ControlMethod controller, CharacterManager characterManager,PhysicsManager physicsManager,
            int team, PlayerIndex player,string name, int playerHealth)
            :base(controller, characterManager,physicsManager, team, player, "Vitreus", name, playerHealth,Character.VITREUS)
        {
            projectileType = ProjectileType.Vitreus;
        }
        public override float GroundAcceleration
        {
            get
            {
                // Zero acceleration while isBlocking means input cannot push a blocking Vitreus
                // along the ground; otherwise the base value applies.
                return isBlocking?0:base.GroundAcceleration;
            }
        }
        public override void DoBlock()
        {
            //play particle system
            ParticleManager.triggerEffect(ParticleType.VitreusShield, collider.Position - new Vector2(0, -2));

            // An airborne block keeps its full momentum; only a grounded block zeroes X velocity,
            // and Y is kept so gravity still applies.
            if (collider.IsStanding)
            {
                collider.Velocity = new Vector2(0, collider.Velocity.Y);
            }
        }
        
       
    }
}
