#region File Description
//-----------------------------------------------------------------------------
// File Description: 
// This is a popup screen that is drawn on top of the level's screen
// when the game gets paused. A menu is then drawn on top.
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Talmevik;
#endregion //Using Statements

namespace Firebird.GameScreens
{
    class PauseScreen : GameScreen
    {
        #region Properties
        string[] options;
        int currentOption;
        Texture2D menu;
        Texture2D selectionFrame;
        #endregion

        #region Event Handling
        public delegate void ExitInGameEvent();
        /// <summary>
        /// Occurs when the player decided to exit the game.
        /// </summary>
        public event ExitInGameEvent ExitInGame;
        #endregion Event Handling

        #region Initialization

        public PauseScreen(): base()
        {
            // Frees the mouse for the menu; ExitScreen locks it again.
            InputState.LockMouse = false;
            MusicManager.PlaySound("Pause");

            IsPopup = true;

            // The option order matches the indices handled in HandleInput: 0 resumes, 1 opens
            // options, 2 exits.
            options = new string[3] { "Resume", "Option", "Exit" };

            // Fades in over 0.3 s and closes instantly.
            TransitionOnTime = TimeSpan.FromSeconds(0.3);
            TransitionOffTime = TimeSpan.FromSeconds(0.0);
        }

        public override void ExitScreen()
        {
            InputState.LockMouse = true;

            base.ExitScreen();
        }


        public override void LoadContent()
        {
            selectionFrame = Game1.content.Load<Texture2D>("InGameUI/PauseScreen/MenuUI-Frame");
            menu = Game1.content.Load<Texture2D>("InGameUI/PauseScreen/MenuUI-InGame");
        }

        #endregion

        #region Updates

        public override void HandleInput(InputState input)
        {
            // Pause, cancel and selecting Resume all simply close the popup.
            if (input.IsPauseGame(ControllingPlayer))
            {
                ExitScreen();
            }

            if (input.IsMenuUp(ControllingPlayer))
            {
                // The selection is clamped to the ends of the list, and the move sound plays only
                // when it actually changed, so pressing up on Resume is silent.
                currentOption--;

                if (currentOption < 0)
                {
                    currentOption = 0;
                }
                else
                {
                    MusicManager.PlaySound("Menu_Move");
                }
            }

            if (input.IsMenuDown(ControllingPlayer))
            {
                currentOption++;

                if (currentOption > options.Length - 1)
                {
                    currentOption = options.Length - 1;
                }
                else
                {
                    MusicManager.PlaySound("Menu_Move");
                }
            }

            // This would be a case of someone pressing back while in the game so I expect it to resume.
            if (input.IsMenuCancel(ControllingPlayer))
            {
                ExitScreen();
            }

            if (input.IsMenuSelect(ControllingPlayer))
            {
                MusicManager.PlaySound("Menu_Select");

                switch (currentOption)
                {
                    // resume
                    case (0):
                        ExitScreen();
                        break;
                    // options
                    case (1):
                        // Options is added as a further screen for the same controlling player,
                        // and the pause screen is not exited.
                        ScreenManager.AddScreen(new OptionsScreen(), ControllingPlayer);
                        break;
                    // back to main menu
                    case (2):
                        // The popup begins exiting before ExitInGame is raised.
                        ExitScreen();
                        ExitInGame();
                        break;
                }

            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Only forwards to GameScreen; the menu has no per-frame logic of its own.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        #endregion

        #region Drawing
        /// <summary>
        /// Draw the pause screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            var spriteBatch = ScreenManager.SpriteBatch;

            // Modifies the brightness of the menu based on screen transitions.
            var transitionColor = new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha);

            // Setting the texture of each menu
            spriteBatch.Draw(menu, new Vector2(Game1.ScreenWidth, Game1.ScreenHeight) / 2, null, transitionColor, 0, new Vector2(menu.Width, menu.Height) / 2, 1, SpriteEffects.None, .003f);
            // The frame is centred horizontally and sits at the menu's top edge plus 156 px per
            // option, less 7: for option 2 it is drawn 305 px below the top of the menu.
            spriteBatch.Draw(selectionFrame, new Vector2(Game1.ScreenWidth / 2, (Game1.ScreenHeight - menu.Height) / 2 + currentOption * 156 - 7), null, transitionColor, 0, new Vector2(selectionFrame.Width, selectionFrame.Height) / 2, 1, SpriteEffects.None, 0f);
        }

        #endregion
    }
}
