/*
 * Runs one match. It builds the camera, physics, character, projectile and platform managers, adds
 * a character for each player and drives a round state machine through countdown, play, end, reset
 * and game over. Local games step that machine in UpdateRoundState. Networked games first exchange
 * loading packets; then the host steps the machine and sends world and spawn packets, while other
 * machines copy the host's state and spawns. Update reads remote packets before it simulates, runs
 * the simulation at twice the frame's elapsed time, and handles respawns and the time-attack
 * clock. Draw renders the scene and the round HUD, and the Handle methods apply hits, reflections,
 * shield loss and platform stuns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Talmevik;
using System.Diagnostics;
using Firebird.Networking;

namespace Firebird
{
    class LevelManager
    {
        public enum RoundState : byte { Countdown = 0, Playing = 1, Ended = 2, Reset = 3, GameOver = 4 }

        public CharacterManager characterManager { get; private set; }
        public PlatformManager platformManager { get; private set; }
        public ProjectileManager projectileManager { get; private set; }
        public PhysicsManager physicsManager { get; private set; }

        public CameraManager cameraManager { get; private set; }

        /// <summary>
        /// Drives the 3-2-1-GO countdown. It starts at construction in local games and once all
        /// players have loaded in networked ones, and ResetLevel restarts it.
        /// </summary>
        private Stopwatch RestartCountDown = new Stopwatch();
        private String countDown = "";

        private Firebird.GameScreens.MatchOptions matchOptions;
        private RoundState roundState;
        /// <summary>
        /// Holds the state before the last transition. The networked host sends the state whenever
        /// it differs from roundState, and clients use it to spot the step from Ended to Countdown.
        /// </summary>
        private RoundState prevRoundState;
        private int currentRound = 1;
        private int roundsToWin;
        private Texture2D roundEndOverlay;
        private Color roundEndOverlayColor = Color.White;
        /// <summary>
        /// True when fewer than two characters exist. The countdown is then skipped, and the Reset
        /// step never turns into GameOver.
        /// </summary>
        private bool isOnePlayerTest;

        private TimeSpan TimeAttackMax = new TimeSpan();
        private TimeSpan ElapsedTime = new TimeSpan();
        /// <summary>
        /// -1 means no winner, which is a draw. DrawRoundState uses any other value as an index
        /// into CharacterManager.characters.
        /// </summary>
        private int winner = -1;
        private GameType gametype;

        /// <summary>
        /// Networked start handshake: isReadyToStart is set once every gamer reports loaded. On the
        /// next update the countdown starts and isAllPlayersLoaded latches true.
        /// </summary>
        private bool isAllPlayersLoaded = false;
        private bool isReadyToStart = false;
        public RoundState LevelRoundState { get { return this.roundState; } }
        public bool IsPaused { get; set; }
        /// <summary>
        /// Only Deathmatch is played in rounds. In every other mode the Reset step goes to GameOver
        /// after the end sequence.
        /// </summary>
        private bool roundBasedGame { get {return gametype == GameType.Deathmatch;} }
        private bool isNetworkedGame { get { return NetworkManager.NetworkSession != null; } }

        private Cue roundOverVoice;
        /// <summary>
        /// Latched true once the camera reports ZoomNext, so the end-of-round logic keeps running
        /// on later frames.
        /// </summary>
        private bool endedShowOverlay = false;

        public LevelManager(String levelFileName, List<PlayerSelection> players, Firebird.GameScreens.MatchOptions options) 
        {
            this.matchOptions = options;
            this.gametype = options.Mode;
            // The time-attack length is GameTypeModifier minutes; for example, 3 gives a 3:00
            // clock.
            if (gametype.Equals(GameType.TimeAttack))
            {
                TimeAttackMax = new TimeSpan(0, options.GameTypeModifier, 0);
                ElapsedTime = TimeSpan.Zero;
            }

            // Deathmatch reads the modifier as a round count; for example, 3 ends the game at the
            // end of round 3.
            if (gametype.Equals(GameType.Deathmatch))
            {
                roundsToWin = options.GameTypeModifier;
            }
            else
            {
                roundsToWin = 1;
            }

            cameraManager = new CameraManager(Game1.graphics.Device.PresentationParameters.BackBufferWidth,
                                              Game1.graphics.Device.PresentationParameters.BackBufferHeight);
            // The particle system reads this camera through a static field.
            ParticleManager.cameraManager = cameraManager;

            physicsManager = new PhysicsManager(this);
            characterManager = new CharacterManager(this, options, gametype);
            projectileManager = new ProjectileManager(this);
            platformManager = new PlatformManager(this);

            characterManager.RoundIsOver += new CharacterManager.GameOverEvent(RoundOverEventHandler);

            if (!isNetworkedGame)
            {
                LoadLevel(levelFileName, players, options.HitsToKill);
            }
            else
            {
                // Networked games load the map chosen through NetworkManager.MapNum instead of
                // levelFileName.
                platformManager.LoadLevel(GameScreens.SelectionParts.LevelSelectRectangleGrid.FileNames[NetworkManager.MapNum]);
                for (int i = 0; i < players.Count; i++)
                {
                    PlayerSelection player = players[i];

                    ControlMethod controller = null;

                    // Only the local player's slot reads a gamepad. Every other slot is bound to
                    // the remote gamer whose tag holds the same player index.
                    if (player.PlayerIndex == NetworkManager.LocalPlayerIndex)
                    {
                        controller = new GamePadControl(player.PlayerIndex);
                    }
                    else
                    {
                        foreach (NetworkGamer gamer in NetworkManager.NetworkSession.AllGamers)
                        {
                            NetworkedPlayerInGame gamerInGame = gamer.Tag as NetworkedPlayerInGame;
                            if (gamerInGame.playerIndex == player.PlayerIndex)
                            {
                                controller = new NetControl(gamerInGame);
                            }
                        }
                    }

                    // A slot with neither a local pad nor a matching remote gamer stops
                    // construction here.
                    if (controller == null)
                    {
                        throw new Exception("ERROR ERROR CONTROLLER NULL");
                    }

                    this.AddCharacter(player.SelectedCharacterName, controller, player.teamNum, player.PlayerIndex, options.HitsToKill);
                }

                // The host sends one spawn packet for each character, so every machine places the
                // fighters at the host's positions.
                if (NetworkManager.IsLocalPlayerHost)
                {
                    NetworkedPlayerInGame localPlayer = NetworkManager.LocalGamer.Tag as NetworkedPlayerInGame;
                    foreach (AbstractCharacter character in CharacterManager.characters)
                    {
                        localPlayer.spawnPackets.Push(new SpawnInfoPacket(character.playerIndex, character.collider.Position));
                    }
                    PacketProcessor.WritePacket(PacketHeader.SpawnInfo, NetworkManager.PacketWriter, localPlayer);
                    NetworkManager.LocalGamer.SendData(NetworkManager.PacketWriter, SendDataOptions.Reliable);
                }
            }

            platformManager.ResetSpawnSequence();

            // Networked games start the countdown only after every gamer has loaded, in
            // UpdateNetworkedRoundState.
            if (!isNetworkedGame)
            {
                RestartCountDown.Start();
            }

            if (CharacterManager.characters.Count < 2)
            {
                isOnePlayerTest = true;
            }
        }

        public void LoadContent()
        {
            roundEndOverlay = Game1.content.Load<Texture2D>("InGameUI/RoundTransitionBorder1");
            this.projectileManager.LoadAssets();
        }

        public void RoundOverEventHandler(int playerIndex)
        {
            // Only round-based games record the winner and move to Ended. Other modes keep their
            // state and winner and only get the camera zoom, offset on Y by half the collider
            // height.
            if (roundBasedGame)
            {
                winner = playerIndex;
                prevRoundState = roundState;
                roundState = RoundState.Ended;
            }

            // Cleared so the Ended step waits for the ZoomNext signal from this new zoom.
            endedShowOverlay = false;
            cameraManager.ZoomIn(characterManager.GetCharacterPosition(winner) + new Vector3(0, AbstractCharacter.ColliderHeight / 2, 0), TimeSpan.FromMilliseconds(1200), TimeSpan.FromMilliseconds(900));
        }

        private void LoadLevel(String levelFileName, List<PlayerSelection> players, int playerHealth)
        {
            platformManager.LoadLevel(levelFileName);
            // playerIndex counts only active slots, so characters get packed indices. With slots 0
            // and 2 active they become PlayerIndex.One and PlayerIndex.Two, while each gamepad
            // still follows its slot's own PlayerIndex.
            int playerIndex = 0;
            for (int i = 0; i < players.Count; i++)
            {
                PlayerSelection player = players[i];
                
                if (player.isActive)
                {
                    ControlMethod controller;

                    // AI players get a controller made for the chosen character, and other names
                    // get the generic AIControl. The cast below succeeds only if every one of
                    // these is an AIControl.
                    if (player.isAI)
                    {
                        switch (player.SelectedCharacterName)
                        {
                            case "Nox": controller = new NoxControl();
                                break;
                            case "Caleo": controller = new CaleoControl();
                                break;
                            case "Vitreus": controller = new VitreusControl();
                                break;
                            case "Tera": controller = new TeraControl();
                                break;
                            default: controller = new AIControl();
                                break;                     
                        }
                        ((AIControl) controller).setDifficulty(player.AIdifficulty);
                    }
                    else
                    {
                        controller = new GamePadControl(player.PlayerIndex);
                    }

                    this.AddCharacter(player.SelectedCharacterName, controller, player.teamNum, (PlayerIndex) playerIndex++, playerHealth);
                }
            }

            bool isGridSet = false;
            // The AI controllers are set up only once all characters exist. Each gets this
            // manager, the full character list and the grid from the level elements. The first AI
            // is passed false for the grid flag and later ones true.
            foreach (AbstractCharacter character in CharacterManager.characters)
            {
                if (character.ControlMethod is AIControl)
                {
                    ((AIControl)character.ControlMethod).setLevelManager(this);
                    ((AIControl)character.ControlMethod).setCharacterList(CharacterManager.characters);
                    ((AIControl)character.ControlMethod).SetAIGrid(platformManager.levelElements, isGridSet);
                    isGridSet = true;
                }
            }

            // The platforms are drawn once between StartShadow and StopShadow when the level
            // loads.
            Game1.graphics.StartShadow();
            this.platformManager.Draw();
            Game1.graphics.StopShadow();

            MusicManager.Stop();
            // The music is looked up by the same file name that loaded the level.
            MusicManager.PlayMusic(GameScreens.SelectionParts.LevelSelectRectangleGrid.songs[levelFileName], true);
        }

        public void UnloadLevel()
        {
            platformManager.Unload();

            MusicManager.Stop();
            MusicManager.PlayMusic("Audio/Music_MainMenu", true);
        }

        private void AddCharacter(String selectedCharacterName, ControlMethod controller, int team, PlayerIndex playerIndex, int playerHealth)
        {
            AbstractCharacter newCharacter;
            // Tags are 1-based, so PlayerIndex.Two gives "Player 2". Any AI controller is tagged
            // "COM" instead.
            string newTag = "Player " + ((int)playerIndex + 1);
            if (controller is AIControl)
            {
                newTag = "COM";
            }
            switch (selectedCharacterName)
            {
                case "Nox":
                    newCharacter = new Nox(controller, characterManager, physicsManager, team, playerIndex, newTag, playerHealth); break;
                case "Caleo":
                    newCharacter = new Caleo(controller, characterManager, physicsManager, team, playerIndex, newTag, playerHealth); break;
                case "Vitreus":
                    newCharacter = new Vitreus(controller, characterManager, physicsManager, team, playerIndex, newTag, playerHealth); break;
                case "Tera":
                    newCharacter = new Tera(controller, characterManager, physicsManager, team, playerIndex, newTag, playerHealth); break;
                default:
                    // Unrecognised names, such as a random choice, redraw indices until one is not
                    // locked. Indices 0, 1 and 2 give Nox, Caleo and Vitreus, and any other index
                    // gives Tera.
                    int k = Game1.random.Next(CharacterManager.characterNames.Length);
                    while (PlayerSelection.locked[k])
                        k = Game1.random.Next(CharacterManager.characterNames.Length);
                    if (k == 0)
                        newCharacter = new Nox(controller, characterManager, physicsManager, team, playerIndex, newTag, playerHealth);
                    else if (k == 1)
                        newCharacter = new Caleo(controller, characterManager, physicsManager, team, playerIndex, newTag, playerHealth);
                    else if (k == 2)
                        newCharacter = new Vitreus(controller, characterManager, physicsManager, team, playerIndex, newTag, playerHealth);
                    else
                        newCharacter = new Tera(controller, characterManager, physicsManager, team, playerIndex, newTag, playerHealth);
                    break;
            }

            // Survival gives each character GameTypeModifier lives and starts the match already in
            // Playing, so no countdown is shown.
            if (gametype.Equals(GameType.Survival))
            {
                newCharacter.remainingLives = matchOptions.GameTypeModifier;
                roundState = RoundState.Playing;
            }

            // The starting position is the platform manager's random spawn. In networked games the
            // host later sends these positions in spawn packets.
            this.characterManager.AddCharacter(newCharacter, platformManager.GetRandomSpawn());

            DebugLog.WriteLine("Creating character " + (int)newCharacter.playerIndex);
        }

        public void HandleInput(InputState input)
        {
            characterManager.HandleInput(input);

            // Local input is always applied; networked games also forward it to the session.
            if (this.isNetworkedGame)
            {
                this.UpdateNetworkInput(input);
            }
        }

        private void UpdateNetworkInput(InputState input)
        {
            NetworkSession networkSession = NetworkManager.NetworkSession;

            foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
            {
                this.SendLocalInput(gamer, input);
            }
        }

        private void SendLocalInput(LocalNetworkGamer gamer, InputState input)
        {
            PacketWriter packetWriter = NetworkManager.PacketWriter;
            NetworkedPlayerInGame localPlayer = NetworkManager.LocalGamer.Tag as NetworkedPlayerInGame;

            localPlayer.HandleInput(input);

            // Input packets go out only when the packet timer allows, and with
            // SendDataOptions.None. World-state, spawn and loading packets are sent as Reliable.
            if (NetworkManager.PacketTimer.IsTimeToSendPacket(PacketHeader.Input))
            {
                PacketProcessor.WritePacket(PacketHeader.Input, packetWriter, localPlayer);
                gamer.SendData(packetWriter, SendDataOptions.None);
            }
        }


        public void Update(GameTime gameTime)
        {
            // Remote packets are applied first, so this frame's simulation and round logic see the
            // latest remote input and host state.
            if (isNetworkedGame)
            {
                foreach (LocalNetworkGamer local in NetworkManager.NetworkSession.LocalGamers)
                {
                    ReadRemotePackets(local);
                }
            }
            
            cameraManager.Update(gameTime);

            // Animation stops during Ended, holding poses while the camera zooms in.
            if (roundState != RoundState.Ended)
                characterManager.UpdateAnimation(gameTime);


            if (!IsPaused && roundState == RoundState.Playing)
            {
                // The simulation runs at double speed: a 16 ms frame is stepped as 32 ms. Draw
                // doubles the time the same way.
                gameTime = new GameTime(gameTime.TotalGameTime, new TimeSpan(gameTime.ElapsedGameTime.Ticks*2), gameTime.IsRunningSlowly);
                characterManager.Update(gameTime);
                platformManager.Update(gameTime);
                projectileManager.Update(gameTime);
            }
            else if (isNetworkedGame)
            {
                characterManager.UpdateNetworkedCharacterState();
            }
            if(isNetworkedGame)
            {
                UpdateNetworkedRoundState();
            }
            else
            {
                UpdateRoundState();
            }
            // Non-round modes respawn at most one waiting character per frame, at the respawn
            // point the platform manager returns as farthest.
            if(!roundBasedGame && roundState == RoundState.Playing)
            {
                AbstractCharacter toSpawn = characterManager.characterToRespawn();
                if (toSpawn != null)
                {
                    characterManager.SpawnCharacter(toSpawn, platformManager.GetFarthestRespawn());
                }

                // When the doubled step above ran, halving gives the clock real time, so a 16 ms
                // frame adds 16 ms. If that step was skipped this frame, the clock gains only half
                // the frame's time.
                ElapsedTime += TimeSpan.FromTicks(gameTime.ElapsedGameTime.Ticks/2);

                if (gametype.Equals(GameType.TimeAttack) && ElapsedTime > TimeAttackMax)
                {
                    roundState = RoundState.Ended;
                }
            }
        }

        private void UpdateRoundState()
        {
            // The finally block recomputes IsPaused after every path, including the early return
            // in the Reset case.
            try
            {
                switch (roundState)
                {
                    case RoundState.Countdown:
                        // One-player tests jump straight to Playing, and UpdateCountDown still
                        // runs this once.
                        if (isOnePlayerTest)
                        {
                            roundState = RoundState.Playing;
                        }
                        UpdateCountDown();
                        break;
                    case RoundState.Ended:
                        if (cameraManager.ZoomNext)
                        {
                            endedShowOverlay = true;
                        }
                        if (endedShowOverlay)
                        {
                            if (roundBasedGame)
                            {
                                // Round-based games pick the winner by kills. The game ends when
                                // the current round equals roundsToWin: with 3 rounds, rounds 1
                                // and 2 go to Reset and round 3 goes to GameOver.
                                SetWinnerByKills();

                                if (roundsToWin == currentRound)
                                {
                                    roundState = RoundState.GameOver;
                                }
                                else
                                {
                                    roundState = RoundState.Reset;
                                }

                            }
                            else
                            {
                                // Other modes wait for the zoom to finish and play the winner
                                // tag's "_Victory" voice once. They move to Reset when that voice
                                // has stopped or is null.
                                if (cameraManager.ZoomDone && roundOverVoice == null)
                                {
                                    roundOverVoice = MusicManager.PlayVoice(characterManager.GetCharacterTag(winner) + "_Victory", false);
                                }

                                if ((roundOverVoice == null || !roundOverVoice.IsPlaying) && cameraManager.ZoomDone)
                                {
                                    roundState = RoundState.Reset;
                                    roundOverVoice = null;
                                }
                            }
                        }
                        break;
                    case RoundState.Reset: 
                        foreach (AbstractCharacter c in CharacterManager.characters)
                        {
                            // If any character has won roundsToWin rounds, or the mode is not
                            // round-based, the game ends once the zoom is done, unless this is a
                            // one-player test. The return skips ResetLevel while it waits.
                            if ((c.stats.roundsWon() >= roundsToWin || !roundBasedGame) && !isOnePlayerTest)
                            {
                                if (cameraManager.ZoomDone)
                                {
                                    roundState = RoundState.GameOver;
                                }
                                return;
                            }
                        }
                        
                        // Otherwise a new round begins, and ResetLevel moves the state to
                        // Countdown.
                        ResetLevel();
                        break;
                    case RoundState.GameOver:
                        EndGame();
                        break;
                }
            }
            finally
            {
                IsPaused = roundState != RoundState.Playing || Guide.IsVisible;
            }
        }
        // The match winner is the fighter with the most kills, or -1 when the most are tied.
        private void SetWinnerByKills()
        {
            // Starting at -1 kills means the first character always takes the lead. A later higher
            // count clears the tie flag: kills 5, 5, 7 give index 2, while 3, 5, 5 give -1. The
            // result is a list index, not a PlayerIndex.
            int winningPlayerIndex = -1;
            int maxKills = -1;
            bool ties = false;

            for (int i = 0; i < CharacterManager.characters.Count; i++)
            {
                if (CharacterManager.characters[i].stats.kills > maxKills)
                {
                    winningPlayerIndex = i;
                    maxKills = CharacterManager.characters[i].stats.kills;
                    ties = false;
                }
                else if (CharacterManager.characters[i].stats.kills == maxKills)
                {
                    ties = true;
                }
            }

            winner = ties ? -1 : winningPlayerIndex;
        }

        public void EndGame()
        {
            // Results are taken before the lights and HUD are cleared. The top screen is then
            // removed, and the game-over screen loads with the winner, its tag and the results.
            String[] results = characterManager.getResults();
            Game1.graphics.RemoveAllLights();
            GameScreens.IngameScreen.headsUp.Clear();
            Game1.screenManager.RemoveScreen(Game1.screenManager.Peek());
            GameScreens.LoadingScreen.Load(Game1.screenManager, true, null, new GameScreens.GameOverScreen(winner, characterManager.GetCharacterTag(winner), characterManager.CharacterCount, results, gametype));
        }

        // A second for each displayed '3' '2' '1' or 'GO!'
        private void UpdateCountDown()
        {
            // Times come from RestartCountDown, so 2500 ms shows "1".
            if (RestartCountDown.ElapsedMilliseconds < 1000)
            {
                countDown = "3";
                return;
            }
            else if (RestartCountDown.ElapsedMilliseconds < 2000)
            {
                countDown = "2";
                return;
            }
            else if (RestartCountDown.ElapsedMilliseconds < 3000)
            {
                countDown = "1";
                return;
            }
            else if (RestartCountDown.ElapsedMilliseconds < 4000)
            {
                // The voice plays only on the first frame of "GO!", because later frames already
                // hold that text.
                if (this.countDown != "GO!")
                {
                    MusicManager.PlayVoice("StartGame_Go", true);
                }
                countDown = "GO!";
                return;
            }

            // After 4000 ms play begins. Stopping the stopwatch keeps its time past 4000, so
            // ResetLevel has to reset it before the next countdown.
            countDown = "";
            this.prevRoundState = roundState;
            roundState = RoundState.Playing;

            RestartCountDown.Stop();
        }

        private void ReadRemotePackets(LocalNetworkGamer gamer)
        {
            PacketReader packetReader = NetworkManager.PacketReader;

            // Drains every queued packet. Data sent by a local gamer is skipped, and the rest is
            // applied to the sender's in-game player through its tag.
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;
                gamer.ReceiveData(packetReader, out sender);

                if (!sender.IsLocal)
                {
                    PacketProcessor.ReadPacket(packetReader, sender.Tag as NetworkedPlayerInGame);
                }
            }
        }

        private void UpdateNetworkedRoundState()
        {
            if (!this.isAllPlayersLoaded)
            {
                // The start comes one update after every gamer is seen loaded: this call starts
                // the countdown clock and latches isAllPlayersLoaded.
                if (this.isReadyToStart)
                {
                    this.RestartCountDown.Start();
                    this.isAllPlayersLoaded = true;
                }
                else
                {
                    this.CheckIfAllNetworkLoaded();
                }
            }
            else
            {
                NetworkSession session = NetworkManager.NetworkSession;

                foreach (LocalNetworkGamer gamer in session.LocalGamers)
                {
                    // The host runs the local state machine and sends the state reliably whenever
                    // it differs from prevRoundState.
                    if (gamer.IsHost)
                    {
                        UpdateRoundState();
                        if (this.prevRoundState != roundState)
                        {
                            PacketWriter packetWriter = NetworkManager.PacketWriter;
                            NetworkedPlayerInGame localPlayer = gamer.Tag as NetworkedPlayerInGame;

                            localPlayer.roundState = roundState;

                            PacketProcessor.WritePacket(PacketHeader.WorldState, packetWriter, localPlayer);
                            gamer.SendData(packetWriter, SendDataOptions.Reliable);

                            // On Reset the host picks new spawn points, spawns only its own
                            // character directly and sends every position. ResetLevel does no
                            // spawning in networked games, so these packets are what place the
                            // characters.
                            if (roundState == RoundState.Reset)
                            {
                                platformManager.ResetSpawnSequence();
                                foreach (AbstractCharacter character in CharacterManager.characters)
                                {
                                    Vector2 spawnPoint = platformManager.GetRandomSpawn();
                                    if (character.playerIndex == localPlayer.playerIndex)
                                    {
                                        character.Spawn(spawnPoint);
                                    }
                                    localPlayer.spawnPackets.Push(new SpawnInfoPacket(character.playerIndex, spawnPoint));
                                }
                                PacketProcessor.WritePacket(PacketHeader.SpawnInfo, packetWriter, localPlayer);
                                gamer.SendData(packetWriter, SendDataOptions.Reliable);
                            }
                        }
                    }
                }

                foreach (NetworkGamer gamer in session.RemoteGamers)
                {
                    // Clients copy the host's state, except that a local Ended is kept while the
                    // host still reports Playing.
                    if (gamer.IsHost)
                    {
                        prevRoundState = roundState;
                        NetworkedPlayerInGame host = gamer.Tag as NetworkedPlayerInGame;
                        if (host.roundState != RoundState.Playing || roundState != RoundState.Ended)
                        {
                            roundState = host.roundState;
                        }
                        // A host Countdown right after a local Ended means the host has already
                        // reset. It is turned into Reset so this machine runs its own reset too.
                        if (prevRoundState == RoundState.Ended && roundState == RoundState.Countdown)
                        {
                            roundState = RoundState.Reset;
                        }

                        switch (roundState)
                        {
                            case RoundState.Countdown:
                                UpdateCountDown();
                                break;
                            case RoundState.Reset:
                                break;
                        }

                        if (prevRoundState != roundState)
                        {
                            // The step from Ended to Reset runs UpdateRoundState once. In its
                            // Reset case that either ends the game or calls ResetLevel, which
                            // moves the state to Countdown.
                            if (roundState == RoundState.Reset && prevRoundState == RoundState.Ended)
                            {
                                UpdateRoundState();
                            }
                            else if (roundState == RoundState.GameOver)
                            {
                                // The joiner skips the Ended case, so it takes the host's winner by kills here.
                                SetWinnerByKills();
                                UpdateRoundState();
                            }
                        }

                        // The host's spawn packets are applied while resetting or counting down.
                        if (roundState == RoundState.Reset || roundState == RoundState.Countdown)
                        {
                            UpdatePlayerSpawns(host);
                        }
                    }
                }
            }

            IsPaused = roundState != RoundState.Playing || Guide.IsVisible;
        }

        private void CheckIfAllNetworkLoaded()
        {
            NetworkSession session = NetworkManager.NetworkSession;
            // Each local gamer announces once that it has loaded. The session counts as ready only
            // when every gamer, local or remote, has IsLoaded set, so 3 of 4 loaded keeps waiting.
            foreach (LocalNetworkGamer gamer in session.LocalGamers)
            {
                UpdateLocalGamer(gamer);
            }

            int readyCount = 0;

            foreach (NetworkGamer gamer in session.AllGamers)
            {
                NetworkedPlayerInGame gamerInGame = gamer.Tag as NetworkedPlayerInGame;
                if (gamerInGame.IsLoaded == true)
                {
                    readyCount++;
                }

                if (readyCount == session.AllGamers.Count)
                {
                    this.isReadyToStart = true;
                }
            }

        }

        private void UpdateLocalGamer(LocalNetworkGamer gamer)
        {
            PacketWriter packetWriter = NetworkManager.PacketWriter;
            NetworkedPlayerInGame localPlayer = gamer.Tag as NetworkedPlayerInGame;

            // The flag guards the send, so each gamer sends the LoadingState packet once.
            if (!localPlayer.IsLoaded)
            {
                localPlayer.IsLoaded = true;

                PacketProcessor.WritePacket(PacketHeader.LoadingState, packetWriter, localPlayer);
                gamer.SendData(packetWriter, SendDataOptions.Reliable);
            }
        }

        private void UpdatePlayerSpawns(NetworkedPlayerInGame host)
        {
            Stack<SpawnInfoPacket> sInfoPackets = host.spawnPackets;

            // Empties the host's spawn stack newest-first and moves the character whose player
            // index matches each packet. Packets that match no character are dropped.
            while(host.spawnPackets.Count > 0)
            {
                SpawnInfoPacket packet = sInfoPackets.Pop();
                foreach (AbstractCharacter character in CharacterManager.characters)
                {
                    int playerNum = packet.playerNum;
                    if ((int) character.playerIndex == playerNum)
                    {
                        character.Spawn(packet.spawnPos);
                        break;
                    }
                }
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch batch)
        {
            // Elapsed time is doubled as in Update, so drawing is given the same step as the
            // simulation.
            gameTime = new GameTime(gameTime.TotalGameTime, new TimeSpan(gameTime.ElapsedGameTime.Ticks * 2), gameTime.IsRunningSlowly);

            // Which draw call falls before StopDeferredStartLighting, between it and StopDrawing,
            // or after StopDrawing decides the graphics pass it belongs to.
            Game1.graphics.StartDrawing(gameTime, cameraManager);

            characterManager.Draw(true);
            platformManager.Draw();
            projectileManager.Draw(true);

            Game1.graphics.StopDeferredStartLighting();

            characterManager.Draw(true);
            // The profile sections time the second platform draw and the projectile draw for the
            // FPS counter.
            int profile = FpsCounter.StartProfile(new Color(1f, 0.5f, 0.5f), "Draw Platforms", ProfileType.DRAW);
            platformManager.Draw();

            FpsCounter.EndProfile(profile);

            profile = FpsCounter.StartProfile(new Color(0.5f, 0.5f, 1f), "Draw Projectiles", ProfileType.DRAW);
            projectileManager.Draw(true);

            FpsCounter.EndProfile(profile);

            projectileManager.Draw(false);

            Game1.graphics.StopDrawing();
            characterManager.Draw(false);

            // The viewport is reset before the 2D round text and the overlay are drawn.
            IndependentResolutionRendering.Resolution.ResetViewport();
            DrawRoundState(batch);

            platformManager.DrawMapRectangle();
        }

        public void DrawRoundState(SpriteBatch spriteBatch)
        {
            // The waiting message shows until every networked gamer has loaded.
            if (isNetworkedGame && !isAllPlayersLoaded)
            {
                spriteBatch.DrawString(Game1.inGameFont, "Waiting for other players...",
                    Game1.ScreenCenter / 2, Color.White);
            }

            switch (roundState)
            {
                case RoundState.Countdown:

                    Game1.font.DrawString(spriteBatch, countDown, Game1.ScreenCenter,
                        0.9f, BitmapFont.Justification.CENTER, Color.White);
                    break;
            }
            // The round number or the time-attack clock is centred horizontally at the heads-up
            // buffer's height.
            Vector2 roundStart = new Vector2(Game1.ScreenWidth / 2, GameScreens.PlayerHeadsUp.buffer.Y);
            if (gametype.Equals(GameType.Deathmatch))
            {
                Game1.font.DrawString(spriteBatch, "Round " + currentRound, roundStart, 0.6f, BitmapFont.Justification.CENTER, Color.White);
            }
            else if(gametype.Equals(GameType.TimeAttack))
            {
                TimeSpan timeLeft = TimeAttackMax - ElapsedTime;
                // Shows minutes and zero-padded seconds, so 65 seconds left gives "1:05".
                // TimeSpan.Minutes leaves out whole hours.
                String timeout = timeLeft.Minutes + ":" + (timeLeft.Seconds < 10 ? "0" : "") + timeLeft.Seconds;

                Game1.font.DrawString(spriteBatch, timeout, roundStart, 0.6f, BitmapFont.Justification.CENTER, Color.White);
            }

                // The round-end border is tinted by the winner's character class, or white on a
                // draw, and drawn centred on the screen.
                if (roundState == RoundState.Ended)
                {
                    if (winner == -1)
                        roundEndOverlayColor = Color.White;
                    else if (CharacterManager.characters[winner] is Caleo)
                        roundEndOverlayColor = Color.Red;
                    else if (CharacterManager.characters[winner] is Vitreus)
                        roundEndOverlayColor = Color.Blue;
                    else if (CharacterManager.characters[winner] is Tera)
                        roundEndOverlayColor = Color.Yellow;
                    else if (CharacterManager.characters[winner] is Nox)
                        roundEndOverlayColor = Color.Gray;
                    spriteBatch.Draw(roundEndOverlay, new Vector2(Game1.ScreenWidth, Game1.ScreenHeight) / 2, null,
                        roundEndOverlayColor, 0, new Vector2(roundEndOverlay.Width, roundEndOverlay.Height) / 2, 1, SpriteEffects.None, .3f);
                }
        }

        public void HandleCharacterProjectileCollision(AbstractCharacter player, AbstractProjectile projectile)
        {
            // The projectile is removed before the hit is applied.
            projectileManager.RemoveProjectile(projectile);
            player.TakeHit(projectile);
        }

        public void HandleShieldProjectileCollision(AbstractCharacter player, AbstractProjectile projectile)
        {
            if (player is Tera && player.isBlocking) //reflect reflect reflect
            {
                // Finds the list index of the character whose player index fired the projectile.
                // That character is passed to Tera's own projectile manager along with the
                // incoming projectile's position and Tera's position.
                int index = 0;
                for (index = 0; index < CharacterManager.characters.Count; index++)
                {
                    if (CharacterManager.characters[index].playerIndex == projectile.playerIndex)
                    {
                        break;
                    }
                }

                ((Tera)player).projectileManager.AddProjectile(CharacterManager.characters[index],
                    projectile.collider.Position, player.collider.Position);

                player.powerOfTurboCharge += 1; //giving some stuff to the shield for reflecting a projectile
            }
            if (!(player is Vitreus)) //everyone but vitreus cares about the projectile hitting them (Vitreus just eats the stack of shield);
            {
                projectileManager.RemoveProjectile(projectile);
            }  
           // Turbo charge comes off shield points one for one, so a charge of 3 on 10 points
           // leaves 7. That projectile then deals no normal hit.
           if(projectile.turboCharge > 0) //ok, so something with a super turbo charged projectile happened, we need to eat that stack of shields, lets get it
           {
               player.shieldPoints -= projectile.turboCharge;
               projectile.turboCharge = 0; //make sure to reset it
               
           }
            else //normally we want to take the normal hit (only this path happens with vitreus when there is no damage)
           {
               player.TakeHit(projectile);
           }
        }

        public void HandleCharacterCharacterCollision(AbstractCharacter c1, AbstractCharacter c2)
        {
        }

        public void HandleProjectileProjectileCollision(AbstractProjectile p1, AbstractProjectile p2)
        {
            projectileManager.HandleCollision(p1, p2);
        }

        public void HandleProjectilePlatformCollision(AbstractProjectile projectile, Platform platform)
        {
            // Each platform hit slows the projectile by SpeedReduction, but not below MinSpeed.
            // With current 10, min 4 and reduction 8, the speed drops to 2 and is clamped to 4.
            if (projectile.CurrentSpeed > projectile.MinSpeed)
            {
                projectile.CurrentSpeed -= projectile.SpeedReduction;
                if (projectile.CurrentSpeed < projectile.MinSpeed)
                {
                    projectile.CurrentSpeed = projectile.MinSpeed;
                }

            }

            // When Hit returns true, every character within the platform's ExplosionRadius is
            // stunned for the configured StunDuration.
            if (platform.Hit())
            {
                List<AbstractCharacter> stunned = physicsManager.IntersectCharactersInRadius(platform.Collider.Position, platform.ExplosionRadius);
                foreach (AbstractCharacter ac in stunned)
                {
                    ac.Stun(Config.GetValue("StunDuration"));
                }
            }

            // Only exploding platforms remove the projectile; other platforms let it go on at the
            // reduced speed.
            if (platform.Explodes)
            {
                projectileManager.RemoveProjectile(projectile);
            }
        }

        public String WinString()
        {
            // The 0-based winner is shown 1-based, so 0 gives "Player 1 Wins!"; -1 gives a draw.
            String winString = "Player " + (winner + 1) + " Wins!"; 
            if (winner == -1) 
            {
                winString = "It's a draw!";
            }
            return winString;
        }
        public void ResetLevel()
        {
            // The round is incremented first, so the Deathmatch check in UpdateRoundState sees the
            // new round number at the next round end.
            currentRound++;
            projectileManager.Reset();
            characterManager.Reset();
            cameraManager.Reset(this, EventArgs.Empty);
            
            // Local games respawn everyone here; in networked games the positions arrive in the
            // host's spawn packets.
            if (!isNetworkedGame)
            {
                platformManager.ResetSpawnSequence();
                for (int i = 0; i < CharacterManager.characters.Count; i++)
                {
                    CharacterManager.characters[i].Spawn(platformManager.GetRandomSpawn());
                }
            }

            prevRoundState = this.roundState;
            roundState = RoundState.Countdown;
            // Zeroes the time left from the previous countdown, so the new one starts at "3".
            RestartCountDown.Reset();
            RestartCountDown.Start();
        }

        /// <summary>
        /// Sets winner directly; RoundOverEventHandler and SetWinnerByKills can later overwrite it.
        /// </summary>
        public void setWinner(int winner)
        {
            this.winner = winner;
        }
    }
}
