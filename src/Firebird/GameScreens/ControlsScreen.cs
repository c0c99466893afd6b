/*
 * Shows a full-screen controls image as an overlay that fades in and out over half a second each
 * way. It closes when the controlling player presses pause or cancel. Draw works in two
 * sprite-batch passes. The first darkens the whole back buffer in full-viewport space. The second
 * draws the image centred in the scaled virtual resolution, and only once the backdrop is nearly
 * dark.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Talmevik;

namespace Firebird.GameScreens {
    class ControlsScreen : GameScreen {
        /*--CONSTRUCTOR--*/
        public ControlsScreen() {
            TransitionOnTime = TimeSpan.FromSeconds ( 0.5 );
            TransitionOffTime = TimeSpan.FromSeconds ( 0.5 );
            // Loads the textures at construction, so the screen can draw as soon as it is created.
            LoadContent();
        }


        /*--LOAD CONTENT--*/
        public override void LoadContent() {
            controls = Game1.content.Load<Texture2D>("Menu/ControlsScreen/Controls");
            font = Game1.content.Load<SpriteFont>("Menu/inGameFont");
        }
        /*--INPUT--*/
        public override void HandleInput(InputState input) {
            if (input.IsPauseGame(ControllingPlayer) || input.IsMenuCancel(ControllingPlayer)) {
                ExitScreen();
            }
        }
        /*--UPDATE--*/
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        /*--DRAW--*/
        public override void Draw(GameTime gameTime) {
            SpriteBatch sBatch = ScreenManager.SpriteBatch;
            // Draw ends the sprite batch it was handed before it switches the viewport. It then
            // leaves its own batch begun for the caller to end.
            sBatch.End();
            IndependentResolutionRendering.Resolution.FullViewport();
            sBatch.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied);

            // The overlay's alpha is TransitionAlpha doubled and capped at 1, so it is fully dark
            // halfway through the fade. At a TransitionAlpha of 0.3 the overlay's alpha is 0.6.
            sBatch.Draw(Game1.white, new Rectangle(0, 0, Game1.graphics.Device.PresentationParameters.BackBufferWidth, 
                Game1.graphics.Device.PresentationParameters.BackBufferHeight), new 
                Color(0, 0, 0, Math.Min(1f, TransitionAlpha * 2)));

            sBatch.End();
            IndependentResolutionRendering.Resolution.ResetViewport();
            sBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null,
                            IndependentResolutionRendering.Resolution.getTransformationMatrix());

            // The image's alpha is (TransitionAlpha - 0.5) * 2, floored at 0. At 0.75 it is 0.5,
            // and at 0.5 or below it is invisible. The origin at half the texture size centres the
            // image on the screen midpoint.
            sBatch.Draw(controls, new Vector2(Game1.ScreenWidth, Game1.ScreenHeight) / 2, null, new
                       Color(1, 1, 1, Math.Max(0, TransitionAlpha - 0.5f) * 2f), 0 , new Vector2(controls.Width / 2, controls.Height/2), 1,
                       SpriteEffects.None, 0);
        }
        /*MEMBER VARIABLES*/
        SpriteFont font;
        Texture2D controls;
    }
}
