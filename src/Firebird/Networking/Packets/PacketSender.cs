/*
 * Writes packet bodies after PacketProcessor has written the header byte, one method per header,
 * in field orders that PacketCruncher reads back. The projectile and spawn writers empty their
 * pending collections as they write, so each entry is sent once and a body can hold any number of
 * records, including none.
 */
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;

namespace Firebird.Networking.Packets
{
    static class PacketSender
    {
        /// <summary>
        /// Writes no body; the header alone carries the message.
        /// </summary>
        public static void PasswordAcceptance(PacketWriter writer, PlayerTag localPlayer)
        {
        }

        /// <summary>
        /// Order here must match PacketCruncher.CharacterSelect: active, ready, AI, team, then
        /// name.
        /// </summary>
        public static void CharacterSelect(PacketWriter writer, PlayerSelection localPlayer)
        {
            writer.Write(localPlayer.isActive);
            writer.Write(localPlayer.isReady);
            writer.Write(localPlayer.isAI);
            writer.Write(localPlayer.teamNum);
            writer.Write(localPlayer.SelectedCharacterName);
        }

        /// <summary>
        /// Eight flags followed by the attack vector, matching PacketCruncher.Input.
        /// </summary>
        public static void Input(PacketWriter writer, NetworkedPlayerInGame localPlayer)
        {
            var input = localPlayer.InputState;
            writer.Write(input.IsMoveLeft);
            writer.Write(input.IsMoveRight);
            writer.Write(input.IsMoveDown);
            writer.Write(input.IsJump);
            writer.Write(input.IsBlock);
            writer.Write(input.IsPause);
            writer.Write(input.IsAugment);
            writer.Write(input.IsReady);
            writer.Write(input.attackVector);
        }

        public static void LoadingState(PacketWriter writer, NetworkedPlayerInGame localPlayer)
        {
            writer.Write(localPlayer.IsLoaded);
        }

        /// <summary>
        /// Writes death flag, ready flag and position in the order PacketCruncher.PlayerState reads
        /// them.
        /// </summary>
        public static void PlayerState(PacketWriter writer, NetworkedPlayerInGame localPlayer)
        {
            writer.Write(localPlayer.IsDead);
            writer.Write(localPlayer.IsReadyForNextRound);
            writer.Write(localPlayer.PlayerPos);
        }

        /// <summary>
        /// Dequeues until empty, so after this call ProjectilesToSend holds nothing and the same
        /// projectile is not sent twice.
        /// </summary>
        public static void ProjectileState(PacketWriter writer, NetworkedPlayerInGame localPlayer)
        {
            var projectiles = localPlayer.ProjectilesToSend;
            while (projectiles.Count > 0)
            {
                var projectilePacket = projectiles.Dequeue();
                writer.Write(projectilePacket.playerNum);
                writer.Write(projectilePacket.position);
                writer.Write(projectilePacket.velocity);
            }
        }

        public static void WorldState(PacketWriter writer, NetworkedPlayerInGame localPlayer)
        {
            // The round state goes out as a single byte, so its enum values must fit in a byte to
            // survive the trip.
            writer.Write((byte)localPlayer.roundState);
        }

        /// <summary>
        /// Pops every pending spawn entry, writing player number then position for each, leaving
        /// the collection empty.
        /// </summary>
        public static void SpawnInfo(PacketWriter writer, NetworkedPlayerInGame localPlayer)
        {
            var packets = localPlayer.spawnPackets;
            while (packets.Count > 0)
            {
                var info = packets.Pop();
                writer.Write(info.playerNum);
                writer.Write(info.spawnPos);
            }
        }
    }

}
