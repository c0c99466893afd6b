/*
 * Lets the player choose an online match's map, rounds to win and password, then writes them into
 * the screen directly beneath it. Menu and left/right input move a selection frame between five
 * fixed positions. Selecting an entry opens a level-select screen, opens the on-screen keyboard,
 * cancels, or confirms. The keyboard is asynchronous: ChangePassword stores the pending result,
 * and Update collects it once it completes. ConfirmCreate copies the settings into the
 * OnlineMainScreen's session properties and closes this screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Talmevik;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Firebird.GameScreens.SelectionParts;
using Microsoft.Xna.Framework.Net;

namespace Firebird.GameScreens
{
    class OnlineMatchConfig : GameScreen
    {
        //Game setup
        public int RoundsToWin;
        /// <summary>
        /// Draw uses this to index LevelSelectRectangleGrid.MapNames, so it must stay within that
        /// array's bounds.
        /// </summary>
        public int MapIndex;
        public string password;

        //Menu
        int currentMenuOption;
        /// <summary>
        /// Frame positions indexed by currentMenuOption: 0 map, 1 rounds, 2 password, 3 cancel, 4
        /// confirm. Cancel and confirm share a row, which is why left and right move between 3 and
        /// 4.
        /// </summary>
        Vector2[] options;

        //GUI positions
        Vector2 roundCountPos, passwordPosition;
        
        //Content
        Texture2D menu;
        Texture2D selectionFrame;

        //Map Select
        List<Texture2D> levelImages; 

        //Keyboard
        IAsyncResult KeyboardResult; 

        public OnlineMatchConfig()
        {
            MapIndex = 0;
            RoundsToWin = 3;
            password = "";
            options = new Vector2[5];
            options[0] = new Vector2(350, 390);
            options[1] = new Vector2(350, 510);
            roundCountPos = new Vector2(818, 570);
            options[2] = new Vector2(350, 640);
            passwordPosition = new Vector2(650, 700);
            options[3] = new Vector2(350, 780);
            options[4] = new Vector2(700, 780);

        }

        public override void LoadContent()
        {
            Talmevik.InputState.LockMouse = true;
            menu = Game1.content.Load<Texture2D>("Menu/Networking/NetworkingUI-CreateMatchUI");
            selectionFrame = Game1.content.Load<Texture2D>("Menu/Networking/NetworkingUI-SmallFrame");

            currentMenuOption = 0;

            //Levels
            levelImages = new List<Texture2D>();
            for (int i = 0; i < LevelSelectRectangleGrid.MapNames.Length; i++)
            {
                levelImages.Add(Game1.content.Load<Texture2D>("Menu\\Level\\selectRectangle"));
            }
            
            base.LoadContent();
        }

        public override void HandleInput(InputState input)
        {
            // Option 1 (rounds) has no select action; it is changed with left and right instead.
            if (input.IsMenuSelect(null))
            {
                switch (currentMenuOption)
                {
                    case 0://Map
                        ChangeMap();
                        break;
                    case 2://Password
                        ChangePassword();
                        break;
                    case 3://Cancel
                        CancelCreate();
                        break;
                    case 4://Confirm
                        ConfirmCreate();
                        break;
                }
            }

            if (input.IsMenuDown(null))
            {
                // Can step past 4 for a moment; the clamp after the input checks pulls it back.
                currentMenuOption += 1;
            }

            if (input.IsMenuUp(null))
            {
                // Moving up from confirm first treats it as cancel, so both 4 and 3 go up to 2.
                // For example, 4 becomes 3 and then 2.
                if (currentMenuOption == 4)
                {
                    currentMenuOption = 3;
                }
                currentMenuOption -= 1;
            }

            if (input.IsMenuRight(null))
            {
                if (currentMenuOption == 1)
                {
                    RoundsToWin += 1;
                }
                else if (currentMenuOption == 3)
                {
                    currentMenuOption += 1;
                }
            }

            if (input.IsMenuLeft(null))
            {
                if (currentMenuOption == 1)
                {
                    RoundsToWin -= 1;
                }
                else if (currentMenuOption == 4)
                {
                    currentMenuOption -= 1;
                }
            }

            // Keeps RoundsToWin within 1..10 and the option within 0..4, so
            // options[currentMenuOption] in Draw never goes out of range.
            RoundsToWin = Microsoft.Xna.Framework.MathHelper.Clamp(RoundsToWin, 1, 10);
            currentMenuOption = Microsoft.Xna.Framework.MathHelper.Clamp(currentMenuOption, 0, 4);

            base.HandleInput(input);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (KeyboardResult != null && KeyboardResult.IsCompleted)
            {
                // A null result, such as a cancelled keyboard, keeps the previous password;
                // clearing KeyboardResult stops the result from being read twice.
                password = Guide.EndShowKeyboardInput(KeyboardResult) ?? password;
                KeyboardResult = null;
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        
        public override void Draw(GameTime gameTime)
        {
            string text = "Map Name:" +
                    LevelSelectRectangleGrid.MapNames[MapIndex] + 
                    "\nRounds to Win: " + RoundsToWin +
                    "\nPassword: " + password +
                    "\n(Press ENTER/START) to confirm. \n(Press B/Esc) to cancel.";

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            
            // Centres the menu texture by subtracting half its size from the screen centre.
            spriteBatch.Draw(menu, (new Vector2(Game1.ScreenWidth, Game1.ScreenHeight) / 2) - (new Vector2(menu.Width, menu.Height) / 2), Color.White);
            spriteBatch.Draw(selectionFrame, options[currentMenuOption], Color.White); 
            spriteBatch.DrawString(Game1.debugFont, " " + RoundsToWin, roundCountPos, Color.White);
            spriteBatch.DrawString(Game1.debugFont, password, passwordPosition, Color.White);

            base.Draw(gameTime);
        }

        #region Methods

        public void ChangeMap()
        {
            ScreenManager.AddScreen(new LevelSelect(), ControllingPlayer);
        }

        public void ChangePassword()
        {
            // Does nothing while the Guide is already visible, so only one keyboard request is
            // pending at a time.
            if (!Guide.IsVisible)
            {
                string title = "Password";
                string description = "Change the room's password";
                string defaultEntry = password;

                // ControllingPlayer must be set, because .Value is read from it; the current
                // password is offered as the default text.
                KeyboardResult = Guide.BeginShowKeyboardInput(ControllingPlayer.Value, title, description, defaultEntry, null, null);
            }
        }

        public void ConfirmCreate()
        {
            GameScreen[] screenList = Game1.screenManager.GetScreens();
            // Expects the screen second from the top of the stack, just beneath this one, to be an
            // OnlineMainScreen; the cast throws otherwise.
            OnlineMainScreen main = (OnlineMainScreen)screenList[screenList.Length - 2];
            
            main.sessionProperties = new NetworkSessionProperties();
            main.sessionProperties[(int)SessionProperty.MapNum] = MapIndex;
            main.sessionProperties[(int)SessionProperty.NumberOfRounds] = RoundsToWin;
            // Session properties carry only a 0/1 flag for whether a password exists, while the
            // password text itself is kept on main.Password.
            main.sessionProperties[(int)SessionProperty.Passworded] = string.IsNullOrEmpty(password) ? 0 : 1;
            main.Password = password;

            ExitScreen();
        }

        public void CancelCreate()
        {
            ExitScreen();
        }

        #endregion
    }
}
