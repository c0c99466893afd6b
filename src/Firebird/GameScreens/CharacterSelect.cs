/*
 * Runs the fighter selection screen, either for four local slots or for network gamers, and then
 * starts the match. Locally, each PlayerSelection reads its own input. Update counts ready and
 * active slots to set IsReadyToStart; a Start press then opens LevelSelect for a random human
 * slot, and once MapNum holds a map the next Update loads IngameScreen. Networked, HandleInput
 * only caches the input. Update hands it to each local gamer's PlayerSelection (kept in
 * gamer.Tag), mirrors ready status to the session, and the host starts the session once everyone
 * is ready. players is static, so ExitScreen clears it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Firebird.Networking;
using Talmevik;

namespace Firebird.GameScreens
{
    class CharacterSelect : GameScreen
    {
        private Texture2D bg;

        /// <summary>
        /// Static list handed to IngameScreen when the match loads; it lives across screens until
        /// ExitScreen clears it.
        /// </summary>
        public static List<PlayerSelection> players = new List<PlayerSelection>();
        public static Firebird.GameScreens.SelectionParts.CharacterSelectRectangleGrid selRect;
        public int MapNum { get { return mapNum; } set { mapNum = value; } }
        /// <summary>
        /// -1 means no map chosen yet; any non-negative value makes the next local Update start the
        /// game.
        /// </summary>
        private int mapNum = -1;
        /// <summary>
        /// Written in HandleInput and read in UpdateLocalGamer, so networked selection sees the
        /// input from the HandleInput call that ran before Update.
        /// </summary>
        InputState cachedInputState = new InputState();
        bool IsReadyToStart = false;
        public int MatchesToWinOverride = 3;
        private bool isNetworkedGame { get { return NetworkManager.NetworkSession != null; } }
        // True if the local player is ready for the game to start.
        private bool isLocalPlayerReady = false;
        Texture2D pressStart;

        Texture2D framesTexture;
        static Texture2D addComp, addCompSelected;
        Vector2 optionsPosition;

        /// <summary>
        /// Constructor.
        /// </summary>
        public CharacterSelect()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.1);

        }


        /// <summary>
        /// Loads graphics content for this screen. This uses the shared ContentManager
        /// provided by the Game class, so the content will remain loaded forever.
        /// Whenever a subsequent MainMenuScreen tries to load this same content,
        /// it will just get back another reference to the already loaded data.
        /// </summary>
        public override void LoadContent()
        {
            selRect = new SelectionParts.CharacterSelectRectangleGrid(176, 131, 2, 0, 0, 610, 460);
            // Only local play adds four fixed slots here; networked slots come from gamer tags
            // instead. The list is static, so these additions rely on ExitScreen having cleared
            // it.
            if(!isNetworkedGame){
                players.Add(new PlayerSelection(PlayerIndex.One, false));
                players.Add(new PlayerSelection(PlayerIndex.Two, false));
                players.Add(new PlayerSelection(PlayerIndex.Three, false));
                players.Add(new PlayerSelection(PlayerIndex.Four, false));
            }

            bg = Game1.content.Load<Texture2D>("Menu\\Level\\LevelBg");

            // The mouse lock stays on for the screen's lifetime and is released in ExitScreen.
            InputState.LockMouse = true;
            pressStart = Game1.content.Load<Texture2D>("Menu/CharacterSelect/StartGame");
            addComp = Game1.content.Load<Texture2D>("Menu/CharacterSelect/AddComputerPlayer");
            addCompSelected = Game1.content.Load<Texture2D>("Menu/CharacterSelect/AddComputerPlayerSelected");

            optionsPosition = new Vector2(Game1.ScreenWidth / 2, 65);

            framesTexture = Game1.content.Load<Texture2D>("Menu/CharacterSelect/PlayerFrames");
        }


        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // networked game . . .
            if (isNetworkedGame)
            {
                // A lost network connection closes the screen at once, before any input is read.
                if (!NetworkManager.IsNetworkActive)
                {
                    ExitScreen();
                    return;
                }
                /*
                 * Press start to select a character then press start once more to start the game. During character select, can move to a different
                 * character and that character's description will appear. During character select, see the characters that the opponent has
                 * selected. During character select, see whether the opponent(s) have readyed up and shows their statuses. Opponents can see what
                 * characters people have selected. Once every one has readyed up, opponents cannot ready down. Once characters selected and everyone
                 * is ready, press start to go to level select.
                 */
                cachedInputState = input;
                if (NetworkManager.NetworkSession.IsEveryoneReady)
                {
                    // Only the host's Start press starts the session, and only once every gamer is
                    // ready.
                    if (cachedInputState.IsStartGame(null) && NetworkManager.IsLocalPlayerHost)
                        NetworkManager.NetworkSession.StartGame();
                }

                // Backing out is blocked once the local player or the whole session is ready.
                if (cachedInputState.IsMenuCancel(null) && !isLocalPlayerReady && !IsReadyToStart)
                    ExitScreen();
            }

                #region non-networked character select . . .
            else
            {
                // Cancel exits only when no human slot is active, so an active human does not drop
                // everyone out.
                if (IsAllPlayersInactive())
                {
                    if(input.IsMenuCancel(null))
                        ExitScreen();
                }

                if (IsReadyToStart)
                {
                    if (input.IsStartGame(null))
                    {
                        // The first draw picks from 0 to one less than the ready count. If that
                        // slot is AI or inactive, it redraws over the whole list until it lands on
                        // an active human. IsReadyToStart requires an active human, so the loop
                        // ends. With slots 0 and 2 ready, a first draw of 1 redraws from 0–3.
                        int numOfPlayersReady = 0;
                        foreach (PlayerSelection player in players)
                        {
                            if (player.isActive && player.isReady)
                                numOfPlayersReady++;
                        }
                        int chosenSlot = Game1.random.Next(numOfPlayersReady);
                        while (players[chosenSlot].isAI || !players[chosenSlot].isActive)
                            chosenSlot = Game1.random.Next(players.Count);
                        // The chosen human controls LevelSelect, and the return skips per-slot
                        // input on this frame.
                        ScreenManager.AddScreen(new LevelSelect(), players[chosenSlot].PlayerIndex);
                        return;
                    }
                }

                foreach (PlayerSelection player in players)
                {
                    player.HandleInput(input);
                }
            }
                #endregion
        }


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (!otherScreenHasFocus && !coveredByOtherScreen)
            {
                // The voice line plays once per screen, the first time it has focus.
                if (!playedSound)
                {
                    playedSound = true;
                    Talmevik.MusicManager.PlayVoice("SelectYourCharacter", true);
                }
                #region network gamestate

                if (isNetworkedGame)
                {
                    UpdateNetworkSession(gameTime);
                }

                else
                {

                    if (mapNum > -1)
                    {
                        // StartGame resets mapNum to -1, so the match loads only once per chosen
                        // map.
                        StartGame();
                    }

                    // Kept to detect the moment readiness turns on, so the ready voice plays once
                    // rather than every frame.
                    bool oldIsReady = IsReadyToStart;

                    int readyPlayers = 0;
                    int activePlayers = 0;
                    bool anyHumanPlayers = false;
                    foreach (PlayerSelection player in players)
                    {
                        if (player.isReady)
                            readyPlayers++;
                        if (player.isActive)
                            activePlayers++;
                        if (player.isActive && !player.isAI)
                            anyHumanPlayers = true;
                    }

                    // Needs every active slot ready, at least two active, and at least one human.
                    // Three active with three ready and one human gives true; two ready AI slots
                    // alone give false.
                    IsReadyToStart = (readyPlayers == activePlayers && activePlayers > 1 && anyHumanPlayers);

                    if (IsReadyToStart && !oldIsReady)
                        Talmevik.MusicManager.PlayVoice("StartGame_Ready", false);

                    foreach (PlayerSelection player in players)
                    {
                        player.Update(gameTime);
                    }
                }

                #endregion
            }

            // only one player in this screen threads
            DisplayOptionsScreen();
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        private void DisplayOptionsScreen()
        {
            // Opens LocalMatchConfig for each flagged slot and clears the flag, so the screen is
            // added only once per request.
            foreach (PlayerSelection player in players)
            {
                if (player.displayOptions)
                {
                    ScreenManager.AddScreen(new LocalMatchConfig(), player.PlayerIndex);
                    player.displayOptions = false;
                }
            }
        }

        private bool playedSound = false;

        private void StartGame()
        {
            // The map file comes from the level grid's name list at mapNum, and the static players
            // list and shared match options are passed into the match.
            LoadingScreen.Load(ScreenManager, true, ControllingPlayer, new IngameScreen(SelectionParts.LevelSelectRectangleGrid.FileNames[mapNum],players,
                LocalMatchConfig.matchOptions), null);
            mapNum = -1;
        }
        /// <summary>
        ///Asks client to make changes to the session
        /// </summary>

        #region Network Gamestate
        private void UpdateNetworkSession(GameTime gameTime)
        {
            NetworkSession session = NetworkManager.NetworkSession;

            // Readiness over the network is whatever the session reports, not the local count used
            // offline, read before this frame's input as isLocalPlayerReady is.
            IsReadyToStart = session.IsEveryoneReady;

            // Read inputs for the local gamers.
            foreach (LocalNetworkGamer gamer in session.LocalGamers)
            {
                UpdateLocalGamer(gamer, gameTime);
                ReadIncomingPackets(gamer);
            }
        }

        private void UpdateLocalGamer(LocalNetworkGamer gamer, GameTime gameTime)
        {
            PacketWriter writer = NetworkManager.PacketWriter;
            PlayerSelection player = gamer.Tag as PlayerSelection;
            // Gamers whose tag holds no PlayerSelection are skipped entirely.
            if (player == null)
                return;
            {
                // Read before input handling, so it holds the ready state from before this frame's
                // input.
                isLocalPlayerReady = player.isReady;

                player.HandleInput(cachedInputState);
                player.Update(gameTime);
                // If we are still in the lobby, set ready status.
                if (NetworkManager.NetworkSession.SessionState == NetworkSessionState.Lobby)
                {
                    gamer.IsReady = player.isReady;
                }

                // Selection packets are rate-limited by the packet timer, while the local state
                // updates every frame.
                if (NetworkManager.PacketTimer.IsTimeToSendPacket(PacketHeader.CharacterSelect))
                {
                    Networking.PacketProcessor.WritePacket(PacketHeader.CharacterSelect, writer, player);
                    gamer.SendData(writer, SendDataOptions.None);
                }
            }
        }

        private void ReadIncomingPackets(LocalNetworkGamer gamer)
        {
            PacketReader reader = NetworkManager.PacketReader;
            // Reads until the queue is empty, so all packets received since the last frame are
            // applied now.
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;
                gamer.ReceiveData(reader, out sender);

                // Packets from gamers on this machine are ignored, since their state is already
                // local.
                if (!sender.IsLocal)
                {
                    // A remote gamer without a tag has its packet read as a password string for
                    // verification; only tagged gamers get selection packets applied to their
                    // PlayerSelection.
                    if (sender.Tag == null)
                    {
                        NetworkManager.VerifyPassword(reader.ReadString(), sender);
                    }
                    else
                    {
                        PlayerSelection player = sender.Tag as PlayerSelection;
                        PacketProcessor.ReadPacket(reader, player);
                    }
                }
            }
        }

        /// <summary>
        /// disposes of session on exit
        /// </summary>
        #endregion
        public override void ExitScreen()
        {
            // Undoes the mouse lock and voice from this screen, and ends any session, before
            // leaving.
            InputState.LockMouse = false;
            Talmevik.MusicManager.ClearVoice();
            if ((NetworkManager.NetworkSession != null))
            {
                NetworkManager.EndNetworkSession();
            }
            // Clearing the static list lets the next LoadContent start from empty slots.
            players.Clear();
            base.ExitScreen();
        }

        /// <summary>
        /// Returns true when no slot is an active human, including when the list is empty.
        /// </summary>
        private bool IsAllPlayersInactive()
        {
            foreach (PlayerSelection player in players)
            {
                if (player.isActive && !player.isAI)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Draws the character selection screen.  Shows all of the inactive, active, as
        /// well as ready buttons for selecting a character.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // All three channels use the transition alpha, so the background and the start prompt
            // fade with the screen transition.
            Color color = new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha);
            spriteBatch.Draw(bg, new Rectangle(0, 0, Game1.ScreenWidth, Game1.ScreenHeight), color); 
            string txt = "Options ";

            Game1.font.DrawString(spriteBatch,txt, optionsPosition, .35f, Talmevik.BitmapFont.Justification.CENTER,Color.White);

            Texture2D tex;
            Game1.buttonImages.TryGetValue(Buttons.X, out tex);
            spriteBatch.Draw(tex, optionsPosition + new Vector2(-30, 40), Color.White);

            //drawing all the create player buttons
            for (int i = 0; i < selRect.cBox.Count - 1; i++)
            {
                spriteBatch.Draw(selRect.cBox[i].isUsed ? addCompSelected : addComp,
                    new Vector2(selRect.cBox[i].rect.Center.X - addComp.Width / 2,
                        selRect.cBox[i].rect.Center.Y - addComp.Height / 2), Color.White);
            }

            // Fade In Characters
            foreach (PlayerSelection player in players)
            {
                player.DrawBg(spriteBatch);
            }
            spriteBatch.Draw(framesTexture, Vector2.Zero, Color.White);

            //draw the rest of the player widgets
            foreach (PlayerSelection player in players)
            {
                player.DrawWidgets(spriteBatch);
            }

            Game1.font.DrawString(spriteBatch, '\x80' + ": Join Game", new Vector2(Game1.ScreenWidth/2,Game1.ScreenHeight/2-20), .5f, 
                Talmevik.BitmapFont.Justification.CENTER, Color.White);

            if (IsReadyToStart)
            {
                // Subtracting half the texture size from the screen centre centres the start
                // prompt.
                spriteBatch.Draw(pressStart, new Vector2(Game1.ScreenWidth, Game1.ScreenHeight) / 2 - new Vector2(pressStart.Width, pressStart.Height) / 2, color);
            }

        }
    }
}
