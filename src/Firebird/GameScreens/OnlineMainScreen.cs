/*
 * Runs the online match browser. Once the player is signed in, the first input pass starts a
 * background search, and its results replace the lobby boxes, click rectangles and session
 * collection together. Later passes route cursor clicks to join, quick-join or create. Joining a
 * locked session opens the keyboard guide without blocking; Update polls it, joins, sends the
 * typed password to the host, then waits for the host's PasswordAcceptance reply before loading
 * character select. Creating is two steps: the config screen's result arrives through
 * sessionProperties and Password, which the next Update turns into a session and then clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Talmevik;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
namespace Firebird.GameScreens
{
    class OnlineMainScreen : Talmevik.GameScreen
    {
        // network based stuff
        public NetworkSessionProperties sessionProperties;
        /// <summary>
        /// Set together with sessionProperties from outside this class; copied to
        /// NetworkManager.Password only after the session is created, and reset to null whether
        /// creation succeeds or fails.
        /// </summary>
        public string Password;
        /// <summary>
        /// Non-null only while the password keyboard is open; Update checks IsCompleted each frame
        /// and sets this back to null once the text has been read.
        /// </summary>
        private IAsyncResult KeyboardResult;
        /// <summary>
        /// Holds the password after it has been sent to the host; while it is non-empty, Update
        /// reads host packets for the verdict, and either verdict resets it to null.
        /// </summary>
        private string sentPassword = null;

        private SinglePlayerCursor cursor;

        // UI elements aka decrations mostly
        Texture2D joinGame;
        Texture2D quickMatch;
        Texture2D createGame;
        Texture2D gameLobby;
        Texture2D descriptionBox, lobbyListBackground, selectionFrame;

        // location of the big circle with the list of games
        Vector2 descriptionBoxPosition, lobbyListPosition;

        /// <summary>
        /// Replaced as a whole by FindGamesProcess once a complete new list is built; it is never
        /// appended to.
        /// </summary>
        List<GameLobbyBox> listOfGames = new List<GameLobbyBox>();
        // how does the mouse use the button? 
        List<Rectangle> buttons;
        /// <summary>
        /// One rectangle per found session, at the same index as debugSessions and listOfGames; it
        /// stays empty until the first search finishes, so lobby clicks return -1 until then.
        /// </summary>
        List<Rectangle> lobbyButtons;

        // Debug menu options
        AvailableNetworkSessionCollection debugSessions = null;
        /// <summary>
        /// Set when the first search starts and cleared only if it fails, so HandleInput searches
        /// automatically until one succeeds; later searches come from the refresh input.
        /// </summary>
        bool findingGames = false;

        /// <summary>
        /// -1 means no session is selected; otherwise it is an index into debugSessions.
        /// </summary>
        int currentGameChoice = -1;

        string errorMessage = "";

        public OnlineMainScreen()
            : base()
        {
            cursor = new SinglePlayerCursor();
            // LoadContent adds three rectangles in the order join, quick match, create;
            // HandleInput switches on that index and Draw uses the same order.
            buttons = new List<Rectangle>();
        }

        public override void LoadContent()
        {

            // Locks the mouse while this screen is up; ExitScreen turns the lock back off.
            InputState.LockMouse = true;
            joinGame = Game1.content.Load<Texture2D>("Menu/Networking/NetworkingUI-JoinMatch");
            quickMatch = Game1.content.Load<Texture2D>("Menu/Networking/NetworkingUI-QuickMatch");
            createGame = Game1.content.Load<Texture2D>("Menu/Networking/NetworkingUI-CreateMatch");
            descriptionBox = Game1.content.Load<Texture2D>("Menu/Networking/NetworkingUI-DescriptionBox");
            lobbyListBackground = Game1.content.Load<Texture2D>("Menu/Networking/NetworkingUI-Paper");
            selectionFrame = Game1.content.Load<Texture2D>("Menu/Networking/NetworkingUI-Frame");
            gameLobby = Game1.content.Load<Texture2D>("Menu/HighlightBox");

            // intializing rectangles for the 3 options offered
            buttons.Add(new Rectangle(150, 700, joinGame.Width, joinGame.Height));
            buttons.Add(new Rectangle(150, 800, quickMatch.Width, quickMatch.Height));
            buttons.Add(new Rectangle(150, 900, createGame.Width, createGame.Height));

            descriptionBoxPosition = new Vector2(150, 50);

            lobbyListPosition = new Vector2(550, 100);
            lobbyButtons = new List<Rectangle>();
        }

        public override void HandleInput(Talmevik.InputState input)
        {
            // Cancel does not return, so the rest of this input pass still runs after ExitScreen.
            if (input.IsMenuCancel(null))
            {
                ExitScreen();
            }

            // States are checked in order: not signed in, signed in with no search started, search
            // finished. While the first search is still running, debugSessions is null and only
            // cancel is acted on.
            if (!NetworkManager.CheckIsSignedIn())
            {
                if (input.IsJoinGame(null))
                {
                    NetworkManager.SignIn();
                }
            }
            else if (!findingGames)
            {
                FindGames();
            }
            else if (debugSessions != null)
            {
                // Refresh starts another background search; the old list stays on screen until the
                // new one is swapped in.
                if (input.IsMenuCycleTeam(null))
                {
                    FindGames();
                }
                else
                {
                    cursor.HandleInput(input);

                    int buttonSelected = -1;
                    int lobbySelected = -1;

                    // One click is hit-tested against both lists; a click outside every rectangle
                    // leaves both at -1 and does nothing.
                    if (input.IsMenuSelect(null) || input.IsNewMouseClick(MouseButton.LEFT))
                    {
                        buttonSelected = getSelectedButton(cursor.cursorPos, buttons);
                        lobbySelected = getSelectedButton(cursor.cursorPos, lobbyButtons);
                    }

                    // Join uses the session picked earlier from the list; with currentGameChoice
                    // at -1 the indexer throws, and JoinGame's catch shows its failure text.
                    switch (buttonSelected)
                    {
                        case 0:
                            JoinGame(currentGameChoice);
                            break;
                        case 1:
                            JoinRandomGame();
                            break;
                        case 2:
                            CreateGame();
                            break;
                    }

                    // Clicking a lobby only changes the selection; joining takes a later click on
                    // the join button.
                    if (lobbySelected != -1)
                    {
                        currentGameChoice = lobbySelected;
                    }
                }
            }

            base.HandleInput(input);
        }

        public override void ExitScreen()
        {
            // Ends the network session on the way out and releases the mouse lock set in
            // LoadContent.
            NetworkManager.EndNetworkSession();
            InputState.LockMouse = false;
            base.ExitScreen();
        }

        delegate void FindGamesCaller();
        private void FindGames()
        {
            // Task.Run runs FindGamesProcess on a thread-pool thread, so the blocking
            // NetworkSession.Find does not stall the frame; with no continuation or wait, its
            // results arrive only through the fields it assigns.
            FindGamesCaller func = FindGamesProcess;
            System.Threading.Tasks.Task.Run(() => func());
            // Set right after the search starts, so the next HandleInput pass does not start a
            // second one.
            findingGames = true;
        }

        private int getSelectedButton(Vector2 cursorPos, List<Rectangle> recList)
        {
            // Returns the first rectangle that contains the point, edges included: a rectangle at
            // X 150 and 200 wide matches X 150 through 350. Returns -1 when none match.
            for (int i = 0; i < recList.Count; i++)
            {
                if (cursorPos.X >= recList[i].Left)
                {
                    if (cursorPos.X <= recList[i].Right)
                    {
                        if (cursorPos.Y >= recList[i].Top)
                        {
                            if (cursorPos.Y <= recList[i].Bottom)
                            {
                                return i;
                            }
                        }
                    }
                }
            }
            return -1;
        }

        private void CreateGame()
        {
            // Offered only when no network session is active; once the config screen has set
            // sessionProperties, Update creates the session.
            if (!NetworkManager.IsNetworkActive)
            {
                ScreenManager.AddScreen(new OnlineMatchConfig(), ControllingPlayer);
            }
            else
            {
                errorMessage = "Failed to create game.";
            }
        }

        private void JoinRandomGame()
        {
            try
            {
                // Runs its own synchronous search and replaces debugSessions, disposing the one it
                // replaces, but does not rebuild the lobby boxes or rectangles.
                AvailableNetworkSessionCollection found = NetworkSession.Find(NetworkManager.NetworkSessionType, NetworkManager.MaxGamers, null);
                if (debugSessions != null)
                    debugSessions.Dispose();
                debugSessions = found;
                // With no sessions Count is 0, so the modulo throws DivideByZeroException and the
                // catch reports that no games are available; with 3 sessions, Next() returning 7
                // picks index 1.
                JoinGame(Game1.random.Next() % debugSessions.Count);
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
                errorMessage = "No games available.";
            }
        }

        private void JoinGame(int choice)
        {
            try
            {
                // Stored first so Update knows which session to join once the password keyboard
                // closes.
                currentGameChoice = choice;

                // Locked sessions are not joined here; the join waits until Update has read the
                // typed password.
                if (debugSessions[choice].SessionProperties[(int)SessionProperty.Passworded] == 1)
                {
                    // The guide shows one dialog at a time, so a request made while it is visible
                    // is skipped.
                    if (!Guide.IsVisible)
                    {
                        string title = "Password";
                        string description = "Enter the room's password";
                        string defaultText = "";

                        KeyboardResult = Guide.BeginShowKeyboardInput(PlayerIndex.One, title, description, defaultText, null, null);
                    }
                }
                else
                {
                    bool success = NetworkManager.JoinSession(debugSessions[choice]);
                    if (!success)
                        errorMessage = "Failed to find game to join.";
                    else
                        LoadingScreen.Load(ScreenManager, true, null, new CharacterSelect());
                }
            }
            catch (Exception e)
            {
                DebugLog.Write(e);
                errorMessage = "Failed to find game to join.";
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            foreach (GameLobbyBox box in listOfGames)
            {
                box.Update();
            }

            if (NetworkManager.IsNetworkActive) 
                NetworkManager.Update(gameTime);

            // Acted on once and then cleared, so the session is not created again on the next
            // frame.
            if (sessionProperties != null)
            {
                if (!NetworkManager.CreateNetworkSession(sessionProperties))
                    errorMessage = "Failed to create game.";
                else
                {
                    CharacterSelect nextScreen = new CharacterSelect();
                    // The round count is passed on as the matches-to-win count for character
                    // select.
                    nextScreen.MatchesToWinOverride = sessionProperties[(int)SessionProperty.NumberOfRounds].Value;
                    LoadingScreen.Load(ScreenManager, true, null, nextScreen); 
                    errorMessage = "Game created.";
                    NetworkManager.Password = this.Password;
                }

                sessionProperties = null;
                Password = null;
            }

            if (KeyboardResult != null && KeyboardResult.IsCompleted)
            {
                sentPassword = Guide.EndShowKeyboardInput(KeyboardResult);
                KeyboardResult = null;

                // Joins first, then sends the password to the host in order through the shared
                // PacketWriter; the host's answer is read further down. A cancelled keyboard gives
                // no text, and the session is not joined.
                if (sentPassword != null)
                {
                    bool success = NetworkManager.JoinSession(debugSessions[currentGameChoice]);
                    if (!success)
                        errorMessage = "Failed to find game to join.";
                    else
                    {
                        var writer = NetworkManager.PacketWriter;
                        writer.Write(sentPassword);
                        NetworkManager.NetworkSession.LocalGamers[0].SendData(writer, SendDataOptions.InOrder, NetworkManager.NetworkSession.Host);
                    }
                }
            }

            // Every frame while a password is pending, even an empty one, reads all incoming packets
            // looking for the host's PasswordAcceptance reply.
            if (sentPassword != null)
            {
                bool gotPacket = false;
                bool validPassword = false;
                // With no session left, the password counts as refused, so the screen stops
                // waiting.
                if (NetworkManager.NetworkSession == null)
                {
                    gotPacket = true;
                    validPassword = false;
                }
                else
                {
                    var reader = NetworkManager.PacketReader;
                    while (NetworkManager.NetworkSession.LocalGamers[0].IsDataAvailable)
                    {
                        NetworkGamer sender;
                        NetworkManager.NetworkSession.LocalGamers[0].ReceiveData(reader, out sender);

                        // Packets from anyone but the host are received and ignored, and so are
                        // host packets of other message types.
                        if (sender == NetworkManager.NetworkSession.Host)
                        {
                            byte messageType = reader.ReadByte();
                            if (messageType == (byte)PacketHeader.PasswordAcceptance)
                            {
                                gotPacket = true;
                                validPassword = reader.ReadBoolean();
                            }
                        }
                    }
                }

                // With no reply yet, sentPassword stays set and the check runs again next frame.
                if (gotPacket)
                {
                    if (validPassword)
                    {
                        sentPassword = null;
                        LoadingScreen.Load(ScreenManager, true, null, new CharacterSelect());
                    }
                    else
                    {
                        sentPassword = null;
                        errorMessage = "Password was not accepted.";
                    }
                }
            }

            // Applies the movement gathered in HandleInput and clamps it to the screen.
            cursor.Update(gameTime);
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            string text = "Press A/Enter to select, \nPress X/Left Shift to refresh list, \n(Press B/Esc) to exit, \n";
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Draw(lobbyListBackground, lobbyListPosition, null, Color.White, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.9f);

            // draws the UI that shows what game is currently selected
            spriteBatch.Draw(descriptionBox, descriptionBoxPosition, null, Color.White, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.9f);

            if (currentGameChoice > -1)
            {
                text = "Current Selected Game: " + currentGameChoice + "\n" + text;
            }

            // A signed-out player sees only the sign-in prompt, which replaces everything built
            // above.
            if (NetworkManager.CheckIsSignedIn() == false)
            {
                text = "Press START to sign in.";
            }



            // matchmaking menu ========================================================
            spriteBatch.DrawString(Game1.debugFont, text, new Vector2(Game1.ScreenWidth, Game1.ScreenHeight) / 2 - Game1.debugFont.MeasureString(text) / 2, Color.White);
            // Dividing the text size by 4 instead of 2 puts the quarter-screen point a quarter of
            // the way into the text: on a 1920-wide screen with 400-wide text, X is 480 - 100 =
            // 380.
            spriteBatch.DrawString(Game1.debugFont, errorMessage, new Vector2(Game1.ScreenWidth, Game1.ScreenHeight) / 4 - Game1.debugFont.MeasureString(errorMessage) / 4, Color.White);

            // The buttons are drawn into the same rectangles that HandleInput hit-tests, so the
            // art and the click areas line up.
            spriteBatch.Draw(joinGame, buttons[0], null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.2f);

            spriteBatch.Draw(quickMatch, buttons[1], null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.2f);

            spriteBatch.Draw(createGame, buttons[2], null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.2f);

            // The selected lobby rectangle is tinted white and all others gray.
            for (int i = 0; i < lobbyButtons.Count; i++)
            {
                if (i == currentGameChoice)
                {
                    spriteBatch.Draw(gameLobby, lobbyButtons[i], Color.White);
                }
                else
                {
                    spriteBatch.Draw(gameLobby, lobbyButtons[i], Color.Gray);
                }
            }

            // draw games
            foreach (GameLobbyBox box in listOfGames)
            {
                box.Draw(spriteBatch);
            }

            cursor.Draw(spriteBatch);

            base.Draw(gameTime);
        }

        /// <summary>
        /// Runs on a background thread. It builds new lists locally and assigns all three fields
        /// only after every session has been read, then disposes the collection it replaced; a
        /// search that throws shows an error and leaves the previous results in place.
        /// </summary>
        void FindGamesProcess()
        {
            try
            {
                AvailableNetworkSessionCollection sessions = NetworkSession.Find(NetworkManager.NetworkSessionType,
                                          NetworkManager.MaxGamers, null);
                List<GameLobbyBox> tempList = new List<GameLobbyBox>();
                List<Rectangle> tempButtons = new List<Rectangle>();

                for (int i = 0; i < sessions.Count; i++)
                {
                    while (!sessions[i].QualityOfService.IsAvailable) { }
                    AvailableNetworkSession sesh = sessions[i];

                    int mapNum = (int)(sesh.SessionProperties[(int)SessionProperty.MapNum]);
                    int rounds = (int)(sesh.SessionProperties[(int)SessionProperty.NumberOfRounds]);
                    int passwordProtected = sesh.SessionProperties[(int)SessionProperty.Passworded].Value;
                    int ping = sesh.QualityOfService.IsAvailable ? (int)sesh.QualityOfService.AverageRoundtripTime.TotalMilliseconds : -1;

                    // Index i ties each box to the same position in debugSessions and
                    // lobbyButtons; the capacity shown is always NetworkManager.MaxGamers.
                    tempList.Add(new GameLobbyBox(i, mapNum, rounds, sesh.CurrentGamerCount, NetworkManager.MaxGamers, passwordProtected == 1, sesh.HostGamertag, ping));
                    // Rows are 100 high with a 10-pixel gap: session 0 starts at Y 100 and
                    // session 2 at Y 320.
                    tempButtons.Add(new Rectangle(300, 100 + 110 * i, 200, 100));
                }

                AvailableNetworkSessionCollection replaced = debugSessions;
                listOfGames = tempList;
                lobbyButtons = tempButtons;
                debugSessions = sessions;
                if (replaced != null)
                    replaced.Dispose();

                // Keeps the earlier choice in range: a choice of 5 with 3 sessions becomes 2,
                // and -1 becomes 0, so something is selected whenever results exist.
                if (debugSessions.Count > 0)
                    currentGameChoice = MathHelper.Clamp(currentGameChoice, 0, debugSessions.Count - 1);
                else
                    currentGameChoice = -1;
            }
            catch (Exception)
            {
                errorMessage = "Failed to find games.";
                // After a failed first search the next input pass searches again.
                if (debugSessions == null)
                    findingGames = false;
            }
        }
    }
}
