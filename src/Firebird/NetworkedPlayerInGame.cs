/*
 * Holds one player's network session state: load, death and round-readiness flags, position, round
 * state, and pending projectile and spawn packets. HandleInput samples the local controller into
 * the InputStatePacket, which NetControl later copies into its control flags. ProjectilePacket and
 * SpawnInfoPacket pair a position, and for projectiles a velocity, with the player index stored as
 * a short. Their properties can only be set in the constructor.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace Firebird
{
    class NetworkedPlayerInGame : PlayerTag
    {
        public PlayerIndex playerIndex;
        /// <summary>
        /// Stays at default(PlayerIndex), which is PlayerIndex.One, when the constructor receives
        /// null.
        /// </summary>
        private PlayerIndex localController;
        public bool IsLoaded;
        public bool IsDead;
        public bool IsReadyForNextRound;
        public Vector2 PlayerPos;
        public bool IsPlayerStateNew;
        public float attackAngle { get; private set; }

        public LevelManager.RoundState roundState;

        /// <summary>
        /// A single instance that HandleInput overwrites in place, so anyone reading it sees the
        /// latest sample.
        /// </summary>
        public InputStatePacket InputState = new InputStatePacket();

        public Queue<ProjectilePacket> ProjectilesToSend = new Queue<ProjectilePacket>();

        public Queue<ProjectilePacket> ProjectilePackets = new Queue<ProjectilePacket>();

        /// <summary>
        /// A stack, so spawn packets come back newest first.
        /// </summary>
        public Stack<SpawnInfoPacket> spawnPackets = new Stack<SpawnInfoPacket>();

        public NetworkedPlayerInGame(PlayerIndex playerIndex, PlayerIndex? localController)
        {
            this.playerIndex = playerIndex;
            if (localController != null)
            {
                this.localController = (PlayerIndex)localController;
            }
        }

        public void HandleInput(Talmevik.InputState input)
        {
            this.InputState.IsMoveLeft = input.IsMoveLeft(localController);
            this.InputState.IsMoveRight = input.IsMoveRight(localController);
            this.InputState.IsMoveDown = input.IsMoveDown(localController);
            this.InputState.IsJump = input.IsJump(localController);
            this.InputState.IsBlock = input.IsBlock(localController);
            this.InputState.IsPause = input.IsPauseGame(localController);
            this.InputState.IsAugment = input.IsAugment(localController);
            this.InputState.IsReady = input.IsReady(localController);
            this.InputState.attackVector = input.GetStick(this.localController, Talmevik.Stick.RIGHT);
            // The angle is recomputed on every call, whether or not attack is pressed.
            this.attackAngle = input.GetStickVectorAngle(this.InputState.attackVector);
        }
    }

    class InputStatePacket
    {
        public bool IsMoveLeft, IsMoveRight, IsMoveDown, IsJump, IsBlock, IsPause, IsAugment, IsReady;
        public Vector2 attackVector;
    }

    class ProjectilePacket
    {
        public short playerNum { get; private set; }
        public Vector2 position { get; private set; }
        public Vector2 velocity { get; private set; }

        public ProjectilePacket(PlayerIndex playerIndex, Vector2 position, Vector2 velocity)
        {
            // Stores the enum's ordinal, so PlayerIndex.Three becomes 2.
            this.playerNum = (short)playerIndex;
            this.position = position;
            this.velocity = velocity;
        }
    }

    class SpawnInfoPacket
    {
        public short playerNum { get; private set; }
        public Vector2 spawnPos { get; private set; }

        public SpawnInfoPacket(PlayerIndex playerIndex, Vector2 spawnPos)
        {
            this.playerNum = (short)playerIndex;
            this.spawnPos = spawnPos;
        }
    }
}
