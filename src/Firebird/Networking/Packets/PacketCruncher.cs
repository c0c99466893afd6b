/*
 * Decodes packet bodies into the receiving player's tag, one method per header. Each method must
 * read the same fields, in the same order and with the same types, as the PacketSender method of
 * the same name writes them, since the reader has no field markers. The projectile and spawn
 * readers keep reading records until the end of the packet, so those bodies must be the only
 * content after the header.
 */
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;

namespace Firebird.Networking.Packets
{
    static class PacketCruncher
    {
        /// <summary>
        /// The matching writer sends no body, so there is nothing to read.
        /// </summary>
        public static void PasswordAcceptance(PacketReader packetReader, PlayerSelection networkPlayer)
        {
        }

        /// <summary>
        /// Three flags, the team byte and the character name, in the order
        /// PacketSender.CharacterSelect writes them.
        /// </summary>
        public static void CharacterSelect(PacketReader packetReader, PlayerSelection networkPlayer)
        {
            networkPlayer.isActive = packetReader.ReadBoolean();
            networkPlayer.isReady = packetReader.ReadBoolean();
            networkPlayer.isAI = packetReader.ReadBoolean();
            networkPlayer.teamNum = packetReader.ReadByte();
            networkPlayer.SelectedCharacterName = packetReader.ReadString();
        }

        /// <summary>
        /// Eight button flags, then the attack vector, in the order PacketSender.Input writes them.
        /// </summary>
        public static void Input(PacketReader packetReader, NetworkedPlayerInGame networkPlayer)
        {
            InputStatePacket currPacket = networkPlayer.InputState;
            currPacket.IsMoveLeft = packetReader.ReadBoolean();
            currPacket.IsMoveRight = packetReader.ReadBoolean();
            currPacket.IsMoveDown = packetReader.ReadBoolean();
            currPacket.IsJump = packetReader.ReadBoolean();
            currPacket.IsBlock = packetReader.ReadBoolean();
            currPacket.IsPause = packetReader.ReadBoolean();
            currPacket.IsAugment = packetReader.ReadBoolean();
            currPacket.IsReady = packetReader.ReadBoolean();
            currPacket.attackVector = packetReader.ReadVector2();
        }

        public static void LoadingState(PacketReader packetReader, NetworkedPlayerInGame networkPlayer)
        {
            networkPlayer.IsLoaded = packetReader.ReadBoolean();
        }

        public static void PlayerState(PacketReader packetReader, NetworkedPlayerInGame networkPlayer)
        {
            networkPlayer.IsDead = packetReader.ReadBoolean();
            networkPlayer.IsReadyForNextRound = packetReader.ReadBoolean();
            networkPlayer.PlayerPos = packetReader.ReadVector2();
            // Marks the state as fresh so code reading the tag can tell a new update arrived.
            networkPlayer.IsPlayerStateNew = true;
        }

        public static void ProjectileState(PacketReader packetReader, NetworkedPlayerInGame networkPlayer)
        {
            // Each record is an Int16 player index, a position and a velocity; C# evaluates
            // constructor arguments left to right, so the reads happen in that order.
            while (packetReader.Position < packetReader.Length) {
                networkPlayer.ProjectilePackets.Enqueue(new ProjectilePacket((PlayerIndex)packetReader.ReadInt16(), packetReader.ReadVector2(), packetReader.ReadVector2()));
            }
        }

        public static void WorldState(PacketReader packetReader, NetworkedPlayerInGame networkPlayer)
        {
            // The round state travels as one byte and is cast straight back to the enum.
            networkPlayer.roundState = (LevelManager.RoundState)packetReader.ReadByte();
        }

        public static void SpawnInfo(PacketReader packetReader, NetworkedPlayerInGame networkPlayer)
        {
            // Each record is an Int16 player index followed by a spawn position, read until the
            // packet is used up.
            while (packetReader.Position < packetReader.Length)
            {
                networkPlayer.spawnPackets.Push(new SpawnInfoPacket((PlayerIndex)packetReader.ReadInt16(), packetReader.ReadVector2()));
            }
        }
    }
}
