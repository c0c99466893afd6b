/*
 * Keeps an ordered list of game screens where the last entry is the top. Each frame it updates
 * them from top to bottom, so only the topmost active screen gets input and screens under a
 * non-popup are told they are covered. It then draws them from bottom to top inside one sprite
 * batch. Adding or removing a screen also loads or unloads that screen's content, and one
 * InputState is updated per frame and shared by all screens.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Firebird;
using Microsoft.Xna.Framework.GamerServices;

namespace Talmevik
{
    public class ScreenManager : DrawableGameComponent
    {
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        private Texture2D blankTexture;

        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        public SpriteFont Font
        {
            get { return font; }
        }

        List<GameScreen> screens = new List<GameScreen>();
        List<GameScreen> screensToUpdate = new List<GameScreen>();

        InputState input = new InputState();

        /// <summary>
        /// Starts false, so screens added before Initialize has run load their content in LoadContent,
        /// once the graphics device is ready.
        /// </summary>
        private bool isInitialized = false;

        private bool traceEnabled;

        public bool TraceEnabled
        {
            get { return traceEnabled; }
            set { traceEnabled = value; }
        }

        public ScreenManager(Game game) : base(game)
        {
        }

        public override void Initialize()
        {
            DebugLog.WriteLine("ScreenManager init (Start)");
            base.Initialize();
            blankTexture = new Texture2D(GraphicsDevice, 1, 1);
            blankTexture.SetData<Color>(new Color[]{ Color.White });
            isInitialized = true;
            DebugLog.WriteLine("ScreenManager init (End)");
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Loads content for screens that were added before the sprite batch existed.
            foreach(GameScreen screen in screens)
                screen.LoadContent();
        }
        protected override void UnloadContent()
        {
            foreach(GameScreen screen in screens)
                screen.UnloadContent();
        }

        public override void Update(GameTime gameTime)
        {

            input.Update(gameTime, Game.IsActive);

            // While the system guide overlay is showing, no screen is updated at all, though input
            // state was still refreshed above.
            if (!Guide.IsVisible)
            {

                if (input.IsToggleFPS(null))
                    FpsCounter.toggled = !FpsCounter.toggled;

                // Screens are copied into a working list so a screen that adds or removes screens
                // during its Update does not disturb this loop.
                screensToUpdate.Clear();

                foreach (GameScreen screen in screens)
                    screensToUpdate.Add(screen);

                // Starts true when the game window is inactive, so no screen handles input then.
                bool otherScreenHasFocus = !Game.IsActive;
                bool coveredByOtherScreen = false;

                while (screensToUpdate.Count > 0)
                {

                    // Taking from the end walks the stack from the top screen down.
                    GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];

                    screensToUpdate.RemoveAt(screensToUpdate.Count - 1);
                    screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                    // For the stack [Gameplay, PauseMenu popup], PauseMenu updates first, takes
                    // input and sets focus to true but leaves covered false, so Gameplay updates
                    // without input and without being covered.
                    if ((screen.ScreenState == ScreenState.TransitionOn ||
                        screen.ScreenState == ScreenState.Active))
                    {
                        if (!otherScreenHasFocus)
                        {
                            screen.HandleInput(input);
                            otherScreenHasFocus = true;
                        }

                        // if this is a popup, let screens behind it update
                        if (!screen.IsPopup)
                            coveredByOtherScreen = true;
                    }
                }
                if (traceEnabled)
                    TraceScreens();
            }
        }

        private void TraceScreens()
        {
            List<string> screenNames = new List<string>();
            foreach (GameScreen screen in screens)
                screenNames.Add(screen.GetType().Name);
            
            // Names are logged bottom to top, in list order.
            DebugLog.WriteLine("Screen Stack: " + string.Join(", ", screenNames.ToArray()));
        }

        public override void Draw(GameTime gameTime)
        {
            int prof = FpsCounter.StartProfile(new Color(.4f, .4f, .4f), "Other Draw", ProfileType.ALLDRAW);

            GraphicsDevice.Clear(Color.Black);

            // Every screen's Draw runs between this Begin and End, with non-premultiplied blending
            // and the resolution-scaling transform.
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, IndependentResolutionRendering.Resolution.getTransformationMatrix());

            // List order means later-added screens draw over earlier ones.
            foreach (GameScreen screen in screens)
            {
                if (screen.ScreenState != ScreenState.Hidden)
                    screen.Draw(gameTime);
            }

            SpriteBatch.End();
            // Particles are drawn after the sprite batch ends, in the full viewport, and are
            // skipped on the Reach graphics profile.
            IndependentResolutionRendering.Resolution.FullViewport();
            if (Game1.graphics.Device.GraphicsProfile != GraphicsProfile.Reach)
                ParticleManager.Draw();
            

            FpsCounter.EndProfile(prof);
        }

        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;

            if (isInitialized)
                screen.LoadContent();
            // Appending makes the new screen the top of the stack for input and drawing.
            screens.Add(screen);
            FpsCounter.EventHit(Color.Blue);
        }
        public void RemoveScreen(GameScreen screen)
        {
            if (isInitialized)
            {
                screen.UnloadContent();
            }

            screens.Remove(screen);
            // Removing it from the working list as well keeps a screen removed during Update from
            // being updated later in the same frame.
            screensToUpdate.Remove(screen);
        }

        public GameScreen Peek()
        {
            // Returns the top screen, or null when no screens are present.
            if (screens.Count > 0)
                return screens[screens.Count - 1];
            return null;
        }
        public GameScreen[] GetScreens()
        {
            // Returns a copy, so callers can add or remove screens while iterating the result.
            return screens.ToArray();
        }
    }
}
