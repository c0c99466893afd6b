/*
 * Moves a red highlight cursor using mouse movement and the first gamepad's left stick.
 * HandleInput stages the motion and Update applies it. The drawn position is clamped to the
 * screen, while the staged position may run up to 200 pixels past each edge.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Talmevik;
namespace Firebird.GameScreens
{
    class SinglePlayerCursor
    {
        Color cursorColor
        {
            get
            {
                return Color.Red;
            }
        }

        // Dimension of the selection grid
        Rectangle selectionRect = new Rectangle(0, 0, 597, 444);

        /// <summary>
        /// Starts at the screen centre; screens hit-test against this value, which Update keeps
        /// within 0 and the screen size.
        /// </summary>
        public Vector2 cursorPos = new Vector2(Game1.ScreenWidth / 2, Game1.ScreenHeight / 2);
        Vector2 nextCursorPos;

        Texture2D playerCursorTexture;

        public SinglePlayerCursor()
        {
            nextCursorPos = cursorPos;

            LoadContent();
        }

        void LoadContent()
        {
            playerCursorTexture = Game1.content.Load<Texture2D>("Menu/HighlightBox");
        }

        public void HandleInput(InputState input)
        {
            nextCursorPos += input.GetMouseMovement();
            // A fully tilted stick adds 10 pixels per call. Y is subtracted because stick up is
            // positive while screen Y grows downward.
            nextCursorPos.X += input.GetStick(PlayerIndex.One, Stick.LEFT).X * 10;
            nextCursorPos.Y -= input.GetStick(PlayerIndex.One, Stick.LEFT).Y * 10;
        }

        public void Update(GameTime gameTime)
        {
            // Copied and clamped on every Update, so input gathered earlier appears here: a staged
            // X of -150 is drawn at 0.
            cursorPos = nextCursorPos;
            cursorPos.X = MathHelper.Clamp(cursorPos.X, 0, Game1.ScreenWidth);
            cursorPos.Y = MathHelper.Clamp(cursorPos.Y, 0, Game1.ScreenHeight);

            // The staged value keeps up to 200 pixels of overshoot, which must be undone before
            // the cursor moves back: from X -150, 150 pixels of rightward motion still draws at 0.
            nextCursorPos.X = MathHelper.Clamp(nextCursorPos.X, -200, Game1.ScreenWidth + 200);
            nextCursorPos.Y = MathHelper.Clamp(nextCursorPos.Y, -200, Game1.ScreenHeight + 200);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // An origin of half the texture size centres the box on cursorPos.
            spriteBatch.Draw(playerCursorTexture, cursorPos, null,
                cursorColor, 0f, new Vector2(playerCursorTexture.Width, playerCursorTexture.Height) / 2,
                1.0f, SpriteEffects.None, 0f);
        }
    }
}
