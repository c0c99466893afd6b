using System;
namespace Firebird.GameScreens
{
    #region using
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Talmevik;

    /* There are two types of options; boolean and scale options. Boolean options are any option which
     * can be either true or false (off/on), while Scale options are any option which follows some
     * combination of increasing/decreasing a unit value. Since the procedures are fairly different for
     * dealing with both of these options, there are two private classes to handle them, with an abstract
     * class containing the shared characteristics between them.
     */
    #endregion

    /// <summary>
    /// The options screen is brought up over the top of the main menu
    /// screen, and gives the user a chance to configure the game
    /// in various ways.
    /// </summary>
    class OptionsScreen : GameScreen
    {
        private Option[] options;
        private int currentOption;
        private Texture2D bgTexture;
        private Texture2D selectionFrame;

        public OptionsScreen()
        {}

        public override void LoadContent()
        {
            options = new Option[4];
            options[0] = new BooleanOption("Mute All");
            options[1] = new ScaleOption("Music Volume", 9);
            options[2] = new ScaleOption("Sound Volume", 9);
            options[3] = new BooleanOption("Exit", true);

            ((BooleanOption)options[0]).toggle = MusicManager.IsMuted;
            ((ScaleOption)options[1]).setValue(MusicManager.MusicVolume);
            ((ScaleOption)options[2]).setValue(MusicManager.SoundVolume);
            ((BooleanOption)options[3]).toggleOption();

            bgTexture = Game1.content.Load<Texture2D>("Menu/HighlightBox");
            selectionFrame = Game1.content.Load<Texture2D>("Menu/Networking/NetworkingUI-SmallFrame");
        }

        public override void HandleInput(InputState input)
        {            
            if (input.IsPauseGame(ControllingPlayer))
            {
                ExitScreen();
            }

            if (input.IsMenuUp(ControllingPlayer))
            {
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

            if (input.IsMenuCancel(ControllingPlayer))
            {
                ExitScreen();
            } 
            
            if (input.IsMenuSelect(ControllingPlayer))
            {
                if (options[currentOption] is BooleanOption)
                {
                    MusicManager.PlaySound("Menu_Select");

                    if (currentOption == options.Length - 1)
                    {
                        ExitScreen();
                    }
                    else
                    {
                        ((BooleanOption) options[currentOption]).toggleOption();
                    }
                }
            }

            if (options[currentOption] is ScaleOption)
            {
                if (input.IsMenuRight(ControllingPlayer))
                {
                    ((ScaleOption)options[currentOption]).toggleOption(true);
                }
                else if (input.IsMenuLeft(ControllingPlayer))
                {
                    ((ScaleOption)options[currentOption]).toggleOption(false);
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, 
           bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            var sb = ScreenManager.SpriteBatch;

            DrawBackground(bgTexture, Color.Black);

            Game1.font.DrawString(sb, "OPTIONS", new Vector2(Game1.ScreenWidth/2, 70), 2.0f, BitmapFont.Justification.CENTER, Color.White);

            for (int i = 0; i < options.Length; i++)
            {
                Game1.font.DrawString(sb, options[i].getOption(), new Vector2(Game1.ScreenWidth/6, (i+1)*150+170), 0.6f, BitmapFont.Justification.LEFT, Color.White);
                if (i == currentOption)
                    sb.Draw(selectionFrame, new Vector2(Game1.ScreenWidth / 6 - selectionFrame.Width, (i + 1) * 150 + 170 - (selectionFrame.Height / 3)), Color.White);
            }
                     
        }

        public override void ExitScreen()
        {
            MusicManager.MusicVolume = ((ScaleOption) options[1]).getValue();
            MusicManager.sfxCategory.SetVolume(((ScaleOption) options[2]).getValue());
            MusicManager.SoundVolume = ((ScaleOption) options[2]).getValue();

            if (((BooleanOption)options[0]).toggle)
                MusicManager.MuteAll();
            else
                MusicManager.UnmuteAll();

            base.ExitScreen();
        }


        private abstract class Option
        {
            public string optionName;
            
            /// <summary>
            /// Gets the option string
            /// </summary>
            public abstract string getOption();
        }

        /// <summary>
        /// These are options which are enabled/disabled.
        /// </summary>
        private class BooleanOption : Option
        {
            public bool toggle;            
            private bool isExitButton;


            public BooleanOption(String option)
            {
                toggle = true;
                optionName = option;
            }

            public BooleanOption(String option, bool isExitButton)
            {
                toggle = true;
                optionName = option;
                this.isExitButton = isExitButton;
            }

            /// <summary>
            /// Toggles the option. true -> false, false -> true.
            /// </summary>
            public void toggleOption()
            {
                toggle = !toggle;
            }

            public override String getOption()
            {
                if (!isExitButton)
                {
                    return optionName + ": " + (toggle ? "On" : "Off");
                }
                return optionName;
            }
        }

        /// <summary>
        /// These are options which follow the format min -> max, with a toggle
        /// function which can be used to go up/down one step.
        /// </summary>
        private class ScaleOption : Option
        {
            public int scale;
            public int max;

            public ScaleOption(String option, int max)
            {
                scale = max/2;
                this.max = max;
                optionName = option;
            }

            /// <summary>
            /// Increases/decreases the option by one step.
            /// </summary>
            /// <param name="direction">True = increase, false = decrease</param>
            public void toggleOption(bool direction)
            {
                if (direction)
                {
                    scale++;
                    if (scale > max)
                        scale = max;
                }
                else
                {
                    scale--;
                    if (scale < 0)
                        scale = 0;
                }
            }

            public override String getOption()
            {
                return optionName + ": " + scale;
            }

            /// <summary>
            /// Displays the scale as a scalar value (0..1)
            /// </summary>
            public float getValue()
            {
                return scale*.1f;
            }

            public void setValue(float value)
            {
                scale = (int)(value * (max + 1)) ;
                if (scale > max)
                    scale = max;
                else if (scale < 0)
                    scale = 0;
            }
        }
    }
}
