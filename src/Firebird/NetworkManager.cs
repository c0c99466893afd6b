using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Firebird.GameScreens;
using Firebird.Networking;
using Talmevik;

namespace Firebird {
    public class NetworkManager {
        const NetworkSessionType networkSessionType = NetworkSessionType.PlayerMatch;
        public static NetworkSessionType NetworkSessionType {
            get { return networkSessionType; }
        }

        public static NetworkSession NetworkSession {
            get;
            private set;
        }
        public static PacketWriter PacketWriter {
            get { return packetWriter; }
        }
        public static PacketReader PacketReader {
            get { return packetReader; }
        }
        public static LocalNetworkGamer LocalGamer {
            get { return NetworkSession.LocalGamers[0]; }
        }
        public static PlayerIndex LocalPlayerIndex {
            get { return (PlayerIndex)NetworkSession.AllGamers.IndexOf(NetworkSession.LocalGamers[0]); }
        }
        public static string Password {
            get;
            set;
        }
        public static bool IsNetworkActive {
            get { return NetworkSession != null; }
        }
        public static bool IsInGame {
            get { return NetworkSession.SessionState == NetworkSessionState.Playing; }
        }
        public static bool IsLocalPlayerHost {
            get { return NetworkSession.LocalGamers[0].IsHost; }
        }
        public static int MapNum {
            get { return NetworkSession.SessionProperties[(int)SessionProperty.MapNum].Value; }
        }
        public static PacketTimer PacketTimer {
            get { return packetTimer; }
        }
        public static int MaxGamers {
            get { return maxGamers; }
        }
        const int maxGamers = 4, maxLocalGamers = 1;

        #region Initialization

        /// <summary>
        /// Initializes the NetworkManager so that Update pumps the session
        /// </summary>
        public static void Initialize() {
            active = true;
        }

        /// <summary>
        /// Updates the PacketTimer and the network session
        /// </summary>
        /// <param name="gameTime"></param>
        public static void Update(GameTime gameTime) {
            packetTimer.Update(gameTime);
            NetworkUpdate();
        }

        /// <summary>
        /// Updates any network sessions on the game thread, so their events reach the screens between frames
        /// </summary>
        static void NetworkUpdate() {
            if (active) {
                lock (lockObj) {
                    if (NetworkSession != null && !NetworkSession.IsDisposed)
                        NetworkSession.Update();
                }
            }
        }

        #endregion

        #region GameCreation

