/*
 * Runs a match. The constructor stores the level file, player selections and options. LoadContent
 * builds the static LevelManager and one heads-up display per character. Update advances both
 * while the screen is focused and uncovered. Draw renders the level and the heads-up displays
 * while a thread-pool work item steps physics in parallel; it then blocks on a ManualResetEvent
 * until that step signals and applies the physics manager's serial responses on the calling
 * thread. Pausing pushes a PauseScreen whose exit event is wired to ExitScreen, which clears the
 * lights, heads-up displays and network game before the screen is removed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Talmevik;
using Microsoft.Xna.Framework.Graphics;

namespace Firebird.GameScreens
{
    class IngameScreen : GameScreen
    {
        /// <summary>
        /// Static and replaced by each LoadContent; the physics work item reads the current level
        /// through this field.
        /// </summary>
        public static LevelManager levelManager;
        private Texture2D greenCheck, redX;
        private Texture2D gameOverBackground;
        public float zDepth;

        private string levelFileName;
        private List<PlayerSelection> players;
        private MatchOptions options;

        /// <summary>
        /// Shared by all instances. ExitScreen clears it, so a later match starts with an empty
        /// list.
        /// </summary>
        public static List<PlayerHeadsUp> headsUp = new List<PlayerHeadsUp>();

        public int PlayerCount { get { return 4; } }

        public IngameScreen (String levelFileName, List<PlayerSelection> players, MatchOptions options) {
            this.levelFileName = levelFileName;
            this.players = players;
            this.options = options;
            InputState.LockMouse = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            // A zero off time makes the base ExitScreen remove the screen immediately.
            TransitionOffTime = TimeSpan.FromSeconds(0.0);
        }

        public override void UnloadContent() {
            levelManager.UnloadLevel();
        }
        public override void ExitScreen() {
            MusicManager.ClearVoice();
            InputState.LockMouse = false;

            Game1.graphics.RemoveAllLights();
            ParticleManager.cameraManager = null;
            headsUp.Clear();
            

            if (NetworkManager.IsNetworkActive)
            {
                NetworkManager.NetworkSession.EndGame();
            }

            base.ExitScreen();
        }

        /// <summary>
        /// The level manager must exist before zDepth is read from its camera.
        /// </summary>
        public override void LoadContent() {
            levelManager = new LevelManager(levelFileName, players, options);
            Game1.graphics.RefreshModelList();
            
            greenCheck = Game1.content.Load<Texture2D>("Menu/greenCheck");
            redX = Game1.content.Load<Texture2D>("Menu/redX");
            gameOverBackground = Game1.content.Load<Texture2D>("Menu/GameOverBackground");
            
            zDepth = levelManager.cameraManager.Position.Z;

            PlayerHeadsUp p;
            foreach (AbstractCharacter c in CharacterManager.characters) {
                p = new PlayerHeadsUp(c, Game1.inGameFont, options.Mode);
                p.LoadContent();
                headsUp.Add(p);
            }

            PlayerHeadsUp.LoadContentStatic();

            levelManager.LoadContent();
        }

        public override void HandleInput(InputState input) {
            // Local pause requests are checked only when no network session is active. Each
            // character whose control method asks to pause opens the pause screen for its
            // controlling player.
            if (!NetworkManager.IsNetworkActive) {
                foreach (AbstractCharacter c in CharacterManager.characters) {
                    if (c.ControlMethod.DoPause) {
                        PlayerPause(c.controllingPlayer);
                    }
                }
            }
            levelManager.HandleInput(input);
            base.HandleInput(input);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
            // When another screen has focus or lies on top, such as the pause screen, the level
            // and displays freeze while the base class still runs the transition.
            if (!otherScreenHasFocus && !coveredByOtherScreen) {
                levelManager.Update(gameTime);
                foreach (PlayerHeadsUp h in headsUp) {
                    if (h != null) h.Update(gameTime);
                }
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public void TogglePause(PlayerIndex player) {
        }

        public override void Draw(GameTime gameTime) {

            Color color = new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha);

            if (color.A != 255)
                return;
            lastElapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds*2;
            // A new, unsignalled event is made every frame, and the work item sets it once the
            // physics step has finished.
            waitForPhysics = new WaitHandle[1];
            waitForPhysics[0] = new ManualResetEvent(false);
            
            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadStepPhysics));

            // The shared batch is ended so the cooldown pies are rendered outside it. It is then
            // begun again with the resolution transform for the level and the heads-up displays.
            ScreenManager.SpriteBatch.End();

            RenderTarget2D[] augmentRenderTargets = new RenderTarget2D[headsUp.Count];
            float[] proportions = new float[headsUp.Count];

            for (int i = 0; i < headsUp.Count; i++) {
                augmentRenderTargets[i] = headsUp[i].GetPieCooldownInfo(out proportions[i]);
            }

            Game1.graphics.RenderAugmentCooldowns(augmentRenderTargets, proportions);

            ScreenManager.SpriteBatch.Begin(SpriteSortMode.Deferred,
                BlendState.NonPremultiplied, null, null, null, null, IndependentResolutionRendering.Resolution.getTransformationMatrix());

            levelManager.Draw(gameTime, ScreenManager.SpriteBatch);

            int profileHeadsUp = FpsCounter.StartProfile(Color.Orange, "HUD", ProfileType.DRAW);

            foreach (PlayerHeadsUp h in headsUp) {
                h.Draw(ScreenManager.SpriteBatch, levelManager.cameraManager);
            }

            FpsCounter.EndProfile(profileHeadsUp);
            // Physics responses are applied only after the worker has signalled, so they run on
            // this thread and never overlap the step.
            WaitHandle.WaitAll(waitForPhysics);
            waitForPhysics[0].Dispose();
            levelManager.physicsManager.SerialResponses();
        }
        float lastElapsedSeconds;
        WaitHandle[] waitForPhysics;
        /// <summary>
        /// The event is set on every path, including a skipped step, because Draw waits on it
        /// unconditionally.
        /// </summary>
        private void ThreadStepPhysics(Object threadContext) {
            // Physics does not advance while the level is paused or while another screen is on top
            // of the stack.
            if(!levelManager.IsPaused && Game1.screenManager.Peek() is IngameScreen)
             levelManager.physicsManager.Update(lastElapsedSeconds);

            ((ManualResetEvent)waitForPhysics[0]).Set();    
        }

        public void PlayerPause(PlayerIndex? index)
        {
            // Returns early when a pause screen is already on top, so repeated pause requests open
            // only one.
            if (Game1.screenManager.Peek() is PauseScreen)
                return;
            PauseScreen pause = new PauseScreen();
            // Quitting from the pause screen runs this screen's ExitScreen teardown.
            pause.ExitInGame += new PauseScreen.ExitInGameEvent(ExitScreen);
            ScreenManager.AddScreen(pause, index);
        }
    }
}
