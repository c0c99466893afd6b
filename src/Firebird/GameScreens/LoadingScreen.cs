namespace Firebird.GameScreens
{
    #region Using Statements
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Talmevik;
    #endregion

    /// <summary>
    /// The loading screen coordinates transitions between the menu system and the
    /// game itself. Normally one screen will transition off at the same time as
    /// the next screen is transitioning on, but for larger transitions that can
    /// take a longer time to load, we instead transition on the loading screen,
    /// which waits until the previous screens have finished transitioning off
    /// and then activates the blocking LoadingScreen, which goes away once the
    /// next screen has loaded.
    /// </summary>
    class LoadingScreen : GameScreen
    {
        #region Fields

        private static List<String> loadingTips = new List<String>();
        private int currentTip;

        bool loadingIsSlow;
        bool otherScreensAreGone;
        
        GameScreen[] screensToLoad;

        // the string to the background path
        private string bgImagePath = "Menu/Loading/";

        private Texture2D image;
        private Texture2D bgleft, bgtop, bgtopleft, bgtopright;

        // an array of all the names of the possible background images
        private string[] bgImageNames = {"caleo_large", "vitreus_large", "nox_large", "caleo_stage_01", 
                                        "mountain-top-concept-01", "spire_01"};
        #endregion

        #region Initialization
        /// <param name="loadingIsSlow"></param>
        private LoadingScreen(ScreenManager screenManager, bool loadingIsSlow, GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;

            TransitionOnTime = TimeSpan.FromSeconds(2.0);
            
            //load the random background
            int imageIndex = Game1.random.Next(bgImageNames.Length);
            image = Game1.content.Load<Texture2D>(bgImagePath + bgImageNames[imageIndex]);
        }

        /// <summary>
        /// Activates the loading screen.
        /// </summary>
        public static void Load(ScreenManager screenManager, bool loadingIsSlow, PlayerIndex? controllingPlayer, params GameScreen[] screensToLoad)
        {
            // Create and activate the screen.
            LoadingScreen loadingScreen = new LoadingScreen(screenManager, loadingIsSlow, screensToLoad);

            screenManager.AddScreen(loadingScreen, controllingPlayer);
        }
        public override void LoadContent()
        {
            bgleft = Game1.content.Load<Texture2D>("Menu/Loading/ibgleft");
            bgtop = Game1.content.Load<Texture2D>("Menu/Loading/ibgtop");
            bgtopleft = Game1.content.Load<Texture2D>("Menu/Loading/ibgtopleft");
            bgtopright = Game1.content.Load<Texture2D>("Menu/Loading/ibgtopright");
            if (loadingTips.Count == 0)
            {
                try
                {
                    using (StreamReader sr = new StreamReader(TitleContainer.OpenStream("LoadingTips.txt")))
                    {
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            if (line.Length > 0)
                            loadingTips.Add(line);
                        }
                    }
                }
                catch (Exception e)
                {
                    DebugLog.WriteLine("The loading tips file could not be read: ");
                    DebugLog.WriteLine(e.Message);
                }
            }
            currentTip = Game1.random.Next(loadingTips.Count);
        }        

        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the loading screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // If all the previous screens have finished transitioning to the on state, then lazily
            // we will all them go away and activate the real game gameplay screens
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (otherScreensAreGone)
            {
                ScreenManager.RemoveScreen(this);

                foreach (GameScreen screen in screensToLoad)
                {
                    if (screen != null)
                    {
                        ScreenManager.AddScreen(screen, ControllingPlayer);
                    }
                }

                // Tell the screens to load. This may be a slow operation.
                ScreenManager.Game.ResetElapsedTime();
            }
        }

        /// <summary>
        /// Draws the loading screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // If we are the only active screen, it means the other screens are done transitioning off, so 
            // we flag this to be removed as soon as the transitions has been completed
            if (ScreenState == ScreenState.Active)
                otherScreensAreGone = true;
            SpriteBatch sb = ScreenManager.SpriteBatch;
            Color screenAlpha = new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha);
            //for the init screen
            DrawBackground(image, screenAlpha);
            if (loadingIsSlow && loadingTips.Count > 0)
            {
                Rectangle titleSafe = new Rectangle(0, 0, Game1.ScreenWidth, Game1.ScreenHeight);
                Rectangle viewport = new Rectangle(0, 0, titleSafe.Width, titleSafe.Height);
                //loading tips
                string tip = loadingTips[currentTip];
                //breaking tip into lines to fit screen size
                string line1 = "";
                string line2 = "";
                string word = "";
                float maxWidth = 1300;
                float tipHeight = Game1.font.Height * 0.5f;
                for (int i = 0; i < tip.Length; i++)
                {
                    word += tip[i];
                    if (tip[i] == ' ' || i == tip.Length - 1)
                    {
                        //check if a word already went to line2, or adding the word goes over our limit width
                        if (line2.Length > 0 || Game1.font.GetStringWidth(line1 + word, 0.5f) > maxWidth)
                        {
                            //add it to line2 (which will be the next line)
                            line2 += word;
                        }
                        else
                        {
                            //add the word to line1
                            line1 += word;
                        }
                        //reset the word
                        word = "";
                    }                   
                }
                Vector2 boxScreenCenter = new Vector2(Game1.ScreenWidth, Game1.ScreenHeight)/2f;
                DrawFeatherRectangle(sb, new Rectangle(viewport.Width / 2 - (int)maxWidth / 2 - 40, viewport.Height / 2, (int)maxWidth + 30,
                    (int)(tipHeight * Math.Ceiling(tip.Length / 50f))), new Color(0.0f, 0.0f, 0.0f, 0.8f));
                Game1.font.DrawString(sb, line1, boxScreenCenter,
                                            0.5f, BitmapFont.Justification.CENTER, Color.White);
                Game1.font.DrawString(sb, line2, boxScreenCenter + new Vector2(0, Game1.font.Height * 0.5f),
                                            0.5f, BitmapFont.Justification.CENTER, Color.White);
            }
        }

        /// <summary>
        /// Helper function for drawing feathered rectangles
        /// </summary>
        void DrawFeatherRectangle(SpriteBatch batch, Rectangle rect, Color boxcolor)
        {
            int margins = bgtop.Height;
            Rectangle outer = new Rectangle(rect.X - margins, rect.Y - margins, rect.Width + margins * 2, rect.Height + margins * 2);
            Rectangle inner = rect;
            //vertical lines
            batch.Draw(bgleft, new Rectangle(outer.Left, inner.Top, bgleft.Width, inner.Height), boxcolor);
            batch.Draw(bgleft, new Rectangle(inner.Right, inner.Top, bgleft.Width, inner.Height), null, boxcolor, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 1);

            //horizontal lines
            batch.Draw(bgtop, new Rectangle(inner.Left, outer.Top, inner.Width, bgtop.Height), boxcolor);
            batch.Draw(bgtop, new Rectangle(inner.Left, inner.Bottom, inner.Width, bgtop.Height), null, boxcolor, 0, Vector2.Zero, SpriteEffects.FlipVertically, 1);

            //corners
            batch.Draw(bgtopleft, new Vector2(outer.Left, outer.Top), boxcolor);
            batch.Draw(bgtopright, new Vector2(inner.Right, outer.Top), boxcolor);
            batch.Draw(bgtopleft, new Vector2(outer.Left, inner.Bottom), null, boxcolor, 0, Vector2.Zero, 1, SpriteEffects.FlipVertically, 1);
            batch.Draw(bgtopright, new Vector2(inner.Right, inner.Bottom), null, boxcolor, 0, Vector2.Zero, 1, SpriteEffects.FlipVertically, 1);

            //interior
            batch.Draw(Game1.white, inner, boxcolor);
        }

        private string breakLine(string text)
        {
            string str = text;
            text = str.Substring(0, str.IndexOf(" ", 60));
            text = text + "\n";
            if (str.Substring(str.IndexOf(" ", 60) + 1).Length > 60)
            {
                text = text + breakLine(str.Substring(str.IndexOf(" ", 60) + 1));
            }
            else
            {
                text += str.Substring(str.IndexOf(" ", 60) + 1);
            }
            return text;
        }
        #endregion
    }
}
