/*
 * Shows a single message as a popup and closes it on pause, cancel or select input. The
 * constructor unlocks the mouse and ExitScreen locks it again, so the mouse stays unlocked only
 * while the popup is open.
 */
using Microsoft.Xna.Framework.Graphics;
using Talmevik;
using Microsoft.Xna.Framework;

namespace Firebird.GameScreens
{
    class DialogScreen : GameScreen
    {
        string message;

        public DialogScreen(string message)
        {
            InputState.LockMouse = false;
            this.message = message;
            IsPopup = true;
        }

        public override void ExitScreen()
        {
            // Locks the mouse again before the base exit runs, undoing the unlock done in the
            // constructor.
            InputState.LockMouse = true;
            base.ExitScreen();
        }

        #region loading and unloading
        public override void LoadContent()
        {
        }
        #endregion

        #region handle input
        public override void HandleInput(InputState input)
        {
            // The three checks are independent, so more than one of them can call ExitScreen in
            // the same frame.
            if (input.IsPauseGame(ControllingPlayer))
            {
                ExitScreen();
            }

            if (input.IsMenuCancel(ControllingPlayer))
            {
                ExitScreen();
            }

            if (input.IsMenuSelect(ControllingPlayer))
            {
                ExitScreen();
            }
        }
        #endregion

        #region updating
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        #endregion

        #region drawing
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Draws the message at the top-left corner, scaled five times from its origin at
            // Vector2.Zero.
            spriteBatch.DrawString(Game1.debugFont,
                message,
                Vector2.Zero,
                Color.Red, 0, Vector2.Zero, 5, SpriteEffects.None, 0);

        }
        #endregion
    }
}
