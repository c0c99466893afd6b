using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;
using SkinnedModel;

namespace Firebird.Networking.Packets
{
    static class PacketSender
    {
        public static void PasswordAcceptance(PacketWriter packetWriter, PlayerSelection pSel) {
            packetWriter.Write(pSel.requestedPassword);
        }

        public static void CharacterSelect(PacketWriter packetWriter, PlayerSelection pSel)
        {
            packetWriter.Write(pSel.isActive);
            packetWriter.Write(pSel.isConfirmed);
            packetWriter.Write(pSel.isAI);
            packetWriter.Write(pSel.teamNum);
            packetWriter.Write(pSel.SelectedCharacterName);
        }

        public static void Input(PacketWriter packetWriter, NetworkedPlayerInGame netPlayer)
        {
            packetWriter.Write(netPlayer.InputState.IsMoveLeft);
            packetWriter.Write(netPlayer.InputState.IsMoveRight);
            packetWriter.Write(netPlayer.InputState.IsMoveDown);
            packetWriter.Write(netPlayer.InputState.IsJump);
            packetWriter.Write(netPlayer.InputState.IsBlock);
            packetWriter.Write(netPlayer.InputState.IsPause);
            packetWriter.Write(netPlayer.InputState.IsAugment);
            packetWriter.Write(netPlayer.InputState.IsReady);
            packetWriter.Write(netPlayer.InputState.attackVector);
        }

        public static void LoadingState(PacketWriter packetWriter, NetworkedPlayerInGame netPlayer)
        {
            packetWriter.Write(netPlayer.IsLoaded);
        }

        public static void PlayerState(PacketWriter packetWriter, NetworkedPlayerInGame netPlayer)
        {
            packetWriter.Write(netPlayer.playerController.IsDead);
            packetWriter.Write(netPlayer.IsReadyForNextRound);
            packetWriter.Write(netPlayer.playerController.Position);
        }

        public static void ProjectileState(PacketWriter packetWriter, NetworkedPlayerInGame netPlayer) {

            while (netPlayer.ProjectilePackets.Count > 0) {
                ProjectilePacket packet = netPlayer.ProjectilePackets.Dequeue();
                packetWriter.Write((short)netPlayer.PlayerIndex);
                packetWriter.Write(packet.Position);
                packetWriter.Write(packet.Velocity);
            }
        }

        public static void WorldState(PacketWriter packetWriter, NetworkedPlayerInGame netPlayer)
        {
            packetWriter.Write((byte)netPlayer.roundState);
        }

        public static void SpawnInfo(PacketWriter packetWriter, NetworkedPlayerInGame netPlayer)
        {
            SpawnInfoPacket[] packets = netPlayer.GetSpawnInfo();
            foreach (SpawnInfoPacket p in packets)
            {
                packetWriter.Write((short)p.Team);
                packetWriter.Write(p.Position);
            }
        }
    }
}
