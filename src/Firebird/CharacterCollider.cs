/*
 * Wraps a fighter's physics fixture with its movement state. standing holds the fixtures it rests
 * on, and passing holds one-sided platforms it is dropping through. DoJump runs a small jump state
 * machine, DoDrop marks one-sided platforms underfoot as passing, and DoHorizontalMove pushes the
 * body sideways up to a speed cap.
 */
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using Microsoft.Xna.Framework;
using FarseerPhysics.Factories;
using FarseerPhysics.Common;
using Talmevik;

namespace Firebird
{
    class CharacterCollider : Collider
    {
        internal AbstractCharacter character;
        /// <summary>
        /// IsStanding is true exactly while this list is non-empty.
        /// </summary>
        internal List<Fixture> standing;
        internal Fixture shield;
        internal float shieldRadius;
        internal List<Fixture> passing;
        internal List<Fixture> passed;

        internal bool movedSideways;
        internal float moveMagnitude;

        public bool IsStanding
        {
            get
            {
                return standing.Count != 0;
            }
        }

        /// <summary>
        /// Center lies half a collider height from Position on Y, and setting Center moves Position
        /// back by the same offset; with height 2, Position (0,0) gives Center (0,1).
        /// </summary>
        public Vector2 Center { get { return new Vector2(Position.X, Position.Y + AbstractCharacter.ColliderHeight / 2); } set { Position = new Vector2(value.X, value.Y - AbstractCharacter.ColliderHeight / 2); } }
        /// <summary>
        /// TopLeft and BottomRight are measured around Position, not around Center.
        /// </summary>
        public Vector2 TopLeft { get { return new Vector2(Position.X - AbstractCharacter.ColliderWidth / 2, Position.Y - AbstractCharacter.ColliderHeight / 2); } }
        public Vector2 BottomRight { get { return new Vector2(Position.X + AbstractCharacter.ColliderWidth / 2, Position.Y + AbstractCharacter.ColliderHeight / 2); } }

        internal JumpState jumpState;
        internal float jumpDuration;
        bool goingUp;
        public CharacterCollider(Fixture f, AbstractCharacter c, float r):base(f)
        {
            character = c;
            standing = new List<Fixture>();
            shield = null;

            shieldRadius = r;
            passing = new List<Fixture>();
            passed = new List<Fixture>();
            movedSideways = false;
        }

        internal enum JumpState
        {
            Ready,
            Jumping,
            JumpingInput,
            Cooldown,
            CooldownInput
        }

        /**
         * @return true if it does jump
         **/
        public bool DoJump()
        {
            // From Ready, a standing fighter starts a jump lasting the configured duration and
            // returns true; the Input states step back to Jumping or Cooldown, and every other
            // path returns false.
            if (jumpState == JumpState.Ready)
            {
                if (IsStanding)
                {   
                    jumpState = JumpState.Jumping;
                    jumpDuration = Config.GetValue("MoveJumpDuration");
                    return true;
                }
                // A jump request from Ready while airborne moves to Cooldown without jumping.
                jumpState = JumpState.Cooldown;


            }else if(jumpState == JumpState.JumpingInput)
                    jumpState = JumpState.Jumping;
            else if (jumpState == JumpState.CooldownInput)
                jumpState = JumpState.Cooldown;
                
            return false;
            
        }

        public void DoDrop()
        {
            // Only one-sided platforms are added to passing; solid platforms stay untouched.
            foreach (Fixture platformFixture in standing)
            {
                if (IsStanding)
                {
                    PlatformCollider pc = platformFixture.UserData as PlatformCollider;
                    if (pc.platform.OneSided)
                    {
                        // Both bodies are woken because the physics engine skips contacts between
                        // sleeping bodies, so the drop would not be processed otherwise.
                        fixture.Body.Awake = true;
                        platformFixture.Body.Awake = true;
                        passing.Add(platformFixture);
                    }
                }
            }
        }

        public void DoHorizontalMove(float amount)
        {
            moveMagnitude = amount;
            movedSideways = amount != 0;
            // Multiplying by mass makes the resulting acceleration independent of mass; ground
            // acceleration 20, mass 2 and amount 0.5 give a force of 20 on X, and airborne
            // fighters use air acceleration instead.
            Vector2 force = new Vector2((IsStanding ? character.GroundAcceleration : character.AirAcceleration) * fixture.Body.Mass * amount, 0);
            // Force is applied only while velocity is below MaxGroundSpeed times amount in the
            // push direction; with MaxGroundSpeed 10 and amount -0.5 it pushes until X velocity
            // reaches -5, and an amount of 0 applies nothing.
            if ((amount > 0 && Velocity.X < character.MaxGroundSpeed * amount)
                || (amount < 0 && Velocity.X > character.MaxGroundSpeed * amount))
            {
                fixture.Body.ApplyForce(ref force);
            }

        }
    }

    

}
