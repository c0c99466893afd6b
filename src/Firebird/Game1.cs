using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Talmevik;
using Firebird.GameScreens;
using IndependentResolutionRendering;
using Microsoft.Xna.Framework.Input;
using System.Diagnostics;
using System.Threading;
using FarseerPhysics.Dynamics;
using FarseerPhysics;
using FarseerPhysics.Factories;
using SkinnedModel;

namespace Firebird
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        // If this flag is set to true, game assumes running on the final release build and will disable
        // extra operations that are only required for editors or development.
        public const bool finalize = false;

        // show a helpful overlay of model bounding boxes and spellwall physics bounding boxes when true
        public const bool debug_boundingboxes = false;

        // limits framerate to 65 fps max
        const double frameLimit = 65;

        public static GraphicsDeviceManager graphicsDeviceManager;
        public static GraphicsManager graphics;
        public static ScreenManager screenManager;
        public static ContentManager content;
        public static SpriteFont debugFont;
        public static SpriteFont inGameFont;
        public static System.Random random;
        public static Dictionary<Buttons, Texture2D> buttonImages;
        public static BitmapFont font;

        public static Game1 instance;

        private Stopwatch frameStopwatch;

        public static bool IsTrialMode { get { return Guide.IsTrialMode; } }

        public static int ScreenWidth { get { return 1440; } }
        public static int ScreenHeight { get { return 1080; } }
        public static Vector2 ScreenCenter { get { return new Vector2(ScreenWidth, ScreenHeight) / 2f; } }

        public static bool HackyExit = false;
        public static bool NetworkFailed = false;

        // 1x1 Texture always White
        public static Texture2D white;
 
        // gamer services component.
        GamerServicesComponent gamerServicesComp;
        
        public Game1()
        {
            this.IsFixedTimeStep = false;
            instance = this;
			DebugLog.WriteLine("Game1 ctor (Begin)");

            graphicsDeviceManager = new GraphicsDeviceManager(this);
            graphics = new HiDefGraphicsManager(graphicsDeviceManager, Content);

            screenManager = new ScreenManager(this);
            Components.Add(screenManager);

            // This component is required to enable gamer services features.
            gamerServicesComp = new GamerServicesComponent(this);
            Components.Add(gamerServicesComp);

            Content.RootDirectory = "Content";
            content = Content;
            random = new System.Random();
            IsMouseVisible = false;

            buttonImages = new Dictionary<Buttons,Texture2D>();

            frameStopwatch = new Stopwatch();
			DebugLog.WriteLine("Game1 ctor (End)");
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
			DebugLog.WriteLine("Game1 init (Start)");
            base.Initialize();
			DebugLog.WriteLine("Components initialized");

            Config.LoadConfig("config.dat");
			DebugLog.WriteLine("Config loaded");
            
            screenManager.AddScreen(new MainMenu(), null);
            screenManager.AddScreen(new Splash(), null);

			DebugLog.WriteLine("Game1 init (End)");
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
	        graphics.LoadGraphics(1280, 720);
            debugFont = Content.Load<SpriteFont>("debugfont");
            inGameFont = Content.Load<SpriteFont>("Menu/inGameFont");
			
            FpsCounter.Init(GraphicsDevice, debugFont);

            buttonImages.Add(Buttons.X, Content.Load<Texture2D>("Menu/Generic/x"));
            buttonImages.Add(Buttons.Y, Content.Load<Texture2D>("Menu/Generic/y"));
            buttonImages.Add(Buttons.A, Content.Load<Texture2D>("Menu/Generic/a"));
            buttonImages.Add(Buttons.B, Content.Load<Texture2D>("Menu/Generic/b"));

            white = new Texture2D(GraphicsDevice, 1, 1);
            white.SetData(new Color[] {Color.White});
            
            font = new BitmapFont("Font", true);
            font.LoadContent(Content);

			DebugLog.WriteLine("Content loaded");
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            try
            {
                UpdateGame(gameTime);
            }
            catch (Exception e)
            {
                DebugLog.Write(e);
            }
        }

        private void UpdateGame(GameTime gameTime)
        {
            frameStopwatch.Reset();
            frameStopwatch.Start();
            
            if (HackyExit)
                Exit();

            int p = FpsCounter.StartProfile(new Color(0.7f, 0.7f, 0.7f), "Other Update", ProfileType.ALLUPDATE);
            MusicManager.Update(gameTime);
            base.Update(gameTime);

            if (graphics.Device.GraphicsProfile != GraphicsProfile.Reach)
            {
                ParticleManager.Update(gameTime);
            }
            FpsCounter.EndProfile(p);
         }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
			try
			{
            	DrawGame(gameTime);
			}
			catch (Exception e)
			{
				// logged and dropped, so the game carries on with the next frame
				DebugLog.Write(e);
			}
        }

        private void DrawGame(GameTime gameTime)
        {
            Resolution.BeginDraw();
            
            base.Draw(gameTime);

            FpsCounter.Draw();
            FpsCounter.Hit(gameTime);

            // try to limit framerate to frameLimit
            frameStopwatch.Stop();
            double frameLimitWaitInSeconds = Math.Max(0, 1.0 / frameLimit - frameStopwatch.Elapsed.TotalSeconds);
            if (frameLimitWaitInSeconds > 0)
            {
                Thread.Sleep((int)(1000 * frameLimitWaitInSeconds));
            }
        }
    }
}
