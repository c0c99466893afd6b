/*
 * Turns one local controller's input into ControlMethod's movement, jump, attack, block, pause,
 * ready and augment flags each time TakeControllerInput is called. The constructor picks which
 * player is queried, or leaves it null while a network session is active, and every query in
 * TakeControllerInput uses that value. Update only defers to the base class.
 */
using Microsoft.Xna.Framework;
using Talmevik;

namespace Firebird
{
    class GamePadControl : ControlMethod
    {                

        /// <summary>
        /// Set to null when the network was active at construction, so every input query then
        /// passes null instead of a player index.
        /// </summary>
        public PlayerIndex? controllingPlayer
        {
            get;
            private set;
        }

        public GamePadControl(PlayerIndex player)
        {
            if (NetworkManager.IsNetworkActive)
            {
                //We're using the network, so don't read controller input locally.
                controllingPlayer = null;
            }
            else
            {
                controllingPlayer = player;
            }
                        
        }

        /// <summary>
        /// This method only ever sets flags to true and never clears them.
        /// </summary>
        public override void TakeControllerInput(InputState input)
        {
            // Aiming direction comes from the right stick
            attackVector = input.GetStick(this.controllingPlayer, Stick.RIGHT);

            //movement
            sbyte sideMovement = 0;
            // If both directions report pressed, left wins.
            if (input.IsMoveLeft(this.controllingPlayer))
            {
                sideMovement = -1;
            }
            else if (input.IsMoveRight(this.controllingPlayer))
            {
                sideMovement = 1;
            }

            switch (sideMovement)
            {
                case -1: //Moving Left
                    DoMoveLeft = true;
                    break;
                case 1: //Moving Right
                    DoMoveRight = true;
                    break;
            }

            moveVector = input.GetStick(this.controllingPlayer, Stick.LEFT);
            // A stick X of exactly zero falls back to the digital direction, so a centred stick
            // with right pressed gives X = 1.
            if (moveVector.X == 0)
            {
                moveVector.X = sideMovement;
            }
            // Jump takes precedence: move-down is checked only when jump is not reported.
            if (input.IsJump(this.controllingPlayer))
            {
                DoJump = true;
            }
            else if (input.IsMoveDown(this.controllingPlayer))
            {
                DoMoveDown = true;
            }

            if (input.IsPauseGame(controllingPlayer))
            {
                DoPause = true;
            }

            if (input.IsBlock(controllingPlayer))
            {
                DoBlock = true;
            }

            if (input.IsReady(controllingPlayer))
            {
                IsReady = true;
            }

            if (input.IsAttack(this.controllingPlayer))
            {
                DoAttack = true;
                // A centred right stick keeps the last angle
                if (attackVector != Vector2.Zero)
                {
                    // attackAngle is recomputed only while attack is pressed, from the normalised
                    // stick vector; attackVector keeps its raw value otherwise.
                    attackVector.Normalize();
                    attackAngle = input.GetStickVectorAngle(this.attackVector);
                }
            }

            if (input.IsAugment(this.controllingPlayer))
            {
                DoAugment = true;
            }

            
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
    }
}
