/*
 * Drives a ControlMethod from the InputStatePacket held by a NetworkedPlayerInGame, copying it
 * into the control flags on every Update. The flags are assigned rather than only set, so false
 * values in the packet clear them. TakeNetworkInput does nothing.
 */
using Microsoft.Xna.Framework;
using Talmevik;
using Firebird.Networking;

namespace Firebird
{
    class NetControl : ControlMethod
    {
        private NetworkedPlayerInGame networkedPlayer;

        //Property for getting player index
        public PlayerIndex PlayerIndex {
            get { return networkedPlayer.playerIndex; }
        }

        //Constructor for network control method
        public NetControl(NetworkedPlayerInGame playerData)
        {
            networkedPlayer = playerData;
        }

        public override void TakeNetworkInput()
        {

        }

        public override void Update(GameTime gameTime)
        {

            var inputState = networkedPlayer.InputState;

            DoMoveLeft = inputState.IsMoveLeft;
            DoMoveRight = inputState.IsMoveRight;
            // If both directions are set, left gives -1; only the X component is written.
            moveVector.X = inputState.IsMoveLeft ? -1 : inputState.IsMoveRight ? 1 : 0;
            DoJump = inputState.IsMoveDown; //Instead of Jump
            DoBlock = inputState.IsBlock;
            DoPause = inputState.IsPause;
            DoMoveDown = inputState.IsMoveDown;
            DoAugment = inputState.IsAugment;
            IsReady = inputState.IsReady;
            // The raw stick vector is copied as received, without normalising.
            attackVector = inputState.attackVector;
        }
    }
}
