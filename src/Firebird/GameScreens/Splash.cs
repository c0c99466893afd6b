/*
 * Shows a logo that fades in and out and plays a stinger sound on the first update. The screen
 * leaves by itself after 4.5 seconds, or at once when Start is pressed, and leaving always starts
 * the main menu music. Each Draw closes the shared sprite batch, paints a black layer over the
 * full viewport, then reopens the batch with the resolution transform for the logo and leaves it
 * open.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Talmevik;

namespace Firebird.GameScreens
{
    class Splash : GameScreen
    {
        #region Fields

        Texture2D logo;
        SoundEffect sound;
        TimeSpan ticker;
        TimeSpan tickerMax;
        TimeSpan soundPlay;
        /// <summary>
        /// Makes the stinger play only once, since its time test stays true on every later frame.
        /// </summary>
        bool soundPlayed = false;

        #endregion

        #region Initialization
        public Splash()
        {
            // Total time before the automatic exit; the ticker starts at zero, so this includes
            // the 1-second transition on.
            tickerMax = new TimeSpan(0, 0, 0, 4, 500);
            // Zero delay, so the stinger plays on the very first Update.
            soundPlay = new TimeSpan(0, 0, 0);
            ticker = TimeSpan.Zero;
            TransitionOnTime = new TimeSpan(0, 0, 1);
            TransitionOffTime = new TimeSpan(0, 0, 0, 1, 500);
        }

        /// <summary>
        /// Loads the logo shown by this screen.
        /// </summary>
        public override void LoadContent()
        {
            logo = Game1.content.Load<Texture2D>("talmevik");
        }


        public override void ExitScreen()
        {
            MusicManager.PlayMusic("Audio/Music_MainMenu", true);
            base.ExitScreen();
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Skips the splash screen when Start is pressed.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex index;
            if (input.IsButtonPress(Buttons.Start, null, out index))
            {
                // Start from any player skips the splash, and ExitScreen then starts the menu
                // music.
                ExitScreen();
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            ticker += gameTime.ElapsedGameTime;

            // This will play the stinger soon enough
            if (ticker >= soundPlay && !soundPlayed)
            {
                MusicManager.PlaySound("TFEStinger");
                soundPlayed = true;
            }

            //Autoexit if timer is up. 
            if (ticker >= tickerMax && ScreenState == ScreenState.Active)
            {
                ExitScreen();
            }

        }

        /// <summary>
        /// Draws the splash screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // we use Game1.graphics instead of the preferred settings because we are feeding back the
            // resolution into IndependentResolutionRendering before we init with it -- so the
            // IR settings change before the loading screen, which would then change our resolution
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // End the previous sprite batch
            spriteBatch.End();

            // Begin this one
            IndependentResolutionRendering.Resolution.FullViewport();
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

            // Alpha is TransitionAlpha doubled and capped at 1, so the black layer is fully opaque
            // from half alpha up: 0.3 gives 0.6, and 0.7 gives 1.
            spriteBatch.Draw(Game1.white, new Rectangle(0, 0,
                             Game1.graphics.Device.PresentationParameters.BackBufferWidth,
                             Game1.graphics.Device.PresentationParameters.BackBufferHeight),
                             new Color(0, 0, 0, Math.Min(1f, TransitionAlpha * 2)));
            spriteBatch.End();

            // Do that fade
            IndependentResolutionRendering.Resolution.ResetViewport();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null,
                IndependentResolutionRendering.Resolution.getTransformationMatrix());

            // The logo stays invisible until TransitionAlpha passes 0.5, and its alpha is
            // (TransitionAlpha - 0.5) times 2: 0.75 gives 0.5, so it fades in only after the black
            // layer is solid. Using half the texture size as the origin centres it at 2.5 scale.
            spriteBatch.Draw(logo, new Vector2(Game1.ScreenWidth, Game1.ScreenHeight) / 2, null, new Color(1, 1, 1, Math.Max(0, TransitionAlpha - 0.5f) * 2), 0,
                new Vector2(logo.Width / 2, logo.Height / 2), 2.5f, SpriteEffects.None, 0);
        }

        #endregion
    }
}
