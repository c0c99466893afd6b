/*
 * Frames every network packet as a one-byte PacketHeader followed by a body, and routes the body
 * to PacketSender on write or PacketCruncher on read. The body is chosen first by the runtime type
 * of the player tag, PlayerSelection in the lobby or NetworkedPlayerInGame in a match, then by the
 * header. WritePacket and ReadPacket use the same header-to-handler pairs, so a packet written
 * here is read back by the matching handler. A header that does not belong to the tag's type gets
 * no body on write and leaves the body unread on read.
 */
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Firebird.Networking.Packets;
using Microsoft.Xna.Framework;

namespace Firebird.Networking
{
    class PacketProcessor
    {
        /// <summary>
        /// Writes the header byte first, then lets the tag type and header pick the body writer.
        /// </summary>
        public static void WritePacket(PacketHeader packetType, PacketWriter writer, PlayerTag localPlayer)
        {
            // The header is written even when no branch below writes a body.
            writer.Write((byte)packetType);
            // Lobby tags can only carry password and character-selection bodies.
            if (localPlayer is PlayerSelection)
            {
                PlayerSelection pTag = (PlayerSelection)localPlayer;
                switch (packetType)
                {
                    case PacketHeader.PasswordAcceptance:
                        PacketSender.PasswordAcceptance(writer, pTag);
                        break;
                    case PacketHeader.CharacterSelect:
                        PacketSender.CharacterSelect(writer, pTag);
                        break;
                }
            }
            else if (localPlayer is NetworkedPlayerInGame)
            {
                // In-game tags handle the six match headers; lobby headers fall through with only
                // the header written.
                NetworkedPlayerInGame iTag = (NetworkedPlayerInGame)localPlayer;
                switch (packetType)
                {
                    case PacketHeader.Input:
                        PacketSender.Input(writer, iTag);
                        break;
                    case PacketHeader.LoadingState:
                        PacketSender.LoadingState(writer, iTag);
                        break;
                    case PacketHeader.PlayerState:
                        PacketSender.PlayerState(writer, iTag);
                        break;
                    // ProjectileShot is written by the ProjectileState writer, and ReadPacket
                    // reads it with the ProjectileState reader.
                    case PacketHeader.ProjectileShot:
                        PacketSender.ProjectileState(writer, iTag);
                        break;
                    case PacketHeader.WorldState:
                        PacketSender.WorldState(writer, iTag);
                        break;
                    case PacketHeader.SpawnInfo:
                        PacketSender.SpawnInfo(writer, iTag);
                        break;

                }
            }
        }

        /// <summary>
        /// Reads the header byte and hands the rest of the packet to the reader that matches both
        /// the header and the tag type.
        /// </summary>
        public static void ReadPacket(PacketReader packetReader, PlayerTag netPlayer)
        {
            // Any byte value casts to PacketHeader; values with no case below are ignored.
            PacketHeader packetType = (PacketHeader)packetReader.ReadByte();

            // A tag of neither type consumes only the header byte.
            if (netPlayer is PlayerSelection)
            {
                PlayerSelection networkPlayer = (PlayerSelection)netPlayer;
                switch (packetType)
                {
                    case PacketHeader.PasswordAcceptance:
                        PacketCruncher.PasswordAcceptance(packetReader, networkPlayer);
                        break;
                    case PacketHeader.CharacterSelect:
                        PacketCruncher.CharacterSelect(packetReader, networkPlayer);
                        break;

                }
            }
            else if (netPlayer is NetworkedPlayerInGame)
            {
                // The reader handling each header must read exactly what the writer with the same
                // header wrote.
                NetworkedPlayerInGame networkPlayer = (NetworkedPlayerInGame)netPlayer;
                switch (packetType)
                {
                    case PacketHeader.Input:
                        PacketCruncher.Input(packetReader, networkPlayer);
                        break;
                    case PacketHeader.LoadingState:
                        PacketCruncher.LoadingState(packetReader, networkPlayer);
                        break;
                    case PacketHeader.PlayerState:
                        PacketCruncher.PlayerState(packetReader, networkPlayer);
                        break;
                    case PacketHeader.ProjectileShot:
                        PacketCruncher.ProjectileState(packetReader, networkPlayer);
                        break;
                    case PacketHeader.WorldState:
                        PacketCruncher.WorldState(packetReader, networkPlayer);
                        break;
                    case PacketHeader.SpawnInfo:
                        PacketCruncher.SpawnInfo(packetReader, networkPlayer);
                        break;
                }
            }
        }
    }
}