        /// <summary>
        /// Checks to see if a player profile is signed in
        /// </summary>
        /// <returns></returns>
        public static bool CheckIsSignedIn() {
            if (Gamer.SignedInGamers.Count == 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calls the Guide Show SignIn
        /// </summary>
        public static void SignIn() {
            Guide.ShowSignIn(1, false);
        }

        /// <summary>
        /// Opens a new network session
        /// </summary>
        /// <param name="sessionProperties"></param>
        /// <returns></returns>
        public static bool CreateNetworkSession(NetworkSessionProperties sessionProperties) {
            NetworkSession = NetworkSession.Create(networkSessionType, maxLocalGamers, maxGamers,0, sessionProperties);
            HookSessionEvents();
            Initialize();
            return true;
        }

        /// <summary>
        /// Joins the desired network game
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static bool JoinSession(AvailableNetworkSession session) {
            try {
                using (AvailableNetworkSessionCollection availableNetworkSessions = NetworkSession.Find(networkSessionType, MaxGamers, null)) {
                    foreach (AvailableNetworkSession availableNetworkSession in availableNetworkSessions) {
                        // if host gamertag's match, its the same game
                        if (availableNetworkSession.HostGamertag.Equals(session.HostGamertag)) {
                            NetworkSession = NetworkSession.Join(availableNetworkSession);
                            HookSessionEvents();
                            Initialize();
                            return true;
                        }
                    }
                    return false;
                }
            } catch (Exception) {
                return false;

            }
        }

        /// <summary>
        /// Attaches the event handlers to a session
        /// </summary>
        static void HookSessionEvents() {
            NetworkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(GamerJoinedEventHandler);
            NetworkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(GamerLeftEventHandler);
            NetworkSession.GameStarted += new EventHandler<GameStartedEventArgs>(GameStartedEventHandler);
            NetworkSession.GameEnded += new EventHandler<GameEndedEventArgs>(GameEndedEventHandler);
            NetworkSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(SessionEndedEventHandler);
        }

        /// <summary>
        /// handle gamer joined event
        /// Give the gamer a character select cursor if they are the host, or if no password is required
        /// </summary>
        static void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e) {
            if (string.IsNullOrEmpty(Password) || e.Gamer.IsHost) {     //if host or no password
                int gamerIndex = NetworkSession.AllGamers.IndexOf(e.Gamer);
                PlayerSelection player = new PlayerSelection((PlayerIndex)gamerIndex, true);
                e.Gamer.Tag = player;
            }
            else {                                                  //not host and has password
                e.Gamer.Tag = null;
            }
        }

        /// <summary>
        /// handle gamer left event
        /// removes the characters
        /// </summary>
        static void GamerLeftEventHandler(object sender, GamerLeftEventArgs e) {
            NetworkedPlayerInGame gameObj = e.Gamer.Tag as NetworkedPlayerInGame;
            if (gameObj != null) {
                CharacterManager.RemoveCharacter(gameObj.playerIndex);
                return;
            }
            PlayerSelection playerSelectObj = e.Gamer.Tag as PlayerSelection;
            if (playerSelectObj != null) {
                CharacterSelect.players.Remove(playerSelectObj);
            }
        }

        /// <summary>
        /// Handle gamer game start event
        /// Saves the selected characters
        /// Checks which of the gamers are local
        /// Loads the InGame screen
        /// </summary>
        static void GameStartedEventHandler(object sender, GameStartedEventArgs e) {
            FlushPackets();
            savedPlayerCursors.Clear();
            foreach (NetworkGamer gamer in NetworkSession.AllGamers) {
                PlayerSelection playerCursor = gamer.Tag as PlayerSelection; // save the playercursor, make sure they had one
                if (playerCursor == null)
                    continue;
                savedPlayerCursors.Add(playerCursor);

                PlayerIndex? localPlayerIndex = null;
                if (gamer.IsLocal) { // if its local, add them as a local data member
                    localPlayerIndex = ((LocalNetworkGamer)gamer).SignedInGamer.PlayerIndex;
                }
                gamer.Tag = new NetworkedPlayerInGame(playerCursor.PlayerIndex, localPlayerIndex);
            }

            LoadingScreen.Load(Game1.screenManager, true, null, new IngameScreen(null, savedPlayerCursors, new MatchOptions(NetworkSession.SessionProperties[(int)SessionProperty.NumberOfRounds].Value, 1, false, GameType.Deathmatch)));
        }

        /// <summary>
        /// handle game ended event
        /// resets the taged to the stored player cursor locations
        /// </summary>
        static void GameEndedEventHandler(object sender, GameEndedEventArgs e) {
            FlushPackets();
            foreach (NetworkGamer networkGamer in NetworkSession.AllGamers) {
                PlayerIndex playerIndex = (PlayerIndex)NetworkSession.AllGamers.IndexOf(networkGamer);

                foreach (PlayerSelection player in savedPlayerCursors) {
                    if (player.PlayerIndex == playerIndex) {
                        networkGamer.Tag = player;
                    }
                }

                if (networkGamer is LocalNetworkGamer && networkGamer.IsHost) {
                    NetworkSession.ResetReady();
                }
            }
        }

        /// <summary>
        /// Handle session ended event
        /// Removes all screens until the main menu is peaked
        /// If a screen is removed, adds on screen to the screens saying that the session was ended
        /// Ends the network session
        /// </summary>
        static void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e) {
            FlushPackets();
            GameScreen screen = Game1.screenManager.Peek();

            bool screenRemoved = false;
            while (!(screen is OnlineMainScreen) && !(screen is MainMenu)) {
                if (screen == null) {
                    break;
                }
                Game1.screenManager.RemoveScreen(screen);
                screen = Game1.screenManager.Peek();
                screenRemoved = true;
            }

            if (screenRemoved) {
                IngameScreen.headsUp.Clear();
                Game1.screenManager.AddScreen(new DialogScreen("Network connection lost"), null);
            }

            EndNetworkSession();
        }

        /// <summary>
        /// Ends a network session
        /// locks so that another thread isnt trying to use it at the same time
        /// NetworkManager.Initialize should be called if you wish to use a network session again
        /// </summary>
        public static void EndNetworkSession() {
            if (NetworkSession != null) {
                lock (lockObj) {
                    NetworkSession.Dispose();
                    NetworkSession = null;
                    active = false;
                }
            }
        }

        /// <summary>
        /// Verifies the password received from a packet
        /// sends back true if the password is verified, false if it is incorrect
        /// </summary>
        public static void VerifyPassword(string password, NetworkGamer gamer) {
            if (password == Password) {
                int gamerindex = NetworkSession.AllGamers.IndexOf(gamer);
                var player = new PlayerSelection((PlayerIndex)gamerindex, true);
                player.isActive = true;
                gamer.Tag = player;
                PacketWriter pWriter = PacketWriter;
                pWriter.Write((byte)PacketHeader.PasswordAcceptance);
                pWriter.Write(true);
                NetworkSession.LocalGamers[0].SendData(pWriter, SendDataOptions.InOrder, gamer);
                return;
            }

            PacketWriter writer = PacketWriter;
            writer.Write((byte)PacketHeader.PasswordAcceptance);
            writer.Write(false);
            NetworkSession.LocalGamers[0].SendData(writer, SendDataOptions.InOrder, gamer);
            gamer.Machine.RemoveFromSession();
        }

        /// <summary>
        /// Clears out incoming packets so they dont cause errors
        /// </summary>
        static void FlushPackets() {
            foreach (LocalNetworkGamer gamer in NetworkSession.LocalGamers) {
                while (gamer.IsDataAvailable) {
                    NetworkGamer sender;
                    gamer.ReceiveData(packetReader, out sender);
                }
            }
        }
        #endregion
        #region Members

        static object lockObj = new object();
        static bool active = false;

        static List<PlayerSelection> savedPlayerCursors = new List<PlayerSelection>();
        static PacketWriter packetWriter = new PacketWriter();
        static PacketReader packetReader = new PacketReader();
        static PacketTimer packetTimer = new PacketTimer();
        #endregion
    }
}
