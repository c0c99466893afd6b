using System;

namespace Firebird.Networking
{
    /// <summary>
    /// Used to compare current time against expected time to send packets to send game state information.
    /// </summary>
    public class PacketTimer
    {
        private const int IntervalCharacterSelect = 0;   // ms between packet sends
        private const int IntervalInput = 100;   // ms between packet sends
        private const int IntervalPlayerState = 1000;  // Rate at which we send game state information
        private const int IntervalProjectileState = 200; // ms between packet sends

        // Keep track of the current time
        private TimeSpan TimeToCharacterSelect = TimeSpan.Zero;
        private TimeSpan TimeToInput = TimeSpan.Zero;
        private TimeSpan TimeToPlayerState = TimeSpan.Zero;
        private TimeSpan TimeToProjectileState = TimeSpan.Zero;

        /// <summary>
        /// Determines if it's time to send a packet, and resets the matching timer if we are.
        /// </summary>
        /// <param name="packetType">The PacketHeader to send.</param>
        /// <returns>A bool representing whether or not to send the packet.</returns>
        public bool IsTimeToSendPacket(PacketHeader packetType)
        {
            switch (packetType)
            {
                case PacketHeader.CharacterSelect:
                    return DoCheck(ref TimeToCharacterSelect, IntervalCharacterSelect);
                case PacketHeader.Input:
                    return DoCheck(ref TimeToInput, IntervalInput);
                case PacketHeader.PlayerState:
                    return DoCheck(ref TimeToPlayerState, IntervalPlayerState);
                case PacketHeader.ProjectileShot:
                    return DoCheck(ref TimeToProjectileState, IntervalProjectileState);
                default:
                    return true;
            }
        }

        private bool DoCheck(ref TimeSpan checkedTime, int timeInterval)
        {
            if (checkedTime.TotalMilliseconds <= 0)
            {
                checkedTime = TimeSpan.FromMilliseconds(timeInterval);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Must get called at the end of the game Update loop.
        /// </summary>
        /// <param name="gameTime">GameTime object given to Update loop, holds previous frame's ElapsedTime.</param>
        public void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            TimeToCharacterSelect -= gameTime.ElapsedGameTime;
            TimeToInput -= gameTime.ElapsedGameTime;
            TimeToPlayerState -= gameTime.ElapsedGameTime;
            TimeToProjectileState -= gameTime.ElapsedGameTime;
        }
    }
}
